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
using EvriRen.Modules.LanraVexNews.Events;
namespace EvriRen.Modules.LanraVexNews
{
    public class DataAccess
    {
        public static void LogException(Exception ex, string message, int userId, PortalSettings portalSettings)
        {
        }
        public static void LogMessage(string source, string message, int userId, int moduleId, PortalSettings portalSettings)
        {
        }
        public static DataSet GetAllCategoriesByPortalAndSortByParent(int portalId)
        {
            throw new NotImplementedException();
        }
        public class LanraVexNewsSettings
        {
            public enum PaymentTaxType
            {
                None,
                Flat,
                State,
                VATEU,
            }
            public enum PaymentType
            {
                Offline,
                PayPal,
            }
        }
    }
    public class EventsController
    {
        public enum ApproveStatus
        {
            Approved,
            Rejacted,
        }
    }
    public static class GridViewHelper
    {
        public static void LocalizeHeaderColumns(GridView grid, string resourceFile)
        {
        }
    }
    public class PermissionsController
    {
        public PermissionsController.Permissions GetPermissions(PortalSettings portalSettings, UserInfo userInfo, SettingsController.NewsModuleSettings moduleSettings)
        {
            throw new NotImplementedException();
        }
        public bool HasUserEditPermissionsByArticleID(int portalId, int moduleId, int userId, int articleId, bool addEditCategories, bool isAdmin, bool userCanEditOnlyTheirArticles, int permissionsPMSource)
        {
            throw new NotImplementedException();
        }
        public class Permissions
        {
            public bool AddArticleToAll { get; set; }
            public bool AddEditCategories { get; set; }
            public bool ApproveComments { get; set; }
            public bool ApproveArticles { get; set; }
            public bool ShowAllCategories { get; set; }
            public bool EventRegistration { get; set; }
        }
    }
    public class SettingsController
    {
        public SettingsController.NewsPortalSettings GetPortalSettings(int portalId)
        {
            throw new NotImplementedException();
        }
        public SettingsController.NewsModuleSettings GetModuleSettings(SettingsController.NewsPortalSettings portalSettings, int moduleId)
        {
            throw new NotImplementedException();
        }
        public class NewsModuleSettings : EvriRen.Modules.LanraVexNews.SettingsController.NewsSettings
        {
            public int PermissionsPMSource { get; set; }
            public string TemplatesFolderDetails { get; set; }
        }
        public class NewsPortalSettings : EvriRen.Modules.LanraVexNews.SettingsController.NewsSettings
        {
            public SettingsController.TaxInfo GetPortalTaxInfo(UserInfo user, bool isVersion733OrGreater, bool isRegisteredUser)
            {
                throw new NotImplementedException();
            }
            public SettingsController.UserLocationInfo GetUserLocationInfo(UserInfo user, bool isVersion733OrGreater)
            {
                throw new NotImplementedException();
            }
            public bool PaymentEnabled { get; set; }
            public string PaymentCurrency { get; set; }
            public DataAccess.LanraVexNewsSettings.PaymentType PaymentType { get; set; }
            public DataAccess.LanraVexNewsSettings.PaymentTaxType PaymentTaxType { get; set; }
            public string PayPalKey { get; set; }
            public bool PayPalSandBoxMode { get; set; }
            public string StoreCountry { get; set; }
            public string StoreRegion { get; set; }
            public string HomeCountry { get; set; }
            public string HomeState { get; set; }
            public decimal TaxValue { get; set; }
            public bool UseAdminNoSkinUrl { get; set; }
            public bool DaylightSavingTime { get; set; }
            public bool CreatePostLogFile { get; set; }
            public string DefaultPostFromName { get; set; }
            public string DefaultPostFromMail { get; set; }
            public string DefaultReplyTo { get; set; }
            public string SubjectApprovalNeeded { get; set; }
            public string SubjectEventRegistration { get; set; }
            public string SubjectVerify { get; set; }
            public string SubjectAwaitingApproval { get; set; }
            public string SubjectReject { get; set; }
            public string SubjectConfirm { get; set; }
            public string SubjectPaymentRequest { get; set; }
            public string SubjectUnregisterNotification { get; set; }
            public string TemplateApprovalNeeded { get; set; }
            public string TemplateEventRegistration { get; set; }
            public string TemplateVerify { get; set; }
            public string TemplateAwaitingApproval { get; set; }
            public string TemplateReject { get; set; }
            public string TemplateConfirm { get; set; }
            public string TemplatePaymentRequest { get; set; }
            public string TemplateUnregisterNotification { get; set; }
            public string EventPostWhereToOpen { get; set; }
            public bool EventRegistrationEnableCaptcha { get; set; }
            public bool DoubleOptInUserVerification { get; set; }
            public bool EventRegistrationTermsAndConditionsAgreement { get; set; }
            public bool EventRegistrationEmailUseAgreement { get; set; }
        }
        public class NewsSettings
        {
            public bool UserCanEditOnlyTheirArticles { get; set; }
            public string CustomResxFolder { get; set; }
        }
        public class PaymentSettings
        {
            public int PortalID { get; set; }
            public bool PaymentEnabled { get; set; }
            public string PayPalKey { get; set; }
            public bool PayPalSandBoxMode { get; set; }
            public PaymentType PaymentType { get; set; }
            public PaymentTaxType PaymentTaxType { get; set; }
            public string StoreRegion { get; set; }
            public string StoreCountry { get; set; }
            public string PaymentCurrency { get; set; }
            public string HomeCountry { get; set; }
            public string HomeState { get; set; }
            public decimal TaxValue { get; set; }
        }
        public class TaxInfo
        {
            public bool IsValid { get; set; }
            public bool TaxExists { get; set; }
            public decimal TaxValue { get; set; }
        }
        public class UserLocationInfo
        {
            public bool Exists { get; set; }
            public string CountryKey { get; set; }
            public string CountryName { get; set; }
            public string RegionKey { get; set; }
            public string RegionName { get; set; }
        }
    }
}
