namespace MelsaVex.Provider.ActivationHelper
{
    /// <summary>
    /// The usage an activation task reports. Names of one usage share one value.
    /// </summary>
    public enum REGTYPE
    {
        REGTYPE_READONLY = 0,
        REGTYPE_ALL,
        REGTYPE_CIM_LICENSE,
        REGTYPE_LAUNCH,
        REGTYPE_REFRESH,
        REGTYPE_USBBLOCKING,
        ITD_B1 = REGTYPE_USBBLOCKING,
        REGTYPE_POWERUSAGE,
        PM = REGTYPE_POWERUSAGE,
        REGTYPE_DISABLELOCALMANAGEMENT,
        Configuration
    }
}
