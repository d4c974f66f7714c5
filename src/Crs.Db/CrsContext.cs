/*
 * Opens the wellsite PostgreSQL database through linq2db and exposes one table property per mapped
 * entity. The connection options are built once, lazily, from the named connection string and
 * shared by every instance. Each table property returns a fresh queryable on each access; SQL runs
 * only when a query is enumerated. The context owns its connection, so callers wrap it in using.
 */
using System;
using System.Configuration;
using LinqToDB;
using LinqToDB.Data;

namespace Crs.Db
{
	/// <summary>Контекст БД wellsite (строка подключения «CrsContext» в Web.config)</summary>
	public class CrsContext : DataConnection
	{
		/// <summary>
		/// The name looked up in connectionStrings; renaming the config entry without this constant
		/// breaks the first construction.
		/// </summary>
		public const string ConnectionStringName = "CrsContext";

		/// <summary>
		/// Lazy builds the options on first use, thread-safely in its default mode, so the config
		/// is read once per application domain. A missing entry would throw there, and Lazy in that
		/// mode caches the exception for later constructions.
		/// </summary>
		private static readonly Lazy<DataOptions> DefaultOptions =
			new Lazy<DataOptions>(() => new DataOptions().UsePostgreSQL(ReadConnectionString(ConnectionStringName)));

		/// <summary>
		/// Every instance reuses the same DataOptions, so all contexts talk to the same database.
		/// </summary>
		public CrsContext()
			: base(DefaultOptions.Value)
		{
		}

		/// <summary>Строка подключения из connectionStrings конфигурации</summary>
		internal static string ReadConnectionString(string name)
		{
			// The indexer returns null for an unknown name, so reading ConnectionString then
			// throws NullReferenceException.
			return ConfigurationManager.ConnectionStrings[name].ConnectionString;
		}

		/// <summary>Таблица по типу; для файлов без using LinqToDB</summary>
		public ITable<T> GetTable<T>() where T : class => DataExtensions.GetTable<T>(this);

		/// <summary>
		/// Every property below calls GetTable&lt;T&gt; on each access; the returned table is a
		/// query root, not loaded data.
		/// </summary>
		public ITable<APP_settings> APP_settings => GetTable<APP_settings>();
		public ITable<CRS_agreement> CRS_agreement => GetTable<CRS_agreement>();
		public ITable<CRS_doc_object> CRS_doc_object => GetTable<CRS_doc_object>();
		public ITable<CRS_doc_project> CRS_doc_project => GetTable<CRS_doc_project>();
		public ITable<CRS_doc_sanction> CRS_doc_sanction => GetTable<CRS_doc_sanction>();
		public ITable<CRS_document2object> CRS_document2object => GetTable<CRS_document2object>();
		public ITable<CRS_dzo_rating> CRS_dzo_rating => GetTable<CRS_dzo_rating>();
		public ITable<CRS_dzo_rating_param> CRS_dzo_rating_param => GetTable<CRS_dzo_rating_param>();
		public ITable<CRS_nsi_field> CRS_nsi_field => GetTable<CRS_nsi_field>();
		public ITable<CRS_nsi_well> CRS_nsi_well => GetTable<CRS_nsi_well>();
		public ITable<CRS_ois_well> CRS_ois_well => GetTable<CRS_ois_well>();
		public ITable<CRS_ref_doc_type> CRS_ref_doc_type => GetTable<CRS_ref_doc_type>();
		public ITable<CRS_ref_field> CRS_ref_field => GetTable<CRS_ref_field>();
		public ITable<CRS_ref_geological_horizon> CRS_ref_geological_horizon => GetTable<CRS_ref_geological_horizon>();
		public ITable<CRS_report> CRS_report => GetTable<CRS_report>();
		public ITable<CRS_sap_spp> CRS_sap_spp => GetTable<CRS_sap_spp>();
		public ITable<CRS_sap_transaction> CRS_sap_transaction => GetTable<CRS_sap_transaction>();
		public ITable<CRS_SapVendor> CRS_SapVendor => GetTable<CRS_SapVendor>();
		public ITable<CRS_smb_well> CRS_smb_well => GetTable<CRS_smb_well>();
		public ITable<CRS_v_drill_plan> CRS_v_drill_plan => GetTable<CRS_v_drill_plan>();
		/// <summary>
		/// REF_ tables: reference data read alongside the CRS tables.
		/// </summary>
		public ITable<REF_company> REF_company => GetTable<REF_company>();
		public ITable<REF_drill_schema> REF_drill_schema => GetTable<REF_drill_schema>();
		public ITable<REF_geo_horizon> REF_geo_horizon => GetTable<REF_geo_horizon>();
		public ITable<REF_liquidation_reason> REF_liquidation_reason => GetTable<REF_liquidation_reason>();
		public ITable<REF_locality> REF_locality => GetTable<REF_locality>();
		public ITable<REF_losttime_reason> REF_losttime_reason => GetTable<REF_losttime_reason>();
		public ITable<REF_operator> REF_operator => GetTable<REF_operator>();
		public ITable<REF_well> REF_well => GetTable<REF_well>();
		public ITable<REF_well_category> REF_well_category => GetTable<REF_well_category>();
		public ITable<REF_well_cluster> REF_well_cluster => GetTable<REF_well_cluster>();
		/// <summary>
		/// TblNarZakaz tables: work orders, their positions, stages, days and wells;
		/// CRS_smb_well.uidNarZakazWell points into TblNarZakazWell.
		/// </summary>
		public ITable<TblNarZakaz> TblNarZakaz => GetTable<TblNarZakaz>();
		public ITable<TblNarZakaz2Object> TblNarZakaz2Object => GetTable<TblNarZakaz2Object>();
		public ITable<TblNarZakazPosition> TblNarZakazPosition => GetTable<TblNarZakazPosition>();
		public ITable<TblNarZakazPosition2Stage> TblNarZakazPosition2Stage => GetTable<TblNarZakazPosition2Stage>();
		public ITable<TblNarZakazPositionDay> TblNarZakazPositionDay => GetTable<TblNarZakazPositionDay>();
		public ITable<TblNarZakazStage> TblNarZakazStage => GetTable<TblNarZakazStage>();
		public ITable<TblNarZakazWell> TblNarZakazWell => GetTable<TblNarZakazWell>();
		/// <summary>
		/// SAP calculation sets and their items; CRS_sap_transaction.uidCalculationSet points into
		/// TblSapCalculationSet.
		/// </summary>
		public ITable<TblSapCalculationSet> TblSapCalculationSet => GetTable<TblSapCalculationSet>();
		public ITable<TblSapCalculationSetItems> TblSapCalculationSetItems => GetTable<TblSapCalculationSetItems>();
		/// <summary>
		/// wsr_ tables: well-site reporting data; wsr_well_work.dbid is the GTM id used across CRS
		/// tables.
		/// </summary>
		public ITable<wsr_activity> wsr_activity => GetTable<wsr_activity>();
		public ITable<wsr_complex> wsr_complex => GetTable<wsr_complex>();
		public ITable<wsr_drill_activity> wsr_drill_activity => GetTable<wsr_drill_activity>();
		public ITable<wsr_drill_base_work> wsr_drill_base_work => GetTable<wsr_drill_base_work>();
		public ITable<wsr_drill_stage> wsr_drill_stage => GetTable<wsr_drill_stage>();
		public ITable<wsr_drill_stage_fact> wsr_drill_stage_fact => GetTable<wsr_drill_stage_fact>();
		public ITable<wsr_drill_time_balance> wsr_drill_time_balance => GetTable<wsr_drill_time_balance>();
		public ITable<wsr_losttime_incident> wsr_losttime_incident => GetTable<wsr_losttime_incident>();
		public ITable<wsr_stage> wsr_stage => GetTable<wsr_stage>();
		/// <summary>
		/// Joined with CRS_smb_well on uidSmbGtm to pick wells of one drill type in the pivot.
		/// </summary>
		public ITable<wsr_well_work> wsr_well_work => GetTable<wsr_well_work>();
		public ITable<wsr_wellbore> wsr_wellbore => GetTable<wsr_wellbore>();
	}
}
