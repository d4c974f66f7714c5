// Stand-in for IIS Windows authentication, a sign-in service: a request with HTTP Basic credentials becomes a Windows identity of that user name. The password is not checked.
using System;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;

namespace Stubs.WindowsAuth
{
	/// <summary>
	/// On AuthenticateRequest, "Authorization: Basic base64(user:password)" makes the request's
	/// user a signed-in WindowsIdentity named user; without it the request stays anonymous. A 401
	/// answer gets a Basic challenge, as IIS adds its own.
	/// </summary>
	public class BasicWindowsIdentityModule : IHttpModule
	{
		public void Init(HttpApplication application)
		{
			application.AuthenticateRequest += OnAuthenticateRequest;
			application.EndRequest += OnEndRequest;
		}

		public void Dispose()
		{
		}

		static void OnAuthenticateRequest(object sender, EventArgs e)
		{
			var context = ((HttpApplication)sender).Context;
			var userName = GetBasicUserName(context.Request.Headers["Authorization"]);
			if (string.IsNullOrEmpty(userName))
				return;

			var principal = new GenericPrincipal(new SignedInWindowsIdentity(userName), new string[0]);
			context.User = principal;
			Thread.CurrentPrincipal = principal;
		}

		static void OnEndRequest(object sender, EventArgs e)
		{
			var response = ((HttpApplication)sender).Context.Response;
			if (response.StatusCode == 401)
				response.AppendHeader("WWW-Authenticate", "Basic realm=\"WSReport\"");
		}

		/// <summary>
		/// The user name of a Basic Authorization header; null when the header is missing or not Basic.
		/// </summary>
		static string GetBasicUserName(string header)
		{
			const string scheme = "Basic ";
			if (header == null || !header.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
				return null;
			string credentials;
			try
			{
				credentials = Encoding.UTF8.GetString(System.Convert.FromBase64String(header.Substring(scheme.Length).Trim()));
			}
			catch (FormatException)
			{
				return null;
			}
			var colon = credentials.IndexOf(':');
			return (colon < 0 ? credentials : credentials.Substring(0, colon)).Trim();
		}
	}

	/// <summary>
	/// A WindowsIdentity that answers the signed-in user's name. The base is built over token 0
	/// (on Mono that is the process's uid-0 account); only Name and IsAuthenticated are meant to be read.
	/// </summary>
	public class SignedInWindowsIdentity : WindowsIdentity
	{
		readonly string _name;

		public SignedInWindowsIdentity(string name)
			: base(IntPtr.Zero)
		{
			_name = name;
		}

		public override string Name
		{
			get { return _name; }
		}

		public override bool IsAuthenticated
		{
			get { return true; }
		}
	}
}
