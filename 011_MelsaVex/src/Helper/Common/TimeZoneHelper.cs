using System;

namespace MelsaVex.Helper.Common
{
    /// <summary>
    /// Notices a change of the local time zone.
    /// </summary>
    public static class TimeZoneHelper
    {
        private static string s_strZone = null;

        private static string GetZone()
        {
            TimeZoneInfo.ClearCachedData();
            TimeZoneInfo zone = TimeZoneInfo.Local;
            return zone.Id + "|" + zone.BaseUtcOffset;
        }

        public static void InitTimezoneInfo()
        {
            s_strZone = GetZone();
        }

        /// <summary>
        /// True when the zone differs from the one seen by the last call (or InitTimezoneInfo).
        /// </summary>
        public static bool UpdateTimezone()
        {
            string zone = GetZone();
            bool bChanged = (s_strZone != null && s_strZone != zone);
            s_strZone = zone;
            return bChanged;
        }
    }
}
