using WSReport.Web.Resources;
using System;
using System.ComponentModel.DataAnnotations;
using crs.model.Api;
using Crs.Db;
using System.ServiceModel.DomainServices.Server.ApplicationServices;

namespace WSReport.Web.Model {
    /// <summary>
    /// Links one complex (UidComplex, RefComplex) to a well through UidWell; either bound of the
    /// TimeBegin–TimeEnd window may be null.
    /// </summary>
    public class ComplexInfo {
        public Guid UidComplex { get; set; }
        public Guid UidWell { get; set; }
        public Guid RefComplex { get; set; }
        public DateTime? TimeBegin { get; set; }
        public DateTime? TimeEnd { get; set; }
    }

    public class WellInfo {
        /// <summary>
        /// Typed as GtmId rather than Guid, unlike the GtmId properties of Duration, Incident and
        /// Penetration.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public GtmId GtmId { get; set; }

        [Display(AutoGenerateField = false)]
        public Guid SmbGtmId { get; set; }

        [Display(AutoGenerateField = false)]
        public Guid SmbWellId { get; set; }

        [Display(AutoGenerateField = false)]
        public Guid SmbLocalityId { get; set; }

        [Display(AutoGenerateField = false)]
        public Guid DzoId { get; set; }

        [Display(AutoGenerateField = false)]
        public Guid LocalityId { get; set; }

        [Display(AutoGenerateField = false)]
        public Guid ClusterId { get; set; }

        [Display(AutoGenerateField = false)]
        public bool IsSapManualSet { get; set; }

        [Display(AutoGenerateField = false)]
        public bool IsOisManualSet { get; set; }

        /// <summary>
        /// Order is a DisplayOrderEnum member cast to int, so column order follows that enum's
        /// numeric values. Name is a resource key looked up in the strings class, not literal label
        /// text.
        /// </summary>
        [Display(Order = (int)DisplayOrderEnum.Скважина, Name = "Shell_WellInfo_Well", ResourceType = typeof(strings), GroupName = "GRP_WELL_ATTRIBUTES")]
        [Editable(false)]
        public string WellName { get; set; }

        [Display(Order = (int)DisplayOrderEnum.Куст, Name = "Shell_WellInfo_Cluster", ResourceType = typeof(strings), GroupName = "GRP_WELL_ATTRIBUTES")]
        [Editable(false)]
        public string ClusterName { get; set; }

        [Display(Order = (int)DisplayOrderEnum.Месторождение, Name = "Shell_WellInfo_Field", ResourceType = typeof(strings), GroupName = "GRP_WELL_ATTRIBUTES")]
        [Editable(false)]
        public string LocalityName { get; set; }

        /// <summary>
        /// The resource key contains non-ASCII characters, so the strings resource must hold this
        /// exact key for the label to resolve.
        /// </summary>
        [Display(Order = (int)DisplayOrderEnum.Дзо, Name = "Shell_WellInfo_ДЗО", ResourceType = typeof(strings), GroupName = "GRP_WELL_ATTRIBUTES")]
        [Editable(false)]
        public string CompanyName { get; set; }

        /// <summary>
        /// ActiveComplex has no GroupName, so it is not placed in the GRP_WELL_ATTRIBUTES group.
        /// Its text also decides the result of IsDrillingCompleted.
        /// </summary>
        [Display(Order = (int)DisplayOrderEnum.Активные, Name = "Shell_WellInfo_IsActive", ResourceType = typeof(strings))]
        [Editable(false)]
        public string ActiveComplex { get; set; }

        [Display(Order = (int)DisplayOrderEnum.ТипСтроительства, Name = "WellInfo_DrillType", ResourceType = typeof(strings), GroupName = "GRP_WELL_ATTRIBUTES")]
        [Editable(false)]
        public string DrillTarget { get; set; }

        [Display(Order = (int)DisplayOrderEnum.GrpCount, Name = "WellInfo_GrpCount", ResourceType = typeof(strings), GroupName = "GRP_WELL_ATTRIBUTES")]
        [Editable(false)]
        public int GrpCount { get; set; }

        /// <summary>
        /// No initializer, so Complexis and SapIds are null until assigned; callers must check
        /// before iterating.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public ComplexInfo[] Complexis { get; set; }

        [Display(AutoGenerateField = false)]
        public string[] SapIds { get; set; }

        [Display(AutoGenerateField = false)]
        public string NsiWell { get; set; }

        [Display(AutoGenerateField = false)]
        public string NsiCluster { get; set; }

        [Display(AutoGenerateField = false)]
        public string NsiLocality { get; set; }

        [Display(AutoGenerateField = false)]
        public DateTime? UnderRig { get; set; }

        [Display(AutoGenerateField = false)]
        public int VmrOpsCount { get; set; }

        [Display(AutoGenerateField = false)]
        public bool IsRoadStandalone { get; set; }

        [Display(AutoGenerateField = false)]
        public bool IsEnergyStandalone { get; set; }

        /// <summary>
        /// The visible date columns use literal Name text without ResourceType or Order. Their
        /// labels are therefore not taken from the resource file, and they are not placed by
        /// DisplayOrderEnum.
        /// </summary>
        [Display(AutoGenerateField = true, Name = "Дата начала бурения")]
        public DateTime? DrillBeginActual { get; set; }

        [Display(AutoGenerateField = true, Name = "Дата окончания бурения")]
        public DateTime? DrillEndActual { get; set; }

        [Display(AutoGenerateField = true, Name = "Дата начала освоения")]
        public DateTime? ExplorationBeginActual { get; set; }

        [Display(AutoGenerateField = true, Name = "Дата окончания освоения")]
        public DateTime? ExplorationEndActual { get; set; }

        [Display(AutoGenerateField = false)]
        public DateTime? VnrBeginActual { get; set; }

        [Display(AutoGenerateField = false)]
        public DateTime? VnrEndActual { get; set; }

        [Display(AutoGenerateField = true, Name = "Дата ввода в экспл.")]
        public DateTime? ExploitationBeginActual { get; set; }

        [Display(AutoGenerateField = true, Name = "Дата ввода в ОФ")]
        public DateTime? EnterOfDate { get; set; }

        [Display(AutoGenerateField = false)]
        public Guid? UidNarZakazWell { get; set; }

        [Display(AutoGenerateField = false)]
        public string UsoiLocality { get; set; }

        [Display(AutoGenerateField = false)]
        public DateTime? DataSdachiActual { get; set; }

        [Display(AutoGenerateField = false)]
        public bool? IsAmbarDrilling { get; set; }

        [Display(AutoGenerateField = false)]
        public double? PressureByPlastSpravke { get; set; }

        [Display(AutoGenerateField = false)]
        public double? PressureActual { get; set; }

        [Display(AutoGenerateField = false)]
        public string OisId { get; set; }

        [Display(AutoGenerateField = false)]
        public int? Dn7CodeActual { get; set; }

        [Display(AutoGenerateField = false)]
        public int VmrMobilizationCountActual { get; set; }

        [Display(AutoGenerateField = false)]
        public int VmrPereezdCountActual { get; set; }

        [Display(AutoGenerateField = false)]
        public int VmrPrimaryMontageCountActual { get; set; }

        [Display(AutoGenerateField = false)]
        public int VmrMontageCountActual { get; set; }

        [Display(AutoGenerateField = false)]
        public int VmrDemontageCountActual { get; set; }

        [Display(AutoGenerateField = false)]
        public int VmrPeredvizkiCountActual { get; set; }

        /// <summary>
        /// Enum-typed properties default to their enum's zero value when unset.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public Dn7WellTypeEnum ProfileType { get; set; }

        [Display(AutoGenerateField = false)]
        public GeoTargetEnum GeoTarget { get; set; }

        [Display(Order = (int)DisplayOrderEnum.Category, Name = "WellInfo_categoryName", ResourceType = typeof(strings), GroupName = "GRP_WELL_ATTRIBUTES")]
        [Editable(false)]
        public string CategoryName { get; set; }

        /// <summary>
        /// A null ActiveComplex becomes "", so the method returns false instead of throwing. The
        /// match is a case-insensitive, culture-invariant prefix test: "ЗАКОНЧЕННЫЕ скважины" gives
        /// true, "Активные" gives false.
        /// </summary>
        internal bool IsDrillingCompleted() {
            return (ActiveComplex ?? "").StartsWith("Законченные", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
