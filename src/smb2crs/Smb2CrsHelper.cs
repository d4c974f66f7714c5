using System;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Web;
using Crs.Db;
using crs.Helpers;
using LinqToDB;
using Newtonsoft.Json;

namespace smb2crs
{
	/// <summary>Загрузка данных СМБ и ЭРА в БД «Цереры»</summary>
	public static class Smb2CrsHelper
	{
		/// <summary>План ЭРА: столбцы CRS_v_drill_plan и его скважины (столбцы CRS_v_drill_plan_well)</summary>
		private class EraPlan : CRS_v_drill_plan
		{
			public CRS_v_drill_plan_well[] wells { get; set; }
		}

		/// <summary>
		/// Принудительно загрузить планы бурения и капремонта из API ЭРА: документ JSON со списком планов по адресу config.Url
		/// (относительный адрес — от папки сайта). План добавляется или обновляется без его согласования, скважины плана заменяются
		/// </summary>
		public static void ForceLoadEraInfo(EraIntegrationConfig config)
		{
			CrsIntegrationHelper.RunLogged(null, CeresModule.EraServiceAppId, "Планы ЭРА", log =>
			{
				var url = new Uri(new Uri(HttpRuntime.AppDomainAppPath), config.Url);
				log.AppendLine("Запрос " + url);
				EraPlan[] plans;
				using (var client = new WebClient { Credentials = new NetworkCredential(config.User, config.Password), Encoding = Encoding.UTF8 })
					plans = JsonConvert.DeserializeObject<EraPlan[]>(client.DownloadString(url));
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					ctx.BeginTransaction();
					foreach (var p in plans)
					{
						ctx.CRS_v_drill_plan.InsertOrUpdate(
							() => new CRS_v_drill_plan { dbid = p.dbid, uidCompany = p.uidCompany, companyName = p.companyName, name = p.name, date1 = p.date1, user1 = p.user1 },
							f => new CRS_v_drill_plan { uidCompany = p.uidCompany, companyName = p.companyName, name = p.name, date1 = p.date1, user1 = p.user1 });
						ctx.GetTable<CRS_v_drill_plan_well>().Delete(f => f.uidPlan == p.dbid);
						p.wells = p.wells ?? new CRS_v_drill_plan_well[0];
						foreach (var well in p.wells)
						{
							well.uidPlan = p.dbid;
							if (well.dbid == Guid.Empty)
								well.dbid = Guid.NewGuid();
							ctx.Insert(well);
						}
						log.AppendLine($"План {p.name} ({p.companyName}): скважин {p.wells.Length}");
					}
					ctx.CommitTransaction();
				}
				return $"планов {plans.Length}, скважин {plans.Sum(f => f.wells.Length)}";
			});
		}

		/// <summary>Загрузка реестра скважин СМБ (CRS_smb_well) из папки обмена; identity == null — от имени службы; gtmIds — всегда null (все ГТМ)</summary>
		public static void Load(IIdentity identity, Guid[] gtmIds)
		{
			CrsIntegrationHelper.RunLogged(identity, CeresModule.SmbServiceAppId, "Реестр скважин СМБ", log => CrsIntegrationHelper.LoadFiles(CrsIntegrationHelper.SmbDataFolder, log, null,
				new CrsIntegrationHelper.FileLoader<CRS_smb_well>(f => f.uidSmbGtm)));
		}
	}
}
