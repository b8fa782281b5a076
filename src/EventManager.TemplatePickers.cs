/*
 * Sets up the post-settings panel and the email-template pickers for registration notifications in
 * the event manager. Five theme dropdowns each have a matching template dropdown, which they
 * refill from the .htm files in the chosen theme's EmailNotifications folder. A load button then
 * passes the selected template value to GetEmailTemplate and shows the result in a textbox, so the
 * theme change must happen before the load click can return anything. InitializePostSettingsView
 * sets the data source parameters and links for invitations (panel 0) or reminders (any other
 * panel). LoadCategoryTreeMode fills shared fields and writes a nested list of categories through
 * RenderCategoryTree.
 */
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.UserControls;
using EvriRen.Modules.LanraVexNews.Common;
using EvriRen.Modules.LanraVexNews.Common.Settings;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews.LinkManager;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace EvriRen.Modules.LanraVexNews
{
				public partial class EventManager : AdminModuleBase
				{
								/// <summary>
								/// The panel value decides the mode: 0 means invitation settings
								/// and any other value means reminder settings. On postbacks, the
								/// panels, select parameters and add link are left as they are, but
								/// the close link is rebuilt on every request.
								/// </summary>
								private void InitializePostSettingsView(byte panel)
								{
												if (!IsPostBack)
												{
																pnlPostSettings.Visible = true;
																pnlPostSettingsList.Visible = true;
																pnlListOfEventsWithEnabledRegistration.Visible = false;
																#region FilterByRecurring
																// An ArticleID of 0 means there is no current
																// article, so the list is scoped to the portal.
																// Otherwise it is scoped to the article and, for a
																// recurring article, also to its RecurringID. The
																// parameters are addressed by position (0 portal, 1
																// article, 2 recurring, 3 panel), so reordering them
																// in the markup changes what each value filters.
																if (CurrentArticleInfo().ArticleID == 0)
																{
																				odsGetPostSettings.SelectParameters[0].DefaultValue = PortalId.ToString();
																}
																else
																{
																				odsGetPostSettings.SelectParameters[1].DefaultValue = CurrentArticleInfo().ArticleID.ToString();
																				// When RecurringID is null, parameter 2 keeps
																				// whatever default the markup gives it.
																				if (CurrentArticleInfo().RecurringID != null) // Recurring
																								odsGetPostSettings.SelectParameters[2].DefaultValue = CurrentArticleInfo().RecurringID.ToString();
																}
																#endregion
																// The panel byte goes in as text, so panel 1 becomes
																// "1".
																odsGetPostSettings.SelectParameters[3].DefaultValue = panel.ToString();
																// Panel 0 links to adding an invitation and hides the
																// attendee option. Every other value links to adding
																// a reminder.
																if (panel == 0)
																{
																				trSendToEventAttendees.Visible = false;
																				hlAddNewPostSettings.NavigateUrl = LinkManager.UrlResolve.GetUrl(TabId, ModuleId, "PostSettings", NewsPortalSettings().UseAdminNoSkinUrl, new List<string> { ArticleFilter, "causalcommand=addPostSettings", "notificationtype=newpost", ItemKey });
																				hlAddNewPostSettings.Text = Localization.GetString("AddNewPostSettings.Text", LocalResourceFile);
																}
																else
																{
																				trSendToEventAttendees.Visible = true;
																				hlAddNewPostSettings.NavigateUrl = LinkManager.UrlResolve.GetUrl(TabId, ModuleId, "PostSettings", NewsPortalSettings().UseAdminNoSkinUrl, new List<string> { ArticleFilter, "causalcommand=addRemindersPostSettings", "notificationtype=newpost", ItemKey });
																				hlAddNewPostSettings.Text = Localization.GetString("AddNewPostInstanceSettings.Text", LocalResourceFile);
																}
												}

												// Settings For Postings

												if (panel == 0)
												{
																// The close link carries "hide" for invitation
																// settings and "hidePostRecur" for instance
																// settings; any other panel value gets the second
																// link.
																btnCloseAddPostSettings.NavigateUrl = LinkManager.UrlResolve.GetUrl(TabId, ModuleId, "PostSettings", NewsPortalSettings().UseAdminNoSkinUrl, new List<string> { ArticleFilter, "hide", ItemKey });
												}
												else  // instance
												{
																btnCloseAddPostSettings.NavigateUrl = LinkManager.UrlResolve.GetUrl(TabId, ModuleId, "PostSettings", NewsPortalSettings().UseAdminNoSkinUrl, new List<string> { ArticleFilter, "hidePostRecur", ItemKey });
												}
								}

								#region "Post Settings"

								/// <summary>
								/// Refills the awaiting-approval template list whenever its theme
								/// changes. The items are cleared first, so an empty or missing
								/// theme leaves the list empty.
								/// </summary>
								protected void AwaitingRegistrationApprovalEmailTemplateTheme_SelectedIndexChanged(object sender, EventArgs e)
								{
												ddlAwaitingRegistrationApprovalEmailTemplate.Items.Clear();

												// An empty theme value disables the picker and
												// returns before the content textbox is cleared, so
												// any previously loaded template text stays visible.
												if (string.IsNullOrEmpty(ddlAwaitingRegistrationApprovalEmailTemplateTheme.SelectedValue))
												{
																ddlAwaitingRegistrationApprovalEmailTemplate.Enabled = false;
																return;
												}
												ddlAwaitingRegistrationApprovalEmailTemplate.Enabled = true;
												tbxAwaitingRegistrationApprovalEmailTemplateContent.Text = string.Empty;

												// Builds the physical folder path. Example: a
												// control path of
												// "/DesktopModules/News/EventManager.ascx" with
												// theme "Blue" becomes
												// "/desktopmodules/news/Blue/EmailNotifications/"
												// before mapping. Only the control path is
												// lowercased; the theme value keeps its case.
												string selectedTheme = Server.MapPath(_ControlPath.ToLower().Replace("eventmanager.ascx", "") + ddlAwaitingRegistrationApprovalEmailTemplateTheme.SelectedValue + "/EmailNotifications/");
												DirectoryInfo di = new DirectoryInfo(selectedTheme);
												// If the folder does not exist, the list stays empty
												// but enabled, and the load button keeps whatever
												// enabled state it had before.
												if (di.Exists)
												{
																var fileList = Directory.GetFiles(selectedTheme, "*.htm");
																// GetFiles matches "*.htm", and EndsWithEitherSuffix
																// then narrows the matches further. Only files that
																// pass both checks are offered.
																List<string> listOfThemeFiles = fileList.Where(EndsWithEitherSuffix).ToList();
																foreach (string templateFile in listOfThemeFiles)
																{
																				// The text is the bare file name. The value is the
																				// path from "/EmailNotifications/" onward, and that
																				// value is what the load button passes to
																				// GetEmailTemplate.
																				ddlAwaitingRegistrationApprovalEmailTemplate.Items.Add(new ListItem(Path.GetFileName(templateFile), templateFile.Replace('\\', '/').Substring(templateFile.Replace('\\', '/').IndexOf("/EmailNotifications/"))));
																}
																// The load button is enabled only when at least one
																// template passed the filter.
																if (ddlAwaitingRegistrationApprovalEmailTemplate.Items.Count == 0)
																{
																				btnAwaitingRegistrationApprovalEmailTemplate.Enabled = false;
																}
																else
																{
																				btnAwaitingRegistrationApprovalEmailTemplate.Enabled = true;
																}
												}
								}
								/// <summary>
								/// Loads the selected template into the textbox. With an empty
								/// list, SelectedValue is an empty string, and that empty string is
								/// what GetEmailTemplate receives.
								/// </summary>
								protected void AwaitingRegistrationApprovalEmailTemplate_Click(object sender, EventArgs e)
								{
												tbxAwaitingRegistrationApprovalEmailTemplateContent.Text = GetEmailTemplate(ddlAwaitingRegistrationApprovalEmailTemplate.SelectedValue);
								}


								/// <summary>
								/// Follows the same steps as the awaiting-approval handler, but for
								/// the reject-registration theme, list, button and textbox.
								/// </summary>
								protected void RejectRegistrationEmailTemplateTheme_SelectedIndexChanged(object sender, EventArgs e)
								{
												ddlrejectRegistrationEmailTemplate.Items.Clear();

												if (string.IsNullOrEmpty(ddlrejectRegistrationEmailTemplateTheme.SelectedValue))
												{
																ddlrejectRegistrationEmailTemplate.Enabled = false;
																return;
												}
												ddlrejectRegistrationEmailTemplate.Enabled = true;
												tbxrejectRegistrationEmailTemplateContent.Text = string.Empty;

												string selectedTheme = Server.MapPath(_ControlPath.ToLower().Replace("eventmanager.ascx", "") + ddlrejectRegistrationEmailTemplateTheme.SelectedValue + "/EmailNotifications/");
												DirectoryInfo di = new DirectoryInfo(selectedTheme);
												if (di.Exists)
												{
																var fileList = Directory.GetFiles(selectedTheme, "*.htm");
																List<string> listOfThemeFiles = fileList.Where(EndsWithEitherSuffix).ToList();
																foreach (string templateFile in listOfThemeFiles)
																{
																				// Backslashes from the mapped path are turned into
																				// slashes first, so the IndexOf search for
																				// "/EmailNotifications/" finds the segment; the
																				// value then starts at that segment, for example
																				// "/EmailNotifications/reject.htm".
																				ddlrejectRegistrationEmailTemplate.Items.Add(new ListItem(Path.GetFileName(templateFile), templateFile.Replace('\\', '/').Substring(templateFile.Replace('\\', '/').IndexOf("/EmailNotifications/"))));
																}
																if (ddlrejectRegistrationEmailTemplate.Items.Count == 0)
																{
																				btnrejectRegistrationEmailTemplate.Enabled = false;
																}
																else
																{
																				btnrejectRegistrationEmailTemplate.Enabled = true;
																}
												}
								}
								/// <summary>
								/// Loads the reject template chosen by the matching theme handler.
								/// </summary>
								protected void RejectRegistrationEmailTemplate_Click(object sender, EventArgs e)
								{
												tbxrejectRegistrationEmailTemplateContent.Text = GetEmailTemplate(ddlrejectRegistrationEmailTemplate.SelectedValue);
								}

								/// <summary>
								/// Follows the same steps for the confirm-registration controls.
								/// </summary>
								protected void ConfirmRegistrationEmailTemplateTheme_SelectedIndexChanged(object sender, EventArgs e)
								{
												ddlconfirmRegistrationEmailTemplate.Items.Clear();

												if (string.IsNullOrEmpty(ddlconfirmRegistrationEmailTemplateTheme.SelectedValue))
												{
																ddlconfirmRegistrationEmailTemplate.Enabled = false;
																return;
												}
												ddlconfirmRegistrationEmailTemplate.Enabled = true;
												tbxconfirmRegistrationEmailTemplateContent.Text = string.Empty;

												string selectedTheme = Server.MapPath(_ControlPath.ToLower().Replace("eventmanager.ascx", "") + ddlconfirmRegistrationEmailTemplateTheme.SelectedValue + "/EmailNotifications/");
												DirectoryInfo di = new DirectoryInfo(selectedTheme);
												if (di.Exists)
												{
																var fileList = Directory.GetFiles(selectedTheme, "*.htm");
																List<string> listOfThemeFiles = fileList.Where(EndsWithEitherSuffix).ToList();
																foreach (string templateFile in listOfThemeFiles)
																{
																				ddlconfirmRegistrationEmailTemplate.Items.Add(new ListItem(Path.GetFileName(templateFile), templateFile.Replace('\\', '/').Substring(templateFile.Replace('\\', '/').IndexOf("/EmailNotifications/"))));
																}
																if (ddlconfirmRegistrationEmailTemplate.Items.Count == 0)
																{
																				btnconfirmRegistrationEmailTemplate.Enabled = false;
																}
																else
																{
																				btnconfirmRegistrationEmailTemplate.Enabled = true;
																}
												}
								}
								/// <summary>
								/// Loads the confirm template chosen by the matching theme handler.
								/// </summary>
								protected void ConfirmRegistrationEmailTemplate_Click(object sender, EventArgs e)
								{
												tbxconfirmRegistrationEmailTemplateContent.Text = GetEmailTemplate(ddlconfirmRegistrationEmailTemplate.SelectedValue);
								}

								/// <summary>
								/// Follows the same steps for the payment-request controls. The
								/// theme dropdown and textbox use "paymentRequestTemplate" names,
								/// while the list and button use "paymentRequestEmailTemplate".
								/// </summary>
								protected void PaymentRequestTemplateTheme_SelectedIndexChanged(object sender, EventArgs e)
								{
												ddlpaymentRequestEmailTemplate.Items.Clear();

												if (string.IsNullOrEmpty(ddlpaymentRequestTemplateTheme.SelectedValue))
												{
																ddlpaymentRequestEmailTemplate.Enabled = false;
																return;
												}
												ddlpaymentRequestEmailTemplate.Enabled = true;
												tbxpaymentRequestTemplateContent.Text = string.Empty;

												string selectedTheme = Server.MapPath(_ControlPath.ToLower().Replace("eventmanager.ascx", "") + ddlpaymentRequestTemplateTheme.SelectedValue + "/EmailNotifications/");
												DirectoryInfo di = new DirectoryInfo(selectedTheme);
												if (di.Exists)
												{
																var fileList = Directory.GetFiles(selectedTheme, "*.htm");
																List<string> listOfThemeFiles = fileList.Where(EndsWithEitherSuffix).ToList();
																foreach (string templateFile in listOfThemeFiles)
																{
																				ddlpaymentRequestEmailTemplate.Items.Add(new ListItem(Path.GetFileName(templateFile), templateFile.Replace('\\', '/').Substring(templateFile.Replace('\\', '/').IndexOf("/EmailNotifications/"))));
																}
																if (ddlpaymentRequestEmailTemplate.Items.Count == 0)
																{
																				btnpaymentRequestEmailTemplate.Enabled = false;
																}
																else
																{
																				btnpaymentRequestEmailTemplate.Enabled = true;
																}
												}
								}
								/// <summary>
								/// Loads the payment-request template chosen by the matching theme
								/// handler.
								/// </summary>
								protected void PaymentRequestEmailTemplate_Click(object sender, EventArgs e)
								{
												tbxpaymentRequestTemplateContent.Text = GetEmailTemplate(ddlpaymentRequestEmailTemplate.SelectedValue);
								}

								/// <summary>
								/// Follows the same steps for the unregister-notification controls.
								/// </summary>
								protected void UnregisterNotificationTemplateTheme_SelectedIndexChanged(object sender, EventArgs e)
								{
												ddlUnregisterNotificationEmailTemplate.Items.Clear();

												if (string.IsNullOrEmpty(ddlUnregisterNotificationTemplateTheme.SelectedValue))
												{
																ddlUnregisterNotificationEmailTemplate.Enabled = false;
																return;
												}
												ddlUnregisterNotificationEmailTemplate.Enabled = true;
												tbxUnregisterNotificationTemplateContent.Text = string.Empty;

												string selectedTheme = Server.MapPath(_ControlPath.ToLower().Replace("eventmanager.ascx", "") + ddlUnregisterNotificationTemplateTheme.SelectedValue + "/EmailNotifications/");
												DirectoryInfo di = new DirectoryInfo(selectedTheme);
												if (di.Exists)
												{
																var fileList = Directory.GetFiles(selectedTheme, "*.htm");
																List<string> listOfThemeFiles = fileList.Where(EndsWithEitherSuffix).ToList();
																foreach (string templateFile in listOfThemeFiles)
																{
																				ddlUnregisterNotificationEmailTemplate.Items.Add(new ListItem(Path.GetFileName(templateFile), templateFile.Replace('\\', '/').Substring(templateFile.Replace('\\', '/').IndexOf("/EmailNotifications/"))));
																}
																if (ddlUnregisterNotificationEmailTemplate.Items.Count == 0)
																{
																				btnUnregisterNotificationEmailTemplate.Enabled = false;
																}
																else
																{
																				btnUnregisterNotificationEmailTemplate.Enabled = true;
																}
												}
								}
								/// <summary>
								/// Loads the unregister template chosen by the matching theme
								/// handler.
								/// </summary>
								protected void UnregisterNotificationEmailTemplate_Click(object sender, EventArgs e)
								{
												tbxUnregisterNotificationTemplateContent.Text = GetEmailTemplate(ddlUnregisterNotificationEmailTemplate.SelectedValue);
								}

								#endregion


								#region Functions

								/// <summary>
								/// Starts from an empty list and hands it to
								/// CommonSettings.GetNewsModuleInstance with the portal id and a
								/// localized "none specified" item whose value is empty. It then
								/// returns the same list instance.
								/// </summary>
								private List<ListItem> GetNewsModuleItems(bool adminOnly, int portalId)
								{
												List<ListItem> lstNewsInstance = new List<ListItem>();
												CommonSettings.GetNewsModuleInstance(lstNewsInstance, portalId, null, new ListItem(Localization.GetString("NoneSpecified.Text", LocalResourceFile), ""));
												return lstNewsInstance;
								}


								/// <summary>
								/// Sets openIn, CategoryData and CategoryItems before any call to
								/// RenderCategoryTree, so whatever it reads from those fields
								/// belongs to this portal.
								/// </summary>
								private void LoadCategoryTreeMode(int portalID)
								{
												openIn = Localization.GetString("OpenIn.Text", LocalResourceFile);
												// Clearing the panel first keeps repeated calls from
												// stacking a second tree under the first.
												pnlDinamicTreeView.Controls.Clear();
												CategoryData = DataAccess.GetAllCategoriesByPortalAndSortByParent(portalID);
												CategoryItems = GetNewsModuleItems(true, portalID);
												pnlDinamicTreeView.Controls.Add(new LiteralControl("<ul class=\"topnode\">"));
												// Only the first table is read, and a row counts as
												// a root when its ParentCategoryId reads as the text
												// "-1". Each root is rendered with the whole table,
												// so the children can be found from it.
												foreach (DataRow rw in CategoryData.Tables[0].Rows)
												{
																if (rw["ParentCategoryId"].ToString() == "-1")
																{
																				RenderCategoryTree(CategoryData.Tables[0], rw);
																}
												}
												// The outer list is closed only after every root has
												// been rendered.
												pnlDinamicTreeView.Controls.Add(new LiteralControl("</ul>"));               // close first UL
								}

								#endregion
				}

}
