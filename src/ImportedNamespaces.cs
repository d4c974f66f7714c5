// Пространства имён, которые файлы подключают через using, но ничего из них не берут.
namespace crs.Db { }
namespace Crs.Db.Api { }
namespace Crs.Db.Integration { }
namespace Crs.Reports { }
namespace Crs.Reports.Models { }
namespace Crs.Reports.Models.Api { }
namespace crs.model { }
namespace crs.model.ws_report { }
namespace crs.Web.UserService { }
