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
namespace LanraVexnewsUtilities
{
    public static class CommonCssControlNames
    {
        public const string ResultsTextSpecial = "ResultsTextSpecial";
        public const string ResultsTextSuccess = "ResultsTextSuccess";
        public const string ResultsTextSuccessDark = "ResultsTextSuccessDark";
        public const string EventRegistrationCustomFields = "EventRegistrationCustomFields";
        public const string BooleanTrue = "BooleanTrue";
        public const string RegisterButton = "RegisterButton";
        public const string CommandSeparator = "CommandSeparator";
    }
    public static class EditControlNames
    {
        public const string UserAdmin = "UserAdmin";
        public const string ArticleID = "ArticleID";
        public const string RecurringID = "RecurringID";
    }
    public enum FeaturedStatus
    {
        NotFeatured,
        Featured,
    }
    public static class FileHelper
    {
        public static string ReadFile(string path)
        {
            throw new NotImplementedException();
        }
    }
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
    public static class GridViewFooterActions
    {
        public const string Idle = "Idle";
        public const string Delete = "Delete";
    }
}
