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



    public class PlatformDetection
    {
        public PlatformDetection() { }
    }
}
