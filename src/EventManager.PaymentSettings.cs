/*
 * Exports a DataSet to an Excel workbook and drives the payment-settings and attendee parts of the
 * EventManager control. Changing the tax option fills the home country list, then calls the
 * country handler directly so the region list is rebuilt to match. Saving reads the checkbox,
 * radio lists, drop-downs and text boxes into a PaymentSettings object, persists it through
 * SettingsDB and then clears the portal's news and rotator cache. Tax-table rows are added and
 * deleted through EventsDataDB, and the grid is rebound after each change. The handlers share the
 * page's controls, plus the currencies and cancellationDate members used for the currency list and
 * the cancellation text.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Linq;
using System.Drawing;

using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Host;
using DotNetNuke.UI.WebControls;
using DotNetNuke.Entities.Modules;

using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews.Events;

#endregion

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// OverView: This usercontrol is used to author the events of LanraVexNews module.
    /// </summary>
    public partial class EventManager : AdminModuleBase
    {
        #region ExportData2Excel
        /// <summary>
        /// Writes every table in ds as its own worksheet: first a header row of column captions,
        /// then one row per DataRow, with each cell auto-styled. An empty DataSet still produces a
        /// start and end document with no worksheets. The using block disposes the writer even if
        /// writing throws partway.
        /// </summary>
        public void Save(string excelFile, DataSet ds)
        {
            using (ExcelWriter wb = new ExcelWriter(excelFile))
            {
                wb.WriteStartDocument();
                foreach (DataTable sheet in ds.Tables)
                {
                    // Each worksheet is named after its sanitized table name.
                    wb.WriteStartWorksheet(String.Format("{0}", SanitizeName(sheet.TableName)));
                    wb.WriteStartRow();
                    foreach (DataColumn column in sheet.Columns)
                    {
                        // DataColumn.Caption falls back to ColumnName when no caption is set, so
                        // untitled columns are headed by their names.
                        wb.WriteExcelUnstyledCell(column.Caption);
                    }
                    wb.WriteEndRow();
                    foreach (DataRow row in sheet.Rows)
                    {
                        wb.WriteStartRow();
                        // ItemArray yields values in column order, so each cell lines up under its
                        // header; DBNull and other values go to the writer unchanged.
                        foreach (object val in row.ItemArray)
                            wb.WriteExcelAutoStyledCell(val);
                        wb.WriteEndRow();
                    }
                    wb.WriteEndWorksheet();
                }
                wb.WriteEndDocument();
                // Close runs explicitly before the using block's Dispose, once the document end
                // has been written.
                wb.Close();
            }
        }
        #endregion

        #region Events

        #region Event Handlers

        #region cbEnableEventPayment_CheckedChanged

        /// <summary>
        /// The basic payment panel's visibility follows the checkbox. The currency list is rebuilt
        /// only when payment is switched on, and it is cleared first so repeated toggling does not
        /// duplicate entries. For example, a pair ("USD", "US Dollar") becomes the text "USD - US
        /// Dollar" with the value "USD".
        /// </summary>
        protected void cbEnableEventPayment_CheckedChanged(object sender, EventArgs e)
        {
            this.pnlBasicPaymentOption.Visible = cbEnableEventPayment.Checked;

            if (cbEnableEventPayment.Checked)
            {
                this.ddlDefaultCurrency.Items.Clear();
                foreach (KeyValuePair<string, string> keyValuePair in this.currencies)
                {
                    this.ddlDefaultCurrency.Items.Add(new ListItem(keyValuePair.Key + " - " + keyValuePair.Value, keyValuePair.Key));
                }
            }
        }

        #endregion cbEnableEventPayment_CheckedChanged

        #region rblSalesTaxVatSettings_SelectedIndexChanged

        /// <summary>
        /// Resets the three tax tables and both validation groups to their defaults, then applies
        /// the chosen option. "0" hides the rate; "1" keeps only the rate; "2" adds the home state
        /// table and reloads countries; "3" also shows the add-value table and moves validation to
        /// another group. Any other value keeps the defaults.
        /// </summary>
        protected void rblSalesTaxVatSettings_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.tblTaxRate.Visible = true;
            this.tblHomeStateOnly.Visible = false;
            this.tblTaxTablesAddValue.Visible = false;
            //To Validate the Only Tax Type element
            this.rfvTaxRate.ValidationGroup = "TaxTypeSettings";
            this.rfvHomeCountry.ValidationGroup = "TaxTypeSettings";
            // The tax grid is bound here only when the page is not a postback; the add and delete
            // handlers rebind it themselves.
            if (!this.IsPostBack)
            {
                this.gvEventsTaxes.DataSource = EventsDataDB.GetPortalEventTaxes(this.PortalId);
                this.gvEventsTaxes.DataBind();
            }

            if (this.rblSalesTaxVatSettings.SelectedValue == "0")
            {
                this.tblTaxRate.Visible = false;
            }
            else if (this.rblSalesTaxVatSettings.SelectedValue == "1")
            {
                //To Validate the Tax if the Home Country is Selected　Do Nothing
            }
            else if (this.rblSalesTaxVatSettings.SelectedValue == "2")
            {
                this.tblHomeStateOnly.Visible = true;
                //Load ddlHomeCountry
                this.ddlHomeCountry.Items.Clear();
                // The placeholder has an empty value, so SelectedValue stays "" until a real
                // country is picked; the region handler and btnAddTaxRate_Click both treat "" as
                // no country.
                this.ddlHomeCountry.Items.Add(new ListItem("DefaultDDLText", ""));
                IEnumerable<ListEntryInfo> countryCollection = (new ListController()).GetListEntryInfoItems("Country");
                foreach (ListEntryInfo country in countryCollection)
                {
                    this.ddlHomeCountry.Items.Add(new ListItem(country.Text, country.Value));
                }

                //Load ddlHomeRegion
                this.ddlHomeCountry_SelectedIndexChanged(null, null);
            }
            else if (this.rblSalesTaxVatSettings.SelectedValue == "3")
            {
                // The table option moves both validators into the SalesTaxTable group, separating
                // them from TaxTypeSettings.
                this.rfvHomeCountry.ValidationGroup = "SalesTaxTable";
                this.rfvTaxRate.ValidationGroup = "SalesTaxTable";
                this.tblHomeStateOnly.Visible = true;
                this.tblTaxTablesAddValue.Visible = true;
                //Load ddlHomeCountry
                this.ddlHomeCountry.Items.Clear();
                this.ddlHomeCountry.Items.Add(new ListItem("DefaultDDLText", ""));
                IEnumerable<ListEntryInfo> countryCollection = (new ListController()).GetListEntryInfoItems("Country");
                foreach (ListEntryInfo country in countryCollection)
                {
                    this.ddlHomeCountry.Items.Add(new ListItem(country.Text, country.Value));
                }

                //Load ddlHomeRegion
                this.ddlHomeCountry_SelectedIndexChanged(null, null);
            }
        }

        #endregion rblSalesTaxVatSettings_SelectedIndexChanged

        #region ddlHomeCountry_SelectedIndexChanged

        /// <summary>
        /// Always clears the region list and adds a placeholder with an empty value. Regions are
        /// then loaded from the "Region" list whose parent key is "Country." plus the selected
        /// value, e.g. "US" gives "Country.US". With no country selected, only the placeholder
        /// remains.
        /// </summary>
        protected void ddlHomeCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ddlHomeState.Items.Clear();
            this.ddlHomeState.Items.Add(new ListItem("DefaultDDLHomState", ""));
            if (!string.IsNullOrEmpty(this.ddlHomeCountry.SelectedValue))
            {
                IEnumerable<ListEntryInfo> stateCollection = (new ListController()).GetListEntryInfoItems("Region", "Country." + this.ddlHomeCountry.SelectedValue);
                foreach (ListEntryInfo state in stateCollection)
                {
                    this.ddlHomeState.Items.Add(new ListItem(state.Text, state.Value));
                }
            }
        }

        #endregion ddlHomeCountry_SelectedIndexChanged

        #region rblTypeOfPayment_SelectedIndexChanged

        protected void rblTypeOfPayment_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The PayPal settings table is shown only for the value "1"; any other selection hides
            // it.
            this.tblPayPalSettings.Visible = this.rblTypeOfPayment.SelectedValue == "1" ? true : false;
        }

        #endregion rblTypeOfPayment_SelectedIndexChanged

        #region btnSavePaymentSettings_Click

        /// <summary>
        /// Builds the settings from the form and saves them. Any early return on bad input skips
        /// both the save and the cache clearing, leaving the stored settings unchanged. When
        /// payment is disabled, only PortalID and PaymentEnabled are set, and every other property
        /// keeps the defaults of a new PaymentSettings.
        /// </summary>
        protected void btnSavePaymentSettings_Click(object sender, EventArgs e)
        {
            SettingsController.PaymentSettings paymentSettings = new SettingsController.PaymentSettings();

            paymentSettings.PortalID = this.PortalId;

            if (this.cbEnableEventPayment.Checked)
            {
                //Save setings
                paymentSettings.PaymentEnabled = true;
                // Cleared first so that the "0" type, or any value other than "1", saves an empty
                // key instead of a stale one.
                paymentSettings.PayPalKey = string.Empty;
                if (this.rblTypeOfPayment.SelectedValue == "0")
                {
                    paymentSettings.PaymentType = PaymentType.None;
                }
                else if (this.rblTypeOfPayment.SelectedValue == "1")
                {
                    // The key is trimmed, so a key made only of whitespace counts as empty and
                    // triggers the error message.
                    string apiKey = this.tbxPayPalApyKey.Text.Trim();
                    if (string.IsNullOrEmpty(apiKey))
                    {
                        this.lblSavePaymentSettingsInfo.CssClass = "NormalRed";
                        this.lblSavePaymentSettingsInfo.Text = Localization.GetString("ApiKeyEmpty", this.LocalResourceFile);
                        return;
                    }

                    paymentSettings.PaymentType = PaymentType.Paypal;
                    paymentSettings.PayPalKey = apiKey;
                    paymentSettings.PayPalSandBoxMode = this.cbPayPalSandBoxMode.Checked;
                }

                // The store region, country and currency are saved for every payment type,
                // including None.
                paymentSettings.StoreRegion = this.ddlStoreRegion.SelectedValue;
                paymentSettings.StoreCountry = this.ddlStoreCountry.SelectedValue;
                paymentSettings.PaymentCurrency = this.ddlDefaultCurrency.SelectedValue;

                if (this.rblSalesTaxVatSettings.SelectedValue == "0")
                {
                    //No Sales Tax
                    paymentSettings.PaymentTaxType = PaymentTaxType.None;
                    paymentSettings.HomeCountry = string.Empty;
                    paymentSettings.HomeState = string.Empty;
                    paymentSettings.TaxValue = new decimal(0);
                }
                else if (this.rblSalesTaxVatSettings.SelectedValue == "1")
                {
                    //Home Country
                    paymentSettings.PaymentTaxType = PaymentTaxType.HomeCountry;
                    paymentSettings.HomeCountry = this.ddlHomeCountry.SelectedValue;
                    paymentSettings.HomeState = this.ddlHomeState.SelectedValue;
                    decimal tax;
                    // The rate is entered as a percent and stored as a fraction, e.g. "7.5"
                    // becomes 0.075. Parsing uses the current culture with NumberStyles.Any, which
                    // accepts separators, signs and currency symbols. Text that does not parse
                    // shows TaxTypeValueInfo and stops the save.
                    if (decimal.TryParse(this.tbxTaxRate.Text.Trim(), NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out tax))
                    {
                        paymentSettings.TaxValue = tax / 100;
                    }
                    else
                    {
                        this.lblSavePaymentSettingsInfo.CssClass = "NormalRed";
                        this.lblSavePaymentSettingsInfo.Text = Localization.GetString("TaxTypeValueInfo", this.LocalResourceFile);
                        return;
                    }
                }
                else if (this.rblSalesTaxVatSettings.SelectedValue == "2")
                {
                    //Only Home State
                    paymentSettings.PaymentTaxType = PaymentTaxType.HomeState;
                    paymentSettings.HomeCountry = this.ddlHomeCountry.SelectedValue;
                    paymentSettings.HomeState = this.ddlHomeState.SelectedValue;
                    decimal tax;
                    // Same percent-to-fraction parse as the home country option. Only the saved
                    // PaymentTaxType differs between the two.
                    if (decimal.TryParse(this.tbxTaxRate.Text.Trim(), NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out tax))
                    {
                        paymentSettings.TaxValue = tax / 100;
                    }
                    else
                    {
                        this.lblSavePaymentSettingsInfo.CssClass = "NormalRed";
                        this.lblSavePaymentSettingsInfo.Text = Localization.GetString("TaxTypeValueInfo", this.LocalResourceFile);
                        return;
                    }
                }
                else if (this.rblSalesTaxVatSettings.SelectedValue == "3")
                {
                    //Sales Tax Table
                    paymentSettings.PaymentTaxType = PaymentTaxType.SalesTaxTable;
                }
            }
            else
            {
                paymentSettings.PaymentEnabled = false;
            }
            // Reached only when no validation branch returned, including when payment is disabled.
            SettingsDB.UpdatePaymentSettings(paymentSettings);
            this.lblSavePaymentSettingsInfo.CssClass = "Normal";
            this.lblSavePaymentSettingsInfo.Text = Localization.GetString("SaveSuccessInfo", this.LocalResourceFile);

            // Cleared after the update so that content cached for this portal is rebuilt with the
            // new settings.
            edsCacheManager.ClearNewsAndRotatorCacheByPortal(PortalId);  //Clear Portal Cache after updating
        }

        #endregion btnSavePaymentSettings_Click

        #region btnAddTaxRate_Click

        /// <summary>
        /// Adds a tax row only when a country is selected and the rate parses; otherwise it does
        /// nothing and shows no message. The region may be the empty placeholder value. The rate is
        /// divided by 100, so "20" is stored as 0.20. The grid is then reloaded from the database.
        /// </summary>
        protected void btnAddTaxRate_Click(object sender, EventArgs e)
        {
            decimal taxRate;
            if (!string.IsNullOrEmpty(this.ddlHomeCountry.SelectedValue)
                && decimal.TryParse(this.tbxTaxRate.Text.Trim(), NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out taxRate))
            {
                EventsDataDB.InsertEventTaxToPortal(this.PortalId, this.ddlHomeCountry.SelectedValue, this.ddlHomeState.SelectedValue, taxRate / 100);

                //reload Data
                this.gvEventsTaxes.DataSource = EventsDataDB.GetPortalEventTaxes(this.PortalId);
                this.gvEventsTaxes.DataBind();
            }
        }

        #endregion btnAddTaxRate_Click

        #region gvEventsTaxes_RowCommand

        /// <summary>
        /// Only the DeleteEventTax command is handled, and any other command name is ignored.
        /// CommandArgument is taken as the row index into DataKeys. The grid's data keys must
        /// therefore include Country and Region, which together identify the row to delete.
        /// </summary>
        protected void gvEventsTaxes_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "DeleteEventTax":

                    int index = Convert.ToInt32(e.CommandArgument);
                    EventsDataDB.DeletePortalEventTaxe(this.PortalId,
                        this.gvEventsTaxes.DataKeys[index].Values["Country"].ToString(),
                        this.gvEventsTaxes.DataKeys[index].Values["Region"].ToString());

                    // Rebinding after the delete keeps the DataKeys indexes aligned with the rows
                    // now shown.
                    this.gvEventsTaxes.DataSource = EventsDataDB.GetPortalEventTaxes(this.PortalId);
                    this.gvEventsTaxes.DataBind();

                    break;
            }
        }

        #endregion gvEventsTaxes_RowCommand

        #region ddlStoreCountry_SelectedIndexChanged

        protected void ddlStoreCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ddlStoreRegion.Items.Clear();
            this.ddlStoreRegion.Items.Add(new ListItem("DefaultDDLHomState", ""));
            if (!string.IsNullOrEmpty(this.ddlStoreCountry.SelectedValue))
            {
                IEnumerable<ListEntryInfo> stateCollection = (new ListController()).GetListEntryInfoItems("Region", "Country." + this.ddlStoreCountry.SelectedValue);
                if (stateCollection.Count() > 0)
                    this.ddlStoreRegion.Items.Add(new ListItem("NoRegion", ""));

                foreach (ListEntryInfo state in stateCollection)
                {
                    this.ddlStoreRegion.Items.Add(new ListItem(state.Text, state.Value));
                }
            }
        }

        #endregion ddlStoreCountry_SelectedIndexChanged

        #region UpdatePanel_Unload

        /// <summary>
        /// When the module is not editable, the unloading UpdatePanel is registered with the page's
        /// current ScriptManager. This goes through reflection on the non-public explicit
        /// implementation of IScriptManagerInternal.RegisterUpdatePanel. First throws
        /// InvalidOperationException if no method with that name is found.
        /// </summary>
        protected void UpdatePanel_Unload(object sender, EventArgs e)
        {
            if (!IsEditable)
            {
                MethodInfo registerMethod = typeof(ScriptManager).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).Where(m => m.Name == "System.Web.UI.IScriptManagerInternal.RegisterUpdatePanel").First();
                registerMethod.Invoke(ScriptManager.GetCurrent(this.Page), new object[] { sender as UpdatePanel });
            }
        }

        #endregion UpdatePanel_Unload

        #region gvEventAttendess_RowDataBound

        /// <summary>
        /// Ses the row_ data bound.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.GridViewRowEventArgs"/> instance containing the event data.</param>
        protected void gvEventAttendess_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Header, footer and pager rows are skipped; only data rows carry a DataRowView.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DataRowView dataRowView = (DataRowView)e.Row.DataItem;
                Label lblCancellationDate = (Label)e.Row.FindControl("lblCancellationDate");
                LinkButton lbPayNow = (LinkButton)e.Row.FindControl("btnPayNow");
                Panel pnlShowPayPalContainer = (Panel)e.Row.FindControl("pnlShowPayPalContainer");
                // A TypeOfPayment of "0" marks basic payment, which decides the PayPal container
                // and update-link visibility below.
                bool isBasicPayment = dataRowView["TypeOfPayment"].ToString() == "0" ? true : false;

                LinkButton lbtnUpdateAttendee = (LinkButton)e.Row.FindControl("lbtnUpdateAttendee");
                // All four optional controls are hidden first, so each status case reveals only
                // what it needs.
                lbtnUpdateAttendee.Visible = false;
                pnlShowPayPalContainer.Visible = false;
                lbPayNow.Visible = false;
                lblCancellationDate.Visible = false;

                // The IsDeleted value is unboxed as a byte before the enum cast, so the column
                // must hold a byte; any other boxed type throws InvalidCastException.
                IsDeletedStatus isDeleted = (IsDeletedStatus)(byte)dataRowView["IsDeleted"];
                switch (isDeleted)
                {
                    // Three statuses are all shown as cancelled: a "Canceled" label,
                    // strike-through on any login, email or phone label found in the row, and the
                    // cancellation date when present.
                    case IsDeletedStatus.Deleted:
                    case IsDeletedStatus.EventManager:
                    case IsDeletedStatus.Cancelled:
                        lblCancellationDate.Visible = true;
                        lblCancellationDate.Text = this.@_("Canceled");
                        Label lblLoginName = (Label)e.Row.FindControl("lblLoginName");
                        Label lblEmail = (Label)e.Row.FindControl("lblEmail");
                        Label lblPhone = (Label)e.Row.FindControl("lblPhone");
                        Literal litCancellationDate = (Literal)e.Row.FindControl("litCancellationDate");
                        if (lblLoginName != null)
                        {
                            lblLoginName.Style.Add("text-decoration", "line-through");
                        }
                        if (lblEmail != null)
                        {
                            lblEmail.Style.Add("text-decoration", "line-through");
                        }
                        if (lblPhone != null)
                        {
                            lblPhone.Style.Add("text-decoration", "line-through");
                        }

                        // A row without a CancellationDate (DBNull) gives null and shows no date.
                        DateTime? cancellationDate = dataRowView["CancellationDate"] as DateTime?;
                        if (litCancellationDate != null && cancellationDate.HasValue)
                            litCancellationDate.Text = "<br />" + this.cancellationDate + ": " +
                                GetFormatedDate(cancellationDate.Value) +
                                "<br />(" + GetLocalizedString("txtResource.Text") + ")";

                        break;
                    // For pending payments, the PayPal container appears only for basic-payment
                    // rows; the Pay Now link stays hidden.
                    case IsDeletedStatus.PaymentPending:
                        if (isBasicPayment)
                        {
                            pnlShowPayPalContainer.Visible = true;
                        }

                        break;
                    // Every other status shows Pay Now, and shows the update link only for
                    // basic-payment rows.
                    default:
                        lbPayNow.Visible = true;
                        if (isBasicPayment)
                        {
                            lbtnUpdateAttendee.Visible = true;
                        }
                        else
                        {
                            lbtnUpdateAttendee.Visible = false;
                        }
                        break;
                }
            }
        }

        #endregion gvEventAttendess_RowDataBound

        #region btnEditPaymentDetails_Click

        /// <summary>
        /// Reveals the subtotal, discount, tax and estimated total rows for editing.
        /// </summary>
        protected void btnEditPaymentDetails_Click(object sender, EventArgs e)
        {
            this.trEditSubtotal.Visible = true;
            this.trDiscount.Visible = true;
            this.trTaxValue.Visible = true;
            this.trEstimatedTotal.Visible = true;
        }

        #endregion btnEditPaymentDetails_Click

        #endregion Event Handlers

        #endregion Events
    }
}
