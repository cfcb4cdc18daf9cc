/*
 * Binds the security event type to the provider registered as SecurityAppMonitor, which the base
 * class looks up and notifies on each NotifyProviderChanged call.
 */
using MelsaVex.Provider.Event;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Provider.Management;
using MelsaVex.Provider.DataType;

namespace MelsaVex.Service.Event
{
    class SecurityAppMonitorDispatcher : BaseEventDispatcher
    {
        public SecurityAppMonitorDispatcher()
            : base(ISBNHUEventType.ISBNHU_SECURITY_EVENT)
        { }

        /// <summary>
        /// Get provider instance
        /// </summary>
        /// <returns>An instance of IBaseProvider</returns>
        protected override IBaseProvider GetProvider()
        {
            // Stays null when no manager is available; the base class then skips notification.
            IBaseProvider provider = null;

            ISBNHUProviderManager providerManager = ISBNHUProviderManager.GetManager();
            if (providerManager != null)
            {
                // Looked up on every call, never cached.
                provider = providerManager.GetProvider(ISBNHUProviderType.SecurityAppMonitor);
            }

            return provider;
        }
    }
}
