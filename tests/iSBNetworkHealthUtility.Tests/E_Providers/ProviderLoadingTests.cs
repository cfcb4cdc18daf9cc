/*
 * Confirms that the provider manager loads each listed provider type from a DLL named after its
 * class, by checking both the type's full name and the file its assembly was loaded from. Being in
 * the SatLog collection, it does not run in parallel with other tests of that collection.
 */
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.Management;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.Providers
{
    [Collection("SatLog")]
    public class ProviderLoadingTests
    {
        [Theory]
        [InlineData(ISBNHUProviderType.AmtGeneralInfo, "AmtGeneralInfoProvider")]
        [InlineData(ISBNHUProviderType.AutoUpdate, "AutoUpdateProvider")]
        [InlineData(ISBNHUProviderType.IntelMST, "IntelMSTProvider")]
        [InlineData(ISBNHUProviderType.PowerUsage, "PowerUsageProvider")]
        [InlineData(ISBNHUProviderType.SecurityAppMonitor, "SecurityAppMonitorProvider")]
        [InlineData(ISBNHUProviderType.IntelUSB, "IntelUSBProvider")]
        public void TheManagerLoadsEachPlugInFromItsDll(ISBNHUProviderType type, string name)
        {
            var provider = ISBNHUProviderManager.GetManager().GetProvider(type);

            Assert.NotNull(provider);
            Assert.Equal("MelsaVex.Provider.ConfigProvider." + name, provider.GetType().FullName);
            // GetFileName drops the folder, so only the file name of the loading DLL is checked.
            Assert.Equal(name + ".dll", System.IO.Path.GetFileName(provider.GetType().Assembly.Location));
        }
    }
}
