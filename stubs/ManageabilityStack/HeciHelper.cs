// Stand-in for the AMT SDK's HECI (MEI driver) access: the cached management engine information read from the
// simulated AmtDevice, the engine's provisioning state and mode types, and the SKU parser.
using System;
using MelsaVex.Helper.Utility;

namespace ManageabilityStack
{
    /// <summary>
    /// Cache of the engine information. It is read from the device when first asked for and on Refresh();
    /// its setters overwrite the cache only, as the provisioning tool does after it changed the engine.
    /// </summary>
    public class HeciHelper
    {
        private static readonly object _lock = new object();
        private static HeciHelper _helper;

        public static HeciHelper GetHeciHelper()
        {
            lock (_lock)
            {
                if (_helper == null)
                {
                    _helper = new HeciHelper();
                    _helper.Refresh();
                }
                return _helper;
            }
        }

        internal static void Drop()
        {
            lock (_lock)
            {
                _helper = null;
            }
        }

        public bool IsAvailable { get; set; }
        public AMTSKU? AmtSku { get; set; }
        public bool? AmtState { get; set; }
        public MeProvisioningMode.ProvisioningModeEnum? ProvisioningMode { get; set; }
        public HeciMeInfo.ProvisioningStateEnum? ProvisioningState { get; set; }
        public string VersionInString { get; set; }
        public bool? LegacyMode { get; set; }
        public string Pid { get; set; }

        /// <summary>Reads the engine again; without an engine or its MEI driver nothing is available.</summary>
        public void Refresh()
        {
            AmtDevice d = AmtDevice.Current;
            IsAvailable = d.Present && d.DriverInstalled;
            AmtSku = IsAvailable ? d.Sku : (AMTSKU?)null;
            AmtState = IsAvailable ? d.Enabled : (bool?)null;
            ProvisioningMode = IsAvailable ? d.ProvisioningMode : (MeProvisioningMode.ProvisioningModeEnum?)null;
            ProvisioningState = IsAvailable ? d.ProvisioningState : (HeciMeInfo.ProvisioningStateEnum?)null;
            VersionInString = IsAvailable ? d.Version : null;
            LegacyMode = IsAvailable ? d.LegacyMode : (bool?)null;
            Pid = IsAvailable ? d.Pid : null;
        }
    }

    public static class HeciMeInfo
    {
        /// <summary>
        /// Engine provisioning state. Its spellings share the three states: before provisioning,
        /// in provisioning (set up, waiting for configuration) and provisioned.
        /// </summary>
        public enum ProvisioningStateEnum
        {
            PreProvisioning = 0,
            Unprovisioned = 0,
            NotProvisioned = 0,
            InProvisioning = 1,
            PreProvisioned = 1,
            pssPRE = 1,
            Inactive_SPU = 1,
            Provisioned = 2,
            Post = 2,
            Activated = 2,
            IsvProvisioned = 2,
            Inactive_SPU_IF_ISV = 2
        }
    }

    public class MeProvisioningMode
    {
        /// <summary>Enterprise and EntACM, SmallBusiness and SMB are two spellings of one mode.</summary>
        public enum ProvisioningModeEnum
        {
            Disable = 0,
            Amt3,
            Amt4,
            CRA,
            EntPKI,
            EntACM,
            Enterprise = EntACM,
            SMB,
            SmallBusiness = SMB
        }

        public bool LegacyMode { get; set; }
        public ProvisioningModeEnum ProvisioningMode { get; set; }
    }

    public class MeCoreVersions
    {
    }

    public static class Utils
    {
        /// <summary>Reads the "Sku" firmware version entry: the SKU's number or its name.</summary>
        public static AMTSKU ParseAmtSku(string sku)
        {
            int value;
            if (int.TryParse(sku, out value))
            {
                return (AMTSKU)value;
            }
            AMTSKU parsed;
            return Enum.TryParse(sku, true, out parsed) ? parsed : default(AMTSKU);
        }
    }
}
