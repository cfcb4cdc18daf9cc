using System;
using System.Collections;

namespace MelsaVex.Helper.Setting
{
    /// <summary>
    /// State of the AMT provisioning, shared by the wizard, the tray program and the service
    /// (the wizard writes the same key through its own registry wrapper).
    /// </summary>
    public class APSettings : SettingBase
    {
        public APSettings() : base("APSettings")
        {
        }

        /// <summary>The static AMT address saved by the wizard.</summary>
        public string AmtIp
        {
            get { return GetString("AmtIp", string.Empty); }
            set { SetValue("AmtIp", value); }
        }

        /// <summary>The admin password blob kept on the disk; null when none is kept.</summary>
        public byte[] BakcupAdminPasswordBlob
        {
            get { return GetValue("AmtBackupInfo") as byte[]; }
            set { SetValue("AmtBackupInfo", value); }
        }

        /// <summary>The wizard's agent-presence account, protected for the machine; null when none is kept.</summary>
        public byte[] AgentPresenceAccount
        {
            get { return GetValue("AgentPresenceAccount") as byte[]; }
        }

        /// <summary>"Launch" when the tray program may start the wizard, else "NoLaunch".</summary>
        public string ByITD
        {
            get { return GetString("ByITD", "NoLaunch"); }
        }

        public bool GeneralProvisionOk
        {
            get { return GetBool("GeneralProvision", false); }
            set { SetValue("GeneralProvision", value); }
        }

        /// <summary>Name of the current AmtProvUtility.enumAPPhase.</summary>
        public string ProvisionPhase
        {
            get { return GetString("ProvisionPhase", string.Empty); }
            set { SetValue("ProvisionPhase", value); }
        }
    }

    public class ActivationSettings : SettingBase
    {
        public ActivationSettings() : base("Activation")
        {
        }

        public bool IsAMTActivated
        {
            get { return GetBool("IsAMTActivated", false); }
            set { SetValue("IsAMTActivated", value); }
        }
    }

    /// <summary>
    /// The business hours of the power usage monitor, as the serialized HVBizHourDef.
    /// </summary>
    public class BusinessHoursSettings : SettingBase
    {
        public BusinessHoursSettings() : base("BusinessHours")
        {
        }

        public string HVBizHourDefStream
        {
            get { return GetString(BusinessHoursSubkey.HVBizHourDefStream, null); }
            set { SetValue(BusinessHoursSubkey.HVBizHourDefStream, value); }
        }
    }

    /// <summary>
    /// Tray program state: local management disabled, and what each usage was before it was
    /// disabled, so enabling local management again can restore it.
    /// </summary>
    public class UISetting : SettingBase
    {
        public UISetting() : base("UI")
        {
        }

        public bool IsPrivilegeSettingDisabled
        {
            get { return GetBool(UISubkey.IsPrivilegeSettingDisabled, false); }
            set { SetValue(UISubkey.IsPrivilegeSettingDisabled, value); }
        }

        public bool IsUSBEnableStateBeforeLocalMgmtDisabled
        {
            get { return GetBool("IsUSBEnableStateBeforeLocalMgmtDisabled", false); }
            set { SetValue("IsUSBEnableStateBeforeLocalMgmtDisabled", value); }
        }

        public bool IsSHMEnableStateBeforeLocalMgmtDisabled
        {
            get { return GetBool("IsSHMEnableStateBeforeLocalMgmtDisabled", false); }
            set { SetValue("IsSHMEnableStateBeforeLocalMgmtDisabled", value); }
        }

        public bool IsPSMEnableStateBeforeLocalMgmtDisabled
        {
            get { return GetBool("IsPSMEnableStateBeforeLocalMgmtDisabled", false); }
            set { SetValue("IsPSMEnableStateBeforeLocalMgmtDisabled", value); }
        }

        /// <summary>The button the user last pressed when asked to provision AMT.</summary>
        public string ProvisionAmtPermissioin
        {
            get { return GetString("ProvisionAmtPermissioin", string.Empty); }
            set { SetValue("ProvisionAmtPermissioin", value); }
        }
    }

    public class MobileSettings : SettingBase
    {
        public MobileSettings() : base("Mobile")
        {
        }

        /// <summary>Whether to remind the user on battery power; on until turned off.</summary>
        public bool ExitAppReminder
        {
            get { return GetBool("ExitAppReminder", true); }
            set { SetValue("ExitAppReminder", value); }
        }
    }

    /// <summary>
    /// An address range that the network discovery scans.
    /// </summary>
    public class DiscoveryRange
    {
        public string StartIP;
        public string EndIP;
        public string SourceIP;

        public DiscoveryRange()
        {
        }
    }

    /// <summary>
    /// The additional subnets the discovery scans; each range is stored as "start end source".
    /// </summary>
    public class DiscoveryScopeSettings : SettingBase
    {
        public DiscoveryScopeSettings() : base("DiscoveryScope")
        {
        }

        public bool IsAdditionalScanEnabled
        {
            get { return GetBool(DiscoveryScopeSubkey.IsAdditionalScanEnabled, false); }
            set { SetValue(DiscoveryScopeSubkey.IsAdditionalScanEnabled, value); }
        }

        /// <summary>The stored DiscoveryRange list, empty when none is stored.</summary>
        public ArrayList GetDiscoveryScopes()
        {
            ArrayList ranges = new ArrayList();
            string[] values = GetValue(DiscoveryScopeSubkey.ScanRange) as string[];
            if (values != null)
            {
                foreach (string value in values)
                {
                    string[] parts = value.Split(' ');
                    if (parts.Length == 3)
                    {
                        DiscoveryRange range = new DiscoveryRange();
                        range.StartIP = parts[0];
                        range.EndIP = parts[1];
                        range.SourceIP = parts[2];
                        ranges.Add(range);
                    }
                }
            }
            return ranges;
        }

        public void SetDiscoveryScopes(ArrayList ranges)
        {
            string[] values = new string[ranges.Count];
            for (int i = 0; i < ranges.Count; i++)
            {
                DiscoveryRange range = (DiscoveryRange)ranges[i];
                values[i] = range.StartIP + " " + range.EndIP + " " + range.SourceIP;
            }
            SetValue(DiscoveryScopeSubkey.ScanRange, values);
        }
    }
}
