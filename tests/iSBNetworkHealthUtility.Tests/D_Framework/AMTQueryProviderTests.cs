/*
 * Checks the AMT query provider end to end on the simulated device. The test fills the device with
 * hardware, one watchdog agent and a mixed event log, then connects an AmtSystem and stores it in
 * an InventoryQueryContext under the AMTSystem key. It then asks the factory-made provider for
 * three inventory types. Each query fills a Hashtable keyed by DataFieldConstant names: hardware
 * values come back as strings, while agents and the event log come back as serialized compliance
 * objects. The provider reports itself available while connected and not after Disconnect.
 */
using System;
using System.Collections;
using BelteTix.QueryProvider;
using ManageabilityStack;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.DataObject;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.Management;
using MelsaVex.Provider.QueryProvider;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.Framework
{
    [Collection("AmtDevice")]
    public class AMTQueryProviderTests
    {
        /// <summary>
        /// Builds an agent presence event in the text form the provider parses; agentId must have
        /// at least 13 characters or Substring throws.
        /// </summary>
        private static AmtEvent WatchdogEvent(string agentId, DateTime time, string state)
        {
            // The firmware names the agent by the first 13 characters of its id, before "...".
            return new AmtEvent
            {
                TimeStamp = time,
                EventSensorTypeStr = "System event",
                EventTypesStr = "Agent presence",
                EventDetailStr = "Agent " + agentId.Substring(0, 13) + " ... changed to " + state,
                EventDataStr = string.Empty
            };
        }

        [Fact]
        public void QueryInventoryType_ReadsAssetAgentsAndEventLogOfTheDevice()
        {
            // A random UUID, expected back in upper case.
            Guid uuid = Guid.NewGuid();
            DateTime t = new DateTime(2026, 3, 2, 10, 0, 0);
            AmtDevice device = AmtDevice.Reset();
            device.Present = true;
            device.Enabled = true;
            device.ProvisioningState = HeciMeInfo.ProvisioningStateEnum.Provisioned;
            device.ComputerSystem = new AmtHardwareComputerSystem { UUID = uuid, Manufacturer = "Maker", Product = "Model 7", ChassisPackageType = "Notebook" };
            device.Processors.Add(new AmtHardwareProcessor { Manufacturer = "CPU Maker", Version = "Family 6", ID = "0x306A9" });
            // Serial numbers are trimmed and each followed by a semicolon, giving A1;B2;. Sizes
            // are summed, 100 + 200 = 300 for media and 1024 + 2048 = 3072 for memory, all
            // returned as strings.
            device.MediaDevices.Add(new AmtHardwareMediaDevice { MaxMediaSize = 100, SerialNumber = " A1 " });
            device.MediaDevices.Add(new AmtHardwareMediaDevice { MaxMediaSize = 200, SerialNumber = "B2" });
            device.MemoryModules.Add(new AmtHardwareMemoryModule { Size = 1024 });
            device.MemoryModules.Add(new AmtHardwareMemoryModule { Size = 2048 });
            // Only the service agent is registered, so the firewall agent field comes back empty.
            device.Agents.Add(new AmtWatchdogAgent(new Guid(AgentPresence.ItdServiceWatchdog), "ITD service", 30, 60));
            device.EventLog.Add(WatchdogEvent(AgentPresence.ItdServiceWatchdog, t, "expired"));
            // Expired with the service within a minute: taken as the service's expiry and dropped.
            device.EventLog.Add(WatchdogEvent(AgentPresence.ItdFirewallWatchdog, t.AddSeconds(30), "expired"));
            device.EventLog.Add(WatchdogEvent(AgentPresence.ItdAntiVirusWatchdog, t.AddMinutes(5), "expired"));
            // An id outside the ITD agents; it leaves no entry in the log read below.
            device.EventLog.Add(WatchdogEvent("01234567-89AB-CDEF-0123-456789ABCDEF", t.AddMinutes(6), "expired"));
            // A non-agent event, kept with a zero prefix and severity Error.
            device.EventLog.Add(new AmtEvent { TimeStamp = t.AddMinutes(7), EventSensorTypeStr = "OS critical stop", EventTypesStr = "OS", EventDetailStr = "Stop", EventDataStr = string.Empty });
            // The credentials are taken from the device, so they match what Reset left there.
            AmtSystem system = new AmtSystem("localhost", 16992, device.AdminUser, device.AdminPassword, false, false);
            system.Connect();
            InventoryQueryContext context = new InventoryQueryContext();
            context.AddProperty(QueryContextContant.AMTSystem, system);
            IInventoryQueryProvider provider = ISBNHUProviderFactory.CreateQueryProvider(ISBNHUQueryProviderType.AMT);
            Assert.True(provider.IsProviderAvailable(context));

            Hashtable asset = null;
            Assert.Equal(InventoryQueryResult.Succeed, provider.QueryInventoryType(context, InventoryTypeConstant.AMTHardwareAsset, ref asset));
            Assert.Equal(uuid.ToString().ToUpper(), asset[DataFieldConstant.PT_COMPUTER_SYSTEM_UUID]);
            Assert.Equal("Model 7", asset[DataFieldConstant.PT_COMPUTER_SYSTEM_Product]);
            Assert.Equal("0x306A9", asset[DataFieldConstant.PT_PROCESSOR_ID]);
            Assert.Equal("300", asset[DataFieldConstant.PT_MEDIA_DEVICE_MaxMediaSize]);
            Assert.Equal("A1;B2;", asset[DataFieldConstant.PT_MEDIA_SERIALNUMBERS]);
            Assert.Equal("3072", asset[DataFieldConstant.PT_MEMORY_DEVICE_Size]);
            // No battery was added, so Present holds False as bool.ToString writes it.
            Assert.Equal(false.ToString(), asset[DataFieldConstant.PT_PORTABLE_BATTERY_Present]);

            Hashtable agents = null;
            Assert.Equal(InventoryQueryResult.Succeed, provider.QueryInventoryType(context, InventoryTypeConstant.AMTWatchDogAgent, ref agents));
            // Agent values are XML strings and must be deserialized with the expected type.
            ITDAgentComplianceObject service = (ITDAgentComplianceObject)ComplianceBaseObject.Deserialize(typeof(ITDAgentComplianceObject), (string)agents[DataFieldConstant.ITD_Service_Agent]);
            // Compared as Guid, so the case and format of AgentId do not matter.
            Assert.Equal(new Guid(AgentPresence.ItdServiceWatchdog), new Guid(service.AgentId));
            Assert.Equal("ITD service", service.Description);
            // The registered agent is reported as Stopped.
            Assert.Equal(WatchdogState.Stopped, service.State);
            Assert.Equal(string.Empty, agents[DataFieldConstant.ITD_Firewall_Agent]);

            Hashtable log = null;
            Assert.Equal(InventoryQueryResult.Succeed, provider.QueryInventoryType(context, InventoryTypeConstant.AMTEventLog, ref log));
            AMTEventLogComplianceObject events = (AMTEventLogComplianceObject)ComplianceBaseObject.Deserialize(typeof(AMTEventLogComplianceObject), (string)log[DataFieldConstant.AMT_WatchDog_Log]);
            // Five events give three entries, in event order: the service expiry at t, the other
            // agent expiry, and the OS stop.
            Assert.Equal(3, events.EventlogList.Count);
            ITDEventLogEntry first = (ITDEventLogEntry)events.EventlogList[0];
            ITDEventLogEntry second = (ITDEventLogEntry)events.EventlogList[1];
            ITDEventLogEntry stop = (ITDEventLogEntry)events.EventlogList[2];
            Assert.Equal(new object[] { "86FBD160-7D81", WatchdogState.Expired, EventSeverity.Critical, t }, new object[] { first.weakUUID, first.statechange, first.eventseverity, first.date });
            Assert.Equal("A6281977-1C8F", second.weakUUID);
            Assert.Equal(new object[] { "00000000-0000", EventSeverity.Error }, new object[] { stop.weakUUID, stop.eventseverity });

            system.Disconnect();
            // After Disconnect, the same context no longer makes the provider available.
            Assert.False(provider.IsProviderAvailable(context));
        }
    }
}
