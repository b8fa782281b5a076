/*
 * Turns the "causalcommand" query parameter into the state of the event administration screen:
 * which panels are visible, the control title, the breadcrumb HTML, and which event, attendee or
 * post settings are loaded into the form. On the first request, a large switch sets the whole view
 * for each command. On postbacks, a smaller switch loads again only what the rest of the request
 * needs. Most branches first pass the module's edit-permission check; if it fails, they set
 * CanAccess to false and stop. State flows through shared members: articleId, recurringId and
 * eventUserId come in, and openedArticle, openedArticleEventData and currentEventUser are filled
 * by the load methods called here. Exceptions are logged through DataAccess.LogException rather
 * than thrown to the page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews.Events;
using EvriRen.Modules.LanraVexNews.LinkManager;
using System.Xml.Linq;
using System.Xml.XPath;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : AdminModuleBase
    {
        /// <summary>
        /// Reads the command from QueryParams and sets up the event view for it; returns early
        /// (often with CanAccess set to false) when the request may not go on, and does nothing at
        /// all when no "causalcommand" parameter is present.
        /// </summary>
        private void HandleEventAction()
        {
            // Any exception not caught by an inner handler lands in the catch at the end and is
            // logged as "ERROR invalid params"; the page then keeps whatever state was set before
            // the failure.
            try
            {
                if (QueryParams.ContainsKey("causalcommand"))
                {
                    // An articleId of 0 means no particular event is selected, so an empty
                    // identifier is stored instead of one built from articleId and recurringId.
                    if (articleId != 0)
                    {
                        var identifier = new EventIdentifier();
                        identifier.ArticleID = articleId;
                        identifier.RecurringID = recurringId;
                        // The current event is stored before either switch runs, so both the
                        // first-request branch and the postback branch see the same identifier.
                        SetCurrentEventId(identifier);
                    }
                    else
                    {
                        SetCurrentEventId(new EventIdentifier());
                    }

                    // The first request builds the full view; postbacks take the smaller switch in
                    // the else branch, which reloads only what event handlers in the same request
                    // rely on.
                    if (!IsPostBack)
                    {
                        // Command names that are string literals are matched by case labels;
                        // commands compared with looked-up strings are handled in the default
                        // branch, because a case label must be a constant.
                        switch (QueryParams["causalcommand"])
                        {
                            case "registerEvent":

                                try
                                {
                                    // The title is set before the articleId test, so the events
                                    // list without a selected event also gets it.
                                    SetControlTitle(Localization.GetString("registerEvent.text", LocalResourceFile));
                                    // Without an event (the attendee view's back link) the events list stays.
                                    pnlListOfEventsWithEnabledRegistration.Visible = this.articleId == 0;

                                    // With no event selected, the case ends after the title and
                                    // list visibility are set; attendees and breadcrumbs are only
                                    // built for a real event.
                                    if (this.articleId != 0)
                                    {
                                        #region check user permisions
                                        // The edit-permission check used throughout this method:
                                        // ModuleSettings() must be non-null, and the user must
                                        // either have AddArticleToAll or pass
                                        // HasUserEditPermissionsByArticleID, which is given the
                                        // article, the category-edit right, whether the user is a
                                        // superuser or portal administrator, and two module
                                        // settings. Failing it sets CanAccess to false and
                                        // returns.
                                        if (ModuleSettings() != null && (UserPermissions().AddArticleToAll || permissionsController.HasUserEditPermissionsByArticleID(PortalId, ModuleId, UserId, articleId, UserPermissions().AddEditCategories, (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)), ModuleSettings().UserCanEditOnlyTheirArticles, ModuleSettings().PermissionsPMSource)))
                                        #endregion
                                        {

                                            // Each step below has its own try/catch, so a failure
                                            // in binding attendees, loading the article or
                                            // building the breadcrumbs is logged and the remaining
                                            // steps still run.
                                            try
                                            {
                                                //load list of attendess
                                                BindAttendeesGrid(articleId, recurringId, 0, 10);
                                            }
                                            catch (Exception exc)
                                            {
                                                // The log text tells which step failed; the
                                                // attendees panel is still made visible below even
                                                // when binding threw.
                                                DataAccess.LogException(exc, "Cannot load list of attendees", UserId, PortalSettings);
                                            }
                                            pnlListOfAttendess.Visible = true;

                                            try
                                            {
                                                // Fills openedArticle and openedArticleEventData for
                                                // the event; the breadcrumb code below reads
                                                // openedArticle with a null check because this call
                                                // may have failed.
                                                LoadEventArticle(articleId, recurringId);
                                            }
                                            catch (Exception exc)
                                            {
                                                DataAccess.LogException(exc, "Cannot load list of Statistics", UserId, PortalSettings);
                                            }

                                            try
                                            {
                                                #region Button BACK
                                                // Starts empty so the breadcrumb can still be built,
                                                // with an empty href, if URL resolution throws.
                                                string backUrl = String.Empty;
                                                try
                                                {
                                                    // The back link keeps the current ArticleFilter and
                                                    // the registerEvent command, so it returns to this
                                                    // same attendee screen with the same filtering.
                                                    backUrl = UrlResolve.GetUrl(TabId, ModuleId, "return", NewsPortalSettings().UseAdminNoSkinUrl, new List<string>() { ArticleFilter, "causalcommand=registerEvent" });
                                                }
                                                catch (Exception exc)
                                                {
                                                    DataAccess.LogException(exc, "Cannot get URL 'back' on editButton.OnClientClick", UserId, PortalSettings);
                                                }
                                                #endregion
                                                string AttendeesFor = String.Empty;
                                                try
                                                {
                                                    // Link to the attendee list of this event
                                                    // occurrence; left empty if it cannot be created.
                                                    AttendeesFor = CreateLinkForListAttendees(articleId, recurringId);
                                                }
                                                catch (Exception exc)
                                                {
                                                    DataAccess.LogException(exc, "Cannot get text 'attendees for'", UserId, PortalSettings);
                                                }

                                                // Falls back to an empty name when LoadEventArticle
                                                // did not set openedArticle, so the breadcrumb still
                                                // renders.
                                                string eventName = openedArticle != null ? openedArticle.Title : String.Empty;
                                                // Breadcrumb HTML with a back link and a link to the
                                                // attendee list; the event name is HTML-encoded
                                                // before it is placed between the quote marks.
                                                SetBreadCrumbs("<a href=\""
                                                    + backUrl
                                                    + "\"><span class=\"AttendeesBack\">[" + Localization.GetString("goBack.text", LocalResourceFile) + "]</span></a><br /> <span class=\"AddUserForTheEvent\"><a href=\""
                                                    + AttendeesFor
                                                    + "\"><span class=\"AttendeesBack\">["
                                                    + Localization.GetString(StringResources.StringLookup.XTeXSOS9RL(1596), LocalResourceFile)
                                                    + " <span class=\"AttendeesEventName\"> '"
                                                    + HttpUtility.HtmlEncode(eventName)
                                                    + "'</span></span></a></span>");
                                            }
                                            catch (Exception exc)
                                            {
                                                DataAccess.LogException(exc, "Cannot load text add event", UserId, PortalSettings);
                                            }
                                        }
                                        else
                                        {
                                            // Permission failure: CanAccess tells the rest of the
                                            // control to deny the page, and return skips
                                            // everything else in this method.
                                            CanAccess = false;
                                            return;
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    // Logs anything thrown outside the per-step handlers above,
                                    // such as from SetControlTitle or the permission check, and
                                    // then lets the case end normally.
                                    DataAccess.LogException(exc, "During register event: ", UserId, PortalSettings);
                                }
                                break;

                            case "addUserToEvent":
                                {
                                    // Unlike registerEvent, this case has no per-step try/catch,
                                    // so an exception here goes to the outer handler at the end of
                                    // the method.
                                    SetControlTitle(Localization.GetString("addUserToEvent.text", LocalResourceFile));

                                    // Without a selected event the case only sets the title; the
                                    // add-user panel stays hidden.
                                    if (articleId != 0)
                                    {
                                        #region check user permisions
                                        if (ModuleSettings() != null && (UserPermissions().AddArticleToAll || permissionsController.HasUserEditPermissionsByArticleID(PortalId, ModuleId, UserId, articleId, UserPermissions().AddEditCategories, (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)), ModuleSettings().UserCanEditOnlyTheirArticles, ModuleSettings().PermissionsPMSource)))
                                        #endregion
                                        {
                                            // Must run before the breadcrumb, which reads
                                            // openedArticle.Title, and before the
                                            // openedArticleEventData checks below.
                                            LoadEventArticle(articleId, recurringId);

                                            // Same breadcrumb layout as registerEvent, except that
                                            // the second link is labelled with the add-user text.
                                            string AttendeesFor = "<a href=\""
                                                + UrlResolve.GetUrl(TabId, ModuleId, "return", NewsPortalSettings().UseAdminNoSkinUrl, new List<string>() { ArticleFilter, "causalcommand=registerEvent" })
                                                + "\"><span class=\"AttendeesBack\">[" + Localization.GetString("goBack.text", LocalResourceFile) + "]</span></a><br /> <span class=\"AddUserForTheEvent\"><a href=\""
                                                + CreateLinkForListAttendees(articleId, recurringId)
                                                + "\"><span class=\"AttendeesBack\">["
                                                + Localization.GetString("addUserToEvent.text", LocalResourceFile)
                                                + " <span class=\"AttendeesEventName\"> '"
                                                + HttpUtility.HtmlEncode(openedArticle.Title)
                                                + "'</span></span></a></span>";
                                            SetBreadCrumbs(AttendeesFor);
                                            // An article with no event data cannot take attendees,
                                            // so the page is denied even though the
                                            // edit-permission check passed.
                                            if (openedArticleEventData == null)
                                            {
                                                CanAccess = false;
                                                return;
                                            }
                                            #region check user permisions 2
                                            // A second, stricter check: passing the
                                            // edit-permission check is not enough here. Only a
                                            // superuser, a portal administrator, or the article's
                                            // own author (UserID not null and equal to the current
                                            // user's ID) may add users.
                                            if (!UserInfo.IsSuperUser && !UserInfo.IsInRole(PortalSettings.AdministratorRoleName) && !(openedArticle.UserID == UserInfo.UserID && openedArticle.UserID != null))
                                            {
                                                CanAccess = false;
                                                return;
                                            }
                                            #endregion
                                            // This local string shadows the registrationInfo field
                                            // that editUser checks; the text starts with the
                                            // disabled or enabled message, depending on
                                            // DisableFurtherRegistration, and a ticket-status part
                                            // is appended below.
                                            string registrationInfo = ((openedArticleEventData.DisableFurtherRegistration) ?
                                                StringResources.StringLookup.XTeXSOS9RL(2012) + _("regInfo.isDisabled.text") + "</span>" :
                                                StringResources.StringLookup.XTeXSOS9RL(1864) + _("regInfo.isEnabled.text") + "</span>");

                                            // A MaxNumberOfTickets of 0 is treated as unlimited.
                                            // For example, with TicketsCount 40, int.MaxValue - 40
                                            // is positive, so the no-limit text is appended.
                                            if (openedArticleEventData.MaxNumberOfTickets == 0)
                                            {
                                                int addparticipantsMore = int.MaxValue - openedArticleEventData.TicketsCount;

                                                // Only a TicketsCount at or above int.MaxValue makes
                                                // the difference zero or less, which appends the
                                                // limit-reached text instead.
                                                if (addparticipantsMore > 0)
                                                {
                                                    registrationInfo = registrationInfo + StringResources.StringLookup.XTeXSOS9RL(2146) + _("noLimit.text") + "</span>";
                                                }
                                                else
                                                {
                                                    registrationInfo = registrationInfo + StringResources.StringLookup.XTeXSOS9RL(2146) + _("ticketLimitReached.text") + "</span>";
                                                }
                                            }
                                            else if ((openedArticleEventData.MaxNumberOfTickets - openedArticleEventData.TicketsCount) < 1)
                                            {
                                                registrationInfo = registrationInfo + StringResources.StringLookup.XTeXSOS9RL(2146) + _("ticketLimitReached.text") + "</span>";
                                            }
                                            else
                                            {
                                                // For example, with Max 100 and Count 97 the text
                                                // ends with "3", the number of tickets still free.
                                                registrationInfo = registrationInfo + StringResources.StringLookup.XTeXSOS9RL(2146) + _("available.tickets.from.total.text") + (openedArticleEventData.MaxNumberOfTickets - openedArticleEventData.TicketsCount).ToString() + "</span>";
                                            }
                                            // The built status text goes into the literal control
                                            // in one assignment.
                                            liRegistrationInfo.Text = registrationInfo;

                                            // Stores the current event again from articleId and
                                            // recurringId after the article has been loaded; these
                                            // are the same values set at the start of the method.
                                            var eventId = new EventIdentifier();
                                            eventId.ArticleID = this.articleId;
                                            eventId.RecurringID = recurringId;

                                            SetCurrentEventId(eventId);


                                            #region select roles

                                            // The list is cleared first so roles are not added a
                                            // second time on top of items left from an earlier
                                            // fill.
                                            ddlAddUsersFromRole.Items.Clear();

                                            var objController = new DotNetNuke.Security.Roles.RoleController();
                                            // RoleController returns an ArrayList, so each element
                                            // is cast to RoleInfo by the foreach below.
                                            ArrayList arrayOfAvailableRolesForPortal = objController.GetPortalRoles(PortalId);

                                            // The first entry has an empty value, so a selection
                                            // without a role can be told apart from any real
                                            // RoleID.
                                            ddlAddUsersFromRole.Items.Add(new ListItem(StringResources.StringLookup.XTeXSOS9RL(2340), ""));
                                            // One item per portal role: the role name is shown and
                                            // the RoleID, as a string, is the value.
                                            foreach (DotNetNuke.Security.Roles.RoleInfo role in arrayOfAvailableRolesForPortal)
                                            {
                                                var uli = new ListItem();
                                                uli.Text = role.RoleName;
                                                uli.Value = role.RoleID.ToString();

                                                this.ddlAddUsersFromRole.Items.Add(uli);
                                            }

                                            // Adding a whole role's users is offered only for
                                            // events without payment; for paid events the row is
                                            // hidden.
                                            if (openedArticleEventData.PaymentEnabled)
                                            {
                                                trAddRolesToEvent.Visible = false;
                                            }
                                            else
                                            {
                                                trAddRolesToEvent.Visible = true;
                                            }
                                            #endregion

                                            // Switches the view from the list of events to the
                                            // add-user panel.
                                            pnlListOfEventsWithEnabledRegistration.Visible = false;
                                            pnlAddUserToEvent.Visible = true;
                                        }
                                        else
                                        {
                                            CanAccess = false;
                                            return;
                                        }
                                    }
                                }
                                break;

                            case "editUser":

                                {
                                    SetControlTitle(Localization.GetString("editUser.text", LocalResourceFile));
                                    // Editing an attendee needs both an event and an attendee ID;
                                    // if either is 0 the method returns without denying access, so
                                    // only the title is set.
                                    if (articleId == 0 || eventUserId == 0)
                                    {
                                        return;
                                    }

                                    #region check user permisions
                                    if (ModuleSettings() != null && (UserPermissions().AddArticleToAll || permissionsController.HasUserEditPermissionsByArticleID(PortalId, ModuleId, UserId, articleId, UserPermissions().AddEditCategories, (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)), ModuleSettings().UserCanEditOnlyTheirArticles, ModuleSettings().PermissionsPMSource)))
                                    #endregion
                                    {
                                        // Fills currentEventUser and the registrationInfo field,
                                        // which are checked right below; eventUserItemId is passed
                                        // along unchanged.
                                        LoadRegistrationUserData(articleId, recurringId, eventUserId, eventUserItemId);
                                        // If the attendee or their registration could not be
                                        // found, the method returns before loading the article or
                                        // building breadcrumbs.
                                        if (currentEventUser == null || this.registrationInfo == null)
                                        {
                                            return;
                                        }

                                        LoadEventArticle(articleId, recurringId);

                                        // Three-level breadcrumb: back, the attendee list for the
                                        // event, and an edit link for this attendee; both the
                                        // event title and the attendee's "first last" name are
                                        // HTML-encoded.
                                        string AttendeesFor = "<a href=\""
                                               + UrlResolve.GetUrl(TabId, ModuleId, "return", NewsPortalSettings().UseAdminNoSkinUrl, new List<string>() { ArticleFilter, "causalcommand=registerEvent" })
                                                 + "\"><span class=\"AttendeesBack\">[" + Localization.GetString("goBack.text", LocalResourceFile) + "]</span></a><br /> <span class=\"AddUserForTheEvent\"><a href=\""
                                                 + CreateLinkForListAttendees(articleId, recurringId)
                                                 + "\"><span class=\"AttendeesBack\">["
                                                 + Localization.GetString(StringResources.StringLookup.XTeXSOS9RL(1596), LocalResourceFile)
                                                 + " <span class=\"AttendeesEventName\"> '"
                                                 + HttpUtility.HtmlEncode(openedArticle.Title)
                                                 + "'</span></span></a> -> <a href=\""
                                                 + CreateLinkForEditUser(articleId, recurringId, eventUserId, eventUserItemId)
                                                 + "\"><span class=\"AttendeesBack\">["
                                                 + Localization.GetString("edit.user.text", LocalResourceFile)
                                                 + " <span class=\"AttendeesEventName\"> '"
                                                 + HttpUtility.HtmlEncode(currentEventUser.FirstName + " " + currentEventUser.LastName)
                                                 + "'</span></span></a></span>";
                                        SetBreadCrumbs(AttendeesFor);
                                    }
                                    else
                                    {
                                        CanAccess = false;
                                        return;
                                    }
                                }
                                break;

                            case "sendInvitations":

                                {
                                    #region check user permisions
                                    // Here the permission check comes before the articleId test,
                                    // so it also runs when no event is selected; the article ID
                                    // passed to it is then 0.
                                    if (ModuleSettings() != null && (UserPermissions().AddArticleToAll || permissionsController.HasUserEditPermissionsByArticleID(PortalId, ModuleId, UserId, articleId, UserPermissions().AddEditCategories, (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)), ModuleSettings().UserCanEditOnlyTheirArticles, ModuleSettings().PermissionsPMSource)))
                                    #endregion
                                    {
                                        // With a selected event, the title and breadcrumb point at
                                        // sending invitations for that event.
                                        if (articleId != 0)
                                        {
                                            SetControlTitle(Localization.GetString("sendInvitations.text", LocalResourceFile));
                                            LoadEventArticle(articleId, recurringId);

                                            string AttendeesFor = "<a href=\""
                                                  + UrlResolve.GetUrl(TabId, ModuleId, "return", NewsPortalSettings().UseAdminNoSkinUrl, new List<string>() { ArticleFilter, "causalcommand=registerEvent" })
                                                    + "\"><span class=\"AttendeesBack\">[" + Localization.GetString("goBack.text", LocalResourceFile) + "]</span></a><br /> <span class=\"AddUserForTheEvent\"><a href=\""
                                                    + CreateLinkForSendInvitations(articleId, recurringId)
                                                    + "\"><span class=\"AttendeesBack\">["
                                                    + Localization.GetString("send.invitations.text", LocalResourceFile)
                                                    + " <span class=\"AttendeesEventName\"> '"
                                                    + HttpUtility.HtmlEncode(openedArticle.Title)
                                                    + "'</span></span></a></span>";
                                            SetBreadCrumbs(AttendeesFor);
                                        }
                                        else
                                        {
                                            // Without a selected event, only a title for the
                                            // invitation count is set and no breadcrumb is built.
                                            SetControlTitle(Localization.GetString("number.of.invitations.sent", LocalResourceFile));
                                        }
                                        // The argument 0 is used by the invitation commands
                                        // (sendInvitations, editPostSettings); the reminder
                                        // commands pass 1.
                                        InitializePostSettingsView(0);
                                    }
                                    else
                                    {
                                        CanAccess = false;
                                        return;
                                    }
                                }
                                break;

                            // Mirrors sendInvitations step for step, but with reminder texts, the
                            // reminder link and view argument 1.
                            case "sendReminders":
                                {
                                    #region check user permisions
                                    if (ModuleSettings() != null && (UserPermissions().AddArticleToAll || permissionsController.HasUserEditPermissionsByArticleID(PortalId, ModuleId, UserId, articleId, UserPermissions().AddEditCategories, (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)), ModuleSettings().UserCanEditOnlyTheirArticles, ModuleSettings().PermissionsPMSource)))
                                    #endregion
                                    {
                                        if (articleId != 0)
                                        {
                                            SetControlTitle(Localization.GetString("sendReminders.text", LocalResourceFile));
                                            LoadEventArticle(articleId, recurringId);

                                            string AttendeesFor = "<a href=\""
                                                  + UrlResolve.GetUrl(TabId, ModuleId, "return", NewsPortalSettings().UseAdminNoSkinUrl, new List<string>() { ArticleFilter, "causalcommand=registerEvent" })
                                                    + "\"><span class=\"AttendeesBack\">[" + Localization.GetString("goBack.text", LocalResourceFile) + "]</span></a><br /> <span class=\"AddUserForTheEvent\"><a href=\""
                                                    + CreateLinkForSendReminders(articleId, recurringId)
                                                    + "\"><span class=\"AttendeesBack\">["
                                                    + Localization.GetString("send.reminders.text", LocalResourceFile)
                                                    + " <span class=\"AttendeesEventName\"> '"
                                                    + HttpUtility.HtmlEncode(openedArticle.Title)
                                                    + "'</span></span></a></span>";
                                            SetBreadCrumbs(AttendeesFor);
                                        }
                                        else
                                        {
                                            // Without a selected event, only the reminder-count
                                            // title is set.
                                            SetControlTitle(Localization.GetString("number.of.reminders.sent", LocalResourceFile));
                                        }

                                        // The argument 1 selects the reminder form of the post
                                        // settings view; the invitation commands pass 0.
                                        InitializePostSettingsView(1);
                                    }
                                    else
                                    {
                                        CanAccess = false;
                                        return;
                                    }
                                }
                                break;

                            // Unlike the cases around it, this command does not test articleId;
                            // after the permission check it only sets the title and shows the
                            // payment settings panel.
                            case "addPaymentPostSettings":
                                {
                                    if (ModuleSettings() != null && (UserPermissions().AddArticleToAll || permissionsController.HasUserEditPermissionsByArticleID(PortalId, ModuleId, UserId, articleId, UserPermissions().AddEditCategories, (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)), ModuleSettings().UserCanEditOnlyTheirArticles, ModuleSettings().PermissionsPMSource)))
                                    {
                                        SetControlTitle(Localization.GetString("addPaymentPostSettings.text", LocalResourceFile));

                                        // Hides the events list so only the payment settings panel
                                        // is shown.
                                        pnlListOfEventsWithEnabledRegistration.Visible = false;
                                        pnlPaymentSettings.Visible = true;
                                    }
                                    else
                                    {
                                        CanAccess = false;
                                        return;
                                    }
                                }
                                break;

                            case "addPostSettings":
                                {
                                    if (ModuleSettings() != null && (UserPermissions().AddArticleToAll || permissionsController.HasUserEditPermissionsByArticleID(PortalId, ModuleId, UserId, articleId, UserPermissions().AddEditCategories, (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)), ModuleSettings().UserCanEditOnlyTheirArticles, ModuleSettings().PermissionsPMSource)))
                                    {
                                        // With an event, the breadcrumb's second link points to
                                        // that event's invitation page, not to an add page.
                                        if (articleId != 0)
                                        {
                                            SetControlTitle(Localization.GetString("addPostSettings.text", LocalResourceFile));

                                            LoadEventArticle(articleId, recurringId);

                                            string AttendeesFor = "<a href=\""
                                                  + UrlResolve.GetUrl(TabId, ModuleId, "return", NewsPortalSettings().UseAdminNoSkinUrl, new List<string>() { ArticleFilter, "causalcommand=registerEvent" })
                                                    + "\"><span class=\"AttendeesBack\">[" + Localization.GetString("goBack.text", LocalResourceFile) + "]</span></a><br /> <span class=\"AddUserForTheEvent\"><a href=\""
                                                    + CreateLinkForSendInvitations(articleId, recurringId)
                                                    + "\"><span class=\"AttendeesBack\">["
                                                    + Localization.GetString("send.invitations.text", LocalResourceFile)
                                                    + " <span class=\"AttendeesEventName\"> '"
                                                    + HttpUtility.HtmlEncode(openedArticle.Title)
                                                    + "'</span></span></a></span>";
                                            SetBreadCrumbs(AttendeesFor);
                                        }
                                        else
                                        {
                                            // Without an event, the title comes from a looked-up
                                            // resource key instead of a literal key.
                                            SetControlTitle(Localization.GetString(StringResources.StringLookup.XTeXSOS9RL(2818), LocalResourceFile));
                                        }

                                        // The add form is shown, and InitializePostSettings(0)
                                        // prepares it for the invitation kind;
                                        // addRemindersPostSettings passes 1.
                                        pnlAddPostSettings.Visible = true;
                                        InitializePostSettings(0);
                                    }
                                    else
                                    {
                                        CanAccess = false;
                                        return;
                                    }
                                }
                                break;

                            // Shows the invitation settings view and, if EditEventPostSettingsID
                            // names a stored record, fills the add form with that record for
                            // editing.
                            case "editPostSettings":
                                {
                                    if (ModuleSettings() != null && (UserPermissions().AddArticleToAll || permissionsController.HasUserEditPermissionsByArticleID(PortalId, ModuleId, UserId, articleId, UserPermissions().AddEditCategories, (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)), ModuleSettings().UserCanEditOnlyTheirArticles, ModuleSettings().PermissionsPMSource)))
                                    {
                                        if (articleId != 0)
                                        {
                                            SetControlTitle(Localization.GetString("editPostSettings.text", LocalResourceFile));

                                            LoadEventArticle(articleId, recurringId);

                                            string AttendeesFor = "<a href=\""
                                                + UrlResolve.GetUrl(TabId, ModuleId, "return", NewsPortalSettings().UseAdminNoSkinUrl, new List<string>() { ArticleFilter, "causalcommand=registerEvent" })
                                                + "\"><span class=\"AttendeesBack\">[" + Localization.GetString("goBack.text", LocalResourceFile) + "]</span></a><br /> <span class=\"AddUserForTheEvent\"><a href=\""
                                                    + CreateLinkForSendInvitations(articleId, recurringId)
                                                    + "\"><span class=\"AttendeesBack\">["
                                                    + Localization.GetString("send.invitations.text", LocalResourceFile)
                                                    + " <span class=\"AttendeesEventName\"> '"
                                                    + HttpUtility.HtmlEncode(openedArticle.Title)
                                                    + "'</span></span></a></span>";
                                            SetBreadCrumbs(AttendeesFor);
                                        }
                                        else
                                        {
                                            SetControlTitle(Localization.GetString(StringResources.StringLookup.XTeXSOS9RL(5196), LocalResourceFile));
                                        }

                                        // Sets up the invitation list view first; if a record is
                                        // loaded below, the list panel is then hidden and the form
                                        // shown instead.
                                        InitializePostSettingsView(0);
                                    }
                                    else
                                    {
                                        CanAccess = false;
                                        return;
                                    }

                                    // Reached only after the permission check passed, because the
                                    // else branch returns. The record is loaded only when the
                                    // parameter is present and parses as an integer.
                                    var epsId = 0;
                                    if (QueryParams.ContainsKey("EditEventPostSettingsID") && int.TryParse(QueryParams["EditEventPostSettingsID"], out epsId))
                                    {
                                        // A missing record (null) leaves the list view as set up
                                        // above.
                                        var epSettings = LanraVexNews.Events.EventsDataDB.GetEventPostSettings(epsId);
                                        if (epSettings != null)
                                        {
                                            // Switches from the settings list to the edit form.
                                            pnlPostSettings.Visible = true;
                                            pnlAddPostSettings.Visible = true;
                                            pnlPostSettingsList.Visible = false;

                                            // Called before the fields are filled and before roles
                                            // are removed from ddlSendToDNNRole below, so the
                                            // removals act on the list as it stands after this
                                            // call.
                                            LoadRoleAndThemeLists();

                                            tbxEventPostName.Text = epSettings.Name;
                                            cbSendToEventAtendees.Checked = epSettings.SendToEventAtendees;
                                            cblblPostSettingsActive.Checked = epSettings.Active;
                                            tbxMailSubject.Text = epSettings.EmailSubject;
                                            tbxEmailTemplateContent.Text = epSettings.Template;

                                            // Guarded with FindByValue because assigning a
                                            // SelectedValue that no item carries makes the list
                                            // control throw.
                                            if (rblSendingTime.Items.FindByValue(epSettings.SendType.ToString()) != null)
                                            {
                                                rblSendingTime.SelectedValue = epSettings.SendType.ToString();
                                            }

                                            // Send type 1 uses an interval stored in minutes. A
                                            // null value falls back to 7200 minutes, which splits
                                            // into 5 days, 0 hours and 0 minutes; for example,
                                            // 1530 minutes becomes 1 day, 1 hour and 30 minutes.
                                            if (epSettings.SendType == 1)
                                            {
                                                TimeSpan t = TimeSpan.FromMinutes(epSettings.SendIntervalValue ?? 7200);
                                                tbxSendingTimeDays.Text = t.Days.ToString();
                                                tbxSendingTimeHours.Text = t.Hours.ToString();
                                                tbxSendingTimeMinutes.Text = t.Minutes.ToString();
                                                // The interval inputs are shown only for send type
                                                // 1; other types leave the div as it was.
                                                divSendingTime.Visible = true;
                                            }
                                            #region load roles
                                            // Roles already attached to this record feed the roles
                                            // grid and are taken out of the role dropdown.
                                            var rolesDataSet = LanraVexNews.Events.EventsDataDB.GetPostSettingsRoles(epsId);

                                            // Header texts of both grids are translated from the
                                            // resource file before they are bound.
                                            GridViewHelper.LocalizeHeaderColumns(gvSendToRoles, base.LocalResourceFile);
                                            GridViewHelper.LocalizeHeaderColumns(gvSendToUsers, base.LocalResourceFile);
                                            gvSendToRoles.DataSource = rolesDataSet;
                                            gvSendToRoles.DataBind();

                                            // Each role already attached is removed from
                                            // ddlSendToDNNRole, so the dropdown no longer offers
                                            // it. Remove matches an item with equal Value and
                                            // Text, and the FindByValue test skips roles that are
                                            // not in the list.
                                            foreach (DataRow row in rolesDataSet.Tables[0].Rows)
                                            {
                                                if (ddlSendToDNNRole.Items.FindByValue(row["RoleId"].ToString()) != null)
                                                {
                                                    ddlSendToDNNRole.Items.Remove(new ListItem(row["RoleName"].ToString(), row["RoleId"].ToString()));
                                                }
                                            }
                                            // The DataSet is disposed only after DataBind and the
                                            // loop above have read its rows.
                                            rolesDataSet.Dispose();
                                            #endregion
                                            // Users attached to the record are bound to the users
                                            // grid straight from the data call.
                                            gvSendToUsers.DataSource = LanraVexNews.Events.EventsDataDB.GetPostSettingsUsers(epsId);
                                            gvSendToUsers.DataBind();

                                            // The submit button is relabelled, because the form
                                            // now edits an existing record instead of adding one.
                                            btnAddPostSettings.Text = Localization.GetString("btnEditPostSettings.Text", this.LocalResourceFile);
                                        }
                                    }
                                }
                                break;

                            // Same steps as addPostSettings, but with reminder texts, the reminder
                            // link in the breadcrumb and InitializePostSettings(1). This case has
                            // no braces, so its locals share the switch's scope.
                            case "addRemindersPostSettings":

                                if (ModuleSettings() != null && (UserPermissions().AddArticleToAll || permissionsController.HasUserEditPermissionsByArticleID(PortalId, ModuleId, UserId, articleId, UserPermissions().AddEditCategories, (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)), ModuleSettings().UserCanEditOnlyTheirArticles, ModuleSettings().PermissionsPMSource)))
                                {
                                    if (articleId != 0)
                                    {
                                        SetControlTitle(Localization.GetString("addRemindersPostSettings.text", LocalResourceFile));

                                        LoadEventArticle(articleId, recurringId);

                                        string AttendeesFor = "<a href=\""
                                          + UrlResolve.GetUrl(TabId, ModuleId, "return", NewsPortalSettings().UseAdminNoSkinUrl, new List<string>() { ArticleFilter, "causalcommand=registerEvent" })
                                            + "\"><span class=\"AttendeesBack\">[" + Localization.GetString("goBack.text", LocalResourceFile) + "]</span></a><br /> <span class=\"AddUserForTheEvent\"><a href=\""
                                                    + CreateLinkForSendReminders(articleId, recurringId)
                                                    + "\"><span class=\"AttendeesBack\">["
                                                    + Localization.GetString("send.reminders.text", LocalResourceFile)
                                                    + " <span class=\"AttendeesEventName\"> '"
                                                    + HttpUtility.HtmlEncode(openedArticle.Title)
                                                    + "'</span></span></a></span>";
                                        SetBreadCrumbs(AttendeesFor);
                                    }
                                    else
                                    {
                                        // Without a selected event, the title key is looked up, as
                                        // in addPostSettings.
                                        SetControlTitle(Localization.GetString(StringResources.StringLookup.XTeXSOS9RL(2940), LocalResourceFile));
                                    }

                                    pnlAddPostSettings.Visible = true;
                                    // Argument 1 prepares the add form for reminders.
                                    InitializePostSettings(1);
                                }
                                else
                                {
                                    CanAccess = false;
                                    return;
                                }

                                break;

                            default:
                                {
                                    // Commands compared with looked-up strings are handled here by
                                    // if/else, since those strings are not constants and cannot be
                                    // case labels.
                                    string command = QueryParams["causalcommand"];
                                    if (command == StringResources.StringLookup.XTeXSOS9RL(864))
                                    {
                                        // This branch fills the portal-wide email and post
                                        // settings form from NewsPortalSettings(); it does not
                                        // need a selected event.
                                        if (ModuleSettings() != null && (UserPermissions().AddArticleToAll || permissionsController.HasUserEditPermissionsByArticleID(PortalId, ModuleId, UserId, articleId, UserPermissions().AddEditCategories, (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)), ModuleSettings().UserCanEditOnlyTheirArticles, ModuleSettings().PermissionsPMSource)))
                                        {
                                            pnlPostSettings.Visible = true;
                                            pnlEmailSettings.Visible = true;
                                            pnlListOfEventsWithEnabledRegistration.Visible = false;
                                            // Must run before the category loop below, which looks
                                            // up dropdowns inside pnlDinamicTreeView by ID.
                                            LoadCategoryTreeMode(PortalId);
                                            BindEmailTemplateThemes();

                                            cbEnableLogFile.Checked = NewsPortalSettings().CreatePostLogFile;

                                            // Each text box below shows the stored setting, or a
                                            // default when the stored value is null or empty: the
                                            // portal name, the host email, or a looked-up default
                                            // subject.
                                            if (string.IsNullOrEmpty(NewsPortalSettings().DefaultPostFromName))
                                            {
                                                tbxDefaultFromName.Text = PortalSettings.PortalName;
                                            }
                                            else
                                            {
                                                tbxDefaultFromName.Text = NewsPortalSettings().DefaultPostFromName;
                                            }

                                            if (string.IsNullOrEmpty(NewsPortalSettings().DefaultPostFromMail))
                                            {
                                                // An unset sender address falls back to the host
                                                // email configured in DotNetNuke.
                                                tbxDefaultFromMail.Text = DotNetNuke.Entities.Host.Host.HostEmail;
                                            }
                                            else
                                            {
                                                tbxDefaultFromMail.Text = NewsPortalSettings().DefaultPostFromMail;
                                            }

                                            if (string.IsNullOrEmpty(NewsPortalSettings().DefaultReplyTo))
                                            {
                                                // The reply-to address uses the same host email
                                                // fallback.
                                                tbxDefaultReplyTo.Text = DotNetNuke.Entities.Host.Host.HostEmail;
                                            }
                                            else
                                            {
                                                tbxDefaultReplyTo.Text = NewsPortalSettings().DefaultReplyTo;
                                            }

                                            // Each of the eight mail subjects below follows the
                                            // same pattern: stored value if set, otherwise a
                                            // looked-up default string.
                                            if (string.IsNullOrEmpty(NewsPortalSettings().SubjectApprovalNeeded))
                                            {
                                                tbxapprovalNeededMailSubject.Text = StringResources.StringLookup.XTeXSOS9RL(3006);
                                            }
                                            else
                                            {
                                                tbxapprovalNeededMailSubject.Text = NewsPortalSettings().SubjectApprovalNeeded;
                                            }

                                            if (string.IsNullOrEmpty(NewsPortalSettings().SubjectEventRegistration))
                                            {
                                                tbxnewEventRegistrationMailSubject.Text = StringResources.StringLookup.XTeXSOS9RL(3410);
                                            }
                                            else
                                            {
                                                tbxnewEventRegistrationMailSubject.Text = NewsPortalSettings().SubjectEventRegistration;
                                            }

                                            if (string.IsNullOrEmpty(NewsPortalSettings().SubjectVerify))
                                            {
                                                tbxverifyingRegistrationForUnregisteredUsersMailSubject.Text = StringResources.StringLookup.XTeXSOS9RL(3894);
                                            }
                                            else
                                            {
                                                tbxverifyingRegistrationForUnregisteredUsersMailSubject.Text = NewsPortalSettings().SubjectVerify;
                                            }

                                            if (string.IsNullOrEmpty(NewsPortalSettings().SubjectAwaitingApproval))
                                            {
                                                tbxAwaitingRegistrationApprovalMailSubject.Text = StringResources.StringLookup.XTeXSOS9RL(4052);
                                            }
                                            else
                                            {
                                                tbxAwaitingRegistrationApprovalMailSubject.Text = NewsPortalSettings().SubjectAwaitingApproval;
                                            }

                                            if (string.IsNullOrEmpty(NewsPortalSettings().SubjectReject))
                                            {
                                                tbxrejectRegistrationMailSubject.Text = StringResources.StringLookup.XTeXSOS9RL(4216);
                                            }
                                            else
                                            {
                                                tbxrejectRegistrationMailSubject.Text = NewsPortalSettings().SubjectReject;
                                            }

                                            if (string.IsNullOrEmpty(NewsPortalSettings().SubjectConfirm))
                                            {
                                                tbxconfirmRegistrationMailSubject.Text = StringResources.StringLookup.XTeXSOS9RL(4358);
                                            }
                                            else
                                            {
                                                tbxconfirmRegistrationMailSubject.Text = NewsPortalSettings().SubjectConfirm;
                                            }

                                            if (string.IsNullOrEmpty(NewsPortalSettings().SubjectPaymentRequest))
                                            {
                                                tbxpaymentRequestMailSubject.Text = StringResources.StringLookup.XTeXSOS9RL(4574);
                                            }
                                            else
                                            {
                                                tbxpaymentRequestMailSubject.Text = NewsPortalSettings().SubjectPaymentRequest;
                                            }

                                            if (string.IsNullOrEmpty(NewsPortalSettings().SubjectUnregisterNotification))
                                            {
                                                tbxUnregisterNotificationMailSubject.Text = StringResources.StringLookup.XTeXSOS9RL(4776);
                                            }
                                            else
                                            {
                                                tbxUnregisterNotificationMailSubject.Text = NewsPortalSettings().SubjectUnregisterNotification;
                                            }

                                            // Template bodies are copied as they are, with no
                                            // default, so an unset template shows an empty box.
                                            tbxapprovalNeededEmailTemplateContent.Text = NewsPortalSettings().TemplateApprovalNeeded;
                                            tbxnewEventRegistrationEmailTemplateContent.Text = NewsPortalSettings().TemplateEventRegistration;
                                            tbxverifyingRegistrationForUnregisteredUsersEmailTemplateContent.Text = NewsPortalSettings().TemplateVerify;
                                            tbxAwaitingRegistrationApprovalEmailTemplateContent.Text = NewsPortalSettings().TemplateAwaitingApproval;
                                            tbxrejectRegistrationEmailTemplateContent.Text = NewsPortalSettings().TemplateReject;
                                            tbxconfirmRegistrationEmailTemplateContent.Text = NewsPortalSettings().TemplateConfirm;
                                            tbxpaymentRequestTemplateContent.Text = NewsPortalSettings().TemplatePaymentRequest;
                                            tbxUnregisterNotificationTemplateContent.Text = NewsPortalSettings().TemplateUnregisterNotification;

                                            // Binds category items to the default-location
                                            // dropdown, with text and value field names taken from
                                            // looked-up strings.
                                            ddlDefaultWhereToOpenContent.DataSource = CategoryItems;
                                            ddlDefaultWhereToOpenContent.DataTextField = StringResources.StringLookup.XTeXSOS9RL(4994);
                                            ddlDefaultWhereToOpenContent.DataValueField = StringResources.StringLookup.XTeXSOS9RL(5006);
                                            ddlDefaultWhereToOpenContent.DataBind();
                                            // The stored default is selected only if an item
                                            // carries that value; otherwise the first bound item
                                            // stays selected.
                                            if (ddlDefaultWhereToOpenContent.Items.FindByValue(NewsPortalSettings().EventPostWhereToOpen) != null)
                                            {
                                                ddlDefaultWhereToOpenContent.SelectedValue = NewsPortalSettings().EventPostWhereToOpen;
                                            }

                                            // For each stored category row, the matching dropdown
                                            // is found by an ID built from looked-up parts, the
                                            // ModuleId and a column of the row; the row's value is
                                            // selected only when both the dropdown and the value
                                            // exist, so rows without a match are skipped.
                                            var categoriesDataSet = LanraVexNews.Events.EventsDataDB.GetPortalPostCategories(PortalId);
                                            foreach (DataRow row in categoriesDataSet.Tables[0].Rows)
                                            {
                                                var categoryDropDown = pnlDinamicTreeView.FindControl(StringResources.StringLookup.XTeXSOS9RL(5020) + ModuleId + StringResources.StringLookup.XTeXSOS9RL(5030) + row[StringResources.StringLookup.XTeXSOS9RL(5046)].ToString()) as DropDownList;
                                                if (categoryDropDown != null && categoryDropDown.Items.FindByValue(row[StringResources.StringLookup.XTeXSOS9RL(5070)].ToString()) != null)
                                                {
                                                    categoryDropDown.SelectedValue = row[StringResources.StringLookup.XTeXSOS9RL(5070)].ToString();
                                                }
                                            }
                                            // Disposed after the loop, since nothing else reads
                                            // these rows.
                                            categoriesDataSet.Dispose();

                                            // Four registration option checkboxes are set directly
                                            // from the portal settings.
                                            cbEventRegistrationEnableCaptcha.Checked = NewsPortalSettings().EventRegistrationEnableCaptcha;
                                            cbDoubleOptInUserVerification.Checked = NewsPortalSettings().DoubleOptInUserVerification;
                                            cbEventRegistrationTermsAndConditionsAgreement.Checked = NewsPortalSettings().EventRegistrationTermsAndConditionsAgreement;
                                            cbEventRegistrationEmailUseAgreement.Checked = NewsPortalSettings().EventRegistrationEmailUseAgreement;
                                        }
                                        else
                                        {
                                            // Permission failure for the email settings form.
                                            CanAccess = false;
                                            return;
                                        }
                                    }
                                    else if (command == StringResources.StringLookup.XTeXSOS9RL(960))
                                    {
                                        if (ModuleSettings() != null && (UserPermissions().AddArticleToAll || permissionsController.HasUserEditPermissionsByArticleID(PortalId, ModuleId, UserId, articleId, UserPermissions().AddEditCategories, (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)), ModuleSettings().UserCanEditOnlyTheirArticles, ModuleSettings().PermissionsPMSource)))
                                        {
                                            if (articleId != 0)
                                            {
                                                // The title key is looked up, and the breadcrumb
                                                // below links to the event's reminder page.
                                                SetControlTitle(Localization.GetString(StringResources.StringLookup.XTeXSOS9RL(5338), LocalResourceFile));

                                                LoadEventArticle(articleId, recurringId);

                                                string AttendeesFor = "<a href=\""
                                                    + UrlResolve.GetUrl(TabId, ModuleId, "return", NewsPortalSettings().UseAdminNoSkinUrl, new List<string>() { ArticleFilter, "causalcommand=registerEvent" })
                                                    + "\"><span class=\"AttendeesBack\">[" + Localization.GetString("goBack.text", LocalResourceFile) + "]</span></a><br /> <span class=\"AddUserForTheEvent\"><a href=\""
                                                    + CreateLinkForSendReminders(articleId, recurringId)
                                                    + "\"><span class=\"AttendeesBack\">["
                                                    + Localization.GetString("send.reminders.text", LocalResourceFile)
                                                    + " <span class=\"AttendeesEventName\"> '"
                                                    + HttpUtility.HtmlEncode(openedArticle.Title)
                                                    + "'</span></span></a></span>";
                                                SetBreadCrumbs(AttendeesFor);
                                            }
                                            else
                                            {
                                                // Without a selected event, only a looked-up title
                                                // is set.
                                                SetControlTitle(Localization.GetString(StringResources.StringLookup.XTeXSOS9RL(5388), LocalResourceFile));
                                            }

                                            // The reminder list view is set up first; a loaded
                                            // record below replaces it with the edit form.
                                            InitializePostSettingsView(1);
                                        }
                                        else
                                        {
                                            CanAccess = false;
                                            return;
                                        }

                                        // Reached only when the permission check passed; loads the
                                        // record named by EditEventPostSettingsID into the form,
                                        // exactly as in editPostSettings.
                                        var epsId = 0;
                                        if (QueryParams.ContainsKey("EditEventPostSettingsID") && int.TryParse(QueryParams["EditEventPostSettingsID"], out epsId))
                                        {
                                            var epSettings = LanraVexNews.Events.EventsDataDB.GetEventPostSettings(epsId);
                                            if (epSettings != null)
                                            {
                                                pnlPostSettings.Visible = true;
                                                pnlAddPostSettings.Visible = true;
                                                pnlPostSettingsList.Visible = false;

                                                LoadRoleAndThemeLists();

                                                tbxEventPostName.Text = epSettings.Name;
                                                cbSendToEventAtendees.Checked = epSettings.SendToEventAtendees;
                                                cblblPostSettingsActive.Checked = epSettings.Active;
                                                tbxMailSubject.Text = epSettings.EmailSubject;
                                                tbxEmailTemplateContent.Text = epSettings.Template;

                                                if (rblSendingTime.Items.FindByValue(epSettings.SendType.ToString()) != null)
                                                {
                                                    rblSendingTime.SelectedValue = epSettings.SendType.ToString();
                                                }

                                                if (epSettings.SendType == 1)
                                                {
                                                    // A null interval again falls back to 7200 minutes,
                                                    // which is 5 days, 0 hours and 0 minutes in the
                                                    // three boxes.
                                                    TimeSpan t = TimeSpan.FromMinutes(epSettings.SendIntervalValue ?? 7200);
                                                    tbxSendingTimeDays.Text = t.Days.ToString();
                                                    tbxSendingTimeHours.Text = t.Hours.ToString();
                                                    tbxSendingTimeMinutes.Text = t.Minutes.ToString();
                                                    divSendingTime.Visible = true;
                                                }
                                                #region load roles
                                                var rolesDataSet = LanraVexNews.Events.EventsDataDB.GetPostSettingsRoles(epsId);

                                                GridViewHelper.LocalizeHeaderColumns(gvSendToRoles, base.LocalResourceFile);
                                                GridViewHelper.LocalizeHeaderColumns(gvSendToUsers, base.LocalResourceFile);
                                                gvSendToRoles.DataSource = rolesDataSet;
                                                gvSendToRoles.DataBind();

                                                foreach (DataRow row in rolesDataSet.Tables[0].Rows)
                                                {
                                                    // Roles already on the record are taken out of the
                                                    // dropdown by matching both value and text.
                                                    if (ddlSendToDNNRole.Items.FindByValue(row["RoleId"].ToString()) != null)
                                                    {
                                                        ddlSendToDNNRole.Items.Remove(new ListItem(row["RoleName"].ToString(), row["RoleId"].ToString()));
                                                    }
                                                }
                                                // Disposed after binding and the loop have read it.
                                                rolesDataSet.Dispose();
                                                #endregion
                                                gvSendToUsers.DataSource = LanraVexNews.Events.EventsDataDB.GetPostSettingsUsers(epsId);
                                                gvSendToUsers.DataBind();

                                                // The button label switches to the edit text.
                                                btnAddPostSettings.Text = Localization.GetString("btnEditPostSettings.Text", this.LocalResourceFile);
                                            }
                                        }
                                    }
                                    else if (command != StringResources.StringLookup.XTeXSOS9RL(690))
                                    {
                                        pnlListOfEventsWithEnabledRegistration.Visible = false;
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        switch (QueryParams["causalcommand"])
                        {
                            // On a postback, the attendee data is loaded again after the same ID
                            // and permission checks, so it is available again in this request; no
                            // title or breadcrumb is rebuilt.
                            case "editUser":
                                {
                                    // Returns without denying access when the event or attendee ID
                                    // is missing, as in the first-request branch.
                                    if (articleId == 0 || eventUserId == 0)
                                    {
                                        return;
                                    }

                                    #region check user permisions
                                    if (ModuleSettings() != null && (UserPermissions().AddArticleToAll || permissionsController.HasUserEditPermissionsByArticleID(PortalId, ModuleId, UserId, articleId, UserPermissions().AddEditCategories, (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)), ModuleSettings().UserCanEditOnlyTheirArticles, ModuleSettings().PermissionsPMSource)))
                                    #endregion
                                    {
                                        // Loads the data only; unlike the first request, nothing
                                        // here checks whether currentEventUser was found.
                                        LoadRegistrationUserData(articleId, recurringId, eventUserId, eventUserItemId);
                                    }
                                    else
                                    {
                                        CanAccess = false;
                                        return;
                                    }
                                }
                                break;

                            // On postbacks the invitation and reminder views only get their title
                            // set and their view initialized again; there is no permission check
                            // or article load in these cases.
                            case "sendInvitations":
                                {
                                    if (articleId != 0)
                                    {
                                        SetControlTitle(Localization.GetString("sendInvitations.text", LocalResourceFile));
                                    }
                                    else
                                    {
                                        SetControlTitle(Localization.GetString("number.of.invitations.sent", LocalResourceFile));
                                    }
                                    // Same view argument as on the first request: 0 for
                                    // invitations.
                                    InitializePostSettingsView(0);
                                }
                                break;

                            case "sendReminders":
                                {
                                    if (articleId != 0)
                                    {
                                        SetControlTitle(Localization.GetString("sendReminders.text", LocalResourceFile));
                                    }
                                    else
                                    {
                                        SetControlTitle(Localization.GetString("number.of.reminders.sent", LocalResourceFile));
                                    }
                                    // Argument 1 for reminders, matching the first-request branch.
                                    InitializePostSettingsView(1);
                                }
                                break;

                            // The add form is shown and initialized again on each postback, and
                            // the grid headers are translated again after initialization.
                            case "addPostSettings":
                                {
                                    if (articleId != 0)
                                    {
                                        SetControlTitle(Localization.GetString("addPostSettings.text", LocalResourceFile));
                                    }
                                    else
                                    {
                                        SetControlTitle(Localization.GetString(StringResources.StringLookup.XTeXSOS9RL(2818), LocalResourceFile));
                                    }
                                    pnlAddPostSettings.Visible = true;
                                    InitializePostSettings(0);
                                    // Headers are localized after InitializePostSettings, as the
                                    // first-request branch does when loading a stored record.
                                    GridViewHelper.LocalizeHeaderColumns(gvSendToRoles, base.LocalResourceFile);
                                    GridViewHelper.LocalizeHeaderColumns(gvSendToUsers, base.LocalResourceFile);
                                }
                                break;

                            // Same as addPostSettings on postback, but with reminder texts and
                            // argument 1.
                            case "addRemindersPostSettings":
                                {
                                    if (articleId != 0)
                                    {
                                        SetControlTitle(Localization.GetString("addRemindersPostSettings.text", LocalResourceFile));
                                    }
                                    else
                                    {
                                        SetControlTitle(Localization.GetString(StringResources.StringLookup.XTeXSOS9RL(2940), LocalResourceFile));
                                    }
                                    pnlAddPostSettings.Visible = true;
                                    InitializePostSettings(1);
                                    GridViewHelper.LocalizeHeaderColumns(gvSendToRoles, base.LocalResourceFile);
                                    GridViewHelper.LocalizeHeaderColumns(gvSendToUsers, base.LocalResourceFile);
                                }
                                break;

                            default:
                                {
                                    // Only the email settings command is handled on postback: the
                                    // panels are shown again and LoadCategoryTreeMode runs again,
                                    // so what it builds inside the page is present once more for
                                    // this request.
                                    if (QueryParams["causalcommand"] == StringResources.StringLookup.XTeXSOS9RL(864))
                                    {
                                        pnlPostSettings.Visible = true;
                                        pnlEmailSettings.Visible = true;
                                        pnlListOfEventsWithEnabledRegistration.Visible = false;
                                        LoadCategoryTreeMode(PortalId);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Catches anything thrown in either branch that was not handled by an inner catch,
                // logs it with the current user and portal, and lets the page continue.
                DataAccess.LogException(exc, "ERROR invalid params", UserId, PortalSettings);
            }
        }
    }
}
