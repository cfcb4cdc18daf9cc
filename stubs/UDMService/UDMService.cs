// Stand-in for UDMService, the Intel Matrix Storage driver interface: a simulated storage controller whose
// RAID state a test or run sets, reached through the driver's management object.
namespace UDMService
{
    public interface IUSBManagement
    {
        bool IsRAIDInstalled();
    }

    public static class USBObjCreator
    {
        /// <summary>The simulated controller: true when its disks run as a RAID volume.</summary>
        public static bool RaidInstalled { get; set; }

        public static IUSBManagement Create()
        {
            return new USBManagement();
        }

        private class USBManagement : IUSBManagement
        {
            public bool IsRAIDInstalled()
            {
                return RaidInstalled;
            }
        }
    }
}
