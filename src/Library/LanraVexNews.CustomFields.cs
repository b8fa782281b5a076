using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Scheduling;
namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public enum CFControlType
    {
        Textbox,
        RichTextBox,
        Integer,
        Decimal,
        Currency,
        Email,
        URL,
        Phone,
        Password,
        Date,
        Bit,
        DropDownList,
        RadioButtonList,
        ListBox,
        CheckboxList,
        UploadFileImage,
        TextBox,
        DynamicHTMLTextBox,
        WholeNumber,
        DecimalTextBox,
        MoneyTextBox,
        Url,
        Text,
        RichText,
        DateTimePicker,
        CheckBox,
        DropdownSingle,
        RadioButtonsSingle,
        CheckBoxListMulty,
        FileUpload,
        Label,
        H1,
        H2,
        H3,
        H4,
        H5,
        H6,
        HorizontalRule,
        Sectionhead,
    }
    public static class CFDC
    {
        public const string ControlType = "ControlType";
        public const string FieldID = "FieldID";
        public const string IsRequired = "IsRequired";
        public const string RegEx = "RegEx";
    }
    public class CFLastTriggerdByList
    {
        public int TriggerdByCustomFieldID { get; set; }
        public int TriggerdBySelectedValue { get; set; }
        public string TriggerdBySelectedValues { get; set; }
        public int TriggeredCustomFieldID { get; set; }
        public int CustomFieldTypeID { get; set; }
    }
    public class CFMultiElementInfo
    {
        public int CustomFieldID { get; set; }
        public int FieldElementID { get; set; }
        public string Text { get; set; }
        public bool DefSelected { get; set; }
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
    public class CustomFieldsParentHiddenField
    {
        public int CustomFieldID { get; set; }
        public int SelectedValue { get; set; }
        public string SelectedValues { get; set; }
        public int CustomFieldTypeID { get; set; }
    }
    public enum CustomFieldTypeEnum
    {
        SelectField,
        Checkbox,
    }
    public enum CustomFieldTypes
    {
        MultipleChoice,
        CheckBoxList,
    }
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
    public class Validate
    {
        public Validate(PortalSettings portalSettings, PermissionsController.Permissions permissions, SettingsController.NewsModuleSettings moduleSettings, Control container, DataSet fields, bool flag, string uploadFieldState, int templateId, int userId, string cssClass)
        {
        }
        public bool IsValid { get; set; }
        public string Info { get; set; }
    }
}
