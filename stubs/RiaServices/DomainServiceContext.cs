// Stand-in for WCF RIA Services (System.ServiceModel.DomainServices.*), which no registry serves: only the members this project calls, plus the host part IIS and the RIA runtime would play.
using System;
using System.Security.Principal;

namespace System.ServiceModel.DomainServices.Server
{
	/// <summary>
	/// What a domain service knows of the current call: the calling user.
	/// </summary>
	public class DomainServiceContext
	{
		public DomainServiceContext(IPrincipal user)
		{
			User = user;
		}

		public IPrincipal User { get; private set; }
	}
}
