using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using crs.Api;
using WSReport.Web.Model;

namespace crs.Helpers
{
	/// <summary>Справочные сведения по атрибутам скважины</summary>
	public static class CrsWellHelperEx
	{
		/// <summary>Атрибуты скважины из [Display] класса WellInfo, кроме скрытых, по порядку</summary>
		public static RefAttribute[] RefAttributes => typeof(WellInfo).GetProperties()
			.Select(p => new { p, display = p.GetCustomAttribute<DisplayAttribute>() })
			.Where(f => f.display != null && f.display.GetAutoGenerateField() != false)
			.Select(f => new RefAttribute
			{
				name = f.p.Name,
				caption = f.display.GetName() ?? f.p.Name,
				group = f.display.GetGroupName(),
				order = f.display.GetOrder() ?? 0,
			})
			.OrderBy(f => f.order)
			.ToArray();
	}
}
