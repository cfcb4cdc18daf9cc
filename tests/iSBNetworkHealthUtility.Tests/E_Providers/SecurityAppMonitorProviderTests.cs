/*
 * Tests for the security-app-monitor provider and for the alert history that LogAlert keeps in
 * SatLog.xml next to its assembly. The first test creates the settings registry key, initializes
 * the provider, stores a configuration set through SetConfiguration, and checks it three ways:
 * read back for client "1.5", as the SoftwareHealthMonitor registry string, and as a logged enable
 * change. The other tests drive LogAlert directly: a time-window lookup, concurrent writes, and a
 * history file that was locked while an instance was built. Every test class in the "SatLog"
 * collection runs one at a time, because they all share the one file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.MessageHistory;
using MelsaVex.Provider.ConfigProvider;
using Microsoft.Win32;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.Providers
{
    /// <summary>Tests that open SatLog.xml (through LogAlert) run one at a time.</summary>
    [CollectionDefinition("SatLog")]
    public class SatLogCollection
    {
    }

    [Collection("SatLog")]
    public class SecurityAppMonitorProviderTests
    {
        /// <summary>
        /// Builds a context that carries only a client version; the test below expects a
        /// configuration for "1.5" and null for "1.0".
        /// </summary>
        private static ConfigureContext Client(string version)
        {
            var context = new ConfigureContext();
            context.AddProperty(ConfigureContextConstant.ClientVersion, version);
            return context;
        }

        [Fact]
        public void TheConfigurationSetIsStoredInTheRegistryReadBackAndItsChangeLogged()
        {
            // CreateSubKey opens the key if it already exists, so this only makes sure the
            // settings root is there; Close releases the handle at once.
            Registry.LocalMachine.CreateSubKey(RegistrySettingCatalog.SettingRoot).Close();
            var provider = new SecurityAppMonitorProvider();
            Assert.True(provider.Initialize());
            Thread.Sleep(2000); // the heartbeat's first read of the stored policy
            var config = new SecurityAppMonitorConfigDataObject
            {
                bIsEnabled = true,
                AntiVirus = new MonitoredProcessInfo { bIsSelected = true },
                Firewall = new MonitoredProcessInfo { bIsSelected = false },
            };

            // Stores a default set first, with bIsEnabled false, so the next call is a change to
            // enabled; 'before' is taken after this call so the compliance window covers only the
            // second one.
            provider.SetConfiguration(Client("1.5"), new SecurityAppMonitorConfigDataObject { AntiVirus = new MonitoredProcessInfo(), Firewall = new MonitoredProcessInfo() });
            DateTime before = DateTime.Now;

            // 0 is the success result of SetConfiguration.
            Assert.Equal(0, provider.SetConfiguration(Client("1.5"), config));

            var read = (SecurityAppMonitorConfigDataObject)provider.GetConfiguration(Client("1.5"));
            Assert.True(read.bIsEnabled && read.bIsConfigured && read.AntiVirus.bIsSelected);
            Assert.False(read.Firewall.bIsSelected);
            using (var key = Registry.LocalMachine.OpenSubKey(RegistrySettingCatalog.SettingRoot))
            {
                // The whole set sits in one string value as attribute pairs, so the check looks
                // for substrings.
                Assert.Contains("IsEnabled=\"True\"", (string)key.GetValue("SoftwareHealthMonitor"));
                Assert.Contains("AntiVirusSelected=\"True\"", (string)key.GetValue("SoftwareHealthMonitor"));
            }
            Assert.Null(provider.GetConfiguration(Client("1.0")));
            var compliance = (SecurityAppMonitorComplianceObject)provider.GetComplianceInfo(null, before, DateTime.Now);
            Assert.Contains(compliance.msgInfoList.Cast<ISBNHUMessageInfo>(), m => m.messageInfoID == "SHM_POLICY_ENABLE_CHANGE" && m.datetime >= before);
            Assert.Equal(3, compliance.appMonitorMappingTable.Count);
            provider.Uninitialize();
        }

        [Fact]
        public void AnAlertLoggedIsReadBackFromTheHistoryFileWithinItsTimeRange()
        {
            // A fresh GUID makes the entry unique among the entries that other tests and earlier
            // runs have left in the shared file.
            string id = Guid.NewGuid().ToString();
            DateTime now = DateTime.Now;
            Assert.True(new LogAlert().Log(new ISBNHUMessageInfo { id = id, datetime = now, eventSeverity = enumEventSeverity.Warning, messageInfoID = "SHM_POLICY_CHANGE" }));

            // A separate instance does the lookup, so the result does not depend on state held by
            // the instance that logged.
            var history = new LogAlert();
            var found = history.GetLog(now.AddMinutes(-1), now.AddMinutes(1)).Cast<ISBNHUMessageInfo>().Single(m => m.id == id);
            Assert.Equal("SHM_POLICY_CHANGE", found.messageInfoID);
            Assert.Equal(enumEventSeverity.Warning, found.eventSeverity);
            // A window that starts one second after the entry's time must leave it out, which
            // shows the lower bound is applied.
            Assert.DoesNotContain(history.GetLog(now.AddSeconds(1), now.AddMinutes(1)).Cast<ISBNHUMessageInfo>(), m => m.id == id);
        }

        [Fact]
        public void AlertsLoggedFromSeveralThreadsAreAllWrittenToTheHistoryFile()
        {
            string batch = Guid.NewGuid().ToString();
            var log = new LogAlert();
            bool[] written = new bool[16];
            // Sixteen threads share one LogAlert, and each stores the result of its own Log call
            // in its own slot.
            Parallel.For(0, written.Length, i => written[i] = log.Log(new ISBNHUMessageInfo { id = batch + i, datetime = DateTime.Now, messageInfoID = "SHM_POLICY_CHANGE" }));

            Assert.All(written, Assert.True);
            // The count is taken by batch prefix because the file also holds other tests' entries;
            // it must be exactly 16, so no concurrent write was lost.
            Assert.Equal(written.Length, new LogAlert().GetLog(DateTime.MinValue, DateTime.MaxValue).Cast<ISBNHUMessageInfo>().Count(m => m.id.StartsWith(batch)));
        }

        [Fact]
        public void AHistoryFileThatCouldNotBeReadIsNotOverwritten()
        {
            string id = Guid.NewGuid().ToString();
            Assert.True(new LogAlert().Log(new ISBNHUMessageInfo { id = id, datetime = DateTime.Now, messageInfoID = "SHM_POLICY_CHANGE" }));
            string file = Path.Combine(Path.GetDirectoryName(typeof(LogAlert).Assembly.Location), "SatLog.xml");
            LogAlert log;
            // FileShare.None keeps the file locked while the instance is constructed, so that
            // instance cannot read the file.
            using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                log = new LogAlert();
            }

            // The return value is ignored; the point is that this write must not replace the file
            // with only what the blocked instance loaded, so the earlier entry must still be
            // found.
            log.Log(new ISBNHUMessageInfo { id = Guid.NewGuid().ToString(), datetime = DateTime.Now, messageInfoID = "SHM_POLICY_CHANGE" });

            Assert.Contains(new LogAlert().GetLog(DateTime.MinValue, DateTime.MaxValue).Cast<ISBNHUMessageInfo>(), m => m.id == id);
        }
    }
}
