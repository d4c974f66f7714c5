/*
 * Copies a value that the action stored in the request properties into a response content header,
 * under the name given to the constructor. It then makes sure that name is listed in
 * Access-Control-Expose-Headers, so that cross-origin scripts can read the header.
 */
using System.Linq;
using System.Net.Http;
using System.Web.Http.Filters;

namespace WSReport.Web.Attributes
{
	public class AddCustomHeaderAttribute : ActionFilterAttribute
	{
		#region Constants

		private const string EXPOSE_HEADERS_HEADER = "Access-Control-Expose-Headers";

		#endregion

		#region Private members

		private readonly string _customHeaderName;

		#endregion

		#region Constructors

		public AddCustomHeaderAttribute(string customHeaderName)
		{
			_customHeaderName = customHeaderName;
		}

		#endregion

		#region Methods

		public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
		{
			// An action that threw has no response: its exception goes on unmasked.
			if (actionExecutedContext.Exception != null)
				return;
			// The action must have stored a value under this same key, because the properties
			// indexer throws when the key is absent.
			var value = actionExecutedContext.Request.Properties[_customHeaderName];
			var header = actionExecutedContext.Response.Content.Headers;
			header.Add(_customHeaderName, value.ToString());
			if (!header.Contains(EXPOSE_HEADERS_HEADER))
			{
				header.Add(EXPOSE_HEADERS_HEADER, _customHeaderName);
			}
			else
			{
				// The existing values are copied into a list and the name is appended only if it
				// is missing, then the header is re-added, so X-A plus X-Total gives X-A, X-Total
				// with no duplicate.
				var exposeHeader = header.Where(x => x.Key == EXPOSE_HEADERS_HEADER).First();
				var exposeHeaderValues = exposeHeader.Value.ToList();
				if (!exposeHeaderValues.Contains(_customHeaderName))
				{
					exposeHeaderValues.Add(_customHeaderName);
					header.Remove(EXPOSE_HEADERS_HEADER);
					header.Add(EXPOSE_HEADERS_HEADER, exposeHeaderValues);
				}
			}
		}

		#endregion
	}
}
