using System;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Utility;

namespace ISBNetworkHealthUtility.DataCache
{
    /// <summary>
    /// AMT capability of a machine. The filmstrip and the details page name the same states in two
    /// sets; each pair below has one value.
    /// </summary>
    public enum AMTCapability
    {
        AMT_UNKNOWN = 0,
        AMT_NOT_PRESENT = 1,
        none = AMT_NOT_PRESENT,
        AMT_PRESENT_INACTIVATED = 2,
        notConfigured = AMT_PRESENT_INACTIVATED,
        AMT_ENABLED = 3,
        standard = AMT_ENABLED,
        enterprise = 4
    }

    /// <summary>
    /// Power state of a machine as its AMT reports it (S0 is powered on).
    /// </summary>
    public enum AMTPowerstate
    {
        powerOn = 0,
        S0 = powerOn,
        sleep,
        hibernate,
        powerOff,
        soft_power_down
    }

    public enum EndpointType
    {
        desktop,
        laptop
    }

    public enum EndpointPlatform
    {
        VPRO,
        NON_VPRO
    }

    /// <summary>
    /// The cached description of one discovered machine, kept by the inventory engine and listed by
    /// the discovery engine.
    /// </summary>
    public class MachineBaseInfo
    {
        public string machineId = string.Empty;
        public string friendlyName = string.Empty;
        public string hostName = string.Empty;
        public string ipAddress = string.Empty;
        public string amtIPAddress = string.Empty;
        public string macAddress = string.Empty;
        public string os = string.Empty;
        public string itdVersion = string.Empty;
        public bool isOnline;
        public bool powerOn;
        public bool isRouter;
        public bool isServiceConnected;
        public AMTCapability amtCapacity = AMTCapability.AMT_UNKNOWN;
        public AMTPowerstate amtPowerState = AMTPowerstate.powerOff;
        public EndpointType machineType = EndpointType.desktop;
        public EndpointPlatform platform = EndpointPlatform.NON_VPRO;
        public AMTSKU amtSku;
        public int platformSKU;
        /// <summary>0 when the machine answered as configured; -1 to -4 give why it did not.</summary>
        public int itdSvrErrorCode;
        public AmtErrorCode AmtConnectionErrorCode;
        public AmtErrorCode IsClientAmtWorkingProperly;
    }
}
