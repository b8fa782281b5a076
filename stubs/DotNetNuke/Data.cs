// Stand-in for DNN's data layer: DNN keeps users, roles, lists, host settings and schedules in tables of the
// site's database; this stand-in reads and writes them in the same SQLite file as the module (connection
// string "SiteSqlServer" in web.config).
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Web;
using Mono.Data.Sqlite;

namespace DotNetNuke.Data
{
    internal static class SiteDatabase
    {
        internal static SqliteConnection Open()
        {
            string connection = ConfigurationManager.ConnectionStrings["SiteSqlServer"].ConnectionString;
            if (connection.Contains("|DataDirectory|"))
            {
                string appData = HttpRuntime.AppDomainAppPath != null ? Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data") : AppDomain.CurrentDomain.BaseDirectory;
                connection = connection.Replace("|DataDirectory|", appData + Path.DirectorySeparatorChar);
            }
            SqliteConnection con = new SqliteConnection(connection);
            con.Open();
            return con;
        }

        internal static DataTable Query(string sql, params object[] nameValues)
        {
            using (SqliteConnection con = Open())
            using (SqliteCommand cmd = Command(con, sql, nameValues))
            {
                DataTable table = new DataTable();
                table.Load(cmd.ExecuteReader());
                return table;
            }
        }

        internal static int Execute(string sql, params object[] nameValues)
        {
            using (SqliteConnection con = Open())
            using (SqliteCommand cmd = Command(con, sql, nameValues))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        internal static object Scalar(string sql, params object[] nameValues)
        {
            using (SqliteConnection con = Open())
            using (SqliteCommand cmd = Command(con, sql, nameValues))
            {
                return cmd.ExecuteScalar();
            }
        }

        private static SqliteCommand Command(SqliteConnection con, string sql, object[] nameValues)
        {
            SqliteCommand cmd = new SqliteCommand(sql, con);
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }
    }
}
