using System;
using System.Collections;
using System.Globalization;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.MessageHistory;

namespace MelsaVex.Helper.DataObject
{
    /// <summary>
    /// Power-on minutes of one day. BizPowerOnMinutes holds the whole on-time of the day,
    /// NonBizPowerOnMinutes the part outside the business hours.
    /// </summary>
    public class PowerCompliancePerDay
    {
        public DateTime date;
        public long ID;
        public bool IsBizDay;
        public bool IsSatisfied;
        public int BizPowerOnMinutes;
        public int NonBizPowerOnMinutes;
    }

    public class PowerMoniterServiceStatus
    {
        public DateTime date;
        public long ID;
        public bool started;
    }

    public class PowononConfigChanged
    {
        public DateTime date;
        public long ID;
        public bool changed;
    }

    /// <summary>
    /// A power monitor configuration event; StatusId is the HVPowerStatusType value.
    /// </summary>
    public class PowerOnStatus
    {
        public DateTime date;
        public long ID;
        public int StatusId;
        public string Info;
    }

    /// <summary>
    /// Power usage compliance report of one client over the saved days.
    /// </summary>
    public class PowerComplianceObject : ComplianceBaseObject
    {
        /// <summary>Message ID of a day with on-time outside the business hours.</summary>
        private const string MSG_NONBIZ_POWER_ON = "POWER_NONBIZ_ON";

        public PowerUsageConfigDataObject powerUsageConfig;
        public ArrayList serviceStatus;
        public PowerMoniterServiceStatus[] powerMoniterServiceStatus;
        public PowononConfigChanged[] powerConfigChanges;
        public PowerOnStatus[] m_powerOnStatus;
        public PowerCompliancePerDay[] powerComplianceSummary;
        /// <summary>Hours switched on over the report.</summary>
        public float fOnTime;
        /// <summary>Hours switched on outside the business hours.</summary>
        public float fOverTime;

        /// <summary>
        /// The report as messages: each configuration event under its status name (turning the
        /// monitor off is a warning), then each day that was not satisfied, with the date and the
        /// minutes outside the business hours as parameters.
        /// </summary>
        public ArrayList GetMessageList()
        {
            ArrayList list = new ArrayList();
            if (m_powerOnStatus != null)
            {
                foreach (PowerOnStatus status in m_powerOnStatus)
                {
                    HVPowerStatusType type = (HVPowerStatusType)status.StatusId;
                    bool off = (type == HVPowerStatusType.POWERMONITOR_OFF || type == HVPowerStatusType.CONFIGONON_OFF);
                    list.Add(ISBNHUMessageInfo.Create(status.ID, status.date, type.ToString(), off ? enumEventSeverity.Warning : enumEventSeverity.Information));
                }
            }
            if (powerComplianceSummary != null)
            {
                foreach (PowerCompliancePerDay day in powerComplianceSummary)
                {
                    if (!day.IsSatisfied)
                    {
                        ISBNHUMessageInfo msg = ISBNHUMessageInfo.Create(day.ID, day.date, MSG_NONBIZ_POWER_ON, enumEventSeverity.Warning);
                        msg.messageInfoParameters.Add(day.date.ToString("d", CultureInfo.CurrentCulture));
                        msg.messageInfoParameters.Add(day.NonBizPowerOnMinutes.ToString(CultureInfo.InvariantCulture));
                        list.Add(msg);
                    }
                }
            }
            return list;
        }
    }
}
