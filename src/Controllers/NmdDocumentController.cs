/*
 * Lists and serves НМД documents from the folder at CrsDataHelper.NmdRoot. One route returns an
 * id/title pair for each entry that ParseDir finds there. The other returns a single document's
 * content by id.
 */
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using crs.Helpers;

namespace WSReport.Web.Controllers
{
	public class NmdDocumentController : BaseDocumentController
	{
		/// <summary>
		/// Получает список карточек со списками документов НМД
		/// </summary>
		/// <returns>
		/// [
		///		{
		///			title: '',
		///			id: '',
		///		}
		/// ]
		/// </returns>
		[HttpGet]
		[Route("api/document/nmd")]
		public IHttpActionResult GetNmdList()
		{
			var rootFolderPath = CrsDataHelper.NmdRoot;
			// A missing root folder gives an empty 200 response, not an empty array, so clients
			// must handle both.
			if (!System.IO.Directory.Exists(rootFolderPath))
				return Ok();
			var fsEntry = CrsDataHelper.ParseDir(rootFolderPath).Select(f => new { id=f.Id, title=f.Name}).ToArray();
			return Ok(fsEntry);
		}

		[HttpGet]
		[Route("api/document/nmd/{docId}/content")]
		public HttpResponseMessage GetNmdContent(string docId)
		{
			var doc = CrsDataHelper.GetFsDocumentContent(CrsDataHelper.NmdRoot, docId);
			return CreateContentHttpResponseMessage(doc);
		}
	}
}
