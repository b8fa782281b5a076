/*
 * Handles the event manager's list grids and the invitation recipient lists. The article grid
 * marks the currently selected article's row for editing, and its footer is merged into one cell.
 * Page-size dropdowns reset paging and re-query, and for authors limited to their own articles the
 * query is narrowed to their own entries. The object data source handlers cancel queries the page
 * may not run and publish localized totals. Three recipient lists (roles to invite, roles to add
 * users from, and single users) live in DataSets that are rebuilt from the rows of their grid when
 * the DataSet has no tables, then changed and bound back to the grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Users.Social;
using DotNetNuke.Framework.JavaScriptLibraries;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using EvriRen.Modules.LanraVexnews.Library;
using SettingsController = EvriRen.Modules.LanraVexnews.Classes.SettingsController;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : AdminModuleBase
    {
        /// <summary>
        /// Runs before the article grid renders and marks at most one row as the edit row. A row
        /// matches when its hidden article id equals the current article's id. For a recurring
        /// article the hidden recurring id must match as well, so a row with the same article id
        /// but another occurrence is passed over and the search goes on.
        /// </summary>
        protected void gvArticleList_PreRender(object sender, EventArgs e)
        {
            // Need to programmatically select the edit row for the selected article
            if (gvArticleList.Rows.Count > 0)
            {
                // select the selected item if present
                if (CurrentArticleInfo().ArticleID != 0)
                {
                    // go through rows to find the appropriate row
                    foreach (GridViewRow gvr in gvArticleList.Rows)
                    {
                        var hf = (HiddenField) gvr.FindControl("hfArticleId");
                        if (hf != null)
                        {
                            if (hf.Value == CurrentArticleInfo().ArticleID.ToString())
                            {
                                // A recurring article can appear on several rows with one article
                                // id, so for it the article id alone does not pick a row.
                                if (CurrentArticleInfo().RecurringID.HasValue)
                                {
                                    var hfRecurring = (HiddenField) gvr.FindControl("hfRecurringId");
                                    if (hfRecurring != null && !string.IsNullOrEmpty(hfRecurring.Value) &&
                                        hfRecurring.Value ==
                                        CurrentArticleInfo().RecurringID.ToString())
                                    {
                                        // Edit state changes how the row is rendered; the loop
                                        // stops at the first matching row.
                                        gvr.RowState = DataControlRowState.Edit;
                                        break;
                                    }
                                }
                                else
                                {
                                    gvr.RowState = DataControlRowState.Edit;
                                    break;
                                }
                            }
                        }
                        // Reached for every row; a row where FindControl found nothing has no
                        // field to dispose. Disposing only affects the HiddenField of this row.
                        if (hf != null) hf.Dispose();
                    }
                }

                // Removes extra text columns from footer to prevent striping issues
                if (gvArticleList.FooterRow != null)
                {
                    // Every footer cell except the first is removed from the end backwards, then
                    // the first cell spans the whole width. For example, with 5 cells, cells 4, 3,
                    // 2 and 1 are removed and cell 0 gets ColumnSpan 5.
                    int totalcolumns = gvArticleList.FooterRow.Cells.Count;
                    for (int i = totalcolumns - 1; i > 0; i--)
                        gvArticleList.FooterRow.Cells.RemoveAt(i);
                    gvArticleList.FooterRow.Cells[0].ColumnSpan = totalcolumns;
                }
            }
        }

        /// <summary>
        /// Changes the article grid's page size. When the filter panel is visible, the list state
        /// is saved to the cookie and the filters are restored from it, and the method returns
        /// without configuring a query itself. Otherwise the query is rebuilt according to the
        /// user's rights.
        /// </summary>
        protected void ddlEventListNumberOfRows_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Goes back to the first page so the old page index is not applied to the new page
            // size.
            gvArticleList.PageIndex = 0;

            if (GetFilterVisible())
            {
                SaveListStateCookie(false);
                RestoreFiltersFromCookie(false);
                return;
            }

            int iNumOfRows;
            // A selected value that is not a number falls back to 10 rows per page.
            if (!int.TryParse(ddlEventListNumberOfRows.SelectedValue, out iNumOfRows))
                iNumOfRows = 10;

            // Superusers and portal administrators get the query with no author restriction.
            if (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName))
            {
                ConfigureArticleQuery("", "", "", "Date", "", "", "", "", "", "", "", 0, iNumOfRows, true, SqlDateTime.MinValue.Value);
            }
            else
            {
                // Authors limited to their own articles get the author dropdown reduced to their
                // own "User:" + UserId entry, and the query is given their UserId.
                if (ModuleSettings().UserCanEditOnlyTheirArticles)
                {
                    // If user is an author only show their articles
                    cbFilterByGroupOrAuthor.Checked = true;

                    // The author list is rebuilt first so that the current user's "User:" + UserId
                    // entry can be looked up in it.
                    UpdateGroupOrAuthorFilter();
                    try
                    {
                        // ddlCount holds the current item count and shrinks with each removal, so
                        // the loop bound follows the list as it gets shorter.
                        int ddlCount = ddlFilterByGroupOrAuthor.Items.Count;
                        if (ddlFilterByGroupOrAuthor.Items.Count > 0)
                        {
                            // If the user has no entry in the list, all items are cleared, so no
                            // other author can be picked.
                            if (ddlFilterByGroupOrAuthor.Items.FindByValue("User:" + UserId.ToString()) != null)
                            {
                                ddlFilterByGroupOrAuthor.SelectedValue = "User:" + UserId.ToString();
                                for (int i = 0; i < ddlCount; i++)
                                {
                                    // Removing at i shifts later items down, so i and ddlCount are
                                    // both stepped back to re-examine the same index. For example,
                                    // with items [User:1, User:7, Group:3] and UserId 7, User:1 goes at i=0,
                                    // User:7 is kept at i=0, then Group:3 goes at i=1, leaving only User:7.
                                    if (ddlFilterByGroupOrAuthor.Items[i].Value != "User:" + UserId.ToString())
                                    {
                                        ddlFilterByGroupOrAuthor.Items.RemoveAt(i);
                                        i--;
                                        ddlCount--;
                                    }
                                }
                            } //if
                            else
                                ddlFilterByGroupOrAuthor.Items.Clear();
                        } //if
                    }
                    catch
                    {
                    }

                    // The checkbox and dropdown are disabled so the user cannot widen the filter;
                    // the restriction goes into the query through the UserId argument instead.
                    cbFilterByGroupOrAuthor.Enabled = false;
                    cbFilterByGroupOrAuthor.Checked = false;
                    ddlFilterByGroupOrAuthor.Enabled = false;

                    ConfigureArticleQuery("", UserId.ToString(), "", "Date", "", "", "", "", "", "", "", 0, iNumOfRows, true, SqlDateTime.MinValue.Value);
                }
                else
                {
                    ConfigureArticleQuery("", "", "", "Date", "", "", "", "", "", "", "", 0, iNumOfRows, true, SqlDateTime.MinValue.Value);
                }
            } //if
        }

        /// <summary>
        /// Changes the attendee grid's page size, going back to page 0 and using 10 rows when the
        /// selected value is not a number.
        /// </summary>
        protected void gvEventAttendessNumberOfRows_SelectedIndexChanged(object sender, EventArgs e)
        {
            gvEventAttendess.PageIndex = 0;

            int iNumOfRows;
            if (!int.TryParse(gvEventAttendessNumberOfRows.SelectedValue, out iNumOfRows))
                iNumOfRows = 10;
            // Rebinds for the article and recurrence held in articleId and recurringId, starting
            // at row 0.
            BindAttendeesGrid(articleId, recurringId, 0, iNumOfRows);
        }

        /// <summary>
        /// Cancels the article query when the page denies access. The check on the query parameter
        /// is separate from the access check and can cancel as well; neither check sets Cancel back
        /// to false.
        /// </summary>
        protected void odsGetPagedArticlesByUser_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            if (!CanAccess)
                e.Cancel = true;

            // If an "Events" parameter is present, any value other than "1" stops the query; if
            // the parameter is missing, the query is not blocked here.
            if (QueryParams.ContainsKey("Events"))
                if (QueryParams["Events"] != "1")
                    e.Cancel = true;
        }

        /// <summary>
        /// Sets TotalCount only when the return value's text parses as an integer, such as a row
        /// count; other return values leave it unchanged.
        /// </summary>
        protected void odsGetPagedArticlesByUser_Selected(object sender, ObjectDataSourceStatusEventArgs e)
        {
            int n = 0;
            if (Int32.TryParse(e.ReturnValue.ToString(), out n))
            {
                // The TOTALILIST resource is used as a format string for the count. For example,
                // with n = 42 and a resource "Total: {0}" the result is "Total: 42". If the
                // resource is empty, the bare number is shown.
                string totalCount = Localization.GetString("TOTALILIST", LocalResourceFile);
                if (string.IsNullOrEmpty(totalCount))
                    TotalCount = n.ToString();
                else
                    TotalCount = String.Format(totalCount, n);
            }
        }

        /// <summary>
        /// Attendee query is cancelled whenever the page denies access.
        /// </summary>
        protected void odsGetListOfAttendess_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            if (!CanAccess)
                e.Cancel = true;
        }

        /// <summary>
        /// Same count handling as the article list, but the text goes to TotalCountListOfAttendess.
        /// </summary>
        protected void odsGetListOfAttendess_Selected(object sender, ObjectDataSourceStatusEventArgs e)
        {
            int n = 0;
            if (Int32.TryParse(e.ReturnValue.ToString(), out n))
            {
                string totalCount = Localization.GetString("TOTALILIST", LocalResourceFile);
                if (string.IsNullOrEmpty(totalCount))
                    TotalCountListOfAttendess = n.ToString();
                else
                    TotalCountListOfAttendess = String.Format(totalCount, n);
            }
        }

        #region Send to section

        /// <summary>
        /// Adds the role selected in the dropdown to the list of roles that receive invitations. An
        /// id that is not a number, or one with no role in this portal, shows the ERRORDROPDOWN
        /// message and changes nothing.
        /// </summary>
        protected void lbRoleAdd_Click(object sender, EventArgs e)
        {
            int iRoleId;
            if (!int.TryParse(ddlSendToDNNRole.SelectedValue, out iRoleId))
            {
                lblSendInvitationsInfo.CssClass = Constants.ForegroundClassFailure;
                lblSendInvitationsInfo.Text = Localization.GetString("ERRORDROPDOWN", LocalResourceFile);
                return;
            }

            var roleController = new RoleController();
            var role = roleController.GetRole(iRoleId, PortalId);
            if (role == null)
            {
                lblSendInvitationsInfo.CssClass = Constants.ForegroundClassFailure;
                lblSendInvitationsInfo.Text = Localization.GetString("ERRORDROPDOWN", LocalResourceFile);
                return;
            }

            // When the DataSet has no tables, the EventSendToRole table is built and filled from
            // the grid's current rows, so the new role is added after the entries already shown.
            if (sendToRolesDataSet.Tables.Count == 0)
            {
                // add columns
                sendToRolesDataSet.Clear();
                sendToRolesDataSet.Tables.Add("EventSendToRole");
                sendToRolesDataSet.Tables[0].Columns.Add("RoleId", typeof (int));
                sendToRolesDataSet.Tables[0].Columns.Add("RoleName", typeof (string));
                // get data
                foreach (GridViewRow gvr in gvSendToRoles.Rows)
                {
                    var dr = sendToRolesDataSet.Tables[0].NewRow();
                    dr["RoleId"] = Convert.ToInt32(((HiddenField) gvr.FindControl("RoleId")).Value);
                    dr["RoleName"] = ((Label) gvr.FindControl("RoleName")).Text;
                    sendToRolesDataSet.Tables[0].Rows.Add(dr);
                    sendToRolesDataSet.Tables[0].AcceptChanges();
                } //foreach
            } //if
            // check for double entry...
            var bItemAlreadyAdded = false;
            // The duplicate check reads the grid rows, not the DataSet, and compares the hidden
            // RoleId with the chosen role's id.
            foreach (GridViewRow gvr in gvSendToRoles.Rows)
            {
                int iRoleid = 0;
                var hf = (HiddenField) gvr.FindControl("RoleId");
                if (int.TryParse(hf.Value, out iRoleid) && role.RoleID == iRoleid)
                {
                    bItemAlreadyAdded = true;
                }
            }
            // The role is taken out of the dropdown whether or not it was a duplicate, so it
            // cannot be picked again; a new ListItem with the role's name and id is used to find
            // the entry.
            if (ddlSendToDNNRole.Items.FindByValue(role.RoleID.ToString()) != null)
                ddlSendToDNNRole.Items.Remove(new ListItem(role.RoleName, role.RoleID.ToString()));
            // A duplicate shows the USERALREADYINLIST message and leaves the list as it was.
            if (bItemAlreadyAdded)
            {
                lblSendInvitationsInfo.CssClass = Constants.ForegroundClassFailure;
                lblSendInvitationsInfo.Text = Localization.GetString("USERALREADYINLIST", LocalResourceFile);
            }
            else
            {
                // The new role goes in as a RoleId and RoleName row, the same columns the grid
                // rows are read back from.
                DataRow dr = sendToRolesDataSet.Tables[0].NewRow();
                dr["RoleId"] = role.RoleID;
                dr["RoleName"] = role.RoleName;
                sendToRolesDataSet.Tables[0].Rows.Add(dr);
                sendToRolesDataSet.Tables[0].AcceptChanges();

                gvSendToRoles.DataSource = sendToRolesDataSet;
                gvSendToRoles.DataBind();
                sendToRolesDataSet.Dispose();

                tbxSendToUserName.Text = string.Empty;

                lblSendInvitationsInfo.CssClass = Constants.ForegroundClassSuccess;
                // The role name is HTML-encoded before it is placed between the ADDED and ADDEDTO
                // resource texts.
                lblSendInvitationsInfo.Text = Localization.GetString("ADDED", LocalResourceFile) + HttpUtility.HtmlEncode(role.RoleName) +
                                              Localization.GetString("ADDEDTO", LocalResourceFile);
            }
        }

        /// <summary>
        /// Handles the Remove button of the invitation role grid; its command argument carries the
        /// role id.
        /// </summary>
        protected void gvSendToRoles_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // If multiple ButtonField column fields are used, use the
            // CommandName property to determine which button was clicked.

            if (e.CommandName == "Remove")
            {
                int iRoleId = 0;
                if (int.TryParse(e.CommandArgument.ToString(), out iRoleId))
                {
                    // The table is rebuilt from the grid rows, leaving out the removed role. If
                    // the DataSet already has tables, this step is skipped and the grid is bound
                    // to its current contents.
                    if (sendToRolesDataSet.Tables.Count == 0)
                    {
                        // add columns
                        sendToRolesDataSet.Clear();
                        sendToRolesDataSet.Tables.Add("EventSendToRole");
                        sendToRolesDataSet.Tables[0].Columns.Add("RoleId", typeof(int));
                        sendToRolesDataSet.Tables[0].Columns.Add("RoleName", typeof(string));
                        // get data
                        foreach (GridViewRow gvr in gvSendToRoles.Rows)
                        {
                            // Rows for other roles are copied over; the removed role's row is not
                            // copied, and its name and id go back into the dropdown if they are
                            // not already there, so it can be chosen again.
                            if (iRoleId != Convert.ToInt32(((HiddenField)gvr.FindControl("RoleId")).Value))
                            {
                                var dr = sendToRolesDataSet.Tables[0].NewRow();
                                dr["RoleId"] = Convert.ToInt32(((HiddenField)gvr.FindControl("RoleId")).Value);
                                dr["RoleName"] = ((Label)gvr.FindControl("RoleName")).Text;
                                sendToRolesDataSet.Tables[0].Rows.Add(dr);
                                sendToRolesDataSet.AcceptChanges();
                            }
                            else if (ddlSendToDNNRole.Items.FindByValue(iRoleId.ToString()) == null)
                            {
                                // Return role to dropdownlist
                                ddlSendToDNNRole.Items.Add(new ListItem(((Label) gvr.FindControl("RoleName")).Text,
                                                                        iRoleId.ToString()));
                            }
                        }
                    }
                    // Binding to the rebuilt table removes the role from the grid.
                    gvSendToRoles.DataSource = sendToRolesDataSet;
                    gvSendToRoles.DataBind();
                    sendToRolesDataSet.Dispose();
                }
            }
        }

        #endregion

        #region Add users from role box

        /// <summary>
        /// Adds a role to the list of roles whose users are added to the event. It follows the same
        /// steps as the invitation role list, but uses ddlAddUsersFromRole, gvAddusersFromRoles and
        /// the EventSendFromRole table.
        /// </summary>
        protected void lbAddUsersFromRole_Click(object sender, EventArgs e)
        {
            int iRoleId;
            if (!int.TryParse(ddlAddUsersFromRole.SelectedValue, out iRoleId))
            {
                lblSendInvitationsInfo.CssClass = Constants.ForegroundClassFailure;
                lblSendInvitationsInfo.Text = Localization.GetString("ERRORDROPDOWN", LocalResourceFile);
                return;
            }

            var roleController = new RoleController();
            var role = roleController.GetRole(iRoleId, PortalId);
            if (role == null)
            {
                lblSendInvitationsInfo.CssClass = Constants.ForegroundClassFailure;
                lblSendInvitationsInfo.Text = Localization.GetString("ERRORDROPDOWN", LocalResourceFile);
                return;
            }

            // Built and filled from the grid only when the DataSet has no tables, so entries
            // already shown are kept.
            if (addUsersRolesDataSet.Tables.Count == 0)
            {
                // add columns
                addUsersRolesDataSet.Clear();
                addUsersRolesDataSet.Tables.Add("EventSendFromRole");
                addUsersRolesDataSet.Tables[0].Columns.Add("RoleId", typeof (int));
                addUsersRolesDataSet.Tables[0].Columns.Add("RoleName", typeof (string));
                // get data
                foreach (GridViewRow gvr in gvAddusersFromRoles.Rows)
                {
                    DataRow dr = addUsersRolesDataSet.Tables[0].NewRow();
                    dr["RoleId"] = Convert.ToInt32(((HiddenField) gvr.FindControl("RoleId")).Value);
                    dr["RoleName"] = ((Label) gvr.FindControl("RoleName")).Text;
                    addUsersRolesDataSet.Tables[0].Rows.Add(dr);
                    addUsersRolesDataSet.Tables[0].AcceptChanges();
                } //foreach
            } //if
            // check for double entry...
            var bItemAlreadyAdded = false;
            // Duplicate check against the role ids stored in the grid's hidden fields.
            foreach (GridViewRow gvr in gvAddusersFromRoles.Rows)
            {
                var uiRoleid = 0;
                var hf = (HiddenField) gvr.FindControl("RoleId");
                if (int.TryParse(hf.Value, out uiRoleid) && role.RoleID == uiRoleid)
                {
                    bItemAlreadyAdded = true;
                }
            }
            // The role leaves the dropdown even when it was a duplicate.
            if (ddlAddUsersFromRole.Items.FindByValue(role.RoleID.ToString()) != null)
                ddlAddUsersFromRole.Items.Remove(new ListItem(role.RoleName, role.RoleID.ToString()));
            if (bItemAlreadyAdded)
            {
                lblSendInvitationsInfo.CssClass = Constants.ForegroundClassFailure;
                lblSendInvitationsInfo.Text = Localization.GetString("USERALREADYINLIST", LocalResourceFile);
            }
            else
            {
                DataRow dr = addUsersRolesDataSet.Tables[0].NewRow();
                dr["RoleId"] = role.RoleID;
                dr["RoleName"] = role.RoleName;
                addUsersRolesDataSet.Tables[0].Rows.Add(dr);
                addUsersRolesDataSet.Tables[0].AcceptChanges();

                // After the new row is added, the grid is bound to the DataSet and the username
                // box is cleared.
                gvAddusersFromRoles.DataSource = addUsersRolesDataSet;
                gvAddusersFromRoles.DataBind();
                addUsersRolesDataSet.Dispose();

                tbxSendToUserName.Text = string.Empty;

                lblSendInvitationsInfo.CssClass = Constants.ForegroundClassSuccess;
                lblSendInvitationsInfo.Text = Localization.GetString("ADDED", LocalResourceFile) + HttpUtility.HtmlEncode(role.RoleName) +
                                              Localization.GetString("ADDEDTO", LocalResourceFile);
            }
        }

        /// <summary>
        /// Removes a role from the add-users-from-role grid, using the role id in the command
        /// argument.
        /// </summary>
        protected void gvAddusersFromRoles_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // If multiple ButtonField column fields are used, use the
            // CommandName property to determine which button was clicked.

            if (e.CommandName == "Remove")
            {
                int iRoleId = 0;
                if (int.TryParse(e.CommandArgument.ToString(), out iRoleId))
                {
                    // Only when the DataSet has no tables is it rebuilt from the grid rows without
                    // the removed role.
                    if (addUsersRolesDataSet.Tables.Count == 0)
                    {
                        // add columns
                        addUsersRolesDataSet.Clear();
                        addUsersRolesDataSet.Tables.Add("EventSendFromRole");
                        addUsersRolesDataSet.Tables[0].Columns.Add("RoleId", typeof(int));
                        addUsersRolesDataSet.Tables[0].Columns.Add("RoleName", typeof(string));
                        // get data
                        foreach (GridViewRow gvr in gvAddusersFromRoles.Rows)
                        {
                            // The removed role is put back into ddlAddUsersFromRole unless it is
                            // already there; every other row is kept.
                            if (iRoleId != Convert.ToInt32(((HiddenField)gvr.FindControl("RoleId")).Value))
                            {
                                var dr = addUsersRolesDataSet.Tables[0].NewRow();
                                dr["RoleId"] = Convert.ToInt32(((HiddenField)gvr.FindControl("RoleId")).Value);
                                dr["RoleName"] = ((Label)gvr.FindControl("RoleName")).Text;
                                addUsersRolesDataSet.Tables[0].Rows.Add(dr);
                                addUsersRolesDataSet.AcceptChanges();
                            }
                            else if (ddlAddUsersFromRole.Items.FindByValue(iRoleId.ToString()) == null)
                            {
                                // Return role to dropdownlist
                                ddlAddUsersFromRole.Items.Add(new ListItem(((Label)gvr.FindControl("RoleName")).Text,
                                                                        iRoleId.ToString()));
                            }
                        }
                    }
                    // Rebinding shows the list without the removed role.
                    gvAddusersFromRoles.DataSource = addUsersRolesDataSet;
                    gvAddusersFromRoles.DataBind();
                    addUsersRolesDataSet.Dispose();
                }
            }
        }

        #endregion

        #region Send to

        /// <summary>
        /// Adds one user, found by username in this portal, to the single-user recipient list.
        /// </summary>
        protected void lbUsernameAdd_Click(object sender, EventArgs e)
        {
            // Leading and trailing spaces are trimmed before the lookup; if no user is found,
            // ERRORNOUSER is shown and nothing changes.
            string sUserName = tbxSendToUserName.Text.Trim();
            var userController = new UserController();
            var sendToUser = UserController.GetUserByName(PortalId, sUserName);
            if (sendToUser == null)
            {
                lblSendInvitationsInfo.CssClass = Constants.ForegroundClassFailure;
                lblSendInvitationsInfo.Text = Localization.GetString("ERRORNOUSER", LocalResourceFile);
                return;
            }

            // The EventSendToUsers table holds UserId, DisplayName and Email. It is filled from
            // the grid rows, where the email comes from a hidden field and the display name from a
            // label.
            if (sendToUsersDataSet.Tables.Count == 0)
            {
                // add columns
                sendToUsersDataSet.Clear();
                sendToUsersDataSet.Tables.Add("EventSendToUsers");
                sendToUsersDataSet.Tables[0].Columns.Add("UserId", typeof (int));
                sendToUsersDataSet.Tables[0].Columns.Add("DisplayName", typeof (string));
                sendToUsersDataSet.Tables[0].Columns.Add("Email", typeof (string));
                // get data
                foreach (GridViewRow gvr in gvSendToUsers.Rows)
                {
                    DataRow dr = sendToUsersDataSet.Tables[0].NewRow();
                    dr["UserId"] = Convert.ToInt32(((HiddenField) gvr.FindControl("UserID")).Value);
                    dr["DisplayName"] = ((Label) gvr.FindControl("UserDisplayName")).Text;
                    dr["Email"] = ((HiddenField) gvr.FindControl("UserEmail")).Value;
                    sendToUsersDataSet.Tables[0].Rows.Add(dr);
                    sendToUsersDataSet.Tables[0].AcceptChanges();
                } //foreach
            } //if
            // check for double entry...
            var bItemAlreadyAdded = false;
            // Duplicates are found by UserID in the grid's hidden fields; unlike the role lists,
            // no dropdown is changed.
            foreach (GridViewRow gvr in gvSendToUsers.Rows)
            {
                int iUserId = 0;
                var hf = (HiddenField) gvr.FindControl("UserID");
                if (int.TryParse(hf.Value, out iUserId) && sendToUser.UserID == iUserId)
                {
                    bItemAlreadyAdded = true;
                }
            }
            if (bItemAlreadyAdded)
            {
                lblSendInvitationsInfo.CssClass = Constants.ForegroundClassFailure;
                lblSendInvitationsInfo.Text = Localization.GetString("USERALREADYINLIST", LocalResourceFile);
            }
            else
            {
                // The row uses the user's current DisplayName and Email from the lookup, not text
                // typed by the user.
                DataRow dr = sendToUsersDataSet.Tables[0].NewRow();
                dr["UserId"] = sendToUser.UserID;
                dr["DisplayName"] = sendToUser.DisplayName;
                dr["Email"] = sendToUser.Email;
                sendToUsersDataSet.Tables[0].Rows.Add(dr);
                sendToUsersDataSet.Tables[0].AcceptChanges();

                // Both user grids are bound to the same table, so they show the same list.
                gvSendToUsers.DataSource = sendToUsersDataSet;
                gvSendToUsers.DataBind();
                // The same picker chooses the single users that are added to an event.
                gvAddedUsersToEvent.DataSource = sendToUsersDataSet;
                gvAddedUsersToEvent.DataBind();
                sendToUsersDataSet.Dispose();

                tbxSendToUserName.Text = string.Empty;

                lblSendInvitationsInfo.CssClass = Constants.ForegroundClassSuccess;
                // The message puts the HTML-encoded display name in quotes before the ADDEDTO
                // text, with no ADDED prefix.
                lblSendInvitationsInfo.Text = "\"" + HttpUtility.HtmlEncode(sendToUser.DisplayName) +
                                              Localization.GetString("ADDEDTO", LocalResourceFile);
            }
        }

        #endregion
    }
}
