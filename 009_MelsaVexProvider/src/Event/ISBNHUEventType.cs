namespace MelsaVex.Provider.Event
{
    /// <summary>
    /// The event types raised by providers and passed on by the service to the tray program.
    /// Names of one event at the provider, service and tray ends share one value.
    /// </summary>
    public enum ISBNHUEventType
    {
        USB_LSM_LOG = 0,
        ISBNHU_USB_EVENT = USB_LSM_LOG,
        USBNotificationEvent = USB_LSM_LOG,
        USB = USB_LSM_LOG,

        SecurityEvent = 1,
        ISBNHU_SECURITY_EVENT = SecurityEvent,
        SecurityAppNotificationEvent = SecurityEvent,

        AutoUpdateNotificationEvent = 2,

        /// <summary>
        /// Message sources; their names are compared with message ids by the tray program.
        /// </summary>
        AutoUpdateEvent = 3,
        ITDServiceEvent = 4,
        ITDUIEvent = 5,
        USBBlockingEvent = 6
    }

    /// <summary>
    /// The result of registering or unregistering an observer.
    /// </summary>
    public enum EventRegisterResult
    {
        EVENT_REGISTER_SUCCESS = 0,
        OBSERVER_IS_REGISTERED,
        OBSERVER_NOT_REGISTERED,
        EVENT_NOT_SUPPORTED
    }
}
