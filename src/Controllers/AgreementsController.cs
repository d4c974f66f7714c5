/*
 * Serves agreement records over OData to users who pass the agreement-reader check, and accepts
 * single agreements for storage through the integration helper. Reads go through
 * GetAgreementItems. It drops items without a branch id, filters the rest by the caller's roles,
 * and orders them with Sort before the query layer applies the client's options. Writes map the
 * API item onto the integration model and hand it to the integration helper.
 */
using crs.Api;
using crs.Db;
using crs.Helpers;
using crs.model.Integration.Lotus;
using System;
using System.Linq;
using System.Security.Principal;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;
using AgreementItem = crs.Api.AgreementItem;

namespace WSReport.Web.Controllers
{
    [Authorize]
    [EnableQuery(AllowedQueryOptions = AllowedQueryOptions.All, AllowedFunctions = AllowedFunctions.All)]
    public class AgreementsController : BaseODataController
    {
        /// <summary>
        /// Turning stable ordering off keeps the order produced by Sort, because otherwise the
        /// query layer may add its own ordering by key before paging.
        /// </summary>
        [EnableQuery(EnsureStableOrdering = false)]
        public IHttpActionResult Get()
        {
            var identity = this.GetIdentity();
            if (!CrsDataHelper.IsAgreementReader(identity))
            {
                // Callers who are not agreement readers get an empty list rather than an error, so
                // the client simply sees no records.
                return Ok(new AgreementItem[0]);
            }

            var items = GetAgreementItems(identity);
            return Ok(items.AsQueryable());
        }

        private static AgreementItem[] Sort(AgreementItem[] items)
        {
            using (var db = CrsDataHelper.CreateWellsiteContext())
            {
                var refData = CrsDataHelper.GetCompaniesFromCache(db).ToDictionary(f => f.dbid, f => new
                {
                    num = (int?) null,
                    name = f.abbrName
                });

                // The first key falls back to int.MaxValue in four cases: the branch id is blank,
                // it is not a Guid, it has no entry in the company cache, or the entry has no
                // number.
                return items.OrderBy(f =>
                {
                    if (string.IsNullOrWhiteSpace(f.branchUID))
                    {
                        return int.MaxValue;
                    }

                    Guid rDBID;
                    if (!Guid.TryParse(f.branchUID, out rDBID))
                    {
                        return int.MaxValue;
                    }

                    var item = refData.CrsGetValueOrDefault(rDBID, null);
                    return item != null ? item.num ?? int.MaxValue : int.MaxValue;
                }).ThenBy(f => f.branchName).ThenByDescending(f => f.signatureDate).ToArray();
            }
        }

        internal static AgreementItem[] GetAgreementItems(IIdentity identity)
        {
            // Blank branch ids are removed before the role filter, because its key selector calls
            // Guid.Parse on each one.
            return Sort(CrsDataHelper.FilterByRoles(CrsAnaliticHelperEx.GetAgreementItems().Where(f => !string.IsNullOrWhiteSpace(f.branchUID)).ToArray(),
                identity, f => Guid.Parse(f.branchUID)).ToArray());
        }

        public IHttpActionResult Post(AgreementItem item)
        {
            // Writing needs the same reader check as Get, but a failure here returns 401 instead
            // of an empty result.
            if (!CrsDataHelper.IsAgreementReader(this.GetIdentity()))
            {
                return Unauthorized();
            }

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            CrsIntegrationHelper.InsertOrUpdate(new[]
        {
            new crs.model.Integration.Lotus.AgreementItem
            {
                BranchName = item.branchName,
                BaseDocumentId = item.BaseDocId,
                BeginDate = item.startDate ?? new DateTime(2006, 5, 13),
                Code_KT020 = item.serviceCode,
                Contragent = item.contractorName,
                DocumentId = item.DocId,
                DocumentTypeName = item.DocTypeName,
                EndDate = item.finalDate ?? new DateTime(2099, 12, 31),
                ExternalID = item.externalID,
                ServiceName = item.serviceName,
                SignDate = item.signatureDate
            }
        }, DateTime.MinValue, DateTime.MaxValue);
            // Responds with the posted item as received, not with what the store now holds.
            return Updated(item);
        }
    }
}
