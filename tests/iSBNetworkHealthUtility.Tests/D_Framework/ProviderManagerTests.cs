using System;
using System.IO;
using System.Reflection;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.Management;
using MelsaVex.Provider.QueryProvider;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.Framework
{
    public class ProviderManagerTests
    {
        private static string BinDir
        {
            get { return Path.GetDirectoryName(typeof(ISBNHUProviderFactory).Assembly.Location); }
        }

        [Fact]
        public void GetProvider_LoadsThePlugInBesideBelteTix()
        {
            IBaseProvider provider = ISBNHUProviderManager.GetManager().GetProvider(ISBNHUProviderType.AutoUpdate);

            Assert.Equal("MelsaVex.Provider.ConfigProvider.AutoUpdateProvider", provider.GetType().FullName);
            Assert.Equal("AutoUpdateProvider.dll", Path.GetFileName(provider.GetType().Assembly.Location.Replace('\\', '/')));
            Assert.Same(provider, ISBNHUProviderManager.GetManager().GetProvider(ISBNHUProviderType.AutoUpdate));
        }

        [Fact]
        public void CreateProvider_WithoutThePlugIn_FallsBackToIntelUSBFaultProvider()
        {
            // A copy of BelteTix.dll alone in a folder finds no IntelUSBProvider.dll beside it.
            string dir = Path.Combine(Path.GetTempPath(), "D_Framework_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(typeof(ISBNHUProviderFactory).Assembly.Location, Path.Combine(dir, "BelteTix.dll"));
            Assembly copy = Assembly.LoadFile(Path.Combine(dir, "BelteTix.dll"));
            Type factory = copy.GetType(typeof(ISBNHUProviderFactory).FullName);
            object usb = Enum.Parse(copy.GetType(typeof(ISBNHUProviderType).FullName), "IntelUSB");

            object provider = factory.GetMethod("CreateProvider").Invoke(null, new object[] { usb });

            Assert.Equal("MelsaVex.Provider.ConfigProvider.IntelUSBFaultProvider", provider.GetType().FullName);
            Assert.True((bool)provider.GetType().GetMethod("IsFaultProvider").Invoke(provider, null));
        }

        [Theory]
        [InlineData(ISBNHUQueryProviderType.AMT, "MelsaVex.Provider.QueryProvider.AMTQueryProvider")]
        [InlineData(ISBNHUQueryProviderType.WMI, "MelsaVex.Provider.QueryProvider.WMIQueryProvider")]
        public void CreateQueryProvider_LoadsTheQueryPlugIn(ISBNHUQueryProviderType type, string className)
        {
            IInventoryQueryProvider provider = ISBNHUProviderFactory.CreateQueryProvider(type);

            Assert.Equal(className, provider.GetType().FullName);
            Assert.Equal(type, ((BaseInventoryQueryProvider)provider).Type);
        }

        [Fact]
        public void OnSystemEventAndClose_ReachTheCachedProviders()
        {
            File.Copy(typeof(IntelRegProvider).Assembly.Location, Path.Combine(BinDir, "IntelRegProvider.dll"), true);
            AppDomain.CurrentDomain.SetData(IntelRegProvider.CallsKey, null);
            ISBNHUProviderManager manager = ISBNHUProviderManager.GetManager();
            IBaseProvider provider = manager.GetProvider(ISBNHUProviderType.IntelReg);

            manager.OnSystemEvent(SystemEventType.Suspend);
            manager.Close();

            Assert.Equal("MelsaVex.Provider.ConfigProvider.IntelRegProvider", provider.GetType().FullName);
            Assert.Equal("OnSystemEvent:Suspend;Uninitialize;", AppDomain.CurrentDomain.GetData(IntelRegProvider.CallsKey));
            Assert.NotSame(provider, manager.GetProvider(ISBNHUProviderType.IntelReg));
        }
    }
}

namespace MelsaVex.Provider.ConfigProvider
{
    using MelsaVex.Helper.DataObject;

    /// <summary>
    /// A plug-in for the manager test: the test copies its own assembly to IntelRegProvider.dll
    /// beside BelteTix.dll, the factory loads it as the IntelReg provider, and the provider notes
    /// the calls it gets in the application domain (the loaded copy has statics of its own).
    /// </summary>
    public class IntelRegProvider : BaseProvider
    {
        public const string CallsKey = "D_Framework.IntelRegProvider";

        public IntelRegProvider() : base(ISBNHUProviderType.IntelReg) { }

        public override bool IsProviderAvailable() { return true; }

        public override BaseDataObject GetConfiguration(ConfigureContext context) { return null; }

        public override int SetConfiguration(ConfigureContext context, BaseDataObject dataobj) { return 0; }

        public override void OnSystemEvent(SystemEventType etype) { Note("OnSystemEvent:" + etype); }

        public override void Uninitialize() { Note("Uninitialize"); }

        private static void Note(string call)
        {
            AppDomain.CurrentDomain.SetData(CallsKey, AppDomain.CurrentDomain.GetData(CallsKey) + call + ";");
        }
    }
}
