/*
 * Writes the answers entered in dynamically created custom-field controls back to the database for
 * one event registration. A single method walks the field definitions in the first table of a
 * DataSet. For each field it finds the control in the phCustomFields placeholder by a composed ID
 * and calls a CustomFieldsDB write chosen by the field's control type. It relies on page state
 * shared across the partial class: the placeholder holds controls built for the same template,
 * hfUploadFieldState carries across postbacks which file fields already hold a stored file, and
 * articleId selects the upload folder. Exceptions are caught and logged through
 * DataAccess.LogException.
 */
using System;
using System.Data;
using System.IO;
using System.Xml.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using DotNetNuke.UI.WebControls;
using DotNetNuke.Security;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews.CustomFields;
using EvriRen.Modules.LanraVexNews.CommonHelper;
using System.Globalization;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : AdminModuleBase
    {
        /// <summary>
        /// Saves each custom-field answer for one registration. Control IDs are built as
        /// templateGroupID + "_" + FieldID + a per-type suffix (LoadCustomFields), so templateGroupID
        /// must be the template id the controls were created with, or no control is found and the
        /// field is silently skipped.
        /// </summary>
        private void SaveRegistrationCustomFields(DataSet dsFields, int regid, int templateGroupID)
        {
            // With an empty placeholder no lookup could succeed, so the method returns before
            // touching the database and every stored answer stays as it is.
            if (phCustomFields.Controls.Count < 1)
                return;
            // Field definitions are read only from Tables[0], and that index would throw on a
            // DataSet with no tables, so the method returns first.
            if (dsFields.Tables.Count == 0)
                return;
            // A regid below 1 counts as no registration, so nothing is written; regid 0, for
            // example, returns here even when field rows exist.
            if (dsFields.Tables[0].Rows.Count == 0 || regid < 1)
                return;

            // This outer try covers the whole loop. An exception from a case without its own
            // handler, such as a bad date string or malformed XML in the RegEx column, stops the
            // loop, and the rows after it are not saved.
            try
            {
                // Each row is one field definition, with the FieldID, ControlType, IsRequired and
                // RegEx columns read below, and rows are handled in the order the table holds
                // them.
                foreach (DataRow r in dsFields.Tables[0].Rows)
                {
                    // ControlType is stored as an integer and cast to CFControlType. A value that
                    // matches no case below falls out of the switch, and that field gets no write.
                    switch ((CFControlType)Convert.ToInt32(r[CFDC.ControlType]))
                    {
                        case CFControlType.TextBox:
                            // A null result from FindControl is checked below. A control of
                            // another type under this ID would throw InvalidCastException and land
                            // in the outer catch.
                            TextBox t = (TextBox)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_cntrl");
                            if (t != null)
                            {
                                // The text is stored as typed, untrimmed, and an empty box stores
                                // an empty string rather than removing the value.
                                CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldText(Convert.ToInt32(r[CFDC.FieldID]), regid, t.Text);
                            }
                            break;
                        case CFControlType.DynamicHTMLTextBox:
                            // Rich-text editor fields are looked up with the _cntrlRich suffix,
                            // not _cntrl.
                            DNNRichTextEditControl dh = (DNNRichTextEditControl)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_cntrlRich");
                            if (dh != null)
                            {
                                // A null editor value is stored as an empty string, so the write
                                // always receives non-null text.
                                CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldRText(Convert.ToInt32(r[CFDC.FieldID]), regid, (dh.Value == null ? "" : dh.Value.ToString()));
                            }
                            break;
                        case CFControlType.WholeNumber:
                            // This inner try lets a failure on one numeric field be logged while
                            // the loop goes on to the next field, instead of ending in the outer
                            // catch.
                            try
                            {
                                TextBox wn = (TextBox)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_cntrl");
                                if (wn != null)
                                {
                                    // A blank or whitespace-only box deletes the stored value for
                                    // this field and registration rather than storing zero.
                                    if (wn.Text.Trim().Length == 0)
                                    {
                                        EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsDB.DeleteEventRegistrationCustomFieldArticleValue(Convert.ToInt32(r[CFDC.FieldID]), regid);
                                    }
                                    else
                                    {
                                        int wnv;
                                        // Text that is not an integer, such as "12.5" or "abc", or
                                        // that lies outside the int range, leads to no write at
                                        // all, so the previously stored value stays.
                                        if (int.TryParse(wn.Text.Trim(), out wnv))
                                        {
                                            EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldInt(Convert.ToInt32(r[CFDC.FieldID]), regid, wnv);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex) { DataAccess.LogException(ex, "Error updating custom field. Error check value supplied or field required.", 1, PortalSettings); }
                            break;
                        case CFControlType.DecimalTextBox:
                            try
                            {
                                TextBox wn = (TextBox)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_cntrl");
                                if (wn != null)
                                {
                                    if (wn.Text.Trim().Length == 0)
                                    {
                                        CustomFieldsDB.DeleteEventRegistrationCustomFieldArticleValue(Convert.ToInt32(r[CFDC.FieldID]), regid);
                                    }
                                    else
                                    {
                                        decimal wnv;
                                        // NumberStyles.Any with the current culture accepts
                                        // thousands separators, a currency symbol, exponents and
                                        // parentheses. Under en-US, "1,234.50" parses to 1234.50
                                        // and "(5)" to -5. Text that does not parse writes nothing
                                        // and keeps the old value.
                                        if (decimal.TryParse(wn.Text.Trim(), System.Globalization.NumberStyles.Any, CultureInfo.CurrentCulture, out wnv))
                                        {
                                            CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldDecimal(Convert.ToInt32(r[CFDC.FieldID]), regid, wnv);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex) { DataAccess.LogException(ex, "Error updating custom field. Error check value supplied or field required.", 1, PortalSettings); }
                            break;
                        case CFControlType.MoneyTextBox:
                            try
                            {
                                // Money fields follow the same path as DecimalTextBox: blank
                                // deletes, parseable text is stored, anything else is left alone.
                                TextBox wn = (TextBox)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_cntrl");
                                if (wn != null)
                                {
                                    if (wn.Text.Trim().Length == 0)
                                    {
                                        CustomFieldsDB.DeleteEventRegistrationCustomFieldArticleValue(Convert.ToInt32(r[CFDC.FieldID]), regid);
                                    }
                                    else
                                    {
                                        decimal wnv;
                                        if (decimal.TryParse(wn.Text.Trim(), System.Globalization.NumberStyles.Any, CultureInfo.CurrentCulture, out wnv))
                                        {
                                            // The same decimal write as DecimalTextBox is used,
                                            // with no currency-specific handling here.
                                            CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldDecimal(Convert.ToInt32(r[CFDC.FieldID]), regid, wnv);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex) { DataAccess.LogException(ex, "Error updating custom field. Error check value supplied or field required.", 1, PortalSettings); }
                            break;
                        case CFControlType.Url:
                            TextBox url = (TextBox)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_cntrl");
                            if (url != null)
                            {
                                // The trimmed text is written back to the control, so the
                                // re-rendered form shows it without surrounding spaces.
                                url.Text = url.Text.Trim();
                                // In both branches the trimmed text is what ends up stored, and an
                                // empty URL stores an empty string rather than deleting the value.
                                if (!Convert.ToBoolean(r[CFDC.IsRequired]) && string.IsNullOrEmpty(url.Text))
                                {
                                    CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldText(Convert.ToInt32(r[CFDC.FieldID]), regid, string.Empty);
                                }
                                else
                                {
                                    CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldText(Convert.ToInt32(r[CFDC.FieldID]), regid, url.Text);
                                }
                            }
                            break;
                        case CFControlType.Email:
                            TextBox email = (TextBox)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_cntrl");
                            if (email != null)
                            {
                                email.Text = email.Text.Trim();
                                // An optional field left empty stores an empty string with no
                                // mailto: prefix.
                                if (!Convert.ToBoolean(r[CFDC.IsRequired]) && string.IsNullOrEmpty(email.Text))
                                {
                                    CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldText(Convert.ToInt32(r[CFDC.FieldID]), regid, string.Empty);
                                }
                                else
                                {
                                    string mailto;
                                    if (email.Text.Contains("mailto:"))
                                    {
                                        mailto = email.Text;
                                    }
                                    else
                                    {
                                        mailto = "mailto:" + email.Text;
                                    }
                                    // Text that already carries the prefix is stored unchanged, so
                                    // saving the same value again does not add a second prefix.
                                    CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldText(Convert.ToInt32(r[CFDC.FieldID]), regid, mailto);
                                }
                            }
                            break;
                        case CFControlType.Text:
                            TextBox te = (TextBox)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_cntrl");
                            if (te != null)
                            {
                                CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldText(Convert.ToInt32(r[CFDC.FieldID]), regid, te.Text);
                            }
                            break;
                        case CFControlType.RichText:
                            // RichText is read from a plain TextBox under the _cntrl suffix,
                            // unlike DynamicHTMLTextBox, and stored as raw text.
                            TextBox rt = (TextBox)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_cntrl");
                            if (rt != null)
                            {
                                CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldText(Convert.ToInt32(r[CFDC.FieldID]), regid, rt.Text);
                            }
                            break;
                        case CFControlType.DateTimePicker:
                            // The date comes from the _dtDate box; the time, when enabled, comes
                            // from a separate _dtDateTime box read further down.
                            TextBox dp = (TextBox)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_dtDate");
                            if (dp != null)
                            {
                                dp.Text = dp.Text.Trim();
                                // A required field with an empty box skips this branch and reaches
                                // Convert.ToDateTime, which throws on empty text and ends the loop
                                // in the outer catch.
                                if (!Convert.ToBoolean(r[CFDC.IsRequired]) && string.IsNullOrEmpty(dp.Text))
                                {
                                    // Null is passed instead of a date, so no time zone conversion
                                    // happens for an empty optional field.
                                    CustomFieldsDB.InsertUpdateDeleteEventRegistrationCustomFieldDateTime(Convert.ToInt32(r[CFDC.FieldID]), regid, null);
                                }
                                else
                                {
                                    // Convert.ToDateTime parses with the current culture, so the
                                    // same day/month text can mean different dates under different
                                    // cultures. Text that does not parse throws into the outer
                                    // catch.
                                    DateTime dtval = Convert.ToDateTime(dp.Text);
                                    // The default time is 00:01 whenever the time picker is off,
                                    // empty, has no colon, does not parse or is out of range. Only
                                    // the date part of dtval is kept.
                                    int h = 0;
                                    int m = 1;
                                    // Here the RegEx column holds the field's settings as XML. An
                                    // empty value skips parsing and keeps the 00:01 default.
                                    if (!string.IsNullOrEmpty(r[CFDC.RegEx].ToString()))
                                    {
                                        // XDocument.Parse throws on text that is not well-formed
                                        // XML, which ends the loop in the outer catch.
                                        var cfattr = XDocument.Parse(r[CFDC.RegEx].ToString());
                                        // If the IsTimePickerEnabled element is missing, no time
                                        // is read. Its value must read as true or false for
                                        // Convert.ToBoolean, and any other text throws.
                                        if (cfattr.Root.Element("IsTimePickerEnabled") != null && Convert.ToBoolean(cfattr.Root.Element("IsTimePickerEnabled").Value))
                                        {
                                            TextBox tptime = (TextBox)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_dtDateTime");
                                            if (tptime != null && tptime.Text.Contains(":"))
                                            {
                                                // "14:30" splits into two parts, giving h=14 and
                                                // m=30. "14:30:00" has three parts and keeps the
                                                // 00:01 default.
                                                string[] timesplit = tptime.Text.Split(new char[] { ':' });
                                                if (timesplit.Length == 2)
                                                {
                                                    // TryParse writes 0 to its out argument on failure,
                                                    // so both values are reset to keep the pair
                                                    // consistent. An hour or minute out of range,
                                                    // such as "25:00", is reset the same way.
                                                    if (!int.TryParse(timesplit[0], out h) || !int.TryParse(timesplit[1], out m) || h < 0 || h > 23 || m < 0 || m > 59)
                                                    {
                                                        h = 0;
                                                        m = 1;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The date is built as Unspecified so that
                                    // ConvertDateTimeToUTC decides the source zone from the portal
                                    // settings. Seconds are always 0.
                                    CustomFieldsDB.InsertUpdateDeleteEventRegistrationCustomFieldDateTime(Convert.ToInt32(r[CFDC.FieldID]), regid, EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.ConvertDateTimeToUTC(new DateTime(dtval.Year, dtval.Month, dtval.Day, h, m, 0, DateTimeKind.Unspecified), this.PortalSettings, timeZoneOverride));
                                }
                            }
                            break;
                        case CFControlType.CheckBox:
                            // The _cbBit suffix identifies the checkbox control for this field.
                            CheckBox wbc = (CheckBox)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_cbBit");
                            if (wbc != null)
                            {
                                // An unchecked box stores false rather than deleting the value, so
                                // every checkbox field whose control is found ends with an
                                // explicit value.
                                CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldBit(Convert.ToInt32(r[CFDC.FieldID]), regid, wbc.Checked);
                            }
                            break;
                        case CFControlType.DropdownSingle:
                            // Earlier choices for this field are cleared before the lookup. A
                            // missing control, an empty selection or a non-numeric value therefore
                            // leaves no choice stored.
                            CustomFieldsDB.CleanEventRegistrationCustomFieldMultivaluesByArticle(Convert.ToInt32(r[CFDC.FieldID]), regid);
                            DropDownList dd = (DropDownList)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_ddlControl");
                            if (dd != null)
                            {
                                // An empty SelectedValue, such as an option with an empty value,
                                // stores nothing after the clean above.
                                if (!string.IsNullOrEmpty(dd.SelectedValue))
                                {
                                    int ddli;
                                    if (int.TryParse(dd.SelectedValue, out ddli))
                                    {
                                        // The selected value is the integer id of the chosen
                                        // option, passed first, followed by field id and
                                        // registration id.
                                        CustomFieldsDB.UpdateEventRegistrationCustomFieldDdlSelectedVal(ddli, Convert.ToInt32(r[CFDC.FieldID]), regid);
                                    }
                                }
                            }
                            break;
                        case CFControlType.RadioButtonsSingle:
                            RadioButtonList rbl = (RadioButtonList)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_rblRadio");
                            // The lookup comes before the clean here, but the effect matches
                            // DropdownSingle: stored choices are removed even when no control is
                            // found.
                            CustomFieldsDB.CleanEventRegistrationCustomFieldMultivaluesByArticle(Convert.ToInt32(r[CFDC.FieldID]), regid);
                            if (rbl != null)
                            {
                                if (!string.IsNullOrEmpty(rbl.SelectedValue))
                                {
                                    int rbli;
                                    // A non-integer selected value is ignored, which leaves the
                                    // field with no choice stored.
                                    if (int.TryParse(rbl.SelectedValue, out rbli))
                                    {
                                        CustomFieldsDB.UpdateEventRegistrationCustomFieldDdlSelectedVal(rbli, Convert.ToInt32(r[CFDC.FieldID]), regid);
                                    }
                                }
                            }
                            break;
                        case CFControlType.CheckBoxListMulty:
                            CheckBoxList cbl = (CheckBoxList)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_cbl");
                            // Clearing first makes the save a full replace. With options 3 and 5
                            // ticked, the old set is removed and two rows are inserted, one per
                            // ticked item.
                            CustomFieldsDB.CleanEventRegistrationCustomFieldMultivaluesByArticle(Convert.ToInt32(r[CFDC.FieldID]), regid);
                            if (cbl != null)
                            {
                                int cbli = 0;
                                foreach (ListItem li in cbl.Items)
                                {
                                    // Ticked items whose value is not an integer are skipped.
                                    if (li.Selected && int.TryParse(li.Value, out cbli))
                                    {
                                        CustomFieldsDB.InsertEventRegistrationCustomFieldDdlSelectedVal(cbli, Convert.ToInt32(r[CFDC.FieldID]), regid);
                                    }
                                }
                            }
                            break;
                        case CFControlType.FileUpload:
                            // hfUploadFieldState lists the fields that hold a file as "|40;41;"
                            // (LoadCustomFields); ";" around the id keeps 2 from matching "12". A
                            // listed field ("SWTC") keeps its file unless a new one is posted.
                            string storedFileState = hfUploadFieldState.Value.Replace("|", ";").Contains(";" + r[CFDC.FieldID].ToString() + ";") ? "SWTC" : string.Empty;
                            // The upload folder sits under the portal home directory and is keyed
                            // by articleId, so every registration saved while articleId holds the
                            // same value writes to the same CF folder.
                            string savepathcf = PortalSettings.HomeDirectory + "Articles/" + articleId + "/CF/";
                            FileUpload filecf = (FileUpload)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_btnUpload");
                            // Because && binds tighter than ||, the stored file is removed when
                            // the control is missing, or when no file was posted and the field is
                            // not listed. A listed field with no new file matches neither branch
                            // and keeps its file.
                            if (filecf == null || !filecf.HasFile && storedFileState != "SWTC")
                            {
                                // The stored text of a file field is a file name relative to the
                                // CF folder, as the path built below shows.
                                string previousfile = EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsDB.GetEventRegistrationCustomFieldTextValue(Convert.ToInt32(r[CFDC.FieldID]), regid);
                                // The old file is deleted only when a name is stored and the file
                                // exists on disk.
                                if (!string.IsNullOrEmpty(previousfile) && System.IO.File.Exists(Server.MapPath(savepathcf + previousfile)))
                                {
                                    try
                                    {
                                        // Server.MapPath turns the virtual path into a disk path.
                                        // An IO error here is swallowed, so the stored name is
                                        // still cleared below.
                                        System.IO.File.Delete(Server.MapPath(savepathcf + previousfile));
                                    }
                                    catch { }
                                }

                                EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldText(Convert.ToInt32(r[CFDC.FieldID]), regid, string.Empty);

                                // The remove button is hidden because no file remains to remove.
                                HtmlInputButton btnImageRemove = (HtmlInputButton)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_btnImageRemove");
                                if (btnImageRemove != null)
                                {
                                    btnImageRemove.Style["display"] = "none";
                                }
                            }
                            else if (filecf.HasFile)
                            {
                                // This branch is reached only with a non-null control, because a
                                // null control is taken by the first branch.
                                string fe = Path.GetExtension(filecf.FileName);
                                // The extension is checked against the host whitelist. A rejected
                                // file is logged, and break leaves only the switch, so the loop
                                // moves on to the next field and the stored value stays unchanged.
                                if (!DotNetNuke.Entities.Host.Host.AllowedExtensionWhitelist.IsAllowedExtension(fe))
                                {
                                    DataAccess.LogException(new InvalidOperationException("File type not allowed: " + fe), "Error updating custom field. File type not allowed.", 1, PortalSettings);
                                    break;
                                }
                                // The client file name is URL-decoded and stripped of characters
                                // invalid in file names to form the base name.
                                string fn = StringHelpers.RemoveInvalidFileNameCharacters(HttpUtility.UrlDecode(Path.GetFileNameWithoutExtension(filecf.FileName)));

                                if (!Directory.Exists(Server.MapPath(savepathcf)))
                                {
                                    // The folder is created on the first upload for this
                                    // articleId.
                                    Directory.CreateDirectory(Server.MapPath(savepathcf));
                                }

                                // The returned name is used as-is both as the file name on disk
                                // and as the stored field value, so the database refers to exactly
                                // the file written by SaveAs.
                                fn = StringHelpers.GetAvailableFileName(Server.MapPath(savepathcf), fn, fe);

                                filecf.SaveAs(Server.MapPath(savepathcf + fn));

                                CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldText(Convert.ToInt32(r[CFDC.FieldID]), regid, fn);

                                Panel DownloadDiv = (Panel)phCustomFields.FindControl(templateGroupID + "_" + r[CFDC.FieldID].ToString() + "_imgAndEdit");
                                if (DownloadDiv != null)
                                {
                                    // The placeholder content is replaced by a message naming the
                                    // saved file, so the postback response shows which file was
                                    // kept.
                                    DownloadDiv.Controls.Clear();
                                    DownloadDiv.Controls.Add(new LiteralControl("<br /><span style=\"display: block;\">Your file has been uploaded: " + fn));
                                }

                                // After a successful save, the field is listed in the hidden
                                // field, so a later save without a new file keeps this one.
                                if (filecf != null && filecf.HasFile && storedFileState != "SWTC")
                                {
                                    // Because listed fields are skipped by the check above, no id
                                    // is added twice. The "|" shows that the state already holds
                                    // at least one entry.
                                    if (hfUploadFieldState.Value.Contains("|"))
                                    {
                                        // An existing value already ends with ";", so only "id;" is
                                        // appended. For example, "|12;" becomes "|12;7;".
                                        hfUploadFieldState.Value += r[CFDC.FieldID].ToString() + ";";
                                    }
                                    else
                                    {
                                        // The first entry starts the list; field 7, for example,
                                        // gives "|7;".
                                        hfUploadFieldState.Value = "|" + r[CFDC.FieldID].ToString() + ";";
                                    }
                                }
                            }
                            break;
                        // Label, the headings, HorizontalRule and Sectionhead are display-only
                        // types with no stored answer, so they are skipped.
                        case CFControlType.Label:
                            break;
                        case CFControlType.H1:
                            break;
                        case CFControlType.H2:
                            break;
                        case CFControlType.H3:
                            break;
                        case CFControlType.H4:
                            break;
                        case CFControlType.H5:
                            break;
                        case CFControlType.H6:
                            break;
                        case CFControlType.HorizontalRule:
                            break;
                        case CFControlType.Sectionhead:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // One log entry covers whatever ended the loop. Fields handled before the failure
                // stay saved, since nothing here groups the writes together.
                DataAccess.LogException(ex, "Error loading Event Registration custom field(s).", 1, PortalSettings);
            }
        }
    }
}
