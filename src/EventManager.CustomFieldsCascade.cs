/*
 * Keeps chains of dependent custom-field inputs in step on postback. When a dropdown or checkbox
 * list changes, each control it triggers is refilled with the elements the new choice allows, or
 * is emptied and disabled when nothing is chosen or nothing matches. Trigger links come from the
 * rows of customFieldsData.Tables[0], and allowed elements come from
 * CustomFieldsDB.GetMultiControlsElementsByParent. Controls are found in phCustomFields by IDs
 * built from the template and field numbers. Both handlers keep the shared TriggeredByItems list
 * current, dropping a pair's old record before adding the new one, and CleanItemsNextControlCF
 * clears the deeper levels before a control is reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using DotNetNuke;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Utilities;
using DotNetNuke.UI.WebControls;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Social.Notifications;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using System.Data.SqlClient;
using System.Linq.Expressions;
using EvriRen.Modules.LanraVexNews.CustomFields;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : EvriRen.Modules.LanraVexnews.Library.AdminModuleBase
    {
        #region My Controls Events

        /// <summary>
        /// Handles a change in a cascading dropdown. It acts only when the ID yields two whole
        /// numbers and hfLastSelectedIndexChanged holds that same field number. An empty or "0"
        /// selection clears every dependent dropdown; any other value loads the elements that value
        /// allows into each dependent dropdown and records the link in TriggeredByItems.
        /// </summary>
        protected void ddlSelectedIndexChangedCF(object sender, EventArgs e)
        {
            // Any other sender type makes the handler do nothing, so it can be wired only to
            // dropdowns.
            if (sender is DropDownList)
            {
                DropDownList ddl = (DropDownList)sender;
                if (ddl != null)
                {
                    // These stay 0 if parsing fails, but the guard below then stops the handler,
                    // so 0 is never used as a field or template number.
                    int CustomFieldTypeID = 0; int CustomFieldID = 0;
                    // Control IDs are built as "{template}_{field}_ddlControl" (LoadCustomFields), so
                    // "1_12_ddlControl" gives template 1 and field 12. Empty pieces from doubled
                    // underscores are dropped.
                    string[] name = ddl.ID.Split("_".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    // The && conditions run left to right and stop at the first false, so the
                    // hidden field is read only after both numbers parse. A non-empty value that
                    // is not a whole number makes Convert.ToInt32 throw a FormatException.
                    if (name.Length > 1 && int.TryParse(name[0], out CustomFieldTypeID) && int.TryParse(name[1], out CustomFieldID) &&
                        hfLastSelectedIndexChanged.Value != "" && Convert.ToInt32(hfLastSelectedIndexChanged.Value) == CustomFieldID)
                        if (String.IsNullOrEmpty(ddl.SelectedValue) || ddl.SelectedValue == "0")
                        {
                            // The filter text is built from an int, so it is always a plain
                            // numeric comparison. Each row returned names, in
                            // TriggeredCustomFieldID, one field whose dropdown depends on this
                            // one.
                            System.Data.DataRow[] dr = customFieldsData.Tables[0].Select("TriggerdByCustomFieldID=" + CustomFieldID.ToString());
                            if (dr.Length > 0)
                            {
                                foreach (System.Data.DataRow row in dr)
                                {
                                    // Targets share the source's template number. A missing
                                    // control gives null and is skipped, but a control with that
                                    // ID that is not a DropDownList makes the cast throw.
                                    DropDownList dn = (DropDownList)phCustomFields.FindControl(CustomFieldTypeID + "_" + row["TriggeredCustomFieldID"].ToString() + "_ddlControl");
                                    if (dn != null)
                                    {
                                        //Item triggered
                                        CleanItemsNextControlCF(Convert.ToInt32(row["TriggeredCustomFieldID"]), CustomFieldTypeID, (int)CustomFieldTypeEnum.SelectField);
                                        // The deeper fields were already cleared by the
                                        // CleanItemsNextControlCF call above. This keeps only the
                                        // "0" item if the list has one, so the placeholder
                                        // survives and nothing else can be shown.
                                        if (dn.Items.FindByValue("0") != null)
                                        {
                                            ListItem li = dn.Items.FindByValue("0");
                                            dn.Items.Clear();
                                            dn.Items.Add(li);
                                        }
                                        else
                                        {
                                            // Without a "0" item the list is left with no items at
                                            // all, unlike the refill branch below, which adds a
                                            // "None" item with value "0".
                                            dn.Items.Clear();
                                        }
                                        // The dependent stays disabled until its trigger gets a
                                        // real value again and the refill branch enables it.
                                        dn.Enabled = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The parent value is the chosen element id and the checkbox-values
                            // string is empty. The loop below walks runs of adjacent entries that
                            // share a CustomFieldID, so the order of the returned list decides how
                            // targets are grouped.
                            List<CFMultiElementInfo> cpo = CustomFieldsDB.GetMultiControlsElementsByParent(CustomFieldID, Convert.ToInt32(ddl.SelectedValue), (int)CustomFieldTypeEnum.SelectField, CustomFieldTypeID, "", string.Empty);
                            if (cpo.Any())
                            {
                                // Holds the target's selection from before the refill, so it can
                                // be put back if the same value is still offered.
                                string selectedValue = string.Empty;
                                // The index i is also moved inside the loop, so a whole run of
                                // entries for one field is used in a single pass.
                                for (int i = 0; i < cpo.Count; i++)
                                {
                                    CFMultiElementInfo element = cpo[i];
                                    // A target control that is not found leaves i unmoved, so each
                                    // entry of its run is visited on its own and skipped the same
                                    // way.
                                    DropDownList dn = (DropDownList)phCustomFields.FindControl(CustomFieldTypeID + "_" + element.CustomFieldID + "_ddlControl");
                                    if (dn != null)
                                    {
                                        // Read before Items.Clear, because clearing the items
                                        // loses the selection.
                                        selectedValue = dn.SelectedValue;
                                        //Item triggered
                                        if (dn.Items.FindByValue("0") != null)
                                        {
                                            ListItem li = dn.Items.FindByValue("0");
                                            dn.Items.Clear();
                                            dn.Items.Add(li);
                                        }
                                        else
                                        {
                                            dn.Items.Clear();
                                            // A list that has no "0" item gets a "None" entry with
                                            // value "0", so every refilled list starts with that
                                            // placeholder.
                                            dn.Items.Add(new ListItem("None", "0"));
                                        }
                                        // An entry with FieldElementID 0 leaves the target with
                                        // only its placeholder, disabled, and adds nothing from
                                        // its run.
                                        if(element.FieldElementID == 0)
                                        {
                                            dn.Enabled = false;
                                        }
                                        else
                                        {
                                            dn.Enabled = true;
                                            // Example: with cpo entries for fields 5, 5, 8 and
                                            // i=0, both field-5 entries are added, i rises to 2,
                                            // field 8 stops the run, i steps back to 1, and the
                                            // outer i++ lands on index 2. When a run reaches the
                                            // end of the list, i is already past it and the outer
                                            // loop ends.
                                            for (int j = i; j < cpo.Count; j++)
                                            {
                                                if (element.CustomFieldID != cpo[j].CustomFieldID)
                                                {
                                                    i--;
                                                    break;
                                                }
                                                else
                                                {
                                                    i++;
                                                    dn.Items.Add(new ListItem(cpo[j].Text, cpo[j].FieldElementID.ToString()));
                                                }
                                            }
                                            // The old choice comes back only when the rebuilt list
                                            // still offers that value.
                                            if (dn.Items.FindByValue(selectedValue) != null)
                                            {
                                                dn.SelectedValue = selectedValue;
                                            }
                                        }
                                        // Only the first record for this source and target pair is
                                        // removed; a record with the current choice is then added
                                        // below, so the pair reflects the latest selection.
                                        for (int x = 0; x < TriggeredByItems.Count; x++)
                                        {
                                            if (TriggeredByItems[x].CustomFieldTypeID == (int)CustomFieldTypeEnum.SelectField && TriggeredByItems[x].TriggerdByCustomFieldID == CustomFieldID && TriggeredByItems[x].TriggeredCustomFieldID == element.CustomFieldID)
                                            {
                                                TriggeredByItems.RemoveAt(x);
                                                break;
                                            }
                                        }
                                        // The record holds the source field, its chosen value, the
                                        // target field and the dropdown type. Whether Contains
                                        // sees a duplicate depends on how CFLastTriggerdByList
                                        // defines equality.
                                        CFLastTriggerdByList ctbsl = new CFLastTriggerdByList();
                                        ctbsl.TriggerdByCustomFieldID = CustomFieldID;
                                        ctbsl.TriggerdBySelectedValue = Convert.ToInt32(ddl.SelectedValue);
                                        ctbsl.TriggeredCustomFieldID = element.CustomFieldID;
                                        ctbsl.CustomFieldTypeID = (int)CustomFieldTypeEnum.SelectField;
                                        if (!TriggeredByItems.Contains(ctbsl))
                                        {
                                            TriggeredByItems.Add(ctbsl);
                                        }
                                        // If the target ends up on no value or on "0", the fields
                                        // that depend on it are emptied as well, so nothing
                                        // further down keeps elements for a choice no longer made.
                                        if (String.IsNullOrEmpty(dn.SelectedValue) || dn.SelectedValue == "0")
                                        {
                                            // Rows are looked up for the target's field, not the
                                            // source's, which reaches one level further down the
                                            // chain.
                                            System.Data.DataRow[] dr = customFieldsData.Tables[0].Select("TriggerdByCustomFieldID=" + element.CustomFieldID);
                                            if (dr.Length > 0)
                                            {
                                                foreach (System.Data.DataRow row in dr)
                                                {
                                                    DropDownList dp = (DropDownList)phCustomFields.FindControl(CustomFieldTypeID + "_" + row["TriggeredCustomFieldID"].ToString() + "_ddlControl");
                                                    // Each field one level below the target goes through
                                                    // the same reset as in the empty-selection branch:
                                                    // its own dependents are cleared first, then it
                                                    // keeps only its placeholder.
                                                    if (dp != null)
                                                    {
                                                        //Item triggered
                                                        CleanItemsNextControlCF(Convert.ToInt32(row["TriggeredCustomFieldID"]), CustomFieldTypeID, (int)CustomFieldTypeEnum.SelectField);
                                                        if (dp.Items.FindByValue("0") != null)
                                                        {
                                                            ListItem li = dp.Items.FindByValue("0");
                                                            dp.Items.Clear();
                                                            dp.Items.Add(li);
                                                        }
                                                        else
                                                        {
                                                            dp.Items.Clear();
                                                            // As in the refill above, a list without "0" gets
                                                            // the "None" placeholder here, so it is never left
                                                            // fully empty.
                                                            dp.Items.Add(new ListItem("None", "0"));
                                                        }
                                                        // Disabled until the target above it gets a real
                                                        // value.
                                                        dp.Enabled = false;
                                                        for (int x = 0; x < TriggeredByItems.Count; x++)
                                                        {
                                                            if (TriggeredByItems[x].CustomFieldTypeID == (int)CustomFieldTypeEnum.SelectField && TriggeredByItems[x].TriggerdByCustomFieldID == CustomFieldID && TriggeredByItems[x].TriggeredCustomFieldID == element.CustomFieldID)
                                                            {
                                                                TriggeredByItems.RemoveAt(x);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                            else
                            {
                                //there aren't triggered elements
                                System.Data.DataRow[] dr = customFieldsData.Tables[0].Select("TriggerdByCustomFieldID=" + CustomFieldID.ToString());
                                // Reached when the chosen value allows no elements anywhere. Each
                                // dependent dropdown, and everything below it, is reset and
                                // disabled just as for an empty selection.
                                if (dr.Length > 0)
                                {
                                    foreach (System.Data.DataRow row in dr)
                                    {
                                        DropDownList dn = (DropDownList)phCustomFields.FindControl(CustomFieldTypeID + "_" + row["TriggeredCustomFieldID"].ToString() + "_ddlControl");
                                        if (dn != null)
                                        {
                                            //Item triggered
                                            CleanItemsNextControlCF(Convert.ToInt32(row["TriggeredCustomFieldID"]), CustomFieldTypeID, (int)CustomFieldTypeEnum.SelectField);
                                            // Only the "0" item is kept when present; otherwise
                                            // the list is left empty.
                                            if (dn.Items.FindByValue("0") != null)
                                            {
                                                ListItem li = dn.Items.FindByValue("0");
                                                dn.Items.Clear();
                                                dn.Items.Add(li);
                                            }
                                            else
                                            {
                                                dn.Items.Clear();
                                            }
                                            dn.Enabled = false;
                                        }
                                    }
                                }
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Handles a change in a cascading checkbox list. The checked whole-number values are
        /// joined into a ";" list and sent with parent value 0, each dependent list is rebuilt from
        /// the result, and earlier ticks are kept where the value is still offered. When nothing
        /// valid is checked or nothing matches, the dependent lists and those below them are
        /// cleared and disabled, with their loading elements hidden.
        /// </summary>
        protected void cblSelectedIndexChangedCF(object sender, EventArgs e)
        {
            if (sender is CheckBoxList)
            {
                CheckBoxList cbl = (CheckBoxList)sender;
                if (cbl != null)
                {
                    int CustomFieldTypeID = 0; int CustomFieldID = 0;
                    // IDs here are "{template}_{field}_cbl". Unlike the dropdown handler, there is
                    // no hfLastSelectedIndexChanged check.
                    string[] name = cbl.ID.Split("_".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (name.Length > 1 && int.TryParse(name[0], out CustomFieldTypeID) && int.TryParse(name[1], out CustomFieldID))
                    {
                        // The value of val is never used; TryParse here serves only as a
                        // whole-number test on item values.
                        int val = 0;
                        string selectedValue = "";
                        // Holds strings; the Contains test stops a value from being added twice
                        // when two checked items share it.
                        System.Collections.ArrayList selectsValuesToAdd = new System.Collections.ArrayList();
                        for (int i = 0; i < cbl.Items.Count; i++)
                        {
                            // A checked item whose value is not a whole number is ignored and
                            // never reaches the query.
                            if (cbl.Items[i].Selected && int.TryParse(cbl.Items[i].Value, out val) && !selectsValuesToAdd.Contains(cbl.Items[i].Value))
                            {
                                selectsValuesToAdd.Add(cbl.Items[i].Value);
                                selectedValue += cbl.Items[i].Value + ";";
                            }
                        }
                        if (selectsValuesToAdd.Count > 0)
                        {
                            // Drops the trailing ";": checking items 3 and 7 builds "3;7;" and
                            // sends "3;7".
                            selectedValue = selectedValue.Remove(selectedValue.Length - 1, 1);
                            // Unlike the dropdown call, the parent value is 0 and the choice
                            // travels as the ";" string.
                            List<CFMultiElementInfo> cpo = CustomFieldsDB.GetMultiControlsElementsByParent(CustomFieldID, 0, (int)CustomFieldTypeEnum.Checkbox, CustomFieldTypeID, selectedValue, string.Empty);
                            if (cpo.Any())
                            {
                                // Replaced for each target below, so it only ever holds the ticks
                                // of the list being rebuilt.
                                System.Collections.ArrayList elementsToSelect = new System.Collections.ArrayList();
                                for (int i = 0; i < cpo.Count; i++)
                                {
                                    CFMultiElementInfo element = cpo[i];
                                    // Targets use the "_cbl" suffix with the source's template
                                    // number. A control with that ID that is not a CheckBoxList
                                    // makes the cast throw.
                                    CheckBoxList cbli = (CheckBoxList)phCustomFields.FindControl(CustomFieldTypeID + "_" + element.CustomFieldID + "_cbl");
                                    if (cbli != null)
                                    {
                                        //Save selected Values
                                        elementsToSelect = new System.Collections.ArrayList();
                                        // Only ticked whole-number values are saved; they are
                                        // matched against the new items after the refill.
                                        for (int j = 0; j < cbli.Items.Count; j++)
                                        {
                                            if (cbli.Items[j].Selected && int.TryParse(cbli.Items[j].Value, out val) && !elementsToSelect.Contains(cbli.Items[j].Value))
                                            {
                                                elementsToSelect.Add(cbli.Items[j].Value);
                                            }
                                        }
                                        //Remove selected values
                                        cbli.Items.Clear();
                                        // FieldElementID 0 leaves the target with no items at all
                                        // and disabled.
                                        if (element.FieldElementID == 0)
                                        {
                                            cbli.Enabled = false;
                                            // The loading element is found by
                                            // "{template}_CBLCombo_{field}_" plus the module id. It is
                                            // hidden while the list is disabled and shown again
                                            // when the list is refilled.
                                            HtmlGenericControl divLoading = (HtmlGenericControl)phCustomFields.FindControl(CustomFieldTypeID + "_CBLCombo_" + element.CustomFieldID + "_" + base.ModuleId);
                                            if (divLoading != null)
                                            {
                                                divLoading.Style["display"] = "none";
                                            }
                                        }
                                        else
                                        {
                                            cbli.Enabled = true;
                                            // This walks the entries the same way as the dropdown
                                            // handler: i moves past every entry for this field and
                                            // steps back one at the first entry for another field.
                                            for (int j = i; j < cpo.Count; j++)
                                            {
                                                if (element.CustomFieldID != cpo[j].CustomFieldID)
                                                {
                                                    i--;
                                                    break;
                                                }
                                                else
                                                {
                                                    i++;
                                                    ListItem nCbli = new ListItem();
                                                    // The item text is the element text framed by "[] "
                                                    // and a trailing space. The value is the element id,
                                                    // which is what the saved ticks are compared with.
                                                    nCbli.Text = "[] " + cpo[j].Text + " ";
                                                    nCbli.Value = cpo[j].FieldElementID.ToString();
                                                    // Each item carries the client attribute
                                                    // onClick="return false;".
                                                    nCbli.Attributes.Add("onClick", "return false;");
                                                    cbli.Items.Add(nCbli);
                                                }
                                            }
                                            // A tick is restored only when the rebuilt list still
                                            // has an item with that value. Ticks for elements that
                                            // are no longer allowed are dropped.
                                            if (elementsToSelect.Count > 0)
                                            {
                                                // Iterating as string is valid because only strings
                                                // were added to elementsToSelect.
                                                foreach (string sTS in elementsToSelect)
                                                {
                                                    foreach (ListItem li in cbli.Items)
                                                    {
                                                        if (li.Value == sTS)
                                                        {
                                                            li.Selected = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            HtmlGenericControl divLoading = (HtmlGenericControl)phCustomFields.FindControl(CustomFieldTypeID + "_CBLCombo_" + element.CustomFieldID + "_" + base.ModuleId);
                                            if (divLoading != null)
                                            {
                                                // An empty display value removes the inline "none",
                                                // so the element shows with its normal style.
                                                divLoading.Style["display"] = "";
                                            }
                                        }
                                        for (int x = 0; x < TriggeredByItems.Count; x++)
                                        {
                                            // The type test keeps this removal from touching
                                            // dropdown records for the same pair of fields.
                                            if (TriggeredByItems[x].CustomFieldTypeID == (int)CustomFieldTypeEnum.Checkbox && TriggeredByItems[x].TriggerdByCustomFieldID == CustomFieldID && TriggeredByItems[x].TriggeredCustomFieldID == element.CustomFieldID)
                                            {
                                                TriggeredByItems.RemoveAt(x);
                                                break;
                                            }
                                        }
                                        CFLastTriggerdByList ctbsl = new CFLastTriggerdByList();
                                        ctbsl.TriggerdByCustomFieldID = CustomFieldID;
                                        // Stores the ";" list of checked values rather than a
                                        // single value, since several ticks together drive one
                                        // target.
                                        ctbsl.TriggerdBySelectedValues = selectedValue;
                                        ctbsl.TriggeredCustomFieldID = element.CustomFieldID;
                                        ctbsl.CustomFieldTypeID = (int)CustomFieldTypeEnum.Checkbox;
                                        if (!TriggeredByItems.Contains(ctbsl))
                                        {
                                            TriggeredByItems.Add(ctbsl);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //there aren't triggered elements
                                System.Data.DataRow[] dr = customFieldsData.Tables[0].Select("TriggerdByCustomFieldID=" + CustomFieldID.ToString());
                                // Reached when the checked values allow no elements. Each
                                // dependent list is reset after its own dependents have been
                                // cleared.
                                if (dr.Length > 0)
                                {
                                    foreach (System.Data.DataRow row in dr)
                                    {
                                        CheckBoxList cbli = (CheckBoxList)phCustomFields.FindControl(CustomFieldTypeID + "_" + row["TriggeredCustomFieldID"].ToString() + "_cbl");
                                        if (cbli != null)
                                        {
                                            //Item triggered
                                            CleanItemsNextControlCF(Convert.ToInt32(row["TriggeredCustomFieldID"]), CustomFieldTypeID, (int)CustomFieldTypeEnum.Checkbox);

                                            // The loading element is hidden before the list is
                                            // emptied and disabled, which matches the disabled
                                            // branch above.
                                            HtmlGenericControl divLoading = (HtmlGenericControl)phCustomFields.FindControl(CustomFieldTypeID + "_CBLCombo_" + row["TriggeredCustomFieldID"].ToString() + "_" + base.ModuleId);
                                            if (divLoading != null)
                                            {
                                                divLoading.Style["display"] = "none";
                                            }

                                            cbli.Items.Clear();
                                            cbli.Enabled = false;
                                        }
                                    }
                                }
                            }
                        }
                        else//There are not selected controls after some selection
                        {
                            // Reached when no checked item has a whole-number value, including
                            // after the last tick is removed. Every dependent list and those below
                            // it are reset.
                            System.Data.DataRow[] dr = customFieldsData.Tables[0].Select("TriggerdByCustomFieldID=" + CustomFieldID.ToString());
                            if (dr.Length > 0)
                            {
                                foreach (System.Data.DataRow row in dr)
                                {
                                    // A dependent field with no checkbox list under this ID is
                                    // skipped.
                                    CheckBoxList cbli = (CheckBoxList)phCustomFields.FindControl(CustomFieldTypeID + "_" + row["TriggeredCustomFieldID"].ToString() + "_cbl");
                                    if (cbli != null)
                                    {
                                        //Item triggered
                                        CleanItemsNextControlCF(Convert.ToInt32(row["TriggeredCustomFieldID"]), CustomFieldTypeID, (int)CustomFieldTypeEnum.Checkbox);

                                        HtmlGenericControl divLoading = (HtmlGenericControl)phCustomFields.FindControl(CustomFieldTypeID + "_CBLCombo_" + row["TriggeredCustomFieldID"].ToString() + "_" + base.ModuleId);
                                        if (divLoading != null)
                                        {
                                            divLoading.Style["display"] = "none";
                                        }

                                        cbli.Items.Clear();
                                        cbli.Enabled = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        

        #endregion


        #region Clone Methods

        /// <summary>
        /// Function to Reset DropDownsCF and CheckBoxListsCF
        /// </summary>
        private void CleanItemsNextControlCF(int CustomFieldID, int customFieldTypeID, int CustomFieldTypeTriggered)
        {
            // Each row names a field triggered by CustomFieldID. For each one, the method first
            // recurses into that field, then resets it, so the deepest fields are cleared first.
            // Recursion goes on only through controls that are found, and it ends only if the
            // trigger rows form no loop; a field that leads back to itself would recurse until the
            // stack runs out.
            System.Data.DataRow[] dr = customFieldsData.Tables[0].Select("TriggerdByCustomFieldID=" + CustomFieldID.ToString());
            if (dr.Length > 0)
            {
                foreach (System.Data.DataRow row in dr)
                {
                    // CustomFieldTypeTriggered picks the control kind, and the same kind is passed
                    // down. A dropdown chain therefore never resets checkbox lists, and any other
                    // value matches no case and does nothing.
                    switch (CustomFieldTypeTriggered)
                    {
                        case (int)CustomFieldTypeEnum.SelectField:
                            // Here customFieldTypeID is the first piece of the control ID, the
                            // template number, while CustomFieldTypeTriggered alone decides
                            // between dropdowns and checkbox lists.
                            DropDownList dn = (DropDownList)phCustomFields.FindControl(customFieldTypeID + "_" + row["TriggeredCustomFieldID"].ToString() + "_ddlControl");
                            if (dn != null)
                            {
                                // Recursing before the reset ensures every level below this field
                                // is already cleared when this field is emptied.
                                CleanItemsNextControlCF(Convert.ToInt32(row["TriggeredCustomFieldID"]), customFieldTypeID, (int)CustomFieldTypeEnum.SelectField);
                                // Unlike the refill branches, no "None" item is added here: a list
                                // without "0" is left empty.
                                if (dn.Items.FindByValue("0") != null)
                                {
                                    ListItem li = dn.Items.FindByValue("0");
                                    dn.Items.Clear();
                                    dn.Items.Add(li);
                                    dn.Enabled = false;
                                }
                                else
                                {
                                    dn.Items.Clear();
                                    dn.Enabled = false;
                                }
                                // Drops the record that links CustomFieldID to this field, so
                                // TriggeredByItems no longer lists a cleared field as fed by its
                                // trigger.
                                for (int x = 0; x < TriggeredByItems.Count; x++)
                                {
                                    if (TriggeredByItems[x].CustomFieldTypeID == (int)CustomFieldTypeEnum.SelectField && TriggeredByItems[x].TriggerdByCustomFieldID == CustomFieldID && TriggeredByItems[x].TriggeredCustomFieldID == System.Convert.ToInt32(row["TriggeredCustomFieldID"]))
                                    {
                                        TriggeredByItems.RemoveAt(x);
                                        break;
                                    }
                                }
                            }
                            break;
                        case (int)CustomFieldTypeEnum.Checkbox:
                            CheckBoxList cbl = (CheckBoxList)phCustomFields.FindControl(customFieldTypeID + "_" + row["TriggeredCustomFieldID"].ToString() + "_cbl");
                            if (cbl != null)
                            {
                                CleanItemsNextControlCF(Convert.ToInt32(row["TriggeredCustomFieldID"]), customFieldTypeID, (int)CustomFieldTypeEnum.Checkbox);
                                // The loading element for this field is hidden, in line with the
                                // list being emptied and disabled below.
                                HtmlGenericControl divLoading = (HtmlGenericControl)phCustomFields.FindControl(customFieldTypeID + "_CBLCombo_" + row["TriggeredCustomFieldID"].ToString() + "_" + base.ModuleId);
                                if (divLoading != null)
                                {
                                    divLoading.Style["display"] = "none";
                                }
                                cbl.Items.Clear();
                                cbl.Enabled = false;
                                // The same clean-up as for dropdowns, limited to checkbox records
                                // by the type test.
                                for (int x = 0; x < TriggeredByItems.Count; x++)
                                {
                                    if (TriggeredByItems[x].CustomFieldTypeID == (int)CustomFieldTypeEnum.Checkbox && TriggeredByItems[x].TriggerdByCustomFieldID == CustomFieldID && TriggeredByItems[x].TriggeredCustomFieldID == System.Convert.ToInt32(row["TriggeredCustomFieldID"]))
                                    {
                                        TriggeredByItems.RemoveAt(x);
                                        break;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }

        #endregion
    }
}
