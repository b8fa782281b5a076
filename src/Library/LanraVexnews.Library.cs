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
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.Events;
namespace EvriRen.Modules.LanraVexnews.Library
{
    public class AdminModuleBase : DotNetNuke.Entities.Modules.PortalModuleBase
    {
        public void Redirect(string url)
        {
        }
        public string _(string key)
        {
            throw new NotImplementedException();
        }
        public string GetLocalizedString(string key)
        {
            throw new NotImplementedException();
        }
        public string _ControlPath { get; set; }
        public EdsCacheManager edsCacheManager { get; set; }
    }
    public static class AdminTopButtons
    {
        public static string GenerateHTML(PortalSettings portalSettings, int moduleId, int tabId, UserInfo userInfo, bool addEditCategories, bool approveComments, bool flag, string articleFilter, string modulePath, bool useAdminNoSkinUrl, string customResxFolder)
        {
            throw new NotImplementedException();
        }
    }
    public class Article
    {
        public int ArticleID { get; set; }
        public string Title { get; set; }
        public int? UserID { get; set; }
    }
    public static class ArticleConstants
    {
        public const string CookieKey = "CookieKey";
        public const string ArticleFilterSuffix = "ArticleFilterSuffix";
        public const string ArticleFilterKey = "ArticleFilterKey";
        public const string ArticleOrderKey = "ArticleOrderKey";
        public const string FilterOrderDirectionDelimiter = "FilterOrderDirectionDelimiter";
    }
    public static class Constants
    {
        public const string ForegroundClassFailure = "ForegroundClassFailure";
        public const string ForegroundClassSuccess = "ForegroundClassSuccess";
    }
    public class eds_ExcelWriter
    {
        public eds_ExcelWriter(Stream stream, Encoding encoding)
        {
        }
        public void BeginWrite()
        {
        }
        public void WriteCell(int row, int column, string value)
        {
        }
        public void EndWrite()
        {
        }
    }
    public class EdsCacheManager
    {
        public void ClearNewsAndRotatorCacheByPortal(int portalId)
        {
        }
        public void ClearNewsArticleAndRotatorCacheByPortal(int portalId, int articleId)
        {
        }
        public void ClearUrlProviderCacheByPortal(int portalId)
        {
        }
    }
    public static class edsJquery
    {
        public static void loadEdsJquery(Page page, string modulePath, string scriptPath)
        {
        }
    }
    public static class NewsConstants
    {
        public const string FilterValueDelimiter = "FilterValueDelimiter";
        public const string FilterValueUser = "FilterValueUser";
        public const string FilterValueRole = "FilterValueRole";
        public const string ToggleHeaderActive = "ToggleHeaderActive";
        public const string DisplayBlock = "DisplayBlock";
    }
    public class NewsDataController
    {
        public NewsDataController(PortalSettings portalSettings, UserInfo userInfo, bool daylightSavingTime)
        {
        }
        public Article GetArticle(int portalId, SettingsController.NewsModuleSettings moduleSettings, PermissionsController.Permissions permissions, int articleId)
        {
            throw new NotImplementedException();
        }
        public Article GetArticle(int articleId, int portalId)
        {
            throw new NotImplementedException();
        }
        public static Article GetArticle(int articleId, int portalId, PortalSettings portalSettings, bool daylightSavingTime)
        {
            throw new NotImplementedException();
        }
        public static void DeleteArticle(Article article, PortalSettings portalSettings)
        {
        }
        public static void DeleteRecurringEvent(int articleId, int recurringId)
        {
        }
    }
    public static class PermissionsDB
    {
        public static IList GetEditCategories(int portalId, int moduleId, int userId, bool isAdmin, DateTime utcNow)
        {
            throw new NotImplementedException();
        }
    }
    public class ResourceManager
    {
        public ResourceManager(Page page)
        {
        }
        public void RegisterStyleSheet(string path)
        {
        }
        public void RegisterScript(string path)
        {
        }
        public void LoadBootstrapDateTimePicker(string language, bool includeTime)
        {
        }
        public void LoadDatePicker(string basePath, string language)
        {
        }
    }
    public static class SchedulerHelper
    {
        public static int GetSchedulerId(string friendlyName)
        {
            throw new NotImplementedException();
        }
        public static ScheduleItem CreateScheduleItem(string friendlyName, string typeFullName, int timeLapse, int retryTimeLapse)
        {
            throw new NotImplementedException();
        }
    }
    public static class SettingsDB
    {
        public static void UpdateEventPostWhereToOpen(EventPostEmailSettings settings)
        {
        }
        public static void UpdatePaymentSettings(SettingsController.PaymentSettings settings)
        {
        }
    }
    public static class StringHelpers
    {
        public static bool IsVersion733OrGreater()
        {
            throw new NotImplementedException();
        }
        public static CultureInfo GetCultureInfo(string currencyCode)
        {
            throw new NotImplementedException();
        }
        public static bool IsValidEmail(string email)
        {
            throw new NotImplementedException();
        }
        public static string RemoveHTML(string text)
        {
            throw new NotImplementedException();
        }
        public static string RemoveInvalidFileNameCharacters(string fileName)
        {
            throw new NotImplementedException();
        }
        public static string GetAvailableFileName(string folderPath, string fileName, string extension)
        {
            throw new NotImplementedException();
        }
        public static string EscapeJavaScriptString(string text)
        {
            throw new NotImplementedException();
        }
    }
}
