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
namespace EvriRen.Modules.LanraVexNews.CommonHelper
{
    public static class DateTimeHelper
    {
        public static DateTime ConvertDateTimeFromUTC(DateTime value, PortalSettings portalSettings)
        {
            throw new NotImplementedException();
        }
        public static DateTime ConvertDateTimeFromUTC(DateTime value, PortalSettings portalSettings, int? timeZoneOverride)
        {
            throw new NotImplementedException();
        }
        public static DateTime ConvertDateTimeToUTC(DateTime value, PortalSettings portalSettings, int? timeZoneOverride)
        {
            throw new NotImplementedException();
        }
    }
}
