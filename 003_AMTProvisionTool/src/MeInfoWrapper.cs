using System;
using ManageabilityStack;

namespace AMTProvisionTool
{
    /// <summary>
    /// Reads the management engine information (through HECI) into an APAmtInfo: enabled, SKU,
    /// version, provisioning state and mode, legacy mode and the PID of an AMT 3 engine. Without an
    /// engine or its driver the defaults of APAmtInfo stay (not enabled).
    /// </summary>
    public class MeInfoWrapper
    {
        public APAmtInfo Info
        {
            get
            {
                APAmtInfo info = new APAmtInfo();
                HeciHelper heci = HeciHelper.GetHeciHelper();
                info.provMode = new MeProvisioningMode();
                if (!heci.IsAvailable)
                    return info;

                info.bEnabled = heci.AmtState ?? false;
                info.amtsku = heci.AmtSku ?? info.amtsku;
                info.provState = heci.ProvisioningState ?? info.provState;
                info.provMode.ProvisioningMode = heci.ProvisioningMode ?? MeProvisioningMode.ProvisioningModeEnum.Disable;
                info.provMode.LegacyMode = heci.LegacyMode ?? false;
                info.pid = heci.Pid ?? string.Empty;

                // "major.minor[.hotfix[.build]]"
                string[] parts = (heci.VersionInString ?? string.Empty).Split('.');
                int[] numbers = new int[4];
                for (int i = 0; i < parts.Length && i < 4; i++)
                    int.TryParse(parts[i], out numbers[i]);
                info.AMTVersion = new AmtVersion(numbers[0], numbers[1], numbers[2], numbers[3]);
                return info;
            }
        }
    }
}
