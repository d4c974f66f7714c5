using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Crs.Db;
using LinqToDB;

namespace crs.Helpers
{
	public static partial class CrsIntegrationHelper
	{
		// udp_IntegrationLog.status
		internal const int RunningStatus = 1;
		internal const int DoneStatus = 0;
		internal const int ErrorStatus = 2;

		/// <summary>Папка обмена с SAP (настройка SapDataFolder, иначе App_Data/sap)</summary>
		public static string SapDataFolder => CrsDataHelper.GetFolderSetting("SapDataFolder", "sap");

		/// <summary>Папка обмена с НСИ (настройка NsiDataFolder, иначе App_Data/nsi)</summary>
		public static string NsiDataFolder => CrsDataHelper.GetFolderSetting("NsiDataFolder", "nsi");

		/// <summary>Папка обмена со СМБ (настройка SmbDataFolder, иначе App_Data/smb)</summary>
		public static string SmbDataFolder => CrsDataHelper.GetFolderSetting("SmbDataFolder", "smb");

		/// <summary>Интеграция транзакций SAP: загрузить новые файлы данных из папки (null — папка из настроек); load — всегда true</summary>
		public static void CheckForNewDataFiles(string dataDirectory, bool load)
		{
			var folder = dataDirectory ?? SapDataFolder;
			RunLogged(null, CeresModule.SapTransactionServiceAppId, "с SAP", log =>
			{
				// Загруженный файл переносится в подпапку loaded и больше не загружается
				var loaded = Directory.CreateDirectory(Path.Combine(folder, "loaded")).FullName;
				return LoadFiles(folder, log, file => File.Move(file, Path.Combine(loaded, Path.GetFileName(file))),
					new FileLoader<CRS_sap_spp>(f => f.uidSpp),
					new FileLoader<CRS_SapVendor>(f => f.code),
					new FileLoader<CRS_sap_transaction>(null));
			});
		}

		/// <summary>Интеграция НСИ: новые элементы справочников из папки обмена добавляются, известные (по Code) обновляются; identity == null — от имени службы</summary>
		public static void LoadNewNsiItems(IIdentity identity)
		{
			RunLogged(identity, CeresModule.NsiServiceAppId, "Справочники НСИ", log => LoadFiles(NsiDataFolder, log, null,
				new FileLoader<CRS_nsi_field>(f => f.Code),
				new FileLoader<CRS_nsi_well>(f => f.Code)));
		}

		/// <summary>
		/// Запуск интеграции: строка udp_IntegrationLog (status 1, пока идёт), затем её журнал, изменения и итог,
		/// и запись udp_Log «[Интеграция] title: изменения» службы интеграции с текстом ошибки, если она была
		/// </summary>
		internal static void RunLogged(IIdentity identity, Guid serviceId, string title, Func<StringBuilder, string> work)
		{
			var run = new udp_IntegrationLog { id = Guid.NewGuid(), serviceId = serviceId, startDate = DateTime.Now, status = RunningStatus, logInfo = "" };
			using (var udp = CrsDataHelper.CreateUdpsysContext())
			{
				run.serviceName = udp.udp_Modules.Where(f => f.idf == serviceId).Select(f => f.name).FirstOrDefault();
				udp.Insert(run);
			}
			var log = new StringBuilder();
			string error = null;
			try
			{
				run.changes = work(log);
				run.status = DoneStatus;
			}
			catch (Exception ex)
			{
				error = ex.Message;
				log.AppendLine("Ошибка: " + ex);
				run.status = ErrorStatus;
				throw;
			}
			finally
			{
				run.endDate = DateTime.Now;
				run.logInfo = log.ToString();
				using (var udp = CrsDataHelper.CreateUdpsysContext())
					udp.Update(run);
				CrsDataHelper.LogEvent(identity, CeresModule.SvcId, run.serviceName, $"[Интеграция] {title}: {run.changes ?? "ошибка"}", error);
				CrsDataHelper.FlushDbLog();
			}
		}

		/// <summary>Загрузчик файлов таблицы: имя файла начинается с имени таблицы</summary>
		internal interface IFileLoader
		{
			string Table { get; }

			/// <summary>Загрузить файл в таблицу; вернуть число добавленных (+) и обновлённых (~) строк</summary>
			string Load(CrsContext ctx, string file);
		}

		/// <summary>
		/// Файл с разделителем «;», первая строка — имена столбцов таблицы T; строка с известным ключом обновляет
		/// только эти столбцы (первую строку таблицы с этим ключом), новая добавляется (пустой dbid получает новое значение);
		/// key == null — ключ не приходит из файла, строки только добавляются
		/// </summary>
		internal class FileLoader<T> : IFileLoader where T : class, new()
		{
			private readonly Func<T, object> _key;

			public FileLoader(Func<T, object> key)
			{
				_key = key;
			}

			public string Table => typeof(T).Name;

			public string Load(CrsContext ctx, string file)
			{
				var lines = File.ReadAllLines(file, Encoding.UTF8).Where(f => f.Trim().Length > 0).ToArray();
				var columns = lines[0].Split(';')
					.Select(f => typeof(T).GetProperty(f.Trim()) ?? throw new InvalidDataException($"{Path.GetFileName(file)}: в {Table} нет столбца {f}"))
					.ToArray();
				var dbid = typeof(T).GetProperty("dbid");
				var existing = _key == null ? new Dictionary<object, T>() : ctx.GetTable<T>().AsEnumerable().GroupBy(_key).ToDictionary(g => g.Key, g => g.First());
				int added = 0, updated = 0;
				foreach (var line in lines.Skip(1))
				{
					var values = line.Split(';');
					var row = new T();
					for (var i = 0; i < columns.Length; i++)
						columns[i].SetValue(row, Parse(i < values.Length ? values[i].Trim() : "", columns[i].PropertyType));
					if (dbid != null && Guid.Empty.Equals(dbid.GetValue(row)))
						dbid.SetValue(row, Guid.NewGuid());
					var key = _key?.Invoke(row);
					if (key != null && existing.TryGetValue(key, out var old))
					{
						foreach (var column in columns)
							column.SetValue(old, column.GetValue(row));
						ctx.Update(old);
						updated++;
					}
					else
					{
						ctx.Insert(row);
						if (key != null)
							existing[key] = row;
						added++;
					}
				}
				return $"+{added} ~{updated}";
			}

			private static object Parse(string value, Type type)
			{
				var underlying = Nullable.GetUnderlyingType(type);
				if (value.Length == 0)
					return underlying != null || !type.IsValueType ? null : Activator.CreateInstance(type);
				type = underlying ?? type;
				// Числа — с десятичной запятой или точкой, без разделителей разрядов
				if (type == typeof(decimal) || type == typeof(double) || type == typeof(float))
					value = value.Replace(',', '.');
				return type == typeof(Guid) ? Guid.Parse(value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Загрузить файлы папки (*.csv, имя начинается с имени таблицы загрузчика) по порядку загрузчиков, каждый в своей транзакции,
		/// и передать загруженный файл в loaded (если задан). Возвращает изменения по файлам
		/// </summary>
		internal static string LoadFiles(string folder, StringBuilder log, Action<string> loaded, params IFileLoader[] loaders)
		{
			Directory.CreateDirectory(folder);
			var changes = new List<string>();
			foreach (var loader in loaders)
			{
				foreach (var file in Directory.GetFiles(folder, loader.Table + "*.csv").OrderBy(f => f, StringComparer.Ordinal))
				{
					using (var ctx = CrsDataHelper.CreateWellsiteContext())
					{
						ctx.BeginTransaction();
						var change = Path.GetFileName(file) + ": " + loader.Load(ctx, file);
						ctx.CommitTransaction();
						log.AppendLine(change);
						changes.Add(change);
					}
					loaded?.Invoke(file);
				}
			}
			return changes.Count == 0 ? "файлов нет" : string.Join("; ", changes);
		}
	}
}
