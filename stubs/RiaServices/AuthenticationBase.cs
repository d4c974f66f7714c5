// Stand-in for WCF RIA Services (System.ServiceModel.DomainServices.*), which no registry serves: only the members this project calls, plus the host part IIS and the RIA runtime would play.
using System;
using System.Security.Principal;

namespace System.ServiceModel.DomainServices.Server.ApplicationServices
{
	/// <summary>
	/// Base of an authentication domain service. Its operations GetUser, Login and Logout are
	/// served like any [Invoke] operation. Here there is no membership store and no forms
	/// authentication: the user comes from the request's principal (IIS Windows authentication, or
	/// its stand-in), ValidateUser refuses every password and the token methods do nothing.
	/// </summary>
	public abstract class AuthenticationBase<T> : DomainService
		where T : UserBase, new()
	{
		/// <summary>
		/// The current user: the authenticated one, or the anonymous user.
		/// </summary>
		[Invoke]
		public T GetUser()
		{
			var principal = ServiceContext == null ? null : ServiceContext.User;
			if (principal != null && principal.Identity != null && principal.Identity.IsAuthenticated)
				return GetAuthenticatedUser(principal);
			return GetAnonymousUser();
		}

		/// <summary>
		/// Signs in with a user name and password; null when ValidateUser refuses them.
		/// </summary>
		[Invoke]
		public T Login(string userName, string password, bool isPersistent, string customData)
		{
			if (!ValidateUser(userName, password))
				return null;
			var principal = new GenericPrincipal(new GenericIdentity(userName), new string[0]);
			IssueAuthenticationToken(principal, isPersistent);
			return GetAuthenticatedUser(principal);
		}

		/// <summary>
		/// Signs out and returns the anonymous user.
		/// </summary>
		[Invoke]
		public T Logout()
		{
			ClearAuthenticationToken();
			return GetAnonymousUser();
		}

		protected virtual T GetAuthenticatedUser(IPrincipal principal)
		{
			var user = CreateUser();
			user.Name = principal.Identity.Name;
			return user;
		}

		protected virtual T GetAnonymousUser()
		{
			return CreateUser();
		}

		protected virtual T CreateUser()
		{
			return new T();
		}

		protected virtual bool ValidateUser(string userName, string password)
		{
			return false;
		}

		protected virtual void IssueAuthenticationToken(IPrincipal principal, bool isPersistent)
		{
		}

		protected virtual void ClearAuthenticationToken()
		{
		}
	}
}
