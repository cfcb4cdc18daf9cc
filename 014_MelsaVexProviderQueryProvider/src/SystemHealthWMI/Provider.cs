namespace MelsaVex.Provider.QueryProvider.SystemHealthWMI
{
    // The provider states are MelsaVex.Provider.ConfigProvider.ProviderStatus.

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
