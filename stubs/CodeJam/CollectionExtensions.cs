// Stand-in for the CodeJam library (namespace CodeJam.Collections), which no registry serves: only the members this project calls.
using System;
using System.Collections.Generic;

namespace CodeJam.Collections
{
	public static class CollectionExtensions
	{
		/// <summary>
		/// The items with distinct keys, keeping the first item of each key, in source order.
		/// </summary>
		public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
		{
			var seen = new HashSet<TKey>();
			foreach (var item in source)
			{
				if (seen.Add(keySelector(item)))
					yield return item;
			}
		}

		/// <summary>
		/// The value under the key, or the type's default when the key is missing.
		/// </summary>
		public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
		{
			TValue value;
			return dictionary.TryGetValue(key, out value) ? value : default(TValue);
		}
	}
}
