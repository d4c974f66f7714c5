// Stand-in for WCF RIA Services (System.ServiceModel.DomainServices.*), which no registry serves: only the members this project calls, plus the host part IIS and the RIA runtime would play.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel.DomainServices.Server;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.ServiceModel.DomainServices.Hosting
{
	/// <summary>
	/// Serves the [Invoke] operations of the domain services marked [EnableClientAccess] at
	/// ~/Services/&lt;type full name, dots as dashes&gt;.svc/json/&lt;operation&gt; (GET or POST).
	/// Arguments come from the query string or from a JSON object body, by parameter name; the
	/// result is written as JSON; an error answers 500 with {"error": message}.
	/// </summary>
	public class DomainServiceHttpHandler : IHttpHandler
	{
		static readonly Regex PathPattern = new Regex(@"^~/Services/(?<service>[^/]+)\.svc/json/(?<operation>[^/]+)/?$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
		{
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		public bool IsReusable
		{
			get { return true; }
		}

		public void ProcessRequest(HttpContext context)
		{
			var request = context.Request;
			var match = PathPattern.Match(VirtualPathUtility.ToAppRelative(request.Path));
			var serviceType = match.Success ? FindServiceType(match.Groups["service"].Value.Replace('-', '.')) : null;
			if (serviceType == null)
			{
				WriteError(context, 404, "No such domain service.");
				return;
			}
			var method = FindOperation(serviceType, match.Groups["operation"].Value);
			if (method == null)
			{
				WriteError(context, 404, "No such operation.");
				return;
			}

			object[] arguments;
			try
			{
				arguments = BindArguments(method, request);
			}
			catch (Exception ex)
			{
				WriteError(context, 400, "Bad arguments: " + ex.Message);
				return;
			}

			DomainService service = null;
			try
			{
				service = (DomainService)Activator.CreateInstance(serviceType);
				// IIS gives an anonymous caller an unauthenticated principal with an empty name, not null.
				var user = context.User ?? new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]);
				service.Initialize(new DomainServiceContext(user));

				IEnumerable<ValidationResult> validationErrors;
				var result = service.Invoke(new InvokeDescription(method, arguments), out validationErrors);
				if (validationErrors != null && validationErrors.Any())
				{
					WriteError(context, 400, string.Join("; ", validationErrors.Select(v => v.ErrorMessage)));
					return;
				}
				Write(context, 200, JsonConvert.SerializeObject(result, JsonSettings));
			}
			catch (Exception ex)
			{
				WriteError(context, 500, Unwrap(ex).Message);
			}
			finally
			{
				if (service != null)
					service.Dispose();
			}
		}

		/// <summary>
		/// The concrete DomainService subclass marked [EnableClientAccess] with that full name, in
		/// the loaded assemblies (and the site's bin assemblies); null when there is none.
		/// </summary>
		static Type FindServiceType(string fullName)
		{
			IEnumerable<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies();
			if (HostingEnvironment.IsHosted)
				assemblies = assemblies.Concat(BuildManager.GetReferencedAssemblies().Cast<Assembly>()).Distinct();
			foreach (var assembly in assemblies)
			{
				Type type;
				try
				{
					type = assembly.GetType(fullName, false, true);
				}
				catch (Exception)
				{
					continue;
				}
				if (type != null && typeof(DomainService).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters
					&& Attribute.IsDefined(type, typeof(EnableClientAccessAttribute), true))
					return type;
			}
			return null;
		}

		/// <summary>
		/// The public instance method of that name marked [Invoke]; with overloads, the one with most parameters.
		/// </summary>
		static MethodInfo FindOperation(Type serviceType, string name)
		{
			return serviceType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => m.Name == name && Attribute.IsDefined(m, typeof(InvokeAttribute), true) && !m.ContainsGenericParameters)
				.OrderByDescending(m => m.GetParameters().Length)
				.FirstOrDefault();
		}

		/// <summary>
		/// One value per parameter: from the JSON body's property of that name, else from the query
		/// string, else the parameter's default; a missing non-nullable value type is an error.
		/// </summary>
		static object[] BindArguments(MethodInfo method, HttpRequest request)
		{
			JObject body = null;
			if (request.HttpMethod == "POST")
			{
				string text;
				using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
					text = reader.ReadToEnd();
				if (!string.IsNullOrWhiteSpace(text))
				{
					body = JToken.Parse(text) as JObject;
					if (body == null)
						throw new ArgumentException("the body must be a JSON object.");
				}
			}

			var serializer = JsonSerializer.Create(JsonSettings);
			var parameters = method.GetParameters();
			var values = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				var p = parameters[i];
				var property = body == null ? null : body.Property(p.Name, StringComparison.OrdinalIgnoreCase);
				var queryValues = request.QueryString.GetValues(p.Name);
				if (property != null)
					values[i] = property.Value.ToObject(p.ParameterType, serializer);
				else if (queryValues != null)
					values[i] = FromQueryString(queryValues, p.ParameterType, serializer);
				else if (p.HasDefaultValue)
					values[i] = p.DefaultValue;
				else if (p.ParameterType.IsValueType && Nullable.GetUnderlyingType(p.ParameterType) == null)
					throw new ArgumentException("parameter '" + p.Name + "' is required.");
			}
			return values;
		}

		/// <summary>
		/// A query string value as the parameter type: simple types parsed in the invariant culture;
		/// an array of simple types from repeated keys; anything else read as JSON text.
		/// </summary>
		static object FromQueryString(string[] values, Type type, JsonSerializer serializer)
		{
			var text = values[values.Length - 1];
			if (IsSimple(type))
				return ParseSimple(text, type);
			if (type.IsArray && IsSimple(type.GetElementType()) && !text.TrimStart().StartsWith("["))
			{
				var array = Array.CreateInstance(type.GetElementType(), values.Length);
				for (int i = 0; i < values.Length; i++)
					array.SetValue(ParseSimple(values[i], type.GetElementType()), i);
				return array;
			}
			return JToken.Parse(text).ToObject(type, serializer);
		}

		static bool IsSimple(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime)
				|| type == typeof(decimal);
		}

		static object ParseSimple(string text, Type type)
		{
			if (type == typeof(string))
				return text;
			var underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				if (string.IsNullOrWhiteSpace(text))
					return null;
				type = underlying;
			}
			text = text.Trim();
			if (type == typeof(Guid))
				return Guid.Parse(text);
			if (type == typeof(DateTime))
				return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			if (type == typeof(bool))
			{
				if (text == "1")
					return true;
				if (text == "0")
					return false;
				return bool.Parse(text);
			}
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		static Exception Unwrap(Exception ex)
		{
			while (true)
			{
				var aggregate = ex as AggregateException;
				if (ex is TargetInvocationException && ex.InnerException != null)
					ex = ex.InnerException;
				else if (aggregate != null && aggregate.InnerExceptions.Count == 1)
					ex = aggregate.InnerExceptions[0];
				else
					return ex;
			}
		}

		static void WriteError(HttpContext context, int statusCode, string message)
		{
			Write(context, statusCode, JsonConvert.SerializeObject(new Dictionary<string, string> { { "error", message } }));
		}

		static void Write(HttpContext context, int statusCode, string json)
		{
			var response = context.Response;
			response.Clear();
			response.StatusCode = statusCode;
			response.ContentType = "application/json; charset=utf-8";
			response.ContentEncoding = Encoding.UTF8;
			response.Cache.SetCacheability(HttpCacheability.NoCache);
			response.Write(json);
		}
	}
}
