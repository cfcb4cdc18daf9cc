using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace MelsaVex.Helper.Utility
{
    /// <summary>
    /// The Windows firewall, as far as the provisioning needs it.
    /// </summary>
    public class FirewallMgr
    {
        private static FirewallMgr s_fwMgr = null;

        private FirewallMgr()
        {
        }

        public static FirewallMgr GetFwMgr()
        {
            if (s_fwMgr == null)
            {
                s_fwMgr = new FirewallMgr();
            }
            return s_fwMgr;
        }

        /// <summary>
        /// Lets the Local Manageability Service (LMS) through the firewall. Throws when LMS is not
        /// installed or the rule can not be added.
        /// </summary>
        public void EnableLMSService()
        {
            string imagePath = null;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\LMS"))
            {
                if (key != null)
                {
                    imagePath = key.GetValue("ImagePath") as string;
                }
            }
            if (string.IsNullOrEmpty(imagePath))
            {
                throw new InvalidOperationException("LMS service is not installed");
            }
            imagePath = Environment.ExpandEnvironmentVariables(imagePath.Trim('"'));

            ProcessStartInfo info = new ProcessStartInfo("netsh",
                string.Format("advfirewall firewall add rule name=\"LMS\" dir=in action=allow program=\"{0}\" enable=yes", imagePath));
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            using (Process netsh = Process.Start(info))
            {
                netsh.WaitForExit();
                if (netsh.ExitCode != 0)
                {
                    throw new InvalidOperationException("netsh failed with " + netsh.ExitCode);
                }
            }
        }
    }
}
