/*
 * Provider kinds numbered from zero in declaration order, used as cache keys.
 */
namespace MelsaVex.Provider.DataType
{
    public enum ISBNHUProviderType
    {
        IntelMST = 0,
        IntelDanbury,
        IntelUSB,
        PowerUsage,
        IntelReg,
        AutoUpdate,
        SecurityAppMonitor,
        AmtGeneralInfo
    }
}
