/*
 * Sets up the event manager page and builds its category tree. Page_Init loads portal and then
 * module settings, resolves the resource files, and copies the query string into QueryParams. It
 * then reads the article, detail and category ids from those parameters. It sets CanAccess from
 * sign-in, admin role, the requested view and edit permissions, and every failed check or caught
 * exception sets CanAccess to false. RenderCategoryTree writes a nested ul/li tree of event types
 * into pnlDinamicTreeView, recursing through the pEventType parent column, and reads openIn,
 * SelectedCategoryId, ShowAllItems and SelectedIds as it goes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Skins.Controls;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
using EvriRen.Modules.LanraVexnews.Library;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : AdminModuleBase
    {

        /// <summary>
        /// Written unquoted as the first argument of every node's getEventData call, so it is
        /// emitted as a script expression.
        /// </summary>
        protected string openIn;

        /// <summary>
        /// Filled from the newsid parameter; 0 means no article, which drives several access checks
        /// in Page_Init.
        /// </summary>
        private int articleId = 0;
        /// <summary>
        /// Stays null unless an article id is present and the chosen part of detailid parses as an
        /// integer.
        /// </summary>
        private int? recurringId;
        /// <summary>
        /// Taken from the first comma-separated part of detailid.
        /// </summary>
        private int eventUserId = 0;
        /// <summary>
        /// Taken from the categoryid parameter; stays 0 if it is missing or not a number.
        /// </summary>
        private int eventUserItemId = 0;
        /// <summary>
        /// Null until Page_Init fills it, so nothing may read it before Page_Init has run. Its
        /// default comparer is case-sensitive, so "newsid" and "NewsID" are different keys.
        /// </summary>
        private Dictionary<string, string> QueryParams = null;
        /// <summary>
        /// A tree node whose EventTypeId equals this value gets the extra "open" class.
        /// </summary>
        private int SelectedCategoryId = 0;
            /// <summary>
            /// Receives all tree markup, as literal controls mixed with real drop-down and checkbox
            /// controls.
            /// </summary>
            protected PlaceHolder pnlDinamicTreeView;

        /// <summary>
        /// Renders one node and, through recursion, its whole subtree. A node with children emits
        /// an li and a ul holding its children; a leaf emits only an li. The closing li is always
        /// added at the end.
        /// </summary>
        private void RenderCategoryTree(DataTable tblITemList, DataRow rowParentRow)
        {
            // Clone copies only the schema. This table collects the direct children so they can be
            // counted and iterated.
            DataTable tblChildItemList = tblITemList.Clone();
            // Matches rows whose parent column equals this node's id; for example, an EventTypeId
            // of 7 gives the filter "pEventType = 7".
            DataRow[] childRows = tblITemList.Select("pEventType = " + rowParentRow["EventTypeId"]);

            foreach (DataRow childRow in childRows)
                tblChildItemList.ImportRow(childRow);


            // Having children decides whether a nested ul is written.
            if (tblChildItemList.Rows.Count > 0)
            { // Display child level
                // Each node gets its own drop-down, all bound to the same CategoryItems source
                // with Text/Value fields.
                DropDownList ddlPermitionLevel = new DropDownList();
                ddlPermitionLevel.DataSource = CategoryItems;
                ddlPermitionLevel.DataTextField = "Text";
                ddlPermitionLevel.DataValueField = "Value";
                ddlPermitionLevel.DataBind();
                // The ID joins ModuleId and EventTypeId so that two copies of this module on one
                // page produce different IDs. The parts between are the hidden strings 5020 and
                // 5030, the names the e-mail settings view and its save find the drop-down by.
                ddlPermitionLevel.ID = StringResources.StringLookup.XTeXSOS9RL(5020) + ModuleId + StringResources.StringLookup.XTeXSOS9RL(5030) + rowParentRow["EventTypeId"].ToString();
                CheckBox chkFolder = new CheckBox();
                chkFolder.Checked = true;
                chkFolder.Visible = false;
                // For example, ModuleId 412 and EventTypeId 7 give "chkFolder412ID7".
                chkFolder.ID = "chkFolder" + ModuleId + "ID" + rowParentRow["EventTypeId"].ToString();
                // The class joins TypeNameKey with "closed", plus " open" for the selected
                // category, e.g. "Meetings closed open".
                pnlDinamicTreeView.Controls.Add(new LiteralControl("<li class=\"" + rowParentRow["TypeNameKey"].ToString() + " closed" + ((SelectedCategoryId == Convert.ToInt32(rowParentRow["EventTypeId"])) ? " open" : "") + "\">"));
                pnlDinamicTreeView.Controls.Add(new LiteralControl("<input type=\"checkbox\" name=\"chk\" />"));
                pnlDinamicTreeView.Controls.Add(new LiteralControl("<span class=\"PermissionsGroups active folder-node\">"));
                // Adding the checkbox before the next line reads its ClientID lets that ClientID
                // reflect its place in the page. Because Visible is false, the checkbox itself
                // renders no markup.
                pnlDinamicTreeView.Controls.Add(chkFolder);
                // The hidden input carries TypeNameKey under an id derived from the checkbox's
                // ClientID, giving the client side a per-node lookup.
                pnlDinamicTreeView.Controls.Add(new LiteralControl("<input type=\"hidden\" ID=\"particeForHidden" + chkFolder.ClientID + "\" value=\"" + rowParentRow["TypeNameKey"].ToString() + "\" />"));
                pnlDinamicTreeView.Controls.Add(new LiteralControl("<span onclick=\"getEventData(" + openIn + ",this,false);\">"));
                pnlDinamicTreeView.Controls.Add(ddlPermitionLevel);
                pnlDinamicTreeView.Controls.Add(new LiteralControl("</span>"));
                pnlDinamicTreeView.Controls.Add(new LiteralControl("</span>"));
                // The child list is hidden unless ShowAllItems is set or this node's id is in
                // SelectedIds.
                pnlDinamicTreeView.Controls.Add(new LiteralControl("<ul" + ((ShowAllItems || SelectedIds.Contains(Convert.ToInt32(rowParentRow["EventTypeId"]))) ? "" : " style=\"display: none;\"") + ">"));
                ddlPermitionLevel.Dispose();
                chkFolder.Dispose();
                foreach (DataRow rowChildRow in tblChildItemList.Rows)
                {
                    // This builds a throwaway table only to learn whether this child has children
                    // of its own.
                    DataTable tblChildItem = tblITemList.Clone();
                    DataRow[] rowsChildRows = tblITemList.Select("pEventType = " + rowChildRow["EventTypeId"]);

                    foreach (DataRow rowChildChild in rowsChildRows)
                        tblChildItem.ImportRow(rowChildChild);


                    if (tblChildItem.Rows.Count > 0)
                    {
                        // A child with children is rendered by the recursive call, which writes
                        // and closes its own li and ul.
                        RenderCategoryTree(tblITemList, rowChildRow);
                    }
                    else
                    {
                        // A childless child is rendered inline here with the same markup as a
                        // leaf, and it closes its own li.
                        DropDownList ddlPermitionLevel2 = new DropDownList();
                        ddlPermitionLevel2.DataSource = CategoryItems;
                        ddlPermitionLevel2.DataTextField = "Text";
                        ddlPermitionLevel2.DataValueField = "Value";
                        ddlPermitionLevel2.DataBind();
                        ddlPermitionLevel2.ID = StringResources.StringLookup.XTeXSOS9RL(5020) + ModuleId + StringResources.StringLookup.XTeXSOS9RL(5030) + rowChildRow["EventTypeId"].ToString();
                        CheckBox chkFolder1 = new CheckBox();
                        chkFolder1.Checked = true;
                        chkFolder1.Visible = false;
                        chkFolder1.ID = "chkFolder" + ModuleId + "ID" + rowChildRow["EventTypeId"].ToString();
                        pnlDinamicTreeView.Controls.Add(new LiteralControl("<li class=\"" + rowChildRow["TypeNameKey"].ToString() + " closed" + ((SelectedCategoryId == Convert.ToInt32(rowChildRow["EventTypeId"])) ? " open" : "") + "\">"));
                        pnlDinamicTreeView.Controls.Add(new LiteralControl("<input type=\"checkbox\" name=\"chk\" /><span class=\"PermissionsGroups active folder-node\">"));
                        pnlDinamicTreeView.Controls.Add(chkFolder1);
                        pnlDinamicTreeView.Controls.Add(new LiteralControl("<input type=\"hidden\" ID=\"particeForHidden" + chkFolder1.ClientID + "\" value=\"" + rowChildRow["TypeNameKey"].ToString() + "\" />"));
                        pnlDinamicTreeView.Controls.Add(new LiteralControl("<span onclick=\"getEventData(" + openIn + ",this,false);\">"));
                        pnlDinamicTreeView.Controls.Add(ddlPermitionLevel2);
                        pnlDinamicTreeView.Controls.Add(new LiteralControl("</span>"));
                        pnlDinamicTreeView.Controls.Add(new LiteralControl("</span>"));
                        pnlDinamicTreeView.Controls.Add(new LiteralControl("</li>"));
                        ddlPermitionLevel2.Dispose();
                        chkFolder1.Dispose();
                    }
                }
                // Closes the child list opened above; the parent's li is closed after the if/else.
                pnlDinamicTreeView.Controls.Add(new LiteralControl("</ul>"));
            }
            else
            { // Display lastchild
                // Leaf branch: no ul is written. Otherwise the markup matches a parent node.
                DropDownList ddlPermitionLevel1 = new DropDownList();
                ddlPermitionLevel1.DataSource = CategoryItems;
                ddlPermitionLevel1.DataTextField = "Text";
                ddlPermitionLevel1.DataValueField = "Value";
                ddlPermitionLevel1.DataBind();
                ddlPermitionLevel1.ID = StringResources.StringLookup.XTeXSOS9RL(5020) + ModuleId + StringResources.StringLookup.XTeXSOS9RL(5030) + rowParentRow["EventTypeId"].ToString();
                CheckBox chkFolder2 = new CheckBox();
                chkFolder2.Checked = true;
                chkFolder2.Visible = false;
                chkFolder2.ID = "chkFolder" + ModuleId + "ID" + rowParentRow["EventTypeId"].ToString();
                pnlDinamicTreeView.Controls.Add(new LiteralControl("<li class=\"" + rowParentRow["TypeNameKey"].ToString() + " closed" + ((SelectedCategoryId == Convert.ToInt32(rowParentRow["EventTypeId"])) ? " open" : "") + "\">"));
                pnlDinamicTreeView.Controls.Add(new LiteralControl("<input type=\"checkbox\" name=\"chk\" /><span class=\"PermissionsGroups active folder-node\">"));
                pnlDinamicTreeView.Controls.Add(chkFolder2);
                pnlDinamicTreeView.Controls.Add(new LiteralControl("<input type=\"hidden\" ID=\"particeForHidden" + chkFolder2.ClientID + "\" value=\"" + rowParentRow["TypeNameKey"].ToString() + "\" />"));
                pnlDinamicTreeView.Controls.Add(new LiteralControl("<span onclick=\"getEventData(" + openIn + ",this,false);\">"));
                pnlDinamicTreeView.Controls.Add(ddlPermitionLevel1);
                pnlDinamicTreeView.Controls.Add(new LiteralControl("</span>"));
                pnlDinamicTreeView.Controls.Add(new LiteralControl("</span>"));
                ddlPermitionLevel1.Dispose();
                chkFolder2.Dispose();
            }
            // Closes the li opened in either branch. In the recursive case, this is what closes
            // the child's li.
            pnlDinamicTreeView.Controls.Add(new LiteralControl("</li>"));
        }

        /// <summary>
        /// Holds the path of the EventRegistration resource file that Page_Init resolves next to
        /// LocalResourceFile.
        /// </summary>
        protected string EventRegistrationResxFile { get; set; }

        /// <summary>
        /// Runs the setup in a fixed order: settings, resource files, query parameters, then the
        /// access checks. It returns early as soon as access is denied, so HandleEventAction and
        /// the ArticleFilter setup run only for signed-in users who pass the view checks.
        /// </summary>
        protected void Page_Init()
        {
            try
            {
                // create new settings instance, pass in portal settings and retrieve all settings in this class as nespapersettings 
                SettingsController objSettings = new SettingsController();
                // Portal settings must be loaded first, because the module settings call reads
                // them back through NewsPortalSettings().
                NewsPortalSettings(objSettings.GetPortalSettings(PortalId));
                ModuleSettings(objSettings.GetModuleSettings(NewsPortalSettings(), ModuleId));
                // The whole path is lowercased before the replace, so the substring is removed
                // whatever its case.
                LocalResourceFile = LocalResourceFile.ToLowerInvariant().Replace("lanravex_news", "");

                // load translated language file for ascx
                LocalResourceFile = LocalizationHelper.GetResxFile(LocalResourceFile, ModuleSettings().CustomResxFolder);
                // Built from the already resolved file, e.g. ".../view.ascx.resx" becomes
                // ".../EventRegistration/view.ascx.resx". Lowercasing first lets the "view.ascx"
                // match regardless of case.
                EventRegistrationResxFile = LocalizationHelper.GetResxFile(LocalResourceFile.ToLowerInvariant().Replace("view.ascx", "EventRegistration/view.ascx"), ModuleSettings().CustomResxFolder);

                // set the query string values in the local variables for later use
                NameValueCollection query = HttpUtility.ParseQueryString(Request.QueryString.ToString());
                // ParseQueryString joins repeated keys into one comma-separated value, so
                // detailid=12&detailid=34 arrives as "12,34".
                this.QueryParams = new Dictionary<string, string>(query.Count);
                foreach (string key in query.AllKeys)
                {
                    // ParseQueryString files a bare item without "=" under a null key. A null key
                    // cannot go into a Dictionary, so it is skipped.
                    if (key == null)
                        continue;
                    // Keys and values are kept as given, so they compare with the names and
                    // mixed-case command values the code looks for.
                    this.QueryParams.Add(key, query.Get(key));
                }

                // check the user
                if (UserId != -1)
                {
                    // set user permission, 
                    UserPermissions(new PermissionsController().GetPermissions(PortalSettings, UserInfo, ModuleSettings()));

                    /* declare query variable */
                    if (QueryParams.ContainsKey("newsid"))
                    {
                        // On a non-numeric value TryParse sets articleId to 0, which counts as no
                        // article.
                        Int32.TryParse(QueryParams["newsid"], out articleId);
                    }

                    if (QueryParams.ContainsKey("detailid"))
                    {
                        // The detailid value is read twice: here as eventUserId, and below as
                        // recurringId when an article is present. The edit-user link sends it
                        // twice: the event user first, then the occurrence when there is one.
                        Int32.TryParse(QueryParams["detailid"].Split(',')[0], out eventUserId);
                    }

                    if (QueryParams.ContainsKey("categoryid"))
                    {
                        // categoryid is stored as eventUserItemId. It is read again further down to
                        // build ArticleFilter.
                        Int32.TryParse(QueryParams["categoryid"], out eventUserItemId);
                    }
                    /* end query variable */

                    if (articleId != 0)
                    {
                        int parsedDetailId;
                        // With causalcommand=editUser, the second part is used: "12,34" plus ","
                        // splits into "12","34","", giving 34, while "12" alone gives "" and
                        // recurringId stays null. Without editUser the whole value is parsed, so
                        // "12,34" fails and recurringId stays null.
                        if (QueryParams.ContainsKey("detailid") && Int32.TryParse(QueryParams.ContainsKey("causalcommand") && QueryParams["causalcommand"] == "editUser" ? (QueryParams["detailid"] + ",").Split(',')[1] : QueryParams["detailid"], out parsedDetailId))
                        {
                            recurringId = parsedDetailId;
                        }
                        // The recurring suffix is appended only for a positive recurringId;
                        // otherwise the key is just "?newsid=" plus the id.
                        this.ItemKey = "?newsid=" + articleId.ToString() + ((recurringId.HasValue && recurringId > 0) ? StringResources.StringLookup.XTeXSOS9RL(8234) + recurringId : string.Empty);
                    }

                    // Without an article, any view parameter is limited to super users and portal
                    // administrators.
                    if (articleId == 0 && QueryParams.ContainsKey("view") && !(UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)))
                    {
                        this.CanAccess = false;
                        return;
                    }

                    if (QueryParams.ContainsKey("view"))
                    {
                        // The Edit and NewCategory views are limited to super users and
                        // administrators even when an article id is given.
                        if (QueryParams["view"] == "Edit")
                        {
                            if (!(UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)))
                            {
                                CanAccess = false;
                                return;
                            }
                        }
                        else if (QueryParams["view"] == "NewCategory")
                        {
                            if (!(UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)))
                            {
                                CanAccess = false;
                                return;
                            }
                        }

                        if (!(QueryParams["view"] == "EventRegistrationPrintForAdmin") && articleId == 0)
                        {
                            if (QueryParams["view"] == "listing" || QueryParams["view"] == "listing" || QueryParams["view"] == "photo" || QueryParams["view"] == "small" || QueryParams["view"] == "Year3View" || QueryParams["view"] == "BoxView" || QueryParams["view"] == "listMonthYear")
                            {
                                if (!(UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)))
                                {
                                    CanAccess = false;
                                    return;
                                }
                            }
                        }
                    }

                    HandleEventAction();

                    try
                    {
                        if (ModuleSettings() != null)
                        {
                            // Access needs either add-to-all rights or at least one category the
                            // user can edit at the current UTC time. The admin flag is passed
                            // along to that category lookup.
                            if (UserPermissions().AddArticleToAll || PermissionsDB.GetEditCategories(PortalId, ModuleId, UserId, ((UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)) ? true : false), DateTime.UtcNow).Count > 0)
                            {
                                // categoryid takes priority over NewsID. If neither value parses,
                                // ArticleFilter is left as it was.
                                if (QueryParams.ContainsKey("categoryid") || QueryParams.ContainsKey("NewsID"))
                                {
                                    int _parsedId = 0;
                                    if (QueryParams.ContainsKey("categoryid") && int.TryParse(QueryParams["categoryid"], out _parsedId))
                                    {
                                        ArticleFilter = "&categoryid=" + _parsedId.ToString();
                                    }
                                    else if (QueryParams.ContainsKey("NewsID") && int.TryParse(QueryParams["NewsID"], out _parsedId))
                                    {
                                        ArticleFilter = "&NewsID=" + _parsedId.ToString();
                                    }
                                }


                            }
                            else
                            {
                                CanAccess = false;
                                return;
                            }
                        }
                        else
                        {
                            CanAccess = false;
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        CanAccess = false;
                        DataAccess.LogException(ex, "LanraVexnews Page init newsmanager.ascx.cs Line 217", UserId, PortalSettings);
                    }
                }
                else
                {
                    // Anonymous visitors (UserId -1) are always denied.
                    CanAccess = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the settings, resource or query setup also denies access and is
                // logged with the current user and portal.
                CanAccess = false;
                DataAccess.LogException(ex, "LanraVexnews Page init newsmanager.ascx.cs Line 226", UserId, PortalSettings);
            }
        }
    }
}
