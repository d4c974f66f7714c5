namespace Crs.Db.Integration.Smb
{
	/// <summary>Действие пользователя в журнале udpsys</summary>
	public enum UDSLogAction
	{
		/// <summary>Вход в систему</summary>
		Login = 1,
		/// <summary>Выход из системы</summary>
		Logoff = 2,
		/// <summary>Выполнение операции</summary>
		Выполнение = 3,
	}
}
