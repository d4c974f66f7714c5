// Stand-in for BLToolkit (BLToolkit.Data.Linq), which no registry serves: only the members this project calls, handed on to linq2db, BLToolkit's successor.
using System;
using System.Linq;
using System.Linq.Expressions;

namespace BLToolkit.Data.Linq
{
	public static class LinqExtensions
	{
		/// <summary>
		/// UPDATE of the rows the query selects, with the values the setter builds; the number of rows updated.
		/// </summary>
		public static int Update<T>(this IQueryable<T> source, Expression<Func<T, T>> setter)
		{
			return LinqToDB.LinqExtensions.Update(source, setter);
		}
	}
}
