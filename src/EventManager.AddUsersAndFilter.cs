/*
 * Registers users with an event article from the admin event manager, and filters and sorts the
 * admin list of event articles. The add-users handler reads two grids: one of individually picked
 * users and one of roles. It inserts a registration for each picked user, and when both portal and
 * event payment are on it also stores an offline payment record with invoice XML. It then
 * bulk-inserts the members of each listed role, clears both grids and reports a count. The filter
 * method turns the filter checkboxes, dropdowns and start date into arguments for
 * ConfigureArticleQuery, and falls back to the user's own articles when an active filter matches
 * nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Common;
using DotNetNuke.Services.Mail;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.DataServices;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlTypes;
using EvriRen.Modules.LanraVexNews.External;
using System.Xml.Linq;
using System.Globalization;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews.Events;
using EvriRen.Modules.LanraVexNews.LinkManager;
using EvriRen.Modules.LanraVexNews.Files;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : AdminModuleBase
    {
        #region Events
        /// <summary>
        /// Adds the users and roles staged in the two grids to the current event occurrence
        /// (ArticleID plus RecurringID). The message shows how many registrations were made, and
        /// turns red if any exception was logged along the way.
        /// </summary>
        protected void btnAddUsersToEvent_Click(object sender, EventArgs e)
        {
            if (CurrentArticleInfo().ArticleID == 0) // Never should happen, but nicety...should not come to this.
            {
                lblAddUsersToEventInfo.CssClass = LOCAL_CSSRED;
                lblAddUsersToEventInfo.Text = Localization.GetString("NoArticles.Text", LocalResourceFile);

                return;
            }

            // Nothing is staged, so nothing is loaded or inserted and the grids are left as they
            // are.
            if (gvAddedUsersToEvent.Rows.Count == 0 && gvAddusersFromRoles.Rows.Count == 0)
            {
                lblAddUsersToEventInfo.CssClass = LOCAL_CSSORANGE;
                lblAddUsersToEventInfo.Text = Localization.GetString("NoRegistratedUsers.Text", LocalResourceFile);
                return;
            }

            // Counts single users whose insert returned a positive id, plus the numbers returned
            // by each role insert.
            var intCounter = 0;
            var intInsertedID = 0;
            // Set when a step fails, so the message below does not report success.
            var failed = false;

            try
            {
                // The event view data supplies RecurringID, payment settings and pricing, and is
                // read once for every user in the loop.
                var currentArticle = EventsDataDB.GetArticleEventViewData(CurrentArticleInfo().ArticleID, CurrentArticleInfo().RecurringID, string.Empty);

                // When the event is missing or closed to registration, nothing is inserted, yet
                // the code below still clears the grids and shows the green message with a count
                // of 0.
                if (currentArticle != null && !currentArticle.DisableFurtherRegistration)
                {
                    if (gvAddedUsersToEvent.Rows.Count > 0)
                    {
                        // One item is shared by every user in the grid: each is added as approved
                        // with one ticket and no message.
                        var userItem = new EventUserItem() { ArticleID = CurrentArticleInfo().ArticleID, RecurringID = currentArticle.RecurringID, ApproveStatus = ApproveStatus.Approved, NumberOfTickets = 1, Message = string.Empty };

                        foreach (GridViewRow userRow in gvAddedUsersToEvent.Rows)
                        {
                            // The user id comes from each row's hidden field, and the same value
                            // is parsed again for the insert below.
                            var eachUserInfo = new UserController().GetUser(PortalId, Convert.ToInt32(((HiddenField)userRow.FindControl("hfUserID")).Value));
                            //If payment IS enabled.
                            if (NewsPortalSettings().PaymentEnabled && currentArticle.PaymentEnabled)
                            {
                                //Calculate the tax amount.
                                //Get client info.
                                var bDnn73 = StringHelpers.IsVersion733OrGreater();

                                // Tax is looked up for the user being added, not for the admin. An
                                // invalid location stops the whole handler here.
                                var tax = NewsPortalSettings().GetPortalTaxInfo(eachUserInfo, bDnn73, eachUserInfo.UserID != -1); //Let's check who you are, and take action if needed.
                                if (!tax.IsValid)
                                {
                                    lblAddUsersToEventInfo.Text = Localization.GetString("PaymentLocationIsInvalid.Text", EventRegistrationResxFile);
                                    lblAddUsersToEventInfo.Visible = true;

                                    // This return skips clearing the grids and the count message.
                                    // Users inserted earlier in this loop stay registered.
                                    return;
                                }

                                var ci = StringHelpers.GetCultureInfo(NewsPortalSettings().PaymentCurrency);

                                //Let's see what pricing page to implement.
                                //FIXED PRICING.
                                if (currentArticle.PaymentByType == PaymentByType.FixedPrice)
                                {
                                    // For fixed pricing these totals stay local. The invoice
                                    // figures are computed again below from
                                    // currentArticle.FixedPrice, which this branch does not
                                    // change.
                                    var total = currentArticle.FixedPrice;
                                    var taxFixedPrice = 0.00m;
                                    if (tax.TaxExists)
                                    {
                                        taxFixedPrice = total * tax.TaxValue; //Show user what is the tax value.
                                        total = total + taxFixedPrice;

                                        taxFixedPrice = Math.Round(taxFixedPrice, 2, MidpointRounding.AwayFromZero);
                                        total = Math.Round(total, 2, MidpointRounding.AwayFromZero);
                                    }
                                }

                                //COST PER ATTENDEE PRICING.
                                if (currentArticle.PaymentByType == PaymentByType.AttendeeCost)
                                {
                                    // For per-attendee pricing the cheapest listed price becomes
                                    // FixedPrice. For example, prices 20, 15 and 30 give
                                    // FixedPrice 15. With no price list, FixedPrice keeps its
                                    // loaded value.
                                    if (currentArticle.CostsPerAttendeeXML != null && !currentArticle.CostsPerAttendeeXML.IsEmpty)
                                    {
                                        var attendeesPrices = currentArticle.CostsPerAttendeeXML.Elements();
                                        var prices = new List<decimal>();

                                        foreach (XElement attendeePrice in attendeesPrices)
                                        {
                                            // Each price element is parsed with the invariant
                                            // culture, so "12.50" reads as twelve and a half
                                            // whatever the server culture is.
                                            prices.Add(Convert.ToDecimal(attendeePrice.Element("price").Value, CultureInfo.InvariantCulture));
                                        }

                                        currentArticle.FixedPrice = prices.Min();
                                    }
                                }

                                //DATE BASED PRICING.
                                if (currentArticle.PaymentByType == PaymentByType.DateRelative) //DateRelative = 2
                                {
                                    // For date-based pricing the lowest price of the current date
                                    // restriction is copied into FixedPrice. Because
                                    // currentArticle is shared, this overwrite stays in place for
                                    // the next users in the loop.
                                    currentArticle.DateRestrictionPayment(PortalSettings, UserInfo, NewsPortalSettings(), EventRegistrationResxFile).ConvertToViewSpecificData();
                                    var minimumPrice = currentArticle.DateRestrictionPayment(PortalSettings, UserInfo, NewsPortalSettings(), EventRegistrationResxFile).LowestPrice;

                                    currentArticle.FixedPrice = minimumPrice;
                                }
                            }

                            // Set taxInfo
                            short numberOfTickets = 1;
                            // All amounts stay 0 when payment is off. In that case no payment
                            // record is written below either.
                            var taxValue = 0.00m;
                            var lowestPrice = 0.00m;

                            var discount = 0.00m;
                            var taxToPay = 0.00m;
                            var totalToPay = 0.00m;

                            var taxesElement = new XElement("Taxes"); //The tax field.

                            //If payment IS enabled.
                            if (NewsPortalSettings().PaymentEnabled && currentArticle.PaymentEnabled)
                            {
                                // This tax lookup and the location lookup used for the invoice
                                // both take the user being added.
                                var tax = NewsPortalSettings().GetPortalTaxInfo(eachUserInfo, StringHelpers.IsVersion733OrGreater(), eachUserInfo.UserID != -1); //Let's check who you are, and take action if needed.
                                // This is the same validity check as above, and it fails or passes
                                // the same way for this user.
                                if (!tax.IsValid)
                                {
                                    lblAddUsersToEventInfo.Text = Localization.GetString("PaymentLocationIsInvalid.Text", EventRegistrationResxFile);
                                    lblAddUsersToEventInfo.Visible = true;

                                    return;
                                }

                                if (tax.TaxExists)
                                {
                                    taxValue = tax.TaxValue;
                                }

                                //Get client info.
                                lowestPrice = currentArticle.FixedPrice;
                                if (tax.TaxExists)
                                {
                                    // Tax is a fraction of the price. For example, FixedPrice 15
                                    // with TaxValue 0.25 gives taxToPay 3.75 and totalToPay 18.75.
                                    // With no tax the total equals FixedPrice.
                                    taxToPay = lowestPrice * tax.TaxValue; //Show user what is the tax value.
                                    totalToPay = lowestPrice + taxToPay;
                                }
                                else
                                {
                                    totalToPay = currentArticle.FixedPrice;
                                }

                                // Each amount is rounded on its own to cents with midpoints away
                                // from zero, so 2.345 becomes 2.35. The total is rounded from the
                                // unrounded sum, not from the rounded parts.
                                taxToPay = Math.Round(taxToPay, 2, MidpointRounding.AwayFromZero);
                                lowestPrice = Math.Round(lowestPrice, 2, MidpointRounding.AwayFromZero);
                                totalToPay = Math.Round(totalToPay, 2, MidpointRounding.AwayFromZero);
                            }

                            // The returned id is the new registration row. It becomes the payment
                            // record's EventUserItemID and the invoice's UserID, and a value above
                            // 0 counts as a success.
                            intInsertedID = EventsDataDB.AddRegistratedUserToEvent(Convert.ToInt32(((HiddenField)userRow.FindControl("hfUserID")).Value), userItem);
                            if (NewsPortalSettings().PaymentEnabled && currentArticle.PaymentEnabled)
                            {
                                // A fresh invoice GUID is made for each registration, so two users
                                // never share one invoice.
                                var invoiceGUID = System.Guid.NewGuid(); //This to show to user.

                                var userLocation = NewsPortalSettings().GetUserLocationInfo(eachUserInfo, StringHelpers.IsVersion733OrGreater());
                                // The invoice starts as pending until after the event, with one
                                // ticket, and marks the registration as made offline.
                                var paymentXML = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("Payment",
                                    new XAttribute("isSet", "1.0"),
                                    new XElement("UserID", intInsertedID.ToString()),
                                    new XElement("InvoiceGUID", invoiceGUID.ToString()),
                                    new XElement("currency", NewsPortalSettings().PaymentCurrency),
                                    new XElement("status", payment_status.AfterEvent_Pending.ToString()),
                                    new XElement("NumberOfTickets", numberOfTickets.ToString(CultureInfo.InvariantCulture)),
                                    new XElement("LocatedInAtTimeOfPayment", "Offline")
                                    ));

                                // Country, and region when present, are added only if a location
                                // is known for the user. Each element keeps the key as an
                                // attribute and the display name as text.
                                if (userLocation.Exists)
                                {
                                    paymentXML.Root.Add(new XElement("CountryKey", new XAttribute("value", userLocation.CountryKey), userLocation.CountryName));

                                    if (!string.IsNullOrEmpty(userLocation.RegionKey))
                                    {
                                        paymentXML.Root.Add(new XElement("RegionKey", new XAttribute("value", userLocation.RegionKey), userLocation.RegionName));
                                    }
                                }

                                // The invoice records who pays the tax as the lowercase name of
                                // the tax type. The rate (tax_value) is omitted when the type is None.
                                paymentXML.Root.Add(new XElement("PayedBy", NewsPortalSettings().PaymentTaxType.ToString().ToLower()));

                                if (NewsPortalSettings().PaymentTaxType != DataAccess.LanraVexNewsSettings.PaymentTaxType.None)
                                {
                                    // Whole rates are written without decimals and others in
                                    // invariant form. For example, 1.00 becomes "1" and 0.25 stays
                                    // "0.25".
                                    paymentXML.Root.Add(new XElement("tax_value", taxValue % 1 == 0 ? Convert.ToInt32(taxValue).ToString() : taxValue.ToString(CultureInfo.InvariantCulture)));
                                }

                                paymentXML.Root.Add(new XElement("SubscriptionLevel", "FixedPrice"));
                                // FixedPrice here is whatever the pricing branch above left in
                                // currentArticle.
                                paymentXML.Root.Add(new XElement("FixedPrice", currentArticle.FixedPrice.ToString(CultureInfo.InvariantCulture)));

                                // payment_data repeats the rounded amounts and carries a Taxes
                                // element with no children.
                                paymentXML.Root.Add(new XElement("payment_data",
                                    taxesElement, //Here is the tax.
                                        new XElement("subtotal", lowestPrice.ToString(CultureInfo.InvariantCulture)),
                                        new XElement("discount", discount.ToString(CultureInfo.InvariantCulture)),
                                        new XElement("tax_value", taxToPay.ToString(CultureInfo.InvariantCulture)),
                                        new XElement("estimated_total", totalToPay.ToString(CultureInfo.InvariantCulture))));


                                //Send data to xml.
                                var eventPayment = new EventPayment()
                                {
                                    EventUserItemID = intInsertedID, //The userID og eventUserItem table.
                                    InvoiceGUID = invoiceGUID, //This is what we show to user, that must be later given payment for.
                                    SubTotal = lowestPrice,
                                    Discount = discount,
                                    TaxValue = taxToPay,
                                    EstimatedTotal = totalToPay,
                                    PaymentStatus = payment_status.AfterEvent_Pending,
                                    PaymentXML = paymentXML
                                };

                                // A failed payment insert is only logged. The registration stays
                                // and still counts, and the failed flag is not set.
                                if (!EventsDataDB.AddPaymentData(eventPayment))
                                {
                                    DataAccess.LogMessage("EventRegistration.ascx.cs", "OfflineRegristartion", 1, ModuleId, PortalSettings);
                                }
                            }

                            // Only positive ids count, so an insert that returns 0 or less is left
                            // out of the total.
                            if (intInsertedID > 0)
                            {
                                intCounter++;
                            }
                        }
                    }

                    // Role inserts have their own try, so an error here marks failure but keeps
                    // the individual users already added.
                    try
                    {
                        //Insert Users from roles
                        if (gvAddusersFromRoles.Rows.Count > 0)
                        {
                            foreach (GridViewRow drUser in gvAddusersFromRoles.Rows)
                            {
                                // Each role's members are inserted in one call, and the number it
                                // returns is added to the total.
                                intCounter += EventsDataDB.InsertUsersFromRoleToEventItems(Convert.ToInt32(((HiddenField)drUser.FindControl("RoleId")).Value), CurrentArticleInfo().ArticleID, currentArticle.RecurringID);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        failed = true;
                        DataAccess.LogException(ex, "EventManager_AddUsersToEvent_Click", 1, PortalSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                failed = true;
                DataAccess.LogException(ex, "EventManager - btnAddUsersToEvent_Click", 1, PortalSettings);
            }

            // Both grids are emptied on every path that reaches here, whether it succeeded or
            // failed, so the staged lists cannot be submitted twice.
            gvAddedUsersToEvent.DataSource = null;
            gvAddedUsersToEvent.DataBind();

            gvAddusersFromRoles.DataSource = null;
            gvAddusersFromRoles.DataBind();

            // After a failure the message is red and says that not all users were added.
            lblAddUsersToEventInfo.CssClass = failed ? LOCAL_CSSRED : LOCAL_CSSGREEN;
            // The localized text is followed by the count, for example "... 7".
            lblAddUsersToEventInfo.Text = Localization.GetString(failed ? "AddUsersToEventFailed.Text" : "RegistratedUsersOK.Text", LocalResourceFile) + " " + intCounter + "  ";
        }

        protected void btnCloseAddUsersToEvent_Click(object sender, EventArgs e)
        {
            // Returns to the admin manage view. The current ArticleFilter is passed along so the
            // list keeps its filter.
            Redirect(UrlResolve.GetUrl(TabId, ModuleId, "adminmanage", NewsPortalSettings().UseAdminNoSkinUrl, new List<string> { ArticleFilter }));
        }

        #region Filter Events and Sorting
        /// <summary>
        /// Builds the query arguments from the filter controls, runs ConfigureArticleQuery and then
        /// chooses which panel to show. An empty string in any argument means that filter is not
        /// applied.
        /// </summary>
        private void FilterEventsInGridView()
        {
            //Sorting
            gvArticleList.Sort("", System.Web.UI.WebControls.SortDirection.Descending);

            //Filtering
            var strArticleWriter = UserId.ToString();

            // Article writer scoping: an empty value means all writers. It is empty unless the
            // module limits users to their own articles and the current user is neither a
            // superuser nor in the administrator role.
            if (ModuleSettings().UserCanEditOnlyTheirArticles)
            {
                if (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName))
                {
                    strArticleWriter = string.Empty;
                }
            }
            else
            {
                strArticleWriter = string.Empty;
            }

            var strCategory = string.Empty;
            var strLogicalOperator = string.Empty;
            var strPermissionsByArticle = string.Empty;
            var strGroup = string.Empty;
            // Sorting falls back to newest published first when no sort order is chosen. The empty
            // value marks "no choice" in the order lists.
            var strOrderBy = "PublishDate desc";
            // The second sort key stays empty unless the second order dropdown has a value.
            var strOrderBy2 = string.Empty;
            var strFeatured = string.Empty;
            var strPayed = string.Empty;
            var strApproved = string.Empty;

            if (cbFilterByCategory.Checked)
            {
                if (ddlFilterCategorySelect.SelectedValue != "-1")
                {
                    strCategory = ddlFilterCategorySelect.SelectedValue;
                }
            }

            var itemID = 0;

            // The dropdown value has the form "User:5" or "Group:3". Any other shape, or a number
            // that does not parse, leaves the writer and group as set above.
            if (cbFilterByGroupOrAuthor.Checked && ddlFilterByGroupOrAuthor.SelectedValue != "-1")
            {
                var filterArray = ddlFilterByGroupOrAuthor.SelectedValue.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (filterArray.Length == 2)
                {
                    if (filterArray[0] == "User")
                    {
                        if (ModuleSettings().UserCanEditOnlyTheirArticles)
                        {
                            if (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName))
                            {
                                if (int.TryParse(filterArray[1], out itemID))
                                {
                                    strArticleWriter = itemID.ToString();
                                }
                            }
                            else
                            {
                                strArticleWriter = UserId.ToString();
                            }
                        }
                        else
                        {
                            if (int.TryParse(filterArray[1], out itemID))
                            {
                                strArticleWriter = itemID.ToString();
                            }
                        }
                    }
                    else if (filterArray[0] == "Group")
                    {
                        if (int.TryParse(filterArray[1], out itemID))
                        {
                            strGroup = itemID.ToString();
                            strArticleWriter = string.Empty;
                        }
                    }
                }
            }
            else
            {
                if (ModuleSettings().UserCanEditOnlyTheirArticles)
                {
                    if (!UserInfo.IsSuperUser && !UserInfo.IsInRole(PortalSettings.AdministratorRoleName))
                    {
                        strArticleWriter = UserId.ToString();
                    }
                }
            }
            // This check runs after the dropdown handling and overrides it. With own-articles mode
            // on, the group filter is always dropped, and a user who is not an admin is always
            // limited to their own articles.
            if (ModuleSettings().UserCanEditOnlyTheirArticles)
            {
                strGroup = string.Empty;
                if (!UserInfo.IsSuperUser && !UserInfo.IsInRole(PortalSettings.AdministratorRoleName))
                {
                    strArticleWriter = UserId.ToString();
                }
            }

            // The permission, publish, featured and paid filters pass the dropdown value through
            // only when their checkbox is ticked.
            if (cbFilterByPermissionsByArticle.Checked)
            {
                strPermissionsByArticle = ddlFilterByPermissionsByArticle.SelectedValue;
            }

            var strPublished = string.Empty;
            if (cbFilterByPublish.Checked)
            {
                strPublished = ddlFilterByPublish.SelectedValue;
            }

            if (cbFilterByFeatured.Checked)
            {
                strFeatured = ddlFilterByFeatured.SelectedValue;
            }
            if (cbFilterByPayed.Checked)
            {
                strPayed = ddlFilterByPayed.SelectedValue;
            }
            // The sort is the column name and direction joined by a space, for example "Title
            // asc".
            if (ddlOrderBy.SelectedValue != string.Empty)
            {
                strOrderBy = ddlOrderBy.SelectedValue + " " + ddlOrderType.SelectedValue;
            }

            if (ddlOrderBySecond.SelectedValue != string.Empty)
            {
                strOrderBy2 = ddlOrderBySecond.SelectedValue + " " + ddlOrderTypeSecond.SelectedValue;
            }

            var filterCreateDate = DateTime.UtcNow;
            //Make sure it is in datatables min/max range
            if (DateTime.TryParse(tbxFilterStartDate.Text, out filterCreateDate) && filterCreateDate <= SqlDateTime.MaxValue.Value && filterCreateDate >= SqlDateTime.MinValue.Value)
            {
                //Convert from portal time to UTC.
                //Set the time component to 0 to avoid bugs when filtering from and too on the same day.
                filterCreateDate = new DateTime(filterCreateDate.Year, filterCreateDate.Month, filterCreateDate.Day, 0, 0, 0); //But only add date.
                // The typed date is read as portal-local midnight and then converted to UTC.
                // DateTime.TryParse uses the current culture, so the accepted formats depend on
                // it.
                filterCreateDate = TimeZoneInfo.ConvertTimeToUtc(filterCreateDate, PortalSettings.TimeZone);

                //Make sure it is in datatables min/max range
                if (filterCreateDate > SqlDateTime.MaxValue.Value || filterCreateDate < SqlDateTime.MinValue.Value)
                {
                    // If the conversion leaves the SQL datetime range, the filter falls back to
                    // midnight of the current UTC date.
                    filterCreateDate = DateTime.UtcNow;
                    filterCreateDate = new DateTime(filterCreateDate.Year, filterCreateDate.Month, filterCreateDate.Day, 0, 0, 0); //But only add date.
                }
            }
            else
            {
                // An empty or unparsable date gives the SQL minimum, which applies no lower bound.
                filterCreateDate = SqlDateTime.MinValue.Value;
            }

            var pageSize = 0;
            // A page size that cannot be parsed defaults to 10 rows.
            if (!int.TryParse(ddlEventListNumberOfRows.SelectedValue, out pageSize))
            {
                pageSize = 10;
            }

            // The query starts at page 0 and must run before the row checks below, which read the
            // rebound grid.
            ConfigureArticleQuery(strCategory, strArticleWriter, strGroup, strOrderBy, strOrderBy2, strFeatured, strPayed, strPublished, strApproved, strLogicalOperator, strPermissionsByArticle, 0, pageSize, true, filterCreateDate);

            // The list state is saved after querying so it reflects the filter just applied.
            SaveListStateCookie(true);
            gvArticleList.Visible = true;

            //Check to see if we don't have any articles for this user  turn off the filter.
            if (HasActiveFilters && gvArticleList.Rows.Count == 0)
            {
                // When an active filter finds nothing, the list is queried again for the current
                // user's own articles with the default sort and 10 rows, ignoring any admin
                // rights. This tells "no articles at all" apart from "none match".
                ConfigureArticleQuery(string.Empty, UserId.ToString(), string.Empty, "PublishDate desc", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 0, 10, true, SqlDateTime.MinValue.Value);

                if (gvArticleList.Rows.Count == 0)
                {
                    pnlArticleListWrapper.Visible = false;
                    pnlNoArticles.Visible = true;

                    liInfoNoArticles.Text = Localization.GetString("InfoNoArticles.Text", LocalResourceFile);
                    hlAddNewArticle.NavigateUrl = UrlResolve.GetUrl(TabId, ModuleId, LOCAL_ADD_EDIT, NewsPortalSettings().UseAdminNoSkinUrl, new List<string> { ArticleFilter });
                }
                else
                {
                    // The user has articles, but none match the filter, so the grid is hidden and
                    // the no-match panel is shown.
                    gvArticleList.Visible = false;
                    pnlNoArticlesMatched.Visible = true;

                    liNoMatchingArticles.Text = LOCAL_MARKUP_OPEN_H3 + Localization.GetString("NoArticlesMatching.Text", LocalResourceFile) + LOCAL_MARKUP_CLOSE_H3;
                }
            }
            else
            {
                if (gvArticleList.Rows.Count == 0)
                {
                    pnlArticleListWrapper.Visible = false;
                    pnlNoArticles.Visible = true;

                    // With no active filter and no rows, the message is added as a new control on
                    // each call rather than set on the literal used above.
                    pnlNoArticles.Controls.Add(new LiteralControl(LOCAL_MARKUP_OPEN_H3 + Localization.GetString("InfoNoArticles.Text", LocalResourceFile) + LOCAL_MARKUP_CLOSE_H3));

                    hlAddNewArticle.NavigateUrl = UrlResolve.GetUrl(TabId, ModuleId, LOCAL_ADD_EDIT, NewsPortalSettings().UseAdminNoSkinUrl, new List<string> { ArticleFilter });
                }
                else
                {
                    pnlNoArticles.Visible = false;
                    pnlNoArticlesMatched.Visible = false;
                }
            }
        }

        protected void btnFilerArticles_Click(object sender, EventArgs e)
        {
            // The filter area is shown before the list is filtered.
            SetFilterVisible(true);

            FilterEventsInGridView();
        }

        protected void cbFilterByCategory_CheckedChanged(object sender, EventArgs e)
        {
            // Toggling the category checkbox updates the category filter controls without running
            // the query.
            UpdateCategoryFilter();
        }

        protected void cbFilterByGroupOrAuthor_CheckedChanged(object sender, EventArgs e)
        {
            // Toggling the group-or-author checkbox updates its filter controls without running
            // the query.
            UpdateGroupOrAuthorFilter();
        }
        #endregion Filter Events and Sorting
        #endregion Events
    }
}
