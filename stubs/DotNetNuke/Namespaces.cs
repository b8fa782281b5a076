// Stand-in: DNN namespaces that the EventManager files import but take nothing from.
// Each holds one internal marker so that the namespace exists in the stand-in assembly.
namespace DotNetNuke.Application
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Common
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Entities.Controllers
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Entities.Modules.Actions
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Entities.Modules.Settings
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Entities.Portals.Internal
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Entities.Tabs
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Entities.Users.Social
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Entities
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Framework.JavaScriptLibraries
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Framework.Providers
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Instrumentation
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Security
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Services.Analytics.Config
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Services.Exceptions
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Services.Installer.Blocker
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Services.Mail
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Services.Mobile
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Services.Registration
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Services.Search
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Services.Social.Notifications
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.Services.Tokens
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.UI.Modules
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.UI.Skins.Controls
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.UI.Utilities
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke.UI
{
    internal static class NamespaceMarker
    {
    }
}

namespace DotNetNuke
{
    internal static class NamespaceMarker
    {
    }
}
