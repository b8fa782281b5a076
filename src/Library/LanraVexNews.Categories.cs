/*
 * Builds two lookups for the news module: the portal's categories as a depth-ordered tree, and a
 * menu of authors grouped by portal role. CategoryController loads every category, orders them
 * depth-first from the roots and records each one's depth. It then keeps only the categories the
 * user may edit that also match the filter, and FixCategoryLevels can rebase their depths
 * afterwards. NewsDataDB combines an author query with a role-membership query into a single-table
 * DataSet: ungrouped authors first, then each role's header row followed by its authors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexnews.Library;

namespace EvriRen.Modules.LanraVexNews.Categories
{
    public class Category
    {
        public int CategoryID { get; set; }
        public int? ParentCategoryID { get; set; }
        public string CategoryName { get; set; }
        public int Level { get; set; }
    }

    public static class CategoryController
    {
        /// <summary>
        /// The portal's categories in tree order, each with its depth: all of them for a user who
        /// may see every category, otherwise the ones the user may edit. A filter, when given, keeps
        /// the categories whose name contains it.
        /// </summary>
        public static List<Category> CategoriesForControlBindByPermissions(UserInfo userInfo, PortalSettings portalSettings, SettingsController.NewsModuleSettings moduleSettings, PermissionsController.Permissions permissions, string filter)
        {
            // Super users and portal administrators get the same broad flag as the
            // ShowAllCategories and AddArticleToAll permissions; GetEditCategories receives that
            // flag with the current UTC time.
            bool isAdmin = userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName);
            HashSet<int> allowed = new HashSet<int>(PermissionsDB.GetEditCategories(portalSettings.PortalId, moduleSettings.ModuleID, userInfo.UserID,
                isAdmin || permissions.ShowAllCategories || permissions.AddArticleToAll, DateTime.UtcNow).Cast<int>());
            // A DBNull parent becomes null, so AddChildren treats that category as a root.
            List<Category> all = DataAccess.GetAllCategoriesByPortalAndSortByParent(portalSettings.PortalId).Tables[0].Rows.Cast<DataRow>().Select(r => new Category
            {
                CategoryID = Convert.ToInt32(r["CategoryID"]),
                ParentCategoryID = r["ParentCategoryID"] is DBNull ? (int?)null : Convert.ToInt32(r["ParentCategoryID"]),
                CategoryName = r["CategoryName"].ToString()
            }).ToList();
            List<Category> ordered = new List<Category>();
            // The tree is built from all categories before filtering, so a kept category keeps its
            // depth in the full tree even when its parent is dropped. Example: if only level-2
            // categories survive, they still report Level 2.
            AddChildren(all, null, 0, ordered);
            // The name match ignores case, so the filter "new" keeps "News"; a null or empty
            // filter keeps every allowed category.
            return ordered.Where(c => allowed.Contains(c.CategoryID) && (string.IsNullOrEmpty(filter) || c.CategoryName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
        }

        /// <summary>Shifts the depths so the shallowest category of the list is at level 0.</summary>
        public static void FixCategoryLevels(List<Category> categories)
        {
            // Min throws on an empty sequence, so an empty list is left as it is.
            if (categories.Count == 0)
            {
                return;
            }
            // Example: levels 2, 3, 2 become 0, 1, 0.
            int top = categories.Min(c => c.Level);
            categories.ForEach(c => c.Level -= top);
        }

        private static void AddChildren(List<Category> all, int? parentId, int level, List<Category> ordered)
        {
            // At the top call, roots are categories whose parent is null, 0 or -1. Each category's
            // children follow it directly, in query order. A category whose parent is not in the
            // list is never reached, so it never appears in the result.
            foreach (Category category in all.Where(c => c.ParentCategoryID == parentId || (parentId == null && (c.ParentCategoryID == 0 || c.ParentCategoryID == -1))))
            {
                category.Level = level;
                ordered.Add(category);
                AddChildren(all, category.CategoryID, level + 1, ordered);
            }
        }
    }

    public static class NewsDataDB
    {
        /// <summary>
        /// The portal's authors (users who wrote an article) for the author/group filter: first the
        /// authors in no group, then each group (a portal role holding authors) followed by its
        /// authors (each author once, under the first of their groups). Group rows carry GroupId and
        /// GroupName, author rows UserId and DisplayName.
        /// </summary>
        public static DataSet GetAuthorMenuScheme(int portalId, int moduleId, bool includeEmptyGroups, bool includeGroups, int groupId)
        {
            DataTable authors = DataAccess.ExecuteTable(
                "SELECT DISTINCT u.UserID, u.DisplayName FROM Users u JOIN Articles a ON a.UserID = u.UserID WHERE a.PortalID = @PortalID ORDER BY u.DisplayName", "@PortalID", portalId);
            DataTable memberships = DataAccess.ExecuteTable(
                "SELECT r.RoleID, r.RoleName, ur.UserID FROM Roles r JOIN UserRoles ur ON ur.RoleID = r.RoleID WHERE r.PortalID = @PortalID AND (@GroupID < 0 OR r.RoleID = @GroupID) ORDER BY r.RoleName",
                "@PortalID", portalId, "@GroupID", groupId);
            DataTable scheme = new DataTable("AuthorMenuScheme");
            scheme.Columns.Add(Social.Providers.DataProvider.FieldGroupId);
            scheme.Columns.Add(Social.Providers.DataProvider.FieldGroupName);
            scheme.Columns.Add(Social.Providers.DataProvider.FieldUserId);
            scheme.Columns.Add(Social.Providers.DataProvider.FieldDisplayName);
            Dictionary<int, string> names = authors.Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt32(r["UserID"]), r => r["DisplayName"].ToString());
            // With groups on, this holds every author who belongs to any listed role; otherwise it
            // is empty, so all authors go to the ungrouped section. A groupId below 0 lists all
            // roles, otherwise only that role.
            HashSet<int> grouped = new HashSet<int>(includeGroups ? memberships.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["UserID"])).Where(names.ContainsKey) : new int[0]);
            foreach (KeyValuePair<int, string> author in names.Where(n => !grouped.Contains(n.Key)))
            {
                scheme.Rows.Add(string.Empty, string.Empty, author.Key, author.Value);
            }
            if (includeGroups)
            {
                foreach (IGrouping<int, DataRow> role in memberships.Rows.Cast<DataRow>().GroupBy(r => Convert.ToInt32(r["RoleID"])))
                {
                    // Remove returns true only the first time an id is removed. So an author in
                    // roles "A" and "B" is listed only under "A", the first in RoleName order. A
                    // later role whose authors were all already listed counts as empty.
                    List<int> members = role.Select(r => Convert.ToInt32(r["UserID"])).Where(u => names.ContainsKey(u) && grouped.Remove(u)).ToList();
                    if (members.Count == 0 && !includeEmptyGroups)
                    {
                        continue;
                    }
                    // Header rows carry only the group id and name; author rows fill only the user
                    // columns.
                    scheme.Rows.Add(role.Key, role.First()["RoleName"], string.Empty, string.Empty);
                    members.ForEach(m => scheme.Rows.Add(string.Empty, string.Empty, m, names[m]));
                }
            }
            DataSet set = new DataSet();
            set.Tables.Add(scheme);
            return set;
        }
    }
}
