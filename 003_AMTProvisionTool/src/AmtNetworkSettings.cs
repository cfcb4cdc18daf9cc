// The wizard's own copy of the AMT network settings, moved here from AmtProvisionWrapper.3.cs. It is left out of the
// build (see AMTProvisionTool.csproj and the README): its callers use AmtProvUtility.AmtNetworkSettings of the helper
// library, and this copy calls CommonRoutine.GetAmtNetworkSettings and GetAmtName, which do not exist.
#region Uses
using System;
using System.Net;
using System.Management;
using System.Net.NetworkInformation;
using MelsaVex.Helper.Utility;
using MelsaVex.Helper.Logger;

#endregion

namespace AMTProvisionTool
{
    /// <summary>
    /// The network values reported for AMT. The constructor sets defaults, then Refresh overwrites
    /// them from the system.
    /// </summary>
    public class AmtNetworkSettings
    {
        private string hostname;
        private string domain;
        private bool dhcp;
        private string osip;
        private string netMask;
        private string gateway;
        private string primaryDns;
        private string secondaryDns;
        private string amtip;
        private string amtName;

        public AmtNetworkSettings()
        {
            hostname = Dns.GetHostName();
            domain = CommonRoutine.GetCurrentDomain();
            dhcp = true;
            amtip = String.Empty;
            osip = String.Empty;
            netMask = String.Empty;
            gateway = "0.0.0.0";
            primaryDns = "0.0.0.0";
            secondaryDns = "0.0.0.0";
            Refresh();
        }

        /*
         * Refresh the class member
         */
        public void Refresh()
        {
            // The six values are passed by ref. The AMT address is recomputed only when this
            // returns true.
            if (CommonRoutine.GetAmtNetworkSettings(ref dhcp, ref osip, ref gateway,
                ref netMask, ref primaryDns, ref secondaryDns))
            {
                // Under DHCP the AMT address is the OS address. With static addressing it is the
                // one the AmtIp setter saved in the registry.
                if (dhcp)
                {
                    amtip = osip;
                }
                else
                {
                    amtip = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings,
                        CommonDef.ValueAmtIp) as string;
                    // A missing or non-string registry value gives null, which becomes an empty
                    // string, so amtip is never null after this branch.
                    if (String.IsNullOrEmpty(amtip))
                    {
                        amtip = String.Empty;
                    }
                }
            }
            // The name is recomputed on every Refresh, even when the settings read failed, using
            // the current dhcp value.
            amtName = CommonRoutine.GetAmtName(dhcp);
        }

        public string s4p
        {
            get { return String.Format("{0}:{1}:{2}:{3}:{4}", amtip,
                     netMask, gateway, primaryDns, secondaryDns); }
        }

        public string AmtName
        {
            get { return amtName; }
        }

        public string Hostname
        {
            get { return hostname; }
        }

        public string Domain
        {
            get { return domain; }
        }

        public bool Dhcp
        {
            get { return dhcp; }
        }

        public string OsIp
        {
            get { return osip; }
        }

        public string AmtIp
        {
            get { return amtip; }
            /**
             * save the amtip, because amtip should be assigned by customer.
             */
            set 
            { 
                amtip = value;
                // Saving the value lets a later Refresh with static addressing restore it from the
                // registry.
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings,
                        CommonDef.ValueAmtIp, value);
            }
        }

        public string Netmask
        {
            get { return netMask; }
        }

        public string DefaultGateway
        {
            get { return gateway; }
        }

        public string PrimaryDns
        {
            get { return primaryDns; }
        }

        public string SecondaryDns
        {
            get { return secondaryDns; }
        }

    }
}
