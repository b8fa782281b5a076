/*
 * Gives the module's server-side services over a SQLite database reached through the SiteSqlServer
 * connection string: query helpers, a text log, permission checks and settings. Every Execute
 * helper opens and disposes its own connection, so no call shares a transaction with another.
 * Settings live as name/value rows that FillFromSettings copies into objects by reflection and
 * SavePortalSettings writes back the same way. GetModuleSettings takes a portal settings object to
 * seed its defaults, so GetPortalSettings is called first, and the tax and permission logic read
 * the values these produce.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using EvriRen.Modules.LanraVexNews.Events;
using Mono.Data.Sqlite;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// The module's data access: parameterised SQL on the site's database (connection string
    /// "SiteSqlServer"), and the module's log under App_Data.
    /// </summary>
    public class DataAccess
    {
        /// <summary>
        /// These enums back NewsPortalSettings; the same-named enums in the Events namespace have
        /// different members for some values.
        /// </summary>
        public class LanraVexNewsSettings
        {
            public enum PaymentTaxType
            {
                None = 0,
                Flat = 1,
                State = 2,
                VATEU = 3
            }

            public enum PaymentType
            {
                Offline = 0,
                PayPal = 1
            }
        }

        /// <summary>Logs an error; the thread abort that ends a redirect is not one, as in DNN's own log.</summary>
        public static void LogException(Exception ex, string message, int userId, PortalSettings portalSettings)
        {
            if (ex is System.Threading.ThreadAbortException)
            {
                return;
            }
            // Exception.ToString adds the type, message and stack trace after the caller's message
            // line.
            WriteLog("ERROR", message + Environment.NewLine + ex, userId, portalSettings);
        }

        public static void LogMessage(string source, string message, int userId, int moduleId, PortalSettings portalSettings)
        {
            // Produces, for example, "Scheduler (module 5): sent" at INFO level.
            WriteLog("INFO", source + " (module " + moduleId + "): " + message, userId, portalSettings);
        }

        /// <summary>
        /// The portal's categories, parents first. A top-level category has ParentCategoryID -1. The
        /// category tree reads the same rows as EventTypeId (the id), pEventType (the parent's id)
        /// and TypeNameKey (the name).
        /// </summary>
        public static DataSet GetAllCategoriesByPortalAndSortByParent(int portalId)
        {
            // The ORDER BY sorts a null parent as 0 but the output shows -1. Top-level rows come
            // ahead of rows with a positive parent id, children are grouped by parent id, and each
            // group is ordered by Position then name.
            return ExecuteDataSet("SELECT c.CategoryID, c.PortalID, IFNULL(c.ParentCategoryID, -1) AS ParentCategoryID, c.CategoryName, c.Position, " +
                "c.CategoryID AS EventTypeId, IFNULL(c.ParentCategoryID, -1) AS pEventType, c.CategoryName AS TypeNameKey " +
                "FROM Categories c WHERE c.PortalID = @PortalID ORDER BY IFNULL(c.ParentCategoryID, 0), c.Position, c.CategoryName", "@PortalID", portalId);
        }

        private static void WriteLog(string level, string text, int userId, PortalSettings portalSettings)
        {
            // AppDomainAppPath is null outside an ASP.NET host, so the base directory is used
            // instead.
            string folder = Path.Combine(HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            Directory.CreateDirectory(folder);
            // Each entry starts with the UTC time in the sortable u format, then the level, the
            // portal id (-1 without settings) and the user id. A multi-line text such as an
            // exception spans several lines of the file.
            File.AppendAllText(Path.Combine(folder, "EventManager.log"), string.Format(CultureInfo.InvariantCulture, "{0:u} {1} portal {2} user {3}: {4}{5}",
                DateTime.UtcNow, level, portalSettings != null ? portalSettings.PortalId : -1, userId, text, Environment.NewLine));
        }

        internal static SqliteConnection OpenConnection()
        {
            // The ConnectionStrings indexer returns null for a missing name, so without a
            // SiteSqlServer entry this line throws.
            string connection = ConfigurationManager.ConnectionStrings["SiteSqlServer"].ConnectionString;
            // "Data Source=|DataDirectory|site.db" becomes a path to site.db inside App_Data,
            // because the separator is appended after the folder.
            connection = connection.Replace("|DataDirectory|", Path.Combine(HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory, "App_Data") + Path.DirectorySeparatorChar);
            SqliteConnection con = new SqliteConnection(connection);
            con.Open();
            return con;
        }

        private static SqliteCommand CreateCommand(SqliteConnection con, string sql, object[] nameValues)
        {
            SqliteCommand cmd = new SqliteCommand(sql, con);
            // The parameters are read in pairs, so a trailing name without a value is ignored;
            // ("@A", 1, "@B") adds only @A.
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                object value = nameValues[i + 1];
                // Null becomes DBNull, and enums are sent as their int value to match columns that
                // store numbers.
                cmd.Parameters.AddWithValue((string)nameValues[i], value == null ? DBNull.Value : value is Enum ? Convert.ToInt32(value) : value);
            }
            return cmd;
        }

        /// <summary>Runs a query; the parameters are given as name, value pairs.</summary>
        internal static DataTable ExecuteTable(string sql, params object[] nameValues)
        {
            using (SqliteConnection con = OpenConnection())
            using (SqliteCommand cmd = CreateCommand(con, sql, nameValues))
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(cmd))
            {
                // Filled through an adapter, so the whole result is in memory once the connection
                // closes at the end of the using block.
                DataTable table = new DataTable("Table");
                adapter.Fill(table);
                return table;
            }
        }

        internal static DataSet ExecuteDataSet(string sql, params object[] nameValues)
        {
            DataSet set = new DataSet();
            // Callers reach the rows as Tables[0].
            set.Tables.Add(ExecuteTable(sql, nameValues));
            return set;
        }

        internal static int ExecuteNonQuery(string sql, params object[] nameValues)
        {
            using (SqliteConnection con = OpenConnection())
            using (SqliteCommand cmd = CreateCommand(con, sql, nameValues))
            {
                // Returns the number of rows affected.
                return cmd.ExecuteNonQuery();
            }
        }

        internal static object ExecuteScalar(string sql, params object[] nameValues)
        {
            using (SqliteConnection con = OpenConnection())
            using (SqliteCommand cmd = CreateCommand(con, sql, nameValues))
            {
                object value = cmd.ExecuteScalar();
                // Both DBNull and an empty result come back as null, which is why callers test !=
                // null to mean that a row matched.
                return value is DBNull ? null : value;
            }
        }

        /// <summary>Runs an INSERT and returns the new row's id.</summary>
        internal static int ExecuteInsert(string sql, params object[] nameValues)
        {
            // last_insert_rowid belongs to the connection, so it has to run on the same connection
            // as the INSERT; appending it to the same command ensures that.
            return Convert.ToInt32(ExecuteScalar(sql + "; SELECT last_insert_rowid();", nameValues));
        }

        /// <summary>Fills the settable properties of an object from name/value rows, by property name.</summary>
        internal static void FillFromSettings(object target, DataTable settings)
        {
            foreach (DataRow row in settings.Rows)
            {
                // Lookup is by exact, case-sensitive property name; rows naming no property are
                // skipped.
                PropertyInfo property = target.GetType().GetProperty(row["SettingName"].ToString());
                if (property == null || !property.CanWrite || row["SettingValue"] is DBNull)
                {
                    continue;
                }
                string value = row["SettingValue"].ToString();
                // Unwraps nullable types so an int? property is converted as int.
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                // Enums are read from the integers SavePortalSettings writes ("1" becomes PayPal),
                // and decimals use the invariant form. A value that does not parse throws and
                // leaves the later rows unapplied.
                property.SetValue(target, type.IsEnum ? Enum.ToObject(type, int.Parse(value, CultureInfo.InvariantCulture)) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture), null);
            }
        }

        /// <summary>Stores each readable property of an object as a portal setting under its name.</summary>
        internal static void SavePortalSettings(int portalId, object source, params string[] skip)
        {
            // Each property is written in its own statement and connection. Values are stored in
            // the forms FillFromSettings reads back: enums as ints, bools as "True" or "False",
            // and numbers invariantly. A null is stored as NULL, which FillFromSettings skips,
            // leaving the property's default.
            foreach (PropertyInfo property in source.GetType().GetProperties().Where(p => p.CanRead && !skip.Contains(p.Name)))
            {
                object value = property.GetValue(source, null);
                // INSERT OR REPLACE replaces only when a unique constraint covers PortalID and
                // SettingName; otherwise it adds a row.
                ExecuteNonQuery("INSERT OR REPLACE INTO NewsPortalSettings (PortalID, SettingName, SettingValue) VALUES (@PortalID, @Name, @Value)",
                    "@PortalID", portalId, "@Name", property.Name, "@Value", value == null ? null : Convert.ToString(value is Enum ? Convert.ToInt32(value) : value, CultureInfo.InvariantCulture));
            }
        }
    }

    public class EventsController
    {
        /// <summary>How a registration stands with the moderator: 0 is still waiting.</summary>
        public enum ApproveStatus
        {
            /// <summary>
            /// The numbers match Events.ApproveStatus (1 approved, 2 rejected), so the two convert
            /// by casting.
            /// </summary>
            Approved = 1,
            Rejacted = 2
        }
    }

    public static class GridViewHelper
    {
        /// <summary>Replaces each column's header text, a resource key, by the resource "key.Header" when there is one and it differs.</summary>
        public static void LocalizeHeaderColumns(GridView grid, string resourceFile)
        {
            foreach (DataControlField column in grid.Columns)
            {
                // A header "Name" with a resource "Name.Header" of "Full name" becomes "Full
                // name". A second run looks up "Full name.Header" instead.
                string text = string.IsNullOrEmpty(column.HeaderText) ? null : Localization.GetString(column.HeaderText + ".Header", resourceFile);
                if (!string.IsNullOrEmpty(text) && text != column.HeaderText)
                {
                    column.HeaderText = text;
                }
            }
        }
    }

    public class PermissionsController
    {
        public class Permissions
        {
            public bool AddArticleToAll { get; set; }
            public bool AddEditCategories { get; set; }
            public bool ApproveComments { get; set; }
            public bool ApproveArticles { get; set; }
            public bool ShowAllCategories { get; set; }
            public bool EventRegistration { get; set; }
        }

        /// <summary>
        /// Superusers and the portal's administrators hold every permission; anyone else holds those
        /// granted to one of their roles on the module.
        /// </summary>
        public PermissionsController.Permissions GetPermissions(PortalSettings portalSettings, UserInfo userInfo, SettingsController.NewsModuleSettings moduleSettings)
        {
            Permissions permissions = new Permissions();
            bool isAdmin = userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName);
            // The user's permission keys come from every role they hold on this module; the
            // HashSet collapses duplicates.
            HashSet<string> granted = new HashSet<string>(DataAccess.ExecuteTable(
                "SELECT mp.PermissionKey FROM ModulePermissions mp JOIN UserRoles ur ON ur.RoleID = mp.RoleID WHERE mp.ModuleID = @ModuleID AND ur.UserID = @UserID",
                "@ModuleID", moduleSettings.ModuleID, "@UserID", userInfo.UserID).Rows.Cast<DataRow>().Select(r => r[0].ToString()));
            foreach (PropertyInfo property in typeof(Permissions).GetProperties())
            {
                // Each bool property is granted when a key with exactly its name exists, so a new
                // property becomes grantable without further code.
                property.SetValue(permissions, isAdmin || granted.Contains(property.Name), null);
            }
            return permissions;
        }

        /// <summary>
        /// Administrators may edit every event. A user limited to their own articles may edit only
        /// those they wrote; anyone else may edit an event in a category they may edit.
        /// </summary>
        public bool HasUserEditPermissionsByArticleID(int portalId, int moduleId, int userId, int articleId, bool addEditCategories, bool isAdmin, bool userCanEditOnlyTheirArticles, int permissionsPMSource)
        {
            if (isAdmin)
            {
                return true;
            }
            // When set, this replaces the category test entirely, even for users who could edit
            // the article's category.
            if (userCanEditOnlyTheirArticles)
            {
                return DataAccess.ExecuteScalar("SELECT 1 FROM Articles WHERE ArticleID = @ArticleID AND PortalID = @PortalID AND UserID = @UserID",
                    "@ArticleID", articleId, "@PortalID", portalId, "@UserID", userId) != null;
            }
            // IsAdmin is passed as 0 because administrators returned earlier. A single matching
            // category is enough to grant editing.
            return DataAccess.ExecuteScalar("SELECT 1 FROM ArticleCategories ac JOIN (" + EvriRen.Modules.LanraVexnews.Library.PermissionsDB.EditCategoriesSql + ") e ON e.CategoryID = ac.CategoryID WHERE ac.ArticleID = @ArticleID",
                "@ArticleID", articleId, "@PortalID", portalId, "@UserID", userId, "@IsAdmin", 0, "@Now", DateTime.UtcNow) != null;
        }
    }

    /// <summary>The portal's and the module's settings, kept as name/value rows.</summary>
    public class SettingsController
    {
        /// <summary>
        /// Shared by the portal and module settings so that a module can inherit these values.
        /// </summary>
        public class NewsSettings
        {
            public bool UserCanEditOnlyTheirArticles { get; set; }
            public string CustomResxFolder { get; set; }
        }

        public class NewsModuleSettings : NewsSettings
        {
            public int ModuleID { get; set; }
            public int PermissionsPMSource { get; set; }
            public string TemplatesFolderDetails { get; set; }
        }

        public class NewsPortalSettings : NewsSettings
        {
            public int PortalID { get; set; }
            public bool PaymentEnabled { get; set; }
            public string PaymentCurrency { get; set; }
            public DataAccess.LanraVexNewsSettings.PaymentType PaymentType { get; set; }
            public DataAccess.LanraVexNewsSettings.PaymentTaxType PaymentTaxType { get; set; }
            public string PayPalKey { get; set; }
            public bool PayPalSandBoxMode { get; set; }
            public string StoreCountry { get; set; }
            public string StoreRegion { get; set; }
            public string HomeCountry { get; set; }
            public string HomeState { get; set; }
            public decimal TaxValue { get; set; }
            public bool UseAdminNoSkinUrl { get; set; }
            public bool DaylightSavingTime { get; set; }
            public bool CreatePostLogFile { get; set; }
            public string DefaultPostFromName { get; set; }
            public string DefaultPostFromMail { get; set; }
            public string DefaultReplyTo { get; set; }
            public string SubjectApprovalNeeded { get; set; }
            public string SubjectEventRegistration { get; set; }
            public string SubjectVerify { get; set; }
            public string SubjectAwaitingApproval { get; set; }
            public string SubjectReject { get; set; }
            public string SubjectConfirm { get; set; }
            public string SubjectPaymentRequest { get; set; }
            public string SubjectUnregisterNotification { get; set; }
            public string TemplateApprovalNeeded { get; set; }
            public string TemplateEventRegistration { get; set; }
            public string TemplateVerify { get; set; }
            public string TemplateAwaitingApproval { get; set; }
            public string TemplateReject { get; set; }
            public string TemplateConfirm { get; set; }
            public string TemplatePaymentRequest { get; set; }
            public string TemplateUnregisterNotification { get; set; }
            public string EventPostWhereToOpen { get; set; }
            public bool EventRegistrationEnableCaptcha { get; set; }
            public bool DoubleOptInUserVerification { get; set; }
            public bool EventRegistrationTermsAndConditionsAgreement { get; set; }
            public bool EventRegistrationEmailUseAgreement { get; set; }

            /// <summary>
            /// The tax a user pays: none; the flat rate; the rate for a user in the home country and
            /// state; or the tax table's rate for the user's country and region (or the country
            /// alone), which cannot be told for a user whose country is unknown.
            /// </summary>
            public SettingsController.TaxInfo GetPortalTaxInfo(UserInfo user, bool isVersion733OrGreater, bool isRegisteredUser)
            {
                // The location is read before the switch even for tax types that ignore it.
                UserLocationInfo location = GetUserLocationInfo(user, isVersion733OrGreater);
                switch (PaymentTaxType)
                {
                    case DataAccess.LanraVexNewsSettings.PaymentTaxType.Flat:
                        // Taxes every user at TaxValue, wherever they are.
                        return new TaxInfo { IsValid = true, TaxExists = true, TaxValue = TaxValue };
                    case DataAccess.LanraVexNewsSettings.PaymentTaxType.State:
                        // Exact string comparison of keys. With HomeCountry "US" and HomeState
                        // "CA", a US/CA user is taxed and a US/NY user gets TaxExists false and 0.
                        bool atHome = location.Exists && location.CountryKey == HomeCountry && location.RegionKey == HomeState;
                        return new TaxInfo { IsValid = true, TaxExists = atHome, TaxValue = atHome ? TaxValue : 0 };
                    case DataAccess.LanraVexNewsSettings.PaymentTaxType.VATEU:
                        // An unknown country cannot select a table row, so IsValid is false and
                        // nothing is taxed.
                        if (!location.Exists)
                        {
                            return new TaxInfo { IsValid = false };
                        }
                        // A non-empty region sorts above '' in descending order, so a region row
                        // wins over the country-wide row. With rows at 20 for region '' and 10 for
                        // region "X", a user in X gets 10 and other users of that country get 20.
                        object rate = DataAccess.ExecuteScalar("SELECT TaxRate FROM PortalEventTaxes WHERE PortalID = @PortalID AND Country = @Country AND Region IN (@Region, '') ORDER BY Region DESC LIMIT 1",
                            "@PortalID", PortalID, "@Country", location.CountryKey, "@Region", location.RegionKey ?? string.Empty);
                        // No matching row means TaxExists is false and the tax is 0.
                        return new TaxInfo { IsValid = true, TaxExists = rate != null, TaxValue = rate == null ? 0 : Convert.ToDecimal(rate) };
                    default:
                        // Covers None: valid, with no tax.
                        return new TaxInfo { IsValid = true };
                }
            }

            /// <summary>The country and region of the user's profile (list entries from DNN 7.3.3 on, plain values before).</summary>
            public SettingsController.UserLocationInfo GetUserLocationInfo(UserInfo user, bool isVersion733OrGreater)
            {
                UserLocationInfo location = new UserLocationInfo();
                if (user == null || user.Profile == null)
                {
                    // With no user or profile, every field stays null and Exists stays false.
                    return location;
                }
                string country = user.Profile.GetProperty("Country").PropertyValue, region = user.Profile.GetProperty("Region").PropertyValue;
                location.CountryKey = location.CountryName = country;
                location.RegionKey = location.RegionName = region;
                int id;
                ListController lists = new ListController();
                // From 7.3.3 the profile holds a list entry id, so "221" is replaced by that
                // entry's Value as the key and its Text as the name; a value that is not an id is
                // kept as it stands.
                if (isVersion733OrGreater && int.TryParse(country, out id) && lists.GetListEntryInfo(id) != null)
                {
                    location.CountryKey = lists.GetListEntryInfo(id).Value;
                    location.CountryName = lists.GetListEntryInfo(id).Text;
                }
                if (isVersion733OrGreater && int.TryParse(region, out id) && lists.GetListEntryInfo(id) != null)
                {
                    location.RegionKey = lists.GetListEntryInfo(id).Value;
                    location.RegionName = lists.GetListEntryInfo(id).Text;
                }
                // Only the country decides Exists; a missing region is allowed.
                location.Exists = !string.IsNullOrEmpty(location.CountryKey);
                return location;
            }
        }

        public class PaymentSettings
        {
            public int PortalID { get; set; }
            public bool PaymentEnabled { get; set; }
            public string PayPalKey { get; set; }
            public bool PayPalSandBoxMode { get; set; }
            /// <summary>
            /// Resolves through the using directive to Events.PaymentType (None, Paypal), not the
            /// DataAccess enum used by NewsPortalSettings. Both give 1 to PayPal, but 0 is None
            /// here and Offline there.
            /// </summary>
            public PaymentType PaymentType { get; set; }
            public PaymentTaxType PaymentTaxType { get; set; }
            public string StoreRegion { get; set; }
            public string StoreCountry { get; set; }
            public string PaymentCurrency { get; set; }
            public string HomeCountry { get; set; }
            public string HomeState { get; set; }
            public decimal TaxValue { get; set; }
        }

        public class TaxInfo
        {
            public bool IsValid { get; set; }
            public bool TaxExists { get; set; }
            public decimal TaxValue { get; set; }
        }

        public class UserLocationInfo
        {
            public bool Exists { get; set; }
            public string CountryKey { get; set; }
            public string CountryName { get; set; }
            public string RegionKey { get; set; }
            public string RegionName { get; set; }
        }

        public SettingsController.NewsPortalSettings GetPortalSettings(int portalId)
        {
            // USD applies unless a stored PaymentCurrency row overrides it; the other properties
            // keep their language defaults.
            NewsPortalSettings settings = new NewsPortalSettings { PortalID = portalId, PaymentCurrency = "USD" };
            DataAccess.FillFromSettings(settings, DataAccess.ExecuteTable("SELECT SettingName, SettingValue FROM NewsPortalSettings WHERE PortalID = @PortalID", "@PortalID", portalId));
            return settings;
        }

        /// <summary>A module's settings; a setting the module does not set is taken from the portal's.</summary>
        public SettingsController.NewsModuleSettings GetModuleSettings(SettingsController.NewsPortalSettings portalSettings, int moduleId)
        {
            // The shared properties are seeded from the portal settings and TemplatesFolderDetails
            // defaults to "Templates"; rows stored for the module then override any of them.
            NewsModuleSettings settings = new NewsModuleSettings
            {
                ModuleID = moduleId,
                UserCanEditOnlyTheirArticles = portalSettings.UserCanEditOnlyTheirArticles,
                CustomResxFolder = portalSettings.CustomResxFolder,
                TemplatesFolderDetails = "Templates"
            };
            DataAccess.FillFromSettings(settings, DataAccess.ExecuteTable("SELECT SettingName, SettingValue FROM NewsModuleSettings WHERE ModuleID = @ModuleID", "@ModuleID", moduleId));
            return settings;
        }
    }
}
