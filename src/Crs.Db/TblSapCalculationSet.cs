using System;
using System.Collections.Generic;
using System.Linq;
using LinqToDB.Mapping;
using WSReport.Web.Services;

namespace Crs.Db
{
	/// <summary>Установка (категория) классификации затрат SAP; дерево через uidParent</summary>
	[Table("TblSapCalculationSet")]
	public class TblSapCalculationSet
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		/// <summary>Родительская установка; null у корневых категорий</summary>
		[Column, Nullable] public Guid? uidParent { get; set; }
		[Column, NotNull] public string name { get; set; }
		[Column, Nullable] public string creatorName { get; set; }
		[Column, NotNull] public DateTime timeCreation { get; set; }
		[Column, Nullable] public string editorName { get; set; }
		[Column, NotNull] public DateTime timeEditing { get; set; }

		/// <summary>Дочерние установки (дерево по умолчанию и обмен с клиентом)</summary>
		[NotColumn] public TblSapCalculationSet[] Sets { get; set; }

		/// <summary>Направления деятельности подрядчиков (ref_company_line) установки по умолчанию</summary>
		[NotColumn] public Guid[] uidCompanyLine { get; set; }

		/// <summary>Дерево установок по умолчанию (DefaultSapSetService)</summary>
		public static TblSapCalculationSet[] DefaultSets => DefaultSapSetService.DefaultSets;

		/// <summary>Корневые категории по умолчанию: (dbid, name)</summary>
		public static IEnumerable<Tuple<Guid, string>> RootCategories => DefaultSets.Select(f => Tuple.Create(f.dbid, f.name)).ToArray();
	}
}
