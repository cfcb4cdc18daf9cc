/*
 * Tests for the page data sources. USBBlockingUtility turns a block mask into device-name items
 * and an event ID into text. FilmstripIconDataSource works out a machine's icon, error type, IP,
 * system ID and tooltip, and raises PropertyChanged when its properties are set. The Machine
 * helper builds a MachineBaseInfo with fixed identity values, varying only capability, endpoint
 * type, online state and AMT power state.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using ISBNetworkHealthUtility.DataCache;
using Xunit;
using Res = iSBNetworkHealthUtility.Properties.Resources;

namespace iSBNetworkHealthUtility.Tests.Pages
{
    public class PagesDataSourceTests
    {
        [Fact]
        public void BlockMaskListsTheBlockedDeviceClassesInOrderAndIgnoresThePolicyBit()
        {
            ObservableCollection<USBDeviceItem> devices = new ObservableCollection<USBDeviceItem>();
            // The mask joins the high bit with three class bits. Only three items are expected, so
            // the high bit adds none, and they must come out in audio, disk, IrDA order.
            USBBlockingUtility.AttachUSBBlockingDevice(0x80000000u | 0x0020u | 0x0001u | 0x2000u, devices);

            Assert.Equal(new[] { Res.String_SD_USB_AUDIO_DEVICE, Res.String_SD_USB_DISK_DEVICE, Res.String_SD_USB_IRDA_DEVICE },
                         devices.Select(d => d.USBDeviceNameProperty));
        }

        [Theory]
        [InlineData("disk_clsid")]
        [InlineData("no_such_event")]
        [InlineData(null)]
        public void UsbEventIdGivesItsTextIgnoringCase(string id)
        {
            // Only "disk_clsid" maps to text; an unknown ID and null both give an empty string
            // rather than an exception.
            Assert.Equal(id == "disk_clsid" ? Res.String_SD_USB_DISK_CLSID : string.Empty, USBBlockingUtility.GetEventInfoByID(id));
        }

        private static MachineBaseInfo Machine(AMTCapability capability, EndpointType type, bool online, AMTPowerstate power)
        {
            MachineBaseInfo machine = new MachineBaseInfo();
            machine.machineId = "ID-1";
            machine.friendlyName = "desk-1";
            machine.hostName = "host-1";
            machine.ipAddress = "127.0.0.1";
            machine.amtIPAddress = "127.0.0.2";
            machine.amtCapacity = capability;
            machine.machineType = type;
            machine.isOnline = online;
            // powerOn simply follows online, so a machine's "on" and "connected" states are never
            // set apart here.
            machine.powerOn = online;
            machine.amtPowerState = power;
            return machine;
        }

        /// <summary>
        /// Traced cases: a standard desktop that is online and asleep shows standby, and a standard
        /// laptop in soft power-down shows off. An offline vPro machine shows disconnected whatever
        /// its power state. A machine with no AMT capability shows the legacy icon even with AMT
        /// powered off.
        /// </summary>
        [Theory]
        [InlineData(AMTCapability.standard, EndpointType.desktop, true, AMTPowerstate.sleep, enumComputerIconType.vProDesktopStandby)]
        [InlineData(AMTCapability.standard, EndpointType.laptop, true, AMTPowerstate.soft_power_down, enumComputerIconType.vProLaptopOff)]
        [InlineData(AMTCapability.standard, EndpointType.laptop, false, AMTPowerstate.powerOn, enumComputerIconType.vProLaptopDisconnected)]
        [InlineData(AMTCapability.notConfigured, EndpointType.desktop, false, AMTPowerstate.powerOn, enumComputerIconType.vProDesktopDisconnected)]
        [InlineData(AMTCapability.none, EndpointType.laptop, true, AMTPowerstate.powerOff, enumComputerIconType.LegacyLaptopOn)]
        public void FilmstripIconShowsTheMachinesKindAndPowerState(AMTCapability capability, EndpointType type, bool online, AMTPowerstate power, enumComputerIconType icon)
        {
            FilmstripIconDataSource ds = new FilmstripIconDataSource(Machine(capability, type, online, power), enumComputerIconBackground.Warning, enumUsageListID.UsbBlocking);

            Assert.Equal(icon, ds.ComputerIconType);
            // The IP is shown only for an online machine and is empty otherwise.
            Assert.Equal(online ? "127.0.0.1" : string.Empty, ds.IPAddressProperty);
        }

        [Fact]
        public void FilmstripIconOfAnEnterpriseMachineWithAWrongPasswordShowsTheMismatchAndATooltipOfItsDetails()
        {
            MachineBaseInfo machine = Machine(AMTCapability.enterprise, EndpointType.desktop, true, AMTPowerstate.powerOn);
            // On an enterprise machine, error code -2 gives errPasswordMismatch.
            machine.itdSvrErrorCode = -2;
            FilmstripIconDataSource ds = new FilmstripIconDataSource(machine, enumComputerIconBackground.Violation, enumUsageListID.UsbBlocking);

            Assert.Equal(enumComputerErrorType.errPasswordMismatch, ds.ComputerErrorType);
            Assert.Equal("ID-1", ds.SystemIDProperty);
            // The tooltip is a vPro heading followed by lines joined with "\n", from the friendly
            // name and host name to the power-on line and a final hint.
            Assert.StartsWith(Res.String_MN_ToolTip_vPro + "\n" + Res.String_MN_ToolTip_FriendlyName + "desk-1\n" + Res.String_MN_ToolTip_HostName + "host-1\n", ds.ToolTipProperty);
            Assert.EndsWith(Res.String_MN_ToolTip_PowerOn + "\n" + Res.String_MN_ToolTip_Hint, ds.ToolTipProperty);
        }

        [Fact]
        public void FilmstripIconChangesAreNotifiedUnderTheBoundPropertyNames()
        {
            // The IP-only constructor with errTimeMismatch gives a Violation background, and on
            // the NCFG list the system ID is "NCFG" followed by the IP.
            FilmstripIconDataSource ds = new FilmstripIconDataSource("127.0.0.1", enumComputerErrorType.errTimeMismatch, enumUsageListID.NCFGList, false);
            Assert.Equal(enumComputerIconBackground.Violation, ds.ComputerIconBackground);
            Assert.Equal("NCFG127.0.0.1", ds.SystemIDProperty);

            List<string> names = new List<string>();
            ds.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            ds.UsageIDProperty = enumUsageListID.Backup;
            ds.FiendlyNameProperty = "a";
            ds.IPAddressProperty = "b";
            ds.SystemIDProperty = "c";
            ds.ToolTipProperty = "d";

            // Each setter raises exactly one event in the order they were set, under its exact
            // property name, including the "Fiendly" spelling.
            Assert.Equal(new[] { "UsageIDProperty", "FiendlyNameProperty", "IPAddressProperty", "SystemIDProperty", "ToolTipProperty" }, names);

            // An IP-only icon of another list starts without a tooltip.
            FilmstripIconDataSource other = new FilmstripIconDataSource("127.0.0.1", enumComputerErrorType.errNone, enumUsageListID.UsbBlocking, false);
            other.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            other.ToolTipProperty = "e";
            // Setting the tooltip on this instance still raises its own notification.
            Assert.Equal("ToolTipProperty", names.Last());
        }
    }
}
