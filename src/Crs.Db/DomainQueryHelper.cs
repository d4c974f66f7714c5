using System;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using crs.Helpers;

namespace Crs.Db
{
	/// <summary>Ограничение запросов доступом пользователя к компаниям (ДЗО)</summary>
	public static class DomainQueryHelper
	{
		/// <summary>Доступ пользователя: все компании или перечисленные</summary>
		public class Acl
		{
			/// <summary>Доступ берётся из профилей udpsys (включает Global)</summary>
			public static bool UseCeresWay { get; set; }

			public bool All { get; set; }

			public Guid[] Companies { get; set; } = new Guid[0];

			public bool Allows(Guid companyId)
			{
				return All || Companies.Contains(companyId);
			}
		}

		/// <summary>Компании профилей пользователя; администраторы и головной офис видят все</summary>
		public static Acl GetUserAcl(CrsContext ctx, IIdentity identity)
		{
			if (!Acl.UseCeresWay || CrsDataHelper.IsAdmin(identity) || CrsDataHelper.IsHeadOfficeUser(identity))
			{
				return new Acl { All = true };
			}

			return new Acl { Companies = CrsDataHelper.GetUserCompanies(identity.Name) };
		}

		/// <summary>Отбор по компании, которую даёт ключ</summary>
		public static IQueryable<T> FilterByAcl<T>(this IQueryable<T> query, Acl acl, Expression<Func<T, Guid>> key)
		{
			if (acl.All)
			{
				return query;
			}

			var contains = Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), new[] { typeof(Guid) },
				Expression.Constant(acl.Companies), key.Body);
			return query.Where(Expression.Lambda<Func<T, bool>>(contains, key.Parameters));
		}

		/// <summary>Скважины СМБ по их компании</summary>
		public static IQueryable<CRS_smb_well> FilterByAcl(this IQueryable<CRS_smb_well> query, Acl acl)
		{
			return query.FilterByAcl(acl, f => f.uidSmbCompany);
		}

		/// <summary>Работы на скважинах по их оператору (ДЗО)</summary>
		public static IQueryable<wsr_well_work> FilterByAcl(this IQueryable<wsr_well_work> query, Acl acl)
		{
			return query.FilterByAcl(acl, f => f.uidOperator);
		}

		/// <summary>Неудалённые скважины СМБ, доступные пользователю</summary>
		public static IQueryable<CRS_smb_well> GetTableSmbWell(this CrsContext ctx, IIdentity identity, Expression<Func<CRS_smb_well, bool>> filter = null)
		{
			var query = ctx.CRS_smb_well.Where(f => !f.isDeleted).FilterByAcl(GetUserAcl(ctx, identity));
			return filter == null ? query : query.Where(filter);
		}
	}
}
