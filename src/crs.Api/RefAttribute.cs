namespace crs.Api
{
	/// <summary>Атрибут скважины, который правит карточка: свойство WellInfo, подпись, группа, порядок</summary>
	public class RefAttribute
	{
		public string name { get; set; }

		public string caption { get; set; }

		public string group { get; set; }

		public int order { get; set; }
	}
}
