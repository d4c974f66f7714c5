namespace DalroLix.Web.Model
{
	/// <summary> Типы представления диаграмм </summary>
	public enum ChartTypeEnum
	{
		/// <summary>
		/// Zero is the default for an unset value and means no chart type is chosen.
		/// </summary>
		None = 0,
		/// <summary>Столбчатая</summary>
		Column = 1,
		/// <summary>Столбчатая значения наложены друг на друга</summary>
		StackedColumn = 2,
		/// <summary>Столбчатая значения наложены друг на друга в процентах</summary>
		Stacked100Column = 3,
		/// <summary>Круговая</summary>
		Pie = 4,
		/// <summary>Круговая, обратный порядок</summary>
		InvertedPie = 5,
		/// <summary>Линия</summary>
		Line = 6,
		/// <summary>Линия, значения наложены друг на друга</summary>
		StackedLine = 7,
		/// <summary>Линия, значения наложены друг на друга в процентах</summary>
		Stacked100Line = 8,
	}
}
