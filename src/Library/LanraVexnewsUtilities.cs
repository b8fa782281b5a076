/*
 * Holds shared string constants for CSS class names, query-string parts, resource keys and list
 * footer actions, plus a byte-backed featured flag and a file reader that returns empty text when
 * the file is missing.
 */
using System.IO;

namespace LanraVexnewsUtilities
{
    public static class CommonCssControlNames
    {
        public const string ResultsTextSpecial = "ResultsTextSpecial";
        public const string ResultsTextSuccess = "ResultsTextSuccess";
        public const string ResultsTextSuccessDark = "ResultsTextSuccessDark";
        public const string EventRegistrationCustomFields = "EventRegistrationCustomFields";
        /// <summary>
        /// Same text as bool.TrueString, so it matches a bool converted with ToString.
        /// </summary>
        public const string BooleanTrue = "True";
        public const string RegisterButton = "Register";
        public const string CommandSeparator = ";";
    }

    /// <summary>Query-string parts that open the attendee list of an event.</summary>
    public static class EditControlNames
    {
        /// <summary>
        /// ArticleID and RecurringID end with "=", so a caller appends the id directly; for
        /// example, "newsid=" + 42 gives "newsid=42".
        /// </summary>
        public const string UserAdmin = "useradmin";
        public const string ArticleID = "newsid=";
        public const string RecurringID = "detailid=";
    }

    /// <summary>
    /// Zero is the default value of the type, so an unset value reads as NotFeatured.
    /// </summary>
    public enum FeaturedStatus : byte
    {
        NotFeatured = 0,
        Featured = 1
    }

    public static class FileHelper
    {
        /// <summary>The file's text, or an empty string when there is no such file.</summary>
        public static string ReadFile(string path)
        {
            // Text is read with ReadAllText's default decoding (UTF-8 unless a byte order mark
            // says otherwise). A file removed between the check and the read still makes the read
            // throw.
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }
    }

    /// <summary>Resource keys of the registration editor's messages.</summary>
    public static class GeneralLocalization
    {
        public const string Security = "Security";
        public const string UserNotRegisteredError = "UserNotRegisteredError";
        public const string EventNotExist = "EventNotExist";
        public const string TypeFirstName = "TypeFirstName";
        public const string TypeLastName = "TypeLastName";
        public const string TypeEmail = "TypeEmail";
        public const string NoOfTixWrong = "NoOfTixWrong";
        public const string NoOfTixExceeded = "NoOfTixExceeded";
        public const string Range = "Range";
        public const string UserDataUpdatedSuccess = "UserDataUpdatedSuccess";
    }

    /// <summary>Values of the event list's footer action list.</summary>
    public static class GridViewFooterActions
    {
        public const string Idle = "Idle";
        public const string Delete = "Delete";
    }
}
