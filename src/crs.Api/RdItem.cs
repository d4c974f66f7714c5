/*
 * Row shape for an РД document listing: document fields, the branch, locality and cluster chain,
 * and the linked wells. BranchId is required while locality and cluster ids are nullable. WellIds
 * holds every linked well, whereas WellName is a single string.
 */
using System;

namespace crs.Api
{
	/// <summary>Строка документа РД (CrsDataHelper.GetRdItemsQuery)</summary>
	public class RdItem
	{
		/// <summary>Документ (CRS_doc_object.dbid)</summary>
		public Guid DocId { get; set; }

		public string DocName { get; set; }

		/// <summary>Тип документа (CRS_ref_doc_type.value)</summary>
		public string DocumentTypeName { get; set; }

		/// <summary>Дата разработки</summary>
		public DateTime? DocDate { get; set; }

		public string ProjectNumber { get; set; }

		/// <summary>Филиал (ДЗО)</summary>
		public Guid BranchId { get; set; }

		public string BranchName { get; set; }

		public Guid? localityId { get; set; }

		public string LocalityName { get; set; }

		public Guid? clusterId { get; set; }

		public string ClusterName { get; set; }

		public string WellName { get; set; }

		/// <summary>Скважины документа (CRS_document2object)</summary>
		public Guid[] WellIds { get; set; }

		/// <summary>Профиль скважины: значение Dn7WellTypeEnum</summary>
		public int? profileType { get; set; }

		public DateTime? UploadDate { get; set; }

		public string UploaderUserName { get; set; }
	}
}
