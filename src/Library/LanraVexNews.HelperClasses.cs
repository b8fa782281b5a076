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
namespace EvriRen.Modules.LanraVexNews.HelperClasses
{
    public static class AbaCfVhd
    {
        public const string FieldElementWebserviceID = "FieldElementWebserviceID";
    }
    public static class CustomFieldColNames
    {
        public const string CFParentId = "CFParentId";
        public const string FElement = "FElement";
        public const string SetFocus = "SetFocus";
    }
    public static class FLoc
    {
        public const string ErrorMessage = "ErrorMessage";
        public const string Title = "Title";
    }
    public static class MsLoc
    {
        public const string Selected = "Selected";
        public const string Text = "Text";
    }
}
