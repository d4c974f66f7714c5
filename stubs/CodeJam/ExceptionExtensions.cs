// Stand-in for the CodeJam library (namespace CodeJam), which no registry serves: only the members this project calls.
using System;
using System.Text;

namespace CodeJam
{
	public static class ExceptionExtensions
	{
		/// <summary>
		/// The full text of an exception for a log or a report: for it and each inner exception
		/// (every one of an AggregateException), the type, the message and the stack trace.
		/// </summary>
		public static string ToDiagnosticString(this Exception ex)
		{
			if (ex == null)
				return string.Empty;
			var sb = new StringBuilder();
			Append(sb, ex, 0);
			return sb.ToString();
		}

		static void Append(StringBuilder sb, Exception ex, int depth)
		{
			var indent = new string(' ', depth * 2);
			if (depth > 0)
				sb.Append(indent).AppendLine("--- Inner exception ---");
			sb.Append(indent).Append("Exception: ").AppendLine(ex.GetType().FullName);
			sb.Append(indent).Append("Message: ").AppendLine(ex.Message);
			if (!string.IsNullOrEmpty(ex.StackTrace))
			{
				sb.Append(indent).AppendLine("Stack trace:");
				foreach (var line in ex.StackTrace.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
					sb.Append(indent).AppendLine(line);
			}

			var aggregate = ex as AggregateException;
			if (aggregate != null)
			{
				foreach (var inner in aggregate.InnerExceptions)
					Append(sb, inner, depth + 1);
			}
			else if (ex.InnerException != null)
			{
				Append(sb, ex.InnerException, depth + 1);
			}
		}
	}
}
