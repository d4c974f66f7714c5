/*
 * Serves lesson material over HTTP GET. Two routes list the entries of the "docs" and "videos"
 * categories through CrsDataHelper. Two routes return one item's content by id, looked up under
 * LessonsRoot.
 */
using System.Net.Http;
using System.Web.Http;
using crs.Helpers;

namespace WSReport.Web.Controllers
{
	public class LessonsDocumentController : BaseDocumentController
	{
		[HttpGet]
		[Route("api/lessons/docs")]
		public IHttpActionResult GetDocsFsEntities()
		{
			var fsEntry = CrsDataHelper.GetLessonsEntities("docs");
			return Ok(fsEntry);
		}

		[HttpGet]
		[Route("api/lessons/videos")]
		public IHttpActionResult GetVideoFsEntities()
		{
			var fsEntry = CrsDataHelper.GetLessonsEntities("videos");
			return Ok(fsEntry);
		}

		
		[HttpGet]
		[Route("api/lessons/docs/{docId}/content")]
		public HttpResponseMessage GetLessonDocContent(string docId)
		{
			var doc = CrsDataHelper.GetFsDocumentContent(CrsDataHelper.LessonsRoot, docId);
			// CreateContentHttpResponseMessage, from BaseDocumentController, builds the HTTP
			// response from the looked-up document.
			return CreateContentHttpResponseMessage(doc);
		}

		[HttpGet]
		[Route("api/lessons/videos/{docId}/content")]
		public HttpResponseMessage GetLessonVideoContent(string docId)
		{
			// This is the same call as the docs route. Both resolve docId under LessonsRoot, so
			// the "videos" segment does not change which file is found.
			var doc = CrsDataHelper.GetFsDocumentContent(CrsDataHelper.LessonsRoot, docId);
			return CreateContentHttpResponseMessage(doc);
		}
	}
}
