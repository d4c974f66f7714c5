// Stand-in for WCF RIA Services (System.ServiceModel.DomainServices.*), which no registry serves: only the members this project calls, plus the host part IIS and the RIA runtime would play.
using System;

namespace System.ServiceModel.DomainServices.Server
{
	/// <summary>
	/// The error given to DomainService.OnError.
	/// </summary>
	public class DomainServiceErrorInfo
	{
		public DomainServiceErrorInfo(Exception error)
		{
			Error = error;
		}

		public Exception Error { get; private set; }
	}
}
