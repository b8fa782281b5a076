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
namespace EvriRen.Modules.LanraVexNews.Categories
{
    public class Category
    {
        public int CategoryID { get; set; }
        public string CategoryName { get; set; }
        public int Level { get; set; }
    }
    public static class CategoryController
    {
        public static List<Category> CategoriesForControlBindByPermissions(UserInfo userInfo, PortalSettings portalSettings, SettingsController.NewsModuleSettings moduleSettings, PermissionsController.Permissions permissions, string filter)
        {
            throw new NotImplementedException();
        }
        public static void FixCategoryLevels(List<Category> categories)
        {
        }
    }
    public static class NewsDataDB
    {
        public static DataSet GetAuthorMenuScheme(int portalId, int moduleId, bool a, bool b, int c)
        {
            throw new NotImplementedException();
        }
    }
}
