using System;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Logger;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.Management;

namespace ISBNetworkHealthUtility.Configuration
{
    /// <summary>
    /// Result of a configuration change; any other value is the provider's failure code.
    /// </summary>
    public enum ErrorCodeCS
    {
        Success = 0
    }

    /// <summary>
    /// The software health monitor's configuration of this machine, read and written through the
    /// SecurityAppMonitor provider.
    /// </summary>
    public class SATConfiguration
    {
        /// <summary>The configuration version this console speaks; the provider refuses older ones.</summary>
        private const string ClientVersion = "1.5";

        private static SATConfiguration s_configuration;
        private static readonly object s_lock = new object();

        public static SATConfiguration GetConfiguration()
        {
            lock (s_lock)
            {
                if (s_configuration == null)
                {
                    s_configuration = new SATConfiguration();
                }
                return s_configuration;
            }
        }

        private static IBaseProvider s_startedProvider;

        /// <summary>
        /// The SecurityAppMonitor provider of the provider manager, started (Initialize) on first use
        /// in this process and again when the manager created a new one.
        /// </summary>
        internal static IBaseProvider GetProvider()
        {
            IBaseProvider provider = ISBNHUProviderManager.GetManager().GetProvider(ISBNHUProviderType.SecurityAppMonitor);
            lock (s_lock)
            {
                if (provider != null && provider != s_startedProvider && provider.Initialize())
                {
                    s_startedProvider = provider;
                }
            }
            return provider;
        }

        private static ConfigureContext CreateContext(string user, string password)
        {
            ConfigureContext context = new ConfigureContext();
            context.AddProperty(ConfigureContextConstant.UserName, user);
            context.AddProperty(ConfigureContextConstant.Password, password);
            context.AddProperty(ConfigureContextConstant.ClientVersion, ClientVersion);
            return context;
        }

        /// <summary>
        /// A SecurityAppMonitorConfigDataObject, or null when the provider is not there.
        /// </summary>
        public BaseDataObject GetSecurityAppMonitorConfiguration()
        {
            IBaseProvider provider = GetProvider();
            if (provider == null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SATConfiguration", "SecurityAppMonitor provider not available");
                return null;
            }
            return provider.GetConfiguration(CreateContext(string.Empty, string.Empty));
        }

        public ErrorCodeCS SetSecurityAppMonitorConfiguration(string user, string password, SecurityAppMonitorConfigDataObject config)
        {
            IBaseProvider provider = GetProvider();
            if (provider == null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SATConfiguration", "SecurityAppMonitor provider not available");
                return (ErrorCodeCS)(-1);
            }
            return (ErrorCodeCS)provider.SetConfiguration(CreateContext(user, password), config);
        }
    }
}
