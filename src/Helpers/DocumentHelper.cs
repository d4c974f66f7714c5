using System;
using System.Net.Http;
using System.Security.Principal;
using Crs.Db;

namespace WSReport.Web.Helpers
{
	/// <summary>Документы ПСД/РД: права на изменение и сохранение загруженного документа</summary>
	internal static class DocumentHelper
	{
		/// <summary>Может ли пользователь изменять или удалять документ docId (новый документ — по правам на создание)</summary>
		public static bool CanEditOrDeleteDocument(CrsContext db, IIdentity identity, Guid docId)
		{
			throw new NotImplementedException();
		}

		/// <summary>Сохранить загруженный документ РД (fileData может быть null) и привязать его к скважине; выполняется в транзакции вызывающего</summary>
		public static void InsertSanctionDocument(CrsContext db, Guid docId, string documentType, Guid idTypeDoc, DateTime developmentDate, string projectNumber,
			DateTime timeLastAccess, string editorName, Guid wellId, MultipartFileData fileData)
		{
			throw new NotImplementedException();
		}
	}
}
