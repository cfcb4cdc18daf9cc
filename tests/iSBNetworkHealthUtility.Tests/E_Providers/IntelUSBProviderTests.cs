/*
 * Tests the USB blocking provider against the USBBlockingDriver simulation. A policy written
 * through one instance is read back through a new instance. A write with second argument 0 is
 * refused while a device of a newly blocked class is plugged in, but goes through with 1. An
 * initialized master instance blocks a plugged disk and logs it in its compliance data.
 */
using System;
using MelsaVex.Helper.DataObject;
using MelsaVex.Provider.ConfigProvider;
using USBBlockingDriver;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.Providers
{
    public class IntelUSBProviderTests
    {
        const uint CAM = 0x0008, DISK = 0x0020, PRINTER = 0x0010, DISABLE = 0x80000000;

        [Fact]
        public void TheBlockPolicySetIsReadBackAndMarksUSBConfigured()
        {
            var usb = new IntelUSBProvider();
            usb.InitializeAsSlave();

            Assert.Equal(ProviderStatus.Success, usb.SetBlockPolicy(PRINTER | DISABLE, 1));

            // A fresh instance reads the same value, so the policy lives outside the provider
            // object.
            Assert.Equal(PRINTER | DISABLE, new IntelUSBProvider().GetBlockPolicy());
            // The mask isolates the 0x10 bit, so the other bits of the monitoring flags are not
            // checked here.
            Assert.Equal(0x10u, usb.IsMonitoringEnabled() & 0x10u);
            usb.Uninitialize();
        }

        [Fact]
        public void ACheckedWriteIsRefusedWhileADeviceOfANewlyBlockedClassIsPluggedIn()
        {
            var usb = new IntelUSBProvider();
            // An empty policy first, so CAM counts as newly blocked in the writes below.
            usb.SetBlockPolicy(0, 1);
            UsbBlockingDevice.Open().Plug(CAM, "IMAGE_CLSID");

            // With a CAM device plugged in, the write with 0 is refused and leaves the policy at
            // 0; the same write with 1 succeeds.
            Assert.Equal(ProviderStatus.CsApiBusy, usb.SetBlockPolicy(CAM, 0));
            Assert.Equal(0u, usb.GetBlockPolicy());
            Assert.Equal(ProviderStatus.Success, usb.SetBlockPolicy(CAM, 1));
            Assert.Equal(CAM, usb.GetBlockPolicy());
        }

        [Fact]
        public void TheMasterMonitorsBlocksDrivesAndLogsTheRefusedDevice()
        {
            var master = new IntelUSBProvider();
            // Only this instance is initialized as master; the other instances are created only to
            // read state.
            Assert.True(master.Initialize());
            master.SetBlockPolicy(DISK, 1);

            Assert.True(new IntelUSBProvider().IsUSBDriveBlocked());
            // The master reports the full value 0x11, compared with just the 0x10 bit checked
            // after the slave write above.
            Assert.Equal(0x11u, master.IsMonitoringEnabled());
            // Plug returns false when the driver refuses the device, and the refusal is what shows
            // up in the log below.
            Assert.False(UsbBlockingDevice.Open().Plug(DISK, "DISK_CLSID"));
            var compliance = (UsbBlockingComplianceObject)master.GetComplianceInfo(null, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Contains("Type=\"DISK_CLSID\"", compliance.warningMessageList);

            master.Uninitialize();
            // After Uninitialize the same instance no longer reports drives as blocked.
            Assert.False(master.IsUSBDriveBlocked());
        }
    }
}
