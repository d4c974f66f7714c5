using System.ComponentModel.DataAnnotations;

namespace crs.Api
{
	/// <summary>Папка или файл в хранилище документов; набор OData «FsEntry»</summary>
	public class FsEntry
	{
		/// <summary>Путь относительно корня хранилища; ключ OData</summary>
		[Key]
		public string Id { get; set; }

		public string Name { get; set; }

		/// <summary>Документы папки; у файла — null</summary>
		public FsEntry[] Documents { get; set; }
	}
}
