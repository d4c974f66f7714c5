// Stand-in for WCF RIA Services (System.ServiceModel.DomainServices.*), which no registry serves: only the members this project calls, plus the host part IIS and the RIA runtime would play.
using System;

namespace System.ServiceModel.DomainServices.Server
{
	/// <summary>
	/// A set of entity changes given to DomainService.Submit. No service here declares change
	/// operations, so it carries only whether one of its entries failed.
	/// </summary>
	public class ChangeSet
	{
		public bool HasError { get; set; }
	}
}
