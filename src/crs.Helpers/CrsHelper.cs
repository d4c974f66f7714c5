using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Caching;
using LinqToDB;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json;
using NLog;

namespace crs.Helpers
{
	/// <summary>Общие вспомогательные методы: журнал NLog, безопасный вызов, кэш, мелкие расширения</summary>
	public static class CrsHelper
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

		private static LogLevel ToLogLevel(TraceEventType level)
		{
			switch (level)
			{
				case TraceEventType.Critical: return LogLevel.Fatal;
				case TraceEventType.Error: return LogLevel.Error;
				case TraceEventType.Warning: return LogLevel.Warn;
				case TraceEventType.Verbose: return LogLevel.Debug;
				default: return LogLevel.Info;
			}
		}

		/// <summary>Записать исключение в журнал</summary>
		public static void WriteException(this ILogger log, Exception ex, TraceEventType level = TraceEventType.Error, string message = null)
		{
			(log ?? Log).Log(ToLogLevel(level), ex, message ?? ex?.Message);
		}

		/// <summary>Записать строку в журнал</summary>
		public static void WriteEntry(this ILogger log, string text, TraceEventType level = TraceEventType.Information)
		{
			(log ?? Log).Log(ToLogLevel(level), text);
		}

		/// <summary>Сбросить буферы журнала</summary>
		public static void FlushLog()
		{
			LogManager.Flush();
		}

		/// <summary>Выполнить действие, не выпуская исключение: оно пишется в журнал</summary>
		public static void SafeExecute(Action action, TraceEventType level = TraceEventType.Error, string message = null)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				WriteException(Log, ex, level, message);
				FlushLog();
			}
		}

		/// <summary>Значение из кэша нужного типа или default</summary>
		public static T CrsGetData<T>(this ObjectCache cache, string key)
		{
			return cache.Get(key) is T value ? value : default(T);
		}

		/// <summary>Положить значение в кэш со скользящим сроком</summary>
		public static void CrsAddSlidingTime(this ObjectCache cache, string key, object value, TimeSpan slidingExpiration, CacheEntryRemovedCallback removedCallback = null)
		{
			cache.Set(key, value, new CacheItemPolicy { SlidingExpiration = slidingExpiration, RemovedCallback = removedCallback });
		}

		/// <summary>Сравнение строки с шаблоном, как оператор Like в VB (*, ?, #, [..])</summary>
		public static bool CrsVbLike(this string s, string pattern)
		{
			return LikeOperator.LikeString(s ?? "", pattern ?? "", CompareMethod.Text);
		}

		/// <summary>SQL LIKE: строка и шаблон, переводится linq2db в запрос</summary>
		[Sql.Expression("{0} LIKE {1}", PreferServerSide = true, IsPredicate = true)]
		public static bool Like(this string matchExpression, string pattern)
		{
			return Sql.Like(matchExpression, pattern) == true;
		}

		public static IEnumerable<T> CrsEmptyIfNull<T>(this IEnumerable<T> source)
		{
			return source ?? Enumerable.Empty<T>();
		}

		public static TValue CrsGetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue))
		{
			TValue value;
			return key != null && dictionary.TryGetValue(key, out value) ? value : defaultValue;
		}

		/// <summary>Объект в виде JSON для журнала; null даёт "null"</summary>
		public static string FormatJson(this object value)
		{
			return JsonConvert.SerializeObject(value, Formatting.Indented);
		}

		/// <summary>Отображаемое имя элемента перечисления из [Display]; иначе его имя, если nameIfNone</summary>
		public static string GetEnumDisplayName<T>(this T value, bool nameIfNone) where T : struct
		{
			var member = typeof(T).GetField(value.ToString());
			var display = member?.GetCustomAttributes(typeof(DisplayAttribute), false).OfType<DisplayAttribute>().FirstOrDefault();
			return display?.GetName() ?? (nameIfNone ? value.ToString() : null);
		}
	}
}
