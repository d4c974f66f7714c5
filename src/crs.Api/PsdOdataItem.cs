using System;
using System.ComponentModel.DataAnnotations;

namespace crs.Api
{
	/// <summary>Документ ПСД (проект, экспертиза); набор OData «Psd». Поля — как у RdOdataItem.</summary>
	public class PsdOdataItem
	{
		/// <summary>Документ (CRS_doc_object.dbid); ключ OData</summary>
		[Key]
		public Guid objUID { get; set; }

		public string branchId { get; set; }

		public string branchName { get; set; }

		public string localityId { get; set; }

		public string localityName { get; set; }

		public string clusterId { get; set; }

		public string clusterName { get; set; }

		public string wellName { get; set; }

		/// <summary>Первая из скважин документа</summary>
		public Guid WellId { get; set; }

		/// <summary>Все скважины документа через запятую</summary>
		public string WellIds { get; set; }

		public string documentName { get; set; }

		/// <summary>Тип документа (CRS_ref_doc_type.value)</summary>
		public string documentType { get; set; }

		public string projectNumber { get; set; }

		public DateTime? developmentDate { get; set; }

		public DateTime? UploadDate { get; set; }

		public string UploaderUserName { get; set; }
	}
}
