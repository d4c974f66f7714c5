using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Организация: холдинг, ДЗО, подрядчик</summary>
	[Table("REF_company")]
	public class REF_company
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		/// <summary>Вышестоящая организация (для ДЗО — холдинг)</summary>
		[Column, Nullable] public Guid? uidParent { get; set; }
		[Column, NotNull] public string name { get; set; }
		[Column, Nullable] public string fullName { get; set; }
		[Column, Nullable] public string abbrName { get; set; }
		/// <summary>Код бизнес-единицы SAP</summary>
		[Column, Nullable] public string sapBeCode { get; set; }
	}
}
