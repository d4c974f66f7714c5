/*
 * Configures Web API for the service. It maps xml and json URL extensions to formatters and
 * registers six inline route constraints, each accepting only the member names of one enum. It
 * then maps attribute routes with those constraints and publishes an OData endpoint at "odata"
 * with seven entity sets.
 */
using Crs.Db;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.OData.Edm;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Routing;

namespace WSReport.Web
{
	public static class WebApiConfig
	{
		public static void Register(HttpConfiguration config)
		{
			// These mappings take effect only on routes that capture an ext value, for example a
			// URL ending in .json returning application/json.
			config.Formatters.XmlFormatter.AddUriPathExtensionMapping("xml", "application/xml");
			config.Formatters.JsonFormatter.AddUriPathExtensionMapping("json", "application/json");

			// The constraint names must be in the resolver before MapHttpAttributeRoutes runs.
			// That call parses inline constraints such as {x:drilltypeenum}, and an unknown name
			// there fails route registration.
			var constraintResolver = new DefaultInlineConstraintResolver();
			constraintResolver.ConstraintMap.Add("drilltypeenum", typeof(DrillTypeEnumContraint));
			constraintResolver.ConstraintMap.Add("wellstateenum", typeof(WellStateEnumContraint));
			constraintResolver.ConstraintMap.Add("profiletypeenum", typeof(ProfileTypeEnumContraint));
			constraintResolver.ConstraintMap.Add("dn7gsenum", typeof(Dn7GsEnumContraint));
			constraintResolver.ConstraintMap.Add("dn7nnsenum", typeof(Dn7NnsEnumContraint));
			constraintResolver.ConstraintMap.Add("periodtypeenum", typeof(PeriodTypeEnumContraint));

			config.MapHttpAttributeRoutes(constraintResolver);

			var builder = new ODataConventionModelBuilder();
			// This enables $count, $filter, $orderby, $expand and $select for OData queries.
			// MaxTop(null) leaves $top without an upper limit.
			config.Count().Filter().OrderBy().Expand().Select().MaxTop(null);
			// Each set name becomes a URL segment under the route prefix, e.g. odata/Agreements.
			builder.EntitySet<crs.Api.AgreementItem>("Agreements");
			builder.EntitySet<crs.Api.PsdOdataItem>("Psd");
			builder.EntitySet<crs.Api.RdOdataItem>("Rd");
			builder.EntitySet<crs.Api.WellDocOdataItem>("WellDoc");
			builder.EntitySet<crs.Api.Company>("Company");
			builder.EntitySet<crs.Api.RefWellGtm>("RefWellGtm");
			builder.EntitySet<crs.Api.FsEntry>("FsEntry");
			
			config.MapODataServiceRoute(
				"ODataRoute", "odata", builder.GetEdmModel());
		}
		static IEdmModel GenerateEdmModel()
		{
			ODataConventionModelBuilder builder = new ODataConventionModelBuilder();
			return builder.GetEdmModel();
		}

		/// <summary>
		/// The name set is built once per constraint instance and compares without case. For a
		/// member named Foo, "foo" and "FOO" match, but "1" does not, because only names are stored
		/// and not numeric values.
		/// </summary>
		private abstract class EnumConstraint<TEnum> : IHttpRouteConstraint where TEnum : struct
		{
			private readonly HashSet<string> _items = new HashSet<string>(
				Enum.GetValues(typeof(TEnum)).Cast<TEnum>().Select(e => e.ToString()),
				StringComparer.OrdinalIgnoreCase);

			public bool Match(System.Net.Http.HttpRequestMessage request, IHttpRoute route, string parameterName,
				IDictionary<string, object> values, HttpRouteDirection routeDirection)
			{
				object parameterValue;
				// A route value that is absent makes the constraint fail, so the route is skipped.
				if (values.TryGetValue(parameterName, out parameterValue))
				{
					var parameterValueString = Convert.ToString(parameterValue, CultureInfo.InvariantCulture);
					return _items.Contains(parameterValueString);
				}
				return false;
			}
		}

		private class DrillTypeEnumContraint : EnumConstraint<DrillTypeEnum> { }

		private class WellStateEnumContraint : EnumConstraint<WellStateEnum> { }

		/// <summary>
		/// The profiletypeenum token checks against Dn7WellTypeEnum member names.
		/// </summary>
		private class ProfileTypeEnumContraint : EnumConstraint<Dn7WellTypeEnum> { }

		private class Dn7GsEnumContraint : EnumConstraint<Dn7GsEnum> { }

		private class Dn7NnsEnumContraint : EnumConstraint<Dn7NnsEnum> { }

		private class PeriodTypeEnumContraint : EnumConstraint<PeriodTypeEnum> { }
	}
}
