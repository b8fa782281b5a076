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
namespace EvriRen.Modules.LanraVexNews.Social.Providers
{
    public class DataProvider
    {
        public const string FieldGroupId = "FieldGroupId";
        public const string FieldGroupName = "FieldGroupName";
        public const string FieldDisplayName = "FieldDisplayName";
        public const string FieldUserId = "FieldUserId";
    }
}
