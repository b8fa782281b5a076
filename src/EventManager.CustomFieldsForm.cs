/*
 * Builds the custom-field part of an event registration form inside phCustomFields for one
 * template group. It adds a table with a row per field definition: a label cell, and a value cell
 * whose input and validators depend on the field type. On the first request, values come from the
 * registration's saved entries, with the template default used when there is no entry. On
 * postback, the same controls are rebuilt and left to posted data and view state. The exception is
 * cascading dropdowns and checkbox lists, which reload their options from the parent choice posted
 * in hfCFLastTriggerdByList. Trigger lists post back on change, children record their parents'
 * choices in parentHiddenFields and TriggeredByItems, and upload fields register in
 * UploadFieldNames, UploadFields and hfUploadFieldState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Xml.Linq;
using System.Data;
using System.Globalization;

using DotNetNuke.Security.Roles;
using DotNetNuke.UI.UserControls;
using DotNetNuke.UI.WebControls;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Exceptions;

using EvriRen.Modules.LanraVexnews;
using EvriRen.Modules.LanraVexNews.CustomFields;
using EvriRen.Modules.LanraVexNews.HelperClasses;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : EvriRen.Modules.LanraVexnews.Library.AdminModuleBase
    {
        /// <summary>
        /// Method to populate the list of custom fields
        /// </summary>
        /// <param name="templateGroupID">The template group ID</param>
        /// <param name="hideValidationGroup">Hides the panel that holds the custom fields</param>
        /// <param name="eventRegistrationID">This is an existing ID</param>
        private void LoadCustomFields(int templateGroupID, bool hideValidationGroup, int eventRegistrationID)
        {
            // Loads the field definitions for the template group and also stores the group ID in
            // customFieldsTemplateGroupId as a side effect. Every control ID below is built as
            // "<group>_<fieldId>_<suffix>". So the same group must be passed on every request, or
            // posted values and view state will not map back onto the rebuilt controls.
            int _TemplateGroupID = templateGroupID; customFieldsTemplateGroupId = _TemplateGroupID; customFieldsData = CustomFieldsDB.GetTemplateCustomFieldsLoc(_TemplateGroupID, string.Empty);

            // With no field definitions, the method returns before phCustomFields is touched. No
            // table, panel or label is added, and the placeholder keeps the visibility it already
            // had. customFieldsData and customFieldsTemplateGroupId have already been assigned by
            // the line above, so they still describe this (empty) group.
            if (customFieldsData.Tables[0].Rows.Count == 0) return;

            // fillValues is set only together with the saved-entry load below. Every "read saved
            // value, else default" branch in the switch depends on it.
            bool fillValues = false;
            // eventFields holds the registration's saved entries. Each field type below picks its
            // own match by CustomFieldID and reads a different member of Field: Text, RText, Int,
            // Decimal, DateTime, Bit or FieldElementId.
            List<Field> eventFields = null;

            if (!IsPostBack)
            {
                // Runs once per first request. The saved entries for this registration and
                // template group are read a single time and shared by every field row in the loop,
                // instead of being queried once per field.
                eventFields = CustomFieldsDB.GetEventRegistrationMultiAndSingleValuesByPosition(eventRegistrationID, _TemplateGroupID, true);
                fillValues = true;
            }
            else
            {
                // On postback no saved entries are read. The branches that search eventFields run
                // only on the first request, so an empty list is enough here. Input values come
                // back through posted data and view state instead.
                eventFields = new List<Field>();
            }

            // This is reached only when at least one field definition exists, because the early
            // return above skips it otherwise.
            phCustomFields.Visible = true;

            // A single table holds every field row. It is wrapped in a panel and added to the
            // placeholder after the loop.
            Table tbl = new Table();
            tbl.CssClass = "order";

            // Rows are added in the order the data set returns them. A field type with no case in
            // the switch still gets a row with its label and an empty value cell.
            foreach (DataRow field in customFieldsData.Tables[0].Rows)
            {
                 TableRow tr = new TableRow();
                 TableCell tc = new TableCell();
                 tc.CssClass = "FieldTitleAlignment";
                 Control lbl = new Control();
                 // The label is a user control loaded from ~/controls/LabelControl.ascx. Its text,
                 // name and help text are not set here. The second loop at the end of the method
                 // finds it by the ID assigned next and fills them.
                 lbl = (LabelControl) LoadControl("~/controls/LabelControl.ascx");
                 // For example, group 3 and field 15 give "3_15_cntrlLabel". The closing loop
                 // rebuilds exactly this string to look the label up, so both places must change
                 // together.
                 lbl.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_cntrlLabel";
                 tc.Controls.Add(lbl);
                 tr.Cells.Add(tc);

                 TableCell tcValue = new TableCell();
                 tcValue.CssClass = "";

                 // FieldTypeWebserviceID is compared against the CFControlType values. Each case
                 // puts its input and validators into tcValue, and the code after the switch
                 // appends tcValue to the row.
                 switch (Convert.ToInt32(field["FieldTypeWebserviceID"]))
                 {
                     #region textbox

                     case (int)CFControlType.Textbox:
                         TextBox txt = new TextBox();

                         // FElement holds optional XML settings for the field. An empty value
                         // skips the parse. XDocument.Parse throws on malformed XML, and the
                         // Convert.ToBoolean below throws FormatException for any text other than
                         // "true" or "false" in any letter case.
                         if (!string.IsNullOrEmpty(field[CustomFieldColNames.FElement].ToString()))
                         {
                             XDocument xmlOption = XDocument.Parse(field[CustomFieldColNames.FElement].ToString());
                             if (xmlOption.Root.Element("mode") != null)
                             {
                                 // For example, an FElement of "<o><mode>true</mode></o>" turns
                                 // the box into a multi-line text area.
                                 // "<o><mode>false</mode></o>" or a missing mode element keeps it
                                 // single-line.
                                 if (Convert.ToBoolean(xmlOption.Root.Element("mode").Value))
                                 {
                                     txt.TextMode = TextBoxMode.MultiLine;
                                 }
                             }
                         }

                         // The "_cntrl" suffix is shared by the Integer, Decimal, Currency, Email,
                         // URL, Phone and Password cases. Only one case runs per field, so the IDs
                         // cannot collide within a row.
                         txt.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_cntrl";
                         // The text is set only on the first request. On postback it is left to
                         // posted data and view state, so the user's entry is what shows after a
                         // round trip.
                         if (!IsPostBack)
                         {
                             if (fillValues)
                             {
                                 #region SET TEXT FROM DB

                                 // The first saved entry with this field's ID wins. When an entry
                                 // exists, its Text is used even if null, which becomes an empty
                                 // box, and the template default is not used. The default from the
                                 // "CusotmField" column applies only when no entry exists at all.
                                 Field rv = eventFields.Where(f => f.CustomFieldID == Convert.ToInt32(field["FieldWebserviceID"])).FirstOrDefault();
                                 if (rv != null)
                                 {
                                     txt.Text = rv.Text != null ? rv.Text : string.Empty;
                                 }
                                 else
                                 {
                                     txt.Text = field["CusotmField"] != DBNull.Value ? field["CusotmField"].ToString(): "";
                                 }
                                 #endregion
                             }
                             else
                             {
                                 txt.Text = field["CusotmField"] != DBNull.Value ? field["CusotmField"].ToString() : "";
                             }
                         }
                         txt.MaxLength = 300;
                         tcValue.Controls.Add(txt);

                         // IsRequired adds a RequiredFieldValidator with the localized
                         // FLoc.ErrorMessage text. SetFocusOnError is taken from the SetFocus
                         // column. The ID ends in "_reqValidation" and points at the box through
                         // its ID.
                         if (Convert.ToBoolean(field["IsRequired"]))
                         {
                             RequiredFieldValidator req = new RequiredFieldValidator();
                             req.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_reqValidation";
                             req.ControlToValidate = txt.ID;
                             req.Display = ValidatorDisplay.Dynamic;
                             req.CssClass = "normalred";
                             req.ErrorMessage = field[FLoc.ErrorMessage].ToString();
                             req.SetFocusOnError = Convert.ToBoolean(field[CustomFieldColNames.SetFocus]);
                             // Every validator in this method uses the "CustomFields" group. Only
                             // a postback control or a Validate call for that group runs them.
                             // Validators of other groups on the page do not check these fields.
                             req.ValidationGroup = "CustomFields";
                             tcValue.Controls.Add(req);
                         }
                         break;

                     #endregion

                     #region rich textbox

                     case (int)CFControlType.RichTextBox:
                         DNNRichTextEditControl rich = new DNNRichTextEditControl();
                         // The rich editor uses the "_cntrlRich" suffix. Its Value comes from the
                         // saved entry's RText rather than Text, so rich and plain text are stored
                         // in separate members.
                         rich.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_cntrlRich";
                         rich.CssClass = "rad_editor";
                         if (!IsPostBack)
                         {
                             if (fillValues)
                             {
                                 Field rv = eventFields.Where(f => f.CustomFieldID == Convert.ToInt32(field["FieldWebserviceID"])).FirstOrDefault();
                                 if (rv != null)
                                 {
                                     // As with the plain textbox, an existing entry with null
                                     // RText gives an empty editor, and the template default is
                                     // ignored.
                                     rich.Value = rv.RText != null ? rv.RText : string.Empty;
                                 }
                                 else
                                 {
                                     rich.Value = field["CusotmField"] != DBNull.Value ? field["CusotmField"].ToString() : "";
                                 }
                             }
                             else
                             {
                                 rich.Value = field["CusotmField"] != DBNull.Value ? field["CusotmField"].ToString() : "";
                             }
                         }

                         tcValue.Controls.Add(rich);
                         break;

                     #endregion

                     #region integer

                     case (int)CFControlType.Integer:
                         // Integer input is a plain TextBox. Typing is checked only by the compare
                         // validator added further down.
                         TextBox integer = new TextBox();
                         integer.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_cntrl";
                         if (!IsPostBack)
                         {
                             if (fillValues)
                             {
                                 Field rv = eventFields.Where(f => f.CustomFieldID == Convert.ToInt32(field["FieldWebserviceID"])).FirstOrDefault();
                                 if (rv != null)
                                 {
                                     // The saved Int is written with ToString, and a null Int on
                                     // an existing entry leaves the box empty. The default column
                                     // text is copied as it is and not parsed first.
                                     integer.Text = rv.Int != null ? rv.Int.ToString() : string.Empty;
                                 }
                                 else
                                 {
                                     integer.Text = field["CusotmField"] != DBNull.Value ? field["CusotmField"].ToString() : "";
                                 }
                             }
                             else
                             {
                                 integer.Text = field["CusotmField"] != DBNull.Value ? field["CusotmField"].ToString() : "";
                             }
                         }

                         tcValue.Controls.Add(integer);

                         // A required integer field needs a non-empty box before the format check
                         // below can matter. A CompareValidator does not evaluate an empty input.
                         if (Convert.ToBoolean(field["IsRequired"]))
                         {
                             RequiredFieldValidator reqInt = new RequiredFieldValidator();
                             reqInt.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_reqValidationInteger";
                             reqInt.ControlToValidate = integer.ID;
                             reqInt.Display = ValidatorDisplay.Dynamic;
                             reqInt.CssClass = "normalred";
                             reqInt.ErrorMessage = field[FLoc.ErrorMessage].ToString();
                             reqInt.SetFocusOnError = Convert.ToBoolean(field[CustomFieldColNames.SetFocus]);
                             reqInt.ValidationGroup = "CustomFields";
                             tcValue.Controls.Add(reqInt);
                         }

                         // The data type check is added whether or not the field is required. For
                         // example, "42" and "-7" pass, while "4.2" and "abc" fail with the fixed
                         // message. A blank optional field passes.
                         CompareValidator comInt = new CompareValidator();
                         comInt.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_compValidationInteger";
                         comInt.ControlToValidate = integer.ID;
                         comInt.Display = ValidatorDisplay.Dynamic;
                         comInt.Type = ValidationDataType.Integer;
                         comInt.Operator = ValidationCompareOperator.DataTypeCheck;
                         comInt.CssClass = "normalred";
                         comInt.ErrorMessage = "<br />Invalid format, integer needed (1234567890)";
                         comInt.SetFocusOnError = Convert.ToBoolean(field[CustomFieldColNames.SetFocus]);
                         comInt.ValidationGroup = "CustomFields";
                         tcValue.Controls.Add(comInt);
                         break;

                     #endregion

                     #region decimal

                     case (int)CFControlType.Decimal:
                         // Decimal input is a TextBox with the shared "_cntrl" suffix. The value
                         // is written in the current culture so that the Double data type check
                         // below reads it back in the same culture.
                         TextBox txtDecimal = new TextBox();
                         txtDecimal.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_cntrl";
                         if (!IsPostBack)
                         {
                             // dColResult receives the parse result of the template default. It is
                             // declared once for both default branches below.
                             decimal dColResult = 0;
                             if (fillValues)
                             {
                                 Field rv = eventFields.Where(f => f.CustomFieldID == Convert.ToInt32(field["FieldWebserviceID"])).FirstOrDefault();
                                 if (rv != null)
                                 {
                                     // A saved Decimal is shown with the current culture's
                                     // separator. For example, 12.5 appears as "12,5" under a
                                     // culture that uses a comma. A null Decimal on an existing
                                     // entry leaves the box empty, and the default is not used.
                                     if (rv.Decimal != null) txtDecimal.Text = Convert.ToDecimal(rv.Decimal).ToString(CultureInfo.CurrentCulture);
                                 }
                                 else
                                 {
                                     if (field["CusotmField"] != DBNull.Value)
                                     {
                                         // The default text is parsed with decimal.TryParse under
                                         // the current culture. If it does not parse, the box
                                         // stays empty instead of showing the raw column text.
                                         if (decimal.TryParse(field["CusotmField"].ToString(), out dColResult))
                                             txtDecimal.Text = dColResult.ToString(CultureInfo.CurrentCulture);
                                     }
                                 }
                             }
                             else
                             {
                                 if (field["CusotmField"] != DBNull.Value)
                                 {
                                     if (decimal.TryParse(field["CusotmField"].ToString(), out dColResult))
                                         txtDecimal.Text = dColResult.ToString(CultureInfo.CurrentCulture);
                                 }
                             }
                         }

                         tcValue.Controls.Add(txtDecimal);

                         // IsRequired adds a required validator for the decimal box. Its message
                         // and focus setting come from the same columns as the other types.
                         if (Convert.ToBoolean(field["IsRequired"]))
                         {
                             RequiredFieldValidator reqDouble = new RequiredFieldValidator();
                             reqDouble.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_reqValidationInteger";
                             reqDouble.ControlToValidate = txtDecimal.ID;
                             reqDouble.Display = ValidatorDisplay.Dynamic;
                             reqDouble.CssClass = "normalred";
                             reqDouble.ErrorMessage = field[FLoc.ErrorMessage].ToString();
                             reqDouble.SetFocusOnError = Convert.ToBoolean(field[CustomFieldColNames.SetFocus]);
                             reqDouble.ValidationGroup = "CustomFields";
                             tcValue.Controls.Add(reqDouble);
                         }

                         // The check uses ValidationDataType.Double with CultureInvariantValues
                         // left at its default of false, so the page's current culture decides the
                         // decimal separator. This is the culture the value was written in above.
                         CompareValidator comDouble = new CompareValidator();
                         comDouble.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_compValidationInteger";
                         comDouble.ControlToValidate = txtDecimal.ID;
                         comDouble.Display = ValidatorDisplay.Dynamic;
                         comDouble.Type = ValidationDataType.Double;
                         comDouble.Operator = ValidationCompareOperator.DataTypeCheck;
                         comDouble.CssClass = "normalred";
                         comDouble.ErrorMessage = "<br />Invalid format, decimal needed (123,45 / 123.45)";
                         comDouble.SetFocusOnError = Convert.ToBoolean(field[CustomFieldColNames.SetFocus]);
                         comDouble.ValidationGroup = "CustomFields";
                         tcValue.Controls.Add(comDouble);
                         break;

                     #endregion

                     #region currency

                     case (int)CFControlType.Currency:
                         // Currency input is a TextBox. The field's CustomFieldPrefix text is
                         // written after it further down, and a currency data type check is added.
                         TextBox txtCurrency = new TextBox();
                         txtCurrency.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_cntrl";
                         if (!IsPostBack)
                         {
                             decimal dColResult = 0;
                             // Values are written as numbers in the current culture, with its
                             // currency digits but without the currency symbol, because the
                             // Currency check below rejects a symbol. For example, 1234.5 becomes
                             // "1,234.50" under en-US. The validator sets CultureInvariantValues
                             // to false, so the same culture decides what parses back.
                             string currencyFormat = "N" + NumberFormatInfo.CurrentInfo.CurrencyDecimalDigits;
                             if (fillValues)
                             {
                                 // The saved entry is looked up the same way as for decimals. Only
                                 // its Decimal member is read, and a null Decimal leaves the box
                                 // empty.
                                 Field rv = eventFields.Where(f => f.CustomFieldID == Convert.ToInt32(field["FieldWebserviceID"])).FirstOrDefault();
                                 if (rv != null)
                                 {
                                     if (rv.Decimal != null) txtCurrency.Text = Convert.ToDecimal(rv.Decimal).ToString(currencyFormat);
                                 }
                                 else
                                 {
                                     if (field["CusotmField"] != DBNull.Value)
                                     {
                                         if (decimal.TryParse(field["CusotmField"].ToString(), out dColResult))
                                             txtCurrency.Text = dColResult.ToString(currencyFormat);
                                     }
                                 }
                             }
                             else if (field["CusotmField"] != DBNull.Value)
                             {
                                 // When the default text does not parse as a decimal in the
                                 // current culture, the currency box stays empty.
                                 if (decimal.TryParse(field["CusotmField"].ToString(), out dColResult))
                                     txtCurrency.Text = dColResult.ToString(currencyFormat);
                             }
                         }

                         tcValue.Controls.Add(txtCurrency);
                         // The CustomFieldPrefix column text follows the box after a non-breaking
                         // space. For example, a prefix of "EUR" shows the box followed by " EUR".
                         // The prefix is added on every request, since it is not part of the
                         // posted value.
                         tcValue.Controls.Add(new LiteralControl("&nbsp;" + field["CustomFieldPrefix"].ToString()));

                         // IsRequired adds a required validator for the currency box. It uses the
                         // "_reqValidation" suffix like the text types.
                         if (Convert.ToBoolean(field["IsRequired"]))
                         {
                             RequiredFieldValidator reqCurrency = new RequiredFieldValidator();
                             reqCurrency.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_reqValidation";
                             reqCurrency.ControlToValidate = txtCurrency.ID;
                             reqCurrency.Display = ValidatorDisplay.Dynamic;
                             reqCurrency.CssClass = "normalred";
                             reqCurrency.ErrorMessage = field[FLoc.ErrorMessage].ToString();
                             reqCurrency.SetFocusOnError = Convert.ToBoolean(field[CustomFieldColNames.SetFocus]);
                             reqCurrency.ValidationGroup = "CustomFields";
                             tcValue.Controls.Add(reqCurrency);
                         }

                         // The currency data type check is always added, like the integer and
                         // decimal checks. An empty box is left to the required validator, if one
                         // exists.
                         CompareValidator comCurrency = new CompareValidator();
                         comCurrency.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_compValidationInteger";
                         comCurrency.ControlToValidate = txtCurrency.ID;
                         comCurrency.Display = ValidatorDisplay.Dynamic;
                         comCurrency.Type = ValidationDataType.Currency;
                         comCurrency.Operator = ValidationCompareOperator.DataTypeCheck;
                         // Setting this to false makes the currency check use the page's current
                         // culture. The value formatted above can then pass it.
                         comCurrency.CultureInvariantValues = false;
                         comCurrency.CssClass = "normalred";
                         comCurrency.ErrorMessage = "<br />Invalid format, currency needed (€123,45 / $123.45)";
                         comCurrency.SetFocusOnError = Convert.ToBoolean(field[CustomFieldColNames.SetFocus]);
                         comCurrency.ValidationGroup = "CustomFields";
                         tcValue.Controls.Add(comCurrency);
                         break;

                     #endregion

                     #region email

                     case (int)CFControlType.Email:
                         // Email input is a plain TextBox. It is filled like the textbox case: the
                         // saved Text when an entry exists, otherwise the template default.
                         TextBox txtEmail = new TextBox();
                         txtEmail.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_cntrl";
                         if (!IsPostBack)
                         {
                             if (fillValues)
                             {
                                 Field rv = eventFields.Where(f => f.CustomFieldID == Convert.ToInt32(field["FieldWebserviceID"])).FirstOrDefault();
                                 if (rv != null)
                                 {
                                     txtEmail.Text = rv.Text != null ? rv.Text : string.Empty;
                                 }
                                 else
                                 {
                                     txtEmail.Text = field["CusotmField"] != DBNull.Value ? field["CusotmField"].ToString() : "";
                                 }
                             }
                             else
                             {
                                 txtEmail.Text = field["CusotmField"] != DBNull.Value ? field["CusotmField"].ToString() : "";
                             }
                         }

                         tcValue.Controls.Add(txtEmail);

                         // IsRequired adds a required validator for the email box. Its
                         // SetFocusOnError comes from the SetFocus column, while the format
                         // validator below always sets focus.
                         if (Convert.ToBoolean(field["IsRequired"]))
                         {
                             RequiredFieldValidator reqEmail = new RequiredFieldValidator();
                             reqEmail.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_reqValidation";
                             reqEmail.ControlToValidate = txtEmail.ID;
                             reqEmail.Display = ValidatorDisplay.Dynamic;
                             reqEmail.CssClass = "normalred";
                             reqEmail.ErrorMessage = field[FLoc.ErrorMessage].ToString();
                             reqEmail.SetFocusOnError = Convert.ToBoolean(field[CustomFieldColNames.SetFocus]);
                             reqEmail.ValidationGroup = "CustomFields";
                             tcValue.Controls.Add(reqEmail);
                         }

                         RegularExpressionValidator mailReg = new RegularExpressionValidator();
                         mailReg.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_regMailValidation";
                         mailReg.ControlToValidate = txtEmail.ID;
                         mailReg.Display = ValidatorDisplay.Dynamic;
                         mailReg.ValidationExpression = @"[\w-]+(\.[\w-]+)*@[\w-]+(\.[\w-]+)+";
                         mailReg.CssClass = "normalred";
                         mailReg.ErrorMessage = "<br />Invalid format, e-mail needed (someone@mydomain.com)";
                         mailReg.SetFocusOnError = true;
                         mailReg.ValidationGroup = "CustomFields";
                         tcValue.Controls.Add(mailReg);
                         break;

                     #endregion

                     #region url

                     case (int)CFControlType.URL:
                         // URL input is a plain TextBox. It is filled with the saved Text or the
                         // template default, the same way as the textbox case.
                         TextBox txtURL = new TextBox();
                         txtURL.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_cntrl";
                         if (!IsPostBack)
                         {
                             if (fillValues)
                             {
                                 Field rv = eventFields.Where(f => f.CustomFieldID == Convert.ToInt32(field["FieldWebserviceID"])).FirstOrDefault();
                                 if (rv != null)
                                 {
                                     txtURL.Text = rv.Text != null ? rv.Text : string.Empty;
                                 }
                                 else
                                 {
                                     txtURL.Text = field["CusotmField"] != DBNull.Value ? field["CusotmField"].ToString() : "";
                                 }
                             }
                             else
                             {
                                 txtURL.Text = field["CusotmField"] != DBNull.Value ? field["CusotmField"].ToString() : "";
                             }
                         }

                         tcValue.Controls.Add(txtURL);

                         // IsRequired adds a required validator for the URL box. Its message and
                         // focus setting come from the field's own columns.
                         if (Convert.ToBoolean(field["IsRequired"]))
                         {
                             RequiredFieldValidator reqUrl = new RequiredFieldValidator();
                             reqUrl.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_reqValidation";
                             reqUrl.ControlToValidate = txtURL.ID;
                             reqUrl.Display = ValidatorDisplay.Dynamic;
                             reqUrl.CssClass = "normalred";
                             reqUrl.ErrorMessage = field[FLoc.ErrorMessage].ToString();
                             reqUrl.SetFocusOnError = Convert.ToBoolean(field[CustomFieldColNames.SetFocus]);
                             reqUrl.ValidationGroup = "CustomFields";
                             tcValue.Controls.Add(reqUrl);
                         }

                         RegularExpressionValidator reg = new RegularExpressionValidator();
                         reg.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_regURLValidation";
                         reg.ControlToValidate = txtURL.ID;
                         reg.Display = ValidatorDisplay.Dynamic;
                         reg.ValidationExpression = @"(([a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,4})|([0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}))(\/.*)?";
                         reg.CssClass = "normalred";
                         reg.ErrorMessage = "<br />Invalid format, needs url (ww.domain.com/... / www.domain.com/...)";
                         reg.SetFocusOnError = true;
                         reg.ValidationGroup = "CustomFields";
                         tcValue.Controls.Add(reg);
                         break;

                     #endregion

                     #region phone

                     case (int)CFControlType.Phone:
                         // Phone input takes its text from the template default column on every
                         // request. No saved entry is looked up, and no format validator is added,
                         // only the optional required check.
                         TextBox txtPhone = new TextBox();
                         txtPhone.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_cntrl";
                         txtPhone.Text = field["CusotmField"] != DBNull.Value ? field["CusotmField"].ToString() : "";
                         tcValue.Controls.Add(txtPhone);

                         if (Convert.ToBoolean(field["IsRequired"]))
                         {
                             RequiredFieldValidator reqPhone = new RequiredFieldValidator();
                             reqPhone.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_reqValidation";
                             reqPhone.ControlToValidate = txtPhone.ID;
                             reqPhone.Display = ValidatorDisplay.Dynamic;
                             reqPhone.ErrorMessage = field[FLoc.ErrorMessage].ToString();
                             reqPhone.SetFocusOnError = Convert.ToBoolean(field[CustomFieldColNames.SetFocus]);
                             reqPhone.ValidationGroup = "CustomFields";
                             tcValue.Controls.Add(reqPhone);
                         }
                         break;

                     #endregion

                     #region password

                     // Password input renders as a password box and takes its text from the
                     // template default column on every request. No saved entry is read.
                     case (int)CFControlType.Password:
                         TextBox txtPassword = new TextBox();
                         txtPassword.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_cntrl";

                         txtPassword.TextMode = TextBoxMode.Password;
                         txtPassword.Text = field["CusotmField"] != DBNull.Value ? field["CusotmField"].ToString() : "";
                         tcValue.Controls.Add(txtPassword);

                         // IsRequired adds a required validator for the password box. No CssClass
                         // is set on it, unlike most of the other validators.
                         if (Convert.ToBoolean(field["IsRequired"]))
                         {
                             RequiredFieldValidator reqPassword = new RequiredFieldValidator();
                             reqPassword.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_reqValidation";
                             reqPassword.ControlToValidate = txtPassword.ID;
                             reqPassword.Display = ValidatorDisplay.Dynamic;
                             reqPassword.ErrorMessage = field[FLoc.ErrorMessage].ToString();
                             reqPassword.SetFocusOnError = Convert.ToBoolean(field[CustomFieldColNames.SetFocus]);
                             reqPassword.ValidationGroup = "CustomFields";
                             tcValue.Controls.Add(reqPassword);
                         }
                         break;

                     #endregion

                     #region date

                     case (int)CFControlType.Date:
                         TextBox txtDate = new TextBox();
                         // The date box uses the "_dtDate" suffix. When FElement enables it, a
                         // separate "_dtDateTime" box for the time is added after it.
                         txtDate.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_dtDate";

                         // dateTimeSelected carries the converted date to the optional time box
                         // below. It stays null on postback and whenever the text does not parse,
                         // and then the time box gets no text from here.
                         DateTime? dateTimeSelected = null;
                         if (!IsPostBack)
                         {
                             if (fillValues)
                             {
                                 Field rv = eventFields.Where(f => f.CustomFieldID == Convert.ToInt32(field["FieldWebserviceID"])).FirstOrDefault();
                                 if (rv != null)
                                 {
                                     // A saved DateTime is turned into text with the current
                                     // culture here, and parsed back in the same culture a few
                                     // lines below. The round trip keeps the time part for the
                                     // time box.
                                     txtDate.Text = rv.DateTime != null ? rv.DateTime.ToString() : string.Empty;
                                 }
                                 else
                                 {
                                     txtDate.Text = field["CusotmField"] != DBNull.Value ? field["CusotmField"].ToString() : string.Empty;
                                 }
                             }
                             else
                             {
                                 txtDate.Text = field["CusotmField"] != DBNull.Value ? field["CusotmField"].ToString() : string.Empty;
                             }

                             // Both saved and default values go through this step. The text is
                             // parsed, converted with ConvertDateTimeFromUTC using PortalSettings
                             // and timeZoneOverride, and then shown as a short date only. Text
                             // that does not parse as a date is cleared.
                             if (!string.IsNullOrEmpty(txtDate.Text))
                             {
                                 DateTime dInDB = new DateTime();
                                 if (DateTime.TryParse(txtDate.Text, out dInDB))
                                 {
                                     dateTimeSelected = CommonHelper.DateTimeHelper.ConvertDateTimeFromUTC(dInDB, PortalSettings, timeZoneOverride);
                                     txtDate.Text = dateTimeSelected.Value.ToShortDateString();
                                 }
                                 else
                                 {
                                     txtDate.Text = string.Empty;
                                 }
                             }
                         }

                         // The date box and the optional time box are styled as floating table
                         // cells so that they sit side by side in the value cell.
                         txtDate.CssClass = "tb_xlarge";
                         txtDate.Style.Add("display", "table-cell");
                         txtDate.Style.Add("float", "left");
                         tcValue.Controls.Add(txtDate);
                         // Besides joining the cell, the date box is added to StartupControls,
                         // which the page keeps for these date inputs.
                         StartupControls.Add(txtDate);

                         // IsRequired adds a required validator for the date box with the
                         // "_reqValidationDate" suffix. The time box, when present, gets only the
                         // format check below.
                         if (Convert.ToBoolean(field["IsRequired"]))
                         {
                             RequiredFieldValidator reqDate = new RequiredFieldValidator();
                             reqDate.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_reqValidationDate";
                             reqDate.ControlToValidate = txtDate.ID;
                             reqDate.Display = ValidatorDisplay.Dynamic;
                             reqDate.CssClass = "normalred";
                             reqDate.ErrorMessage = field[FLoc.ErrorMessage].ToString();
                             reqDate.SetFocusOnError = Convert.ToBoolean(field[CustomFieldColNames.SetFocus]);
                             reqDate.ValidationGroup = "CustomFields";
                             tcValue.Controls.Add(reqDate);
                         }

                         // The date case reads FElement on its own. A "dateTime" element of true,
                         // for example "<o><dateTime>true</dateTime></o>", adds the time box.
                         // Malformed XML or a non-boolean value throws, as in the textbox case.
                         if (!string.IsNullOrEmpty(field[CustomFieldColNames.FElement].ToString()))
                         {
                             XDocument xmlOption = XDocument.Parse(field[CustomFieldColNames.FElement].ToString());
                             if (xmlOption.Root.Element("dateTime") != null)
                             {
                                 if (Convert.ToBoolean(xmlOption.Root.Element("dateTime").Value))
                                 {
                                     TextBox txtDateTime = new TextBox();
                                     txtDateTime.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_dtDateTime";

                                     txtDateTime.CssClass = "tb_xlarge";
                                     txtDateTime.Style.Add("display", "table-cell");
                                     txtDateTime.Style.Add("float", "left");
                                     // The negative top margin lifts the time box onto the same
                                     // line as the floating date box.
                                     txtDateTime.Style.Add("margin-top", "-23px");

                                     // The time is built from the converted value with the hour
                                     // unpadded and the minute padded to two digits. For example,
                                     // 9:05 gives "9:05" and 14:30 gives "14:30". Both forms match
                                     // the pattern checked below.
                                     if (dateTimeSelected.HasValue)
                                     {
                                         if (dateTimeSelected.Value.Minute.ToString().Length == 1)
                                             txtDateTime.Text = dateTimeSelected.Value.Hour + ":0" + dateTimeSelected.Value.Minute;
                                         else
                                             txtDateTime.Text = dateTimeSelected.Value.Hour + ":" + dateTimeSelected.Value.Minute;
                                     }

                                     tcValue.Controls.Add(txtDateTime);

                                     RegularExpressionValidator regTimeFormat = new RegularExpressionValidator();
                                     regTimeFormat.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_regTimeFormatValidation";
                                     regTimeFormat.ControlToValidate = txtDateTime.ID;
                                     regTimeFormat.Display = ValidatorDisplay.Dynamic;
                                     // The whole input must be an hour from 0 to 23, with or
                                     // without a leading zero, then a colon and two minute digits.
                                     // For example, "9:05", "09:05" and "23:59" pass, while
                                     // "24:00" and "9:5" fail. An empty time box is not checked.
                                     regTimeFormat.ValidationExpression = @"([0-9]|0[0-9]|1\d|2[0-3]):[0-5][0-9]";
                                     regTimeFormat.CssClass = "normalred";
                                     regTimeFormat.ErrorMessage = "<br />Invalid time format, time needed (hh:mm)";
                                     regTimeFormat.SetFocusOnError = true;
                                     regTimeFormat.ValidationGroup = "CustomFields";
                                     tcValue.Controls.Add(regTimeFormat);
                                 }
                             }
                         }
                         break;

                     #endregion

                     #region bit

                     case (int)CFControlType.Bit:
                         CheckBox chb = new CheckBox();
                         // The checkbox uses the "_cbBit" suffix. Its state is set only on the
                         // first request, so on postback the posted state decides it.
                         chb.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_cbBit";
                         if (!IsPostBack)
                         {
                             if (fillValues)
                             {
                                 Field rv = eventFields.Where(f => f.CustomFieldID == Convert.ToInt32(field["FieldWebserviceID"])).FirstOrDefault();
                                 if (rv != null)
                                 {
                                     // A saved entry with a null Bit gives an unchecked box. The
                                     // default column goes through Convert.ToBoolean, which
                                     // accepts booleans and "True"/"False" text and throws on
                                     // other strings.
                                     chb.Checked = rv.Bit != null ? Convert.ToBoolean(rv.Bit) : false;
                                 }
                                 else
                                 {
                                     chb.Checked = field["CusotmField"] != DBNull.Value ? Convert.ToBoolean(field["CusotmField"]) : false;
                                 }
                             }
                             else
                             {
                                 chb.Checked = field["CusotmField"] != DBNull.Value ? Convert.ToBoolean(field["CusotmField"]) : false;
                             }
                         }

                         tcValue.Controls.Add(chb);
                         break;

                     #endregion

                     #region dropdownlist

                     case (int)CFControlType.DropDownList:
                         // The constant 0 is also used by the postback queries further down and by
                         // the checkbox list case, since locals declared in one switch section are
                         // in scope across the whole switch block.
                         const int ddlSingleFirstParentElementID = 0;
                         Func<Field, bool> funcGetddSingle = null;
                         // The predicate matches saved entries whose EventRegistrationID is 0 and
                         // whose CustomFieldID is this dropdown's own ID. Only the single-parent
                         // child branch uses it.
                         funcGetddSingle = (r => r.EventRegistrationID == ddlSingleFirstParentElementID && r.CustomFieldID == Convert.ToInt32(field["FieldWebserviceID"]));

                         DropDownList ddlCustomField = new DropDownList();
                         // The dropdown uses the "_ddlControl" suffix. The onchange script and the
                         // hidden-field markers below refer to the field by its bare
                         // FieldWebserviceID instead.
                         ddlCustomField.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_ddlControl";

                         // ADD THE INITAL EMPTY ITEM IF ALLOWED
                         if (Convert.ToBoolean(field["DDLAllowInitialNoSelectionText"]))
                         {
                             // The placeholder always comes first with value "-1". Its text is the
                             // field title when DDLAllowInitialNoSelectionText is set, otherwise
                             // "no selection". The required validator at the end of the case
                             // treats "-1" as no choice.
                             ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(field[FLoc.Title].ToString(), "-1")); // invalid value
                         }
                         else
                         {
                             ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem("no selection", "-1")); // invalid value
                         }

                         if (Convert.ToBoolean(field["CurrentEventFieldIsTrigger"]))
                         {
                             // A field stays a trigger only if another definition in this group
                             // names it as a parent. For field 12, parent values "12" and "5;12"
                             // both match. When nothing matches, the flag in the in-memory row is
                             // overwritten with "False" for the rest of this request.
                             if (customFieldsData.Tables[0].Select("ParentFieldWebserviceID = '" + field["FieldWebserviceID"].ToString() + "' OR ParentFieldWebserviceID LIKE '%;" + field["FieldWebserviceID"].ToString() + "'").Length == 0)
                                 field["CurrentEventFieldIsTrigger"] = bool.FalseString;
                         }

                         bool blnDynamicEnabled = false;
                         int singleParentIdOfThisControl = 0;
                         if (Convert.ToBoolean(field["CurrentEventFieldIsChild"]))
                         {
                             // CFParentId holds parent field IDs separated by ";". For example,
                             // "5;9;" splits into "5" and "9", and empty entries are dropped. An
                             // empty or separator-only value makes the list not a child.
                             string[] arrParentsIDs = field[CustomFieldColNames.CFParentId].ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                             if (arrParentsIDs.Length > 0)
                             {
                                 string strQryParents = string.Empty;

                                 foreach (string strId in arrParentsIDs)
                                 {
                                     strQryParents += "FieldWebserviceID = '" + strId + "' OR ";
                                 }

                                 // Each parent adds "FieldWebserviceID = 'id' OR ", so the last
                                 // four characters (" OR ") are cut. For example, parents 5 and 9
                                 // give "FieldWebserviceID = '5' OR FieldWebserviceID = '9'".
                                 strQryParents = strQryParents.Remove(strQryParents.Length - 4, 4);

                                 DataRow[] parentsdelCustomField = customFieldsData.Tables[0].Select(strQryParents);
                                 // If none of the named parents is in this template group, the
                                 // child flag is cleared, and the list is then filled like an
                                 // ordinary dropdown.
                                 if (parentsdelCustomField.Length == 0)
                                 {
                                     field["CurrentEventFieldIsChild"] = bool.FalseString;
                                 }
                                 else
                                 {
                                     // With exactly one parent, its ID is kept for the
                                     // single-parent branch. With several, blnDynamicEnabled
                                     // selects the branch that gathers every parent's saved
                                     // choice. Convert.ToInt32 throws if the lone parent ID is not
                                     // numeric.
                                     if (arrParentsIDs.Length == 1)
                                     {
                                         singleParentIdOfThisControl = Convert.ToInt32(arrParentsIDs[0]);
                                     }
                                     else
                                     {
                                         blnDynamicEnabled = true;
                                     }
                                 }
                             }
                             else
                             {
                                 field["CurrentEventFieldIsChild"] = bool.FalseString;
                             }
                         }

                         // Both flags are read after the overwrites above, so a trigger without
                         // children never posts back, and a child without parents in the group
                         // loads all of its options.
                         bool blnPostback = Convert.ToBoolean(field["CurrentEventFieldIsTrigger"]);
                         bool blnChild = Convert.ToBoolean(field["CurrentEventFieldIsChild"]);

                         // The first request has three outcomes: a child with several parents, a
                         // child with one parent, or a list with no parent. The first two fill
                         // parentHiddenFields and TriggeredByItems from saved entries.
                         if (!IsPostBack)
                         {
                             if (fillValues)
                             {
                                 if (blnChild)
                                 {
                                     if (blnDynamicEnabled)
                                     {
                                         string parentElementIds = string.Empty;
                                         string[] parentFieldIds = field[CustomFieldColNames.CFParentId].ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                         // For each parent, the first saved entry that has an
                                         // element ID counts as that parent's selection. It is
                                         // recorded in parentHiddenFields and in
                                         // TriggeredByItems, and appended to a ";"-terminated
                                         // list. For example, parent selections 7 and 9 give
                                         // "7;9;".
                                         foreach (string parentAll in parentFieldIds)
                                         {
                                             // Every saved entry of the parent field is taken, but
                                             // only the first one's FieldElementId is used. An
                                             // entry without an element ID adds nothing for that
                                             // parent.
                                             List<Field> listParentValues = eventFields.Where(r => r.CustomFieldID == Convert.ToInt32(parentAll)).ToList();
                                             if (listParentValues != null && listParentValues.Count > 0)
                                             {
                                                 if (listParentValues[0].FieldElementId.HasValue)
                                                 {
                                                     // This field is saved and will be user to find the current selected value for the parent
                                                     CustomFieldsParentHiddenField hiddenfieldSaved = new CustomFieldsParentHiddenField();
                                                     hiddenfieldSaved.CustomFieldID = Convert.ToInt32(parentAll);
                                                     hiddenfieldSaved.SelectedValue = listParentValues[0].FieldElementId.Value;
                                                     hiddenfieldSaved.CustomFieldTypeID = (int)CFControlType.DropDownList;

                                                     // The entry is added only when Contains, which uses
                                                     // the type's equality, does not already report it. A
                                                     // parent shared by several children may be recorded
                                                     // once.
                                                     if (!parentHiddenFields.Contains(hiddenfieldSaved))
                                                         parentHiddenFields.Add(hiddenfieldSaved);

                                                     CFLastTriggerdByList hiddenfieldTrigger = new CFLastTriggerdByList();
                                                     hiddenfieldTrigger.TriggerdByCustomFieldID = Convert.ToInt32(parentAll);
                                                     hiddenfieldTrigger.TriggerdBySelectedValue = listParentValues[0].FieldElementId.Value;
                                                     hiddenfieldTrigger.TriggeredCustomFieldID = Convert.ToInt32(field["FieldWebserviceID"]);
                                                     hiddenfieldTrigger.CustomFieldTypeID = (int)CFControlType.DropDownList;

                                                     if (!TriggeredByItems.Contains(hiddenfieldTrigger))
                                                         TriggeredByItems.Add(hiddenfieldTrigger);

                                                     parentElementIds += listParentValues[0].FieldElementId.Value + ";";
                                                 }
                                             }
                                         }

                                         // When no parent has a saved element ID, the collected
                                         // text stays empty, and the list is disabled below with
                                         // placeholders only.
                                         if (parentElementIds.Length > 0)
                                         {
                                             // The ";"-terminated list of parent element IDs, for
                                             // example "7;9;", selects this field's options for
                                             // the registration. The returned rows also carry a
                                             // Selected flag for the saved choice.
                                             DataSet dsdelElementChildItems =
                                                 CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDList(eventRegistrationID,
                                                     Convert.ToInt32(field["FieldWebserviceID"]), parentElementIds); // This are PARENT Websevicese IDs

                                             if (dsdelElementChildItems.Tables[0].Rows.Count > 0)
                                             {
                                                 foreach (DataRow f in dsdelElementChildItems.Tables[0].Rows)
                                                 {
                                                     ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(f[MsLoc.Text].ToString(), f[CustomFieldElementColNames.FieldElementWebserviceID].ToString()));
                                                     // When several rows are flagged Selected, each
                                                     // assignment replaces the previous one, so the last
                                                     // flagged row is the one shown as selected.
                                                     if (Convert.ToBoolean(f[MsLoc.Selected]))
                                                     {
                                                         ddlCustomField.SelectedValue = f[CustomFieldElementColNames.FieldElementWebserviceID].ToString();
                                                     }
                                                 }

                                                 // A list that is both child and trigger posts back
                                                 // on change. The onchange script writes the field's
                                                 // id into hfLastSelectedIndexChanged before the
                                                 // postback, so the change handler knows the list.
                                                 if (blnPostback)
                                                 {
                                                     ddlCustomField.AutoPostBack = true;
                                                     ddlCustomField.SelectedIndexChanged += ddlSelectedIndexChangedCF;
                                                     ddlCustomField.Attributes.Add("onchange", "document.getElementById('" + hfLastSelectedIndexChanged.ClientID + "').value = '" + field["FieldWebserviceID"].ToString() + "';");
                                                     isPostBackFromCustomField = true;
                                                 }
                                             }
                                             else
                                             {
                                                 // Parents have choices, but no option belongs to
                                                 // them, so the list is disabled and holds only "-1"
                                                 // placeholder items.
                                                 ddlCustomField.Enabled = false;
                                                 if (Convert.ToBoolean(field["DDLAllowInitialNoSelectionText"]))
                                                 {
                                                     ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(field[FLoc.Title].ToString(), "-1"));
                                                 }
                                                 else
                                                 {
                                                     ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem("no selection", "-1")); // invalid value
                                                 }
                                             }

                                             dsdelElementChildItems.Dispose();
                                             dsdelElementChildItems = null;
                                         }
                                         else
                                         {
                                             // No parent has a saved choice, so the child list is
                                             // disabled until a parent selection posts back.
                                             ddlCustomField.Enabled = false;
                                             if (Convert.ToBoolean(field["DDLAllowInitialNoSelectionText"]))
                                             {
                                                 ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(field[FLoc.Title].ToString(), "-1"));
                                             }
                                             else
                                             {
                                                 ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem("no selection", "-1")); // invalid value
                                             }
                                         }
                                     }
                                     else
                                     {
                                         // In the single-parent branch, the first matching entry's
                                         // FieldElementId is treated as the parent's selected
                                         // element. It is recorded under
                                         // singleParentIdOfThisControl in parentHiddenFields,
                                         // without a Contains check, and in TriggeredByItems.
                                         List<Field> listSingleCF = eventFields.Where(funcGetddSingle).ToList();
                                         if (listSingleCF != null && listSingleCF.Count > 0)
                                         {
                                             if (listSingleCF[0].FieldElementId.HasValue)
                                             {
                                                 // This field is saved and will be user to find the current selected value for the parent
                                                 CustomFieldsParentHiddenField hiddenfieldSaved = new CustomFieldsParentHiddenField();
                                                 hiddenfieldSaved.CustomFieldID = singleParentIdOfThisControl;
                                                 hiddenfieldSaved.SelectedValue = listSingleCF[0].FieldElementId.Value;
                                                 hiddenfieldSaved.CustomFieldTypeID = (int)CFControlType.DropDownList;

                                                 parentHiddenFields.Add(hiddenfieldSaved);

                                                 // This will fill the LAST TRIGGERED BY FIELD
                                                 CFLastTriggerdByList hiddenfieldTrigger = new CFLastTriggerdByList();
                                                 hiddenfieldTrigger.TriggerdByCustomFieldID = singleParentIdOfThisControl;
                                                 hiddenfieldTrigger.TriggerdBySelectedValue = listSingleCF[0].FieldElementId.Value;
                                                 hiddenfieldTrigger.TriggeredCustomFieldID = Convert.ToInt32(field["FieldWebserviceID"]);
                                                 hiddenfieldTrigger.CustomFieldTypeID = (int)CFControlType.DropDownList;

                                                 if (!TriggeredByItems.Contains(hiddenfieldTrigger))
                                                     TriggeredByItems.Add(hiddenfieldTrigger);

                                                 // This is the single-element form of the parent
                                                 // query. For example, a parent element 7 returns the
                                                 // options that belong to 7, with Selected marking
                                                 // the registration's saved choice.
                                                 DataSet dsdelElementChildItems = CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValuesByParentElementID(eventRegistrationID,
                                                     Convert.ToInt32(field["FieldWebserviceID"]), listSingleCF[0].FieldElementId.Value);

                                                 if (dsdelElementChildItems.Tables[0].Rows.Count > 0)
                                                 {
                                                     foreach (DataRow f in dsdelElementChildItems.Tables[0].Rows)
                                                     {
                                                         ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(f[MsLoc.Text].ToString(), f[CustomFieldElementColNames.FieldElementWebserviceID].ToString()));
                                                         if (Convert.ToBoolean(f[MsLoc.Selected]))
                                                         {
                                                             ddlCustomField.SelectedValue = f[CustomFieldElementColNames.FieldElementWebserviceID].ToString();
                                                         }
                                                     }
                                                 }
                                                 else
                                                 {
                                                     ddlCustomField.Enabled = false;
                                                     if (Convert.ToBoolean(field["DDLAllowInitialNoSelectionText"]))
                                                     {
                                                         ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(field[FLoc.Title].ToString(), "-1"));
                                                     }
                                                     else
                                                     {
                                                         ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem("no selection", "-1")); // invalid value
                                                     }
                                                 }

                                                 dsdelElementChildItems.Dispose();
                                                 dsdelElementChildItems = null;
                                             }

                                             // This runs whenever a matching entry exists, even
                                             // when the entry has no element ID or no options were
                                             // found. A trigger child is then still wired to post
                                             // back.
                                             if (blnPostback)
                                             {
                                                 ddlCustomField.AutoPostBack = true;
                                                 ddlCustomField.SelectedIndexChanged += ddlSelectedIndexChangedCF;
                                                 ddlCustomField.Attributes.Add("onchange", "document.getElementById('" + hfLastSelectedIndexChanged.ClientID + "').value = '" + field["FieldWebserviceID"].ToString() + "';");
                                                 isPostBackFromCustomField = true;
                                             }
                                         }
                                         else
                                         {
                                             // There is no saved entry to take the parent choice
                                             // from, so the single-parent child starts disabled
                                             // with placeholders.
                                             ddlCustomField.Enabled = false;
                                             if (Convert.ToBoolean(field["DDLAllowInitialNoSelectionText"]))
                                             {
                                                 ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(field[FLoc.Title].ToString(), "-1"));
                                             }
                                             else
                                             {
                                                 ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem("no selection", "-1")); // invalid value
                                             }
                                         }
                                     }
                                 }
                                 else
                                 {
                                     // A list with no parent loads all of its options for this
                                     // registration. The saved choice is marked by the Selected
                                     // column.
                                     DataSet dsdelElementItems =
                                         CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValue(eventRegistrationID, Convert.ToInt32(field["FieldWebserviceID"]));

                                     if (dsdelElementItems.Tables[0].Rows.Count > 0)
                                     {
                                         foreach (DataRow f in dsdelElementItems.Tables[0].Rows)
                                         {
                                             ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(f[MsLoc.Text].ToString(), f[CustomFieldElementColNames.FieldElementWebserviceID].ToString()));
                                             if (Convert.ToBoolean(f[MsLoc.Selected]))
                                             {
                                                 ddlCustomField.SelectedValue = f[CustomFieldElementColNames.FieldElementWebserviceID].ToString();
                                             }
                                         }

                                         // Only trigger lists that actually received options are
                                         // wired to post back. An empty trigger list stays
                                         // disabled and silent.
                                         if (blnPostback)
                                         {
                                             ddlCustomField.AutoPostBack = true;
                                             ddlCustomField.SelectedIndexChanged += ddlSelectedIndexChangedCF;
                                             ddlCustomField.Attributes.Add("onchange", "document.getElementById('" + hfLastSelectedIndexChanged.ClientID + "').value = '" + field["FieldWebserviceID"].ToString() + "';");
                                             isPostBackFromCustomField = true;
                                         }
                                     }
                                     else
                                     {
                                         ddlCustomField.Enabled = false;
                                         if (Convert.ToBoolean(field["DDLAllowInitialNoSelectionText"]))
                                         {
                                             ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(field[FLoc.Title].ToString(), "-1"));
                                         }
                                         else
                                         {
                                             ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem("no selection", "-1")); // invalid value
                                         }
                                     }

                                     dsdelElementItems.Dispose();
                                     dsdelElementItems = null;
                                 }
                             }
                             else if (blnChild)
                             {
                                 ddlCustomField.Enabled = false;
                                 if (Convert.ToBoolean(field["DDLAllowInitialNoSelectionText"]))
                                 {
                                     ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(field[FLoc.Title].ToString(), "-1"));
                                 }
                                 else
                                 {
                                     ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem("no selection", "-1")); // invalid value
                                 }
                             }
                             else
                             {
                                 DataSet dsdelElementItems =
                                     CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValue(eventRegistrationID, Convert.ToInt32(field["FieldWebserviceID"]));

                                 if (dsdelElementItems.Tables[0].Rows.Count > 0)
                                 {
                                     foreach (DataRow f in dsdelElementItems.Tables[0].Rows)
                                     {
                                         ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(f[MsLoc.Text].ToString(), f[CustomFieldElementColNames.FieldElementWebserviceID].ToString()));
                                         if (Convert.ToBoolean(f[MsLoc.Selected]))
                                         {
                                             ddlCustomField.SelectedValue = f[CustomFieldElementColNames.FieldElementWebserviceID].ToString();
                                         }
                                     }

                                     if (blnPostback)
                                     {
                                         ddlCustomField.AutoPostBack = true;
                                         ddlCustomField.SelectedIndexChanged += ddlSelectedIndexChangedCF;
                                         ddlCustomField.Attributes.Add("onchange", "document.getElementById('" + hfLastSelectedIndexChanged.ClientID + "').value = '" + field["FieldWebserviceID"].ToString() + "';");
                                         isPostBackFromCustomField = true;
                                     }
                                 }
                                 else
                                 {
                                     ddlCustomField.Enabled = false;
                                     if (Convert.ToBoolean(field["DDLAllowInitialNoSelectionText"]))
                                     {
                                         ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(field[FLoc.Title].ToString(), "-1"));
                                     }
                                     else
                                     {
                                         ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem("no selection", "-1")); // invalid value
                                     }
                                 }

                                 dsdelElementItems.Dispose();
                                 dsdelElementItems = null;
                             }
                         }
                         else
                         {
                             if (blnChild)
                             {
                                 // The raw posted value of hfCFLastTriggerdByList is read straight
                                 // from Request.Form by its UniqueID. It is null when that field
                                 // was not posted, and the child is then left disabled.
                                 if (Request.Form[hfCFLastTriggerdByList.UniqueID] != null)
                                 {
                                     string lastTrggeredBy = Request.Form[hfCFLastTriggerdByList.UniqueID].ToString();
                                     // The posted text must contain this child's own marker, for
                                     // example "3_15_hfCFLastTriggerdByList" for group 3 and field
                                     // 15. Otherwise the last trigger did not concern this list,
                                     // and it is disabled.
                                     if (lastTrggeredBy.Contains(_TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_hfCFLastTriggerdByList"))
                                     {
                                         int postbackSelectedValueOfLastParentElement = 0;
                                         // The posted text is split on "|". The last part
                                         // starting with "ddl_" (written by OnPreRender) is split
                                         // on "_" and must give exactly two pieces, the second
                                         // being the selected element ID: "ddl_15" gives 15. When
                                         // the format differs or the ID is not numeric, the value
                                         // stays 0 and no options are loaded.
                                         string[] valueStrings = lastTrggeredBy.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                                         // Get PostBack value of the parent
                                         string[] valueStringsForParentAllTypes = Array.FindAll(valueStrings, x => x.StartsWith("ddl_"));
                                         if (valueStringsForParentAllTypes.Length > 0)
                                         {
                                             // When several parts start with "ddl_", the last one
                                             // wins. For example, "ddl_7|ddl_15" gives 15.
                                             string[] valueStringsForParent = valueStringsForParentAllTypes[valueStringsForParentAllTypes.Length - 1].Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                                             if (valueStringsForParent.Length == 2)
                                             {
                                                 int.TryParse(valueStringsForParent[1], out postbackSelectedValueOfLastParentElement);
                                             }
                                         }

                                         // This will reload the items from the parent selectedvalue
                                         // Since Last Value on postback is 0 no items needed
                                         if (postbackSelectedValueOfLastParentElement != 0)
                                         {
                                             // On postback, the options for the posted parent
                                             // element are loaded with 0 as the first argument. No
                                             // item is marked selected here, so the posted value
                                             // of the list decides the selection.
                                             DataSet dsdelElementChildItems =
                                                 CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValuesByParentElementID(ddlSingleFirstParentElementID,
                                                 Convert.ToInt32(field["FieldWebserviceID"]), postbackSelectedValueOfLastParentElement );

                                             if (dsdelElementChildItems.Tables[0].Rows.Count > 0)
                                             {
                                                 foreach (DataRow f in dsdelElementChildItems.Tables[0].Rows)
                                                 {
                                                     ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(f[MsLoc.Text].ToString(), f[CustomFieldElementColNames.FieldElementWebserviceID].ToString()));
                                                 }

                                                 if (blnPostback)
                                                 {
                                                     ddlCustomField.AutoPostBack = true;
                                                     ddlCustomField.SelectedIndexChanged += ddlSelectedIndexChangedCF;
                                                     ddlCustomField.Attributes.Add("onchange", "document.getElementById('" + hfLastSelectedIndexChanged.ClientID + "').value = '" + field["FieldWebserviceID"].ToString() + "';");
                                                     isPostBackFromCustomField = true;
                                                 }
                                             }
                                             else
                                             {
                                                 // The posted parent choice has no child options, so
                                                 // the list is disabled with placeholders.
                                                 ddlCustomField.Enabled = false;
                                                 if (Convert.ToBoolean(field["DDLAllowInitialNoSelectionText"]))
                                                 {
                                                     ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(field[FLoc.Title].ToString(), "-1"));
                                                 }
                                                 else
                                                 {
                                                     ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem("no selection", "-1")); // invalid value
                                                 }
                                             }

                                             dsdelElementChildItems.Dispose();
                                             dsdelElementChildItems = null;
                                         }
                                         else
                                         {
                                             // No numeric parent element was posted, so no options
                                             // are loaded and the list stays disabled.
                                             ddlCustomField.Enabled = false;
                                             if (Convert.ToBoolean(field["DDLAllowInitialNoSelectionText"]))
                                             {
                                                 ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(field[FLoc.Title].ToString(), "-1"));
                                             }
                                             else
                                             {
                                                 ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem("no selection", "-1")); // invalid value
                                             }
                                         }
                                     }
                                     else
                                     {
                                         // The posted trigger text does not name this child, so it
                                         // is disabled with placeholders.
                                         ddlCustomField.Enabled = false;
                                         if (Convert.ToBoolean(field["DDLAllowInitialNoSelectionText"]))
                                         {
                                             ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(field[FLoc.Title].ToString(), "-1"));
                                         }
                                         else
                                         {
                                             ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem("no selection", "-1")); // invalid value
                                         }
                                     }
                                 }

                                 // For a child that is also a trigger, postback wiring is applied
                                 // here whichever branch ran above, including those that left the
                                 // list disabled.
                                 if (blnPostback)
                                 {
                                     ddlCustomField.AutoPostBack = true;
                                     ddlCustomField.SelectedIndexChanged += ddlSelectedIndexChangedCF;
                                     ddlCustomField.Attributes.Add("onchange", "document.getElementById('" + hfLastSelectedIndexChanged.ClientID + "').value = '" + field["FieldWebserviceID"].ToString() + "';");
                                     isPostBackFromCustomField = true;
                                 }
                             }
                             else
                             {
                                 // A list with no parent reloads all options on postback, with 0
                                 // as the first argument and no selection marked. The posted value
                                 // can only be selected when an item with that value is present
                                 // again.
                                 DataSet dsdelElementItems =
                                     CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValue(ddlSingleFirstParentElementID, Convert.ToInt32(field["FieldWebserviceID"]));

                                 if (dsdelElementItems.Tables[0].Rows.Count > 0)
                                 {
                                     foreach (DataRow f in dsdelElementItems.Tables[0].Rows)
                                     {
                                         ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(f[MsLoc.Text].ToString(), f[CustomFieldElementColNames.FieldElementWebserviceID].ToString()));
                                     }

                                     if (blnPostback)
                                     {
                                         ddlCustomField.AutoPostBack = true;
                                         ddlCustomField.SelectedIndexChanged += ddlSelectedIndexChangedCF;
                                         ddlCustomField.Attributes.Add("onchange", "document.getElementById('" + hfLastSelectedIndexChanged.ClientID + "').value = '" + field["FieldWebserviceID"].ToString() + "';");
                                         isPostBackFromCustomField = true;
                                     }
                                 }
                                 else
                                 {
                                     ddlCustomField.Enabled = false;
                                     if (Convert.ToBoolean(field["DDLAllowInitialNoSelectionText"]))
                                     {
                                         ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem(field[FLoc.Title].ToString(), "-1"));
                                     }
                                     else
                                     {
                                         ddlCustomField.Items.Add(new System.Web.UI.WebControls.ListItem("no selection", "-1")); // invalid value
                                     }
                                 }

                                 dsdelElementItems.Dispose();
                                 dsdelElementItems = null;
                             }
                         }

                         // The list joins the cell before its validator, so the validator's
                         // ControlToValidate can refer to it by ID.
                         tcValue.Controls.Add(ddlCustomField);

                         if (Convert.ToBoolean(field["IsRequired"]))
                         {
                             RequiredFieldValidator reqDDL = new RequiredFieldValidator();
                             reqDDL.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_reqValidation";
                             reqDDL.ControlToValidate = ddlCustomField.ID;
                             // InitialValue "-1" makes the placeholder count as empty. Any real
                             // option passes, and the value "-1" fails with the field's localized
                             // message.
                             reqDDL.InitialValue = "-1";
                             reqDDL.CssClass = "normalred";
                             reqDDL.Display = ValidatorDisplay.Dynamic;
                             reqDDL.ErrorMessage = field[FLoc.ErrorMessage].ToString();
                             reqDDL.SetFocusOnError = Convert.ToBoolean(field[CustomFieldColNames.SetFocus]);
                             reqDDL.ValidationGroup = "CustomFields";
                             tcValue.Controls.Add(reqDDL);
                         }
                         break;

                     #endregion

                     #region radiobutton list

                     case (int)CFControlType.RadioButtonList:
                         RadioButtonList rbl = new RadioButtonList();
                         // The radio list uses the "_rblRadio" suffix and lays its items out
                         // horizontally in a two-column table.
                         rbl.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_rblRadio";
                         rbl.RepeatDirection = RepeatDirection.Horizontal;
                         rbl.RepeatLayout = RepeatLayout.Table;
                         rbl.RepeatColumns = 2;

                         // Options are queried on every request for this registration. The
                         // Selected column is applied only on the first request.
                         DataSet dsRbl = CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValue(eventRegistrationID, Convert.ToInt32(field["FieldWebserviceID"]));
                         if (dsRbl.Tables[0].Rows.Count > 0)
                         {
                             if (!IsPostBack)
                             {
                                 // selectedCounter is the index of the item just added, so each
                                 // row's Selected flag is set on its own item.
                                 int selectedCounter = 0;
                                 foreach (DataRow f in dsRbl.Tables[0].Rows)
                                 {
                                     rbl.Items.Add(new System.Web.UI.WebControls.ListItem(f[MsLoc.Text].ToString(), f[CustomFieldElementColNames.FieldElementWebserviceID].ToString()));
                                     if (Convert.ToBoolean(f[MsLoc.Selected]))
                                     {
                                         rbl.Items[selectedCounter].Selected = true;
                                     }
                                     else
                                     {
                                         rbl.Items[selectedCounter].Selected = false;
                                     }

                                     selectedCounter++;
                                 }
                             }
                             else
                             {
                                 // On postback, only the options are rebuilt, and the posted
                                 // choice restores the selection.
                                 foreach (DataRow f in dsRbl.Tables[0].Rows)
                                 {
                                     rbl.Items.Add(new System.Web.UI.WebControls.ListItem(f[MsLoc.Text].ToString(), f[CustomFieldElementColNames.FieldElementWebserviceID].ToString()));
                                 }
                             }
                         }

                         // The items hold their own copies of text and value, so the data set is
                         // released once it has been read.
                         dsRbl.Dispose();
                         dsRbl = null;

                         tcValue.Controls.Add(rbl);

                         if (Convert.ToBoolean(field["IsRequired"]))
                         {
                             // For a radio list, the required check fails while no item is
                             // selected. It uses the field's localized message.
                             RequiredFieldValidator reqRbl = new RequiredFieldValidator();
                             reqRbl.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_reqValidation";
                             reqRbl.ControlToValidate = rbl.ID;
                             reqRbl.Display = ValidatorDisplay.Dynamic;
                             reqRbl.CssClass = "normalred";
                             reqRbl.ErrorMessage = field[FLoc.ErrorMessage].ToString();
                             reqRbl.SetFocusOnError = Convert.ToBoolean(field[CustomFieldColNames.SetFocus]);
                             reqRbl.ValidationGroup = "CustomFields";
                             tcValue.Controls.Add(reqRbl);
                         }
                         break;

                     #endregion

                     #region listbox

                     case (int)CFControlType.ListBox:
                         // The list box takes its options from the field's element definitions on
                         // every request. It reads no saved registration values and has no
                         // validator.
                         List<CFMultiElementInfo> lbList = CustomFieldsDB.GetMultiControlsElementsLoc(Convert.ToInt32(field["FieldWebserviceID"]), string.Empty);
                         if (lbList.Count > 0)
                         {
                             ListBox lb = new ListBox();
                             lb.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_lb";
                             lb.SelectionMode = ListSelectionMode.Single;

                             foreach (CFMultiElementInfo item in lbList)
                             {
                                 lb.Items.Add(new System.Web.UI.WebControls.ListItem(item.Text, item.FieldElementID.ToString()));
                                 // The list allows a single selection, and each SelectedValue
                                 // assignment replaces the previous one, so the last element
                                 // marked DefSelected ends up selected.
                                 if (item.DefSelected)
                                     lb.SelectedValue = item.FieldElementID.ToString();
                             }

                             tcValue.Controls.Add(lb);
                         }
                         else
                         {
                             // With no element defined, the cell shows a fixed notice in a text
                             // area instead of a list box.
                             tcValue.Controls.Add(new System.Web.UI.LiteralControl("<div style='display:table; height: 100px;'><textarea style='width:100%'>No values in CustomField List! Please populate a minimum of one element</textarea></div>"));
                         }
                         break;
                     #endregion

                     #region checkbox list
                        
                     case (int)CFControlType.CheckboxList:
                         const int cblFirstParentElementID = 0;
                         Func<Field, bool> funcGetCblSingle = null;
                         // As with the dropdown, the predicate matches saved entries with
                         // EventRegistrationID 0 and this list's own CustomFieldID. Only the
                         // single-parent branch uses it.
                         funcGetCblSingle = (r => r.EventRegistrationID == cblFirstParentElementID && r.CustomFieldID == Convert.ToInt32(field["FieldWebserviceID"]));

                         // cblEnabled becomes true only where options are added. The wrapping div
                         // at the end of the case is hidden while it is false.
                         bool cblEnabled = false;
                         CheckBoxList cbl = new CheckBoxList();
                         // The checkbox list uses the "_cbl" suffix and lays out two columns
                         // horizontally, like the radio list.
                         cbl.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_cbl";
                         cbl.RepeatDirection = RepeatDirection.Horizontal;
                         cbl.RepeatLayout = RepeatLayout.Table;
                         cbl.RepeatColumns = 2;

                         if (Convert.ToBoolean(field["CurrentEventFieldIsTrigger"]))
                         {
                             // This is the same trigger test as for dropdowns. A list that no
                             // definition in the group names as a parent has its trigger flag set
                             // to "False" in the in-memory row.
                             if (customFieldsData.Tables[0].Select("ParentFieldWebserviceID = '" + field["FieldWebserviceID"].ToString() + "' OR ParentFieldWebserviceID LIKE '%;" + field["FieldWebserviceID"].ToString() + "'").Length == 0)
                                 field["CurrentEventFieldIsTrigger"] = bool.FalseString;
                         }

                         bool dynamicOptionsActivated = false; // If more than one checkbox list item field triggers one field
                         int singleParentIdOfThisList = 0;
                         if (Convert.ToBoolean(field["CurrentEventFieldIsChild"]))
                         {
                             // Parent IDs are split and checked against the group as for
                             // dropdowns. For example, "5;9" builds a two-clause filter, and the
                             // four-character Remove drops the trailing " OR ".
                             string[] arrayParentID = field[CustomFieldColNames.CFParentId].ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                             if (arrayParentID.Length > 0)
                             {
                                 string qryParents = string.Empty;

                                 foreach (string arrPar in arrayParentID)
                                 {
                                     qryParents += "FieldWebserviceID = '" + arrPar + "' OR ";
                                 }

                                 qryParents = qryParents.Remove(qryParents.Length - 4, 4);

                                 DataRow[] parents = customFieldsData.Tables[0].Select(qryParents);
                                 if (parents.Length == 0)
                                 {
                                     field["CurrentEventFieldIsChild"] = bool.FalseString;
                                 }
                                 else
                                 {
                                     // One parent keeps its ID in singleParentIdOfThisList. Two or
                                     // more switch on dynamicOptionsActivated, so that every
                                     // parent's saved choices are gathered.
                                     if (arrayParentID.Length == 1)
                                     {
                                         singleParentIdOfThisList = Convert.ToInt32(arrayParentID[0]);
                                     }
                                     else
                                     {
                                         dynamicOptionsActivated = true;
                                     }
                                 }
                             }
                             else
                             {
                                 field["CurrentEventFieldIsChild"] = bool.FalseString;
                             }
                         }

                         // The flags are read after the overwrites, as in the dropdown case, so
                         // they reflect the group's actual parent and child links.
                         bool blnCblPostback = Convert.ToBoolean(field["CurrentEventFieldIsTrigger"]);
                         bool blnCblChild = Convert.ToBoolean(field["CurrentEventFieldIsChild"]);
                         if (!IsPostBack)
                         {
                             if (fillValues)
                             {
                                 if (blnCblChild)
                                 {
                                     if (dynamicOptionsActivated)
                                     {
                                         // parentElementIds collects every selected element ID
                                         // across all parents, each followed by ";". strIDCsv is
                                         // reset for each parent and trimmed of its last ";", and
                                         // is stored for that parent alone. For example, parent A
                                         // with 3 and 4 gives "3;4", parent B with 8 gives "8",
                                         // and the combined value is "3;4;8;".
                                         string parentElementIds = string.Empty;
                                         string strIDCsv = string.Empty;
                                         string[] parentFieldIds = field[CustomFieldColNames.CFParentId].ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                         foreach (string parent in parentFieldIds)
                                         {
                                             // This field is saved and will be user to find the current selected value for the parent
                                             List<Field> listdelElementChildItems = eventFields.Where(r => r.CustomFieldID == Convert.ToInt32(parent)).ToList();
                                             if (listdelElementChildItems != null && listdelElementChildItems.Count > 0)
                                             {
                                                 strIDCsv = string.Empty;
                                                 foreach (var l in listdelElementChildItems)
                                                 {
                                                     if (l.FieldElementId.HasValue)
                                                     {
                                                         parentElementIds += l.FieldElementId.Value + ";";
                                                         strIDCsv += l.FieldElementId.Value + ";";
                                                     }
                                                 }

                                                 if (strIDCsv.Length > 0)
                                                 {
                                                     strIDCsv = strIDCsv.Remove(strIDCsv.Length - 1, 1);

                                                     CustomFieldsParentHiddenField hiddenfieldSaved = new CustomFieldsParentHiddenField();
                                                     hiddenfieldSaved.CustomFieldID = Convert.ToInt32(parent);
                                                     hiddenfieldSaved.SelectedValues = strIDCsv;
                                                     hiddenfieldSaved.CustomFieldTypeID = (int)CFControlType.CheckboxList;

                                                     if (!parentHiddenFields.Contains(hiddenfieldSaved))
                                                         parentHiddenFields.Add(hiddenfieldSaved);

                                                     CFLastTriggerdByList hiddenfieldTrigger = new CFLastTriggerdByList();
                                                     hiddenfieldTrigger.TriggerdByCustomFieldID = Convert.ToInt32(parent);
                                                     hiddenfieldTrigger.TriggerdBySelectedValues = strIDCsv;
                                                     hiddenfieldTrigger.TriggeredCustomFieldID = Convert.ToInt32(field["FieldWebserviceID"]);
                                                     hiddenfieldTrigger.CustomFieldTypeID = (int)CFControlType.CheckboxList;

                                                     if (!TriggeredByItems.Contains(hiddenfieldTrigger))
                                                         TriggeredByItems.Add(hiddenfieldTrigger);
                                                 }
                                             }
                                         }

                                         if (parentElementIds.Length > 0)
                                         {
                                             // The combined list, for example "3;4;8;", selects
                                             // this field's options for the registration, with
                                             // Selected marking each saved choice.
                                             DataSet dsSingleChildItems =
                                                 CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDs(eventRegistrationID,
                                                     Convert.ToInt32(field["FieldWebserviceID"]), parentElementIds); // This are PARENT Websevicese IDs

                                             if (dsSingleChildItems.Tables[0].Rows.Count > 0)
                                             {
                                                 // cblPositionIndex is the index of the item just
                                                 // added, so each row's Selected flag lands on its
                                                 // own item. Several items can end up checked.
                                                 int cblPositionIndex = 0;
                                                 foreach (DataRow f in dsSingleChildItems.Tables[0].Rows)
                                                 {
                                                     ListItem listItem = new ListItem();
                                                     listItem.Text = "&nbsp;&nbsp;" + f[MsLoc.Text].ToString() + "&nbsp;";
                                                     listItem.Value = f[CustomFieldElementColNames.FieldElementWebserviceID].ToString();
                                                     listItem.Attributes.Add("style", "float: left;");

                                                     cbl.Items.Add(listItem);
                                                     if (Convert.ToBoolean(f[MsLoc.Selected]))
                                                     {
                                                         cbl.Items[cblPositionIndex].Selected = true;
                                                     }
                                                     else
                                                     {
                                                         cbl.Items[cblPositionIndex].Selected = false;
                                                     }

                                                     cblPositionIndex++;
                                                 }

                                                 // Trigger lists that received options post back on
                                                 // change and write their field ID into
                                                 // hfLastSelectedIndexChanged. This path sets
                                                 // isUserRegistered to true.
                                                 if (blnCblPostback)
                                                 {
                                                     cbl.AutoPostBack = true;
                                                     cbl.SelectedIndexChanged += cblSelectedIndexChangedCF;
                                                     cbl.Attributes.Add("onchange", "document.getElementById('" + hfLastSelectedIndexChanged.ClientID + "').value = '" + field["FieldWebserviceID"].ToString() + "';");
                                                     isUserRegistered = true;
                                                 }

                                                 cblEnabled = true;
                                             }

                                             dsSingleChildItems.Dispose();
                                             dsSingleChildItems = null;
                                         }
                                     }
                                     else
                                     {
                                         string strIDCsv = string.Empty;
                                         // In the single-parent branch, this list's own saved
                                         // element IDs are joined with ";" and the last separator
                                         // is removed. For example, 3 and 4 give "3;4". They are
                                         // stored under singleParentIdOfThisList as the parent's
                                         // choices.
                                         List<Field> listdelElementChildItems = eventFields.Where(funcGetCblSingle).ToList();
                                         if (listdelElementChildItems != null && listdelElementChildItems.Count > 0)
                                         {
                                             foreach (var l in listdelElementChildItems)
                                             {
                                                 if (l.FieldElementId.HasValue)
                                                     strIDCsv += l.FieldElementId.Value + ";";
                                             }

                                             if (strIDCsv.Length > 0)
                                             {
                                                 strIDCsv = strIDCsv.Remove(strIDCsv.Length - 1, 1);

                                                 // This field is saved and will be user to find the current selected value for the parent
                                                 CustomFieldsParentHiddenField hiddenfieldSaved = new CustomFieldsParentHiddenField();
                                                 hiddenfieldSaved.CustomFieldID = singleParentIdOfThisList;
                                                 hiddenfieldSaved.SelectedValues = strIDCsv;
                                                 hiddenfieldSaved.CustomFieldTypeID = (int)CFControlType.CheckboxList;

                                                 if (!parentHiddenFields.Contains(hiddenfieldSaved))
                                                     parentHiddenFields.Add(hiddenfieldSaved);

                                                 // This will fill the LAST TRIGGERED BY FIELD
                                                 CFLastTriggerdByList hiddenfieldTrigger = new CFLastTriggerdByList();
                                                 hiddenfieldTrigger.TriggerdByCustomFieldID = singleParentIdOfThisList;
                                                 hiddenfieldTrigger.TriggerdBySelectedValues = strIDCsv;
                                                 hiddenfieldTrigger.TriggeredCustomFieldID = Convert.ToInt32(field["FieldWebserviceID"]);
                                                 hiddenfieldTrigger.CustomFieldTypeID = (int)CFControlType.CheckboxList;

                                                 if (!TriggeredByItems.Contains(hiddenfieldTrigger))
                                                     TriggeredByItems.Add(hiddenfieldTrigger);

                                                 // The joined IDs, without a trailing ";", select the
                                                 // child options for this registration. No query runs
                                                 // when no saved entry has an element ID, so the list
                                                 // stays hidden.
                                                 DataSet dsdelElementChildItems = CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDs(eventRegistrationID,
                                                     Convert.ToInt32(field["FieldWebserviceID"]), strIDCsv);

                                                 if (dsdelElementChildItems.Tables[0].Rows.Count > 0)
                                                 {
                                                     int cblPositionIndex = 0;
                                                     foreach (DataRow f in dsdelElementChildItems.Tables[0].Rows)
                                                     {
                                                         ListItem listItem = new ListItem();
                                                         listItem.Text = "&nbsp;&nbsp;" + f[MsLoc.Text].ToString() + "&nbsp;";
                                                         listItem.Value = f[CustomFieldElementColNames.FieldElementWebserviceID].ToString();
                                                         listItem.Attributes.Add("style", "float: left;");

                                                         cbl.Items.Add(listItem);
                                                         if (Convert.ToBoolean(f[MsLoc.Selected]))
                                                         {
                                                             cbl.Items[cblPositionIndex].Selected = true;
                                                         }
                                                         else
                                                         {
                                                             cbl.Items[cblPositionIndex].Selected = false;
                                                         }

                                                         cblPositionIndex++;
                                                     }

                                                     if (blnCblPostback)
                                                     {
                                                         cbl.AutoPostBack = true;
                                                         cbl.SelectedIndexChanged += cblSelectedIndexChangedCF;
                                                         cbl.Attributes.Add("onchange", "document.getElementById('" + hfLastSelectedIndexChanged.ClientID + "').value = '" + field["FieldWebserviceID"].ToString() + "';");
                                                         isUserRegistered = true;
                                                     }

                                                     cblEnabled = true;
                                                 }

                                                 dsdelElementChildItems.Dispose();
                                                 dsdelElementChildItems = null;
                                             }
                                         }
                                     }
                                 }
                                 else
                                 {
                                     // A list with no parent loads all options for this
                                     // registration, with the saved choices checked.
                                     DataSet dsCblSingle =
                                          CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValues(eventRegistrationID,
                                          Convert.ToInt32(field["FieldWebserviceID"]));

                                     if (dsCblSingle.Tables[0].Rows.Count > 0)
                                     {
                                         int cblPositionIndex = 0;
                                         foreach (DataRow f in dsCblSingle.Tables[0].Rows)
                                         {
                                             ListItem listItem = new ListItem();
                                             listItem.Text = "&nbsp;&nbsp;" + f[MsLoc.Text].ToString() + "&nbsp;";
                                             listItem.Value = f[CustomFieldElementColNames.FieldElementWebserviceID].ToString();
                                             listItem.Attributes.Add("style", "float: left;");

                                             cbl.Items.Add(listItem);

                                             if (Convert.ToBoolean(f[MsLoc.Selected]))
                                             {
                                                 cbl.Items[cblPositionIndex].Selected = true;
                                             }
                                             else
                                             {
                                                 cbl.Items[cblPositionIndex].Selected = false;
                                             }

                                             cblPositionIndex++;
                                         }

                                         // Only a trigger list that received options is wired for
                                         // postback in this branch.
                                         if (blnCblPostback)
                                         {
                                             cbl.AutoPostBack = true;
                                             cbl.SelectedIndexChanged += cblSelectedIndexChangedCF;
                                             cbl.Attributes.Add("onchange", "document.getElementById('" + hfLastSelectedIndexChanged.ClientID + "').value = '" + field["FieldWebserviceID"].ToString() + "';");
                                             isUserRegistered = true;
                                         }

                                         cblEnabled = true;
                                     }

                                     dsCblSingle.Dispose();
                                     dsCblSingle = null;
                                 }
                             }
                             else if (!blnCblChild)
                             {
                                 DataSet dsCblSingle =
                                      CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValues(eventRegistrationID,
                                     Convert.ToInt32(field["FieldWebserviceID"]));

                                 if (dsCblSingle.Tables[0].Rows.Count > 0)
                                 {
                                     int cblPositionIndex = 0;
                                     foreach (DataRow f in dsCblSingle.Tables[0].Rows)
                                     {
                                         ListItem listItem = new ListItem();
                                         listItem.Text = "&nbsp;&nbsp;" + f[MsLoc.Text].ToString() + "&nbsp;";
                                         listItem.Value = f[CustomFieldElementColNames.FieldElementWebserviceID].ToString();
                                         listItem.Attributes.Add("style", "float: left;");

                                         cbl.Items.Add(listItem);

                                         if (Convert.ToBoolean(f[MsLoc.Selected]))
                                         {
                                             cbl.Items[cblPositionIndex].Selected = true;
                                         }
                                         else
                                         {
                                             cbl.Items[cblPositionIndex].Selected = false;
                                         }

                                         cblPositionIndex++;
                                     }

                                     if (blnCblPostback)
                                     {
                                         cbl.AutoPostBack = true;
                                         cbl.SelectedIndexChanged += cblSelectedIndexChangedCF;
                                         cbl.Attributes.Add("onchange", "document.getElementById('" + hfLastSelectedIndexChanged.ClientID + "').value = '" + field["FieldWebserviceID"].ToString() + "';");
                                         isUserRegistered = true;
                                     }

                                     cblEnabled = true;
                                 }

                                 dsCblSingle.Dispose();
                                 dsCblSingle = null;
                             }
                         }
                         else
                         {
                             if (blnCblChild)
                             {
                                 // On postback, the child reads the raw posted
                                 // hfCFLastTriggerdByList value. Without it, or without this
                                 // child's marker, no options are loaded and the wrapping div
                                 // stays hidden.
                                 if (Request.Form[hfCFLastTriggerdByList.UniqueID] != null)
                                 {
                                     string lastTrggeredBy = Request.Form[hfCFLastTriggerdByList.UniqueID].ToString();
                                     // The same marker check as for dropdowns. The parent part
                                     // must start with "cbl_", and its second "_" piece holds
                                     // one or more ";"-separated element IDs. Non-numeric IDs are
                                     // skipped, and the numeric ones are rebuilt as "3;4;".
                                     if (lastTrggeredBy.Contains(_TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_hfCFLastTriggerdByList"))
                                     {
                                         int postbackSelectedValueOfParent = 0;
                                         string postbackSelectedValueOfParents = string.Empty;
                                         string[] valueStrings = lastTrggeredBy.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                                         // Get PostBack value of the parent
                                         string[] valueStringsForParentAllTypes = Array.FindAll(valueStrings, x => x.StartsWith("cbl_"));
                                         if (valueStringsForParentAllTypes.Length > 0)
                                         {
                                             string[] valueStringsForParent = valueStringsForParentAllTypes[valueStringsForParentAllTypes.Length - 1].Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                                             if (valueStringsForParent.Length == 2)
                                             {
                                                 string[] valueStringFinale = valueStringsForParent[1].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                                                 foreach (string str in valueStringFinale)
                                                 {
                                                     if (int.TryParse(str, out postbackSelectedValueOfParent))
                                                     {
                                                         postbackSelectedValueOfParents += postbackSelectedValueOfParent + ";";
                                                     }
                                                 }
                                             }
                                         }

                                         // This will reload the items from the parent selectedvalue
                                         // Since Last Value on postback is 0 no items needed
                                         if (postbackSelectedValueOfParents.Length > 0)
                                         {
                                             // Options for the posted parent elements are loaded
                                             // with 0 as the first argument. No item is checked
                                             // here, so the posted values of the list restore the
                                             // user's choices.
                                             DataSet dsCblSingle =
                                                 CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDs(ddlSingleFirstParentElementID,
                                                 Convert.ToInt32(field["FieldWebserviceID"]), postbackSelectedValueOfParents);

                                             if (dsCblSingle.Tables[0].Rows.Count > 0)
                                             {
                                                 foreach (DataRow f in dsCblSingle.Tables[0].Rows)
                                                 {
                                                     ListItem listItem = new ListItem();
                                                     listItem.Text = "&nbsp;&nbsp;" + f[MsLoc.Text].ToString() + "&nbsp;";
                                                     listItem.Value = f[CustomFieldElementColNames.FieldElementWebserviceID].ToString();
                                                     listItem.Attributes.Add("style", "float: left;");

                                                     cbl.Items.Add(listItem);
                                                 }

                                                 if (blnCblPostback)
                                                 {
                                                     cbl.AutoPostBack = true;
                                                     cbl.SelectedIndexChanged += cblSelectedIndexChangedCF;
                                                     cbl.Attributes.Add("onchange", "document.getElementById('" + hfLastSelectedIndexChanged.ClientID + "').value = '" + field["FieldWebserviceID"].ToString() + "';");
                                                     isUserRegistered = true;
                                                 }

                                                 cblEnabled = true;
                                             }

                                             dsCblSingle.Dispose();
                                             dsCblSingle = null;
                                         }
                                     }
                                 }

                                 // A trigger child is wired for postback here whichever branch ran
                                 // above, including when no options were loaded.
                                 if (blnCblPostback)
                                 {
                                     cbl.AutoPostBack = true;
                                     cbl.SelectedIndexChanged += cblSelectedIndexChangedCF;
                                     cbl.Attributes.Add("onchange", "document.getElementById('" + hfLastSelectedIndexChanged.ClientID + "').value = '" + field["FieldWebserviceID"].ToString() + "';");
                                     isUserRegistered = true;
                                 }
                             }
                             else
                             {
                                 // A list with no parent reloads its options on postback for this
                                 // registration. These items get neither the non-breaking-space
                                 // padding nor the float style that the first-request items carry.
                                 DataSet dsCblSingle =
                                     CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValues(eventRegistrationID,
                                      Convert.ToInt32(field["FieldWebserviceID"]));

                                 if (dsCblSingle.Tables[0].Rows.Count > 0)
                                 {
                                     foreach (DataRow f in dsCblSingle.Tables[0].Rows)
                                     {
                                         cbl.Items.Add(new System.Web.UI.WebControls.ListItem(f[MsLoc.Text].ToString(), f[CustomFieldElementColNames.FieldElementWebserviceID].ToString()));
                                     }

                                     if (blnCblPostback)
                                     {
                                         cbl.AutoPostBack = true;
                                         cbl.SelectedIndexChanged += cblSelectedIndexChangedCF;
                                         cbl.Attributes.Add("onchange", "document.getElementById('" + hfLastSelectedIndexChanged.ClientID + "').value = '" + field["FieldWebserviceID"].ToString() + "';");
                                         isUserRegistered = true;
                                     }

                                     cblEnabled = true;
                                 }

                                 dsCblSingle.Dispose();
                                 dsCblSingle = null;
                             }
                         }

                         // The list sits inside a div with an ID such as "3_CBLCombo_15_420" for
                         // group 3, field 15 and module 420. When no options were added, the div
                         // is rendered with display:none instead of being left out.
                         HtmlGenericControl cblPnlCombo = new HtmlGenericControl("div");
                         cblPnlCombo.ID = _TemplateGroupID + "_CBLCombo_" + field["FieldWebserviceID"].ToString() + "_" + base.ModuleId;
                         if (!cblEnabled)
                             cblPnlCombo.Style[HtmlTextWriterStyle.Display] = "none";

                         cblPnlCombo.Controls.Add(cbl);

                         tcValue.Controls.Add(cblPnlCombo);
                         break;
                        
                     #endregion
                     
                     #region upload

                     case (int)CFControlType.UploadFileImage:
                         // The upload field builds a chooser panel ("_divUpload") and a display
                         // panel ("_divUploadAndShowControlls"). Both use the same
                         // "<group>_<fieldId>" prefix as the other controls.
                         string strUpload = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_divUpload";

                         FileUpload uploadFile = new FileUpload();
                         uploadFile.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_btnUpload";

                         string strUploadAndShowControlls = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_divUploadAndShowControlls";

                         Panel pnlUpload = new Panel();
                         pnlUpload.ID = strUpload;
                         // The chooser panel holds the FileUpload and two plain HTML buttons
                         // labeled Remove and Edit. No server-side click handler is attached to
                         // them here.
                         pnlUpload.Controls.Add(uploadFile);

                         HtmlInputButton btnRemove = new HtmlInputButton();
                         btnRemove.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_btnRemove";
                         btnRemove.Value = "Remove";
                         pnlUpload.Controls.Add(btnRemove);

                         // The "<group>_<fieldId>" prefix is collected in UploadFieldNames on
                         // every request. UploadFields below collects the same prefix keyed by
                         // field ID.
                         UploadFieldNames.Add(_TemplateGroupID + "_" + field["FieldWebserviceID"].ToString());

                         HtmlInputButton btnEdit = new HtmlInputButton();
                         btnEdit.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_btnEdit";
                         btnEdit.Value = "Edit";
                         pnlUpload.Controls.Add(btnEdit);

                         tcValue.Controls.Add(pnlUpload);

                         Panel pnlShowAndControlls = new Panel();
                         pnlShowAndControlls.ID = strUploadAndShowControlls;
                         // The chooser panel is rendered with display:none, so the display panel
                         // with the current image is what shows at first.
                         pnlUpload.Style.Add(HtmlTextWriterStyle.Display, "none");

                         // Initalize
                         bool blnFillPanel = false;
                         if (!IsPostBack)
                         {
                             if (fillValues)
                             {
                                 // Each upload field with a saved entry is appended to
                                 // hfUploadFieldState on the first request. The first one starts
                                 // the value with "|". For example, fields 4 and 7 give "|4;7;".
                                 if( eventFields.Any(f => f.CustomFieldID == Convert.ToInt32(field["FieldWebserviceID"])))
                                 {
                                     if (string.IsNullOrEmpty(hfUploadFieldState.Value))
                                     {
                                         hfUploadFieldState.Value = "|" + field["FieldWebserviceID"].ToString() + ";"; 
                                     }
                                     else
                                     {
                                         hfUploadFieldState.Value += field["FieldWebserviceID"].ToString() + ";"; 
                                     }

                                     // rv is not null here, because Any above found an entry with
                                     // the same field ID.
                                     Field rv = eventFields.Where(f => f.CustomFieldID == Convert.ToInt32(field["FieldWebserviceID"])).FirstOrDefault();
                                     string imgPath = rv.Text;
                                     if (!string.IsNullOrEmpty(imgPath))
                                     {
                                         // The saved Text is URL-encoded into both the imgField
                                         // and imgFieldHrel parameters of a URL under
                                         // PortalSettings.HomeDirectory and articleId. The whole
                                         // URL is then attribute-encoded, so each "&" is written
                                         // as "&amp;" inside the src attribute.
                                         imgPath = @"<img src='" + HttpUtility.HtmlAttributeEncode(PortalSettings.HomeDirectory + @"/" + articleId + @"/?imgC=" + eventRegistrationID +
                                             @"&imgField=" + HttpUtility.UrlEncode(rv.Text) + @"&imgFieldHrel=" + HttpUtility.UrlEncode(rv.Text)) + "' />";
                                     }

                                     Panel pnlImageAndEdit = new Panel();
                                     pnlImageAndEdit.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_imgAndEdit";
                                     // The panel that holds the image uses the "_imgAndEdit"
                                     // suffix and writes a padded div containing the image tag.
                                     pnlImageAndEdit.Controls.Add(new LiteralControl("<div style='padding: 5px;'>" + imgPath));
                                     pnlShowAndControlls.Controls.Add(pnlImageAndEdit);

                                     blnFillPanel = true;
                                 }
                             }
                         }

                         // This runs on every postback, and on a first request with no saved
                         // entry. The text value for this field and registration is read directly,
                         // so the image stays visible across round trips.
                         if (!blnFillPanel)
                         {
                             string imagePatth = CustomFieldsDB.GetEventRegistrationCustomFieldTextValue(Convert.ToInt32(field["FieldWebserviceID"]), eventRegistrationID);
                             if (!string.IsNullOrEmpty(imagePatth))
                             {
                                 // The image tag is built the same way as for the saved-entry path
                                 // above. The stored text goes into both query parameters.
                                 imagePatth = @"<img src='" + HttpUtility.HtmlAttributeEncode(PortalSettings.HomeDirectory + @"/" + articleId + @"/?imgC=" + eventRegistrationID +
                                     @"&imgField=" + HttpUtility.UrlEncode(imagePatth) + @"&imgFieldHrel=" + HttpUtility.UrlEncode(imagePatth)) + "' />";

                                 Panel pnlImageAndEdit = new Panel();
                                 pnlImageAndEdit.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_imgAndEdit";
                                 pnlImageAndEdit.Controls.Add(new LiteralControl("<div style='padding: 5px;'>" + imagePatth));
                                 pnlShowAndControlls.Controls.Add(pnlImageAndEdit);
                                 blnFillPanel = true;
                             }
                         }

                         if (!blnFillPanel)
                         {
                             // With no stored image, an empty "_imgAndEdit" panel is still added,
                             // so a container with that ID is present in every case.
                             Panel pnlImageAndEdit = new Panel();
                             pnlImageAndEdit.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_imgAndEdit";
                             pnlShowAndControlls.Controls.Add(pnlImageAndEdit);
                         }
                        
                         // The display panel's Remove button is a plain HTML button with the
                         // "_btnImageRemove" suffix. It is distinct from the chooser panel's
                         // Remove button.
                         HtmlInputButton btnImageRemove = new HtmlInputButton();
                         btnImageRemove.ID = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_btnImageRemove";
                         btnImageRemove.Value = "Remove";
                         pnlShowAndControlls.Controls.Add(btnImageRemove);

                         NameValuePair uploadField = new NameValuePair();
                         // The key is the bare field ID and the value is the "<group>_<fieldId>"
                         // prefix, so the prefix can be found from a field ID.
                         uploadField.Key = field["FieldWebserviceID"].ToString();
                         uploadField.Value = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString();
                         UploadFields.Add(uploadField);

                         tcValue.Controls.Add(pnlShowAndControlls);
                         break;
                     
                     #endregion

                     default:
                         break;
                 }

                 // The value cell is added after the switch, so each field gets its row here,
                 // whichever case ran.
                 tr.Cells.Add(tcValue);
                 tbl.Rows.Add(tr);
            }

            Panel pnlCustomFields = new Panel();
            // The wrapping panel ID is "<group>_<ModuleId>", for example "3_420".
            pnlCustomFields.ID = _TemplateGroupID + "_" + base.ModuleId;
            // With hideValidationGroup set, the panel and every control in it stay in the control
            // tree but are not rendered. Validators that are not visible report themselves valid.
            pnlCustomFields.Visible = !hideValidationGroup;
            pnlCustomFields.Controls.Add(tbl);

            // The panel is added to the placeholder before the label loop, because that loop finds
            // the labels by searching from phCustomFields.
            phCustomFields.Controls.Add(pnlCustomFields);

            // This second pass over the same rows finds each label by the ID given in the first
            // loop. A label that cannot be found is skipped.
            foreach (DataRow field in customFieldsData.Tables[0].Rows)
            {
                LabelControl lbl = (LabelControl)phCustomFields.FindControl(_TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_cntrlLabel");
                if (lbl != null)
                {
                    // The label text is the localized title, ControlName is set to the label's own
                    // ID, and HelpText comes from the TooltipFrontend column.
                    lbl.Text = field[FLoc.Title].ToString();
                    lbl.ControlName = _TemplateGroupID + "_" + field["FieldWebserviceID"].ToString() + "_cntrlLabel";
                    lbl.HelpText = field["TooltipFrontend"].ToString();
                }
            }        
        }
    }
}
