/*
 * Holds the observers for one event type and fires them through a single multicast delegate. Each
 * observer's Handle is wrapped once and remembered in subscribes, so unregistering removes the
 * delegate made for that observer. A lock keeps the map and the delegate in step when several
 * threads register or unregister at once.
 */
using System;
using System.Collections;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.Constant;
using MelsaVex.Provider.QueryProvider;
using MelsaVex.Helper.DataObject;

namespace MelsaVex.Provider.Event
{
    public class ISBNHUEvent
    {
        private readonly ISBNHUEventType eventType;
        private object lockThis = new object();
        public event ISBNHUEventHandler myEvent;
        /// <summary>
        /// Maps each observer to the delegate made for it; keys are compared with the observer's
        /// Equals and GetHashCode.
        /// </summary>
        private Hashtable subscribes;

        public ISBNHUEvent(ISBNHUEventType type)
        {
            eventType = type;
            subscribes = new Hashtable();
        }
        public ISBNHUEventType EventType
        {
            get
            {
                return eventType;
            }
        }

        public EventRegisterResult RegisterEvent(ConfigProvider.IObserver observer)
        {
            EventRegisterResult result = EventRegisterResult.EVENT_REGISTER_SUCCESS;
            lock (lockThis)
            {
                // Registering the same observer again returns OBSERVER_IS_REGISTERED, so no
                // observer is called twice for one event.
                if (subscribes.ContainsKey(observer))
                {
                    result = EventRegisterResult.OBSERVER_IS_REGISTERED;
                }
                else
                {
                    ISBNHUEventHandler eventHandler = new ISBNHUEventHandler(observer.Handle);
                    subscribes.Add(observer, eventHandler);
                    myEvent += eventHandler;
                }
            }

            return result;
        }

        public EventRegisterResult UnregisterEvent(ConfigProvider.IObserver observer)
        {
            EventRegisterResult result = EventRegisterResult.EVENT_REGISTER_SUCCESS;
            lock (lockThis)
            {
                if (!subscribes.ContainsKey(observer))
                {
                    result = EventRegisterResult.OBSERVER_NOT_REGISTERED;
                }
                else
                {
                    myEvent -= subscribes[observer] as ISBNHUEventHandler;
                    subscribes.Remove(observer);
                }
            }
            return result;
        }

        internal bool OnEvent(ISBNHUEventArgs e)
        {
            try
            {
                // Copying to a local first means an unregister on another thread cannot null the
                // field between the check and the call.
                ISBNHUEventHandler handler = myEvent;
                if (handler != null)
                {
                    // With several handlers, the call returns the last handler's result. A handler
                    // that throws stops the handlers after it, and the catch logs the exception
                    // and returns false.
                    return handler(this, e);
                }
            }
            catch (Exception ex)
            {
                ISBNHULogger logger = ISBNHULogger.GetLogger();
                logger.Log(ISBNHULogLevel.ERROR, "OnEvent", "Failed to fire event {0}: {1}", ex.GetType().ToString(), ex.Message);
            }
            return false;
        }
    }
}
