/*
 * Drives the filter, sort and empty-state parts of the event manager's admin page. Each filter
 * checkbox has a matching dropdown and panel: the Update methods enable or disable the dropdown
 * and switch the panel's CSS class between "filterOptions" and "filterOptionsOff". The
 * group-or-author and category methods also rebuild their lists whenever the box is checked. The
 * two order-by dropdowns are refilled from FillOrderByDDL and kept from picking the same column.
 * UpdateArticleListState chooses between the article grid, a no-articles panel with an add link
 * and a no-match message, and LoadLocalizedText loads the page's localized strings and grid
 * headers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using DotNetNuke.Services.Localization;
using System.Data.SqlTypes;
using EvriRen.Modules.LanraVexNews.Categories;
using DataProvider = EvriRen.Modules.LanraVexNews.Social.Providers.DataProvider;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : LanraVexnews.Library.AdminModuleBase
    {
        /// <summary>
        /// When checked, rebuilds the list from scratch, so it reflects the current data on every
        /// call; when unchecked, only disables it.
        /// </summary>
        private void UpdateGroupOrAuthorFilter()
        {
            if (cbFilterByGroupOrAuthor.Checked)
            {
                ddlFilterByGroupOrAuthor.Enabled = true;

                pnlGroupOrAuthorFilter.CssClass = "filterOptions";

                // Clearing first keeps repeated calls, for example on every checkbox postback,
                // from adding duplicate items.
                ddlFilterByGroupOrAuthor.Items.Clear();
                // The first item has an empty value and stands for no group or author filter.
                ddlFilterByGroupOrAuthor.Items.Add(new ListItem(Localization.GetString("lblNoGroup", LocalResourceFile), string.Empty));

                DataSet ds = NewsDataDB.GetAuthorMenuScheme(PortalId, ModuleId, false, true, -1);

                // Stays true until the first group row is seen, so only authors that come after a
                // group get the "-" prefix. Example: rows author A, group G, author B give the
                // items "A", ":G" and "-B".
                bool groupsFlag = true;

                // Only the first table of the returned DataSet is read; an empty table leaves just
                // the no-group item.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // A row with a non-empty group id is a group header, otherwise an author.
                    // Values are prefixed "Group:" or "User:" so groups and authors can be told apart
                    // when the value is read back.
                    if (dr[DataProvider.FieldGroupId].ToString() != "")
                    {
                        groupsFlag = false;

                        //group indentation
                        ListItem liGroup = new ListItem();
                        // A leading ":" marks a group's display text.
                        liGroup.Text = ":" + dr[DataProvider.FieldGroupName].ToString();
                        liGroup.Value = "Group:" + dr[DataProvider.FieldGroupId].ToString();

                        ddlFilterByGroupOrAuthor.Items.Add(liGroup);
                    }
                    else
                    {
                        ListItem liUser = new ListItem();
                        // The "-" prefix indents authors listed under a group; the value keeps the
                        // "User:" prefix either way.
                        liUser.Text = (groupsFlag ? "" : "-") + dr[DataProvider.FieldDisplayName].ToString();
                        liUser.Value = "User:" + dr[DataProvider.FieldUserId].ToString();
                        ddlFilterByGroupOrAuthor.Items.Add(liUser);
                    }

                }

                // The DataSet is only needed to build the items, so it is disposed once the loop
                // ends.
                ds.Dispose();
            }
            else
            {
                // The items from the last rebuild are not cleared here; the dropdown is only
                // disabled and restyled.
                ddlFilterByGroupOrAuthor.Enabled = false;

                pnlGroupOrAuthorFilter.CssClass = "filterOptionsOff";
            }
        }

        /// <summary>
        /// Same pattern as the group-or-author filter: the list is rebuilt on each checked call,
        /// headed by an empty-value "no category" item.
        /// </summary>
        private void UpdateCategoryFilter()
        {
            if (cbFilterByCategory.Checked)
            {
                ddlFilterCategorySelect.Enabled = true;

                pnlCategoryFilter.CssClass = "filterOptions";

                ddlFilterCategorySelect.Items.Clear();

                ddlFilterCategorySelect.Items.Add(new ListItem(Localization.GetString("lblNoCategory", LocalResourceFile), string.Empty));

                // The categories come already filtered for the current user's permissions and the
                // module settings.
                List<Category> categoriesUser = CategoryController.CategoriesForControlBindByPermissions(UserInfo, PortalSettings, ModuleSettings(), UserPermissions(), string.Empty);

                // Called on the whole list before the loop, which reads each category's Level to
                // build the indent.
                CategoryController.FixCategoryLevels(categoriesUser);

                string strIndent;

                foreach (Category d in categoriesUser)
                {
                    strIndent = string.Empty;
                    // One "&curren;_" per level, so a level-2 category shows as
                    // "&curren;_&curren;_:Name"; level 0 gets no indent.
                    for (int j = 0; j < d.Level; j++)
                    {
                        strIndent += "&curren;_";
                    }
                    // The item value is the category id as a string; the text is the indent, ":"
                    // and the category name.
                    ddlFilterCategorySelect.Items.Add(new ListItem(strIndent + ":" + d.CategoryName, d.CategoryID.ToString()));
                }
            }
            else
            {
                ddlFilterCategorySelect.Enabled = false;

                pnlCategoryFilter.CssClass = "filterOptionsOff";
            }
        }

        /// <summary>
        /// Only re-applies the enabled state and style; the publish dropdown's items are not
        /// changed here.
        /// </summary>
        protected void cbFilterByPublish_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePublishFilter();
        }

        /// <summary>
        /// Unlike the group and category filters, this list is never rebuilt, so whatever items it
        /// already has are kept.
        /// </summary>
        private void UpdatePublishFilter()
        {
            if (cbFilterByPublish.Checked)
            {
                ddlFilterByPublish.Enabled = true;

                pnlPublishFilter.CssClass = "filterOptions";
            }
            else
            {
                ddlFilterByPublish.Enabled = false;

                pnlPublishFilter.CssClass = "filterOptionsOff";
            }
        }

        protected void cbFilterByFeatured_CheckedChanged(object sender, EventArgs e)
        {
            UpdateFeaturedFilter();
        }

        /// <summary>
        /// Same toggle as the publish filter, applied to the featured dropdown and panel.
        /// </summary>
        private void UpdateFeaturedFilter()
        {
            if (cbFilterByFeatured.Checked)
            {
                ddlFilterByFeatured.Enabled = true;

                pnlFeaturedFilter.CssClass = "filterOptions";
            }
            else
            {
                ddlFilterByFeatured.Enabled = false;

                pnlFeaturedFilter.CssClass = "filterOptionsOff";
            }
        }

        protected void cbFilterByPayed_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePayedFilter();
        }

        /// <summary>
        /// Same toggle, for the payment-status dropdown and panel.
        /// </summary>
        private void UpdatePayedFilter()
        {
            if (cbFilterByPayed.Checked)
            {
                ddlFilterByPayed.Enabled = true;

                pnlPayedFilter.CssClass = "filterOptions";
            }
            else
            {
                ddlFilterByPayed.Enabled = false;

                pnlPayedFilter.CssClass = "filterOptionsOff";
            }
        }

        protected void cbFilterByPermissionsByArticle_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePermissionsByArticleFilter();
        }

        /// <summary>
        /// Same toggle, for the per-article permissions dropdown and panel.
        /// </summary>
        protected void UpdatePermissionsByArticleFilter()
        {
            if (cbFilterByPermissionsByArticle.Checked)
            {
                ddlFilterByPermissionsByArticle.Enabled = true;

                pnlPermissionsByArticleFilter.CssClass = "filterOptions";
            }
            else
            {
                ddlFilterByPermissionsByArticle.Enabled = false;

                pnlPermissionsByArticleFilter.CssClass = "filterOptionsOff";
            }
        }

        protected void ddlOrderBy_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshSecondOrderBy();
        }

        /// <summary>
        /// Refills the secondary sort list and drops the column chosen as the primary sort, so the
        /// same column can't be picked twice.
        /// </summary>
        private void RefreshSecondOrderBy()
        {
            // Read before the refill, because FillOrderByDDL clears the items and the current
            // selection with them.
            string val = ddlOrderBySecond.SelectedValue;

            FillOrderByDDL(ddlOrderBySecond);

            // The empty "none" choice is never removed, so both lists can be left without sorting.
            if (ddlOrderBy.SelectedValue != string.Empty)
            {
                // ListItem equality compares Text and Value, so the primary list's selected item
                // matches the fresh copy in this list, since both lists are filled by the same
                // method.
                ddlOrderBySecond.Items.Remove(ddlOrderBy.SelectedItem);
            }

            // If the old choice was removed (it matched the new primary), the list stays on its
            // first item, "none". Example: both lists on "[Title]" leaves the secondary list at
            // none.
            if (ddlOrderBySecond.Items.FindByValue(val) != null)
            {
                ddlOrderBySecond.SelectedValue = val;
            }
        }

        /// <summary>
        /// Each value is an ORDER BY fragment with a bracketed column name; every choice but the
        /// title sorts descending, and the empty first item means no sorting.
        /// </summary>
        protected void FillOrderByDDL(DropDownList ddlToFill)
        {
            // Clearing makes the method safe to call again on an already filled list; the order of
            // the Add calls is the order shown.
            ddlToFill.Items.Clear();

            ListItem liNone = new ListItem(Localization.GetString("SortNone", LocalResourceFile), string.Empty);

            ddlToFill.Items.Add(liNone);

            ListItem liTitle = new ListItem(Localization.GetString("SortTitle", LocalResourceFile), "[Title]");

            ddlToFill.Items.Add(liTitle);

            ListItem liCreatedDate = new ListItem(Localization.GetString("SortDateCreated", LocalResourceFile), "[CreatedDate] DESC");

            ddlToFill.Items.Add(liCreatedDate);

            ListItem liModifiedDate = new ListItem(Localization.GetString("SortDateUpdated", LocalResourceFile), "[LastModifiedDate] DESC");

            ddlToFill.Items.Add(liModifiedDate);

            ListItem liStartDate = new ListItem(Localization.GetString("SortDateStart", LocalResourceFile), "[StartDate] DESC");

            ddlToFill.Items.Add(liStartDate);

            ListItem liEndDate = new ListItem(Localization.GetString("SortDateEnd", LocalResourceFile), "[EndDate] DESC");

            ddlToFill.Items.Add(liEndDate);

            ListItem liPubDate = new ListItem(Localization.GetString("SortDatePublished", LocalResourceFile), "[PublishedDate] DESC");

            ddlToFill.Items.Add(liPubDate);

            ListItem liExpDate = new ListItem(Localization.GetString("SortDateExpired", LocalResourceFile), "[ExpiredDate] DESC");

            ddlToFill.Items.Add(liExpDate);

            ListItem liListView = new ListItem(Localization.GetString("SortViewCount", LocalResourceFile), "[ListViews] DESC");

            ddlToFill.Items.Add(liListView);

            ListItem liArticleView = new ListItem(Localization.GetString("SortArticleViews", LocalResourceFile), "[ViewCount] DESC");

            ddlToFill.Items.Add(liArticleView);
        }

        protected void ddlOrderBySecond_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshPrimaryOrderBy();
        }

        /// <summary>
        /// Mirror of RefreshSecondOrderBy: refills the primary list, drops the secondary sort
        /// column and restores the old primary choice if it is still there.
        /// </summary>
        private void RefreshPrimaryOrderBy()
        {
            string val = ddlOrderBy.SelectedValue;

            FillOrderByDDL(ddlOrderBy);

            if (ddlOrderBySecond.SelectedValue != string.Empty)
            {
                ddlOrderBy.Items.Remove(ddlOrderBySecond.SelectedItem);
            }

            if (ddlOrderBy.Items.FindByValue(val) != null)
            {
                ddlOrderBy.SelectedValue = val;
            }
        }

        /// <summary>
        /// True for superusers and for members of the portal's administrator role.
        /// </summary>
        protected bool CanAddAttendee
        {
            get
            {
                return UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName);
            }
        }

        /// <summary>
        /// Sorts the attendee grid descending with an empty sort expression.
        /// </summary>
        void SortAttendeesDescending()
        {
            gvEventAttendess.Sort("" , SortDirection.Descending);
        }

        protected void lbAttendeesFilter_Click(object sender, EventArgs e)
        {
            // Payment is enabled before the grid is sorted, so the sort runs with payment already
            // on.
            SetPaymentEnabled(true);
            SortAttendeesDescending();
        }

        /// <summary>
        /// When filters are active and the grid is empty, runs an unfiltered query to tell "no
        /// articles at all" apart from "none match the filters".
        /// </summary>
        private void UpdateArticleListState()
        {
            if (HasActiveFilters && gvArticleList.Rows.Count == 0)
            {
                // Reruns the article query with only the current user id, a "LastModifiedDate
                // DESC" order and the remaining arguments shown here; every other string filter is
                // empty, so any rows left mean articles exist.
                ConfigureArticleQuery(string.Empty, UserId.ToString(), string.Empty, "LastModifiedDate DESC", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 0, 10, true, SqlDateTime.MinValue.Value);

                if (gvArticleList.Rows.Count == 0)
                {
                    // Still empty with the filters dropped: the page shows the no-articles panel
                    // instead of the grid wrapper.
                    pnlArticleListWrapper.Visible = false;
                    pnlNoArticles.Visible = true;

                    // The resource path has "adminmanager.ascx.resx" removed before lookup;
                    // Replace is case-sensitive, so a path spelled differently is used as it is.
                    liInfoNoArticles.Text = Localization.GetString("InfoNoArticles", LocalResourceFile.Replace("adminmanager.ascx.resx", ""));

                    hlAddNewArticle.Visible = true;
                    // The add link points at the "<article>" page for this tab and module, with
                    // the article filter as its one extra parameter.
                    hlAddNewArticle.NavigateUrl = LinkManager.UrlResolve.GetUrl(TabId, ModuleId, "<article>", NewsPortalSettings().UseAdminNoSkinUrl, new List<string> { ArticleFilter });
                }
                else
                {
                    // Articles exist but none match the filters, so only the grid is hidden and
                    // the no-match message is shown.
                    gvArticleList.Visible = false;
                    pnlNoArticlesMatched.Visible = true;
                    liNoMatchingArticles.Text = "<div class=\"infoText\"><div class=\"DNNRedText\">" + Localization.GetString("NoMatchingArticles", LocalResourceFile) + "</div></div>";
                }
            }
            else
            {
                // With no active filter, an empty grid can only mean there are no articles, so no
                // second query is run.
                if (gvArticleList.Rows.Count == 0)
                {
                    pnlArticleListWrapper.Visible = false;
                    pnlNoArticles.Visible = true;

                    liInfoNoArticles.Text = Localization.GetString("InfoNoArticles", LocalResourceFile);

                    hlAddNewArticle.Visible = true;
                    hlAddNewArticle.NavigateUrl = LinkManager.UrlResolve.GetUrl(TabId, ModuleId, "<article>", NewsPortalSettings().UseAdminNoSkinUrl, new List<string> { ArticleFilter });
                }
                else
                {
                    // The grid has rows, so the no-articles panel is hidden.
                    pnlNoArticles.Visible = false;
                    // The no-match message stays while the filter handler keeps the grid hidden.
                    pnlNoArticlesMatched.Visible = !gvArticleList.Visible;
                }
            }
        }

        /// <summary>
        /// Loads this page's localized strings into fields from LocalResourceFile, then localizes
        /// the header text of six grids.
        /// </summary>
        private void LoadLocalizedText()
        {
            topControlTitle = Localization.GetString("TopControlTitle", LocalResourceFile);
            filterBy = Localization.GetString("FilterBy", LocalResourceFile);
            confirmation = Localization.GetString("Confirmation.Text", LocalResourceFile);
            selectAction = Localization.GetString("SelectAction.Text", LocalResourceFile);
            reserved = Localization.GetString("Reserved.Text", LocalResourceFile);
            totalSeats = Localization.GetString("TotalSeats.Text", LocalResourceFile);
            remaining = Localization.GetString("Remaining.Text", LocalResourceFile);
            unlimited = Localization.GetString("Unlimited.Text", LocalResourceFile);
            recurring = Localization.GetString("Recurring.Text", LocalResourceFile);
            yes = Localization.GetString("Yes.Text", LocalResourceFile);
            no = Localization.GetString("No.Text", LocalResourceFile);
            owner = Localization.GetString("Owner.Text", LocalResourceFile);
            waitingForApproval = Localization.GetString("WaitingForApproval.Text", LocalResourceFile);
            fee = Localization.GetString("Fee.Text", LocalResourceFile);
            free = Localization.GetString("Free.Text", LocalResourceFile);
            registrationDate = Localization.GetString("RegistrationDate.Text", LocalResourceFile);
            cancellationDate = Localization.GetString("CancellationDate.Text", LocalResourceFile);
            activeReg = Localization.GetString("ActiveReg.Text", LocalResourceFile);
            notVerified = Localization.GetString("NotVerified.Text", LocalResourceFile);
            verified = Localization.GetString("Verified.Text", LocalResourceFile);
            alreadyRejected = Localization.GetString("AlreadyRejected.Text", LocalResourceFile);
            eventRegistrationUserdata = Localization.GetString("EventRegistrationUserdata.Text", LocalResourceFile);
            createEmailTemplate = Localization.GetString("CreateEmailTemplate.Text", LocalResourceFile);
            fileName = Localization.GetString("FileName.Text", LocalResourceFile);
            instant = Localization.GetString("Instant.Text", LocalResourceFile);
            days = Localization.GetString("Days.Text", LocalResourceFile);
            hours = Localization.GetString("Hours.Text", LocalResourceFile);
            minutes = Localization.GetString("Minutes.Text", LocalResourceFile);
            before = Localization.GetString("Before.Text", LocalResourceFile);
            noStatus = Localization.GetString("NoStatus.Text", LocalResourceFile);
            sent = Localization.GetString("Sent.Text", LocalResourceFile);
            pending = Localization.GetString("Pending.Text", LocalResourceFile);
            registrationID = Localization.GetString("RegistrationID.Text", LocalResourceFile);
            // These three keys carry their Yes, No or Maybe suffix after ".Text".
            locUserStatusYes = Localization.GetString("UserStatus.Text.Yes", LocalResourceFile);
            locUserStatusNo = Localization.GetString("UserStatus.Text.No", LocalResourceFile);
            locUserStatusMaybe = Localization.GetString("UserStatus.Text.Maybe", LocalResourceFile);
            emailEventLinks = Localization.GetString("EmailEventLinks.Text", LocalResourceFile);
            emailNotificationTemplates = Localization.GetString("EmailNotificationTemplates.Text", LocalResourceFile);
            approvalNeeded = Localization.GetString("ApprovalNeeded.Text", LocalResourceFile);
            newEventRegistration = Localization.GetString("NewEventRegistration.Text", LocalResourceFile);
            verifyingRegistrationForUnregisteredUsers = Localization.GetString("VerifyingRegistrationForUnregisteredUsers.Text", LocalResourceFile);
            awaitingRegistrationApproval = Localization.GetString("AwaitingRegistrationApproval.Text", LocalResourceFile);
            rejectRegistration = Localization.GetString("RejectRegistration.Text", LocalResourceFile);
            confirmRegistration = Localization.GetString("ConfirmRegistration.Text", LocalResourceFile);
            paymentRequest = Localization.GetString("PaymentRequest.Text", LocalResourceFile);
            unregisterNotification = Localization.GetString("UnregisterNotification.Text", LocalResourceFile);
            emailSettings = Localization.GetString("EmailSettings.Text", LocalResourceFile);
            emailLog = Localization.GetString("EmailLog.Text", LocalResourceFile);
            // Localize grid view headers
            GridViewHelper.LocalizeHeaderColumns(gvArticleList, LocalResourceFile);
            GridViewHelper.LocalizeHeaderColumns(gvEventAttendess, LocalResourceFile);
            GridViewHelper.LocalizeHeaderColumns(gvAddusersFromRoles, LocalResourceFile);
            GridViewHelper.LocalizeHeaderColumns(gvAddedUsersToEvent, LocalResourceFile);
            GridViewHelper.LocalizeHeaderColumns(gvSendToEmail, LocalResourceFile);
            GridViewHelper.LocalizeHeaderColumns(gvPostSettingsList, LocalResourceFile);
        }


    }
}
