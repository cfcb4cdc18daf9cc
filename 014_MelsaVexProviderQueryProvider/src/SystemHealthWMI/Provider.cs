namespace MelsaVex.Provider.QueryProvider.SystemHealthWMI
{
    //Provider states.
    public enum ProviderStatus
    {
        SUCCESS = 0,
        INTERNAL_ERROR = 1,
        LIB_ERROR = 2,
        COMMUNICATION_ERROR = 3,
        INVALID_ARGUMENT = 4,
        INVALID_COM_CONTEXT = 5,
        ANALYSIS_ERROR = 6,
        SECURITY_ISSUE_ERROR = 7,
        INVALID_STATE = 8,
        CONFIG_ONLY = 9,
        ALREADY_MONITORING = 10,
        DETECTUSBINSTALL = 11,

    }


    //Structure holds security center states.
    public struct SecurityCenter
    {
        public string Firewall;
        public string AutomaticUpdating;
        public string AntiSpyware; 
        public string AntiVirus;
        public string SecurityCenterinDomainDisabled;
    }
}
