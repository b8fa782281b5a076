/*
 * Moves times between UTC and portal-local time, with one method for each direction that mirrors
 * the other. Both methods relabel the Kind before converting, so the Kind the caller passes is
 * ignored. Without an override, a portal with no time zone falls back to UTC. With the same
 * override, ConvertDateTimeToUTC undoes ConvertDateTimeFromUTC.
 */
using System;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews.CommonHelper
{
    /// <summary>Converts between stored UTC times and the portal's time zone (or a fixed offset in minutes, when given).</summary>
    public static class DateTimeHelper
    {
        public static DateTime ConvertDateTimeFromUTC(DateTime value, PortalSettings portalSettings)
        {
            return ConvertDateTimeFromUTC(value, portalSettings, null);
        }

        public static DateTime ConvertDateTimeFromUTC(DateTime value, PortalSettings portalSettings, int? timeZoneOverride)
        {
            // SpecifyKind relabels the value without shifting the clock. With an override of 120,
            // 10:00 becomes 12:00 and is marked Unspecified.
            DateTime utc = DateTime.SpecifyKind(value, DateTimeKind.Utc);
            return timeZoneOverride.HasValue ? DateTime.SpecifyKind(utc.AddMinutes(timeZoneOverride.Value), DateTimeKind.Unspecified)
                : TimeZoneInfo.ConvertTimeFromUtc(utc, portalSettings.TimeZone ?? TimeZoneInfo.Utc);
        }

        public static DateTime ConvertDateTimeToUTC(DateTime value, PortalSettings portalSettings, int? timeZoneOverride)
        {
            // Marking the value Unspecified avoids the ArgumentException that ConvertTimeToUtc
            // throws for a Local or Utc value whose kind differs from the source zone. With an
            // override of 120, 12:00 becomes 10:00 UTC.
            DateTime local = DateTime.SpecifyKind(value, DateTimeKind.Unspecified);
            return timeZoneOverride.HasValue ? DateTime.SpecifyKind(local.AddMinutes(-timeZoneOverride.Value), DateTimeKind.Utc)
                : TimeZoneInfo.ConvertTimeToUtc(local, portalSettings.TimeZone ?? TimeZoneInfo.Utc);
        }
    }
}
