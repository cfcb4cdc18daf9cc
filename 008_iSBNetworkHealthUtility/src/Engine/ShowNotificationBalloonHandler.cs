/*
 * Turns provider events into tray balloon notifications. Init runs once: it creates a single
 * observer, starts the USB provider, and registers the observer for the USB log event and for the
 * software health security event, logging each registration result. When a provider delivers an
 * event, Handle passes its type and info string to the shared static TrayIconNotificationEvents.
 * Raise then picks the one event matching that type and calls its subscribers.
 */
using System;
using MelsaVex.Helper.Logger;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.Event;
using MelsaVex.Provider.Management;

namespace ISBNetworkHealthUtility
{
    public delegate void USBNotificationDelegate(string eventInfo);
    public delegate void AutoUpdateNotificationDelegate(string eventInfo);
    public delegate void SecurityAppNotificationDelegate(string eventInfo);

    /// <summary>
    /// The notifications the tray shows as balloons, each with the event string of its provider.
    /// </summary>
    public class TrayIconNotificationEventSource
    {
        public event USBNotificationDelegate USBNotificationEvent;
        public event AutoUpdateNotificationDelegate AutoUpdateNotificationEvent;
        public event SecurityAppNotificationDelegate SecurityAppNotificationEvent;

        /// <summary>
        /// Dispatches on the event type, and any other type raises nothing. Each handler is copied
        /// to a local before the null check, so a subscriber removed between the check and the call
        /// cannot cause a call on null.
        /// </summary>
        internal void Raise(ISBNHUEventType type, string eventInfo)
        {
            if (type == ISBNHUEventType.USB_LSM_LOG)
            {
                USBNotificationDelegate handler = USBNotificationEvent;
                if (handler != null) handler(eventInfo);
            }
            else if (type == ISBNHUEventType.SecurityEvent)
            {
                SecurityAppNotificationDelegate handler = SecurityAppNotificationEvent;
                if (handler != null) handler(eventInfo);
            }
            else if (type == ISBNHUEventType.AutoUpdateEvent)
            {
                AutoUpdateNotificationDelegate handler = AutoUpdateNotificationEvent;
                if (handler != null) handler(eventInfo);
            }
        }
    }

    /// <summary>
    /// Subscribes the tray to the events of the USB blocking and software health providers and
    /// passes them on as balloon notifications.
    /// </summary>
    public class ShowNotificationBalloonHandler : IObserver
    {
        public static readonly TrayIconNotificationEventSource TrayIconNotificationEvents = new TrayIconNotificationEventSource();
        private static ShowNotificationBalloonHandler s_observer;

        public static void Init()
        {
            // A repeated call returns here, so the observer is not created or registered a second
            // time.
            if (s_observer != null)
            {
                return;
            }
            s_observer = new ShowNotificationBalloonHandler();
            // Started here, as SATConfiguration starts the software health one, so it watches the driver.
            IBaseProvider usbProvider = ISBNHUProviderManager.GetManager().GetProvider(ISBNHUProviderType.IntelUSB);
            if (usbProvider != null)
            {
                usbProvider.Initialize();
            }
            Register(usbProvider, ISBNHUEventType.USB_LSM_LOG);
            Register(Configuration.SATConfiguration.GetProvider(), ISBNHUEventType.SecurityEvent);
        }

        private static void Register(IBaseProvider provider, ISBNHUEventType eventType)
        {
            // A missing provider is reported as EVENT_NOT_SUPPORTED instead of being called, so
            // Init still goes on to the next registration.
            EventRegisterResult result = provider == null ? EventRegisterResult.EVENT_NOT_SUPPORTED : provider.RegisterEvent(eventType, s_observer);
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "ShowNotificationBalloonHandler", "Register {0}: {1}", eventType, result);
        }

        public bool Handle(object sender, ISBNHUEventArgs e)
        {
            // Returns true whether or not anyone subscribed to the matching notification.
            TrayIconNotificationEvents.Raise(e.EventType, e.EventInfo);
            return true;
        }
    }
}
