/*
 * Exercises the tray program's engines with simulated devices and local settings. The inventory
 * test configures the simulated management engine, registers the local machine through discovery,
 * and queries its hardware asset by UUID. The other tests cover the compliance rules, the event
 * and message filters, the software-health configuration, USB notifications passed from the
 * blocking driver to the tray event, and a discovery scan of loopback addresses. The engines come
 * from static Get methods and keep state such as acknowledgements across calls, so tests use
 * GUID-based machine names to keep their entries apart.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ISBNetworkHealthUtility;
using ISBNetworkHealthUtility.Configuration;
using ISBNetworkHealthUtility.DataCache;
using ISBNetworkHealthUtility.Filter;
using iSBNetworkHealthUtility.Properties;
using ManageabilityStack;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Event;
using MelsaVex.Helper.MessageHistory;
using MelsaVex.Helper.Setting;
using MelsaVex.Helper.Utility;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Provider.Event;
using MelsaVex.Provider.QueryProvider;
using Microsoft.Win32;
using USBBlockingDriver;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.TrayApp
{
    [Collection("AmtDevice")]
    public class InventoryQueryEngineTests
    {
        [Fact]
        public void TheLocalMachineIsQueriedThroughTheAmtPlugIn()
        {
            AmtDevice device = AmtDevice.Reset();
            device.Present = true;
            device.Enabled = true;
            device.DriverInstalled = true;
            device.ProvisioningState = HeciMeInfo.ProvisioningStateEnum.Provisioned;
            // A fresh UUID keeps this machine distinct from any recorded in an earlier run.
            device.ComputerSystem = new AmtHardwareComputerSystem { UUID = Guid.NewGuid(), Manufacturer = "Maker", Product = "Model 7", ChassisPackageType = "Desktop" };
            device.Processors.Add(new AmtHardwareProcessor { Manufacturer = "CPU Maker", Version = "Family 6", ID = "0x306A9" });
            InventoryQueryEngine engine = InventoryQueryEngine.GetInventoryQueryEngine();
            // The query engine uses the simulated device's own admin credentials, so the query can
            // authenticate.
            engine.SetCredential(device.AdminUser, device.AdminPassword);
            // RefreshLocal records the local machine, so the engine can resolve the UUID read
            // below.
            DiscoveryEngine.GetManager().RefreshLocal();
            string localId = ISBNHUUtility.GetLocalSystemUUID().ToString();

            Hashtable asset = null;
            Assert.Equal(InventoryQueryResult.Success, engine.QueryInventoryType(localId, InventoryTypeConstant.AMTHardwareAsset, ref asset));
            Assert.Equal("Model 7", asset[DataFieldConstant.PT_COMPUTER_SYSTEM_Product]);
            string version = null;
            Assert.Equal(InventoryQueryResult.Success, engine.QueryDataField(localId, InventoryTypeConstant.AMTHardwareAsset, DataFieldConstant.PT_PROCESSOR_ID, ref version));
            Assert.Equal("0x306A9", version);
            // An identifier discovery never recorded gives NotSupportInventory instead of an
            // error.
            Assert.Equal(InventoryQueryResult.NotSupportInventory, engine.QueryInventoryType("no-such-machine", InventoryTypeConstant.AMTHardwareAsset, ref asset));
        }
    }

    public class EngineTests
    {
        private static ISBNHUMessageInfo Message(ulong id, DateTime time)
        {
            // Only the id, time and message kind matter to the rules; the id is kept as a string.
            return new ISBNHUMessageInfo { id = id.ToString(), datetime = time, messageInfoID = "SHM_POLICY_CHANGE" };
        }

        [Fact]
        public void TheComplianceLevelFollowsTheStateAndTheOpenMessagesOfTheObject()
        {
            ComplianceRuleEngine engine = ComplianceRuleEngine.GetEngine();
            string machine = "compliance-" + Guid.NewGuid();
            var usb = new UsbBlockingComplianceObject { bConfigured = true, bEnabled = true };

            // Configured and enabled with no messages rates Green.
            Assert.Equal(ComplianceRuleLevel.Green, engine.Rate(machine, usb));
            // A recent alert with UID 7 drops the rating to Yellow.
            usb.warningMessageList = "<Alerts><Alert UID=\"7\" Time=\"" + DateTime.Now.ToString("s") + "\" Type=\"USB_STARTED\" /></Alerts>";
            Assert.Equal(ComplianceRuleLevel.Yellow, engine.Rate(machine, usb));
            // Acknowledging USB message 7 for this machine brings the rating back to Green, so
            // acknowledged messages no longer count.
            InventoryQueryEngine.GetInventoryQueryEngine().AcknowledgeMessage(machine, MessageType.USB, 7);
            Assert.Equal(ComplianceRuleLevel.Green, engine.Rate(machine, usb));
            // A disabled feature rates Red, and an unconfigured one is not rated at all.
            usb.bEnabled = false;
            Assert.Equal(ComplianceRuleLevel.Red, engine.Rate(machine, usb));
            usb.bConfigured = false;
            Assert.Equal(ComplianceRuleLevel.ComplianceRuleNone, engine.Rate(machine, usb));

            var sam = new SecurityAppMonitorComplianceObject { appMonitorConfig = new SecurityAppMonitorConfigDataObject { bIsConfigured = true, bIsEnabled = true } };
            // A message 60 days old leaves the rating Green, while a new one makes it Yellow, so
            // old messages do not count.
            sam.msgInfoList = new ArrayList { Message(1, DateTime.Now.AddDays(-60)) };
            Assert.Equal(ComplianceRuleLevel.Green, engine.Rate(machine, sam));
            sam.msgInfoList.Add(Message(2, DateTime.Now));
            Assert.Equal(ComplianceRuleLevel.Yellow, engine.Rate(machine, sam));
        }

        [Fact]
        public void DiskSpaceBelowTheThresholdIsRed()
        {
            ComplianceRuleEngine engine = ComplianceRuleEngine.GetEngine();
            // With a threshold of 15, 14 rates Red and 15 Green, so a value equal to the threshold
            // passes.
            engine.SetHdSpaceUtilizeRule(15);

            Assert.Equal(ComplianceRuleLevel.Red, engine.RateFreeSpace(14));
            Assert.Equal(ComplianceRuleLevel.Green, engine.RateFreeSpace(15));
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("127.0.0.1", true)]
        [InlineData("127.0.0.9", false)]
        public void ABalloonIsShownOnlyForThisOrAMonitoredMachine(string sourceIp, bool shown)
        {
            var info = new ISBNHUEventInfo { isValid = true, srcIps = new ArrayList() };
            if (sourceIp != null)
            {
                info.srcIps.Add(sourceIp);
            }
            var context = new FilterContext();
            context.AddProperty(FilterContext.EventObj, info);

            Assert.Equal(shown, ITDFilterManager.GetManager().CheckInfo(FilterType.EventFilter, context));
        }

        [Fact]
        public void TheMessageFilterDropsAcknowledgedAndOldMessagesOfTheMachine()
        {
            string machine = "filter-" + Guid.NewGuid();
            // Only message 1 is acknowledged, and only for this machine.
            InventoryQueryEngine.GetInventoryQueryEngine().AcknowledgeMessage(machine, MessageType.SecurityApp, 1);
            var context = new FilterContext();
            context.AddProperty(FilterContext.MessageType, MessageType.SecurityApp);
            context.AddProperty(FilterContext.MachineID, machine);

            // Message 1 is dropped as acknowledged, message 2 as 60 days old, and only message 3
            // remains.
            ArrayList shown = ITDFilterManager.GetManager().CheckMessage(context, new ArrayList { Message(1, DateTime.Now), Message(2, DateTime.Now.AddDays(-60)), Message(3, DateTime.Now) });

            Assert.Equal(new[] { "3" }, shown.Cast<ISBNHUMessageInfo>().Select(m => m.id));
        }

        [Fact]
        public void TheSoftwareHealthConfigurationSetIsReadBackThroughTheProvider()
        {
            // Makes sure the settings root key exists; Close releases the handle at once.
            Registry.LocalMachine.CreateSubKey(RegistrySettingCatalog.SettingRoot).Close();
            SATConfiguration sat = SATConfiguration.GetConfiguration();
            var config = new SecurityAppMonitorConfigDataObject { bIsEnabled = true, AntiVirus = new MonitoredProcessInfo { bIsSelected = true }, Firewall = new MonitoredProcessInfo { bIsSelected = false } };

            // Empty strings are passed for the first two arguments of the set call.
            Assert.Equal(ErrorCodeCS.Success, sat.SetSecurityAppMonitorConfiguration(string.Empty, string.Empty, config));

            var read = (SecurityAppMonitorConfigDataObject)sat.GetSecurityAppMonitorConfiguration();
            Assert.True(read.bIsEnabled && read.AntiVirus.bIsSelected);
            Assert.False(read.Firewall.bIsSelected);
        }

        [Fact]
        public void ABlockedUSBDeviceReachesTheTrayAsAnEventItReads()
        {
            const uint PRINTER = 0x0010;
            string received = null;
            // The handler keeps the last notification text so it can be parsed after the plug.
            USBNotificationDelegate handler = text => received = text;
            ShowNotificationBalloonHandler.TrayIconNotificationEvents.USBNotificationEvent += handler;
            try
            {
                // Init runs before the plug so that the notification reaches the handler.
                ShowNotificationBalloonHandler.Init();
                new IntelUSBProvider().SetBlockPolicy(PRINTER, 1);
                UsbBlockingDevice.Open().Plug(PRINTER, "PRINTER_CLSID");
            }
            finally
            {
                // Removing the handler in finally stops later tests from writing into this test's
                // variable.
                ShowNotificationBalloonHandler.TrayIconNotificationEvents.USBNotificationEvent -= handler;
            }

            // The captured text is parsed back into an event object; the PRINTER_CLSID device
            // should map to its resource string with Warning severity.
            ISBNHUEventInfo info = ISBNHUEventInfo.ToEventObject(ISBNHUEventType.USBNotificationEvent, received);
            Assert.True(info.isValid);
            Assert.Equal(Resources.String_SD_USB_PRINTER_CLSID, USBBlockingUtility.GetEventInfoByID(info.eventInfoID));
            Assert.Equal(enumEventSeverity.Warning, info.eventSeverity);
        }

        [Fact]
        public void DiscoveryListsTheMachineAnsweringOnALoopbackAddressOfTheScope()
        {
            var scopes = new DiscoveryScopeSettings();
            scopes.SetDiscoveryScopes(new ArrayList { new DiscoveryRange { StartIP = "127.0.0.2", EndIP = "127.0.0.3", SourceIP = "0.0.0.0" } });
            scopes.IsAdditionalScanEnabled = true;
            var listener = new TcpListener(IPAddress.Parse("127.0.0.2"), 16992);
            listener.Start();
            try
            {
                DiscoveryEngine discovery = DiscoveryEngine.GetManager();
                discovery.InitScan();
                discovery.Scan();

                // The answering address lands in the success list as AMT_ENABLED, and the
                // inventory engine holds that same object.
                MachineBaseInfo found = discovery.GetSuccessList().Cast<MachineBaseInfo>().Single(m => m.ipAddress == "127.0.0.2");
                Assert.Equal(AMTCapability.AMT_ENABLED, found.amtCapacity);
                Assert.Same(found, InventoryQueryEngine.GetInventoryQueryEngine().GetBaseMachineInfo(found.machineId));
                // The address with no listener lands in the failed list with error code -1, and
                // nothing is pending once Scan returns.
                MachineBaseInfo refused = discovery.GetFailedList().Cast<MachineBaseInfo>().Single(m => m.ipAddress == "127.0.0.3");
                Assert.Equal(-1, refused.itdSvrErrorCode);
                Assert.Empty(discovery.GetPendingList());
            }
            finally
            {
                listener.Stop();
                // The additional scan is switched off again in finally so later tests are not
                // affected.
                scopes.IsAdditionalScanEnabled = false;
            }
        }
    }
}
