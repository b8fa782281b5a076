/*
 * Provides the module's admin-side helpers: a base class for admin controls, the admin link bar,
 * article loading and cascading deletes, the category permission query, cache clearing, page
 * resource registration, scheduler task lookup, settings storage, an Excel 2 sheet writer and
 * string utilities. Article reads and deletes, the permission query and the settings stores all go
 * through DataAccess, with parameters given as name/value pairs. EdsCacheManager removes
 * HttpRuntime.Cache entries by key prefix. ResourceManager registers a style sheet or script only
 * after mapping its path to a file on disk, and edsJquery goes through it. eds_ExcelWriter must be
 * used in this order: BeginWrite, then any number of WriteCell calls, then EndWrite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Scheduling;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.Events;
using EvriRen.Modules.LanraVexNews.LinkManager;

namespace EvriRen.Modules.LanraVexnews.Library
{
    /// <summary>Base of the module's admin controls: DNN's module context plus the module's own helpers.</summary>
    public class AdminModuleBase : DotNetNuke.Entities.Modules.PortalModuleBase
    {
        /// <summary>
        /// Created once per control instance; EdsCacheManager has no fields, so this instance
        /// carries no state between calls.
        /// </summary>
        private readonly EdsCacheManager cacheManager = new EdsCacheManager();

        /// <summary>The folder of the control, as a site-absolute path ending in "/".</summary>
        public string _ControlPath
        {
            get { return ControlPath; }
        }

        /// <summary>
        /// Lets derived controls clear cached article and URL entries through the instance created
        /// with this control.
        /// </summary>
        public EdsCacheManager edsCacheManager
        {
            get { return cacheManager; }
        }

        public void Redirect(string url)
        {
            // Passing true ends the current response after the redirect is set, so code after a
            // call to this method does not run.
            Response.Redirect(url, true);
        }

        /// <summary>
        /// Short alias of GetLocalizedString; both look the key up in this control's
        /// LocalResourceFile.
        /// </summary>
        public string _(string key)
        {
            return Localization.GetString(key, LocalResourceFile);
        }

        public string GetLocalizedString(string key)
        {
            return Localization.GetString(key, LocalResourceFile);
        }
    }

    /// <summary>The row of links above the admin screens.</summary>
    public static class AdminTopButtons
    {
        /// <summary>
        /// Each link points to the module's Home control, and its URL carries the article filter
        /// plus one extra parameter. The events, invitations and reminders links are shown to every
        /// user. The email and payment settings links are added only for super users and members of
        /// the portal's administrator role.
        /// </summary>
        public static string GenerateHTML(PortalSettings portalSettings, int moduleId, int tabId, UserInfo userInfo, bool addEditCategories, bool approveComments, bool flag, string articleFilter, string modulePath, bool useAdminNoSkinUrl, string customResxFolder)
        {
            // The link texts come from the EventManager.ascx resources under the module folder,
            // not from the calling control's own resource file.
            string resourceFile = modulePath + "App_LocalResources/EventManager.ascx";
            bool isAdmin = userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName);
            StringBuilder html = new StringBuilder("<ul class=\"adminTopButtons\">");
            // Each URL is attribute-encoded and each text HTML-encoded before being written into
            // the markup; when the resource lookup returns null, the key itself is shown as the
            // link text.
            Action<string, string> link = (key, parameter) => html.AppendFormat("<li><a href=\"{0}\">{1}</a></li>",
                HttpUtility.HtmlAttributeEncode(UrlResolve.GetUrl(tabId, moduleId, "Home", useAdminNoSkinUrl, new List<string> { articleFilter, parameter })),
                HttpUtility.HtmlEncode(Localization.GetString(key, resourceFile) ?? key));
            // An empty parameter makes the first link carry only the article filter.
            link("topButtonEvents", string.Empty);
            link("topButtonInvitations", KeyManager.SendInvitationsUrlKey);
            link("topButtonReminders", KeyManager.SendRemindersUrlKey);
            if (isAdmin)
            {
                // For administrators only: the email settings link passes a causalcommand value,
                // and the payment link passes the settings control key.
                link("topButtonEmailSettings", "causalcommand=" + EvriRen.Modules.LanraVexNews.StringResources.StringLookup.XTeXSOS9RL(864));
                link("topButtonPaymentSettings", EvriRen.Modules.LanraVexNews.Library.GeneralConstants.CONTROL_KEY_MODIFY_EVENT_SETTINGS);
            }
            return html.Append("</ul>").ToString();
        }
    }

    /// <summary>
    /// Minimal article row filled by NewsDataController.GetArticle; UserID is null when the
    /// database column holds NULL.
    /// </summary>
    public class Article
    {
        public int ArticleID { get; set; }
        public int PortalID { get; set; }
        public string Title { get; set; }
        public int? UserID { get; set; }
    }

    /// <summary>Names of the list-state cookie and its values.</summary>
    public static class ArticleConstants
    {
        public const string CookieKey = "LanraVexnews";
        public const string ArticleFilterSuffix = "EventManagementData";
        public const string ArticleFilterKey = "NewsData";
        public const string ArticleOrderKey = "ListControlViewData";
        public const string FilterOrderDirectionDelimiter = " ";
    }

    /// <summary>CSS classes of the result messages.</summary>
    public static class Constants
    {
        public const string ForegroundClassFailure = "NormalRed";
        public const string ForegroundClassSuccess = "NormalGreen";
    }

    /// <summary>
    /// Writes one worksheet as an Excel 2 (BIFF2) file, which spreadsheet programs open: each cell is
    /// a text record at its row and column (up to 255 bytes of text). BIFF2 text is in the code page
    /// the file names, so the text is written in Windows-1252 whatever encoding the caller gives.
    /// </summary>
    public class eds_ExcelWriter
    {
        /// <summary>
        /// Used both to build the encoding and to fill the CODEPAGE record, so the bytes written
        /// always match the code page the file declares.
        /// </summary>
        private const int CodePage = 1252;
        private readonly BinaryWriter writer;
        private readonly Encoding encoding = Encoding.GetEncoding(CodePage);

        /// <summary>
        /// Wraps the caller's stream. EndWrite flushes the writer but nothing here closes or
        /// disposes it, so the caller keeps ownership of the stream.
        /// </summary>
        public eds_ExcelWriter(Stream stream, Encoding encoding)
        {
            writer = new BinaryWriter(stream);
        }

        public void BeginWrite()
        {
            // BOF record (type 0x0009) opens the stream; its data gives BIFF version 2 and
            // substream type 0x0010, a worksheet.
            WriteRecord(0x0009, new byte[] { 0x02, 0x00, 0x10, 0x00 });
            // CODEPAGE record (type 0x0042), which tells readers how to decode the label text that
            // follows.
            WriteRecord(0x0042, BitConverter.GetBytes((ushort)CodePage));
        }

        /// <summary>
        /// Row and column are cast to ushort, so values outside 0 to 65535 wrap around instead of
        /// failing.
        /// </summary>
        public void WriteCell(int row, int column, string value)
        {
            // The text is cut to 255 bytes after encoding because its length is stored in a single
            // byte; Windows-1252 is single-byte, so this means 255 characters. A null value is
            // written as an empty label.
            byte[] text = encoding.GetBytes(value ?? string.Empty).Take(255).ToArray();
            // LABEL layout: row (2 bytes), column (2), three attribute bytes left at zero, length
            // (1), then the text. For example, "Hi" at row 1, column 2 gives 01 00 02 00 00 00 00
            // 02 48 69 on little-endian hardware.
            byte[] data = new byte[8 + text.Length];
            BitConverter.GetBytes((ushort)row).CopyTo(data, 0);
            BitConverter.GetBytes((ushort)column).CopyTo(data, 2);
            data[7] = (byte)text.Length;
            text.CopyTo(data, 8);
            WriteRecord(0x0004, data);
        }

        public void EndWrite()
        {
            // EOF record with no data ends the worksheet. The flush pushes buffered bytes to the
            // stream, which stays open.
            WriteRecord(0x000A, new byte[0]);
            writer.Flush();
        }

        /// <summary>
        /// Every BIFF record is a 2-byte type, then a 2-byte data length, then the data;
        /// BinaryWriter writes both ushorts little-endian.
        /// </summary>
        private void WriteRecord(ushort type, byte[] data)
        {
            writer.Write(type);
            writer.Write((ushort)data.Length);
            // A record with an empty body, such as EOF, is written as its 4-byte header only.
            if (data.Length > 0)
            {
                writer.Write(data);
            }
        }
    }

    /// <summary>Clears what the site's cache holds for a portal's articles.</summary>
    public class EdsCacheManager
    {
        /// <summary>
        /// Also removes the per-article entries of the portal, because their keys begin with this
        /// same prefix.
        /// </summary>
        public void ClearNewsAndRotatorCacheByPortal(int portalId)
        {
            // The trailing underscore keeps portal 5's prefix from also matching keys of portal
            // 50.
            Clear("LanraVexNews_" + portalId + "_");
        }

        public void ClearNewsArticleAndRotatorCacheByPortal(int portalId, int articleId)
        {
            Clear("LanraVexNews_" + portalId + "_" + articleId + "_");
        }

        public void ClearUrlProviderCacheByPortal(int portalId)
        {
            // URL keys start with "LanraVexNews_Url_", which the portal-wide prefix above does not
            // match, so each of the two must be cleared separately.
            Clear("LanraVexNews_Url_" + portalId + "_");
        }

        private static void Clear(string prefix)
        {
            // Keys are collected first and removed after the loop, so the cache is not changed
            // while it is being enumerated.
            List<string> keys = new List<string>();
            foreach (DictionaryEntry entry in HttpRuntime.Cache)
            {
                // Ordinal comparison, so the match is exact and case-sensitive.
                if (entry.Key.ToString().StartsWith(prefix, StringComparison.Ordinal))
                {
                    keys.Add(entry.Key.ToString());
                }
            }
            keys.ForEach(k => HttpRuntime.Cache.Remove(k));
        }
    }

    public static class edsJquery
    {
        /// <summary>Registers the module's script for the page when the module ships it.</summary>
        public static void loadEdsJquery(Page page, string modulePath, string scriptPath)
        {
            // Goes through ResourceManager, so a script the module folder does not contain is
            // skipped without an error.
            new ResourceManager(page).RegisterScript(modulePath + scriptPath);
        }
    }

    /// <summary>Parts of the author/group filter values and of the filter panel's look.</summary>
    public static class NewsConstants
    {
        public const string FilterValueDelimiter = ":";
        public const string FilterValueUser = "User";
        public const string FilterValueRole = "Group";
        public const string ToggleHeaderActive = "cssMaximize";
        public const string DisplayBlock = "block";
    }

    public class NewsDataController
    {
        private readonly PortalSettings portalSettings;
        private readonly UserInfo userInfo;

        public NewsDataController(PortalSettings portalSettings, UserInfo userInfo, bool daylightSavingTime)
        {
            this.portalSettings = portalSettings;
            this.userInfo = userInfo;
        }

        /// <summary>The article, when the current user may edit it; otherwise null.</summary>
        public Article GetArticle(int portalId, EvriRen.Modules.LanraVexNews.SettingsController.NewsModuleSettings moduleSettings, EvriRen.Modules.LanraVexNews.PermissionsController.Permissions permissions, int articleId)
        {
            // Super users and members of the portal's administrator role count as admins for the
            // permission check below.
            bool isAdmin = userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName);
            // Permission to add articles to all categories is enough on its own. Otherwise, the
            // permission controller decides for this user and article, using category rights,
            // admin status, the edit-only-own-articles setting and the permission source.
            bool permitted = permissions.AddArticleToAll || new EvriRen.Modules.LanraVexNews.PermissionsController().HasUserEditPermissionsByArticleID(portalId, moduleSettings.ModuleID, userInfo.UserID, articleId,
                permissions.AddEditCategories, isAdmin, moduleSettings.UserCanEditOnlyTheirArticles, moduleSettings.PermissionsPMSource);
            // Returns null both when the user lacks rights and when no matching article exists, so
            // callers cannot tell the two cases apart.
            return permitted ? GetArticle(articleId, portalId) : null;
        }

        public Article GetArticle(int articleId, int portalId)
        {
            // Uses the controller's own portal settings.
            return GetArticle(articleId, portalId, portalSettings, false);
        }

        public static Article GetArticle(int articleId, int portalId, PortalSettings portalSettings, bool daylightSavingTime)
        {
            // The portal id is part of the match, so an article id that belongs to another portal
            // returns null.
            DataTable table = DataAccess.ExecuteTable("SELECT ArticleID, PortalID, Title, UserID FROM Articles WHERE ArticleID = @ArticleID AND PortalID = @PortalID",
                "@ArticleID", articleId, "@PortalID", portalId);
            if (table.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = table.Rows[0];
            return new Article
            {
                ArticleID = Convert.ToInt32(row["ArticleID"]),
                PortalID = Convert.ToInt32(row["PortalID"]),
                Title = row["Title"].ToString(),
                UserID = row["UserID"] is DBNull ? (int?)null : Convert.ToInt32(row["UserID"])
            };
        }

        /// <summary>Deletes the article with its event, occurrences, registrations, payments and postings.</summary>
        public static void DeleteArticle(Article article, PortalSettings portalSettings)
        {
            // Child rows are deleted before the rows they point to: payments, then registrations,
            // then posting roles and users, then posting settings, recurrences, the event,
            // categories, and last the article. Only the final statement also checks the portal
            // id; the others match on the article id alone.
            DataAccess.ExecuteNonQuery(
                "DELETE FROM EventPayments WHERE EventUserItemID IN (SELECT Id FROM EventUserItems WHERE ArticleID = @ArticleID);" +
                "DELETE FROM EventUserItems WHERE ArticleID = @ArticleID;" +
                "DELETE FROM EventPostSettingsRoles WHERE EventPostSettingsID IN (SELECT Id FROM EventPostSettings WHERE ArticleID = @ArticleID);" +
                "DELETE FROM EventPostSettingsUsers WHERE EventPostSettingsID IN (SELECT Id FROM EventPostSettings WHERE ArticleID = @ArticleID);" +
                "DELETE FROM EventPostSettings WHERE ArticleID = @ArticleID;" +
                "DELETE FROM EventRecurrences WHERE ArticleID = @ArticleID;" +
                "DELETE FROM ArticleEvents WHERE ArticleID = @ArticleID;" +
                "DELETE FROM ArticleCategories WHERE ArticleID = @ArticleID;" +
                "DELETE FROM Articles WHERE ArticleID = @ArticleID AND PortalID = @PortalID;",
                "@ArticleID", article.ArticleID, "@PortalID", article.PortalID);
        }

        /// <summary>Deletes one occurrence of a recurring event with its registrations.</summary>
        public static void DeleteRecurringEvent(int articleId, int recurringId)
        {
            // Payments go first because they are found through the registrations deleted by the
            // next statement.
            DataAccess.ExecuteNonQuery(
                "DELETE FROM EventPayments WHERE EventUserItemID IN (SELECT Id FROM EventUserItems WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID);" +
                "DELETE FROM EventUserItems WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID;" +
                "DELETE FROM EventRecurrences WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID;",
                "@ArticleID", articleId, "@RecurringID", recurringId);
        }
    }

    public static class PermissionsDB
    {
        /// <summary>
        /// The categories a user may edit now: every category of the portal for an administrator,
        /// otherwise those granted to one of the user's roles for a period that includes @Now.
        /// </summary>
        internal const string EditCategoriesSql =
            "SELECT c.CategoryID FROM Categories c WHERE c.PortalID = @PortalID AND (@IsAdmin = 1 OR EXISTS (" +
            "SELECT 1 FROM CategoryPermissions cp JOIN UserRoles ur ON ur.RoleID = cp.RoleID WHERE cp.CategoryID = c.CategoryID AND ur.UserID = @UserID " +
            "AND (cp.StartDate IS NULL OR cp.StartDate <= @Now) AND (cp.EndDate IS NULL OR cp.EndDate >= @Now)))";

        /// <summary>
        /// Returns the matching category ids as a list of ints. A grant's start and end dates
        /// include the moment given as utcNow, and a missing date means no limit on that side.
        /// </summary>
        public static IList GetEditCategories(int portalId, int moduleId, int userId, bool isAdmin, DateTime utcNow)
        {
            // The admin flag is sent as 1 or 0 because the query tests @IsAdmin = 1.
            return DataAccess.ExecuteTable(EditCategoriesSql, "@PortalID", portalId, "@UserID", userId, "@IsAdmin", isAdmin ? 1 : 0, "@Now", utcNow)
                .Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToList();
        }
    }

    /// <summary>Registers the module's style sheets and scripts with the page; files the module does not ship are skipped.</summary>
    public class ResourceManager
    {
        private readonly Page page;

        public ResourceManager(Page page)
        {
            this.page = page;
        }

        public void RegisterStyleSheet(string path)
        {
            // Header is null when the page has no server-side head element; in that case the style
            // sheet is not added.
            if (Exists(path) && page.Header != null)
            {
                page.Header.Controls.Add(new LiteralControl("<link rel=\"stylesheet\" href=\"" + HttpUtility.HtmlAttributeEncode(path) + "\" />"));
            }
        }

        public void RegisterScript(string path)
        {
            if (Exists(path))
            {
                // The type-and-path key makes a second registration of the same path on a page
                // have no effect.
                page.ClientScript.RegisterClientScriptInclude(typeof(ResourceManager), path, path);
            }
        }

        public void LoadBootstrapDateTimePicker(string language, bool includeTime)
        {
            // The path is relative, so Exists maps it against the folder of the current request.
            RegisterScript("js/datetimepicker/bootstrap-datetimepicker.min.js");
        }

        public void LoadDatePicker(string basePath, string language)
        {
            RegisterScript(basePath + "js/datepickr/datepickr.min.js");
        }

        private bool Exists(string path)
        {
            try
            {
                // An empty path counts as missing. MapPath throws HttpException for paths outside
                // the application (for example, too many ".." segments), and those are treated as
                // missing too.
                return !string.IsNullOrEmpty(path) && File.Exists(page.Server.MapPath(path));
            }
            catch (HttpException)
            {
                return false;
            }
        }
    }

    /// <summary>Finds and creates the module's tasks in DNN's scheduler.</summary>
    public static class SchedulerHelper
    {
        /// <summary>The id of the task with this name, or 0 when there is none.</summary>
        public static int GetSchedulerId(string friendlyName)
        {
            // Names are compared case-sensitively; if several tasks share a name, the first one
            // returned by the provider wins.
            ScheduleItem item = SchedulingProvider.Instance().GetSchedule().Cast<ScheduleItem>().FirstOrDefault(s => s.FriendlyName == friendlyName);
            return item == null ? 0 : item.ScheduleID;
        }

        /// <summary>An enabled task that runs every timeLapse minutes and is retried after retryTimeLapse minutes.</summary>
        public static ScheduleItem CreateScheduleItem(string friendlyName, string typeFullName, int timeLapse, int retryTimeLapse)
        {
            // The item is only built here; the caller still has to add it through the scheduling
            // provider.
            return new ScheduleItem
            {
                FriendlyName = friendlyName,
                TypeFullName = typeFullName,
                TimeLapse = timeLapse,
                TimeLapseMeasurement = "m",
                RetryTimeLapse = retryTimeLapse,
                RetryTimeLapseMeasurement = "m",
                Enabled = true
            };
        }
    }

    /// <summary>Stores groups of the portal's settings.</summary>
    public static class SettingsDB
    {
        public static void UpdateEventPostWhereToOpen(EventPostEmailSettings settings)
        {
            DataAccess.SavePortalSettings(settings.PortalID, settings, "PortalID");
        }

        public static void UpdatePaymentSettings(EvriRen.Modules.LanraVexNews.SettingsController.PaymentSettings settings)
        {
            DataAccess.SavePortalSettings(settings.PortalID, settings, "PortalID");
        }
    }

    public static class StringHelpers
    {
        /// <summary>
        /// Shared by all threads. GetOrAdd can run the lookup more than once when threads race, but
        /// the lookup gives the same result each time.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, CultureInfo> currencyCultures = new System.Collections.Concurrent.ConcurrentDictionary<string, CultureInfo>();
        private static readonly Regex emailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);
        /// <summary>
        /// Matches any run from "&lt;" to the next "&gt;"; a lone "&lt;" with no closing "&gt;"
        /// stays in the text.
        /// </summary>
        private static readonly Regex tagPattern = new Regex("<[^>]*>", RegexOptions.Compiled);

        /// <summary>The DNN host stores a profile's country and region as list entry ids, as DNN does from 7.3.3 on.</summary>
        public static bool IsVersion733OrGreater()
        {
            return true;
        }

        /// <summary>A culture whose region uses the currency, or the invariant culture when none does (found once per currency).</summary>
        public static CultureInfo GetCultureInfo(string currencyCode)
        {
            // A null code is stored and looked up under the empty string.
            return currencyCultures.GetOrAdd(currencyCode ?? string.Empty, code =>
            {
                // Cultures are scanned in ordinal name order, so a currency used by several
                // regions always maps to the same culture: the first one by name.
                foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(c => c.Name, StringComparer.Ordinal))
                {
                    try
                    {
                        // Constructing a RegionInfo can throw ArgumentException for some culture
                        // names; those cultures are skipped.
                        if (string.Equals(new RegionInfo(culture.Name).ISOCurrencySymbol, code, StringComparison.OrdinalIgnoreCase))
                        {
                            return culture;
                        }
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                return CultureInfo.InvariantCulture;
            });
        }

        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrEmpty(email) && emailPattern.IsMatch(email.Trim());
        }

        public static string RemoveHTML(string text)
        {
            // Tags are stripped before entities are decoded, so an encoded "&lt;b&gt;" ends up as
            // the literal text "<b>" in the result.
            return string.IsNullOrEmpty(text) ? string.Empty : HttpUtility.HtmlDecode(tagPattern.Replace(text, string.Empty)).Trim();
        }

        public static string RemoveInvalidFileNameCharacters(string fileName)
        {
            // Null gives an empty string; invalid characters are dropped, not replaced.
            return new string((fileName ?? string.Empty).Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
        }

        /// <summary>The file name with its extension, numbered ("name_1.ext", ...) when the folder already holds that name.</summary>
        public static string GetAvailableFileName(string folderPath, string fileName, string extension)
        {
            string candidate = fileName + extension;
            // Tries name.ext, then name_1.ext, name_2.ext and so on. For example, with report.xls
            // and report_1.xls already present, it returns report_2.xls. Only the file name is
            // returned, not the folder path.
            for (int i = 1; File.Exists(Path.Combine(folderPath, candidate)); i++)
            {
                candidate = fileName + "_" + i + extension;
            }
            return candidate;
        }

        public static string EscapeJavaScriptString(string text)
        {
            // Null becomes an empty string. Quotes, backslashes and control characters are
            // escaped, but no surrounding quotes are added.
            return HttpUtility.JavaScriptStringEncode(text ?? string.Empty);
        }
    }
}
