/*
 * Checks how the provider factory and manager resolve plug-ins and cache providers, and runs
 * serially because it touches the provider cache, a USBLog.xml beside the helper assembly and a
 * DLL written into the build folder. Two tests load a private copy of the factory assembly by
 * reflection from a temporary folder, so the copy's lookups see only that folder and it must
 * return its built-in fault provider. The manager test writes this test assembly into the build
 * folder as IntelRegProvider.dll. The IntelRegProvider class below then records each call it gets
 * in an AppDomain data slot, which the test reads back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MelsaVex.Helper.DataObject;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.Management;
using MelsaVex.Provider.QueryProvider;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.Framework
{
    /// <summary>
    /// Tests of shared state (the provider cache, USBLog.xml, the privilege setting) run with no
    /// other test beside them.
    /// </summary>
    [CollectionDefinition("D_Framework.Serial", DisableParallelization = true)]
    public class SerialCollection
    {
    }

    [Collection("D_Framework.Serial")]
    public class ProviderManagerTests
    {
        /// <summary>
        /// Folder the real factory assembly was loaded from; the manager test puts its plug-in copy
        /// here so the factory can find it.
        /// </summary>
        private static string BinDir
        {
            get { return Path.GetDirectoryName(typeof(ISBNHUProviderFactory).Assembly.Location); }
        }

        /// <summary>
        /// A copy of BelteTix.dll alone in a folder finds no IntelUSBProvider.dll beside it.
        /// </summary>
        private static object CreateUSBProviderFromACopyOfBelteTix()
        {
            // A new GUID-named folder per call keeps runs apart; File.Copy below would throw if
            // the target already existed.
            string dir = Path.Combine(Path.GetTempPath(), "D_Framework_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(typeof(ISBNHUProviderFactory).Assembly.Location, Path.Combine(dir, "BelteTix.dll"));
            // LoadFile loads the copy as a separate assembly whose types are distinct from the
            // compile-time ones, so every later step goes through reflection and FullName lookups.
            Assembly copy = Assembly.LoadFile(Path.Combine(dir, "BelteTix.dll"));
            Type factory = copy.GetType(typeof(ISBNHUProviderFactory).FullName);
            // The enum value has to come from the copy's own enum type, because Invoke rejects an
            // argument of this project's ISBNHUProviderType as the wrong type.
            object usb = Enum.Parse(copy.GetType(typeof(ISBNHUProviderType).FullName), "IntelUSB");
            // CreateProvider is static, so Invoke gets null as its target.
            return factory.GetMethod("CreateProvider").Invoke(null, new object[] { usb });
        }

        [Fact]
        public void CreateProvider_WithoutThePlugIn_FallsBackToIntelUSBFaultProvider()
        {
            object provider = CreateUSBProviderFromACopyOfBelteTix();

            // Compared by name, since the returned object's Type belongs to the copied assembly
            // and never equals a compile-time Type.
            Assert.Equal("MelsaVex.Provider.ConfigProvider.IntelUSBFaultProvider", provider.GetType().FullName);
            Assert.True((bool)provider.GetType().GetMethod("IsFaultProvider").Invoke(provider, null));
        }

        [Fact]
        public void IntelUSBFaultProvider_ReportsTheAlertsOfThePeriod()
        {
            DateTime t = DateTime.Now;
            // Alerts are written at t minus two days, t, and t plus two days, with UIDs -2, 0 and
            // 2; the window from t-1 to t+1 day keeps only UID 0.
            string log = Path.Combine(Path.GetDirectoryName(typeof(MelsaVex.Helper.Utility.ISBNHUUtility).Assembly.Location), "USBLog.xml");
            File.WriteAllText(log, "<USBAlert>" + string.Concat(new[] { -2, 0, 2 }.Select(d =>
                "<Alert Time=\"" + t.AddDays(d) + "\" Type=\"Disk\" UID=\"" + d + "\" Level=\"CRITICAL\" />")) + "</USBAlert>");
            try
            {
                object provider = CreateUSBProviderFromACopyOfBelteTix();
                UsbBlockingComplianceObject compliance = (UsbBlockingComplianceObject)provider.GetType().GetMethod("GetComplianceInfo")
                    .Invoke(provider, new object[] { null, t.AddDays(-1), t.AddDays(1) });

                // The warning list is itself XML, so it is parsed and only the UID attributes are
                // compared.
                Assert.Equal(new[] { "0" }, XDocument.Parse(compliance.warningMessageList).Root.Elements("Alert").Select(a => (string)a.Attribute("UID")));
            }
            finally
            {
                // Deleted in finally so later tests never read these alerts.
                File.Delete(log);
            }
        }

        [Theory]
        [InlineData(ISBNHUQueryProviderType.AMT, "MelsaVex.Provider.QueryProvider.AMTQueryProvider")]
        [InlineData(ISBNHUQueryProviderType.WMI, "MelsaVex.Provider.QueryProvider.WMIQueryProvider")]
        public void CreateQueryProvider_LoadsTheQueryPlugIn(ISBNHUQueryProviderType type, string className)
        {
            IInventoryQueryProvider provider = ISBNHUProviderFactory.CreateQueryProvider(type);

            Assert.Equal(className, provider.GetType().FullName);
            // Type is read through the base class, so the cast fails if the plug-in does not
            // derive from BaseInventoryQueryProvider.
            Assert.Equal(type, ((BaseInventoryQueryProvider)provider).Type);
        }

        [Fact]
        public void OnSystemEventAndClose_ReachTheCachedProviders()
        {
            // Overwrite is true so a DLL left by an earlier run is replaced instead of throwing.
            File.Copy(typeof(IntelRegProvider).Assembly.Location, Path.Combine(BinDir, "IntelRegProvider.dll"), true);
            // Clearing the slot first means the final assert sees only the calls made during this
            // test.
            AppDomain.CurrentDomain.SetData(IntelRegProvider.CallsKey, null);
            ISBNHUProviderManager manager = ISBNHUProviderManager.GetManager();
            IBaseProvider provider = manager.GetProvider(ISBNHUProviderType.IntelReg);

            // A second request must return the cached instance, not a new one.
            Assert.Same(provider, manager.GetProvider(ISBNHUProviderType.IntelReg));
            manager.OnSystemEvent(SystemEventType.Suspend);
            manager.Close();

            Assert.Equal("MelsaVex.Provider.ConfigProvider.IntelRegProvider", provider.GetType().FullName);
            // Close leads to Uninitialize after the event, so the log holds both calls in that
            // order.
            Assert.Equal("OnSystemEvent:Suspend;Uninitialize;", AppDomain.CurrentDomain.GetData(IntelRegProvider.CallsKey));
            // After Close the cache no longer holds the old instance, so the next request builds a
            // new one.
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
        /// <summary>
        /// A const is compiled into each caller, so the test and the loaded copy use the same key
        /// string even though their statics differ.
        /// </summary>
        public const string CallsKey = "D_Framework.IntelRegProvider";

        public IntelRegProvider() : base(ISBNHUProviderType.IntelReg) { }

        public override bool IsProviderAvailable() { return true; }

        public override BaseDataObject GetConfiguration(ConfigureContext context) { return null; }

        public override int SetConfiguration(ConfigureContext context, BaseDataObject dataobj) { return 0; }

        public override void OnSystemEvent(SystemEventType etype) { Note("OnSystemEvent:" + etype); }

        public override void Uninitialize() { Note("Uninitialize"); }

        private static void Note(string call)
        {
            // The first read returns null, which concatenates as empty, so after
            // OnSystemEvent(Suspend) the slot holds "OnSystemEvent:Suspend;" and later calls are
            // appended after it.
            AppDomain.CurrentDomain.SetData(CallsKey, AppDomain.CurrentDomain.GetData(CallsKey) + call + ";");
        }
    }
}
