/*
 * Holds the enums, list-state keys and plain data classes that carry events, registrations,
 * payments and scheduled mailings between the module's data layer and its views. Only
 * DateRestrictionPayment has logic. Its constructor parses the date-price XML and sets LowestPrice
 * over every range. ConvertToViewSpecificData then drops the ranges that have ended and moves the
 * rest into portal time, and PaymentInfo renders whatever ranges remain as an HTML list.
 * ArticleEventShortData.DateRestrictionPayment builds a fresh instance from its stored XML on each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace EvriRen.Modules.LanraVexNews.Events
{
    /// <summary>
    /// A moderator's decision on a registration. Yes and Approved store as approved, No as
    /// waiting, Reject and Disapproved as rejected (see EventsController.ApproveStatus).
    /// </summary>
    public enum ApproveStatus
    {
        No = 0,
        /// <summary>
        /// Approved and Yes share the value 1, as Reject and Disapproved share 2, so ToString or
        /// Enum.GetName on such a value may give either name; compare values, not names.
        /// </summary>
        Approved = 1,
        Yes = 1,
        Reject = 2,
        Disapproved = 2
    }

    /// <summary>
    /// The byte base lets each value cast directly to and from a byte.
    /// </summary>
    public enum IsDeletedStatus : byte
    {
        NotDeleted = 0,
        Deleted = 1,
        Cancelled = 2,
        PaymentPending = 3,
        EventManager = 4,
        EventUnregisteredWaitingToBeDeleted = 5,
        EventUnregisteredAprovalNeeded = 6
    }

    /// <summary>
    /// No explicit values: the members number from 0 in declaration order, so inserting or
    /// reordering one changes the number of every later member.
    /// </summary>
    public enum NotificationContentType
    {
        UserIsApproved,
        UserIsUnregistered,
        Event,
        EventUnregistration,
        EventRegistraion
    }

    /// <summary>
    /// Members number from 0 in declaration order, so Completed is 1 and Refunded is 5; reordering
    /// changes any number already stored.
    /// </summary>
    public enum payment_status
    {
        AfterEvent_Pending,
        Completed,
        Partial_Complete,
        Cancellation_Reversal,
        PendingOffline,
        Refunded
    }

    public enum PaymentByType
    {
        FixedPrice = 0,
        AttendeeCost = 1,
        DateRelative = 2
    }

    /// <summary>
    /// Shares its name with DataAccess.LanraVexNewsSettings.PaymentTaxType but not its members:
    /// value 1 is HomeCountry here and Flat there, and 3 is SalesTaxTable here and VATEU there.
    /// </summary>
    public enum PaymentTaxType
    {
        None = 0,
        HomeCountry = 1,
        HomeState = 2,
        SalesTaxTable = 3
    }

    public enum PaymentType
    {
        None = 0,
        Paypal = 1
    }

    /// <summary>Names and delimiters of the pairs stored in the list-state cookie.</summary>
    public static class EventConstants
    {
        public const string FilterDelimiter = "|";
        public const string FilterTypeDelimiter = "=";
        public const string FilterUserId = "LanraVexnews";
        public const string FilterCategory = "Category";
        public const string FilterGroupOrAuthor = "GroupOrUser";
        /// <summary>
        /// Value prefixes rather than pair names; "User:" is the same text as
        /// GeneralConstants.USER_ID_FOR_AUTHOR.
        /// </summary>
        public const string FilterValueUser = "User:";
        public const string FilterValueGroup = "Group:";
        public const string FilterPublished = "Publish";
        public const string FilterPermissionsState = "Permissions";
        public const string FilterIsFeatured = "Featured";
        public const string FilterIsPayed = "Payed";
        public const string FilterGridColumns = "OrderBy";
        public const string FilterBoolOrder = "OrderType";
        public const string FilterGridColumns2nd = "OrderBySecond";
        public const string FilterBoolOrder2nd = "OrderTypeSecond";
        public const string FilterStartDate = "StartDate";
        /// <summary>
        /// Unlike its neighbours, this is a whole sort expression (a column and a direction) rather
        /// than a pair name.
        /// </summary>
        public const string FilterNewestEvents = "StartDate DESC";
        public const string OrderListArticleIDKey = "ArticleID";
        public const string OrderListRecurringIDKey = "RecurringID";
        public const string OrderListPageSizeKey = "NumberOfRows";
        public const string OrderListCurrentPageIndex = "Page";
    }

    [Serializable]
    public class EventIdentifier
    {
        public int ArticleID { get; set; }
        public int? RecurringID { get; set; }
    }

    public class ArticleEvent
    {
        public int EventType { get; set; }
        public bool PaymentEnabled { get; set; }
        public int? EventRegistrationRole { get; set; }
        public int? RegistrationCFtemplateID { get; set; }
    }

    /// <summary>An event (or one occurrence of a recurring event) as the admin views show it.</summary>
    public class ArticleEventShortData
    {
        public int ArticleID { get; set; }
        public int? RecurringID { get; set; }
        public DateTime StartDate { get; set; }
        public int EventType { get; set; }
        public int RegistrationType { get; set; }
        public bool DisableFurtherRegistration { get; set; }
        public bool PaymentEnabled { get; set; }
        public PaymentByType PaymentByType { get; set; }
        public decimal FixedPrice { get; set; }
        public XElement CostsPerAttendeeXML { get; set; }
        public string DateRestrictionXML { get; set; }
        public int? EventRegisterMinTickets { get; set; }
        public int? EventRegisterMaxTickets { get; set; }
        public int? RegistrationCFtemplateID { get; set; }
        public int MaxNumberOfTickets { get; set; }
        public int TicketsCount { get; set; }

        /// <summary>
        /// Each call parses DateRestrictionXML anew, and XElement.Parse throws on a null or
        /// malformed value. Of the arguments, only portalSettings is used by the constructor, for
        /// later time conversion.
        /// </summary>
        public DateRestrictionPayment DateRestrictionPayment(PortalSettings portalSettings, UserInfo userInfo, SettingsController.NewsPortalSettings newsPortalSettings, string resourceFile)
        {
            return new DateRestrictionPayment(portalSettings, userInfo, newsPortalSettings, DateRestrictionXML, resourceFile);
        }
    }

    /// <summary>
    /// Prices that depend on the booking date, stored as &lt;dates&gt;&lt;date from="..." to="..." price="..."/&gt;...
    /// with UTC dates and invariant prices.
    /// </summary>
    public class DateRestrictionPayment
    {
        private readonly PortalSettings portalSettings;
        /// <summary>
        /// Each tuple holds from, to and price. The times stay in UTC until
        /// ConvertToViewSpecificData replaces the list.
        /// </summary>
        private List<Tuple<DateTime, DateTime, decimal>> prices;

        public DateRestrictionPayment(PortalSettings portalSettings, UserInfo userInfo, SettingsController.NewsPortalSettings newsPortalSettings, string xml, string resourceFile)
        {
            this.portalSettings = portalSettings;
            // An explicit cast of a missing from or to attribute throws, and the invariant parse
            // reads "12.50" as 12.50 whatever the server culture.
            prices = XElement.Parse(xml).Elements("date").Select(d => Tuple.Create((DateTime)d.Attribute("from"), (DateTime)d.Attribute("to"),
                decimal.Parse((string)d.Attribute("price"), CultureInfo.InvariantCulture))).ToList();
            // Ranges priced 40 and 25 give 25; an empty dates element gives 0.
            LowestPrice = prices.Count == 0 ? 0 : prices.Min(p => p.Item3);
        }

        /// <summary>The lowest price of the date ranges shown.</summary>
        public decimal LowestPrice { get; set; }

        /// <summary>Keeps the ranges that have not ended, in the portal's time.</summary>
        public void ConvertToViewSpecificData()
        {
            // Ranges are filtered against UtcNow before conversion, while the times are still UTC;
            // a range ending exactly now is kept. Call this once, because a second call would
            // treat the converted times as UTC again.
            prices = prices.Where(p => p.Item2 >= DateTime.UtcNow).Select(p => Tuple.Create(CommonHelper.DateTimeHelper.ConvertDateTimeFromUTC(p.Item1, portalSettings),
                CommonHelper.DateTimeHelper.ConvertDateTimeFromUTC(p.Item2, portalSettings), p.Item3)).ToList();
            // Recomputed from the remaining ranges only, so it becomes 0 once every range has
            // ended.
            LowestPrice = prices.Count == 0 ? 0 : prices.Min(p => p.Item3);
        }

        public string PaymentInfo(CultureInfo formatCulture)
        {
            // Both the d short-date and c currency formats follow formatCulture, not the portal's
            // PaymentCurrency; under en-US a price of 25 shows as $25.00. With no ranges the
            // result is an empty list after the label.
            return "<b>Cost: </b><ul>" + string.Concat(prices.Select(p => string.Format(formatCulture, "<li>{0:d} - {1:d}: <b>{2:c}</b></li>", p.Item1, p.Item2, p.Item3))) + "</ul>";
        }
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
        /// <summary>
        /// The XDocument form lets the whole payment record be read or written as XML in one value.
        /// </summary>
        public XDocument PaymentXML { get; set; }
    }

    /// <summary>The portal's registration mail settings, as the e-mail settings form stores them.</summary>
    public class EventPostEmailSettings
    {
        /// <summary>
        /// Every property here has a same-named property in SettingsController.NewsPortalSettings.
        /// Rows that DataAccess.SavePortalSettings writes from this object are therefore read back
        /// into those properties by GetPortalSettings, and renaming one here breaks that round
        /// trip.
        /// </summary>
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

    /// <summary>A scheduled invitation or reminder mail.</summary>
    public class EventPostSettings
    {
        public int Id { get; set; }
        /// <summary>0 an invitation, 1 a reminder.</summary>
        public int PostType { get; set; }
        public string Name { get; set; }
        public bool SendToEventAtendees { get; set; }
        public bool Active { get; set; }
        public string EmailSubject { get; set; }
        public string Template { get; set; }
        public int SendType { get; set; }
        /// <summary>
        /// Nullable because not every SendType needs an interval.
        /// </summary>
        public int? SendIntervalValue { get; set; }
    }

    public class EventRegistrationInfo
    {
        public EventUserItem EventUserItem { get; set; }
        public ArticleEvent ArticleEvent { get; set; }
    }

    public class EventUser
    {
        public int EventUserID { get; set; }
        public int? DNNUserID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }

    /// <summary>One registration of an event user to an event or occurrence.</summary>
    public class EventUserItem
    {
        public int Id { get; set; }
        public int ArticleID { get; set; }
        public int? RecurringID { get; set; }
        public int EventUserID { get; set; }
        /// <summary>
        /// This is the Events.ApproveStatus enum, whose values match EventsController.ApproveStatus
        /// numerically.
        /// </summary>
        public ApproveStatus ApproveStatus { get; set; }
        public short NumberOfTickets { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// A byte, the same base type as IsDeletedStatus.
        /// </summary>
        public byte UserStatus { get; set; }
    }
}
