// Stand-in for WCF RIA Services (System.ServiceModel.DomainServices.*), which no registry serves: only the members this project calls, plus the host part IIS and the RIA runtime would play.
using System;
using System.Reflection;

namespace System.ServiceModel.DomainServices.Server
{
	/// <summary>
	/// An invoke operation to run: the service method and its argument values, in parameter order.
	/// </summary>
	public class InvokeDescription
	{
		public InvokeDescription(MethodInfo method, object[] parameterValues)
		{
			Method = method;
			ParameterValues = parameterValues ?? new object[0];
		}

		public MethodInfo Method { get; private set; }

		public object[] ParameterValues { get; private set; }
	}
}
