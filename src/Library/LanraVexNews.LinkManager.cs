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
namespace EvriRen.Modules.LanraVexNews.LinkManager
{
    public static class KeyManager
    {
        public const string RecurringUrlKey = "RecurringUrlKey";
        public const string EditNewsUrlKey = "EditNewsUrlKey";
        public const string RegisterPostUrlKey = "RegisterPostUrlKey";
        public const string ArticleIDUrlKey = "ArticleIDUrlKey";
        public const string EventUserIDUrlKey = "EventUserIDUrlKey";
        public const string EventUserItemIDUrlKey = "EventUserItemIDUrlKey";
        public const string EditItemUrlKey = "EditItemUrlKey";
        public const string ItemIDUrlKey = "ItemIDUrlKey";
        public const string EditEventUrlKey = "EditEventUrlKey";
        public const string ManageRegistrationsUrlKey = "ManageRegistrationsUrlKey";
        public const string SendInvitationsUrlKey = "SendInvitationsUrlKey";
        public const string SendRemindersUrlKey = "SendRemindersUrlKey";
        public const string AddAttendeeUrlKey = "AddAttendeeUrlKey";
    }
    public static class KeyWord
    {
        public const string Ctl = "Ctl";
        public const string AtSign = "AtSign";
        public const string NoSkin = "NoSkin";
    }
    public static class UrlResolve
    {
        public static string GetUrl(int tabId, int moduleId, string controlKey, bool forceNoSkin, List<string> parameters)
        {
            throw new NotImplementedException();
        }
    }
}
