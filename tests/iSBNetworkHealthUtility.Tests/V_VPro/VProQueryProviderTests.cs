/*
 * Checks the VPro inventory answer for USB blocking. On the local machine, a policy set through
 * IntelUSBProvider comes back, after a local refresh, as a serialized compliance object with the
 * same blocking mask. A machine registered under a new random ID gets InventoryTypeNotSupport and
 * no value.
 */
using System;
using ISBNetworkHealthUtility;
using ISBNetworkHealthUtility.DataCache;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Utility;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Provider.QueryProvider;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.VPro
{
    [Collection("AmtDevice")]
    public class VProQueryProviderTests
    {
        /// <summary>
        /// Bit flags that are OR-ed together, giving a mask of 0x18.
        /// </summary>
        const uint PRINTER = 0x0010, CAM = 0x0008;

        [Fact]
        public void TheLocalUSBBlockingAnswerCarriesThePolicySetThroughTheUSBProvider()
        {
            Assert.Equal(ProviderStatus.Success, new IntelUSBProvider().SetBlockPolicy(PRINTER | CAM, 1));
            // Refreshes the local machine after the policy is set and before the query reads it.
            DiscoveryEngine.GetManager().RefreshLocal();
            string value = null;

            // The local machine is addressed by its system UUID as a string. The answer comes back
            // through value as serialized text.
            Assert.Equal(InventoryQueryResult.Succeed, InventoryQueryEngine.GetInventoryQueryEngine().QueryDataField(
                ISBNHUUtility.GetLocalSystemUUID().ToString(), InventoryTypeConstant.VPRO, DataFieldConstant.USBBlocking, ref value));
            // The base class deserializes the text, and the result is cast to the USB blocking
            // type.
            var usb = (UsbBlockingComplianceObject)ComplianceBaseObject.Deserialize(value);
            Assert.True(usb.bConfigured && usb.bEnabled);
            Assert.Equal(PRINTER | CAM, usb.nBlockingType);
        }

        [Fact]
        public void ARemoteMachineIsNotServed()
        {
            InventoryQueryEngine engine = InventoryQueryEngine.GetInventoryQueryEngine();
            // A fresh GUID so that the ID matches no machine already known to the engine.
            string remote = Guid.NewGuid().ToString();
            engine.UpdateMachine(new MachineBaseInfo { machineId = remote, ipAddress = "127.0.0.9" });
            string value = null;

            // The query is refused as unsupported, and value stays null.
            Assert.Equal(InventoryQueryResult.InventoryTypeNotSupport, engine.QueryDataField(remote, InventoryTypeConstant.VPRO, DataFieldConstant.USBBlocking, ref value));
            Assert.Null(value);
        }
    }
}
