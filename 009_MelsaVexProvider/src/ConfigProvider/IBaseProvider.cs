using System;
using System.Timers;

using MelsaVex.Helper.Logger;
using MelsaVex.Helper.DataObject;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.Event;
using BelteTix.QueryProvider;

namespace MelsaVex.Provider.ConfigProvider
{
    /// <summary>
    /// The interface has to be implemnted by all providers
    /// </summary>
    public interface IBaseProvider
    {
        /// <summary>
        /// Unlike the manager's own methods, this interface gives no rule on thread safety, so that
        /// is left to each provider.
        /// </summary>
        bool Initialize();

        void Uninitialize();

        bool IsProviderAvailable();

        ComplianceBaseObject GetComplianceInfo(InventoryQueryContext context, DateTime start, DateTime end);

        /// <summary>
        /// Register the event handler to some event
        /// </summary>
        /// <param name="type">the event type</param>
        /// <param name="observer">the observer</param>
        /// <returns>the result of register event</returns>
        EventRegisterResult RegisterEvent(ISBNHUEventType type, IObserver observer);

        /// <summary>
        /// Unregister event handler to some event
        /// </summary>
        /// <param name="type">the event type</param>
        /// <param name="observer">the registered observer</param>
        /// <returns>the result of unregister event</returns>
        EventRegisterResult UnregisterEvent(ISBNHUEventType type, IObserver observer);       

        /// <summary>
        /// Get configuration
        /// </summary>
        /// <param name="context">configuration context</param>
        /// <returns></returns>
        BaseDataObject GetConfiguration(ConfigureContext context);

        /// <summary>
        /// Set configuration
        /// </summary>
        /// <param name="context">configuration context</param>
        /// <param name="dataobj">configuration to be set</param>
        /// <returns>if it's sucesss, the return the error code, otherwise, return 0</returns>
        int SetConfiguration(ConfigureContext context, BaseDataObject dataobj);

        /// <summary>
        /// Separate from IsProviderActived; the manager only checks activation when deciding what
        /// to return.
        /// </summary>
        bool IsFaultProvider();

        /// <summary>
        /// Check whether it's activated for user
        /// </summary>
        /// <returns></returns>
        bool IsProviderActived();

        /// <summary>
        /// Received event on some system event
        /// </summary>
        void OnSystemEvent(SystemEventType etype);

        /// <summary>
        /// Told by the service that the provider's configuration changed
        /// </summary>
        void Notify();

    }

    /// <summary>
    /// The status of provider
    /// </summary>
    public enum ProviderStatus
    {
        /// <summary>
        /// Zero means success, matching SetConfiguration, which returns 0 on success.
        /// </summary>
        SUCCESS = 0,
        Success = SUCCESS,
        PROVIDER_SUCCESS = SUCCESS,
        INTERNAL_ERROR,
        LIB_ERROR,
        COMMUNICATION_ERROR,
        INVALID_ARGUMENT,
        INVALID_COM_CONTEXT,
        PROVIDER_INVALID_SCOPE = INVALID_COM_CONTEXT,
        ANALYSIS_ERROR,
        SECURITY_ISSUE_ERROR,
        INVALID_STATE,
        CONFIG_ONLY,
        ALREADY_MONITORING,
        DETECTUSBINSTALL,
        /// <summary>
        /// A USB device of a class the new policy blocks is plugged in.
        /// </summary>
        CsApiBusy = DETECTUSBINSTALL,
        INVALID_XML_FILE,
        /// <summary>
        /// The USB blocking driver refused to write the policy.
        /// </summary>
        sche_mask_in_use
    }

    /// <summary>
    /// The system event type
    /// </summary>
    public enum SystemEventType
    {
        /// <summary>
        /// Passed unchanged to every cached provider by ISBNHUProviderManager.OnSystemEvent.
        /// </summary>
        Unknown,
        Resume,
        StatusChange,
        Suspend,
        Shutdown
    }
}
