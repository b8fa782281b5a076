/*
 * Runs the admin side of an event's attendee list: footer commands that delete, approve, reject or
 * unregister the ticked rows, binding and pre-render set-up of the attendee grid, and a detail
 * panel for one registrant. Every footer command takes the article and occurrence from the grid's
 * first row, acts on each ticked row through EventsDataDB, clears the portal's cache for the
 * article and redirects back to the attendee list. LoadRegistrationUserData fills the detail form
 * on the first request. On later postbacks it only reloads the records and the custom fields.
 * btnCloseUserData_Click builds the URL back to the list from the page's articleId and
 * recurringId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Common.Lists;
using System.Web.UI.WebControls;
using EvriRen.Modules.LanraVexNews.Events;
using System.Web;
using EvriRen.Modules.LanraVexNews.LinkManager;
using EvriRen.Modules.LanraVexnews.Library;
using DotNetNuke.Security.Roles;
using EvriRen.Modules.LanraVexnews.Library.SecurityProvider;
#region Using usefull namespaces
using System.Web.Compilation;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;
using LanraVexNewsDataManager;
#endregion
namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : AdminModuleBase
    {
        /// <summary>
        /// Runs the command chosen in the footer drop-down against the rows whose chkSelect box is
        /// ticked. Each case first reads the event from the grid, then handles the rows one by one,
        /// then clears the cache and redirects. An exception anywhere in a case is swallowed by
        /// that case's empty catch, so the rest of that case is skipped but the code after the
        /// switch still runs.
        /// </summary>
        protected void gvEventAttendessibFooterOK_Click(object sender, EventArgs e)
        {
            // FindControl matches ids exactly, so the string here must match the footer control's
            // id as spelled, ddlFotterCommand.
            var ddlFooterCommand = (DropDownList)gvEventAttendess.FooterRow.FindControl("ddlFotterCommand");
            // The "Select" value is the no-choice entry, so neither it nor a missing drop-down
            // runs any command.
            if (ddlFooterCommand != null && ddlFooterCommand.SelectedValue != "Select")
            {
                switch (ddlFooterCommand.SelectedValue)
                {
                    // Deletes the registration of each ticked row outright, with no approval
                    // status and no e-mail.
                    case "DeleteRegistration":
                        {
                            try
                            {
                                // With no rows, ArticleID stays 0 and RecurringID null, and both
                                // still reach the cache clear and the redirect below.
                                int ArticleID = 0;
                                Nullable<int> RecurringID = null;
                                // Only the first row is read, and its keys are used for every row:
                                // the loop always breaks after one pass.
                                foreach (GridViewRow row in gvEventAttendess.Rows)
                                {
                                    ArticleID = Convert.ToInt32(gvEventAttendess.DataKeys[row.RowIndex].Values["ArticleID"]);
                                    // A RecurringID key that renders as an empty string, as DBNull
                                    // does, leaves RecurringID null, which stands for an event
                                    // that does not recur.
                                    if (string.IsNullOrEmpty(gvEventAttendess.DataKeys[row.RowIndex].Values["RecurringID"].ToString())) { break; }
                                    RecurringID = Convert.ToInt32(gvEventAttendess.DataKeys[row.RowIndex].Values["RecurringID"]);
                                    break; // find RecurringID
                                }
                                foreach (GridViewRow row in gvEventAttendess.Rows)
                                {
                                    // Rows whose chkSelect box is not ticked are passed over.
                                    CheckBox chk = (CheckBox)row.FindControl("chkSelect");
                                    if (chk != null && chk.Checked)
                                    {
                                        // The hidden field carries the event-user id sent to the
                                        // data layer. A value that is not an integer skips the row
                                        // without any message.
                                        HiddenField hfEvUsrID_RegID = (HiddenField)row.FindControl("hfEvUsrID_RegID");
                                        if (hfEvUsrID_RegID != null)
                                        {
                                            // Values[0] is the first data key name, read here as
                                            // the module id. RegisterUser reads it the same way,
                                            // while UreregisterUser reads the "ModuleID" key by
                                            // name.
                                            int ModuleID = Convert.ToInt32(this.gvEventAttendess.DataKeys[row.RowIndex].Values[0]);
                                            int eventUsersID;
                                            if (int.TryParse(hfEvUsrID_RegID.Value, out eventUsersID))
                                            {
                                                EventsDataDB.DeleteUserEventRegistration(ArticleID, RecurringID, eventUsersID, ModuleID);
                                            }
                                        }
                                        hfEvUsrID_RegID.Dispose();
                                    }
                                    chk.Dispose();

                                }
                                // The cache is cleared once, after all rows, using the ArticleID
                                // taken from the first row.
                                this.edsCacheManager.ClearNewsArticleAndRotatorCacheByPortal(this.PortalId, ArticleID);
                                // Uri's one-argument constructor accepts only an absolute address,
                                // so CreateLinkForListAttendees must return one. Otherwise the
                                // exception lands in the empty catch and no redirect happens.
                                // PathAndQuery drops the scheme and host before Redirect.
                                var url = new Uri(CreateLinkForListAttendees(ArticleID, RecurringID));
                                Redirect(url.PathAndQuery);
                            }
                            catch { }
                            break;

                        }
                    // Approves each ticked row whose chkReject box is clear, then e-mails the user
                    // and, where the event names one, adds its registration role.
                    case "RegisterUser":
                        {
                            try
                            {
                                int ArticleID = 0;
                                Nullable<int> RecurringID = null;
                                // Same first-row read as in DeleteRegistration: RecurringID stays
                                // null when the key is empty.
                                foreach (GridViewRow row in gvEventAttendess.Rows)
                                {
                                    ArticleID = Convert.ToInt32(gvEventAttendess.DataKeys[row.RowIndex].Values["ArticleID"]);
                                    if (string.IsNullOrEmpty(gvEventAttendess.DataKeys[row.RowIndex].Values["RecurringID"].ToString())) { break; }
                                    RecurringID = Convert.ToInt32(gvEventAttendess.DataKeys[row.RowIndex].Values["RecurringID"]);
                                    break;
                                }
                                // Second pass over all rows; only ticked rows with a parsable
                                // event-user id go further.
                                foreach (GridViewRow row in gvEventAttendess.Rows)
                                {
                                    CheckBox chk = (CheckBox)row.FindControl("chkSelect");
                                    if (chk != null && chk.Checked)
                                    {
                                        HiddenField hfEvUsrID_RegID = (HiddenField)row.FindControl("hfEvUsrID_RegID");
                                        if (hfEvUsrID_RegID != null)
                                        {
                                            int eventUsersID;
                                            if (int.TryParse(hfEvUsrID_RegID.Value, out eventUsersID))
                                            {
                                                // Rows with chkReject ticked are left untouched
                                                // here, and a row with no chkReject control is
                                                // skipped as well.
                                                CheckBox chkReject = (CheckBox)row.FindControl("chkReject");
                                                if (chkReject != null && !chkReject.Checked)
                                                {
                                                    int ModuleID = Convert.ToInt32(this.gvEventAttendess.DataKeys[row.RowIndex].Values[0]);
                                                    // Only rows with chkReject clear reach this line, so
                                                    // the conditional yields ApproveStatus.Approved, and
                                                    // the !chkReject.Checked test below also holds.
                                                    var ResultOfApprove = EventsDataDB.EventUserApproval(ArticleID, RecurringID, eventUsersID, ModuleID, chkReject.Checked ? ApproveStatus.Disapproved : ApproveStatus.Approved);
                                                    // A Success result means the approval took effect. Any
                                                    // other result skips the e-mails and role changes
                                                    // for this row.
                                                    if (ResultOfApprove == (byte)Sylano.Response.Success)
                                                    {
                                                        if (!chkReject.Checked)
                                                        {
                                                            //User was approved
                                                            EmailNotifications em_event_jn_approved_user = new EmailNotifications(this.PortalSettings, Convert.ToInt32(gvEventAttendess.DataKeys[row.RowIndex].Values["UserID"]), this.ModuleId, this.TabId, NotificationContentType.Event);
                                                            // The registered user id is looked up from the
                                                            // event-user id. When it has no value, the event
                                                            // settings are not loaded and aEvent stays null,
                                                            // which leads to the plain confirmation branch
                                                            // below.
                                                            var RegisteredUserId = EventsDataDB.GetRegistratedUserIDByEventUserID(eventUsersID);
                                                            ArticleEvent aEvent = null;
                                                            if (RegisteredUserId.HasValue)
                                                            {
                                                                aEvent = EventsDataDB.GetArticleEventDataSettings(ArticleID);
                                                            }
                                                            // With event settings, the payment setting picks the
                                                            // e-mail and the role step follows. Without them,
                                                            // only the two confirmation e-mails are sent.
                                                            if (aEvent != null)
                                                            {
                                                              
                                                                    //Send a payment request if payment is enabled for the event, otherwise the confirmation.
                                                                    if (
                                                                        NewsPortalSettings().PaymentEnabled &&
                                                                        aEvent.PaymentEnabled)
                                                                        em_event_jn_approved_user.SendPaymentRequest();
                                                                    else
                                                                    {
                                                                        em_event_jn_approved_user.SendConfirm();
                                                                        // email to approved user
                                                                        em_event_jn_approved_user.SendEventRegistration();
                                                                        // email to event manager
                                                                    }
                                                                

                                                                // The role step runs whichever e-mail was sent, but
                                                                // only when the event names a registration role.
                                                                if (aEvent.EventRegistrationRole.HasValue)
                                                                {
                                                                    var user_cntrl = new UserController();
                                                                    // The account comes from the registered user id,
                                                                    // while the e-mail above was addressed with the
                                                                    // grid's UserID key.
                                                                    var user = user_cntrl.GetUser(PortalId, RegisteredUserId.Value);
                                                                    if (user != null)
                                                                    {
                                                                        var role_cntrl = new RoleController();
                                                                        // GetRole looks up the role id within this portal; a
                                                                        // missing role skips the step.
                                                                        var role = role_cntrl.GetRole(aEvent.EventRegistrationRole.Value, PortalId);
                                                                        if (role != null)
                                                                        {
                                                                            // Testing IsInRole first means a user who already
                                                                            // holds the role is not added again.
                                                                            if (!user.IsInRole(role.RoleName))
                                                                            {
                                                                                //Role to overwrite. Add it
                                                                                DotNetNuke.Security.Roles.RoleController.AddUserRole(user, role, this.PortalSettings, DotNetNuke.Common.Utilities.Null.NullDate, DotNetNuke.Common.Utilities.Null.NullDate, user.UserID, true); // this will add user to the Role
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Reached when no registered user id was found or
                                                                // the article has no event settings.
                                                                em_event_jn_approved_user.SendConfirm();
                                                                // email to registed user
                                                                em_event_jn_approved_user.SendEventRegistration();
                                                                // email to event manager
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        hfEvUsrID_RegID.Dispose();
                                    }
                                    chk.Dispose();

                                }
                                // As in the other cases, one cache clear after the loop, for the
                                // first row's article.
                                edsCacheManager.ClearNewsArticleAndRotatorCacheByPortal(PortalId, ArticleID);
                                var url = new Uri(CreateLinkForListAttendees(ArticleID, RecurringID));
                                // The redirect takes the same path as DeleteRegistration,
                                // including the rule that the link must be absolute.
                                Redirect(url.PathAndQuery);
                            }
                            catch { /*silent fail */ }
                            break;

                        }
                    // Records a Disapproved status for each ticked row whose chkReject box is
                    // ticked. No e-mail or role change follows.
                    case "DisregisterUser":
                        {
                            try
                            {
                                int ArticleID = 0;
                                Nullable<int> RecurringID = null;
                                foreach (GridViewRow row in gvEventAttendess.Rows)
                                {
                                    ArticleID = Convert.ToInt32(gvEventAttendess.DataKeys[row.RowIndex].Values["ArticleID"]);
                                    if (string.IsNullOrEmpty(gvEventAttendess.DataKeys[row.RowIndex].Values["RecurringID"].ToString())) { break; }
                                    RecurringID = Convert.ToInt32(gvEventAttendess.DataKeys[row.RowIndex].Values["RecurringID"]);
                                    break;
                                }
                                foreach (GridViewRow row in gvEventAttendess.Rows)
                                {
                                    CheckBox chk = (CheckBox)row.FindControl("chkSelect");
                                    if (chk != null && chk.Checked)
                                    {
                                        HiddenField hfEvUsrID_RegID = (HiddenField)row.FindControl("hfEvUsrID_RegID");
                                        // The event-user id is parsed into an inline out variable;
                                        // a missing field or a non-integer value skips the row.
                                        if (hfEvUsrID_RegID != null && int.TryParse(hfEvUsrID_RegID.Value, out var eventUsersID))
                                        {
                                            CheckBox chkReject = (CheckBox)row.FindControl("chkReject");
                                            if (chkReject != null && chkReject.Checked)
                                            {
                                                var ModuleID = Convert.ToInt32(gvEventAttendess.DataKeys[row.RowIndex].Values[0]);
                                                // The result of this call is not inspected, so the
                                                // cache clear and redirect run whatever it returns.
                                                EventsDataDB.EventUserApproval(ArticleID, RecurringID, eventUsersID, ModuleID, ApproveStatus.Disapproved);
                                            }
                                        }
                                        hfEvUsrID_RegID.Dispose();
                                    }
                                    chk.Dispose();
                                }
                                edsCacheManager.ClearNewsArticleAndRotatorCacheByPortal(PortalId, ArticleID);
                                var url = new Uri(CreateLinkForListAttendees(ArticleID, RecurringID));
                                Redirect(url.PathAndQuery);
                            }
                            catch { }
                            break;

                        }
                    // Unregisters each ticked row, passing IsDeletedStatus.EventManager. On
                    // success it removes the registration role and sends an unregistration e-mail.
                    // Unlike the approval cases, this case ignores chkReject.
                    case "UreregisterUser":
                        {
                            try
                            {
                                int ArticleID = 0;
                                Nullable<int> RecurringID = null;
                                foreach (GridViewRow row in gvEventAttendess.Rows)
                                {
                                    ArticleID = Convert.ToInt32(gvEventAttendess.DataKeys[row.RowIndex].Values["ArticleID"]);
                                    if (string.IsNullOrEmpty(gvEventAttendess.DataKeys[row.RowIndex].Values["RecurringID"].ToString())) { break; }
                                    RecurringID = Convert.ToInt32(gvEventAttendess.DataKeys[row.RowIndex].Values["RecurringID"]);
                                    break; // find
                                }
                                // Event settings are loaded once for the article. When there are
                                // none, break leaves the switch at once: no row is changed, no
                                // cache is cleared and no redirect happens.
                                var aEvent = EventsDataDB.GetArticleEventDataSettings(ArticleID);
                                if (aEvent == null)
                                {
                                    break;
                                }

                                foreach (GridViewRow row in gvEventAttendess.Rows)
                                {
                                    CheckBox chk = (CheckBox)row.FindControl("chkSelect");
                                    if (chk != null && chk.Checked)
                                    {
                                        // The UserID key addresses the e-mail, while the role
                                        // removal below uses the account found through the
                                        // event-user id.
                                        var userID = Convert.ToInt32(gvEventAttendess.DataKeys[row.RowIndex].Values["UserID"]);
                                        var ModuleID = Convert.ToInt32(gvEventAttendess.DataKeys[row.RowIndex].Values["ModuleID"]);
                                        // The hidden field is cast and parsed with no checks here.
                                        // A missing control or a non-integer value throws, which
                                        // ends the whole case in the empty catch and skips the
                                        // remaining rows, the cache clear and the redirect.
                                        var eventUsersID = Convert.ToInt32(((HiddenField)row.FindControl("hfEvUsrID_RegID")).Value);
                                        var ResultOfOperation = EventsDataDB.UnregisterEventUser(ArticleID, RecurringID, eventUsersID, ModuleID,
                                            IsDeletedStatus.EventManager, true);
                                        // The role and the e-mail are handled only when the
                                        // unregister call returns Success.
                                        if (ResultOfOperation == (byte)Sylano.Response.Success)
                                        {
                                            //Delete registration role 
                                            if (aEvent.EventRegistrationRole.HasValue)
                                            {
                                                // The lookup takes the event-user id, as on the
                                                // approval path.
                                                Nullable<int> RegisteredUserId = EventsDataDB.GetRegistratedUserIDByEventUserID(eventUsersID);
                                                if (RegisteredUserId.HasValue)
                                                {
                                                    // The user and the role are fetched separately; the
                                                    // role is removed only when both exist.
                                                    var user_rt = new UserController().GetUser(PortalId, RegisteredUserId.Value);
                                                    var role_rt = new RoleController().GetRole(aEvent.EventRegistrationRole.Value, PortalId);
                                                    if (user_rt != null && role_rt != null)
                                                    {
                                                        // CanRemoveUserFromRole is asked first. When it
                                                        // refuses, the role stays, but the e-mail below is
                                                        // still sent.
                                                        if (DotNetNuke.Security.Roles.RoleController.CanRemoveUserFromRole(this.PortalSettings, user_rt.UserID, aEvent.EventRegistrationRole.Value))
                                                        {
                                                            //Can Remove                                       
                                                            if (user_rt.IsInRole(role_rt.RoleName))
                                                            {
                                                                // delete user from the role                                                       
                                                                DotNetNuke.Security.Roles.RoleController.DeleteUserRole(user_rt, role_rt, this.PortalSettings,
                                                                    false); // this will remove user from Role
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Send Notification that user is Deleted
                                            EmailNotifications em_event_user_disregistration
                                                = new EmailNotifications(this.PortalSettings, userID, this.ModuleId, this.TabId, NotificationContentType.EventUnregistration);
                                            // The unregistration e-mail is sent for every
                                            // successful unregister, whether or not a role was
                                            // removed.
                                            em_event_user_disregistration.SendUnregisterUser();
                                        }
                                    }
                                    chk.Dispose();
                                }
                                // The cache is cleared once for the article after all rows, then
                                // the page redirects to the attendee list.
                                edsCacheManager.ClearNewsArticleAndRotatorCacheByPortal(PortalId, ArticleID);
                                var url = new Uri(CreateLinkForListAttendees(ArticleID, RecurringID));
                                Redirect(url.PathAndQuery);
                            }
                            catch { }
                            break;
                        }

                }
            }
            // Reached when no command ran, after the aEvent-null break, and after any exception a
            // case swallowed, since those only leave the switch. The btnFilerArticles_Click
            // handler is then called with this event's sender and arguments.
            ddlFooterCommand.Dispose();
            btnFilerArticles_Click(sender, e);
        }

        #region GetListOfAttendess

        /// <summary>
        /// Sets odsGetListOfAttendess's select parameters by position, so their order in the data
        /// source must be article, occurrence, row index and page size. A null recurringID becomes
        /// an empty string through Nullable's ToString. The grid's PageSize is set to the same
        /// value before DataBind, so the grid pages by the size the data source was asked for.
        /// </summary>
        private void BindAttendeesGrid(int articleID, Nullable<int> recurringID, int rowIndex, int pageSize)
        {
            odsGetListOfAttendess.SelectParameters[0].DefaultValue = articleID.ToString();
            odsGetListOfAttendess.SelectParameters[1].DefaultValue = recurringID.ToString();
            odsGetListOfAttendess.SelectParameters[2].DefaultValue = rowIndex.ToString();
            odsGetListOfAttendess.SelectParameters[3].DefaultValue = pageSize.ToString();
            this.gvEventAttendess.PageSize = pageSize;
            this.gvEventAttendess.DataBind();
        }

        /// <summary>
        /// Only when the grid has rows: it collapses the footer into one cell and attaches a
        /// confirmation prompt to each row's action links.
        /// </summary>
        protected void gvEventAttendess_PreRender(object sender, EventArgs e)
        {
            if (gvEventAttendess.Rows.Count > 0)
            {
                if (gvEventAttendess.FooterRow != null)
                {
                    int cellcount = gvEventAttendess.FooterRow.Cells.Count;
                    // Cells are removed from the last down to index 1, so each removal leaves the
                    // indexes still to be removed unchanged. Cell 0 is kept: a footer of 7 cells
                    // loses cells 6 to 1.
                    for (int i = cellcount - 1; i > 0; i--)
                    {
                        gvEventAttendess.FooterRow.Cells.RemoveAt(i);
                    }
                    // The single remaining cell is stretched over a fixed seven columns, whatever
                    // the footer's original cell count.
                    gvEventAttendess.FooterRow.Cells[0].ColumnSpan = 7;
                }
                foreach (GridViewRow row in gvEventAttendess.Rows)
                {
                    var _deleteButton = (LinkButton)row.FindControl("lbtnDeleteRegistration");
                    // The prompt text is escaped with EscapeJavaScriptString because it sits
                    // inside single quotes in the script. Returning confirm's result cancels the
                    // link's postback when the user declines.
                    if (_deleteButton != null) { _deleteButton.OnClientClick = "return confirm('" + StringHelpers.EscapeJavaScriptString(this._("Are you sure you want to delete this user?")) + "');"; }
                    var _rejectButton = (LinkButton)row.FindControl("lbtnDisRegisterUser");
                    // Reject and unregister links get their own prompts the same way; a link
                    // missing from a row is skipped.
                    if (_rejectButton != null) { _rejectButton.OnClientClick = "return confirm('" + StringHelpers.EscapeJavaScriptString(this._("Are you sure you want to reject this user?")) + "');"; }
                    var _UnapprovedButton = (LinkButton)row.FindControl("lbtnUnregisterUser");
                    if (_UnapprovedButton != null) { _UnapprovedButton.OnClientClick = "return confirm('" + StringHelpers.EscapeJavaScriptString(this._("Are you sure you want to unregister this user - wha will be unapproved?")) + "');"; }
                }
            }
        }
        #endregion
        #region UserData
        /// <summary>
        /// Reads a profile property of the given user. It returns an empty string when there is no
        /// user or the property is not defined, and the default value when no value is set.
        /// </summary>
        private string GetProfileValue(UserInfo user, string ProfilePropertyName)
        {
            // A null user yields no definition, which the next line turns into an empty string.
            ProfilePropertyDefinition profileProperty = user == null ? null : user.Profile.GetProperty(ProfilePropertyName);
            if (profileProperty == null) { return string.Empty; }
            if (profileProperty.PropertyValue == null)  // if PropertyValue==null get Defferent value from DefaultValue
            {
                return profileProperty.DefaultValue;
            }
            return profileProperty.PropertyValue;
        }

        #region Methods for User Data
        /// <summary>
        /// Shows one registrant in pnlUserData. The first request does the full load: it hides the
        /// list panels, stores the event, and fills the text boxes from the event user, the
        /// registration item, custom fields, profile address and payment data. A postback reloads
        /// only the records, the final ids and the custom fields, so the text boxes keep their
        /// posted values.
        /// </summary>
        private void LoadRegistrationUserData(int articleID, Nullable<int> recurringID, int eventUserID, int eventUserItemID)
        {
            if (!IsPostBack)
            {
                // SavedNumber receives the attendee count before the current event is set and the
                // list-state cookie is written with false.
                SavedNumber(GetAttendeeCount());
                var eventIdentifier = new EventIdentifier();
                eventIdentifier.ArticleID = articleID;
                eventIdentifier.RecurringID = recurringID;
                SetCurrentEventId(eventIdentifier);
                SaveListStateCookie(false);
                // Both list panels are hidden and the detail panel shown, so only the registrant's
                // data is visible.
                pnlListOfAttendess.Visible = false;
                pnlListOfEventsWithEnabledRegistration.Visible = false;
                pnlUserData.Visible = true;
                currentEventUser = EventsDataDB.GetEventUser(eventUserID);
                // The registration is found by article, occurrence and event-user item id. The
                // form is filled only when both it and the event user exist; otherwise the red
                // error message is shown.
                registrationInfo = EventsDataDB.GetRegistratedEventUserInfo(articleID, eventIdentifier.RecurringID, eventUserItemID);
                if (this.currentEventUser != null && registrationInfo != null)
                {
                    tbxFirstName.Text = this.currentEventUser.FirstName;
                    tbxLastName.Text = this.currentEventUser.LastName;
                    tbxEmail.Text = this.currentEventUser.Email;
                    tbxNumberOfTickets.Text = registrationInfo.EventUserItem.NumberOfTickets.ToString();
                    // The stored message is HTML-decoded so the text box shows plain text.
                    tbxMessage.Text = HttpUtility.HtmlDecode(registrationInfo.EventUserItem.Message);
                    ArticleEvent eventSettings = EventsDataDB.GetArticleEventDataSettings(articleID);
                    if (eventSettings != null)
                    {
                        // Custom fields load only when the event names a registration template,
                        // keyed by the registration item's id.
                        if (eventSettings.RegistrationCFtemplateID != null)
                        {
                            LoadCustomFields(eventSettings.RegistrationCFtemplateID.Value, false, registrationInfo.EventUserItem.Id);
                        }
                        // Address and payment data appear only when payment is enabled for both
                        // the portal and this event.
                        if (NewsPortalSettings().PaymentEnabled && eventSettings.PaymentEnabled)
                        {
                            this.tblExtendedUserData.Visible = true;
                                 // This version check decides whether Region and Country are read
                                 // as list-entry ids or as plain text.
                                 var isVersion733OrGreater = StringHelpers.IsVersion733OrGreater();
                                 // The registrant's own account; an attendee without one has no profile.
                                 UserInfo registrant = currentEventUser.DNNUserID.HasValue ? new UserController().GetUser(PortalId, currentEventUser.DNNUserID.Value) : null;
                            // Only the names in profileAddressFields are filled; a name that no
                            // case matches is ignored.
                            foreach (var col in profileAddressFields)
                            {
                                switch (col)
                                {
                                    case "Street":
                                        // These address values come from the registrant's profile.
                                        this.tbxStreet.Text = GetProfileValue(registrant, "Street");
                                        break;
                                    case "City":
                                        this.tbxCity.Text = GetProfileValue(registrant, "City");
                                        break;
                                    case "Region":
                                        // On the newer platform the Region profile value is parsed
                                        // as a list-entry id and shown as that entry's Text; for
                                        // example "42" shows the Text of entry 42. An empty or
                                        // non-integer value leaves the box as it was.
                                        if (isVersion733OrGreater)
                                        {
                                            ProfilePropertyDefinition profileDefinitionRegionID = registrant == null ? null : registrant.Profile.GetProperty("Region");
                                            if (profileDefinitionRegionID != null)
                                            {
                                                if (!string.IsNullOrEmpty(profileDefinitionRegionID.PropertyValue))
                                                {
                                                    int RegionID;
                                                    if (int.TryParse(profileDefinitionRegionID.PropertyValue, out RegionID))
                                                    {
                                                        tbxRegion.Text = new ListController().GetListEntryInfo(RegionID).Text;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // On older versions the Region value is shown as
                                            // stored, through GetProfileValue.
                                            this.tbxRegion.Text = GetProfileValue(registrant, "Region");
                                        }

                                        break;
                                    case "Country":
                                        // Country follows the same rule as Region: a list-entry id
                                        // on the newer platform, plain text otherwise.
                                        if (isVersion733OrGreater)
                                        {
                                            ProfilePropertyDefinition profileDefinitionCountryID = registrant == null ? null : registrant.Profile.GetProperty("Country");
                                            if (profileDefinitionCountryID != null)
                                            {
                                                if (!string.IsNullOrEmpty(profileDefinitionCountryID.PropertyValue))
                                                {
                                                    int CountryID;
                                                    if (int.TryParse(profileDefinitionCountryID.PropertyValue, out CountryID))
                                                    {
                                                        tbxCountry.Text = new ListController().GetListEntryInfo(CountryID).Text;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            this.tbxCountry.Text = GetProfileValue(registrant, "Country");
                                        }
                                        break;
                                    case "PostalCode":
                                        this.tbxPostalCode.Text = GetProfileValue(registrant, "PostalCode");
                                        break;
                                    case "Telephone":
                                        this.tbxTelephone.Text = GetProfileValue(registrant, "Telephone");
                                        break;
                                }
                            }
                            // payment data
                   

                            EventPayment PD = EventsDataDB.GetEventPayment(registrationInfo.EventUserItem.Id);
                            // The payment block shows only when a payment record exists for the
                            // registration item.
                            if (PD != null)
                            {
                                // FormatCulture is built from the portal's payment currency only
                                // while it is still null, so a culture set earlier is kept.
                                if (FormatCulture == null)
                                {
                                    FormatCulture = StringHelpers.GetCultureInfo(NewsPortalSettings().PaymentCurrency);
                                }
                                litPaymentDataInfo.Text = GetPaymentInfo(PD);
                                rowUserPaymentStatus.Visible = true;
                                // Three payment statuses map to drop-down values; any other status
                                // leaves the drop-down's selection unchanged.
                                switch (PD.PaymentStatus)
                                {
                                    case payment_status.Completed:
                                        ddlUserPaymentStatus.SelectedValue = "Completed";
                                        break;
                                    case payment_status.Partial_Complete:
                                        ddlUserPaymentStatus.SelectedValue = "PartialComplete";
                                        break;
                                    case payment_status.Cancellation_Reversal:
                                        ddlUserPaymentStatus.SelectedValue = "CancellationReversal";
                                        break;
                                    default:
                                        break;
                                }

                            }
                        }
                    }
                }
                else
                {
                    // Shown when either the event user or the registration record could not be
                    // loaded.
                    lblregistrationUserDataUpdateInfo.CssClass = "NormalRed";
                    lblregistrationUserDataUpdateInfo.Text = "Can't load user registration data!";
                }
            }
            else
            {
                // On postback the panel is shown again and both records reloaded, but the text
                // boxes are left as the browser posted them.
                pnlUserData.Visible = true;
                currentEventUser = EventsDataDB.GetEventUser(eventUserID);
                registrationInfo = EventsDataDB.GetRegistratedEventUserInfo(articleID, recurringID, eventUserItemID);
                if (currentEventUser != null && registrationInfo != null)
                {
                    // The registration the update button saves; an attendee without an account is user -1.
                    finalArticleID = articleID; finalRecurringId = recurringID; finalRegistrationID = eventUserID; finalUserId = currentEventUser.DNNUserID ?? -1;
                    // As on the first request, custom fields reload only when the event names a
                    // registration template.
                    ArticleEvent eventSettings = EventsDataDB.GetArticleEventDataSettings(articleID);
                    if (eventSettings != null)
                    {
                        if (eventSettings.RegistrationCFtemplateID != null)
                        {
                            LoadCustomFields(eventSettings.RegistrationCFtemplateID.Value, false, registrationInfo.EventUserItem.Id);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Reads the page-level articleId and recurringId rather than arguments, so these must hold
        /// the event being viewed.
        /// </summary>
        protected void btnCloseUserData_Click(object sender, EventArgs e)
        {
            // The occurrence ("detailid", read with the event by the attendee view) is added only for
            // a recurring event, so a plain event gets a URL with no occurrence id.
            string occurrenceParameter = (recurringId.HasValue ? string.Concat("&detailid=", recurringId) : string.Empty);
             // The return URL keeps the current article filter and opens the attendee view, so the
             // user lands back on the same attendee list they came from.
             var parameters = new List<string> { ArticleFilter, KeyManager.ManageRegistrationsUrlKey, string.Concat(KeyManager.ArticleIDUrlKey, articleId), occurrenceParameter };
            // With recurringId 5 the last parameter is "&detailid=5"; with no value it is an empty
            // string. The control key is built from ViewContentByContentTypeID, KeyWord.AtSign and
            // KeyWord.NoSkin, and the portal's UseAdminNoSkinUrl setting is passed along to
            // GetUrl.
            Redirect(LinkManager.UrlResolve.GetUrl(TabId, ModuleId, $"ViewContentByContentTypeID{KeyWord.AtSign}{KeyWord.NoSkin}", NewsPortalSettings().UseAdminNoSkinUrl, parameters));
        }
        #endregion





    }


}
