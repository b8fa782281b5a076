// Stand-in for DNN's lists, roles, localization and scheduler services: only the members the EventManager
// files and the module's scheduled task call, kept in the site's database (see Data.cs) and in the .resx
// files beside the controls.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Common.Utilities
{
    public static class Null
    {
        public static DateTime NullDate
        {
            get { return DateTime.MinValue; }
        }
    }
}

namespace DotNetNuke.Common.Lists
{
    public class ListEntryInfo
    {
        public int EntryID { get; set; }
        public string Text { get; set; }
        public string Value { get; set; }
    }

    public class ListController
    {
        public IEnumerable<ListEntryInfo> GetListEntryInfoItems(string listName)
        {
            return GetListEntryInfoItems(listName, string.Empty);
        }

        /// <summary>A child list is asked for by its parent's key, "ListName.Value" (for example "Country.US").</summary>
        public IEnumerable<ListEntryInfo> GetListEntryInfoItems(string listName, string parentKey)
        {
            return Read("ListName = @n AND IFNULL(ParentKey, '') = @k ORDER BY SortOrder, Text", "@n", listName, "@k", parentKey ?? string.Empty);
        }

        public ListEntryInfo GetListEntryInfo(int entryId)
        {
            return Read("EntryID = @id", "@id", entryId).FirstOrDefault();
        }

        private static List<ListEntryInfo> Read(string where, params object[] nameValues)
        {
            return SiteDatabase.Query("SELECT EntryID, Value, Text FROM Lists WHERE " + where, nameValues).Rows.Cast<DataRow>()
                .Select(r => new ListEntryInfo { EntryID = Convert.ToInt32(r["EntryID"]), Value = r["Value"].ToString(), Text = r["Text"].ToString() }).ToList();
        }
    }
}

namespace DotNetNuke.Security.Roles
{
    public class RoleInfo
    {
        public int RoleID { get; set; }
        public string RoleName { get; set; }
    }

    public class RoleController
    {
        public RoleInfo GetRole(int roleId, int portalId)
        {
            return Read("RoleID = @r AND PortalID = @p", "@r", roleId, "@p", portalId).Cast<RoleInfo>().FirstOrDefault();
        }

        public ArrayList GetPortalRoles(int portalId)
        {
            return Read("PortalID = @p ORDER BY RoleName", "@p", portalId);
        }

        public static void AddUserRole(UserInfo user, RoleInfo role, PortalSettings portalSettings, DateTime effectiveDate, DateTime expiryDate, int createdByUserId, bool notifyUser)
        {
            // portalSettings and notifyUser are ignored, so no notification is sent, unlike DNN,
            // which can notify the user. An existing membership is replaced, and MinValue dates
            // are stored as NULL.
            SiteDatabase.Execute("DELETE FROM UserRoles WHERE UserID = @u AND RoleID = @r", "@u", user.UserID, "@r", role.RoleID);
            SiteDatabase.Execute("INSERT INTO UserRoles (UserID, RoleID, EffectiveDate, ExpiryDate, CreatedByUserID) VALUES (@u, @r, @e, @x, @c)",
                "@u", user.UserID, "@r", role.RoleID, "@e", NullIfMin(effectiveDate), "@x", NullIfMin(expiryDate), "@c", createdByUserId);
        }

        /// <summary>The portal's administrators keep their role; every other membership may be removed.</summary>
        public static bool CanRemoveUserFromRole(PortalSettings portalSettings, int userId, int roleId)
        {
            // userId is ignored, so no one can be removed from the administrators' role here,
            // while DNN refuses only the portal's own administrator account. An unknown roleId
            // gives a null name and so returns true.
            object name = SiteDatabase.Scalar("SELECT RoleName FROM Roles WHERE RoleID = @r", "@r", roleId);
            return !string.Equals(Convert.ToString(name), portalSettings.AdministratorRoleName, StringComparison.OrdinalIgnoreCase);
        }

        public static bool DeleteUserRole(UserInfo user, RoleInfo role, PortalSettings portalSettings, bool notifyUser)
        {
            // notifyUser is ignored, unlike DNN. False also comes back when no membership row was
            // there to delete.
            if (!CanRemoveUserFromRole(portalSettings, user.UserID, role.RoleID))
            {
                return false;
            }
            return SiteDatabase.Execute("DELETE FROM UserRoles WHERE UserID = @u AND RoleID = @r", "@u", user.UserID, "@r", role.RoleID) > 0;
        }

        private static object NullIfMin(DateTime date)
        {
            return date == DateTime.MinValue ? (object)null : date;
        }

        private static ArrayList Read(string where, params object[] nameValues)
        {
            return new ArrayList(SiteDatabase.Query("SELECT RoleID, RoleName FROM Roles WHERE " + where, nameValues).Rows.Cast<DataRow>()
                .Select(r => new RoleInfo { RoleID = Convert.ToInt32(r["RoleID"]), RoleName = r["RoleName"].ToString() }).ToList());
        }
    }
}

namespace DotNetNuke.Services.Localization
{
    public class Localization
    {
        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> files = new ConcurrentDictionary<string, Dictionary<string, string>>();

        /// <summary>Reads a key from the .resx file named by the resource file root; a key without a dot is read as "key.Text".</summary>
        public static string GetString(string key, string resourceFileRoot)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(resourceFileRoot))
            {
                return null;
            }
            // Only this one .resx file is read, with no culture-specific, portal or
            // shared-resource fallback as in DNN. A file that cannot be found gives an empty set,
            // so every key returns null.
            string path = resourceFileRoot.EndsWith(".resx", StringComparison.OrdinalIgnoreCase) ? resourceFileRoot : resourceFileRoot + ".resx";
            string file = HttpContext.Current != null ? HttpContext.Current.Server.MapPath(path) : path;
            Dictionary<string, string> entries = files.GetOrAdd(file, Load);
            string value;
            return entries.TryGetValue(key.Contains(".") ? key : key + ".Text", out value) ? value : null;
        }

        private static Dictionary<string, string> Load(string file)
        {
            Dictionary<string, string> entries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            file = FindIgnoringCase(file);
            if (file != null)
            {
                foreach (XElement data in XDocument.Load(file).Root.Elements("data"))
                {
                    entries[(string)data.Attribute("name")] = (string)data.Element("value") ?? string.Empty;
                }
            }
            return entries;
        }

        /// <summary>The file's path with each part matched regardless of case, as on DNN's Windows file system; null when there is none.</summary>
        private static string FindIgnoringCase(string file)
        {
            if (File.Exists(file))
            {
                return file;
            }
            string path = Path.GetPathRoot(file);
            foreach (string part in file.Substring(path.Length).Split(Path.DirectorySeparatorChar))
            {
                string match = Directory.Exists(path) ? Directory.GetFileSystemEntries(path).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) : null;
                if (match == null)
                {
                    return null;
                }
                path = match;
            }
            return path;
        }
    }
}

namespace DotNetNuke.Services.Scheduling
{
    public class ScheduleItem
    {
        public int ScheduleID { get; set; }
        public string FriendlyName { get; set; }
        public string TypeFullName { get; set; }
        public int TimeLapse { get; set; }
        public string TimeLapseMeasurement { get; set; }
        public int RetryTimeLapse { get; set; }
        public string RetryTimeLapseMeasurement { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>One run of a task: the task reports its result and notes here.</summary>
    public class ScheduleHistoryItem : ScheduleItem
    {
        private readonly StringBuilder notes = new StringBuilder();

        public bool Succeeded { get; set; }

        public string LogNotes
        {
            get { return notes.ToString(); }
        }

        public void AddLogNote(string note)
        {
            notes.Append(note);
        }
    }

    /// <summary>A task the scheduler runs: it is made with the history item of its run, then DoWork is called.</summary>
    public abstract class SchedulerClient
    {
        public ScheduleHistoryItem ScheduleHistoryItem { get; set; }

        public abstract void DoWork();
    }

    public abstract class SchedulingProvider
    {
        private static readonly SchedulingProvider instance = new DatabaseSchedulingProvider();

        public static SchedulingProvider Instance()
        {
            return instance;
        }

        public abstract ArrayList GetSchedule();

        public abstract int AddSchedule(ScheduleItem scheduleItem);

        public abstract void Start();

        /// <summary>
        /// Keeps the schedule in the site's Schedule table and runs its enabled tasks in the site's process:
        /// each soon after the start or after it is added, then every TimeLapse minutes (RetryTimeLapse after
        /// a failed run). Each task's next start is kept in the table, so it can be brought forward there.
        /// </summary>
        private sealed class DatabaseSchedulingProvider : SchedulingProvider
        {
            private Timer timer;
            private int running;

            public override ArrayList GetSchedule()
            {
                return new ArrayList(SiteDatabase.Query("SELECT * FROM Schedule ORDER BY ScheduleID").Rows.Cast<DataRow>().Select(r => new ScheduleItem
                {
                    ScheduleID = Convert.ToInt32(r["ScheduleID"]),
                    FriendlyName = r["FriendlyName"].ToString(),
                    TypeFullName = r["TypeFullName"].ToString(),
                    TimeLapse = Convert.ToInt32(r["TimeLapse"]),
                    TimeLapseMeasurement = r["TimeLapseMeasurement"].ToString(),
                    RetryTimeLapse = Convert.ToInt32(r["RetryTimeLapse"]),
                    RetryTimeLapseMeasurement = r["RetryTimeLapseMeasurement"].ToString(),
                    Enabled = Convert.ToInt32(r["Enabled"]) != 0
                }).ToList());
            }

            public override int AddSchedule(ScheduleItem item)
            {
                return Convert.ToInt32(SiteDatabase.Scalar("INSERT INTO Schedule (FriendlyName, TypeFullName, TimeLapse, TimeLapseMeasurement, RetryTimeLapse, RetryTimeLapseMeasurement, Enabled) " +
                    "VALUES (@f, @t, @l, @lm, @r, @rm, @e); SELECT last_insert_rowid();",
                    "@f", item.FriendlyName, "@t", item.TypeFullName, "@l", item.TimeLapse, "@lm", item.TimeLapseMeasurement,
                    "@r", item.RetryTimeLapse, "@rm", item.RetryTimeLapseMeasurement, "@e", item.Enabled ? 1 : 0));
            }

            public override void Start()
            {
                lock (this)
                {
                    if (timer == null)
                    {
                        SiteDatabase.Execute("UPDATE Schedule SET NextStart = NULL");
                        timer = new Timer(RunDueTasks, null, 1000, 1000);
                    }
                }
            }

            private void RunDueTasks(object state)
            {
                if (Interlocked.Exchange(ref running, 1) == 1)
                {
                    return;
                }
                try
                {
                    foreach (DataRow task in SiteDatabase.Query("SELECT * FROM Schedule WHERE Enabled = 1 AND (NextStart IS NULL OR NextStart <= @now)", "@now", DateTime.Now).Rows)
                    {
                        // Runs leave no schedule-history rows as DNN's do; a failure is only
                        // written to standard error.
                        ScheduleHistoryItem history = new ScheduleHistoryItem { ScheduleID = Convert.ToInt32(task["ScheduleID"]), FriendlyName = task["FriendlyName"].ToString() };
                        try
                        {
                            ((SchedulerClient)Activator.CreateInstance(Type.GetType(task["TypeFullName"].ToString(), true), history)).DoWork();
                        }
                        catch (Exception ex)
                        {
                            history.Succeeded = false;
                            history.AddLogNote(ex.ToString());
                        }
                        if (!history.Succeeded)
                        {
                            Console.Error.WriteLine("Scheduled task " + history.FriendlyName + " failed: " + history.LogNotes);
                        }
                        // TimeLapseMeasurement and RetryTimeLapseMeasurement are ignored, so both
                        // lapses count as minutes, whereas DNN reads the unit from them. For
                        // example, TimeLapse 5 sets the next start five minutes after this run
                        // ends.
                        SiteDatabase.Execute("UPDATE Schedule SET NextStart = @next WHERE ScheduleID = @id",
                            "@next", DateTime.Now.AddMinutes(Convert.ToInt32(history.Succeeded ? task["TimeLapse"] : task["RetryTimeLapse"])), "@id", history.ScheduleID);
                    }
                }
                finally
                {
                    running = 0;
                }
            }
        }
    }
}
