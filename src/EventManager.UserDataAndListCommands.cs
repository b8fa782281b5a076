/*
 * Handles several admin postbacks for event articles: editing one attendee's registration, setting
 * up the article grid's query, opening the registration screen from a grid row, loading e-mail
 * templates and bulk-deleting rows from the grid footer. The registration edit reads the shared
 * fields finalArticleID, finalRecurringId, finalRegistrationID and finalUserId to find the event,
 * the attendee and the registration row. It runs every check first, and each failed check shows a
 * message and returns before anything is written. Only then does it save, in order: the
 * registration, the attendee, the custom fields, the payment amounts, and last the payment status
 * with its mails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using LanraVexnewsUtilities;
using DotNetNuke.Framework;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews.Events;
using EvriRen.Modules.LanraVexNews.CustomFields;
using DotNetNuke.Entities.Users;
using DotNetNuke.Instrumentation;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Portals;
using DotNetNuke.UI.Modules;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.FileSystem;
using EvriRen.Modules.LanraVexNews.LinkManager;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : AdminModuleBase
    {
        #region Fields

        /// <summary>
        /// Key of the attendee (event user) record that the edit form works on. It starts at 0, and
        /// the update handler uses it to load the attendee, to find the registration row and as the
        /// EventUserID it saves.
        /// </summary>
        private int finalRegistrationID = 0;
        
        #endregion

                /// <summary>
                /// Checks, then saves an attendee's edited registration. Every failure path sets
                /// lblregistrationUserDataUpdateInfo with the special results style and returns.
                /// The success style and text are set only when the method reaches its last lines.
                /// The one quiet exit is a missing registration row, which returns with no message.
                /// </summary>
                protected void btnUpdateUserData_Click(object sender, EventArgs e)
        {
            // The permission check comes before any database read, so a user without event
            // registration rights never triggers the lookups.
            if(!UserPermissions().EventRegistration)
            {
                lblregistrationUserDataUpdateInfo.CssClass = CommonCssControlNames.ResultsTextSpecial;
                lblregistrationUserDataUpdateInfo.Text = Localization.GetString(GeneralLocalization.Security, LocalResourceFile);
                return;
            }

            // Both records are loaded before either is checked. A missing attendee is reported
            // before a missing event, so when both are absent the user sees only the
            // not-registered message.
            ArticleEventShortData eventData = EventsDataDB.GetArticleEventViewData(finalArticleID, finalRecurringId, string.Empty);
            EventUser eventUser = EventsDataDB.GetEventUser(finalRegistrationID);

            if (eventUser == null)
            {
                lblregistrationUserDataUpdateInfo.CssClass = CommonCssControlNames.ResultsTextSpecial;
                lblregistrationUserDataUpdateInfo.Text = Localization.GetString(GeneralLocalization.UserNotRegisteredError, LocalResourceFile);
                return;
            }

            if (eventData == null)
            {
                lblregistrationUserDataUpdateInfo.CssClass = CommonCssControlNames.ResultsTextSpecial;
                lblregistrationUserDataUpdateInfo.Text = Localization.GetString(GeneralLocalization.EventNotExist, LocalResourceFile);
                return;
            }

            // The contact data is checked, and saved below, for an attendee without an account.
            if (finalUserId == -1)
            {
                if (string.IsNullOrEmpty(tbxFirstName.Text.Trim()))
                {
                    lblregistrationUserDataUpdateInfo.CssClass = CommonCssControlNames.ResultsTextSpecial;
                    lblregistrationUserDataUpdateInfo.Text = Localization.GetString(GeneralLocalization.TypeFirstName, LocalResourceFile);
                    return;
                }
                if (string.IsNullOrEmpty(tbxLastName.Text.Trim()))
                {
                    lblregistrationUserDataUpdateInfo.CssClass = CommonCssControlNames.ResultsTextSpecial;
                    lblregistrationUserDataUpdateInfo.Text = Localization.GetString(GeneralLocalization.TypeLastName, LocalResourceFile);
                    return;
                }
                // Three tests in order: blank after trimming, no "@" in the raw text, or a failed
                // StringHelpers.IsValidEmail on the trimmed value. Any one of them shows the same
                // type-email message.
                if (string.IsNullOrEmpty(tbxEmail.Text.Trim()) || 
                    !tbxEmail.Text.Contains("@") ||
                    !StringHelpers.IsValidEmail(tbxEmail.Text.Trim()))
                {
                    lblregistrationUserDataUpdateInfo.CssClass = CommonCssControlNames.ResultsTextSpecial;
                    lblregistrationUserDataUpdateInfo.Text = Localization.GetString(GeneralLocalization.TypeEmail, LocalResourceFile);
                    return;
                }
            }

            // The ticket count defaults to 1 but is always replaced by the parsed text. With no
            // minimum set for the event, any value that parses as a short is accepted, including 0
            // or a negative number. With a minimum, the value must also fall in range.
            short numberOfTickets = 1;
            if (!eventData.EventRegisterMinTickets.HasValue)
            {
                if(!short.TryParse(tbxNumberOfTickets.Text, out numberOfTickets))
                {
                    lblregistrationUserDataUpdateInfo.CssClass = CommonCssControlNames.ResultsTextSpecial;
                    lblregistrationUserDataUpdateInfo.Text = Localization.GetString(GeneralLocalization.NoOfTixWrong, LocalResourceFile);
                    return;
                }
            }
            else if (short.TryParse(tbxNumberOfTickets.Text, out numberOfTickets))
            {
                // Example: min 2 and max 5, then "3" passes and "6" fails on the second test. The
                // maximum test is a lifted nullable comparison, so when EventRegisterMaxTickets is
                // null, numberOfTickets <= null is false and every count is rejected.
                if(numberOfTickets < eventData.EventRegisterMinTickets ||
                    !(numberOfTickets <= eventData.EventRegisterMaxTickets))
                {
                    lblregistrationUserDataUpdateInfo.CssClass = CommonCssControlNames.ResultsTextSpecial;
                    // The message is built by concatenation: the exceeded text, the minimum, the
                    // range text, the maximum and a full stop, so with min 2 and max 5 it ends in
                    // "2", the range text, "5.".
                    lblregistrationUserDataUpdateInfo.Text = Localization.GetString(GeneralLocalization.NoOfTixExceeded, LocalResourceFile) +
                        eventData.EventRegisterMinTickets + Localization.GetString(GeneralLocalization.Range, LocalResourceFile) +
                        eventData.EventRegisterMaxTickets + ".";
                    return;
                }
            }
            else
            {
                // When a minimum exists but the text is not a number, the range message is shown
                // rather than the wrong-number message used above.
                lblregistrationUserDataUpdateInfo.CssClass = CommonCssControlNames.ResultsTextSpecial;
                lblregistrationUserDataUpdateInfo.Text = Localization.GetString(GeneralLocalization.NoOfTixExceeded, LocalResourceFile) +
                        eventData.EventRegisterMinTickets + Localization.GetString(GeneralLocalization.Range, LocalResourceFile) +
                        eventData.EventRegisterMaxTickets + ".";
                return; 
            }

                // Custom fields are checked only when the event has a registration template. The
                // validator gets the placeholder, the upload state from hfUploadFieldState and
                // finalUserId, and its Info text becomes the label message on failure.
                if (eventData.RegistrationCFtemplateID.HasValue)
                {
                    CustomFields.Validate cfValidate = new CustomFields.Validate(PortalSettings, UserPermissions(), ModuleSettings(), phCustomFields, customFieldsData, true, hfUploadFieldState.Value,
                        eventData.RegistrationCFtemplateID.Value, finalUserId, CommonCssControlNames.EventRegistrationCustomFields);

                    if (!cfValidate.IsValid)
                    {
                        lblregistrationUserDataUpdateInfo.CssClass = CommonCssControlNames.ResultsTextSpecial;
                        lblregistrationUserDataUpdateInfo.Text = cfValidate.Info;
                        return;
                    }
                }
                
                // Name and e-mail are copied from the form only when the stored attendee has no
                // DNN user ID. The blank-field checks above depend on finalUserId == -1 instead,
                // which is a separate condition.
                if (!eventUser.DNNUserID.HasValue)
                {
                    eventUser.FirstName = tbxFirstName.Text.Trim();
                    eventUser.LastName = tbxLastName.Text.Trim();
                    eventUser.Email = tbxEmail.Text.Trim();
                }

                EventUserItem updatedEvent = new EventUserItem();
                updatedEvent.ArticleID = finalArticleID;
                updatedEvent.RecurringID = finalRecurringId;
                updatedEvent.EventUserID = finalRegistrationID;
                updatedEvent.NumberOfTickets = numberOfTickets;
                // The message is trimmed, then the non-greedy pattern removes each "<...>" tag,
                // and the rest is HTML-encoded. Example: "Hi <b>there</b> & bye" becomes "Hi there
                // &amp; bye". The dot does not match a newline, so a tag split across lines is not
                // removed; it is encoded instead.
                updatedEvent.Message = System.Web.HttpUtility.HtmlEncode(Regex.Replace(tbxMessage.Text.Trim(), "<.*?>", String.Empty));

                // Only events of type 1 take the going or not-going choice from ddlIsUserGoing,
                // and the selected value must parse as a byte. Every other type stores status 1.
                if (eventData.EventType == 1)
                    updatedEvent.UserStatus = Convert.ToByte(ddlIsUserGoing.SelectedValue);
                else
                    updatedEvent.UserStatus = 1;

            // A registration ID below 1 means no row links this attendee to the event or
            // occurrence. The handler stops here before any save, and it shows no message.
            int registrationID = EventsDataDB.GetRegistredUserToEventItemID(finalArticleID, finalRecurringId, finalRegistrationID);
            if(registrationID < 1)
                return;

            // paymentDetail only receives the TryParse output. The amounts are parsed again from
            // the text boxes when they are saved.
            bool updatePaymentDetails = false;
            decimal paymentDetail; 

            // if payment is enabled at portal and payment is enabled for the current event
            if (NewsPortalSettings().PaymentEnabled && eventData.PaymentEnabled)
            {
                // if the following elements are in the page and are visible then update the payment details xml structure
                if (NewsPortalSettings().PaymentEnabled && eventData.PaymentEnabled &&
                    tblEditPaymentData.Visible && trTaxValue.Visible && trEditSubtotal.Visible)
                {
                    // The four amounts are tested in order: discount, subtotal, tax, estimated
                    // total. The first one that fails to parse marks its own validator invalid and
                    // returns, so the page shows that validator's message and nothing has been
                    // saved. Parsing uses the current culture, the same as the decimal.Parse calls
                    // further down.
                    if (!decimal.TryParse(tbDiscount.Text, out paymentDetail))
                    {
                        cvDiscount.IsValid = false;
                        return;
                    }
                    if (!decimal.TryParse(tbEditSubtotal.Text, out paymentDetail))
                    {
                        cvEditSubtotal.IsValid = false;
                        return;
                    }
                    if (!decimal.TryParse(tbTaxValue.Text, out paymentDetail))
                    {
                        cvTaxValue.IsValid = false;
                        return;
                    }
                    if (!decimal.TryParse(tbEstimatedTotal.Text, out paymentDetail))
                    {
                        cvEstimatedTotal.IsValid = false;
                        return;
                    }

                    updatePaymentDetails = true;
                }
            }

            // The registration row and the attendee are saved only after every check above has
            // passed, so a rejected amount leaves both unchanged.
            EventsDataDB.UpdateRegisterUserToEvent(updatedEvent);
            EventsDataDB.UpdateEventUser(eventUser);

            // Custom field values are stored against the registration row ID, not the attendee ID.
            if (registrationID > 0)
                if (eventData.RegistrationCFtemplateID.HasValue)
                    SaveRegistrationCustomFields(customFieldsData, registrationID, eventData.RegistrationCFtemplateID.Value);

            if (updatePaymentDetails)
            {
                // Each amount is rounded to two places, half away from zero (12.345 becomes 12.35,
                // 12.344 becomes 12.34, -0.005 becomes -0.01). The rounded values go both into the
                // EventPayment properties and into the matching elements under payment_data in the
                // payment XML.
                EventPayment eventPayment = EventsDataDB.GetEventPayment(registrationID);

                XDocument paymentStructure = eventPayment.PaymentXML;
                // The stored XML must hold payment_data/subtotal, discount, tax_value and
                // estimated_total under its root. XPathSelectElement returns null for a missing
                // element, and setting Value on it then throws.
                XElement subElement = paymentStructure.Root.XPathSelectElement("payment_data/subtotal");

                eventPayment.Discount = Math.Round(decimal.Parse(tbDiscount.Text), 2, MidpointRounding.AwayFromZero);
                eventPayment.EstimatedTotal = Math.Round(decimal.Parse(tbEstimatedTotal.Text), 2, MidpointRounding.AwayFromZero);
                eventPayment.SubTotal = Math.Round(decimal.Parse(tbEditSubtotal.Text), 2, MidpointRounding.AwayFromZero);
                eventPayment.TaxValue = Math.Round(decimal.Parse(tbTaxValue.Text), 2, MidpointRounding.AwayFromZero);
                // Invariant culture keeps "." as the decimal separator in the XML whatever the
                // page culture, for example 12.35 rather than 12,35.
                subElement.Value = eventPayment.SubTotal.ToString(System.Globalization.CultureInfo.InvariantCulture);
                paymentStructure.Root.XPathSelectElement("payment_data/discount").Value = eventPayment.Discount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                paymentStructure.Root.XPathSelectElement("payment_data/tax_value").Value = eventPayment.TaxValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                paymentStructure.Root.XPathSelectElement("payment_data/estimated_total").Value = eventPayment.EstimatedTotal.ToString(System.Globalization.CultureInfo.InvariantCulture);
                eventPayment.PaymentXML = paymentStructure;
                EventsDataDB.UpdateEventUserPaymentDetails(eventPayment);
            }

            // The status is set and its mails are sent once the registration and its amounts are saved, so the mails carry them.
            if (NewsPortalSettings().PaymentEnabled && eventData.PaymentEnabled)
            {
                // Completed sends both the confirmation mail and the registration mail, while
                // pending-offline and refunded send only the registration mail. In each case the
                // mails go out only if the status update returns true and the payment record can
                // be read back. Any other dropdown value leaves the status as it is.
                if (ddlUserPaymentStatus.SelectedValue == UserPaymentStatusCompleted)
                {
                    if (EventsDataDB.UpdatePaymentStatusByRegistrationID(registrationID, payment_status.Completed))
                    {
                        EventPayment eventPayment = EventsDataDB.GetEventPayment(registrationID);
                        if (eventPayment != null)
                        {
                            EmailNotifications emailNotif = new EmailNotifications(PortalSettings, registrationID, NotificationContentType.EventRegistraion);
                            emailNotif.SendConfirm(eventPayment);
                            emailNotif.SendEventRegistration(eventPayment, payment_status.Completed);
                        }
                    }
                }
                else if (ddlUserPaymentStatus.SelectedValue == UserPaymentStatusPendingOffline)
                {
                    if (EventsDataDB.UpdatePaymentStatusByRegistrationID(registrationID, payment_status.PendingOffline))
                    {
                        EventPayment eventPayment = EventsDataDB.GetEventPayment(registrationID);
                        if (eventPayment != null)
                        {
                            EmailNotifications emailNotif = new EmailNotifications(PortalSettings, registrationID, NotificationContentType.EventRegistraion);
                            emailNotif.SendEventRegistration(eventPayment, payment_status.PendingOffline);
                        }
                    }
                }
                else if (ddlUserPaymentStatus.SelectedValue == UserPaymentStatusRefunded)
                {
                    if (EventsDataDB.UpdatePaymentStatusByRegistrationID(registrationID, payment_status.Refunded))
                    {
                        EventPayment eventPayment = EventsDataDB.GetEventPayment(registrationID);
                        if (eventPayment != null)
                        {
                            EmailNotifications emailNotif = new EmailNotifications(PortalSettings, registrationID, NotificationContentType.EventRegistraion);
                            emailNotif.SendEventRegistration(eventPayment, payment_status.Refunded);
                        }
                    }
                }
            }

            lblregistrationUserDataUpdateInfo.CssClass = CommonCssControlNames.ResultsTextSuccessDark;
            lblregistrationUserDataUpdateInfo.Text = Localization.GetString(GeneralLocalization.UserDataUpdatedSuccess, LocalResourceFile);
        }
        
        /// <summary>
        /// Writes the grid filters into odsGetPagedArticlesByUser's select parameters by position,
        /// 0 through 22. The positions must match the data source's parameter list. Empty filter
        /// strings become the literal text "null" rather than an empty value.
        /// </summary>
        private void ConfigureArticleQuery(string pFilter, string pFilterCatOthers, string pFilterCatStatus, string pSortExpression, string pSearch, string pFilterCatFeatured, 
            string pFilterCatFeaturedStart, string pFilterCatFeaturedExp, string pFilterCatFeaturedMain, string pFilterCatLatest,
            string pFilterCatMostRead, int pShowTop, int pPageSize, bool pRefreshPageSize, DateTime pDaylightSavingTime)
        {
            odsGetPagedArticlesByUser.SelectParameters[0].DefaultValue = PortalId.ToString();
            odsGetPagedArticlesByUser.SelectParameters[1].DefaultValue = ModuleId.ToString();
            odsGetPagedArticlesByUser.SelectParameters[2].DefaultValue = (UserId).ToString();
            odsGetPagedArticlesByUser.SelectParameters[3].DefaultValue = (string.IsNullOrEmpty(pFilter)) ? "null" : pFilter;
            odsGetPagedArticlesByUser.SelectParameters[4].DefaultValue = (string.IsNullOrEmpty(pFilterCatOthers)) ? "null" : pFilterCatOthers;
            odsGetPagedArticlesByUser.SelectParameters[5].DefaultValue = (string.IsNullOrEmpty(pFilterCatStatus)) ? "null" : pFilterCatStatus;

            odsGetPagedArticlesByUser.SelectParameters[6].DefaultValue = ModuleSettings().UserCanEditOnlyTheirArticles.ToString();
            odsGetPagedArticlesByUser.SelectParameters[7].DefaultValue = UserPermissions().ApproveArticles.ToString();
            odsGetPagedArticlesByUser.SelectParameters[8].DefaultValue = UserPermissions().ShowAllCategories.ToString();
            odsGetPagedArticlesByUser.SelectParameters[9].DefaultValue = UserPermissions().AddArticleToAll.ToString();
            // The admin flag is "True" for a superuser or for a member of the portal's
            // administrator role.
            odsGetPagedArticlesByUser.SelectParameters[10].DefaultValue = (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName) ? true : false).ToString();
            odsGetPagedArticlesByUser.SelectParameters[11].DefaultValue = ModuleSettings().PermissionsPMSource.ToString();
            
            odsGetPagedArticlesByUser.SelectParameters[12].DefaultValue = pSortExpression;
            odsGetPagedArticlesByUser.SelectParameters[13].DefaultValue = pSearch;
            // The featured-type filters work the same way: empty gives "null", a value equal to
            // CommonCssControlNames.BooleanTrue gives the Featured byte, and any other value gives
            // NotFeatured.
            odsGetPagedArticlesByUser.SelectParameters[14].DefaultValue = string.IsNullOrEmpty(pFilterCatFeatured) ? "null" : (pFilterCatFeatured == CommonCssControlNames.BooleanTrue) ? ((byte)FeaturedStatus.Featured).ToString() : ((byte)FeaturedStatus.NotFeatured).ToString();
            odsGetPagedArticlesByUser.SelectParameters[15].DefaultValue = string.IsNullOrEmpty(pFilterCatFeaturedStart) ? "null" : (pFilterCatFeaturedStart == CommonCssControlNames.BooleanTrue) ? ((byte)FeaturedStatus.Featured).ToString() : ((byte)FeaturedStatus.NotFeatured).ToString();
            odsGetPagedArticlesByUser.SelectParameters[16].DefaultValue = string.IsNullOrEmpty(pFilterCatFeaturedExp) ? "null" : (pFilterCatFeaturedExp == CommonCssControlNames.BooleanTrue) ? ((byte)FeaturedStatus.Featured).ToString() : ((byte)FeaturedStatus.NotFeatured).ToString();
            odsGetPagedArticlesByUser.SelectParameters[17].DefaultValue = string.IsNullOrEmpty(pFilterCatFeaturedMain) ? "null" : (pFilterCatFeaturedMain == CommonCssControlNames.BooleanTrue) ? ((byte)FeaturedStatus.Featured).ToString() : ((byte)FeaturedStatus.NotFeatured).ToString();
            string featuredTypeMostRecentFilter = "null";
            // The latest filter differs from the others: only "1" or "0" are mapped. Anything
            // else, including a non-empty value, stays "null".
            if (pFilterCatLatest == "1")
            {
                featuredTypeMostRecentFilter = ((byte)FeaturedStatus.Featured).ToString();
            }
            else if (pFilterCatLatest == "0")
            {
                featuredTypeMostRecentFilter = ((byte)FeaturedStatus.NotFeatured).ToString();
            }
            odsGetPagedArticlesByUser.SelectParameters[18].DefaultValue = featuredTypeMostRecentFilter;
            odsGetPagedArticlesByUser.SelectParameters[19].DefaultValue = string.IsNullOrEmpty(pFilterCatMostRead) ? "null" : (pFilterCatMostRead == CommonCssControlNames.BooleanTrue) ? ((byte)FeaturedStatus.Featured).ToString() : ((byte)FeaturedStatus.NotFeatured).ToString();
            // The date is turned into text in the current culture's format.
            odsGetPagedArticlesByUser.SelectParameters[20].DefaultValue = pDaylightSavingTime.ToString();
            odsGetPagedArticlesByUser.SelectParameters[21].DefaultValue = pShowTop.ToString();
            odsGetPagedArticlesByUser.SelectParameters[22].DefaultValue = pPageSize.ToString();

            // Without pRefreshPageSize the grid is not bound again here, so the new parameter
            // values take effect the next time the grid binds.
            if(pRefreshPageSize)
            {
                gvArticleList.PageSize = pPageSize;
                gvArticleList.DataBind();
            }
        }

        /// <summary>
        /// The command argument holds the article ID and, optionally, the occurrence ID, separated
        /// by CommandSeparator, with empty parts dropped. For example, article 42 with occurrence 3
        /// gives RecurringID 3, and article 42 alone gives null. A non-numeric article part resets
        /// CurrentArticleInfo().ArticleID to 0 and does not redirect.
        /// </summary>
        protected void gvArticleList_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName == CommonCssControlNames.RegisterButton)
            {
                string[] commandArguments = e.CommandArgument.ToString().Split(CommonCssControlNames.CommandSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                if (commandArguments.Length > 0)
                {
                    int articleID = 0;
                    int recurringID = 0;

                    if (int.TryParse(commandArguments[0], out articleID))
                    {
                        EventIdentifier eventId = new EventIdentifier();
                        eventId.ArticleID = articleID;
                        if (commandArguments.Length > 1 && int.TryParse(commandArguments[1], out recurringID))
                        {
                            eventId.RecurringID = recurringID;
                        }
                        else
                        {
                            eventId.RecurringID = null;
                        }

                        // The chosen event and the list state are stored before the redirect.
                        SetCurrentEventId(eventId);
                        SaveListStateCookie(false);

                        List<string> parameters = new List<string>();
                        parameters.Add(selectedEventName);
                        parameters.Add(EditControlNames.UserAdmin);
                        parameters.Add(EditControlNames.ArticleID + articleID);
                        // The occurrence part of the URL is read back from CurrentArticleInfo(),
                        // not from the parsed value. When it is null, an empty string is added in
                        // its place.
                        parameters.Add((CurrentArticleInfo().RecurringID != null) ? EditControlNames.RecurringID + CurrentArticleInfo().RecurringID : string.Empty);

                        Redirect(UrlResolve.GetUrl(TabId, ModuleId, CommonCssControlNames.RegisterButton, NewsPortalSettings().UseAdminNoSkinUrl, parameters));
                    }
                    else
                    {
                        CurrentArticleInfo().ArticleID = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Changing the theme reloads the list of templates.
        /// </summary>
        protected void ddlEmailTemplateTheme_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadEmailTemplates();
        }

        protected void btnEmailTemplate_Click(object sender, EventArgs e)
        {
            // The button loads the selected template file's text into the editor box.
            tbxEmailTemplateContent.Text = GetEmailTemplate(ddlEmailTemplate.SelectedValue);
        }

        private string GetEmailTemplate(string fileName)
        {
            // The folder comes from the control path, lowercased, with the e-mail templates
            // special path removed. The file name is then appended and the result is mapped to a
            // physical path on the server.
            return FileHelper.ReadFile(Server.MapPath(_ControlPath.ToLower().Replace(EmailNotifications.EMAILTEMPLATES_SPECIAL_PATH, "") + fileName));
        }

        /// <summary>
        /// Runs the action picked in the footer dropdown on the checked grid rows. Delete is the
        /// only action handled here. After any action, or when the choice is Idle, the filter
        /// handler runs again so the grid reloads.
        /// </summary>
        protected void ibFooterOK_Click(object sender, EventArgs e)
        {
            DropDownList ddlFooter = (DropDownList)gvArticleList.FooterRow.FindControl(AdminDdlFooterID);

            if (ddlFooter != null && ddlFooter.SelectedValue != GridViewFooterActions.Idle)
            {
                switch (ddlFooter.SelectedValue)
                {
                    case GridViewFooterActions.Delete:
                        {
                            try
                            {
                                foreach (GridViewRow row in gvArticleList.Rows)
                                {
                                    CheckBox cbArticle = (CheckBox)row.FindControl(AdminCheckBtnSelectID);

                                    if (cbArticle != null && cbArticle.Checked)
                                    {
                                        HiddenField hfArticleID = (HiddenField)row.FindControl(AdminArticleId_ID);
                                        HiddenField hfRecurringID = (HiddenField)row.FindControl(AdminRecurringId_ID);
                                        if (hfArticleID != null && hfRecurringID != null)
                                        {
                                            // An empty occurrence field means the row is a plain
                                            // article, which is loaded and deleted whole.
                                            // Otherwise only that one occurrence of the recurring
                                            // event is deleted.
                                            if (string.IsNullOrEmpty(hfRecurringID.Value))
                                            {
                                                Article articleToRemove = NewsDataController.GetArticle(Convert.ToInt32(hfArticleID.Value),
                                                    PortalId, PortalSettings, NewsPortalSettings().DaylightSavingTime);
                                                NewsDataController.DeleteArticle(articleToRemove, PortalSettings);
                                            }
                                            else
                                            {
                                                NewsDataController.DeleteRecurringEvent(Convert.ToInt32(hfArticleID.Value), Convert.ToInt32(hfRecurringID.Value));                                                
                                            }
                                        }

                                        hfArticleID.Dispose();
                                        hfRecurringID.Dispose();
                                    }

                                    cbArticle.Dispose();
                                }
                            }
                            catch
                            {
                            }
                            // The news, rotator and URL provider caches for the portal are cleared
                            // after the loop, even when nothing was deleted or the loop failed.
                            edsCacheManager.ClearNewsAndRotatorCacheByPortal(PortalId);
                            edsCacheManager.ClearUrlProviderCacheByPortal(PortalId);
                            break;
                        }
                }
            }
            ddlFooter.Dispose();
            // The filter handler is reused to bind the grid again, so deleted rows disappear.
            btnFilerArticles_Click(sender, e);
        }
    }
}
