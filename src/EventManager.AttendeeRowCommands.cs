/*
 * Handles the command buttons in each row of the attendee grid: approving, rejecting,
 * unregistering and removing a registration. Each acting branch reads the row's data keys for the
 * user registration, event registration, article event and an optional price option. It changes
 * state through EventsDataDB, sends mail through EmailNotifications and, for approval and
 * unregistering, grants or removes the event's registration role. After a successful change it
 * clears the portal's news and rotator cache and redirects to the attendee list for the same event
 * and price option. The rejectUserApproveInit and deleteButtonInit commands only swap panels in
 * the row so a reason can be typed, which rejectUserApprove or deleteButton then reads.
 */
using System;




using DotNetNuke.Common.Utilities;

using DotNetNuke.Entities.Modules;

using DotNetNuke.Services.Localization;



using System.Web.UI;

using System.Web.UI.HtmlControls;

using System.Web.UI.WebControls;




using System.Security.Policy;


using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.UI.Skins.Controls;

using LanraVexNewsDataManager;




using EvriRen.Modules.LanraVexNews.Events;



namespace EvriRen.Modules.LanraVexNews

{
    public partial class EventManager : EvriRen.Modules.LanraVexnews.Library.AdminModuleBase

    {
        /// <summary>
        /// Dispatches on e.CommandName through a chain of independent if blocks. The names differ,
        /// so at most one block runs per postback. An acting block redirects only when the keys
        /// parse and the database call succeeds. Otherwise the handler ends without a redirect.
        /// </summary>
        protected void gvEventAttendess_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // Runs before the command is examined, so it is called with 0 for every command,
            // including one that matches no block.
            SavedNumber(0);
            try
            {
                #region approve
                if (e.CommandName == "approveUserApproval")
                {
                    // CommandArgument carries the row index used for both DataKeys and Rows. A
                    // non-numeric argument throws here and ends in the catch block.
                    int rowIndex = Convert.ToInt32(e.CommandArgument);
                    int portalUserId;
                    int eventRegistrationId = 0;
                    int? eventPriceOptionId = null;

                    int currentEventRegistrationId;
                    // All three keys must parse, or the block does nothing. Note the mapping:
                    // portalUserId receives the EventUserRegistrationId key and
                    // currentEventRegistrationId receives the ArticleEventId key, and both are
                    // passed on under those names.
                    if (Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventUserRegistrationId"].ToString(), out portalUserId)
                        && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventRegistrationId"].ToString(), out eventRegistrationId)
                        && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["ArticleEventId"].ToString(), out currentEventRegistrationId))
                    {
                        int outInt;
                        // The price option is optional. An empty key, or one that is not a number,
                        // leaves eventPriceOptionId null, while a key of "12" yields 12. The same
                        // value later chooses the attendee list to return to.
                        if (!String.IsNullOrEmpty(gvEventAttendess.DataKeys[rowIndex].Values["EventPriceOptionId"].ToString()) && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventPriceOptionId"].ToString(), out outInt))
                        {
                            eventPriceOptionId = outInt;
                        }

                        // The approval state comes from the row's checkbox. If the row has no such
                        // control, the handler returns before anything is written.
                        CheckBox chkApproved = (CheckBox)gvEventAttendess.Rows[rowIndex].FindControl("chkApproved");
                        if (chkApproved == null)
                            return;

                        // A checked box stores ApproveStatus.Yes and an unchecked one
                        // ApproveStatus.No. Every follow-up step runs only when the call reports
                        // Sylano.Response.Success.
                        if (EventsDataDB.EventUserApproval(eventRegistrationId, eventPriceOptionId, currentEventRegistrationId, portalUserId, chkApproved.Checked ? ApproveStatus.Yes : ApproveStatus.No) == (byte)Sylano.Response.Success)
                        {
                            // Mails and the role grant go with an approval (a checked box). For an
                            // unchecked box the cache is still cleared and the list is reloaded.
                            if (chkApproved.Checked)
                            {
                                EmailNotifications ens = new EmailNotifications(PortalSettings, portalUserId, ModuleId, TabId, NotificationContentType.UserIsApproved);
                                // The registered portal user is looked up from the ArticleEventId
                                // key value. When none is found, artEve stays null and the plain
                                // confirmation mails below are sent.
                                int? registratedUserId = EventsDataDB.GetRegistratedUserIDByEventUserID(currentEventRegistrationId);
                                ArticleEvent artEve = null;
                                if (registratedUserId != null)
                                {
                                    artEve = EventsDataDB.GetArticleEventDataSettings(eventRegistrationId);

                                }
                                if (artEve != null)
                                {
                                    // Payment must be switched on both for the portal and for this
                                    // event. For example, with the portal on and the event off,
                                    // the confirmation and registration mails go out rather than a
                                    // payment request.
                                    if (NewsPortalSettings().PaymentEnabled && artEve.PaymentEnabled)
                                    {
                                        ens.SendPaymentRequest();
                                    }
                                    else
                                    {
                                        ens.SendConfirm();
                                        ens.SendEventRegistration();
                                    }

                                    // The role grant depends only on the event having a
                                    // registration role, not on which mails were sent, so paid and
                                    // unpaid events are treated alike.
                                    if (artEve.EventRegistrationRole.HasValue)
                                    {
                                        UserController uc = new UserController();
                                        UserInfo user = uc.GetUser(PortalId, registratedUserId.Value);
                                        if (user != null)
                                        {
                                            RoleController rc = new RoleController();
                                            RoleInfo regRole = rc.GetRole(artEve.EventRegistrationRole.Value, PortalId);
                                            if (regRole != null)
                                            {
                                                // Membership is added only when missing, so
                                                // approving an already approved attendee again does
                                                // not add the role a second time.
                                                if (!user.IsInRole(regRole.RoleName))
                                                {
                                                    // Null.NullDate is the platform's empty-date value,
                                                    // so neither an effective date nor an expiry date is
                                                    // set on the membership.
                                                    RoleController.AddUserRole(user, regRole, PortalSettings, Null.NullDate, Null.NullDate, user.UserID, false);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Reached when no registered user ID or no event settings were
                                    // found. The attendee still gets the confirmation and
                                    // registration mails, but no payment request and no role.
                                    ens.SendConfirm();
                                    ens.SendEventRegistration();
                                }
                            }

                            edsCacheManager.ClearNewsAndRotatorCacheByPortal(PortalId);

                            Redirect(CreateLinkForListAttendees(eventRegistrationId, eventPriceOptionId));
                        }
                    }

                }
                #endregion approve


                #region reject approve
                // First step of a rejection, and nothing is saved. The row's approve buttons are
                // hidden and its reason panel is shown, so text can be entered before
                // rejectUserApprove is issued.
                if (e.CommandName == "rejectUserApproveInit")
                {
                    // The command source must be a LinkButton in the grid row. Its NamingContainer
                    // is that GridViewRow, so FindControl reaches only the clicked row's controls.
                    GridViewRow gridRow = (GridViewRow)((LinkButton)e.CommandSource).NamingContainer;

                    Panel pnlButtons = (Panel)gridRow.FindControl("pnlbtnApprove");
                    if (pnlButtons != null) { pnlButtons.Visible = false; }

                    Panel pnlReason = gridRow.FindControl("pnlUserapprove") as Panel; ;
                    pnlReason.Width = 750;
                    pnlReason.Visible = true;
                }

                if (e.CommandName == "rejectUserApprove")
                {
                    int rowIndex = Convert.ToInt32(e.CommandArgument);
                    int portalUserId;
                    int eventRegistrationId = 0;
                    int? eventPriceOptionId = null;

                    int currentEventRegistrationId;
                    if (Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventUserRegistrationId"].ToString(), out portalUserId)
                        && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventRegistrationId"].ToString(), out eventRegistrationId)
                        && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["ArticleEventId"].ToString(), out currentEventRegistrationId))
                    {
                        int outInt;
                        if (!String.IsNullOrEmpty(gvEventAttendess.DataKeys[rowIndex].Values["EventPriceOptionId"].ToString()) && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventPriceOptionId"].ToString(), out outInt))
                        {
                            eventPriceOptionId = outInt;
                        }

                        // The status is written before the reason is read, so the stored rejection
                        // does not depend on the text box. The reason only feeds the mail.
                        if (EventsDataDB.EventUserApproval(eventRegistrationId, eventPriceOptionId, currentEventRegistrationId, portalUserId, ApproveStatus.Reject) == (byte)Sylano.Response.Success)
                        {
                            string rejectReason = String.Empty;
                            // A missing text box gives an empty reason rather than stopping the
                            // rejection.
                            TextBox txtReasonReject = (TextBox)gvEventAttendess.Rows[rowIndex].FindControl("txtRejectReason");
                            if (txtReasonReject != null)
                            {
                                rejectReason = txtReasonReject.Text;
                            }
                            if (txtReasonReject != null) txtReasonReject.Dispose();

                            // The mail object is built with the UserIsApproved content type, and
                            // SendReject receives the reason typed in the row's panel.
                            EmailNotifications ens = new EmailNotifications(PortalSettings, portalUserId, ModuleId, TabId, NotificationContentType.UserIsApproved);
                            ens.SendReject(rejectReason);

                            // Unlike approval, the cache is cleared only when the row's checkbox
                            // is checked. An attendee whose box is unchecked is rejected without
                            // touching the cache.
                            CheckBox chkApproved = (CheckBox)gvEventAttendess.Rows[rowIndex].FindControl("chkApproved");
                            if (chkApproved != null && chkApproved.Checked) { edsCacheManager.ClearNewsAndRotatorCacheByPortal(PortalId); }

                            Redirect(CreateLinkForListAttendees(eventRegistrationId, eventPriceOptionId));
                        }
                    }

                   
                }
                #endregion reject approve

                #region Unregister Init
                // Despite its name, this command opens no panel. It unregisters at once, exactly
                // like unregisterButton below.
                if (e.CommandName == "unregisterButtonInit")
                {
                    int rowIndex = Convert.ToInt32(e.CommandArgument);
                    int portalUserId;
                    int eventRegistrationId = 0;

                    int? eventPriceOptionId = null;

                    int currentEventRegistrationId;
                    if (Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventUserRegistrationId"].ToString(), out portalUserId)
                        && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventRegistrationId"].ToString(), out eventRegistrationId)
                        && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["ArticleEventId"].ToString(), out currentEventRegistrationId))
                    {
                        int outInt;
                        if (!String.IsNullOrEmpty(gvEventAttendess.DataKeys[rowIndex].Values["EventPriceOptionId"].ToString()) && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventPriceOptionId"].ToString(), out outInt))
                        {
                            eventPriceOptionId = outInt;
                        }

                        // Event settings are read before anything changes. If they are missing,
                        // the handler returns without unregistering, mailing or redirecting.
                        ArticleEvent articleEvent = EventsDataDB.GetArticleEventDataSettings(eventRegistrationId);
                        if (articleEvent == null) { return; }

                        // Unregistering passes IsDeletedStatus.Deleted and true. The delete branch
                        // below calls the same method with NotDeleted and false.
                        if (EventsDataDB.UnregisterEventUser(eventRegistrationId, eventPriceOptionId, currentEventRegistrationId, portalUserId, IsDeletedStatus.Deleted, true) == (byte)Sylano.Response.Success)
                        {
                            EmailNotifications notifications = new EmailNotifications(PortalSettings, portalUserId, ModuleId, TabId, NotificationContentType.UserIsUnregistered);
                            notifications.SendUnregisterUser();

                            // Role removal is tried only when the event has a registration role,
                            // and only after the unregister call has succeeded and the mail has
                            // been sent.
                            if (articleEvent.EventRegistrationRole.HasValue)
                            {
                                int? registeredUserId = EventsDataDB.GetRegistratedUserIDByEventUserID(currentEventRegistrationId);
                                if (registeredUserId != null)
                                {
                                    UserInfo registeredUser = new UserController().GetUser(PortalId, registeredUserId.Value);
                                    RoleInfo registrationRole = new RoleController().GetRole(articleEvent.EventRegistrationRole.Value, PortalId);
                                    if (registeredUser != null && registrationRole != null)
                                    {
                                        // The role is removed only when the platform allows
                                        // removing this user from it and the user actually holds
                                        // it. Otherwise the registration is gone but the
                                        // membership stays.
                                        if (RoleController.CanRemoveUserFromRole(PortalSettings, registeredUser.UserID, articleEvent.EventRegistrationRole.Value) && registeredUser.IsInRole(registrationRole.RoleName))
                                        {
                                            RoleController.DeleteUserRole(registeredUser, registrationRole, PortalSettings, false);
                                        }
                                    }
                                }
                            }

                            edsCacheManager.ClearNewsAndRotatorCacheByPortal(PortalId);

                            Redirect(CreateLinkForListAttendees(eventRegistrationId, eventPriceOptionId));
                        }
                    }
                }
                #endregion Unregister Init

                #region Unregister     
                // Same sequence as unregisterButtonInit: settings check, unregister with Deleted,
                // mail, optional role removal, cache clear and redirect.
                if (e.CommandName == "unregisterButton")
                {
                    int rowIndex = Convert.ToInt32(e.CommandArgument);
                    int portalUserId;
                    int eventRegistrationId = 0;

                    int? eventPriceOptionId = null;

                    int currentEventRegistrationId;
                    if (Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventUserRegistrationId"].ToString(), out portalUserId)
                        && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventRegistrationId"].ToString(), out eventRegistrationId)
                        && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["ArticleEventId"].ToString(), out currentEventRegistrationId))
                    {
                        int outInt;
                        if (!String.IsNullOrEmpty(gvEventAttendess.DataKeys[rowIndex].Values["EventPriceOptionId"].ToString()) && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventPriceOptionId"].ToString(), out outInt))
                        {
                            eventPriceOptionId = outInt;
                        }

                        ArticleEvent artEv = EventsDataDB.GetArticleEventDataSettings(eventRegistrationId);
                        if (artEv == null) { return; }

                        if (EventsDataDB.UnregisterEventUser(eventRegistrationId, eventPriceOptionId, currentEventRegistrationId, portalUserId, IsDeletedStatus.Deleted, true) == (byte)Sylano.Response.Success)
                        {
                            EmailNotifications ens = new EmailNotifications(PortalSettings, portalUserId, ModuleId, TabId, NotificationContentType.UserIsUnregistered);
                            ens.SendUnregisterUser();

                            if (artEv.EventRegistrationRole.HasValue)
                            {
                                int? registratedUserId = EventsDataDB.GetRegistratedUserIDByEventUserID(currentEventRegistrationId);
                                if (registratedUserId != null)
                                {
                                    UserInfo user = new UserController().GetUser(PortalId, registratedUserId.Value);
                                    RoleInfo regRole = new RoleController().GetRole(artEv.EventRegistrationRole.Value, PortalId);
                                    if (user != null && regRole != null)
                                    {
                                        if (RoleController.CanRemoveUserFromRole(PortalSettings, user.UserID, artEv.EventRegistrationRole.Value) && user.IsInRole(regRole.RoleName))
                                        {
                                            RoleController.DeleteUserRole(user, regRole, PortalSettings, false);
                                        }
                                    }
                                }
                            }

                            edsCacheManager.ClearNewsAndRotatorCacheByPortal(PortalId);

                            Redirect(CreateLinkForListAttendees(eventRegistrationId, eventPriceOptionId));
                        }
                    }
                }
                #endregion Unregister

                #region Delete Init
                // First step of a delete. Like rejectUserApproveInit, it only hides the approve
                // buttons and shows the pnlUserdelete reason panel; deleteButton then does the
                // work.
                if (e.CommandName == "deleteButtonInit")
                {
                    GridViewRow gridRow = (GridViewRow)((LinkButton)e.CommandSource).NamingContainer;

                    Panel pnlButtons = (Panel)gridRow.FindControl("pnlbtnApprove");
                    if (pnlButtons != null) { pnlButtons.Visible = false; }

                    Panel pnlReason = gridRow.FindControl("pnlUserdelete") as Panel;
                    pnlReason.Width = 750;
                    pnlReason.Visible = true;
                }
                #endregion Delete Init

                #region Delete
                // Removes a registration and sends a reason mail. Unlike unregistering, it leaves
                // any registration role in place.
                if (e.CommandName == "deleteButton")
                {
                    int rowIndex = Convert.ToInt32(e.CommandArgument);
                    int portalUserId;
                    int eventRegistrationId = 0;
                    int? eventPriceOptionId = null;

                    int currentEventRegistrationId;
                    if (Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventUserRegistrationId"].ToString(), out portalUserId)
                        && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventRegistrationId"].ToString(), out eventRegistrationId)
                        && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["ArticleEventId"].ToString(), out currentEventRegistrationId))
                    {
                        int outInt;
                        if (!String.IsNullOrEmpty(gvEventAttendess.DataKeys[rowIndex].Values["EventPriceOptionId"].ToString()) && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventPriceOptionId"].ToString(), out outInt))
                        {
                            eventPriceOptionId = outInt;
                        }

                        ArticleEvent artEv = EventsDataDB.GetArticleEventDataSettings(eventRegistrationId);
                        if (artEv == null) { return; }

                        // The mail is prepared while the registration still exists.
                        EmailNotifications ens = new EmailNotifications(PortalSettings, portalUserId, ModuleId, TabId, NotificationContentType.UserIsUnregistered);
                        // The call differs from unregistering only in its last two arguments,
                        // NotDeleted and false. The reason text and the mail follow only on
                        // success.
                        if (EventsDataDB.UnregisterEventUser(eventRegistrationId, eventPriceOptionId, currentEventRegistrationId, portalUserId, IsDeletedStatus.NotDeleted, false) == (byte)Sylano.Response.Success)
                        {
                            string rejectReason = String.Empty;
                            // The reason comes from txtDeleteReason, not txtRejectReason, yet it
                            // is sent through the same SendReject mail as a rejection.
                            TextBox txtReasonReject = (TextBox)gvEventAttendess.Rows[rowIndex].FindControl("txtDeleteReason");
                            if (txtReasonReject != null)
                            {
                                rejectReason = txtReasonReject.Text;
                            }
                            if (txtReasonReject != null) txtReasonReject.Dispose();

                            ens.SendReject(rejectReason);

                            edsCacheManager.ClearNewsAndRotatorCacheByPortal(PortalId);

                            Redirect(CreateLinkForListAttendees(eventRegistrationId, eventPriceOptionId));
                        }
                    }


                }
                #endregion Delete

                #region Delete myName
                // Removes the row's registration directly, with no settings lookup, mail or role
                // change.
                if (e.CommandName == "deleteMyName")
                {
                    int rowIndex = Convert.ToInt32(e.CommandArgument);
                    int portalUserId;
                    int eventRegistrationId = 0;
                    int? eventPriceOptionId = null;

                    int currentEventRegistrationId;
                    if (Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventUserRegistrationId"].ToString(), out portalUserId)
                        && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventRegistrationId"].ToString(), out eventRegistrationId)
                        && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["ArticleEventId"].ToString(), out currentEventRegistrationId))
                    {
                        int outInt;
                        if (!String.IsNullOrEmpty(gvEventAttendess.DataKeys[rowIndex].Values["EventPriceOptionId"].ToString()) && Int32.TryParse(gvEventAttendess.DataKeys[rowIndex].Values["EventPriceOptionId"].ToString(), out outInt))
                        {
                            eventPriceOptionId = outInt;
                        }

                        // The result of this call is not checked, so the cache is cleared and the
                        // redirect happens whatever it returns.
                        EventsDataDB.DeleteUserEventRegistration(eventRegistrationId, eventPriceOptionId, currentEventRegistrationId, portalUserId);

                        edsCacheManager.ClearNewsAndRotatorCacheByPortal(PortalId);
                        Redirect(new Uri(CreateLinkForListAttendees(eventRegistrationId, eventPriceOptionId)).PathAndQuery);
                    }
                }
                #endregion Delete myName
            }
            catch (Exception exc)
            {
                // An exception from any branch is logged with a fixed label, the current UserId
                // and the portal settings, and is not rethrown.
                DataAccess.LogException(exc, "EventsManager LoadGridViewEventAttendes", UserId, PortalSettings);
            }
        }
    }

}
