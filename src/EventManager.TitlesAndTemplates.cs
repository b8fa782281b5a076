/*
 * Builds the page title, breadcrumb and event heading of the event manager, loads the article and
 * event being edited, and fills the controls used to pick e-mail notification templates.
 * LoadEventArticle keeps the article and its event data in the openedArticle and
 * openedArticleEventData fields, so later calls on the same control instance reuse them.
 * InitializePostSettings sets up the post-settings panel on the first load and then calls
 * LoadRoleAndThemeLists, which fills the role and theme lists and leaves the template list
 * disabled. Theme lists are filled from subfolders of a shared and a per-portal template folder.
 * Choosing a theme lists its .xslt files, and a click handler loads the chosen file's text into a
 * content box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using EvriRen.Modules.LanraVexNews.BusinessLogicLayer;
using DotNetNuke.Security.Roles;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexNews.Categories.Controllers;
using EvriRen.Modules.LanraVexNews.Categories.DataTypes;
using EvriRen.Modules.LanraVexNews.Controllers;
using EvriRen.Modules.LanraVexNews.Customer;
using EvriRen.Modules.LanraVexNews.DataAccessLayer.DataProvider;
using EvriRen.Modules.LanraVexNews.Events;
using EvriRen.Modules.LanraVexNews.Events.DataTypes;
using EvriRen.Modules.LanraVexnews.Library;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : AdminModuleBase
    {
        private void SetControlTitle(string additionalTitle)
        {
            // The title is HTML-encoded because it is written into a Literal as raw markup. For
            // example, "A<B" becomes "A&lt;B".
            liControlTitle.Text = "<title>LanraVexnews - " + HttpUtility.HtmlEncode(additionalTitle) + " | Manage Events</title>";
        }

        private void SetBreadCrumbs(string title)
        {
            // The callers pass the breadcrumb's links as markup and encode the texts they put in it.
            liBreadCrumbs.Text = "<li>" + title + "<i></i></li>";
        }

        /// <summary>
        /// Writes the event heading as a list item whose span has the id articleTitle and a
        /// placeholder attribute. The title is HTML-encoded, so "Q&amp;A" is written as
        /// "Q&amp;amp;A" and any markup in a title shows as text.
        /// </summary>
        private void SetEventTitle(string title)
        {
            liEventTitle.Text = "<li><span data-placeholder=\"Event Name\" id=\"articleTitle\">" + HttpUtility.HtmlEncode(title) +
                                " </span></li>";
        }

        /// <summary>
        /// Loads the article with the given id and its event data into the openedArticle and
        /// openedArticleEventData fields, then sets the event heading. Each step runs only while
        /// its field is still null, so later calls on the same instance add nothing. A call with
        /// another eventId after event data is loaded keeps the first event.
        /// </summary>
        private void LoadEventArticle(int articleId, int? eventId)
        {
            // An article that is already loaded ends the call here, before the event data step, so
            // this call fetches no event data either.
            if (openedArticle != null)
            {
                return;
            }

            // The controller is built with the portal, the current user and the portal's
            // daylight-saving setting from the news settings.
            var articleController = new NewsDataController(PortalSettings, UserInfo, NewsPortalSettings().DaylightSavingTime);
            // This lookup also passes the module settings and the user's permissions. A null
            // result or an article with id 0 is treated as not found for this user.
            openedArticle = articleController.GetArticle(PortalId, ModuleSettings(), UserPermissions(), articleId);
            if (openedArticle == null || openedArticle.ArticleID == 0)
            {
                // Only super users and portal administrators get a second lookup by id and portal
                // alone. Everyone else leaves with openedArticle holding the first result, which
                // may be null or an article with id 0.
                if (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName))
                {

                    openedArticle = articleController.GetArticle(articleId, PortalSettings.PortalId);
                    // If the unrestricted lookup also finds nothing, the call ends with
                    // openedArticle null.
                    if (openedArticle == null)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            // A non-null article with id 0 from the second lookup passes the null test above, so
            // the id is checked again here.
            if (openedArticle.ArticleID == 0)
            {
                return;
            }

            // Event data is fetched once. If it is already set, the heading is not rebuilt.
            if (openedArticleEventData != null)
            {
                return;
            }
            openedArticleEventData = EventsDataDB.GetArticleEventViewData(articleId, eventId, String.Empty);
            if (openedArticleEventData != null)
            {
                // The heading combines the article title with the event start date, which the
                // helper converts from UTC to the portal's time.
                SetEventTitle(openedArticle.Title + " / Event : From - " +
                                   CommonHelper.DateTimeHelper.ConvertDateTimeFromUTC(openedArticleEventData.StartDate, PortalSettings) +
                                   " To - ");
            }
        }

        /// <summary>
        /// Sets up the post-settings panel for a notification type. Type 0 uses the new-article
        /// subject, hides the event-attendee row and uses the news add-template label; any other
        /// value uses the registration subject and shows the attendee row. All of this runs only on
        /// the first request, so postbacks do not overwrite what the user has entered.
        /// </summary>
        private void InitializePostSettings(byte selectedEmailMessageType)
        {
            if (!IsPostBack)
            {
                pnlPostSettings.Visible = true;
                // The post-settings panel is shown in place of the list of events that have
                // registration enabled.
                pnlListOfEventsWithEnabledRegistration.Visible = false;

                if (selectedEmailMessageType == 0)
                {
                    // The default subject is the localized text followed by a quoted [TITLE]
                    // token, with a space between them.
                    tbxMailSubject.Text = Localization.GetString("LanraVexnewsNotification.NewArticleEmailSubjectDefault",
                                                                 LocalResourceFile) + " \"[TITLE]\"";

                    trSendToEventAttendees.Visible = false;

                    // For type 0 the add link's route holds only the article filter and the
                    // addpostemailnotification action, while the close link also carries ItemKey.
                    // In the other branch both links carry ItemKey.
                    hlAddNewPostSettings.NavigateUrl = LinkManager.UrlResolve.GetUrl(TabId, ModuleId,
                                                                                    "cctl", NewsPortalSettings().UseAdminNoSkinUrl,
                                                                                    new List
                                                                                        <
                                                                                        string
                                                                                        >
                                                                                        {
                                                                                            ArticleFilter,
                                                                                            "addpostemailnotification"
                                                                                        });
                    hlAddNewPostSettings.Text = Localization.GetString("AddEmailTemplateSettings.Text", LocalResourceFile);

                    btnCloseAddPostSettings.NavigateUrl = LinkManager.UrlResolve.GetUrl(TabId, ModuleId,
                                                                                        "cctl", NewsPortalSettings().UseAdminNoSkinUrl,
                                                                                        new List
                                                                                            <
                                                                                            string
                                                                                            >
                                                                                            {
                                                                                                ArticleFilter,
                                                                                                "addpostemailnotification",
                                                                                                ItemKey
                                                                                            });
                }
                else
                {
                    tbxMailSubject.Text = Localization.GetString(
                        "LanraVexnewsRegistrationNotification.RegistrationEmailSubjectDefault", LocalResourceFile) +
                                          " \"[TITLE]\"";

                    trSendToEventAttendees.Visible = true;

                    hlAddNewPostSettings.NavigateUrl = LinkManager.UrlResolve.GetUrl(TabId, ModuleId,
                                                                                    "cctl", NewsPortalSettings().UseAdminNoSkinUrl,
                                                                                    new List
                                                                                        <
                                                                                        string
                                                                                        >
                                                                                        {
                                                                                            ArticleFilter,
                                                                                            "addpostemailnotification",
                                                                                            ItemKey
                                                                                        });
                    hlAddNewPostSettings.Text = Localization.GetString("AddEventEmailTemplateSettings.Text",
                                                                       LocalResourceFile);

                    btnCloseAddPostSettings.NavigateUrl = LinkManager.UrlResolve.GetUrl(TabId, ModuleId,
                                                                                        "cctl", NewsPortalSettings().UseAdminNoSkinUrl,
                                                                                        new List
                                                                                            <
                                                                                            string
                                                                                            >
                                                                                            {
                                                                                                ArticleFilter,
                                                                                                "addpostemailnotification",
                                                                                                ItemKey
                                                                                            });
                }

                // Called inside the first-load branch, so the role and theme lists are built only
                // on the first load.
                LoadRoleAndThemeLists();
            }
        }

        /// <summary>
        /// Fills the role list and the theme list for the single-template editor and resets its
        /// template list. The role list starts with an all-roles item whose value is empty. Each
        /// portal role follows with its numeric RoleID as the value, so a role with id 7 has the
        /// value "7".
        /// </summary>
        private void LoadRoleAndThemeLists()
        {
            ddlSendToDNNRole.Items.Clear();
            var roles = new RoleController();
            var portalRoles = roles.GetPortalRoles(PortalId);

            ddlSendToDNNRole.Items.Add(new ListItem(Localization.GetString("AllDNNRoles.Text", LocalResourceFile), ""));

            foreach (RoleInfo role in portalRoles)
            {
                var item = new ListItem();
                item.Text = role.RoleName;
                item.Value = role.RoleID.ToString();
                ddlSendToDNNRole.Items.Add(item);
            }



            // The theme list starts with a placeholder item whose value is empty.
            // LoadEmailTemplates treats an empty selection as no theme chosen.
            ddlEmailTemplateTheme.Items.Clear();
            ddlEmailTemplateTheme.Items.Add(new ListItem("Please select theme", ""));

            // Themes are gathered from two folders under email-templates: a shared one first, then
            // one named after the portal id, so portal 3 also reads email-templates/3/. A folder
            // that does not exist adds nothing.
            string[] paths = {
                                 "/emailtemplates/", 
                                 PortalId.ToString() 
                             };
            foreach (var path in paths)
            {
                // Removing the controls/eventmanager segment from the lowercased control path
                // points at the module folder, which holds email-templates. MapPath turns the
                // result into a physical path.
                string emailTemplates = Server.MapPath(_ControlPath.ToLower().Replace("controls/eventmanager", "")
                                                       + "email-templates/" + path + "/");
                var emailTemplatesDirectory = new DirectoryInfo(emailTemplates);
                if (emailTemplatesDirectory.Exists)
                {
                    // Each subfolder becomes one theme, and its folder name is the item text.
                    string[] themeDirs = Directory.GetDirectories(emailTemplates);
                    foreach (string themeDir in themeDirs)
                    {
                        // The value keeps the path from the first "email-templates/" onward. A
                        // Windows path's backslashes are turned into slashes first, so the segment
                        // is found on any host; the text before it is dropped and the rest stays
                        // relative to the module folder.
                        ddlEmailTemplateTheme.Items.Add(new ListItem(Path.GetFileName(themeDir), themeDir.Replace('\\', '/').Substring(themeDir.Replace('\\', '/').IndexOf("email-templates/"))));
                    }
                }
            }
            // The template list and its load button are cleared and disabled until a theme is
            // chosen and LoadEmailTemplates fills the list again.
            ddlEmailTemplate.Items.Clear();
            ddlEmailTemplate.Enabled = false;
            btnEmailTemplate.Enabled = false;
        }

        /// <summary>
        /// Lists the .xslt templates of the chosen theme for the single-template editor. The
        /// notificationtype query value picks the subfolder: registrations, approvalNeeded and
        /// unregister use the theme's event folder, while newpost, pendingApproval and
        /// paymentRequest use its news folder. Without that query value, or with any other value,
        /// the list stays empty but enabled, and the load button keeps its state.
        /// </summary>
        private void LoadEmailTemplates()
        {
            ddlEmailTemplate.Items.Clear();
            // An empty selection is the placeholder item, so the list is disabled and left empty.
            if (string.IsNullOrEmpty(ddlEmailTemplateTheme.SelectedValue))
            {
                ddlEmailTemplate.Enabled = false;
                return;
            }
            ddlEmailTemplate.Enabled = true;
            // Changing the theme clears any template text loaded earlier.
            tbxEmailTemplateContent.Text = string.Empty;
            string filepath = string.Empty;
            if (QueryParams.ContainsKey("notificationtype"))
            {
                switch (QueryParams["notificationtype"])
                {
                    case "registrations":
                    case "approvalNeeded":
                    case "unregister":
                        // The theme value already starts with email-templates/, so it is appended
                        // to the module folder. For example, email-templates/0/blue becomes
                        // .../email-templates/0/blue/event/.
                        filepath = Server.MapPath(_ControlPath.ToLower().Replace("controls/eventmanager", "") +
                                                     ddlEmailTemplateTheme.SelectedValue + "/event/");
                        break;
                    case "newpost":
                    case "pendingApproval":
                    case "paymentRequest":
                        filepath = Server.MapPath(_ControlPath.ToLower().Replace("controls/eventmanager", "") +
                                                     ddlEmailTemplateTheme.SelectedValue + "/news/");
                        break;
                    default:
                        return;
                }
                var directory = new DirectoryInfo(filepath);
                if (directory.Exists)
                {
                    string[] filepaths =
                        Directory.GetFiles(filepath, "*.xslt");

                    // Files whose full path contains _asSeparateMail are left out of the list.
                    var filteredFilePaths = filepaths.Where(p => !p.Contains("_asSeparateMail")).ToList();
                    foreach (var path in filteredFilePaths)
                    {
                        // As with the theme values, each item value is the file path from
                        // email-templates/ onward, with forward slashes. The folder was built from
                        // a theme value that begins with that segment, so the search finds it.
                        ddlEmailTemplate.Items.Add(new ListItem(Path.GetFileName(path), path.Replace('\\', '/').Substring(path.Replace('\\', '/').IndexOf("email-templates/"))));
                    }
                    // The load button is enabled only when at least one template was listed. If
                    // the folder does not exist, neither the list nor the button changes.
                    if (ddlEmailTemplate.Items.Count > 0)
                        btnEmailTemplate.Enabled = true;
                    else
                        btnEmailTemplate.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Fills the eight theme lists of the event notification settings from the same folders
        /// that LoadRoleAndThemeLists reads, then resets their template lists. One item list,
        /// headed by a placeholder with an empty value, is bound to all eight, so each shows the
        /// same themes in the same order.
        /// </summary>
        private void BindEmailTemplateThemes()
        {
            ddlapprovalNeededEmailTemplateTheme.Items.Clear();
            ddlnewEventRegistrationEmailTemplateTheme.Items.Clear();
            ddlverifyingRegistrationForUnregisteredUsersEmailTemplateTheme.Items.Clear();
            ddlAwaitingRegistrationApprovalEmailTemplateTheme.Items.Clear();
            ddlrejectRegistrationEmailTemplateTheme.Items.Clear();
            ddlconfirmRegistrationEmailTemplateTheme.Items.Clear();
            ddlpaymentRequestTemplateTheme.Items.Clear();
            ddlUnregisterNotificationTemplateTheme.Items.Clear();


            string[] paths = {
                                 "/emailtemplates/", 
                                 PortalId.ToString() 
                             };
            var items = new List<ListItem>();
            items.Add(new ListItem("Please select theme", ""));
            foreach (var path in paths)
            {
                string emailTemplates = Server.MapPath(_ControlPath.ToLower().Replace("controls/eventmanager", "")
                                                       + "email-templates/" + path + "/");
                var emailTemplatesDirectory = new DirectoryInfo(emailTemplates);
                if (emailTemplatesDirectory.Exists)
                {
                    string[] themeDirs = Directory.GetDirectories(emailTemplates);
                    foreach (string themeDir in themeDirs)
                    {
                        items.Add(new ListItem(Path.GetFileName(themeDir), themeDir.Replace('\\', '/').Substring(themeDir.Replace('\\', '/').IndexOf("email-templates/"))));

                    }
                }
            }
            // The Text and Value properties of each ListItem serve as the bound text and value
            // fields, so every list shows the theme name and keeps the relative path as the value.
            ddlapprovalNeededEmailTemplateTheme.DataSource = items;
            ddlapprovalNeededEmailTemplateTheme.DataTextField = "Text";
            ddlapprovalNeededEmailTemplateTheme.DataValueField = "Value";
            ddlapprovalNeededEmailTemplateTheme.DataBind();

            ddlnewEventRegistrationEmailTemplateTheme.DataSource = items;
            ddlnewEventRegistrationEmailTemplateTheme.DataTextField = "Text";
            ddlnewEventRegistrationEmailTemplateTheme.DataValueField = "Value";
            ddlnewEventRegistrationEmailTemplateTheme.DataBind();

            ddlverifyingRegistrationForUnregisteredUsersEmailTemplateTheme.DataSource = items;
            ddlverifyingRegistrationForUnregisteredUsersEmailTemplateTheme.DataTextField = "Text";
            ddlverifyingRegistrationForUnregisteredUsersEmailTemplateTheme.DataValueField = "Value";
            ddlverifyingRegistrationForUnregisteredUsersEmailTemplateTheme.DataBind();

            ddlAwaitingRegistrationApprovalEmailTemplateTheme.DataSource = items;
            ddlAwaitingRegistrationApprovalEmailTemplateTheme.DataTextField = "Text";
            ddlAwaitingRegistrationApprovalEmailTemplateTheme.DataValueField = "Value";
            ddlAwaitingRegistrationApprovalEmailTemplateTheme.DataBind();

            ddlrejectRegistrationEmailTemplateTheme.DataSource = items;
            ddlrejectRegistrationEmailTemplateTheme.DataTextField = "Text";
            ddlrejectRegistrationEmailTemplateTheme.DataValueField = "Value";
            ddlrejectRegistrationEmailTemplateTheme.DataBind();

            ddlconfirmRegistrationEmailTemplateTheme.DataSource = items;
            ddlconfirmRegistrationEmailTemplateTheme.DataTextField = "Text";
            ddlconfirmRegistrationEmailTemplateTheme.DataValueField = "Value";
            ddlconfirmRegistrationEmailTemplateTheme.DataBind();

            ddlpaymentRequestTemplateTheme.DataSource = items;
            ddlpaymentRequestTemplateTheme.DataTextField = "Text";
            ddlpaymentRequestTemplateTheme.DataValueField = "Value";
            ddlpaymentRequestTemplateTheme.DataBind();

            ddlUnregisterNotificationTemplateTheme.DataSource = items;
            ddlUnregisterNotificationTemplateTheme.DataTextField = "Text";
            ddlUnregisterNotificationTemplateTheme.DataValueField = "Value";
            ddlUnregisterNotificationTemplateTheme.DataBind();

            // Each template list and its load button stay disabled until the matching theme
            // handler fills the list.
            ddlapprovalNeededEmailTemplate.Items.Clear();
            ddlapprovalNeededEmailTemplate.Enabled = false;
            btnapprovalNeededEmailTemplate.Enabled = false;

            ddlnewEventRegistrationEmailTemplate.Items.Clear();
            ddlnewEventRegistrationEmailTemplate.Enabled = false;
            btnnewEventRegistrationEmailTemplate.Enabled = false;

            ddlverifyingRegistrationForUnregisteredUsersEmailTemplate.Items.Clear();
            ddlverifyingRegistrationForUnregisteredUsersEmailTemplate.Enabled = false;
            btnverifyingRegistrationForUnregisteredUsersEmailTemplate.Enabled = false;

            ddlAwaitingRegistrationApprovalEmailTemplate.Items.Clear();
            ddlAwaitingRegistrationApprovalEmailTemplate.Enabled = false;
            btnAwaitingRegistrationApprovalEmailTemplate.Enabled = false;

            ddlrejectRegistrationEmailTemplate.Items.Clear();
            ddlrejectRegistrationEmailTemplate.Enabled = false;
            btnrejectRegistrationEmailTemplate.Enabled = false;

            ddlconfirmRegistrationEmailTemplate.Items.Clear();
            ddlconfirmRegistrationEmailTemplate.Enabled = false;
            btnconfirmRegistrationEmailTemplate.Enabled = false;

            ddlpaymentRequestEmailTemplate.Items.Clear();
            ddlpaymentRequestEmailTemplate.Enabled = false;
            btnpaymentRequestEmailTemplate.Enabled = false;

            ddlUnregisterNotificationEmailTemplate.Items.Clear();
            ddlUnregisterNotificationEmailTemplate.Enabled = false;
            btnUnregisterNotificationEmailTemplate.Enabled = false;

        }


        /// <summary>
        /// Lists the .xslt files in the chosen theme's event folder for the approval-needed
        /// template. Choosing the placeholder empties and disables the list. Otherwise the list is
        /// enabled, _asSeparateMail files are skipped, and the load button is enabled only if a
        /// file was found. A missing folder leaves the list empty and the button as it was.
        /// </summary>
        protected void ApprovalNeededEmailTemplateTheme_SelectedIndexChanged(object sender, EventArgs e)
        {
            ddlapprovalNeededEmailTemplate.Items.Clear();
            if (string.IsNullOrEmpty(ddlapprovalNeededEmailTemplateTheme.SelectedValue))
            {
                ddlapprovalNeededEmailTemplate.Enabled = false;
                return;
            }
            ddlapprovalNeededEmailTemplate.Enabled = true;
            tbxEmailTemplateContent.Text = string.Empty;
            string filepath = Server.MapPath(_ControlPath.ToLower().Replace("controls/eventmanager", "") +
                                                 ddlapprovalNeededEmailTemplateTheme.SelectedValue + "/event/");
            var directory = new DirectoryInfo(filepath);
            if (directory.Exists)
            {
                string[] filepaths =
                    Directory.GetFiles(filepath, "*.xslt");

                var filteredFilePaths = filepaths.Where(p => !p.Contains("_asSeparateMail")).ToList();
                foreach (var path in filteredFilePaths)
                {
                    ddlapprovalNeededEmailTemplate.Items.Add(new ListItem(Path.GetFileName(path), path.Replace('\\', '/').Substring(path.Replace('\\', '/').IndexOf("email-templates/"))));
                }
                if (ddlapprovalNeededEmailTemplate.Items.Count == 0)
                    btnapprovalNeededEmailTemplate.Enabled = false;
                else
                    btnapprovalNeededEmailTemplate.Enabled = true;
            }
        }

        /// <summary>
        /// Puts the text that GetEmailTemplate returns for the selected relative path into the
        /// approval-needed content box.
        /// </summary>
        protected void ApprovalNeededEmailTemplate_Click(object sender, EventArgs e)
        {
            tbxapprovalNeededEmailTemplateContent.Text = GetEmailTemplate(ddlapprovalNeededEmailTemplate.SelectedValue);
        }

        /// <summary>
        /// Takes the same steps as the approval-needed handler for the new-registration theme,
        /// template list and button, also reading the selected theme's event folder.
        /// </summary>
        protected void NewEventRegistrationEmailTemplateTheme_SelectedIndexChanged(object sender, EventArgs e)
        {
            ddlnewEventRegistrationEmailTemplate.Items.Clear();
            if (string.IsNullOrEmpty(ddlnewEventRegistrationEmailTemplateTheme.SelectedValue))
            {
                ddlnewEventRegistrationEmailTemplate.Enabled = false;
                return;
            }
            ddlnewEventRegistrationEmailTemplate.Enabled = true;
            tbxEmailTemplateContent.Text = string.Empty;
            string filepath = Server.MapPath(_ControlPath.ToLower().Replace("controls/eventmanager", "") +
                                                 ddlnewEventRegistrationEmailTemplateTheme.SelectedValue + "/event/");
            var directory = new DirectoryInfo(filepath);
            if (directory.Exists)
            {
                string[] filepaths =
                    Directory.GetFiles(filepath, "*.xslt");

                var filteredFilePaths = filepaths.Where(p => !p.Contains("_asSeparateMail")).ToList();
                foreach (var path in filteredFilePaths)
                {
                    ddlnewEventRegistrationEmailTemplate.Items.Add(new ListItem(Path.GetFileName(path), path.Replace('\\', '/').Substring(path.Replace('\\', '/').IndexOf("email-templates/"))));
                }
                if (ddlnewEventRegistrationEmailTemplate.Items.Count == 0)
                    btnnewEventRegistrationEmailTemplate.Enabled = false;
                else
                    btnnewEventRegistrationEmailTemplate.Enabled = true;
            }
        }

        /// <summary>
        /// Loads the chosen new-registration template into its own content box through
        /// GetEmailTemplate.
        /// </summary>
        protected void NewEventRegistrationEmailTemplate_Click(object sender, EventArgs e)
        {
            tbxnewEventRegistrationEmailTemplateContent.Text = GetEmailTemplate(ddlnewEventRegistrationEmailTemplate.SelectedValue);
        }

        /// <summary>
        /// Takes the same steps for the verification template sent to unregistered users, again
        /// using the selected theme's event folder.
        /// </summary>
        protected void VerifyingRegistrationForUnregisteredUsersEmailTemplateTheme_SelectedIndexChanged(object sender, EventArgs e)
        {
            ddlverifyingRegistrationForUnregisteredUsersEmailTemplate.Items.Clear();
            if (string.IsNullOrEmpty(ddlverifyingRegistrationForUnregisteredUsersEmailTemplateTheme.SelectedValue))
            {
                ddlverifyingRegistrationForUnregisteredUsersEmailTemplate.Enabled = false;
                return;
            }
            ddlverifyingRegistrationForUnregisteredUsersEmailTemplate.Enabled = true;
            tbxEmailTemplateContent.Text = string.Empty;
            string filepath = Server.MapPath(_ControlPath.ToLower().Replace("controls/eventmanager", "") +
                                                 ddlverifyingRegistrationForUnregisteredUsersEmailTemplateTheme.SelectedValue + "/event/");
            var directory = new DirectoryInfo(filepath);
            if (directory.Exists)
            {
                string[] filepaths =
                    Directory.GetFiles(filepath, "*.xslt");

                var filteredFilePaths = filepaths.Where(p => !p.Contains("_asSeparateMail")).ToList();
                foreach (var path in filteredFilePaths)
                {
                    ddlverifyingRegistrationForUnregisteredUsersEmailTemplate.Items.Add(new ListItem(Path.GetFileName(path), path.Replace('\\', '/').Substring(path.Replace('\\', '/').IndexOf("email-templates/"))));
                }
                if (ddlverifyingRegistrationForUnregisteredUsersEmailTemplate.Items.Count == 0)
                    btnverifyingRegistrationForUnregisteredUsersEmailTemplate.Enabled = false;
                else
                    btnverifyingRegistrationForUnregisteredUsersEmailTemplate.Enabled = true;
            }
        }

        /// <summary>
        /// Loads the chosen verification template into its own content box through
        /// GetEmailTemplate.
        /// </summary>
        protected void VerifyingRegistrationForUnregisteredUsersEmailTemplate_Click(object sender, EventArgs e)
        {
            tbxverifyingRegistrationForUnregisteredUsersEmailTemplateContent.Text = GetEmailTemplate(ddlverifyingRegistrationForUnregisteredUsersEmailTemplate.SelectedValue);
        }

    }
}
