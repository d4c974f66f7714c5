/*
 * Holds the report service's transfer types. Tabular results carry column metadata and string cell
 * values. Integration status is kept per source, and order documents (NarZakaz) contain wells and
 * cost stages. There are SMB and SAP vendor lists, SPP records and batch wrappers. For classes
 * marked DataContract, only DataMember properties are serialized. The internal calculated and
 * IgnoreDataMember properties therefore stay on the server. RefWellCategory, RefGeoHorizon and
 * SppInfo carry no data-contract attributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Linq;
using System;
using System.Linq.Expressions;
using System.ServiceModel.DomainServices.Server;
using LinqToDB.Mapping;
using Crs.Db;
using crs.model.Api;
using System.Runtime.Serialization;
using System.ServiceModel.DomainServices.Server.ApplicationServices;
using crs.model.ws_report;

namespace WSReport.Web.Model
{
	/// <summary>
	/// Column metadata travels as two arrays, names and System.TypeCode values. Every cell value is
	/// sent as a string in Data.
	/// </summary>
	[DataContract]
	public class ChartDataTable
	{
		[DataMember]
		public string ChartTitle { get; set; }

		[DataMember]
		public string[] ColumnNames { get; set; }

		[DataMember]
		public System.TypeCode[] ColumnTypes { get; set; }

		[DataMember]
		public string[] Data { get; set; }
	}

	/// <summary>
	/// Same table shape as ChartDataTable, without a title.
	/// </summary>
	[DataContract]
	public class ExportDataTable
	{
		[DataMember]
		public string[] ColumnNames { get; set; }

		[DataMember]
		public System.TypeCode[] ColumnTypes { get; set; }

		[DataMember]
		public string[] Data { get; set; }
	}

	[DataContract]
	public partial class ExternalWellInfo
	{
		[DataMember]
		public string Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public Guid? SmbDzoId { get; set; }

		[DataMember]
		public Guid? SmbWellId { get; set; }

		/// <summary>
		/// Internal and marked IgnoreDataMember, so DzoCode never appears in the serialized
		/// contract.
		/// </summary>
		[IgnoreDataMember]
		internal string DzoCode { get; set; }
	}

	[DataContract]
	public partial class IntegrationStatItem
	{
		[DataMember]
		public DateTime Date { get; set; }

		[DataMember]
		public string Message { get; set; }

		[DataMember]
		public bool IsError { get; set; }
	}

	[DataContract]
	public partial class IntegrationStat
	{
		/// <summary>
		/// One IntegrationStatItem per named source; any of them may be null if not set.
		/// </summary>
		[DataMember]
		public IntegrationStatItem Smb { get; set; }

		[DataMember]
		public IntegrationStatItem Sap { get; set; }

		[DataMember]
		public IntegrationStatItem Lotus { get; set; }

		[DataMember]
		public IntegrationStatItem Nsi { get; set; }

		[DataMember]
		public IntegrationStatItem Ois { get; set; }
	}

	[DataContract]
	public partial class NarZakaz
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public Guid ClusterId { get; set; }

		[DataMember]
		public string Name { get; set; }

		/// <summary>
		/// Bytes is a DataMember, so the whole byte array travels with every serialized NarZakaz.
		/// </summary>
		[DataMember]
		public byte[] Bytes { get; set; }

		[DataMember]
		public NarZakazWell[] Wells { get; set; }

		[DataMember]
		public string UserCreator { get; set; }

		[DataMember]
		public DateTime CreationTime { get; set; }
	}

	[DataContract]
	public partial class NarZakazStage
	{
		[DataMember]
		public string StageName { get; set; }

		[DataMember]
		public double StageCost { get; set; }
		/// <summary>
		/// StageCost is always present, while SheetStageCost is nullable and may be absent.
		/// </summary>
		[DataMember]
		public double? SheetStageCost { get; set; }
	}

	[DataContract]
	public partial class NarZakazWell
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public double? SheetTotalCost { get; set; }

		[DataMember]
		public string WarnWhileParse { get; set; }

		[DataMember]
		public NarZakazStage[] Stages { get; set; }
		//расчётные
		internal double? SheetVmrCost { get; set; }
		/// <summary>
		/// Like SheetVmrCost, these internal values have no DataMember, so they are not sent to
		/// clients.
		/// </summary>
		internal double? SheetDrillingCost { get; set; }
		internal double? SheetExplorationCost { get; set; }
		internal double? SheetMaterialCost { get; set; }
	}

	public partial class RefWellCategory
	{
		public Guid Id { get; set; }
		public string Value { get; set; }
	}

	public partial class RefGeoHorizon
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
	}

	[DataContract]
	public partial class Smb2SapCompanyData
	{
		[DataMember]
		public SmbVendor[] SmbCompanies { get; set; }

		[DataMember]
		public SapVendor[] SapCompanies { get; set; }
	}

	[DataContract]
	public partial class SmbVendor
	{
		[DataMember]
		public Guid Code { get; set; }

		[DataMember]
		public string VendorName { get; set; }

		[DataMember]
		public Guid? ParentId { get; set; }

		[DataMember]
		public string[] Lines { get; set; }
	}

	[DataContract]
	public partial class SapVendor
	{
		[DataMember]
		public string Code { get; set; }

		[DataMember]
		public string VendorName { get; set; }

		/// <summary>
		/// UidSmbCompany is a nullable Guid, the same type as SmbVendor.Code; null leaves a SAP
		/// vendor unlinked.
		/// </summary>
		[DataMember]
		public Guid? UidSmbCompany { get; set; }

		[DataMember]
		public string Details { get; set; }

		[DataMember]
		public Guid[] CompanyLines { get; set; }

		[DataMember]
		public string Services { get; set; }

		[DataMember]
		public string Agreements { get; set; }
	}

	public partial class SppInfo
	{
		public string SppId { get; set; }

		public string SppName { get; set; }

		public string DzoName { get; set; }

		public string DepositName { get; set; }

		/// <summary>
		/// Each hierarchy level has three name fields: the source name, a Parsed variant and a
		/// Manual variant.
		/// </summary>
		public string ParsedDepositName { get; set; }

		public string ManualDepositName { get; set; }

		public string ClusterName { get; set; }

		public string ParsedClusterName { get; set; }

		public string ManualClusterName { get; set; }

		public string WellName { get; set; }

		public string ParsedWellName { get; set; }

		public string ManualWellName { get; set; }

		public bool NotCostSpp { get; set; }

		public double TotalAmmount { get; set; }

		public Guid? SmbWellId { get; set; }

		public Dn7WellTypeEnum Dn7WellType { get; set; }

		/// <summary>
		/// Dn7SubType is a plain Int32, with its display text kept separately in Dn7SubTypeName.
		/// </summary>
		public Int32 Dn7SubType { get; set; }

		public DateTime? MinTransactionDate { get; set; }

		public DateTime? MaxTransactionDate { get; set; }

		public Guid? SmbLocalityId { get; set; }

		public DateTime? DateExcludeFromNzs { get; set; }

		public string SmbDn7WellTypeName { get; set; }

		public string DesignSolution { get; set; }

		public string WellPathName {		
			get;
			set;
		}

		public string Dn7SubTypeName {
			get;
			set;
		}

		public string LocalityName {
			get;
			set;
		}
	}

    /// <summary>
    /// Groups new, modified and deleted SppInfo records for one batch.
    /// </summary>
    public class SppInfoBatch : BatchInfoBase<SppInfo>
    {
	}
}
