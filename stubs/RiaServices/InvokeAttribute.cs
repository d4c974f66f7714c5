// Stand-in for WCF RIA Services (System.ServiceModel.DomainServices.*), which no registry serves: only the members this project calls, plus the host part IIS and the RIA runtime would play.
using System;

namespace System.ServiceModel.DomainServices.Server
{
	/// <summary>
	/// Marks a public method of a domain service as an operation the host serves.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class InvokeAttribute : Attribute
	{
	}
}
