namespace MelsaVex.Helper.Constant
{
    /// <summary>
    /// The usages whose availability a platform SKU tells (bit flags of the SKU's low byte).
    /// Spellings of the same usage share a value.
    /// </summary>
    public enum ITDUsage
    {
        USBBlocking = 0x01,
        USBBlock = USBBlocking,
        ITD_USAGE_SECURE = USBBlocking,

        SoftwareHealthMonitor = 0x02,
        SecurityMonitor = SoftwareHealthMonitor,
        SecurityAppSCMAgent = SoftwareHealthMonitor
    }

    /// <summary>
    /// Answer of PlatformSKU.IsUsageAvailable.
    /// </summary>
    public enum PSkuErrorCode
    {
        Success = 0,
        NoError = Success,
        PSKU_ERROR_OK = Success,
        SUPPORTED = Success,
        NOT_SUPPORTED = 1,
        AMTError = 2,
        ITDServiceNotStarted = 3
    }

    /// <summary>
    /// Why AMT can not be used on a platform (the second byte of a platform SKU). Spellings of
    /// the same cause share a value.
    /// </summary>
    public enum AmtErrorCode
    {
        E_NO_ERROR = 0,
        NoAMT = 1,
        AMTNotPresent = 2,
        E_AMT_MISSING = AMTNotPresent,
        AMTOldVersion = 3,
        E_NO_LMS_EQUALTO9 = AMTOldVersion,
        NotB43 = 4,
        E_B43_INTERNAL_WIRELESS_WITHOUT_AMT_FW = NotB43,
        AMTNotSupportedOn44 = NotB43,
        StaticIP = 5,
        MEDriverNotPresent = 6,
        CouldNotConnectToLMS = 7,
        AMTDisabled = 8,
        E_AMT_NOT_ENABLED = AMTDisabled,
        NotConfigured = 9,
        E_AMT_NOT_CONFIGURED = NotConfigured,
        MicrosoftAppMonPwdChanged = 10,
        WirelessConnection = 11,
        E_AMT_WIRELESS_NO_WORKING = WirelessConnection,
        AmtConnectionFailedWireless = WirelessConnection
    }

    /// <summary>
    /// Reads a platform SKU: a negative SKU means the ITD service could not tell it; otherwise
    /// the low byte holds the available ITDUsage flags and the second byte the AmtErrorCode.
    /// </summary>
    public static class PlatformSKU
    {
        public const PSkuErrorCode ErrorSuccess = PSkuErrorCode.Success;

        public static PSkuErrorCode IsUsageAvailable(int sku, ITDUsage usage)
        {
            if (sku < 0)
            {
                return PSkuErrorCode.ITDServiceNotStarted;
            }
            if ((sku & (int)usage) != 0)
            {
                return PSkuErrorCode.Success;
            }
            return (GetAmtErrorCode(sku) != AmtErrorCode.E_NO_ERROR) ? PSkuErrorCode.AMTError : PSkuErrorCode.NOT_SUPPORTED;
        }

        public static AmtErrorCode GetAmtErrorCode(int sku)
        {
            if (sku < 0)
            {
                return AmtErrorCode.E_NO_ERROR;
            }
            return (AmtErrorCode)((sku >> 8) & 0xFF);
        }
    }
}
