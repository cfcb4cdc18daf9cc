using MelsaVex.Provider.Event;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Provider.Management;
using MelsaVex.Provider.DataType;

namespace MelsaVex.Service.Event
{
	/// <summary>
	/// Event dispatcher for universal serial bus providers
	/// </summary>
    class USBEventDispatcher : BaseEventDispatcher
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public USBEventDispatcher()
            :   base(ISBNHUEventType.ISBNHU_USB_EVENT)
        {}

        /// <summary>
		/// Get provider instance
		/// </summary>
		/// <returns>An instance of IBaseProvider</returns>
		protected override IBaseProvider GetProvider()
		{
			// Null stays the result when no manager exists; the base class treats a null provider
			// as nothing to notify and skips the notice.
			IBaseProvider provider = null;

			ISBNHUProviderManager providerManager = ISBNHUProviderManager.GetManager();
			if(providerManager != null)
			{
                provider = providerManager.GetProvider(ISBNHUProviderType.IntelUSB);
			}

			return provider;
		}
    }
}
