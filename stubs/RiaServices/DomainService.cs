// Stand-in for WCF RIA Services (System.ServiceModel.DomainServices.*), which no registry serves: only the members this project calls, plus the host part IIS and the RIA runtime would play.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace System.ServiceModel.DomainServices.Server
{
	/// <summary>
	/// Base of the domain services. Its operations are public methods of the subclass; the host
	/// (DomainServiceHttpHandler) creates the service, calls Initialize, then Invoke, then Dispose.
	/// </summary>
	public abstract class DomainService : IDisposable
	{
		/// <summary>
		/// The context given to Initialize: who is calling.
		/// </summary>
		protected DomainServiceContext ServiceContext { get; private set; }

		public virtual void Initialize(DomainServiceContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			ServiceContext = context;
		}

		/// <summary>
		/// Runs the change set after AuthorizeChangeSet allowed it; true when no entry failed.
		/// </summary>
		public virtual bool Submit(ChangeSet changeSet)
		{
			if (changeSet == null)
				throw new ArgumentNullException("changeSet");
			if (!AuthorizeChangeSet())
				throw new UnauthorizedAccessException("The change set is not authorized.");
			return !changeSet.HasError;
		}

		/// <summary>
		/// Calls the query method described and returns its rows; the total count is not computed (-1).
		/// </summary>
		public virtual IEnumerable Query(QueryDescription queryDescription, out IEnumerable<ValidationResult> validationErrors, out int totalCount)
		{
			if (queryDescription == null)
				throw new ArgumentNullException("queryDescription");
			validationErrors = new ValidationResult[0];
			totalCount = -1;
			return (IEnumerable)CallOperation(queryDescription.Method, queryDescription.ParameterValues);
		}

		/// <summary>
		/// Calls the operation described and returns its result (null for a void method).
		/// </summary>
		public virtual object Invoke(InvokeDescription invokeDescription, out IEnumerable<ValidationResult> validationErrors)
		{
			if (invokeDescription == null)
				throw new ArgumentNullException("invokeDescription");
			validationErrors = new ValidationResult[0];
			return CallOperation(invokeDescription.Method, invokeDescription.ParameterValues);
		}

		/// <summary>
		/// Called with the exception an operation threw, before it goes on to the caller.
		/// </summary>
		protected virtual void OnError(DomainServiceErrorInfo errorInfo)
		{
		}

		protected virtual bool AuthorizeChangeSet()
		{
			return true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Calls the method on this service by reflection. The operation's own exception (not the
		/// reflection wrapper) is reported to OnError and rethrown with its stack trace.
		/// </summary>
		object CallOperation(MethodInfo method, object[] parameterValues)
		{
			if (method == null)
				throw new ArgumentException("The operation method is not given.");
			try
			{
				return method.Invoke(this, parameterValues ?? new object[0]);
			}
			catch (TargetInvocationException ex) when (ex.InnerException != null)
			{
				OnError(new DomainServiceErrorInfo(ex.InnerException));
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
		}
	}
}
