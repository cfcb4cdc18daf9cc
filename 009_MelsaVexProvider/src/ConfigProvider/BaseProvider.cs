/*
 * Gives configuration providers a common base that holds the provider type, a logger and a table
 * of supported event types, each mapped to its own ISBNHUEvent. A subclass declares the events it
 * supports by calling AddEvent, usually from its constructor. Observers then subscribe through
 * RegisterEvent and UnregisterEvent, and the subclass raises an event through OnEvent. An event
 * type that was never added gets EVENT_NOT_SUPPORTED or false. The optional virtual members
 * default to a plain, non-fault, active provider with no compliance data.
 */
using System;
using System.Collections;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.DataObject;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.Event;
using BelteTix.QueryProvider;

namespace MelsaVex.Provider.ConfigProvider
{
    public abstract class BaseProvider : IBaseProvider
    {
        private ISBNHULogger logger;
        /// <summary>
        /// Keyed by ISBNHUEventType, with one ISBNHUEvent per type; it is protected so subclasses
        /// can read it directly.
        /// </summary>
        protected Hashtable supportEvents;
        private ISBNHUProviderType type;

        public abstract bool IsProviderAvailable();
        public abstract BaseDataObject GetConfiguration(ConfigureContext context);
        public abstract int SetConfiguration(ConfigureContext context, BaseDataObject dataobj);

        public BaseProvider(ISBNHUProviderType type)
        {
            this.type = type;
            logger = ISBNHULogger.GetLogger();
            supportEvents = new Hashtable();
        }

        /// <summary>
        /// Each entry is tagged with the runtime type name, so a subclass logs under its own class
        /// name. Nothing is logged if GetLogger returned null.
        /// </summary>
        protected void Log(ISBNHULogLevel level, string format, params object[] param)
        {
            if (logger != null)
            {
                logger.Log(level, GetType().ToString(), format, param);
            }
        }

        /// <summary>
        /// Adding a type a second time is ignored, so the existing event and its registered
        /// observers are kept.
        /// </summary>
        protected void AddEvent(ISBNHUEventType type)
        {
            if (!supportEvents.ContainsKey(type))
            {
                supportEvents.Add(type, new ISBNHUEvent(type));
            }
        }

        public ISBNHUProviderType Type
        {
            get
            {
                return type;
            }
        }

        /// <summary>
        /// Returns what the event's handlers return, or false when the type was never added.
        /// </summary>
        protected virtual bool OnEvent(ISBNHUEventType type, ISBNHUEventArgs e)
        {
            if (supportEvents.ContainsKey(type))
            {
                ISBNHUEvent evt = supportEvents[type] as ISBNHUEvent;
                return evt.OnEvent(e);
            }
            return false;
        }

        public virtual bool IsFaultProvider()
        {
            return false;
        }

        public virtual bool IsProviderActived()
        {
            return true;
        }

        public virtual ComplianceBaseObject GetComplianceInfo(InventoryQueryContext context, DateTime start, DateTime end)
        {
            return null;
        }

        public virtual EventRegisterResult RegisterEvent(ISBNHUEventType type, IObserver observer)
        {
            if (supportEvents.ContainsKey(type))
            {
                return (supportEvents[type] as ISBNHUEvent).RegisterEvent(observer);
            }
            return EventRegisterResult.EVENT_NOT_SUPPORTED;
        }

        public virtual EventRegisterResult UnregisterEvent(ISBNHUEventType type, IObserver observer)
        {
            if (supportEvents.ContainsKey(type))
            {
                return (supportEvents[type] as ISBNHUEvent).UnregisterEvent(observer);
            }
            return EventRegisterResult.EVENT_NOT_SUPPORTED;
        }

        public virtual bool Initialize()
        {
            return true;
        }

        public virtual void Uninitialize()
        {
        }

        public virtual void OnSystemEvent(SystemEventType etype)
        {
        }

        public virtual void Notify()
        {
        }
    }
}
