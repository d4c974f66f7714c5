using System;

namespace crs.Api
{
	/// <summary>Узел структуры компании: ДЗО, месторождение, куст или скважина</summary>
	public class CompanyStructureItem
	{
		public Guid dbid { get; set; }

		public string name { get; set; }

		public Guid? uidParent { get; set; }

		/// <summary>Тип узла: один из идентификаторов WSReport.Web.Model.CompanyStructure</summary>
		public Guid uidType { get; set; }
	}
}
