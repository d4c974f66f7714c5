/*
 * Maps the REF_liquidation_reason table (Guid key, required name) and exposes two fixed row ids.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Причина ликвидации ствола</summary>
	[Table("REF_liquidation_reason")]
	public class REF_liquidation_reason
	{
		/// <summary>
		/// Fixed dbid values of the geological-reasons and technological-reasons rows of this
		/// table.
		/// </summary>
		public static readonly Guid ПО_ГЕОЛОГИЧЕСКИМ_ПРИЧИНАМ = new Guid("6C44D9E0-46F0-4EA0-B5B8-826BF92A2BE5");
		public static readonly Guid ПО_ТЕХНОЛОГИЧЕСКИМ_ПРИЧИНАМ = new Guid("219B276C-57EC-4EF0-9DF0-3FB980C79EC4");

		[Column, PrimaryKey] public Guid dbid { get; set; }
		[Column, NotNull] public string name { get; set; }
	}
}
