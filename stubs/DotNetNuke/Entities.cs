// Stand-in for DNN's portal, user, profile, host and module-context classes (DotNetNuke.Entities.*,
// DotNetNuke.Framework): only the members the EventManager files and pages call. The host page (stubs/host)
// fills the module context as a DNN page does; the signed-in user is the stand-in's own simple sign-in.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Localization;

namespace DotNetNuke.Framework
{
    public class UserControlBase : System.Web.UI.UserControl
    {
    }
}

namespace DotNetNuke.Entities.Portals
{
    public class PortalSettings
    {
        /// <summary>A portal's settings by its id, as a scheduled task reads them; the stand-in site has one portal (0), with its home directory mapped on this server.</summary>
        public PortalSettings(int portalId)
        {
            // Name, administrator role and UTC time zone are fixed here for any id, whereas DNN
            // loads these from the portal's stored settings.
            PortalId = portalId;
            PortalName = "Events Portal";
            AdministratorRoleName = "Administrators";
            HomeDirectory = VirtualPathUtility.ToAbsolute("~/Portals/" + portalId + "/");
            HomeDirectoryMapPath = Path.Combine(HttpRuntime.AppDomainAppPath, "Portals/" + portalId + "/");
            TimeZone = TimeZoneInfo.Utc;
        }

        public int PortalId { get; set; }
        public string PortalName { get; set; }
        public string AdministratorRoleName { get; set; }
        public string HomeDirectory { get; set; }
        public string HomeDirectoryMapPath { get; set; }
        public TimeZoneInfo TimeZone { get; set; }
    }
}

namespace DotNetNuke.Entities.Portals
{
    public class PortalController
    {
        /// <summary>The site's one portal (0).</summary>
        public static PortalSettings GetCurrentPortalSettings()
        {
            return new PortalSettings(0);
        }
    }
}

namespace DotNetNuke.Entities.Modules
{
    public class PortalModuleBase : DotNetNuke.Framework.UserControlBase
    {
        private string localResourceFile;

        public PortalSettings PortalSettings { get; set; }
        public int TabId { get; set; }
        public int ModuleId { get; set; }
        public UserInfo UserInfo { get; set; }

        public int PortalId
        {
            get { return PortalSettings.PortalId; }
        }

        public int UserId
        {
            get { return UserInfo != null ? UserInfo.UserID : -1; }
        }

        public string ControlPath
        {
            get { return TemplateSourceDirectory + "/"; }
        }

        public string LocalResourceFile
        {
            get { return localResourceFile ?? ControlPath + "App_LocalResources/" + Path.GetFileName(AppRelativeVirtualPath); }
            set { localResourceFile = value; }
        }

        public bool IsEditable
        {
            // Only superusers and members of the administrators role count as editors in this
            // stub, whereas DNN's IsEditable goes by the module's edit permissions.
            get { return UserInfo != null && (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)); }
        }

        public string LocalizeString(string key)
        {
            return Localization.GetString(key, LocalResourceFile);
        }
    }
}

namespace DotNetNuke.Entities.Profile
{
    public class ProfilePropertyDefinition
    {
        public string PropertyValue { get; set; }
        public string DefaultValue { get; set; }
    }
}

namespace DotNetNuke.Entities.Users
{
    public class UserInfo
    {
        private string[] roles;

        public UserInfo()
        {
            UserID = -1;
            roles = new string[0];
        }

        public int UserID { get; set; }
        public string Username { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public bool IsSuperUser { get; set; }
        public UserProfile Profile { get; set; }

        public bool IsInRole(string role)
        {
            return IsSuperUser || roles.Contains(role, StringComparer.OrdinalIgnoreCase);
        }

        internal static UserInfo FromRow(DataRow row)
        {
            UserInfo user = new UserInfo
            {
                UserID = Convert.ToInt32(row["UserID"]),
                Username = row["Username"].ToString(),
                DisplayName = row["DisplayName"].ToString(),
                Email = row["Email"].ToString(),
                IsSuperUser = Convert.ToInt32(row["IsSuperUser"]) != 0
            };
            user.Profile = new UserProfile(user.UserID);
            user.roles = SiteDatabase.Query("SELECT r.RoleName FROM UserRoles ur JOIN Roles r ON r.RoleID = ur.RoleID WHERE ur.UserID = @u", "@u", user.UserID)
                .Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
            return user;
        }
    }

    public class UserProfile
    {
        private readonly int userId;

        internal UserProfile(int userId)
        {
            this.userId = userId;
        }

        public ProfilePropertyDefinition GetProperty(string propName)
        {
            // This stub always returns a definition, with an empty value when no row is stored;
            // DNN gives null for a property that is not defined.
            object value = SiteDatabase.Scalar("SELECT PropertyValue FROM UserProfile WHERE UserID = @u AND PropertyName = @p", "@u", userId, "@p", propName);
            return new ProfilePropertyDefinition { PropertyValue = value == null || value is DBNull ? string.Empty : value.ToString(), DefaultValue = string.Empty };
        }
    }

    public class UserController
    {
        public UserInfo GetUser(int portalId, int userId)
        {
            return Find("UserID = @v", userId, portalId);
        }

        /// <summary>
        /// The signed-in user. Stand-in for DNN's sign-in: the user named by the request's "hostuser"
        /// query value (which is then remembered in a cookie) or cookie, else by the host's
        /// EVENTMANAGER_USER setting; "anonymous" (or an unknown name) is nobody signed in.
        /// </summary>
        public static UserInfo GetCurrentUserInfo()
        {
            HttpContext context = HttpContext.Current;
            string userName = context.Request.QueryString["hostuser"];
            if (userName != null)
            {
                context.Response.Cookies.Add(new HttpCookie("hostuser", userName));
            }
            else if (context.Request.Cookies["hostuser"] != null)
            {
                userName = context.Request.Cookies["hostuser"].Value;
            }
            // With no query value, cookie or EVENTMANAGER_USER setting, the stub signs in the user
            // "admin", whereas DNN would give an anonymous user.
            userName = userName ?? Environment.GetEnvironmentVariable("EVENTMANAGER_USER") ?? "admin";
            return (userName == "anonymous" ? null : GetUserByName(0, userName)) ?? new UserInfo();
        }

        public static UserInfo GetUserByName(int portalId, string username)
        {
            return Find("Username = @v", username, portalId);
        }

        private static UserInfo Find(string where, object value, int portalId)
        {
            DataTable table = SiteDatabase.Query("SELECT * FROM Users WHERE (PortalID = @p OR IsSuperUser = 1) AND " + where, "@p", portalId, "@v", value);
            return table.Rows.Count == 0 ? null : UserInfo.FromRow(table.Rows[0]);
        }
    }
}

namespace DotNetNuke.Entities.Host
{
    public class Host
    {
        public static string HostEmail
        {
            get { return GetSetting("HostEmail"); }
        }

        public static FileExtensionWhitelist AllowedExtensionWhitelist
        {
            get { return new FileExtensionWhitelist(GetSetting("FileExtensions")); }
        }

        private static string GetSetting(string name)
        {
            object value = SiteDatabase.Scalar("SELECT SettingValue FROM HostSettings WHERE SettingName = @n", "@n", name);
            return value == null || value is DBNull ? string.Empty : value.ToString();
        }
    }
}

namespace DotNetNuke.Services.FileSystem
{
    public class FileExtensionWhitelist
    {
        private readonly List<string> extensions;

        public FileExtensionWhitelist(string extensionList)
        {
            extensions = extensionList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim().TrimStart('.').ToLowerInvariant()).ToList();
        }

        public bool IsAllowedExtension(string extension)
        {
            return extensions.Contains((extension ?? string.Empty).TrimStart('.').ToLowerInvariant());
        }
    }
}
