/*
 * Maps a company drilling plan with its approval stages. Each stage has a date and a user column:
 * date1/user1, date2/user2 and date3/user3. A separate review status comes with its own date and
 * reviewer.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>План бурения ДЗО со статусами согласования</summary>
	[Table("CRS_v_drill_plan")]
	public class CRS_v_drill_plan
	{
		[Column, PrimaryKey] public Guid dbid { get; set; }
		/// <summary>
		/// NotNull company key; companyName may be null.
		/// </summary>
		[Column, NotNull] public Guid uidCompany { get; set; }
		[Column, Nullable] public string companyName { get; set; }
		[Column, Nullable] public string name { get; set; }
		/// <summary>Публикация планом ДЗО</summary>
		[Column, Nullable] public DateTime? date1 { get; set; }
		/// <summary>
		/// User of the publication stage; nullable like its date.
		/// </summary>
		[Column, Nullable] public string user1 { get; set; }
		/// <summary>(int)DrillPlanStatus; null — нет</summary>
		[Column, Nullable] public int? reviewStatus { get; set; }
		/// <summary>
		/// Date and user of the review, both nullable.
		/// </summary>
		[Column, Nullable] public DateTime? reviewDate { get; set; }
		[Column, Nullable] public string reviewUser { get; set; }
		/// <summary>Согласование ДЗО</summary>
		[Column, Nullable] public DateTime? date2 { get; set; }
		/// <summary>
		/// User of the DZO approval stage.
		/// </summary>
		[Column, Nullable] public string user2 { get; set; }
		/// <summary>Утверждение головным офисом</summary>
		[Column, Nullable] public DateTime? date3 { get; set; }
		/// <summary>
		/// User of the head-office approval stage.
		/// </summary>
		[Column, Nullable] public string user3 { get; set; }
	}
}
