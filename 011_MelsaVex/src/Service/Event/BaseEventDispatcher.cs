using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.Event;

namespace MelsaVex.Service.Event
{
	/// <summary>
	/// Base class for event dispatchers.
	/// </summary>
    abstract class BaseEventDispatcher
    {
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="eno">event type.</param>
        public BaseEventDispatcher(ISBNHUEventType eno)
        {
            eventType = eno;
        }

		/// <summary>
		/// Get the event type
		/// </summary>
		/// <returns>The event type</returns>
		public ISBNHUEventType GetEventType()
		{
			return eventType;
		}	

		/// <summary>
		/// Notify configurable provider changes.
		/// </summary>
        public virtual void NotifyProviderChanged()
        {
            // The provider is looked up on every notice rather than cached, so each call uses
            // whatever the manager holds at that moment.
            IBaseProvider provider = GetProvider();
            if (provider != null)
            {
                // Any exception from the provider is swallowed, so a failing module never reaches
                // the caller; that notice is simply dropped.
                try
                {
                    provider.Notify();
                }
                catch
                { }
            }

        }

		/// <summary>
		/// Get provider instance
		/// </summary>
		/// <returns>An instance of IBaseProvider</returns>
		protected abstract IBaseProvider GetProvider();

        private ISBNHUEventType eventType;
    }
}
