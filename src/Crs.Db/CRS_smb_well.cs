/*
 * Maps the CRS copy of an SMB well work. It links by uidSmbGtm to the well work, the well, the
 * company, the field and the cluster, and keeps their names. It adds codes linking NSI, OIS and
 * work-order wells, actual phase dates, per-operation counts and the free-text specifics used in
 * the pivot. The pivot reads it grouped by uidSmbGtm, keeping the first row per GTM. From this row
 * it copies the names, profile type, contractor, top drive and specifics onto each item.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Скважина (ГТМ) из СМБ с атрибутами, которые ведёт CRS</summary>
	[Table("CRS_smb_well")]
	public class CRS_smb_well
	{
		/// <summary>
		/// Own key, distinct from uidSmbGtm; several rows may share one GTM, and the pivot keeps
		/// only the first it reads.
		/// </summary>
		[Column, PrimaryKey] public Guid dbid { get; set; }
		/// <summary>ГТМ = wsr_well_work.dbid</summary>
		[Column, NotNull] public Guid uidSmbGtm { get; set; }
		/// <summary>Скважина = REF_well.dbid</summary>
		[Column, NotNull] public Guid uidSmbWell { get; set; }
		/// <summary>ДЗО = REF_company.dbid</summary>
		[Column, NotNull] public Guid uidSmbCompany { get; set; }
		/// <summary>
		/// Field and cluster keys are NotNull; their names below may still be null.
		/// </summary>
		[Column, NotNull] public Guid uidSmbLocality { get; set; }
		[Column, NotNull] public Guid uidSmbCluster { get; set; }
		/// <summary>
		/// Company, field, cluster and well names copied into the pivot items; wellName is also the
		/// pivot's sort key.
		/// </summary>
		[Column, Nullable] public string dzoName { get; set; }
		[Column, Nullable] public string dzoShortName { get; set; }
		[Column, Nullable] public string localityName { get; set; }
		[Column, Nullable] public string clusterName { get; set; }
		[Column, Nullable] public string wellName { get; set; }
		/// <summary>
		/// NotNull deletion flag; the pivot query shown does not filter on it.
		/// </summary>
		[Column, NotNull] public bool isDeleted { get; set; }
		/// <summary>(int)DrillTypeEnum: Well, Embankment, DrillCluster</summary>
		[Column, NotNull] public int drillType { get; set; }
		/// <summary>(int)Dn7WellTypeEnum</summary>
		[Column, NotNull] public int profileType { get; set; }
		/// <summary>(int)GeoTargetEnum</summary>
		[Column, NotNull] public int uidGeoTarget { get; set; }
		/// <summary>
		/// Free text, stored as is.
		/// </summary>
		[Column, Nullable] public string activeComplex { get; set; }
		[Column, Nullable] public string projectNumber { get; set; }
		/// <summary>Код скважины НСИ (CRS_nsi_well.Code)</summary>
		[Column, Nullable] public string uidNsi { get; set; }
		/// <summary>Код скважины OIS (CRS_ois_well.wellId)</summary>
		[Column, Nullable] public string uidProduction { get; set; }
		/// <summary>
		/// NotNull flags marking OIS and SAP codes as set by hand.
		/// </summary>
		[Column, NotNull] public bool isOisCodeManualSet { get; set; }
		[Column, NotNull] public bool isSapCodeManualSet { get; set; }
		/// <summary>Скважина наряд-заказа (TblNarZakazWell.dbid)</summary>
		[Column, Nullable] public Guid? uidNarZakazWell { get; set; }
		/// <summary>
		/// Actual phase dates, each nullable, one begin/end pair per phase.
		/// </summary>
		[Column, Nullable] public DateTime? drillBeginActual { get; set; }
		[Column, Nullable] public DateTime? drillEndActual { get; set; }
		[Column, Nullable] public DateTime? explorationBeginActual { get; set; }
		[Column, Nullable] public DateTime? explorationEndActual { get; set; }
		[Column, Nullable] public DateTime? vnrBeginActual { get; set; }
		[Column, Nullable] public DateTime? vnrEndActual { get; set; }
		[Column, Nullable] public DateTime? exploitationBeginActual { get; set; }
		/// <summary>Дата ввода в основные фонды</summary>
		[Column, Nullable] public DateTime? dataVvodaVOsnovnyeFondy { get; set; }
		[Column, Nullable] public DateTime? dataSdachiActual { get; set; }
		/// <summary>
		/// Nullable date, stored as is.
		/// </summary>
		[Column, Nullable] public DateTime? underDrillRig { get; set; }
		/// <summary>
		/// NotNull booleans; isAmbarDrilling below is nullable, so it can also be unknown.
		/// </summary>
		[Column, NotNull] public bool isEnergyStandalone { get; set; }
		[Column, NotNull] public bool isRoadStandalone { get; set; }
		[Column, Nullable] public bool? isAmbarDrilling { get; set; }
		/// <summary>
		/// Pressure by formation reference and actual pressure, each nullable.
		/// </summary>
		[Column, Nullable] public double? pressureByPlastSpravke { get; set; }
		[Column, Nullable] public double? pressureActual { get; set; }
		/// <summary>
		/// Nullable int code.
		/// </summary>
		[Column, Nullable] public int? dn7CodeActual { get; set; }
		/// <summary>
		/// NotNull counts, default 0, one per kind of operation.
		/// </summary>
		[Column, NotNull] public int grpCount { get; set; }
		[Column, NotNull] public int vmrOpsCount { get; set; }
		[Column, NotNull] public int vmrMobilizationCountActual { get; set; }
		[Column, NotNull] public int vmrPereezdCountActual { get; set; }
		[Column, NotNull] public int vmrPrimaryMontageCountActual { get; set; }
		[Column, NotNull] public int vmrMontageCountActual { get; set; }
		[Column, NotNull] public int vmrDemontageCountActual { get; set; }
		[Column, NotNull] public int vmrPeredvizkiCountActual { get; set; }
		/// <summary>Подрядчик по бурению (сводная, «Специфика»)</summary>
		[Column, Nullable] public string drillingContractor { get; set; }
		/// <summary>Верхний привод</summary>
		[Column, Nullable] public bool? useTopDrive { get; set; }
		/// <summary>
		/// Free-text technical and geological specifics, copied unchanged into the pivot.
		/// </summary>
		[Column, Nullable] public string techSpecific { get; set; }
		[Column, Nullable] public string geoSpecific { get; set; }
		/// <summary>
		/// Editor and edit time of the last change.
		/// </summary>
		[Column, Nullable] public string editorName { get; set; }
		[Column, Nullable] public DateTime? timeEditing { get; set; }
	}
}
