/*
 * Links posted SAP vendor codes to SMB company ids. Vendor and company tables are loaded into
 * dictionaries first, so each posted item is looked up in memory. All updates run in one
 * transaction, and messages for new links are gathered and logged as one event after commit.
 * Exceptions are logged and rethrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Web.Http;
using NLog;
using Crs.Db;
using crs.Helpers;
using LinqToDB;
using Crs.Db.Integration.Smb;
using WSReport.Web.Helpers;
using WSReport.Web.Model;

namespace WSReport.Web.Controllers
{
	[Authorize]
	public class Smb2SapController : BaseApiController
	{
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		// POST api/smb2sap
		[HttpPost, Route("api/smb2sap")]
		public IHttpActionResult UpdateSmb2SapCompanyData(SapVendor[] sapVendors)
		{
			try
			{
				var identity = GetIdentity();
				using (var ctx = CrsDataHelper.CreateWellsiteContext(identity))
				{
					var msgBuilder = new StringBuilder();
					// ToDictionary throws if two vendor rows share a code.
					var sapVendorMap = ctx.GetTable<CRS_SapVendor>().ToDictionary(f => f.code);

					var smbVendorMap = ctx.GetTable<REF_company>().ToDictionary(f => f.dbid);

					ctx.BeginTransaction();
					foreach (var sv in sapVendors)
					{
						// A code with no vendor row is skipped: there is no row to update.
						var crsSapVendor = sapVendorMap.CrsGetValueOrDefault(sv.Code);
						// A change to null also counts and is written, but it produces no message.
						if (crsSapVendor != null && crsSapVendor.uidSmbCompany != sv.UidSmbCompany)
						{
							// The cached crsSapVendor is not refreshed, so a code repeated in the
							// array is compared against its old value and updated again.
							ctx.GetTable<CRS_SapVendor>()
								.Where(f => f.code == sv.Code)
								.Set(f => f.uidSmbCompany, sv.UidSmbCompany)
								.Update();

							if (sv.UidSmbCompany.HasValue)
							{
								var smbCompany = smbVendorMap.CrsGetValueOrDefault(sv.UidSmbCompany.Value);
								if (smbCompany != null)
								{
									msgBuilder.AppendFormat("Произведено сопоставление подрядчика САП ({0}) и СМБ ({1})",
										crsSapVendor.VendorName, smbCompany.name);
								}
							}
						}
					}
                    ctx.CommitTransaction();

                    if (msgBuilder.Length > 0)
                    {
                        CrsDataHelper.LogEvent(identity, CeresModule.WebId, CeresModule.WebName,
                            msgBuilder.ToString());

                        CrsDataHelper.FlushDbLog();
                    }

                    return Ok();
				}
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
				// A bare throw keeps the original stack trace for the caller.
				throw;
			}
		}
	}
}
