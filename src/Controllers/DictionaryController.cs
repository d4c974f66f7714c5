/*
 * Exposes three read-only GET endpoints, all requiring an authenticated caller, that return
 * reference lists from DictionaryService for the caller's identity. They cover well categories,
 * geological horizons, and horizons limited to one locality. Each result goes back through Ok
 * unchanged.
 */
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Http;
using WSReport.Web.Services;

namespace WSReport.Web.Controllers {
	[Authorize]
	public class DictionaryController : BaseApiController {
		[HttpGet]
		[Route("api/ref-well-category")]
		public async Task<IHttpActionResult> GetRefWellCategories() {
			var data = await DictionaryService.GetRefWellCategoriesAsync(GetIdentity()).ConfigureAwait(false);

			return Ok(data);
		}

		[HttpGet]
		[Route("api/ref-geo-horizon")]
		public async Task<IHttpActionResult> GetRefGeoHorizons() {
			var identity = GetIdentity();
			var ds = new DictionaryService();
			var data = await ds.GetRefGeoHorizonAsync(identity).ConfigureAwait(false);

			return Ok(data);
		}

		[HttpGet]
		[Route("api/ref-geo-horizon/{uidLocality:guid}")]
		public async Task<IHttpActionResult> GetRefGeoHorizons(System.Guid uidLocality) {
			var identity = GetIdentity();
			var data = await DictionaryService.GetRefGeoHorizonAsync(identity, uidLocality).ConfigureAwait(false);

			return Ok(data);
		}
	}
}
