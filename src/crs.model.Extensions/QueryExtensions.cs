using System;
using System.Collections.Generic;
using System.Linq;

namespace crs.model.Extensions
{
	public static class QueryExtensions
	{
		/// <summary>Чтение без блокировок: в PostgreSQL читатели не блокируются, запрос остаётся как есть</summary>
		public static IQueryable<T> NoLock<T>(this IQueryable<T> source)
		{
			return source;
		}

		/// <summary>Левое соединение в памяти: внутренний элемент null, если пары нет</summary>
		public static IEnumerable<TResult> LeftJoin<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner,
			Func<TOuter, TKey> outerKey, Func<TInner, TKey> innerKey, Func<TOuter, TInner, TResult> result)
			where TInner : class
		{
			var lookup = inner.ToLookup(innerKey);
			return outer.SelectMany(o => lookup[outerKey(o)].DefaultIfEmpty(), result);
		}
	}
}
