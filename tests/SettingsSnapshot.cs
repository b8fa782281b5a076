using System;
using System.Data;
using System.Linq;

namespace EventManager.Tests
{
    /// <summary>The portal's module settings as a test found them; Restore puts them back (tests that save settings change the shared database).</summary>
    public sealed class SettingsSnapshot
    {
        private readonly HostFixture host;
        private readonly DataTable rows;

        public SettingsSnapshot(HostFixture host)
        {
            this.host = host;
            rows = host.Query("SELECT SettingName, SettingValue FROM NewsPortalSettings WHERE PortalID = 0");
        }

        public void Restore()
        {
            host.Query("DELETE FROM NewsPortalSettings WHERE PortalID = 0");
            foreach (DataRow row in rows.Rows.Cast<DataRow>())
            {
                host.Query("INSERT INTO NewsPortalSettings (PortalID, SettingName, SettingValue) VALUES (0, @Name, @Value)", "@Name", row[0], "@Value", row[1] is DBNull ? null : row[1]);
            }
        }
    }
}
