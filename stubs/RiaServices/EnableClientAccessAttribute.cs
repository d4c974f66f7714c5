// Stand-in for WCF RIA Services (System.ServiceModel.DomainServices.*), which no registry serves: only the members this project calls, plus the host part IIS and the RIA runtime would play.
using System;

namespace System.ServiceModel.DomainServices.Hosting
{
	/// <summary>
	/// Marks a domain service the host serves. RequiresSecureEndpoint is accepted; this host serves over either scheme.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class EnableClientAccessAttribute : Attribute
	{
		public bool RequiresSecureEndpoint { get; set; }
	}
}
