// Stand-in for WCF RIA Services (System.ServiceModel.DomainServices.*), which no registry serves: only the members this project calls, plus the host part IIS and the RIA runtime would play.
using System;
using System.Reflection;

namespace System.ServiceModel.DomainServices.Server
{
	/// <summary>
	/// A query operation to run: the service method and its argument values.
	/// </summary>
	public class QueryDescription
	{
		public QueryDescription(MethodInfo method, object[] parameterValues)
		{
			Method = method;
			ParameterValues = parameterValues ?? new object[0];
		}

		public MethodInfo Method { get; private set; }

		public object[] ParameterValues { get; private set; }
	}
}
