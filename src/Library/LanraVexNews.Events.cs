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
namespace EvriRen.Modules.LanraVexNews.Events
{
    public enum ApproveStatus
    {
        Approved,
        Disapproved,
        Yes,
        No,
        Reject,
    }
    public class ArticleEvent
    {
        public bool PaymentEnabled { get; set; }
        public int? EventRegistrationRole { get; set; }
        public int? RegistrationCFtemplateID { get; set; }
        public int EventType { get; set; }
    }
    public class ArticleEventShortData
    {
        public DateRestrictionPayment DateRestrictionPayment(PortalSettings portalSettings, UserInfo userInfo, SettingsController.NewsPortalSettings newsPortalSettings, string resourceFile)
        {
            throw new NotImplementedException();
        }
        public int? RecurringID { get; set; }
        public DateTime StartDate { get; set; }
        public int EventType { get; set; }
        public int RegistrationType { get; set; }
        public bool DisableFurtherRegistration { get; set; }
        public bool PaymentEnabled { get; set; }
        public PaymentByType PaymentByType { get; set; }
        public decimal FixedPrice { get; set; }
        public XElement CostsPerAttendeeXML { get; set; }
        public int? EventRegisterMinTickets { get; set; }
        public int? EventRegisterMaxTickets { get; set; }
        public int? RegistrationCFtemplateID { get; set; }
        public int MaxNumberOfTickets { get; set; }
        public int TicketsCount { get; set; }
    }
    public class DateRestrictionPayment
    {
        public DateRestrictionPayment(PortalSettings portalSettings, UserInfo userInfo, SettingsController.NewsPortalSettings newsPortalSettings, string xml, string resourceFile)
        {
        }
        public void ConvertToViewSpecificData()
        {
        }
        public string PaymentInfo(CultureInfo formatCulture)
        {
            throw new NotImplementedException();
        }
        public decimal LowestPrice { get; set; }
    }
    public class EmailNotifications
    {
        public EmailNotifications(PortalSettings portalSettings, int userOrRegistrationId, int moduleId, int tabId, NotificationContentType type)
        {
        }
        public EmailNotifications(PortalSettings portalSettings, int registrationId, NotificationContentType type)
        {
        }
        public void SendPaymentRequest()
        {
        }
        public void SendConfirm()
        {
        }
        public void SendConfirm(EventPayment payment)
        {
        }
        public void SendEventRegistration()
        {
        }
        public void SendEventRegistration(EventPayment payment, payment_status status)
        {
        }
        public void SendReject(string reason)
        {
        }
        public void SendUnregisterUser()
        {
        }
        public const string EMAILTEMPLATES_SPECIAL_PATH = "EMAILTEMPLATES_SPECIAL_PATH";
    }
    public static class EventConstants
    {
        public const string FilterDelimiter = "FilterDelimiter";
        public const string FilterTypeDelimiter = "FilterTypeDelimiter";
        public const string FilterUserId = "FilterUserId";
        public const string FilterCategory = "FilterCategory";
        public const string FilterGroupOrAuthor = "FilterGroupOrAuthor";
        public const string FilterValueUser = "FilterValueUser";
        public const string FilterValueGroup = "FilterValueGroup";
        public const string FilterPublished = "FilterPublished";
        public const string FilterPermissionsState = "FilterPermissionsState";
        public const string FilterIsFeatured = "FilterIsFeatured";
        public const string FilterIsPayed = "FilterIsPayed";
        public const string FilterGridColumns = "FilterGridColumns";
        public const string FilterBoolOrder = "FilterBoolOrder";
        public const string FilterGridColumns2nd = "FilterGridColumns2nd";
        public const string FilterBoolOrder2nd = "FilterBoolOrder2nd";
        public const string FilterStartDate = "FilterStartDate";
        public const string FilterNewestEvents = "FilterNewestEvents";
        public const string OrderListArticleIDKey = "OrderListArticleIDKey";
        public const string OrderListRecurringIDKey = "OrderListRecurringIDKey";
        public const string OrderListPageSizeKey = "OrderListPageSizeKey";
        public const string OrderListCurrentPageIndex = "OrderListCurrentPageIndex";
    }
    public class EventIdentifier
    {
        public int ArticleID { get; set; }
        public int? RecurringID { get; set; }
    }
    public class EventPayment
    {
        public int EventUserItemID { get; set; }
        public Guid InvoiceGUID { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Discount { get; set; }
        public decimal TaxValue { get; set; }
        public decimal EstimatedTotal { get; set; }
        public payment_status PaymentStatus { get; set; }
        public XDocument PaymentXML { get; set; }
    }
    public class EventPostEmailSettings
    {
        public int PortalID { get; set; }
        public string EventPostWhereToOpen { get; set; }
        public bool CreatePostLogFile { get; set; }
        public string DefaultPostFromName { get; set; }
        public string DefaultPostFromMail { get; set; }
        public string DefaultReplyTo { get; set; }
        public string SubjectApprovalNeeded { get; set; }
        public string SubjectEventRegistration { get; set; }
        public string SubjectAwaitingApproval { get; set; }
        public string SubjectConfirm { get; set; }
        public string SubjectReject { get; set; }
        public string SubjectVerify { get; set; }
        public string SubjectPaymentRequest { get; set; }
        public string SubjectUnregisterNotification { get; set; }
        public string TemplateApprovalNeeded { get; set; }
        public string TemplateEventRegistration { get; set; }
        public string TemplateAwaitingApproval { get; set; }
        public string TemplateConfirm { get; set; }
        public string TemplateReject { get; set; }
        public string TemplateVerify { get; set; }
        public string TemplatePaymentRequest { get; set; }
        public string TemplateUnregisterNotification { get; set; }
        public bool EventRegistrationEnableCaptcha { get; set; }
        public bool DoubleOptInUserVerification { get; set; }
        public bool EventRegistrationTermsAndConditionsAgreement { get; set; }
        public bool EventRegistrationEmailUseAgreement { get; set; }
    }
    public class EventPostSettings
    {
        public string Name { get; set; }
        public bool SendToEventAtendees { get; set; }
        public bool Active { get; set; }
        public string EmailSubject { get; set; }
        public string Template { get; set; }
        public int SendType { get; set; }
        public int? SendIntervalValue { get; set; }
    }
    public class EventRegistrationInfo
    {
        public EventUserItem EventUserItem { get; set; }
        public ArticleEvent ArticleEvent { get; set; }
    }
    public static class EventsDataDB
    {
        public static ArticleEventShortData GetArticleEventViewData(int articleId, int? recurringId, string culture)
        {
            throw new NotImplementedException();
        }
        public static ArticleEvent GetArticleEventDataSettings(int articleId)
        {
            throw new NotImplementedException();
        }
        public static int AddRegistratedUserToEvent(int userId, EventUserItem item)
        {
            throw new NotImplementedException();
        }
        public static bool AddPaymentData(EventPayment payment)
        {
            throw new NotImplementedException();
        }
        public static int InsertUsersFromRoleToEventItems(int roleId, int articleId, int? recurringId)
        {
            throw new NotImplementedException();
        }
        public static byte EventUserApproval(int articleId, int? recurringId, int eventUserId, int moduleOrUserId, ApproveStatus status)
        {
            throw new NotImplementedException();
        }
        public static byte UnregisterEventUser(int articleId, int? recurringId, int eventUserId, int moduleOrUserId, IsDeletedStatus status, bool flag)
        {
            throw new NotImplementedException();
        }
        public static void DeleteUserEventRegistration(int articleId, int? recurringId, int eventUserId, int moduleOrUserId)
        {
        }
        public static int? GetRegistratedUserIDByEventUserID(int eventUserId)
        {
            throw new NotImplementedException();
        }
        public static EventUser GetEventUser(int eventUserId)
        {
            throw new NotImplementedException();
        }
        public static EventRegistrationInfo GetRegistratedEventUserInfo(int articleId, int? recurringId, int moduleOrEventUserId)
        {
            throw new NotImplementedException();
        }
        public static int GetRegistredUserToEventItemID(int articleId, int? recurringId, int eventUserId)
        {
            throw new NotImplementedException();
        }
        public static void UpdateRegisterUserToEvent(EventUserItem item)
        {
        }
        public static EventPayment GetEventPayment(int registrationId)
        {
            throw new NotImplementedException();
        }
        public static bool UpdatePaymentStatusByRegistrationID(int registrationId, payment_status status)
        {
            throw new NotImplementedException();
        }
        public static void UpdateEventUserPaymentDetails(EventPayment payment)
        {
        }
        public static DataSet GetRegistratedUsersData(int articleId, int? recurringId, bool includeRegistration, bool includePayment)
        {
            throw new NotImplementedException();
        }
        public static DataSet GetPortalEventTaxes(int portalId)
        {
            throw new NotImplementedException();
        }
        public static void InsertEventTaxToPortal(int portalId, string country, string region, decimal taxRate)
        {
        }
        public static void DeletePortalEventTaxe(int portalId, string country, string region)
        {
        }
        public static void DeletePostCategories(int portalId)
        {
        }
        public static void InsertPortalPostCategory(int portalId, int categoryId, int categoryValue, int parentCategoryId)
        {
        }
        public static DataSet GetPortalPostCategories(int portalId)
        {
            throw new NotImplementedException();
        }
        public static EventPostSettings GetEventPostSettings(int eventPostSettingsId)
        {
            throw new NotImplementedException();
        }
        public static DataSet GetPostSettingsRoles(int eventPostSettingsId)
        {
            throw new NotImplementedException();
        }
        public static DataSet GetPostSettingsUsers(int eventPostSettingsId)
        {
            throw new NotImplementedException();
        }
    }
    public class EventUser
    {
        public int? DNNUserID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }
    public class EventUserItem
    {
        public int Id { get; set; }
        public int ArticleID { get; set; }
        public int? RecurringID { get; set; }
        public int EventUserID { get; set; }
        public ApproveStatus ApproveStatus { get; set; }
        public short NumberOfTickets { get; set; }
        public string Message { get; set; }
        public byte UserStatus { get; set; }
    }
    public enum IsDeletedStatus
    {
        NotDeleted,
        Deleted,
        Cancelled,
        PaymentPending,
        EventManager,
        EventUnregisteredWaitingToBeDeleted,
        EventUnregisteredAprovalNeeded,
    }
    public enum NotificationContentType
    {
        UserIsApproved,
        UserIsUnregistered,
        Event,
        EventUnregistration,
        EventRegistraion,
    }
    public enum payment_status
    {
        AfterEvent_Pending,
        Completed,
        Partial_Complete,
        Cancellation_Reversal,
        PendingOffline,
        Refunded,
    }
    public enum PaymentByType
    {
        FixedPrice,
        AttendeeCost,
        DateRelative,
    }
    public enum PaymentTaxType
    {
        None,
        HomeCountry,
        HomeState,
        SalesTaxTable,
    }
    public enum PaymentType
    {
        None,
        Paypal,
    }
}
