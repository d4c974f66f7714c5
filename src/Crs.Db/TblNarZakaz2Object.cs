/*
 * Maps the TblNarZakaz2Object table, which links a work order to an object such as a cluster.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Привязка наряд-заказа к объекту (кусту)</summary>
	[Table("TblNarZakaz2Object")]
	public class TblNarZakaz2Object
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public Guid uidNarZakaz { get; set; }
		[Column, NotNull] public Guid uidObject { get; set; }
	}
}
