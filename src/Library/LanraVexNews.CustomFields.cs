using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    /// <summary>
    /// Kinds of registration form fields (the FieldTypeWebserviceID of a field). The builder and the
    /// saver name the same kind differently; those names share a value.
    /// </summary>
    public enum CFControlType
    {
        Textbox = 1, TextBox = 1,
        RichTextBox = 2, DynamicHTMLTextBox = 2,
        Integer = 3, WholeNumber = 3,
        Decimal = 4, DecimalTextBox = 4,
        Currency = 5, MoneyTextBox = 5,
        Email = 6,
        URL = 7, Url = 7,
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
        Label = 20, H1 = 21, H2 = 22, H3 = 23, H4 = 24, H5 = 25, H6 = 26, HorizontalRule = 27, Sectionhead = 28
    }

    /// <summary>Column names of the custom-field rows.</summary>
    public static class CFDC
    {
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
        public int? FieldElementId { get; set; }
        public string Text { get; set; }
        public string RText { get; set; }
        public int? Int { get; set; }
        public decimal? Decimal { get; set; }
        public DateTime? DateTime { get; set; }
        public bool? Bit { get; set; }
    }

    public static class CustomFieldsDB
    {
        public static DataSet GetTemplateCustomFieldsLoc(int templateGroupId, string culture)
        {
            throw new NotImplementedException();
        }

        public static List<Field> GetEventRegistrationMultiAndSingleValuesByPosition(int eventRegistrationId, int templateGroupId, bool flag)
        {
            throw new NotImplementedException();
        }

        public static List<CFMultiElementInfo> GetMultiControlsElementsLoc(int customFieldId, string culture)
        {
            throw new NotImplementedException();
        }

        public static List<CFMultiElementInfo> GetMultiControlsElementsByParent(int customFieldId, int parentElementId, int customFieldType, int templateId, string selectedValues, string culture)
        {
            throw new NotImplementedException();
        }

        public static DataSet GetMultiControlsElementsLocEditArticlesWithValue(int eventRegistrationId, int customFieldId)
        {
            throw new NotImplementedException();
        }

        public static DataSet GetMultiControlsElementsLocEditArticlesWithValues(int eventRegistrationId, int customFieldId)
        {
            throw new NotImplementedException();
        }

        public static DataSet GetMultiControlsElementsLocEditArticlesWithValuesByParentElementID(int eventRegistrationId, int customFieldId, int parentElementId)
        {
            throw new NotImplementedException();
        }

        public static DataSet GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDList(int eventRegistrationId, int customFieldId, string parentElementIds)
        {
            throw new NotImplementedException();
        }

        public static DataSet GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDs(int eventRegistrationId, int customFieldId, string parentElementIds)
        {
            throw new NotImplementedException();
        }

        public static string GetEventRegistrationCustomFieldTextValue(int customFieldId, int eventRegistrationId)
        {
            throw new NotImplementedException();
        }

        public static void InsertUpdateEventRegistrationCustomFieldText(int customFieldId, int eventRegistrationId, string value)
        {
        }

        public static void InsertUpdateEventRegistrationCustomFieldRText(int customFieldId, int eventRegistrationId, string value)
        {
        }

        public static void InsertUpdateEventRegistrationCustomFieldInt(int customFieldId, int eventRegistrationId, int value)
        {
        }

        public static void InsertUpdateEventRegistrationCustomFieldDecimal(int customFieldId, int eventRegistrationId, decimal value)
        {
        }

        public static void InsertUpdateEventRegistrationCustomFieldBit(int customFieldId, int eventRegistrationId, bool value)
        {
        }

        public static void InsertUpdateDeleteEventRegistrationCustomFieldDateTime(int customFieldId, int eventRegistrationId, DateTime? value)
        {
        }

        public static void DeleteEventRegistrationCustomFieldArticleValue(int customFieldId, int eventRegistrationId)
        {
        }

        public static void CleanEventRegistrationCustomFieldMultivaluesByArticle(int customFieldId, int eventRegistrationId)
        {
        }

        public static void UpdateEventRegistrationCustomFieldDdlSelectedVal(int fieldElementId, int customFieldId, int eventRegistrationId)
        {
        }

        public static void InsertEventRegistrationCustomFieldDdlSelectedVal(int fieldElementId, int customFieldId, int eventRegistrationId)
        {
        }
    }

    public class Validate
    {
        public Validate(PortalSettings portalSettings, PermissionsController.Permissions permissions, SettingsController.NewsModuleSettings moduleSettings, Control container, DataSet fields, bool flag, string uploadFieldState, int templateId, int userId, string cssClass)
        {
        }

        public bool IsValid { get; set; }
        public string Info { get; set; }
    }
}
