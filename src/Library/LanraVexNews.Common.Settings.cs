using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.WebControls;

namespace EvriRen.Modules.LanraVexNews.Common.Settings
{
    public static class CommonSettings
    {
        /// <summary>
        /// Fills the list with the portal's instances of the module (DNN's Modules table), after the
        /// first item when one is given. A filter, when given, is a module id to leave out.
        /// </summary>
        public static void GetNewsModuleInstance(List<ListItem> target, int portalId, object filter, ListItem firstItem)
        {
            if (firstItem != null)
            {
                target.Add(firstItem);
            }
            foreach (DataRow row in DataAccess.ExecuteTable("SELECT ModuleID, ModuleTitle FROM Modules WHERE PortalID = @PortalID ORDER BY ModuleTitle", "@PortalID", portalId).Rows)
            {
                if (filter == null || Convert.ToString(filter) != row["ModuleID"].ToString())
                {
                    target.Add(new ListItem(row["ModuleTitle"].ToString(), row["ModuleID"].ToString()));
                }
            }
        }
    }
}
