namespace MelsaVex.Helper.DataObject
{
    public class AmtGeneralInfoDataObject : BaseDataObject
    {
        public string AmtSupport;
        public string AmtVersion;
        public string AmtEnabled;
        public string ProvisionState;
    }

    public class AutoUpdateDataObject : BaseDataObject
    {
        public string UpdateURL;
        public string NewVersion;
    }

    public class IntelMSTConfigDataObject : BaseDataObject
    {
    }

    /// <summary>
    /// Power monitor configuration: the business-hour definition.
    /// </summary>
    public class PowerUsageConfigDataObject : BaseDataObject
    {
        public HVBizHourDef bhDef;

        /// <summary>
        /// True when both hold the same business hours. bhDef.isEnabled is left out: the power
        /// provider compares the on/off toggle on its own.
        /// </summary>
        public bool Equals(PowerUsageConfigDataObject other)
        {
            if (other == null)
            {
                return false;
            }
            if (bhDef == null || other.bhDef == null)
            {
                return bhDef == other.bhDef;
            }
            return bhDef.SameHours(other.bhDef);
        }
    }

    /// <summary>
    /// One monitored security application and how it is found among the running processes.
    /// </summary>
    public class MonitoredProcessInfo
    {
        public string strGUID;
        public string strFriendlyName;
        public string strImageName;
        public bool bIsAvailable;
        public bool bIsCheckName;
        public bool bIsSelected;

        internal bool IsEqual(MonitoredProcessInfo other)
        {
            return other != null && strGUID == other.strGUID && strFriendlyName == other.strFriendlyName
                && strImageName == other.strImageName && bIsAvailable == other.bIsAvailable
                && bIsCheckName == other.bIsCheckName && bIsSelected == other.bIsSelected;
        }
    }

    /// <summary>
    /// Software health monitor configuration. validId 0 is a valid configuration; any other value
    /// is the provider's error status.
    /// </summary>
    public class SecurityAppMonitorConfigDataObject : BaseDataObject
    {
        public MonitoredProcessInfo AntiVirus;
        public MonitoredProcessInfo AntiSpyware;
        public MonitoredProcessInfo Firewall;
        public bool bIsEnabled;
        public bool bIsConfigured;
        public int validId;

        public bool IsEqual(SecurityAppMonitorConfigDataObject other)
        {
            return other != null && bIsEnabled == other.bIsEnabled && bIsConfigured == other.bIsConfigured
                && validId == other.validId && SameProcess(AntiVirus, other.AntiVirus)
                && SameProcess(AntiSpyware, other.AntiSpyware) && SameProcess(Firewall, other.Firewall);
        }

        private static bool SameProcess(MonitoredProcessInfo a, MonitoredProcessInfo b)
        {
            return a == null ? b == null : a.IsEqual(b);
        }
    }
}
