/*
 * Opens LinqToDB connections to the PostgreSQL udpsys database. The connection string is read once
 * and then reused. The class also exposes typed tables for users, profiles, modules, logs and
 * mailing settings.
 */
using System;
using crs.model.Db;
using LinqToDB;
using LinqToDB.Data;

namespace Crs.Db
{
	/// <summary>Контекст БД udpsys (строка подключения «UdpContext» в Web.config)</summary>
	public class UdpContext : DataConnection
	{
		public const string ConnectionStringName = "UdpContext";

		/// <summary>
		/// Lazy reads the connection string and builds the options on first construction. Later
		/// instances reuse them, so a changed configuration is not seen until the process restarts.
		/// </summary>
		private static readonly Lazy<DataOptions> DefaultOptions =
			new Lazy<DataOptions>(() => new DataOptions().UsePostgreSQL(CrsContext.ReadConnectionString(ConnectionStringName)));

		/// <summary>
		/// Each instance is its own DataConnection, which is IDisposable and should be disposed
		/// after use.
		/// </summary>
		public UdpContext()
			: base(DefaultOptions.Value)
		{
		}

		/// <summary>Таблица по типу; для файлов без using LinqToDB</summary>
		public ITable<T> GetTable<T>() where T : class => DataExtensions.GetTable<T>(this);

		/// <summary>
		/// Each property returns a new query handle. Nothing is loaded until a query is run.
		/// </summary>
		public ITable<udp_Users> udp_Users => GetTable<udp_Users>();
		public ITable<udp_Profiles> udp_Profiles => GetTable<udp_Profiles>();
		public ITable<udp_UserProfiles> udp_UserProfiles => GetTable<udp_UserProfiles>();
		public ITable<udp_Modules> udp_Modules => GetTable<udp_Modules>();
		public ITable<udp_Log> udp_Log => GetTable<udp_Log>();
		public ITable<udp_IntegrationLog> udp_IntegrationLog => GetTable<udp_IntegrationLog>();
		public ITable<udp_DashboardMailingSettings> udp_DashboardMailingSettings => GetTable<udp_DashboardMailingSettings>();
	}
}
