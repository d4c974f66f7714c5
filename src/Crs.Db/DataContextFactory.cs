namespace Crs.Db
{
	/// <summary>Создание контекстов БД</summary>
	public static class DataContextFactory
	{
		/// <summary>Контекст БД udpsys (пользователи, профили, модули, журнал)</summary>
		public static UdpContext CreateUdpsysContext()
		{
			return new UdpContext();
		}
	}
}
