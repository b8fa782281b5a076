// Namespaces that the EventManager files import but take nothing from.
namespace EvriRen
{
}

namespace EvriRen.Modules.LanraVexNews.BusinessLogicLayer
{
}

namespace EvriRen.Modules.LanraVexNews.Categories.Controllers
{
}

namespace EvriRen.Modules.LanraVexNews.Categories.DataTypes
{
}

namespace EvriRen.Modules.LanraVexNews.Common
{
}

namespace EvriRen.Modules.LanraVexNews.Core
{
}

namespace EvriRen.Modules.LanraVexNews.Customer
{
}

namespace EvriRen.Modules.LanraVexNews.DataAccessLayer.DataProvider
{
}

namespace EvriRen.Modules.LanraVexNews.DataServices
{
}

namespace EvriRen.Modules.LanraVexNews.Email
{
}

namespace EvriRen.Modules.LanraVexNews.Events.DataTypes
{
}

namespace EvriRen.Modules.LanraVexNews.External
{
}

namespace EvriRen.Modules.LanraVexNews.Files
{
}

namespace EvriRen.Modules.LanraVexNews.IEmail
{
}

namespace EvriRen.Modules.LanraVexNews.MessageCenter
{
}

namespace EvriRen.Modules.LanraVexNews.MessageCenter.Entities
{
}

namespace EvriRen.Modules.LanraVexNews.Users
{
}

namespace EvriRen.Modules.LanraVexNews.VLibrary
{
}

namespace EvriRen.Modules.LanraVexnews
{
}

namespace EvriRen.Modules.LanraVexnews.Library.SecurityProvider
{
}

