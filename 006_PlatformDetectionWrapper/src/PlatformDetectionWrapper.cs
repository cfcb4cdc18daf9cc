using System;
using ManageabilityStack;

namespace PlatformDetectionWrapper
{
    public enum HV_ERROR
    {
        /// <summary>
        /// Numeric values are part of the contract; callers may compare raw integers, so zero must
        /// stay success.
        /// </summary>
        OS_NOT_SUPPORTED = (int)2,

        HARDWARE_NOT_SUPPORTED = (int)1,

        HV_OK = (int)0
    }

    public enum PlatformType
    { 
        QM57 = 7,
        Q57 = 6,
        GS45 = 5,
        B43AMT = 4,
        B43 = 3,
        Q43 = 2,
        Q35 = 1,
        Q45 = 0,
        /// <summary>
        /// Negative sentinel keeps unknown apart from every recognised chipset, all numbered from
        /// zero.
        /// </summary>
        unknown = (-1)
    }

    public enum PlatformValue
    {
        Value = 1,
        Premium = 0
    }



    /// <summary>
    /// Reads the platform: chipset, operating system support, the AMT firmware and its MEI/LMS driver. The
    /// platform is the host; its facts come from the management engine device (ManageabilityStack.AmtDevice).
    /// </summary>
    public class PlatformDetection
    {
        public PlatformDetection() { }

        private static AmtDevice Platform
        {
            get { return AmtDevice.Current; }
        }

        /// <summary>The chipset; msg receives its name.</summary>
        public PlatformType QueryPlatfrom(ref string msg)
        {
            PlatformType type;
            if (!Enum.TryParse(Platform.Chipset, out type) || !Enum.IsDefined(typeof(PlatformType), type))
            {
                type = PlatformType.unknown;
            }
            msg = type.ToString();
            return type;
        }

        /// <summary>Whether the platform has a management engine on a known AMT chipset (a B43 one may still lack AMT).</summary>
        public bool IsAmtSupport()
        {
            string msg = string.Empty;
            return Platform.Present && QueryPlatfrom(ref msg) != PlatformType.unknown;
        }

        /// <summary>A B43 chipset whose AMT has not been upgraded in.</summary>
        public bool IsB43WithoutAmt()
        {
            string msg = string.Empty;
            return QueryPlatfrom(ref msg) == PlatformType.B43;
        }

        public bool IsAmtDriverInstalled()
        {
            return Platform.DriverInstalled;
        }

        /// <summary>The AMT generation of the firmware, "major.0" (e.g. "6.0"); empty without AMT.</summary>
        public HV_ERROR GetAmtVersion(ref string version)
        {
            version = string.Empty;
            if (!IsAmtSupport())
            {
                return HV_ERROR.HARDWARE_NOT_SUPPORTED;
            }
            int major;
            if (!int.TryParse(Platform.Version.Split('.')[0], out major))
            {
                return HV_ERROR.HARDWARE_NOT_SUPPORTED;
            }
            version = major + ".0";
            return HV_ERROR.HV_OK;
        }

        /// <summary>The product runs on a supported operating system and a known chipset.</summary>
        public HV_ERROR ValidateItdPlatform()
        {
            string msg = string.Empty;
            if (!Platform.OsSupported)
            {
                return HV_ERROR.OS_NOT_SUPPORTED;
            }
            return QueryPlatfrom(ref msg) == PlatformType.unknown ? HV_ERROR.HARDWARE_NOT_SUPPORTED : HV_ERROR.HV_OK;
        }
    }
}
