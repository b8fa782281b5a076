namespace EvriRen.Modules.LanraVexNews.HelperClasses
{
    /// <summary>Column names of the custom-field element rows.</summary>
    public static class CustomFieldElementColNames
    {
        public const string FieldElementWebserviceID = "FieldElementWebserviceID";
    }

    /// <summary>Column names of the custom-field rows.</summary>
    public static class CustomFieldColNames
    {
        public const string CFParentId = "CFParentId";
        public const string FElement = "FElement";
        public const string SetFocus = "SetFocus";
    }

    /// <summary>Localized column names of the custom-field rows.</summary>
    public static class FLoc
    {
        public const string ErrorMessage = "ErrorMessage";
        public const string Title = "Title";
    }

    /// <summary>Localized column names of the custom-field element rows.</summary>
    public static class MsLoc
    {
        public const string Selected = "Selected";
        public const string Text = "Text";
    }
}
