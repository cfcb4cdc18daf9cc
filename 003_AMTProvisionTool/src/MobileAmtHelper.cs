/*
 * Static helpers over the shared wired and wireless NIC settings in CommonDef: one checks that
 * both NICs use DHCP and that the wired NIC has an OS address, and the other collects the distinct
 * domain names of the two NICs.
 */
using System;
using AMTProvisionTool;
using AMTProvisionTool.Properties;
using static MelsaVex.Helper.Utility.AmtProvUtility;

namespace AMTProvisionTool
{
    public class MobileAmtHelper
    {
        public static bool CheckNicSettings(ref string error)
        {
            AmtNetworkSettings wiredSettings = CommonDef.AmtWiredNicSettings;

            AmtNetworkSettings wironlessSettings = CommonDef.AmtWirelessNicSettings;

            bool WiredDhcpEnabled = wiredSettings.Dhcp;
            bool WiredIpEnabled = (!String.IsNullOrEmpty(wiredSettings.OsIp));
            bool WirelessDhcpEnabled = wironlessSettings.Dhcp;

            error = String.Empty;
            // DHCP is checked first, so a machine with static addressing and no wired IP reports
            // the DHCP error rather than the disconnected one.
            if (!WiredDhcpEnabled || !WirelessDhcpEnabled)
            {
                error = Resources.strDHCPErr;
                return false;
            }

            if (!WiredIpEnabled)
            {
                error = Resources.strAmtWiredNicDisconnected;
                return false;
            }

            return true;
        }
        public static string[] GetDnsList()
        {
            AmtNetworkSettings wiredSettings = CommonDef.AmtWiredNicSettings;
            AmtNetworkSettings wirelessSettings = CommonDef.AmtWirelessNicSettings;

            System.Collections.ArrayList list = new System.Collections.ArrayList();
            if (!String.IsNullOrEmpty(wiredSettings.Domain))
            {
                list.Add(wiredSettings.Domain);
            }
            // The wireless domain is skipped when it equals the wired one, ignoring case; e.g.
            // wired "Lab" and wireless "LAB" give one entry, and two empty domains give an empty
            // array.
            if (!String.IsNullOrEmpty(wirelessSettings.Domain) && !String.Equals(wiredSettings.Domain, wirelessSettings.Domain, StringComparison.OrdinalIgnoreCase))
            {
                list.Add(wirelessSettings.Domain);
            }

            return (String[])list.ToArray(typeof(String));
        }
    }

}
