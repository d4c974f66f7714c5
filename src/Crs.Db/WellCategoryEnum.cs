/*
 * Defines the well categories used to filter analytics, numbered from 1, each with its display
 * name.
 */
using System.ComponentModel.DataAnnotations;

namespace Crs.Db
{
	/// <summary>Категория скважины (фильтр аналитики)</summary>
	public enum WellCategoryEnum
	{
		[Display(Name = "Добывающая")]
		Добывающая = 1,
		[Display(Name = "Нагнетательная")]
		Нагнетательная = 2,
		[Display(Name = "Разведочная")]
		Разведочная = 3,
		[Display(Name = "Поисковая")]
		Поисковая = 4,
	}
}
