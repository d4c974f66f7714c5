// Stand-in for WCF RIA Services (System.ServiceModel.DomainServices.*), which no registry serves: only the members this project calls, plus the host part IIS and the RIA runtime would play.
using System;
using System.Collections.Generic;

namespace System.ServiceModel.DomainServices.Server.ApplicationServices
{
	/// <summary>
	/// The user an authentication service hands to the client: a name and roles; an empty name is
	/// the anonymous user.
	/// </summary>
	public class UserBase
	{
		public UserBase()
		{
			Name = string.Empty;
			Roles = new string[0];
		}

		public string Name { get; set; }

		public IEnumerable<string> Roles { get; set; }

		public bool IsAuthenticated
		{
			get { return !string.IsNullOrEmpty(Name); }
		}
	}
}
