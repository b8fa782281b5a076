/*
 * Handles the event manager admin page's mail settings and its export of registrants. The post
 * settings grid puts the row for the current article into edit mode, matching its recurrence too
 * when one is set, while GetSendType and GetPostStatus turn row fields into display text. The save
 * handler checks the form field by field and stops at the first failure with a message. When every
 * check passes, it stores the settings, rebuilds the portal's post category mappings from the
 * category tree and clears the portal cache. Registrants are written to an Excel file in the
 * portal's import and export folder, and ExportDataSetToAccess copies that file and inserts one
 * row through OLE DB after probing which provider opens it.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.Common.Utilities;
using EvriRen.Modules.LanraVexnews.Library;
using System.Data.SqlClient;
using EvriRen.Modules.LanraVexNews.Events;
using DotNetNuke.Services.Scheduling;
using System.Collections.Generic;
using DotNetNuke.Security;
using DotNetNuke.Services.Localization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using DotNetNuke.Security.Roles;
using System.Web.Script.Serialization;
using System.Data.OleDb;
using System.Security.Cryptography;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : AdminModuleBase
    {
        protected void odsGetPostSettings_Selected(object sender, ObjectDataSourceStatusEventArgs e)
        {
            int noRecords;

            // The localized text is looked up only when the data source's return value parses as
            // an integer.
            if (int.TryParse(e.ReturnValue.ToString(), out noRecords))
            {
                string strLNoPendingPostsFound = Localization.GetString("lblNoSchedulerFound.Text", this.LocalResourceFile);
            }
        }

        /// <summary>
        /// Runs before the grid renders and puts at most one row into edit state. That row is the
        /// first whose hidden article ID equals the current article's ID and, when the article has
        /// a recurring ID, whose hidden recurring ID equals that as well. An article ID of 0, or an
        /// empty grid, skips the scan.
        /// </summary>
        protected void gvPostSettingsList_PreRender(object sender, EventArgs e)
        {
            if (gvPostSettingsList.Rows.Count > 0 && CurrentArticleInfo().ArticleID != 0)
            {
                foreach (GridViewRow row in gvPostSettingsList.Rows)
                {
                    HiddenField hfPostArticleID = (HiddenField)row.FindControl("hfPostArticleID");

                    if (hfPostArticleID != null)
                    {
                        if (hfPostArticleID.Value == CurrentArticleInfo().ArticleID.ToString())
                        {

                            // With a recurring ID, a row for the same article but another
                            // occurrence is passed over and the scan goes on. Without one, the
                            // first article match wins.
                            if (CurrentArticleInfo().RecurringID != null)
                            {
                                HiddenField hfPostRecurringID = (HiddenField)row.FindControl("hfPostRecurringID");

                                if (hfPostRecurringID != null && !string.IsNullOrEmpty(hfPostRecurringID.Value) && hfPostRecurringID.Value == CurrentArticleInfo().RecurringID.ToString())
                                {
                                    row.RowState = DataControlRowState.Edit;
                                    // Breaking out of the loop keeps the edit state on a single
                                    // row.
                                    break;
                                }
                            }
                            else
                            {
                                row.RowState = DataControlRowState.Edit;
                                break;
                            }
                        }

                        hfPostArticleID.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Formats a row's send type for display. Only the recurring type gets interval text; any
        /// other type, or an interval that doesn't parse as an integer, returns instant.
        /// </summary>
        protected string GetSendType(object sendType, object SendIntervalValue)
        {
            if (sendType.ToString() == SendTypeRecurring)
            {
                int sendInterval;

                if (int.TryParse(SendIntervalValue.ToString(), out sendInterval))
                {
                    // The interval is stored in minutes. For example, 1570 minutes is 26 hours 10
                    // minutes, which TimeSpan splits into 1 day, 2 hours and 10 minutes.
                    TimeSpan tsInterval = TimeSpan.FromMinutes(sendInterval);

                    // Hours and Minutes are remainders, not totals, so 1440 minutes gives 1 day, 0
                    // hours and 0 minutes, each followed by its suffix field and then before.
                    if (tsInterval.Days > 0)
                    {
                        return tsInterval.Days.ToString() + DaysSufix + tsInterval.Hours.ToString() + HoursSufix + tsInterval.Minutes.ToString() + MinutesSufix + before;
                    }

                    // Under a day, 90 minutes gives 1 with HoursSufix, then 30 with MinutesAndWord
                    // and before.
                    if (tsInterval.Hours > 0)
                    {
                        return tsInterval.Hours.ToString() + HoursSufix + tsInterval.Minutes.ToString() + MinutesAndWord + before;
                    }

                    // Under an hour only minutes show, so 45 gives 45 with MinutesAndWord and
                    // before, and 0 gives 0 in the same form.
                    return tsInterval.Minutes.ToString() + MinutesAndWord + before;
                }

                return instant;
            }

            return instant;
        }

        /// <summary>
        /// Maps a row's finished value to text: empty gives noStatus, false gives pending and true
        /// gives sent.
        /// </summary>
        protected string GetPostStatus(object Finished)
        {
            // A database null turns into an empty string through ToString, so it reads as noStatus
            // rather than reaching the conversion.
            if (string.IsNullOrEmpty(Finished.ToString()))
            {
                return noStatus;
            }

            // Convert.ToBoolean accepts a bool or the strings True and False; any other non-empty
            // string throws a FormatException here.
            if (!Convert.ToBoolean(Finished))
            {
                return pending;
            }

            return sent;
        }

        /// <summary>
        /// Adds the scheduler item named schedulerFriendlyName only when GetSchedulerId returns 0,
        /// so calling this again after the item exists adds nothing.
        /// </summary>
        private void EnsureScheduledTask()
        {
            try
            {
                int scheduleID = SchedulerHelper.GetSchedulerId(schedulerFriendlyName);

                if (scheduleID == 0)
                {
                    ScheduleItem oScheduleItem = SchedulerHelper.CreateScheduleItem(schedulerFriendlyName, schedulerType, 30, 10);
                    SchedulingProvider.Instance().AddSchedule(oScheduleItem);
                }
            }
            catch (Exception ex)
            {
                // A failed lookup or add is logged and not rethrown, so the page carries on
                // without the scheduled task.
                DataAccess.LogException(ex, InvalidSettingsValueWhileCheckingScheduler, 1, this.PortalSettings);
            }
        }

        /// <summary>
        /// Checks the form in a fixed order and stops at the first failure, setting the failure
        /// style and a localized message on the info label. Nothing is saved on a failure. Only
        /// after every check passes are the settings stored, the portal's category mappings
        /// replaced and the cache cleared.
        /// </summary>
        protected void btnSaveEmailSettings_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(ddlDefaultWhereToOpenContent.SelectedValue))
            {
                lblEmailSettingsInfo.CssClass = "messageFailure";
                lblEmailSettingsInfo.Text = Localization.GetString("lblSelectWhereToOpenContent.Text", this.LocalResourceFile);

                return;
            }

            // The default target is a value of the form parentId|categoryId, so 12|40 splits into
            // newCategoryParentId 12 and categoryValue 40. Empty pieces are dropped, so |40 leaves
            // one piece and fails the length check.
            string[] arrEventWhereToOpen = ddlDefaultWhereToOpenContent.SelectedValue.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            int categoryValue;
            int newCategoryParentId;

            // These parsed numbers only validate the default target. Both variables are reused for
            // each category in the loop below.
            if (arrEventWhereToOpen.Length != 2 || !int.TryParse(arrEventWhereToOpen[0], out newCategoryParentId) || !int.TryParse(arrEventWhereToOpen[1], out categoryValue))
            {
                lblEmailSettingsInfo.CssClass = "messageFailure";
                lblEmailSettingsInfo.Text = Localization.GetString("lblSelectWhereToOpenContent.Text", this.LocalResourceFile);
                return;
            }

            EventPostEmailSettings oEventPostEmailSettings = new EventPostEmailSettings();

            oEventPostEmailSettings.PortalID = this.PortalId;
            // The whole parentId|categoryId string is stored, not the parsed numbers.
            oEventPostEmailSettings.EventPostWhereToOpen = ddlDefaultWhereToOpenContent.SelectedValue;
            oEventPostEmailSettings.CreatePostLogFile = cbEnableLogFile.Checked;
            oEventPostEmailSettings.DefaultPostFromName = tbxDefaultFromName.Text.Trim();
            if (string.IsNullOrEmpty(oEventPostEmailSettings.DefaultPostFromName))
            {
                lblEmailSettingsInfo.CssClass = "messageFailure";
                lblEmailSettingsInfo.Text = Localization.GetString("lblFromNameRequired.Text", this.LocalResourceFile);
                return;
            }

            oEventPostEmailSettings.DefaultPostFromMail = tbxDefaultFromMail.Text.Trim();
            if (string.IsNullOrEmpty(oEventPostEmailSettings.DefaultPostFromMail))
            {
                lblEmailSettingsInfo.CssClass = "messageFailure";
                lblEmailSettingsInfo.Text = Localization.GetString("lblFromMailRequired.Text", this.LocalResourceFile);
                return;
            }

            // Presence is checked before format, so an empty address gets the required message
            // rather than the not-valid one.
            if (!StringHelpers.IsValidEmail(oEventPostEmailSettings.DefaultPostFromMail))
            {
                lblEmailSettingsInfo.CssClass = "messageFailure";
                lblEmailSettingsInfo.Text = Localization.GetString("lblFromMailNotValid.Text", this.LocalResourceFile);
                return;
            }

            oEventPostEmailSettings.DefaultReplyTo = tbxDefaultReplyTo.Text.Trim();
            if (string.IsNullOrEmpty(oEventPostEmailSettings.DefaultReplyTo))
            {
                lblEmailSettingsInfo.CssClass = "messageFailure";
                lblEmailSettingsInfo.Text = Localization.GetString("lblFromReplyToRequired.Text", this.LocalResourceFile);
                return;
            }

            if (!StringHelpers.IsValidEmail(oEventPostEmailSettings.DefaultReplyTo))
            {
                lblEmailSettingsInfo.CssClass = "messageFailure";
                lblEmailSettingsInfo.Text = Localization.GetString("lblReplyToMailNotValid.Text", this.LocalResourceFile);
                return;
            }

            // Subjects pass through RemoveHTML before the empty check, so a subject that comes
            // back empty from that call is rejected as missing.
            oEventPostEmailSettings.SubjectApprovalNeeded = StringHelpers.RemoveHTML(tbxapprovalNeededMailSubject.Text.Trim());
            oEventPostEmailSettings.SubjectEventRegistration = StringHelpers.RemoveHTML(tbxnewEventRegistrationMailSubject.Text.Trim());
            oEventPostEmailSettings.SubjectAwaitingApproval = StringHelpers.RemoveHTML(tbxAwaitingRegistrationApprovalMailSubject.Text.Trim());
            oEventPostEmailSettings.SubjectConfirm = StringHelpers.RemoveHTML(tbxconfirmRegistrationMailSubject.Text.Trim());
            oEventPostEmailSettings.SubjectReject = StringHelpers.RemoveHTML(tbxrejectRegistrationMailSubject.Text.Trim());
            oEventPostEmailSettings.SubjectVerify = StringHelpers.RemoveHTML(tbxverifyingRegistrationForUnregisteredUsersMailSubject.Text.Trim());
            oEventPostEmailSettings.SubjectPaymentRequest = StringHelpers.RemoveHTML(tbxpaymentRequestMailSubject.Text.Trim());
            oEventPostEmailSettings.SubjectUnregisterNotification = StringHelpers.RemoveHTML(tbxUnregisterNotificationMailSubject.Text.Trim());

            // All eight subjects share one required message, which doesn't say which subject is
            // empty.
            if (string.IsNullOrEmpty(oEventPostEmailSettings.SubjectApprovalNeeded) || string.IsNullOrEmpty(oEventPostEmailSettings.SubjectEventRegistration) ||
                string.IsNullOrEmpty(oEventPostEmailSettings.SubjectAwaitingApproval) || string.IsNullOrEmpty(oEventPostEmailSettings.SubjectConfirm) ||
                string.IsNullOrEmpty(oEventPostEmailSettings.SubjectReject) || string.IsNullOrEmpty(oEventPostEmailSettings.SubjectVerify) ||
                string.IsNullOrEmpty(oEventPostEmailSettings.SubjectPaymentRequest) || string.IsNullOrEmpty(oEventPostEmailSettings.SubjectUnregisterNotification))
            {
                lblEmailSettingsInfo.CssClass = "messageFailure";
                lblEmailSettingsInfo.Text = Localization.GetString("lblMailSubjectRequired.Text", this.LocalResourceFile);

                return;
            }

            // Templates are only trimmed and don't pass through RemoveHTML, so they are stored
            // with their markup.
            oEventPostEmailSettings.TemplateApprovalNeeded = tbxapprovalNeededEmailTemplateContent.Text.Trim();
            oEventPostEmailSettings.TemplateEventRegistration = tbxnewEventRegistrationEmailTemplateContent.Text.Trim();
            oEventPostEmailSettings.TemplateAwaitingApproval = tbxAwaitingRegistrationApprovalEmailTemplateContent.Text.Trim();
            oEventPostEmailSettings.TemplateConfirm = tbxconfirmRegistrationEmailTemplateContent.Text.Trim();
            oEventPostEmailSettings.TemplateReject = tbxrejectRegistrationEmailTemplateContent.Text.Trim();
            oEventPostEmailSettings.TemplateVerify = tbxverifyingRegistrationForUnregisteredUsersEmailTemplateContent.Text.Trim();
            oEventPostEmailSettings.TemplatePaymentRequest = tbxpaymentRequestTemplateContent.Text.Trim();
            oEventPostEmailSettings.TemplateUnregisterNotification = tbxUnregisterNotificationTemplateContent.Text.Trim();

            if (string.IsNullOrEmpty(oEventPostEmailSettings.TemplateApprovalNeeded) || string.IsNullOrEmpty(oEventPostEmailSettings.TemplateEventRegistration) ||
                string.IsNullOrEmpty(oEventPostEmailSettings.TemplateAwaitingApproval) || string.IsNullOrEmpty(oEventPostEmailSettings.TemplateConfirm) ||
                string.IsNullOrEmpty(oEventPostEmailSettings.TemplateReject) || string.IsNullOrEmpty(oEventPostEmailSettings.TemplateVerify) ||
                string.IsNullOrEmpty(oEventPostEmailSettings.TemplatePaymentRequest) || string.IsNullOrEmpty(oEventPostEmailSettings.TemplateUnregisterNotification))
            {
                lblEmailSettingsInfo.CssClass = "messageFailure";
                lblEmailSettingsInfo.Text = Localization.GetString("lblMailTemplateRequired.Text", this.LocalResourceFile);

                return;
            }

            oEventPostEmailSettings.EventRegistrationEnableCaptcha = cbEventRegistrationEnableCaptcha.Checked;
            oEventPostEmailSettings.DoubleOptInUserVerification = cbDoubleOptInUserVerification.Checked;
            oEventPostEmailSettings.EventRegistrationTermsAndConditionsAgreement = cbEventRegistrationTermsAndConditionsAgreement.Checked;
            oEventPostEmailSettings.EventRegistrationEmailUseAgreement = cbEventRegistrationEmailUseAgreement.Checked;

            // Saving starts here, once all validation has passed. The settings are written before
            // the category mappings are touched.
            SettingsDB.UpdateEventPostWhereToOpen(oEventPostEmailSettings);

            // Every category mapping for the portal is deleted and then rebuilt from the tree. A
            // category whose checkbox control isn't found, or whose dropdown holds no valid
            // parentId|categoryId value, is left with no mapping.
            EventsDataDB.DeletePostCategories(this.PortalId);

            if (CategoryData.Tables.Count > 0 && CategoryData.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in CategoryData.Tables[0].Rows)
                {
                    // Control IDs combine the module ID and the CategoryID, for example
                    // chkFolder412ID7, and must match the IDs used when the tree was built.
                    CheckBox cbCatSelect = pnlDinamicTreeView.FindControl("chkFolder" + base.ModuleId + "ID" + dr["CategoryID"].ToString()) as CheckBox;

                    // Only the checkbox control's presence is tested here, not its Checked state.
                    if (cbCatSelect != null)
                    {
                        // The dropdown ID follows the same pattern as the checkbox ID, with the
                        // module ID and CategoryID placed between looked-up strings, and it must
                        // match the ID used when the tree was built.
                        DropDownList ddlCatSelect = pnlDinamicTreeView.FindControl(StringResources.StringLookup.XTeXSOS9RL(5020) + base.ModuleId + StringResources.StringLookup.XTeXSOS9RL(5030) + dr["CategoryID"].ToString()) as DropDownList;

                        if (ddlCatSelect != null && !string.IsNullOrEmpty(ddlCatSelect.SelectedValue))
                        {
                            arrEventWhereToOpen = ddlCatSelect.SelectedValue.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                            // A category dropdown with a malformed value is skipped without a
                            // message, and the save still reports success.
                            if (arrEventWhereToOpen.Length == 2 && int.TryParse(arrEventWhereToOpen[0], out newCategoryParentId) && int.TryParse(arrEventWhereToOpen[1], out categoryValue))
                            {
                                // The argument order differs from the split: the row's CategoryID,
                                // then categoryValue (the second piece), then newCategoryParentId
                                // (the first piece).
                                EventsDataDB.InsertPortalPostCategory(this.PortalId, Convert.ToInt32(dr["CategoryID"]), categoryValue, newCategoryParentId);
                            }
                        }
                    }
                }
            }

            lblEmailSettingsInfo.CssClass = "messageSuccess";
            lblEmailSettingsInfo.Text = Localization.GetString("lblMailSettingsUpdated.Text", this.LocalResourceFile);

            //Clear cache

            edsCacheManager.ClearNewsAndRotatorCacheByPortal(this.PortalId);
        }

        /// <summary>
        /// Points the export link at ExportToExcel.aspx in the same folder as this control. The
        /// regex removes everything after the last slash of _ControlPath, so /a/b/EventManager.ascx
        /// becomes /a/b/. RecurringID is added to the query only when recurringId has a value.
        /// </summary>
        private void BuildExportUsersUrl()
        {
            hlExportUsersToExcel.NavigateUrl = Regex.Replace(_ControlPath, "[^/]+$", "", RegexOptions.IgnoreCase) + "ExportToExcel.aspx?TabId=" +
                                               this.TabId + "&portalid=" + this.PortalId + "&ModuleId=" + base.ModuleId + "&ArticleID=" + articleId +
                                               (recurringId.HasValue ? "&RecurringID=" + recurringId : "");

        }

        /// <summary>
        /// Builds only the start of an INSERT for the worksheet tblName, naming each field key in
        /// brackets, with no VALUES clause. For keys A and B it returns INSERT INTO [tblName$]
        /// ([A], [B]).
        /// </summary>
        private string BuildQueryString(string tblName, System.Collections.Generic.Dictionary<string, string> fields)
        {
            StringBuilder sql = new StringBuilder();

            bool first = true;

            sql.AppendFormat("INSERT INTO [{0}$]  (", tblName);

            first = true;

            foreach (System.Collections.Generic.KeyValuePair<string, string> pair in fields)
            {
                if (!first)
                {
                    sql.Append(", ");
                }

                first = false;

                // Only the bracketed key is written, because the format string has a single
                // placeholder.
                sql.AppendFormat("{0}", "[" + pair.Key + "]", pair.Value);
            }

            sql.Append(")");

            return sql.ToString();
        }

        /// <summary>
        /// Copies the registrant export file to the name given by accessExportFileName, probes
        /// which OLE DB provider opens it, and inserts the first row of the first table through a
        /// parameterized command. The data set must hold at least one table with at least one row,
        /// or indexing Rows[0] throws. If neither provider opens the file, nothing is written and
        /// no error is raised.
        /// </summary>
        private void ExportDataSetToAccess(DataSet ds)
        {
            // The target file sits in the portal home directory under pathToImportsAndExports and
            // takes accessExportFileName as its file name.
            string filePath = Server.MapPath(PortalSettings.HomeDirectory + pathToImportsAndExports + accessExportFileName);

            if (!Directory.Exists(Server.MapPath(PortalSettings.HomeDirectory + pathToImportsAndExports)))
            {
                Directory.CreateDirectory(Server.MapPath(PortalSettings.HomeDirectory + pathToImportsAndExports));
            }

            // An existing target file is deleted, and a failed delete is ignored. The registrant
            // export file is then copied in its place.
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch { }
            }
            // When no registrant export file exists, nothing is copied, and the probe below runs
            // against whatever is at filePath.
            if (File.Exists(Server.MapPath(PortalSettings.HomeDirectory + pathToImportsAndExports + registrantsExportFileName)))
            {
                File.Copy(Server.MapPath(PortalSettings.HomeDirectory + pathToImportsAndExports + registrantsExportFileName), filePath);
            }
            
            // The probe sets at most one flag, because Jet is tried only after ACE fails, so the
            // ACE branch below is taken whenever both could work.
            bool Is97 = false, Is2007 = false;
            TestAccessProviders(filePath, ref Is97, ref Is2007);
            if (Is2007 || Is97)
            {
                string connStr;
                if (Is2007)
                {
                    // The connection string is built from connectionStringDataSource, which supplies the data
                    // source part and leaves a single quote open; the trailing quote here closes
                    // it.
                    connStr = "Provider=Microsoft.ACE.OLEDB.4.0" + connectionStringDataSource + "'";
                }
                else
                {
                    connStr = "Provider=Microsoft.Jet.OLEDB.4.0" + connectionStringDataSource + "'";
                }
                // Format fills {0} with the file path. The extra true argument is used only if
                // connectionStringDataSource contains a {1} placeholder.
                connStr = String.Format(connStr, filePath, true);

                using (OleDbConnection xlsConn = new OleDbConnection(connStr))
                {
                    xlsConn.Open();

                    // The command text holds one ? for each column of the row, and OLE DB binds
                    // parameters by position, so they are added in ItemArray order.
                    using (OleDbCommand xlsCmd = new OleDbCommand(BuildOleDbInsertCommand(ds.Tables[0].Rows[0]), xlsConn))
                    {
                        foreach (object value in ds.Tables[0].Rows[0].ItemArray)
                        {
                            // Every value is sent as its string form, so a database null becomes
                            // an empty string.
                            xlsCmd.Parameters.AddWithValue("?", value.ToString());
                        }

                        xlsCmd.ExecuteNonQuery();
                    }
                    xlsConn.Close();
                }
            }
        }

        /// <summary>
        /// Tries to open the file with the ACE provider and then, only if that fails, with the Jet
        /// provider, setting the matching flag on success. Exceptions from either attempt are
        /// swallowed, so both flags can stay false. The method only ever sets a flag to true, so
        /// callers pass both in as false.
        /// </summary>
        private void TestAccessProviders(string filename, ref bool Is97, ref bool Is2007)
        {
            try
            {
                string connStr = "Provider=Microsoft.ACE.OLEDB.4.0" + connectionStringDataSource + "'";
                connStr = String.Format(connStr, filename);
                OleDbConnection xlsConn = new OleDbConnection(connStr);
                xlsConn.Open();
                Is2007 = true;
                xlsConn.Close();
            }
            catch { }
            if (!Is2007)
            {
                try
                {
                    string connStr = "Provider=Microsoft.Jet.OLEDB.4.0" + connectionStringDataSource + "'";
                    connStr = String.Format(connStr, filename);
                    OleDbConnection xlsConn = new OleDbConnection(connStr);
                    xlsConn.Open();
                    Is97 = true;
                    xlsConn.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Writes the registrants of the current article, or of one of its recurrences, to the
        /// registrant export file. When the event isn't found or the query returns no rows, nothing
        /// is written and any earlier export file stays as it was.
        /// </summary>
        protected void exportRegistratedUsers_Click(object sender, EventArgs e)
        {
            ArticleEventShortData oArticleEventShortData = EventsDataDB.GetArticleEventViewData(articleId, recurringId, string.Empty);

            if (oArticleEventShortData == null)
            {
                return;
            }

            // Registration data is requested only when RegistrationType is 0. Payment data is
            // requested only when both the portal settings and the event enable payment.
            bool bIncludeRegistration = oArticleEventShortData.RegistrationType == 0;

            DataSet dsStatiticsTable = EventsDataDB.GetRegistratedUsersData(articleId, recurringId, bIncludeRegistration, NewsPortalSettings().PaymentEnabled && oArticleEventShortData.PaymentEnabled);

            if (dsStatiticsTable.Tables.Count > 0 && dsStatiticsTable.Tables[0].Rows.Count > 0)
            {
                #region Export to Excel

                // The file name is the one ExportDataSetToAccess later copies from, so that method
                // sees the latest export.
                string filePath = Server.MapPath(PortalSettings.HomeDirectory + pathToImportsAndExports + registrantsExportFileName);

                if (!Directory.Exists(Server.MapPath(PortalSettings.HomeDirectory + pathToImportsAndExports)))
                {
                    Directory.CreateDirectory(Server.MapPath(PortalSettings.HomeDirectory + pathToImportsAndExports));
                }

                // Create replaces an earlier export, so a shorter one leaves none of its tail.
                FileStream excelFileStream = new FileStream(filePath, FileMode.Create);
                eds_ExcelWriter excelWriter = new eds_ExcelWriter(excelFileStream, Encoding.UTF8);

                excelWriter.BeginWrite();

                // Row 0 holds the table name and row 1 is blank, row 2 holds the column names, and
                // data starts at row 3. A table with 5 registrants therefore fills rows 3 to 7.
                excelWriter.WriteCell(0, 0, dsStatiticsTable.Tables[0].TableName);

                excelWriter.WriteCell(1, 0, string.Empty);

                int row = 2;

                int column = 0;

                foreach (DataColumn dc in dsStatiticsTable.Tables[0].Columns)
                {
                    excelWriter.WriteCell(row, column, dc.ColumnName);
                    column++;
                }

                row = 3;

                foreach (DataRow dr in dsStatiticsTable.Tables[0].Rows)
                {
                    column = 0;

                    foreach (DataColumn dc in dsStatiticsTable.Tables[0].Columns)
                    {
                        // ToString turns a database null into an empty cell.
                        excelWriter.WriteCell(row, column, dr[dc].ToString());
                        column++;
                    }

                    row++;
                }

                excelWriter.EndWrite();

                excelFileStream.Close();

                #endregion
            }
        }

        /// <summary>
        /// Builds a literal INSERT for the row's table. Column names come from exportColumns,
        /// and values are the row's cells in column order, quoted with single quotes doubled.
        /// </summary>
        private string BuildInsertStatement(DataRow dr)
        {
            StringBuilder sql = new StringBuilder();
            bool first = true;

            sql.AppendFormat("INSERT INTO [{0}$]  (", dr.Table.TableName);
            foreach (KeyValuePair<string, string> pair in exportColumns)
            {
                if (!first)
                    sql.Append(", ");
                first = false;

                sql.Append("[" + pair.Key + "]");
            }
            sql.Append(") Values(");

            first = true;

            // Column names come from exportColumns but values come from every column of the row,
            // so the statement is valid only when the two counts match. A value such as O'Brien is
            // written as 'O''Brien'.
            for (int i = 0; i <= dr.Table.Columns.Count - 1; i++)
            {
                sql.Append("'" + dr[i].ToString().Replace("'", "''") + "'");
                if (i != dr.Table.Columns.Count - 1)
                    sql.Append(", ");
            }
            sql.Append(")");
            return sql.ToString();
        }

        private string BuildOleDbInsertCommand(DataRow dr)
        {
            StringBuilder sql = new StringBuilder();
            bool first = true;

            // The target sheet name comes from exportSheetName rather than from the row's
            // table, and the "$" suffix makes it address a worksheet.
            sql.AppendFormat("INSERT INTO [{0}$]  (", exportSheetName);

            // Column names are the numbers 1, 2, 3 and so on, one for each entry in
            // exportColumns. The value placeholders are counted from the row's columns
            // instead, so the two counts must match.
            int columnIndex = 1;

            foreach (KeyValuePair<string, string> pair in exportColumns)
            {
                if (!first)
                    sql.Append(", ");
                first = false;

                sql.Append(columnIndex.ToString());
                columnIndex++;
            }
            sql.Append(") Values(");

            // For a row with three columns this appends ?, ?, ? so the command takes three
            // positional parameters, which the caller binds in the same order.
            for (int i = 0; i <= dr.Table.Columns.Count - 1; i++)
            {
                sql.Append("?");
                if (i != dr.Table.Columns.Count - 1)
                    sql.Append(", ");
            }
            sql.Append(")");
            return sql.ToString();
        }

        /// <summary>
        /// Replaces every character listed in invalidSheetNameChars with '_'. A null or empty input returns
        /// an empty string.
        /// </summary>
        private string SanitizeName(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                for (int i = 0; i < invalidSheetNameChars.Length; i++)
                {
                    // Replace returns a new string, so the result is reassigned on each pass. If
                    // invalidSheetNameChars held ':' and '/', a:b/c would become a_b_c.
                    str = str.Replace(invalidSheetNameChars[i], '_');
                }
                return str;
            }
            return "";
        }
    }
}
