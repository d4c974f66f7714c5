/*
 * Creates database contexts, reads users' roles and companies from the udpsys tables, queues audit
 * records for a later batch write, and serves reference data. Each role check runs a fresh udpsys
 * query. LogEvent and FlushDbLog share the PendingLog queue, so records reach udp_Log only after a
 * flush. Company structure is built from the wells the identity may see, and REF_company is held
 * in MemoryCache.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using crs.Api;
using Crs.Db;
using Crs.Db.Integration.Smb;
using LinqToDB;
using WSReport.Web.Model;

namespace crs.Helpers
{
	/// <summary>Данные: контексты БД, пользователи и роли, доступ к компаниям, журнал аудита, справочники</summary>
	public static partial class CrsDataHelper
	{
		// Роли: имена профилей udpsys
		public const string AdminRole = "Администратор";
		public const string FinReaderRole = "Финансы: чтение";
		public const string FinWriterRole = "Финансы: запись";
		public const string FinManagerRole = "Финансы: управление";
		public const string PhysicReaderRole = "Физика: чтение";
		public const string AgreementReaderRole = "Договоры: чтение";
		public const string PlanAcceptorRole = "Планирование: согласование";
		public const string DoUserRole = "Пользователь ДО";
		public const string HeadOfficeUserRole = "Головной офис";

		/// <summary>
		/// Concurrent queue that LogEvent fills and FlushDbLog drains; records exist only in memory
		/// until flushed.
		/// </summary>
		private static readonly ConcurrentQueue<udp_Log> PendingLog = new ConcurrentQueue<udp_Log>();

		public static CrsContext CreateWellsiteContext(IIdentity identity = null)
		{
			return new CrsContext();
		}

		public static UdpContext CreateUdpsysContext()
		{
			return DataContextFactory.CreateUdpsysContext();
		}

		#region Пользователи и роли

		private static IQueryable<udp_Users> ActiveUsers(UdpContext dc, string userName)
		{
			// A user is active once beginDate has passed and while expiredDate is unset or still
			// ahead. The stored name is the LIKE pattern and userName is the value, so a stored
			// name with wildcards matches several user names.
			var now = DateTime.Now;
			return dc.udp_Users.Where(f => f.beginDate <= now && (f.expiredDate == null || f.expiredDate > now) && Sql.Like(userName, f.name));
		}

		/// <summary>Имена профилей udpsys, в которые входит действующий пользователь</summary>
		public static string[] GetRolesForUser(string userName)
		{
			using (var dc = CreateUdpsysContext())
			{
				return (from u in ActiveUsers(dc, userName)
						join up in dc.udp_UserProfiles on u.id equals up.idUser
						join p in dc.udp_Profiles on up.idProfile equals p.id
						select p.name)
					.Distinct()
					.ToArray();
			}
		}

		public static string[] GetRolesForUser(IIdentity identity)
		{
			return GetRolesForUser(identity.Name);
		}

		/// <summary>Компании, названные профилями действующего пользователя</summary>
		internal static Guid[] GetUserCompanies(string userName)
		{
			using (var dc = CreateUdpsysContext())
			{
				// Profiles without a company are skipped, and each company appears once.
				return (from u in ActiveUsers(dc, userName)
						join up in dc.udp_UserProfiles on u.id equals up.idUser
						join p in dc.udp_Profiles on up.idProfile equals p.id
						where p.uidCompany != null
						select p.uidCompany.Value)
					.Distinct()
					.ToArray();
			}
		}

		/// <summary>
		/// Every Is* call loads the full role list again, so several checks on one request mean one
		/// query each.
		/// </summary>
		private static bool IsInRole(IIdentity identity, string role)
		{
			return GetRolesForUser(identity).Contains(role);
		}

		public static bool IsAdmin(IIdentity identity) => IsInRole(identity, AdminRole);
		public static bool IsFinReader(IIdentity identity) => IsInRole(identity, FinReaderRole);
		public static bool IsFinWriter(IIdentity identity) => IsInRole(identity, FinWriterRole);
		public static bool IsFinManager(IIdentity identity) => IsInRole(identity, FinManagerRole);
		public static bool IsPhysicReader(IIdentity identity) => IsInRole(identity, PhysicReaderRole);
		public static bool IsAgreementReader(IIdentity identity) => IsInRole(identity, AgreementReaderRole);
		public static bool IsPlanAcceptor(IIdentity identity) => IsInRole(identity, PlanAcceptorRole);
		public static bool IsDoUser(IIdentity identity) => IsInRole(identity, DoUserRole);
		public static bool IsHeadOfficeUser(IIdentity identity) => IsInRole(identity, HeadOfficeUserRole);

		/// <summary>Имя пользователя -> отображаемое имя (udp_Users)</summary>
		public static IDictionary<string, string> UserName2DisplayName
		{
			get
			{
				using (var dc = CreateUdpsysContext())
				{
					// Rebuilt from udp_Users on every read and matched case-insensitively. Names
					// differing only in case keep the first row's display name, and a null display
					// name falls back to the user name.
					return dc.udp_Users
						.Select(f => new { f.name, f.displayName })
						.AsEnumerable()
						.GroupBy(f => f.name, StringComparer.OrdinalIgnoreCase)
						.ToDictionary(g => g.Key, g => g.First().displayName ?? g.Key, StringComparer.OrdinalIgnoreCase);
				}
			}
		}

		/// <summary>Сведения о пользователе: имя, отображаемое имя, роли, доступные компании</summary>
		public static object GetUserInfo(IIdentity identity)
		{
			using (var ctx = CreateWellsiteContext(identity))
			{
				var acl = DomainQueryHelper.GetUserAcl(ctx, identity);
				// The display name falls back to the login name when the user is absent. The
				// companies are those the ACL allows.
				return new
				{
					name = identity.Name,
					displayName = UserName2DisplayName.CrsGetValueOrDefault(identity.Name, identity.Name),
					roles = GetRolesForUser(identity),
					companies = ctx.REF_company.FilterByAcl(acl, f => f.dbid).Select(f => f.dbid).ToArray(),
				};
			}
		}

		/// <summary>Только элементы компаний, доступных пользователю</summary>
		public static IEnumerable<T> FilterByRoles<T>(this IEnumerable<T> items, IIdentity identity, Func<T, Guid> branchSelector)
		{
			using (var ctx = CreateWellsiteContext(identity))
			{
				var acl = DomainQueryHelper.GetUserAcl(ctx, identity);
				// ToArray runs the filter before the context is disposed.
				return items.Where(f => acl.Allows(branchSelector(f))).ToArray();
			}
		}

		#endregion

		#region Журнал аудита

		/// <summary>Запомнить запись журнала udp_Log до FlushDbLog; возвращает число ожидающих записей</summary>
		public static int LogEvent(IIdentity identity, Guid appId, string moduleName, string message, string errText = null, string objectName = null,
			UDSLogAction action = UDSLogAction.Выполнение)
		{
			// A given object name is appended in brackets, e.g. message Saved with object Well 5
			// gives "Saved [Well 5]". The module id is filled in later by FlushDbLog.
			PendingLog.Enqueue(new udp_Log
			{
				appId = appId,
				moduleName = moduleName,
				userName = identity?.Name,
				action = (int)action,
				msgText = objectName == null ? message : message + " [" + objectName + "]",
				errText = errText,
				timeEvent = DateTime.Now,
			});
			return PendingLog.Count;
		}

		/// <summary>Сохраняем записи журнала в БД</summary>
		public static void FlushDbLog()
		{
			if (PendingLog.IsEmpty)
				return;
			using (var dc = CreateUdpsysContext())
			{
				var modules = dc.udp_Modules.ToDictionary(f => f.idf, f => f.id);
				udp_Log record;
				// Records queued while this loop runs are drained too; each one is inserted
				// separately.
				while (PendingLog.TryDequeue(out record))
				{
					// The module comes from the record's appId, then from CeresModule.WebId, and 0
					// when neither is found.
					record.idModule = modules.TryGetValue(record.appId, out var id) || modules.TryGetValue(CeresModule.WebId, out id) ? id : 0;
					dc.Insert(record);
				}
			}
		}

		#endregion

		#region Компании и структура

		/// <summary>Холдинг (настройка RootCompany)</summary>
		public static Guid RootCompany => Guid.Parse(ConfigurationManager.AppSettings["RootCompany"]);

		/// <summary>ДЗО, участвующие в отчётности (настройка IncludedSmbDzo, через запятую)</summary>
		public static Guid[] IncludedSmbDzo => (ConfigurationManager.AppSettings["IncludedSmbDzo"] ?? "")
			.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(f => Guid.Parse(f.Trim())).ToArray();

		public static Company[] GetCompanies(CrsContext ctx)
		{
			return ctx.REF_company
				.Select(f => new Company { dbid = f.dbid, uidParent = f.uidParent, name = f.name, fullName = f.fullName, abbrName = f.abbrName })
				.ToArray();
		}

		public static REF_company[] GetCompaniesFromCache(CrsContext ctx)
		{
			// Uses the cached array with an identity selector, so the caller gets the cached row
			// objects in a new array.
			return CrsGetTableFromCache<REF_company>(f => f, ctx);
		}

		/// <summary>Справочная таблица, хранимая в MemoryCache</summary>
		public static T[] CrsGetTableFromCache<T>(Func<T, T> selector, CrsContext ctx = null) where T : class
		{
			// One entry per entity type name, e.g. table$REF_company.
			var key = "table$" + typeof(T).Name;
			var table = MemoryCache.Default.CrsGetData<T[]>(key);
			if (table == null)
			{
				// A context is created and disposed here only when the caller passed none; using
				// accepts the null.
				using (var own = ctx == null ? CreateWellsiteContext() : null)
				{
					table = (ctx ?? own).GetTable<T>().ToArray();
				}
				// Sliding expiry: the entry stays while it is read at least every 10 minutes.
				MemoryCache.Default.CrsAddSlidingTime(key, table, TimeSpan.FromMinutes(10));
			}
			return table.Select(selector).ToArray();
		}

		/// <summary>Узлы структуры: компании, месторождения, кусты и скважины, доступные пользователю</summary>
		public static IEnumerable<CompanyStructureItem> GetCompanyStructure(CrsContext ctx, IIdentity identity)
		{
			var wells = ctx.GetTableSmbWell(identity)
				.Select(f => new { f.uidSmbCompany, f.dzoName, f.uidSmbLocality, f.localityName, f.uidSmbCluster, f.clusterName, f.uidSmbWell, f.wellName })
				.Distinct()
				.ToArray();
			// RootCompany throws when the setting is missing or not a GUID. A missing company row
			// leaves the root name null.
			var root = new CompanyStructureItem { dbid = RootCompany, name = ctx.REF_company.Where(f => f.dbid == RootCompany).Select(f => f.name).FirstOrDefault(), uidType = CompanyStructure.company };
			// Root, companies, localities, clusters and wells are concatenated in that order, and
			// GroupBy keeps the first node per id. So each node appears once, and a company
			// sharing the root's id keeps the parentless root entry.
			return new[] { root }
				.Concat(wells.Select(f => new CompanyStructureItem { dbid = f.uidSmbCompany, name = f.dzoName, uidParent = RootCompany, uidType = CompanyStructure.company }))
				.Concat(wells.Select(f => new CompanyStructureItem { dbid = f.uidSmbLocality, name = f.localityName, uidParent = f.uidSmbCompany, uidType = CompanyStructure.Field }))
				.Concat(wells.Select(f => new CompanyStructureItem { dbid = f.uidSmbCluster, name = f.clusterName, uidParent = f.uidSmbLocality, uidType = CompanyStructure.well_cluster }))
				.Concat(wells.Select(f => new CompanyStructureItem { dbid = f.uidSmbWell, name = f.wellName, uidParent = f.uidSmbCluster, uidType = CompanyStructure.well }))
				.GroupBy(f => f.dbid)
				.Select(g => g.First())
				.ToArray();
		}

		/// <summary>Полное имя скважины: месторождение, куст, скважина</summary>
		public static IEnumerable<string> GetWellPathName(CrsContext ctx, Guid[] wellIds)
		{
			var names = ctx.CRS_smb_well
				.Where(f => wellIds.Contains(f.uidSmbWell))
				.Select(f => new { f.uidSmbWell, f.localityName, f.clusterName, f.wellName })
				.AsEnumerable()
				.GroupBy(f => f.uidSmbWell)
				.ToDictionary(g => g.Key, g => g.First());
			// Output follows wellIds, e.g. "Field1, куст 12, скв. 345". An id with no well row
			// falls back to the id string.
			return wellIds.Select(id => names.TryGetValue(id, out var w)
				? $"{w.localityName}, куст {w.clusterName}, скв. {w.wellName}"
				: id.ToString()).ToArray();
		}

		#endregion
	}
}
