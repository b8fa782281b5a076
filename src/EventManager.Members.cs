/*
 * Holds the constants, fields and small state helpers that the other parts of the partial control
 * share. The current event lives in view state under "CurrentEvent", so it survives postbacks. The
 * filter panel's shown or hidden state lives in the hfFilterSettingsState hidden field. The
 * attendee count is read from the rows the attendee grid currently holds. The many localized
 * string fields start as null and hold nothing until some other code assigns them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using EvriRen.Modules.LanraVexNews.CustomFields;
using EvriRen.Modules.LanraVexNews.Events;
using EvriRen.Modules.LanraVexNews.Library;
using EvriRen.Modules.LanraVexnews.Library;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Members of the control that its code uses and that none of its other files declare.
    /// </summary>
    public partial class EventManager
    {
        #region "Constants"

        private const string AdminCheckBtnSelectID = "cbSelectArticle";
        private const string AdminArticleId_ID = "hfArticleId";
        private const string AdminRecurringId_ID = "hfRecurringId";
        private const string AdminDdlFooterID = "ddlFooterAction";

        private const string LOCAL_ADD_EDIT = GeneralConstants.CONTROL_KEY_EDIT_ARTICLE;
        private const string LOCAL_CSSRED = "cssRed";
        private const string LOCAL_CSSORANGE = "cssOrange";
        private const string LOCAL_CSSGREEN = "cssGreen";
        private const string LOCAL_MARKUP_OPEN_H3 = "<h3>";
        private const string LOCAL_MARKUP_CLOSE_H3 = "</h3>";

        private const string SendTypeRecurring = "1";
        /// <summary>
        /// Joined in order after their numbers, these constants give text such as "1 day(s), 2
        /// hour(s) and 30 minute(s) ", trailing space included.
        /// </summary>
        private const string DaysSufix = " day(s), ";
        private const string HoursSufix = " hour(s) and ";
        private const string MinutesSufix = " minute(s) ";
        private const string MinutesAndWord = " minute(s) ";
        private const string InvalidSettingsValueWhileCheckingScheduler = "Invalid settings value while checking the scheduled task";

        private const string UserPaymentStatusCompleted = "Completed";
        private const string UserPaymentStatusPendingOffline = "PendingOffline";
        private const string UserPaymentStatusRefunded = "Refunded";

        #endregion

        #region "Fields"

        private SettingsController.NewsModuleSettings moduleSettings;
        private SettingsController.NewsPortalSettings newsPortalSettings;
        private PermissionsController.Permissions currentPermissions;

        /// <summary>
        /// The field is protected, so the markup page, which derives from this class, can read it
        /// in binding expressions.
        /// </summary>
        protected CultureInfo FormatCulture;
        protected string TotalCount;
        private bool HasActiveFilters;
        private int customFieldsTemplateGroupId;

        private Article openedArticle;
        private ArticleEventShortData openedArticleEventData;
        private EventUser currentEventUser;
        private EventRegistrationInfo registrationInfo;
        private int finalArticleID;
        private int? finalRecurringId;
        private int finalUserId;
        private bool isPostBackFromCustomField;
        private bool isUserRegistered;

        private readonly string selectedEventName = "causalcommand=registerEvent";
        private readonly string pathToImportsAndExports = "EventExports/";
        private readonly string schedulerFriendlyName = "Event Posts Scheduler";
        /// <summary>
        /// The value is an assembly-qualified name: the full type name, then a comma, then the
        /// assembly name. Renaming either the type or the assembly changes what this string must
        /// be.
        /// </summary>
        private readonly string schedulerType = "EvriRen.Modules.LanraVexNews.Events.EventPostsScheduler, EvriRen.Modules.LanraVexNews";
        /// <summary>
        /// The dictionary is created empty with each control instance, so its entries last only for
        /// the current request.
        /// </summary>
        private readonly Dictionary<string, string> exportColumns = new Dictionary<string, string>();
        /// <summary>
        /// These are the characters Excel does not allow in a worksheet name.
        /// </summary>
        private readonly char[] invalidSheetNameChars = { ':', '\\', '/', '?', '*', '[', ']' };

        private string dateFormat;
        private string topControlTitle, filterBy, confirmation, selectAction, reserved, totalSeats, remaining, unlimited, recurring,
            yes, no, owner, waitingForApproval, fee, free, moderated, activeReg, registrationDate, cancellationDate, notVerified,
            verified, alreadyRejected, eventRegistrationUserdata, createEmailTemplate, fileName, instant, days, hours, minutes,
            before, noStatus, sent, pending, registrationID, locUserStatusYes, locUserStatusNo, locUserStatusMaybe, locStrID,
            emailEventLinks, emailNotificationTemplates, approvalNeeded, newEventRegistration, verifyingRegistrationForUnregisteredUsers,
            awaitingRegistrationApproval, rejectRegistration, confirmRegistration, paymentRequest, unregisterNotification,
            emailSettings, emailLog;

        #endregion

        #region "Current event and view state"

        /// <summary>The event (and occurrence) the screen works on, kept in view state across postbacks.</summary>
        private EventIdentifier CurrentArticleInfo()
        {
            // The `as` cast gives null when the key is missing or holds another type. A new
            // identifier is then stored, so this method never returns null. The stored object
            // itself is returned, so changing its properties changes what view state saves,
            // without a call to SetCurrentEventId.
            EventIdentifier id = ViewState["CurrentEvent"] as EventIdentifier;
            if (id == null)
            {
                id = new EventIdentifier();
                ViewState["CurrentEvent"] = id;
            }
            return id;
        }

        private void SetCurrentEventId(EventIdentifier id)
        {
            // The given object replaces the stored one, and later CurrentArticleInfo calls return
            // it.
            ViewState["CurrentEvent"] = id;
        }

        private int GetAttendeeCount()
        {
            // GridView.Rows holds only the rows bound for the current page. With paging on, this
            // is the page's count, not the total.
            return gvEventAttendess.Rows.Count;
        }

        private bool GetFilterVisible()
        {
            // Any value other than "minimized", the empty string included, counts as visible.
            return hfFilterSettingsState.Value != "minimized";
        }

        private void SetFilterVisible(bool visible)
        {
            // An empty string, not a flag, means visible, which matches GetFilterVisible.
            hfFilterSettingsState.Value = visible ? string.Empty : "minimized";
        }

        private void SetPaymentEnabled(bool enabled)
        {
            // Only the object that NewsPortalSettings() returns is changed, and nothing here saves
            // it.
            NewsPortalSettings().PaymentEnabled = enabled;
        }

        #endregion
    }
}
