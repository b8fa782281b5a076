using System.Collections.Generic;
using System.Text;
using System.Web;

namespace EvriRen.Modules.LanraVexNews.LinkManager
{
    /// <summary>
    /// Query-string parts of the module's links. A key ending in "=" is followed by its value; the
    /// others are whole "name=value" parts.
    /// </summary>
    public static class KeyManager
    {
        public const string EditNewsUrlKey = "EditNews";
        public const string ArticleIDUrlKey = "newsid=";
        public const string RecurringUrlKey = "detailid=";
        public const string ManageRegistrationsUrlKey = "causalcommand=registerEvent";
        public const string RegisterPostUrlKey = "causalcommand=editUser";
        public const string EventUserIDUrlKey = "detailid=";
        public const string EventUserItemIDUrlKey = "categoryid=";
        public const string EditInvitationUrlKey = "causalcommand=editPostSettings&notificationtype=newpost";
        /// <summary>A reminder's edit link: the hidden command the screen opens reminders for editing under.</summary>
        public static readonly string EditReminderUrlKey = "causalcommand=" + EvriRen.Modules.LanraVexNews.StringResources.StringLookup.XTeXSOS9RL(960) + "&notificationtype=newpost";
        public const string ItemIDUrlKey = "EditEventPostSettingsID=";
        public const string SendInvitationsUrlKey = "causalcommand=sendInvitations";
        public const string SendRemindersUrlKey = "causalcommand=sendReminders";
        public const string AddAttendeeUrlKey = "causalcommand=addUserToEvent";
    }

    public static class KeyWord
    {
        public const string AtSign = "@";
        public const string NoSkin = "NoSkin";
    }

    public static class UrlResolve
    {
        /// <summary>
        /// Builds the full link to the module's page, in DNN's /Default.aspx?tabid=..&amp;mid=.. form. Every
        /// control key of the module opens this one screen, so the key itself is not written. Each
        /// non-empty parameter is appended; a parameter without "=" names the control view to open
        /// ("ctl=...").
        /// </summary>
        public static string GetUrl(int tabId, int moduleId, string controlKey, bool forceNoSkin, List<string> parameters)
        {
            StringBuilder url = new StringBuilder(HttpContext.Current.Request.Url.GetLeftPart(System.UriPartial.Authority) + VirtualPathUtility.ToAbsolute("~/Default.aspx"));
            url.Append("?tabid=").Append(tabId).Append("&mid=").Append(moduleId);
            foreach (string parameter in parameters ?? new List<string>())
            {
                string part = (parameter ?? string.Empty).Trim().TrimStart('&', '?');
                if (part.Length == 0)
                {
                    continue;
                }
                url.Append('&').Append(part.Contains("=") ? part : "ctl=" + part);
            }
            return url.ToString();
        }
    }
}
