/*
 * Reads and writes a registration form's custom fields: the field definitions, the choices of list
 * fields and each registration's answers. CustomFieldsDB queries through DataAccess with named
 * parameters. Cascading lists rest on CFParentId, a ";"-separated list of parent field ids that
 * Ids parses. GetTemplateCustomFieldsLoc derives the trigger columns from it, and ChildElements
 * keeps only the choices whose ParentElementID is among the parent choices. Scalar answers are
 * written one column at a time by SetValue, while list answers are rows in the selections table.
 * Validate finds each posted control by an id built from the template id, the field id and a
 * suffix for its type, and collects HTML error spans.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Portals;
using DotNetNuke.UI.WebControls;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    /// <summary>
    /// Kinds of registration form fields (the FieldTypeWebserviceID of a field). The builder and the
    /// saver name the same kind differently; those names share a value.
    /// </summary>
    public enum CFControlType
    {
        /// <summary>
        /// Paired names are equal, so casting a stored type id matches either name. ToString may
        /// give either name, and a switch can list only one name of each pair.
        /// </summary>
        Textbox = 1, TextBox = 1,
        RichTextBox = 2, DynamicHTMLTextBox = 2,
        Integer = 3, WholeNumber = 3,
        Decimal = 4, DecimalTextBox = 4,
        Currency = 5, MoneyTextBox = 5,
        Email = 6,
        URL = 7, Url = 7,
        /// <summary>
        /// Text is equal to Phone (8), not to Textbox (1).
        /// </summary>
        Phone = 8, Text = 8,
        Password = 9,
        Date = 10, DateTimePicker = 10,
        Bit = 11, CheckBox = 11,
        DropDownList = 12, DropdownSingle = 12,
        RadioButtonList = 13, RadioButtonsSingle = 13,
        ListBox = 14,
        CheckboxList = 15, CheckBoxListMulty = 15,
        UploadFileImage = 16, FileUpload = 16,
        RichText = 17,
        /// <summary>
        /// No value is defined for 18 or 19. Validate sends these layout types to its default
        /// branch. Where no "cntrl" text box exists, the answer is null and the field never fails.
        /// </summary>
        Label = 20, H1 = 21, H2 = 22, H3 = 23, H4 = 24, H5 = 25, H6 = 26, HorizontalRule = 27, Sectionhead = 28
    }

    /// <summary>Column names of the custom-field rows.</summary>
    public static class CFDC
    {
        /// <summary>
        /// These strings must match the column names of the rows returned by
        /// GetTemplateCustomFieldsLoc.
        /// </summary>
        public const string ControlType = "FieldTypeWebserviceID";
        public const string FieldID = "FieldWebserviceID";
        public const string IsRequired = "IsRequired";
        public const string RegEx = "RegEx";
    }

    /// <summary>The field and value that last changed a cascading list, and the field it narrows.</summary>
    public class CFLastTriggerdByList
    {
        public int TriggerdByCustomFieldID { get; set; }
        public int TriggerdBySelectedValue { get; set; }
        public string TriggerdBySelectedValues { get; set; }
        public int TriggeredCustomFieldID { get; set; }
        public int CustomFieldTypeID { get; set; }
    }

    /// <summary>One choice of a list field.</summary>
    public class CFMultiElementInfo
    {
        public int CustomFieldID { get; set; }
        public int FieldElementID { get; set; }
        public string Text { get; set; }
        public bool DefSelected { get; set; }
    }

    /// <summary>A list field whose choices depend on a parent field, with the parent's current choice.</summary>
    public class CustomFieldsParentHiddenField
    {
        public int CustomFieldID { get; set; }
        public int SelectedValue { get; set; }
        public string SelectedValues { get; set; }
        public int CustomFieldTypeID { get; set; }
    }

    /// <summary>
    /// The values match CFControlType's DropDownList (12) and CheckboxList (15).
    /// </summary>
    public enum CustomFieldTypeEnum
    {
        SelectField = 12,
        Checkbox = 15
    }

    public enum CustomFieldTypes
    {
        MultipleChoice = 12,
        CheckBoxList = 15
    }

    /// <summary>A stored answer of a registration's form field.</summary>
    public class Field
    {
        public int CustomFieldID { get; set; }
        public int EventRegistrationID { get; set; }
        /// <summary>
        /// This is null on entries built from stored values. It is set only on entries for chosen
        /// choices, which leave every value member null.
        /// </summary>
        public int? FieldElementId { get; set; }
        public string Text { get; set; }
        public string RText { get; set; }
        public int? Int { get; set; }
        public decimal? Decimal { get; set; }
        public DateTime? DateTime { get; set; }
        public bool? Bit { get; set; }
    }

    /// <summary>
    /// A template's registration form fields, their choices and each registration's answers (Schema.sql:
    /// CustomFields, CustomFieldElements, EventRegistrationCustomFieldValues and ...Selections). A field whose
    /// ParentFieldWebserviceID names other fields (";"-separated) offers only the choices whose
    /// ParentElementID is the parent's chosen choice.
    /// </summary>
    public static class CustomFieldsDB
    {
        /// <summary>
        /// The template's fields in their order, with CFParentId (the parent fields), and for the cascade
        /// handlers TriggerdByCustomFieldID (the last parent, the one that narrows the field) and
        /// TriggeredCustomFieldID (the field itself).
        /// </summary>
        public static DataSet GetTemplateCustomFieldsLoc(int templateGroupId, string culture)
        {
            // IFNULL makes CFParentId '' rather than DBNull when a field has no parents, so Ids
            // returns none for it. Position ties are ordered by field id.
            DataSet set = DataAccess.ExecuteDataSet("SELECT f.*, IFNULL(f.ParentFieldWebserviceID, '') AS CFParentId FROM CustomFields f WHERE f.TemplateID = @TemplateID " +
                "ORDER BY f.Position, f.FieldWebserviceID", "@TemplateID", templateGroupId);
            DataTable fields = set.Tables[0];
            // The two columns exist only on the returned table and are filled fresh on every call.
            fields.Columns.Add("TriggerdByCustomFieldID", typeof(int));
            fields.Columns.Add("TriggeredCustomFieldID", typeof(int));
            foreach (DataRow field in fields.Rows)
            {
                int[] parents = Ids(field["CFParentId"].ToString());
                // For a CFParentId of "4;7;", TriggerdByCustomFieldID is 7. A field without
                // parents gets DBNull.
                field["TriggerdByCustomFieldID"] = parents.Length == 0 ? (object)DBNull.Value : parents[parents.Length - 1];
                field["TriggeredCustomFieldID"] = Convert.ToInt32(field[CFDC.FieldID]);
            }
            return set;
        }

        /// <summary>
        /// A registration's answers to the template's fields: one entry per value, and one per chosen
        /// choice (FieldElementId). With byPosition, each field narrowed by parents also gets an entry per
        /// choice of each parent, whose EventRegistrationID is that parent's position (0 for the first).
        /// </summary>
        public static List<Field> GetEventRegistrationMultiAndSingleValuesByPosition(int eventRegistrationId, int templateGroupId, bool byPosition)
        {
            List<Field> fields = new List<Field>();
            // The join on CustomFields keeps only the answers to this template's fields. Each
            // value row gives one entry.
            foreach (DataRow row in DataAccess.ExecuteTable("SELECT v.* FROM EventRegistrationCustomFieldValues v JOIN CustomFields f ON f.FieldWebserviceID = v.FieldWebserviceID " +
                "WHERE v.EventRegistrationID = @Reg AND f.TemplateID = @TemplateID", "@Reg", eventRegistrationId, "@TemplateID", templateGroupId).Rows)
            {
                fields.Add(new Field
                {
                    CustomFieldID = Convert.ToInt32(row["FieldWebserviceID"]),
                    EventRegistrationID = eventRegistrationId,
                    Text = row["Text"] as string,
                    RText = row["RText"] as string,
                    Int = row["IntValue"] is DBNull ? (int?)null : Convert.ToInt32(row["IntValue"]),
                    Decimal = row["DecimalValue"] is DBNull ? (decimal?)null : Convert.ToDecimal(row["DecimalValue"]),
                    DateTime = row["DateTimeValue"] is DBNull ? (DateTime?)null : Convert.ToDateTime(row["DateTimeValue"]),
                    Bit = row["BitValue"] is DBNull ? (bool?)null : Convert.ToBoolean(row["BitValue"])
                });
            }
            // The chosen choices are kept as a table because the byPosition pass filters it again
            // with Select. They are ordered by choice id.
            DataTable chosen = DataAccess.ExecuteTable("SELECT s.FieldWebserviceID, s.FieldElementWebserviceID FROM EventRegistrationCustomFieldSelections s " +
                "JOIN CustomFields f ON f.FieldWebserviceID = s.FieldWebserviceID WHERE s.EventRegistrationID = @Reg AND f.TemplateID = @TemplateID ORDER BY s.FieldElementWebserviceID",
                "@Reg", eventRegistrationId, "@TemplateID", templateGroupId);
            foreach (DataRow row in chosen.Rows)
            {
                // row[0] and row[1] depend on the column order of the SELECT above.
                fields.Add(new Field { CustomFieldID = Convert.ToInt32(row[0]), EventRegistrationID = eventRegistrationId, FieldElementId = Convert.ToInt32(row[1]) });
            }
            if (byPosition)
            {
                // This runs a second query, for the template's fields, with an empty culture.
                foreach (DataRow child in GetTemplateCustomFieldsLoc(templateGroupId, string.Empty).Tables[0].Rows)
                {
                    int[] parents = Ids(child["CFParentId"].ToString());
                    for (int position = 0; position < parents.Length; position++)
                    {
                        // For a field with parents "4;7", each choice of field 4 adds an entry
                        // with EventRegistrationID 0, and each choice of field 7 one with 1. In
                        // these entries EventRegistrationID holds a position, not a registration.
                        foreach (DataRow row in chosen.Select("FieldWebserviceID = " + parents[position]))
                        {
                            fields.Add(new Field { CustomFieldID = Convert.ToInt32(child[CFDC.FieldID]), EventRegistrationID = position, FieldElementId = Convert.ToInt32(row[1]) });
                        }
                    }
                }
            }
            return fields;
        }

        public static List<CFMultiElementInfo> GetMultiControlsElementsLoc(int customFieldId, string culture)
        {
            // Element reads the DefSelected column, so SELECT * must return it.
            return DataAccess.ExecuteTable("SELECT * FROM CustomFieldElements WHERE FieldWebserviceID = @Field ORDER BY Position, FieldElementWebserviceID", "@Field", customFieldId)
                .Rows.Cast<DataRow>().Select(Element).ToList();
        }

        /// <summary>
        /// The choices that the parent field's choice (a drop-down's parentElementId, or a check box list's
        /// ";"-separated selectedValues) opens in each field of the type that it narrows in the template,
        /// grouped by field; a field left without choices gets one entry with FieldElementID 0.
        /// </summary>
        public static List<CFMultiElementInfo> GetMultiControlsElementsByParent(int customFieldId, int parentElementId, int customFieldType, int templateId, string selectedValues, string culture)
        {
            // A non-empty selectedValues wins over parentElementId. "3;5" gives the parent choices
            // 3 and 5, and an empty string gives only parentElementId.
            int[] parentChoices = string.IsNullOrEmpty(selectedValues) ? new[] { parentElementId } : Ids(selectedValues);
            List<CFMultiElementInfo> elements = new List<CFMultiElementInfo>();
            foreach (DataRow child in GetTemplateCustomFieldsLoc(templateId, culture).Tables[0].Rows)
            {
                // A field is skipped when its type differs from customFieldType or when
                // customFieldId is not among its parents.
                if (Convert.ToInt32(child[CFDC.ControlType]) != customFieldType || !Ids(child["CFParentId"].ToString()).Contains(customFieldId))
                {
                    continue;
                }
                int childId = Convert.ToInt32(child[CFDC.FieldID]);
                // Registration 0 is passed only because ChildElements needs one; the Selected
                // column it computes is not read here.
                List<CFMultiElementInfo> choices = ChildElements(0, childId, parentChoices).Tables[0].Rows.Cast<DataRow>()
                    .Select(r => new CFMultiElementInfo { CustomFieldID = childId, FieldElementID = Convert.ToInt32(r["FieldElementWebserviceID"]), Text = r["Text"].ToString() }).ToList();
                // The placeholder keeps FieldElementID at 0 and its text empty, so a field emptied
                // by the parent's choice still appears in the result.
                elements.AddRange(choices.Count > 0 ? choices : new List<CFMultiElementInfo> { new CFMultiElementInfo { CustomFieldID = childId, Text = string.Empty } });
            }
            return elements;
        }

        /// <summary>A list field's choices (FieldElementWebserviceID, Text) with Selected set for those the registration chose.</summary>
        public static DataSet GetMultiControlsElementsLocEditArticlesWithValue(int eventRegistrationId, int customFieldId)
        {
            // The LEFT JOIN keeps every choice of the field. Selected is 1 only where this
            // registration has a selection row for it.
            return DataAccess.ExecuteDataSet(ElementsSql, "@Reg", eventRegistrationId, "@Field", customFieldId);
        }

        public static DataSet GetMultiControlsElementsLocEditArticlesWithValues(int eventRegistrationId, int customFieldId)
        {
            return GetMultiControlsElementsLocEditArticlesWithValue(eventRegistrationId, customFieldId);
        }

        /// <summary>The choices of a narrowed field that the parent's choice opens.</summary>
        public static DataSet GetMultiControlsElementsLocEditArticlesWithValuesByParentElementID(int eventRegistrationId, int customFieldId, int parentElementId)
        {
            // This wraps the single parent choice in an array so it can share ChildElements.
            return ChildElements(eventRegistrationId, customFieldId, new[] { parentElementId });
        }

        /// <summary>The choices of a narrowed field that any of the parents' choices (";"-separated) opens.</summary>
        public static DataSet GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDList(int eventRegistrationId, int customFieldId, string parentElementIds)
        {
            return ChildElements(eventRegistrationId, customFieldId, Ids(parentElementIds));
        }

        public static DataSet GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDs(int eventRegistrationId, int customFieldId, string parentElementIds)
        {
            return ChildElements(eventRegistrationId, customFieldId, Ids(parentElementIds));
        }

        public static string GetEventRegistrationCustomFieldTextValue(int customFieldId, int eventRegistrationId)
        {
            // The `as` cast gives null both when no row exists and when Text is DBNull.
            return DataAccess.ExecuteScalar("SELECT Text FROM EventRegistrationCustomFieldValues WHERE FieldWebserviceID = @Field AND EventRegistrationID = @Reg",
                "@Field", customFieldId, "@Reg", eventRegistrationId) as string;
        }

        public static void InsertUpdateEventRegistrationCustomFieldText(int customFieldId, int eventRegistrationId, string value)
        {
            SetValue("Text", customFieldId, eventRegistrationId, value);
        }

        public static void InsertUpdateEventRegistrationCustomFieldRText(int customFieldId, int eventRegistrationId, string value)
        {
            SetValue("RText", customFieldId, eventRegistrationId, value);
        }

        public static void InsertUpdateEventRegistrationCustomFieldInt(int customFieldId, int eventRegistrationId, int value)
        {
            SetValue("IntValue", customFieldId, eventRegistrationId, value);
        }

        public static void InsertUpdateEventRegistrationCustomFieldDecimal(int customFieldId, int eventRegistrationId, decimal value)
        {
            SetValue("DecimalValue", customFieldId, eventRegistrationId, value);
        }

        public static void InsertUpdateEventRegistrationCustomFieldBit(int customFieldId, int eventRegistrationId, bool value)
        {
            SetValue("BitValue", customFieldId, eventRegistrationId, value);
        }

        /// <summary>Stores the date, or removes the answer when there is none.</summary>
        public static void InsertUpdateDeleteEventRegistrationCustomFieldDateTime(int customFieldId, int eventRegistrationId, DateTime? value)
        {
            // A null date deletes the whole value row of the field and registration, not only its
            // date.
            if (value.HasValue)
            {
                SetValue("DateTimeValue", customFieldId, eventRegistrationId, value.Value);
            }
            else
            {
                DeleteEventRegistrationCustomFieldArticleValue(customFieldId, eventRegistrationId);
            }
        }

        public static void DeleteEventRegistrationCustomFieldArticleValue(int customFieldId, int eventRegistrationId)
        {
            // The whole row goes, so any other column stored for the field and registration is
            // lost too.
            DataAccess.ExecuteNonQuery("DELETE FROM EventRegistrationCustomFieldValues WHERE FieldWebserviceID = @Field AND EventRegistrationID = @Reg", "@Field", customFieldId, "@Reg", eventRegistrationId);
        }

        /// <summary>Removes the choices a registration made in a list field.</summary>
        public static void CleanEventRegistrationCustomFieldMultivaluesByArticle(int customFieldId, int eventRegistrationId)
        {
            DataAccess.ExecuteNonQuery("DELETE FROM EventRegistrationCustomFieldSelections WHERE FieldWebserviceID = @Field AND EventRegistrationID = @Reg", "@Field", customFieldId, "@Reg", eventRegistrationId);
        }

        /// <summary>Makes the choice the field's only one (a value that is none of the field's choices leaves none).</summary>
        public static void UpdateEventRegistrationCustomFieldDdlSelectedVal(int fieldElementId, int customFieldId, int eventRegistrationId)
        {
            // Clearing first is what leaves the new choice as the only one.
            CleanEventRegistrationCustomFieldMultivaluesByArticle(customFieldId, eventRegistrationId);
            InsertEventRegistrationCustomFieldDdlSelectedVal(fieldElementId, customFieldId, eventRegistrationId);
        }

        /// <summary>Adds a choice of the field to the registration's choices.</summary>
        public static void InsertEventRegistrationCustomFieldDdlSelectedVal(int fieldElementId, int customFieldId, int eventRegistrationId)
        {
            // The INSERT copies a row only when the choice belongs to the field, so a mismatched
            // pair inserts nothing. OR IGNORE drops a row that breaks a table constraint instead
            // of failing.
            DataAccess.ExecuteNonQuery("INSERT OR IGNORE INTO EventRegistrationCustomFieldSelections (EventRegistrationID, FieldWebserviceID, FieldElementWebserviceID) " +
                "SELECT @Reg, FieldWebserviceID, FieldElementWebserviceID FROM CustomFieldElements WHERE FieldElementWebserviceID = @Element AND FieldWebserviceID = @Field",
                "@Reg", eventRegistrationId, "@Element", fieldElementId, "@Field", customFieldId);
        }

        /// <summary>
        /// ParentElementID is returned so callers can see which parent choice opens each choice.
        /// </summary>
        private const string ElementsSql = "SELECT e.FieldElementWebserviceID, e.Text, e.ParentElementID, CASE WHEN s.FieldElementWebserviceID IS NULL THEN 0 ELSE 1 END AS Selected " +
            "FROM CustomFieldElements e LEFT JOIN EventRegistrationCustomFieldSelections s ON s.FieldElementWebserviceID = e.FieldElementWebserviceID AND s.EventRegistrationID = @Reg " +
            "WHERE e.FieldWebserviceID = @Field";

        private static DataSet ChildElements(int eventRegistrationId, int customFieldId, int[] parentElementIds)
        {
            // Names and values alternate in the list, which is the form DataAccess receives them
            // in.
            List<object> parameters = new List<object> { "@Reg", eventRegistrationId, "@Field", customFieldId };
            for (int i = 0; i < parentElementIds.Length; i++)
            {
                // For the ids 3 and 5 this adds @P0=3 and @P1=5, and the clause below becomes IN
                // (@P0, @P1).
                parameters.AddRange(new object[] { "@P" + i, parentElementIds[i] });
            }
            // With no ids, DefaultIfEmpty gives "IN (NULL)", which matches no row. An empty parent
            // list therefore returns no choices rather than invalid SQL.
            return DataAccess.ExecuteDataSet(ElementsSql + " AND e.ParentElementID IN (" + string.Join(", ", parentElementIds.Select((id, i) => "@P" + i).DefaultIfEmpty("NULL")) + ") " +
                "ORDER BY e.Position, e.FieldElementWebserviceID", parameters.ToArray());
        }

        private static void SetValue(string column, int customFieldId, int eventRegistrationId, object value)
        {
            // The column name is joined into the SQL text; every caller passes one of the fixed
            // names in this class. On a unique-key conflict, OR REPLACE deletes the old row and
            // inserts a new one, so value columns not named here take their defaults.
            DataAccess.ExecuteNonQuery("INSERT OR REPLACE INTO EventRegistrationCustomFieldValues (EventRegistrationID, FieldWebserviceID, " + column + ") VALUES (@Reg, @Field, @Value)",
                "@Reg", eventRegistrationId, "@Field", customFieldId, "@Value", value);
        }

        private static CFMultiElementInfo Element(DataRow row)
        {
            return new CFMultiElementInfo
            {
                CustomFieldID = Convert.ToInt32(row["FieldWebserviceID"]),
                FieldElementID = Convert.ToInt32(row["FieldElementWebserviceID"]),
                Text = row["Text"].ToString(),
                DefSelected = Convert.ToBoolean(row["DefSelected"])
            };
        }

        /// <summary>The numbers of a ";"-separated list ("7;9;" gives 7 and 9).</summary>
        internal static int[] Ids(string list)
        {
            int id;
            // Pieces that are not numbers are dropped: "7;x;9" gives 7 and 9, and null gives an
            // empty array.
            return (list ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(s => int.TryParse(s, out id)).Select(int.Parse).ToArray();
        }
    }

    /// <summary>
    /// Checks a registration form's answers as posted: a required field must be answered (a file kept
    /// from before counts, see the upload state "|40;41;"), and a number, decimal or date field must
    /// hold one. Info lists the error message of each field that fails.
    /// </summary>
    public class Validate
    {
        public Validate(PortalSettings portalSettings, PermissionsController.Permissions permissions, SettingsController.NewsModuleSettings moduleSettings, Control container, DataSet fields, bool flag, string uploadFieldState, int templateId, int userId, string cssClass)
        {
            List<string> errors = new List<string>();
            // A DataSet with no tables has no fields to check, so it passes.
            foreach (DataRow field in fields.Tables.Count == 0 ? new DataRow[0] : fields.Tables[0].Rows.Cast<DataRow>().ToArray())
            {
                CFControlType type = (CFControlType)Convert.ToInt32(field[CFDC.ControlType]);
                // For template 3 and field 12 the id prefix is "3_12_". The upload state "|40;41;"
                // becomes ";40;41;", so field 41 matches ";41;" while field 4 does not.
                string answer = Answer(type, container, templateId + "_" + field[CFDC.FieldID] + "_",
                    (uploadFieldState ?? string.Empty).Replace("|", ";").Contains(";" + field[CFDC.FieldID] + ";"));
                // An empty answer skips the format checks. Decimals and dates are parsed in the
                // current culture, so "1,5" is a valid decimal under a comma-decimal culture.
                bool wrongFormat = !string.IsNullOrEmpty(answer) && (
                    (type == CFControlType.Integer && !int.TryParse(answer, out _)) ||
                    (type == CFControlType.Decimal && !decimal.TryParse(answer, NumberStyles.Any, CultureInfo.CurrentCulture, out _)) ||
                    (type == CFControlType.Date && !DateTime.TryParse(answer, out _)));
                // A null answer, meaning the form has no such control, never fails the required
                // check, since only "" is compared.
                if (wrongFormat || (answer == string.Empty && Convert.ToBoolean(field[CFDC.IsRequired])))
                {
                    string message = field[HelperClasses.FLoc.ErrorMessage].ToString();
                    // The message is HTML-encoded. The field's Title is used when ErrorMessage is
                    // empty.
                    errors.Add("<span class=\"" + cssClass + "\">" + HttpUtility.HtmlEncode(message.Length > 0 ? message : field[HelperClasses.FLoc.Title].ToString()) + "</span>");
                }
            }
            IsValid = errors.Count == 0;
            // Info is empty when every field passes.
            Info = string.Join("<br />", errors);
        }

        public bool IsValid { get; set; }
        public string Info { get; set; }

        /// <summary>The field's posted answer ("" for none), or null when the form has no input for it.</summary>
        private static string Answer(CFControlType type, Control container, string id, bool keptFile)
        {
            switch (type)
            {
                case CFControlType.RichTextBox:
                    DNNRichTextEditControl rich = container.FindControl(id + "cntrlRich") as DNNRichTextEditControl;
                    return rich == null ? null : Convert.ToString(rich.Value).Trim();
                case CFControlType.Date:
                    TextBox date = container.FindControl(id + "dtDate") as TextBox;
                    return date == null ? null : date.Text.Trim();
                case CFControlType.Bit:
                    CheckBox bit = container.FindControl(id + "cbBit") as CheckBox;
                    // An unticked box answers "", so a required check box must be ticked.
                    return bit == null ? null : bit.Checked ? bool.TrueString : string.Empty;
                case CFControlType.DropDownList:
                    DropDownList list = container.FindControl(id + "ddlControl") as DropDownList;
                    // The value "-1" is treated as no choice.
                    return list == null ? null : list.SelectedValue == "-1" ? string.Empty : list.SelectedValue;
                case CFControlType.RadioButtonList:
                case CFControlType.CheckboxList:
                    // rblRadio is looked up first and cbl second. Selected values are joined as
                    // "3;5", and no selection gives "".
                    ListControl choices = (container.FindControl(id + "rblRadio") ?? container.FindControl(id + "cbl")) as ListControl;
                    return choices == null ? null : string.Join(";", choices.Items.Cast<ListItem>().Where(i => i.Selected).Select(i => i.Value));
                case CFControlType.UploadFileImage:
                    FileUpload upload = container.FindControl(id + "btnUpload") as FileUpload;
                    // A file counts as an answer when one is posted now or one was kept from
                    // before.
                    return upload == null ? null : upload.HasFile || keptFile ? bool.TrueString : string.Empty;
                default:
                    // This branch covers every other type, Textbox, Integer, Decimal, Email and
                    // Phone among them, through the "cntrl" text box.
                    TextBox text = container.FindControl(id + "cntrl") as TextBox;
                    return text == null ? null : text.Text.Trim();
            }
        }
    }
}
