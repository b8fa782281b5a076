using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Scheduling;
namespace EvriRen.Modules.LanraVexNews.Library
{
    public static class ControlMethods
    {
        public static void AddCssClass(WebControl control, string cssClass)
        {
        }
    }
    public static class GeneralConstants
    {
        public const string CONTROL_KEY_VIEW_ATTENDEE_LIST = "CONTROL_KEY_VIEW_ATTENDEE_LIST";
        public const string CONTROL_KEY_MODIFY_EVENT_SETTINGS = "CONTROL_KEY_MODIFY_EVENT_SETTINGS";
        public const string CONTROL_KEY_EDIT_ARTICLE = "CONTROL_KEY_EDIT_ARTICLE";
        public const string CONTROL_KEY_EDIT_EVENT_SETT = "CONTROL_KEY_EDIT_EVENT_SETT";
        public const string CONTROL_KEY_MODULE_STYLE = "CONTROL_KEY_MODULE_STYLE";
        public const string CONTROL_KEY_MODULE_STYLE_LIST = "CONTROL_KEY_MODULE_STYLE_LIST";
        public const string CONTROL_KEY_EDIT_MODULE_STYLE = "CONTROL_KEY_EDIT_MODULE_STYLE";
        public const string CONTROL_KEY_MODULE_LAYOUT = "CONTROL_KEY_MODULE_LAYOUT";
        public const string PUBLISH_STATUS_NONE = "PUBLISH_STATUS_NONE";
        public const string USER_ID_FOR_AUTHOR = "USER_ID_FOR_AUTHOR";
    }
    public static class HtmlControlConstants
    {
        public const string CONTROL_KEY_MODULE_CONFIG = "CONTROL_KEY_MODULE_CONFIG";
    }
    public static class NewsData
    {
        public static void ProportionalyResizeImage(string homeDirectoryMapPath, string homeDirectory, string imageName, int width, int height, string sourceFolder, int a, int quality, string targetFolder, bool flag, int quality2)
        {
        }
    }
}
