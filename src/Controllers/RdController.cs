/*
 * Lists Rd documents over OData and deletes them. GET builds the document query for the caller,
 * narrows it by role on branch id, and projects each row into a flat item with upper-cased ids and
 * a joined well list. DELETE checks edit rights and then removes the document's object links. Once
 * no links remain, it also removes the sanction, project and object records. It then deletes the
 * document's file folder and commits the database work as one transaction.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.SessionState;
using crs.Api;
using crs.Helpers;
using Crs.Db;
using WSReport.Web.Helpers;
using Microsoft.VisualBasic.FileIO;

using static LinqToDB.LinqExtensions;

namespace WSReport.Web.Controllers
{
    using Microsoft.AspNet.OData;
    using Microsoft.AspNet.OData.Query;

    [EnableQuery(AllowedQueryOptions = AllowedQueryOptions.All, AllowedFunctions = AllowedFunctions.AllFunctions)]
    public class RdController : BaseODataController
    {
        public IHttpActionResult Get()
        {
            using (CrsContext db = CrsDataHelper.CreateWellsiteContext())
            {
                // WellIds goes through CrsEmptyIfNull before FirstOrDefault and Join. Wells A and
                // B give WellId A and WellIds "A,B".
                var docs = CrsDataHelper.GetRdItemsQuery(db, GetIdentity())
                    .FilterByRoles(GetIdentity(), f => f.BranchId)
                    .Select(f => new RdOdataItem()
                    {
                        objUID = f.DocId,
                        branchId = f.BranchId.ToString().ToUpper(),
                        branchName = f.BranchName,
                        clusterName = f.ClusterName,
                        documentName = f.DocName,
                        localityName = f.LocalityName,
                        wellName = f.WellName,
                        documentType = f.DocumentTypeName,
                        developmentDate = f.DocDate,
                        profileType = f.profileType,
                        localityId = f.localityId.ToString().ToUpperInvariant(),
                        clusterId = f.clusterId.ToString().ToUpperInvariant(),
                        WellId = f.WellIds.CrsEmptyIfNull().FirstOrDefault(),
                        UploadDate = f.UploadDate,
                        UploaderUserName = f.UploaderUserName,
                        WellIds = string.Join(",", f.WellIds.CrsEmptyIfNull()),
                        projectNumber = f.ProjectNumber,
                    });

                return Ok(docs);
            }
        }

        public void Delete([FromODataUri] Guid key)
        {
            using (CrsContext db = CrsDataHelper.CreateWellsiteContext())
            {
                // The caller gets a 401 before any row or file is touched when they may not edit
                // or delete this document.
                if (!DocumentHelper.CanEditOrDeleteDocument(db, GetIdentity(), key))
                {
                    throw new HttpResponseException(HttpStatusCode.Unauthorized);
                }

                db.BeginTransaction();
                // Links go first, so the check below lets the core records go only when no link
                // rows for this key are left.
                db.GetTable<CRS_document2object>().Delete(f => f.uidDocument == key);
                if (!db.GetTable<CRS_document2object>().Any(f => f.uidDocument == key))
                {
                    db.GetTable<CRS_doc_sanction>().Delete(f => f.dbid == key);
                    db.GetTable<CRS_doc_project>().Delete(f => f.dbid == key);
                    db.GetTable<CRS_doc_object>().Delete(f => f.dbid == key);
                }

                // This is the same braced B-format folder as PsdController.GetRootFolder. Deleting
                // it happens outside the database transaction and before the commit.
                var dir = Path.Combine(CrsDataHelper.PsdRoot, key.ToString("B"));
                if (Directory.Exists(dir))
                {
                    FileSystem.DeleteDirectory(dir, DeleteDirectoryOption.DeleteAllContents);
                }

                // The commit is reached only if every delete above ran without throwing.
                db.CommitTransaction();
            }
        }
    }
}
