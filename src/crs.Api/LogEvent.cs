using System;

namespace crs.Api
{
	/// <summary>Событие клиента для журнала «Цереры»</summary>
	public class LogEvent
	{
		public enum LogEventTypeEnum
		{
			/// <summary>Выход пользователя</summary>
			Logoff = 0,
			/// <summary>Запись сообщения</summary>
			Logging = 1,
			/// <summary>Письмо ТВ-факт (не журналируется)</summary>
			TVFactEmail = 2,
		}

		public LogEventTypeEnum EventType { get; set; }

		/// <summary>Модуль-источник (udp_Modules.idf)</summary>
		public Guid AppID { get; set; }

		public string Message { get; set; }
	}
}
