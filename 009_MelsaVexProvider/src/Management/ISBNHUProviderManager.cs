/*
 * Keeps one lazily created process-wide manager that caches one provider instance per
 * ISBNHUProviderType. GetProvider creates a provider through ISBNHUProviderFactory on first
 * request and hands it out only while it reports itself activated, otherwise returning null. Close
 * uninitializes every cached provider and empties the cache. OnSystemEvent forwards a system event
 * to each cached provider. A single static lock serializes all of these.
 */
using System;
using System.Collections;

using MelsaVex.Helper.Logger;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.ConfigProvider;

namespace MelsaVex.Provider.Management
{
    /// <summary>
    /// This class provides the mechanism to mananger the providers
    /// </summary>
    public class ISBNHUProviderManager
    {
        //store provider
        private Hashtable vProviders;
        /// <summary>
        /// Static lock shared by singleton creation and every access to vProviders, so lookups,
        /// Close and event forwarding never overlap.
        /// </summary>
        private static object lockThis = new object();
        private ISBNHULogger logger;

        private static ISBNHUProviderManager manager;

        /// <summary>
        /// Uninitialize all provider instance
        /// </summary>
        private ISBNHUProviderManager()
        {
            vProviders = new Hashtable();
            logger = ISBNHULogger.GetLogger();            
        }

        /// <summary>
        /// Get Manager
        /// </summary>
        /// <returns></returns>
        public static ISBNHUProviderManager GetManager()
        {
            lock (lockThis)
            {
                if (manager == null)
                {
                    manager = new ISBNHUProviderManager();
                }
            }
            return manager;
        }

        /// <summary>
        /// Get specific type provider
        /// </summary>
        /// <param name="type">the type of provider</param>
        /// <returns>the instance of special provider</returns>
        public IBaseProvider GetProvider(ISBNHUProviderType type)
        {
            IBaseProvider provider = null;
            IBaseProvider temp = null;
            lock (lockThis)
            {
                // A cached provider is returned only if it reports activated on this call. An
                // inactive one stays cached and is not re-created, but can be returned later once
                // it reports active.
                if (vProviders.ContainsKey(type))
                {
                    temp = (IBaseProvider)vProviders[type]; ;
                    if (temp.IsProviderActived())
                        provider = temp;
                }
                else
                {
                    // If the factory returns null, nothing is cached, so the next call for this
                    // type tries to create it again.
                    temp = ISBNHUProviderFactory.CreateProvider(type);
                    if (temp != null)
                    {
                        // Cached before the activation check, so a provider that is inactive now
                        // is still kept for later calls.
                        vProviders.Add(type, temp);
                        if (temp.IsProviderActived())
                            provider = temp;
                        else
                            this.logger.Log(ISBNHULogLevel.Error, "GetProvider", "{0} is not activated", type.ToString());
                    }
                }
            }
            return provider;
        }

        /// <summary>
        /// Uninitialize all provider
        /// </summary>
        public void Close()
        {
            IBaseProvider provider;
            lock (lockThis)
            {
                foreach (ISBNHUProviderType type in this.vProviders.Keys)
                {
                    provider = (IBaseProvider)this.vProviders[type];
                    if (provider != null)
                    {
                        // A failure is logged and the loop goes on, so the remaining providers
                        // still get uninitialized.
                        try
                        {
                            provider.Uninitialize();
                        }
                        catch (Exception ex)
                        {
                            this.logger.Log(ISBNHULogLevel.Fatal, "ISBNHUProviderManager.Close", "Fail to uninitialize on {0} : {1}", type.ToString(), ex.Message);
                        }
                    }
                }
                // Cleared after the loop because a Hashtable cannot change while its keys are
                // enumerated. The next GetProvider then builds fresh instances.
                this.vProviders.Clear();
            }
        }

        public void OnSystemEvent(SystemEventType etype)
        {
            IBaseProvider provider;
            lock (lockThis)
            {
                foreach (ISBNHUProviderType type in this.vProviders.Keys)
                {
                    provider = (IBaseProvider)this.vProviders[type];
                    if (provider != null)
                    {
                        // Each exception is logged, so one provider's failure does not keep the
                        // event from the others.
                        try
                        {
                            provider.OnSystemEvent(etype);
                        }
                        catch (Exception ex)
                        {
                            this.logger.Log(ISBNHULogLevel.Fatal, "ISBNHUProviderManager.OnSystemEvent"
                                , "Fail on OnSystemEvent {0} of {1} : {2}", etype.ToString(), type.ToString(), ex.Message);
                        }
                    }
                }
            }
        }
    }
}
