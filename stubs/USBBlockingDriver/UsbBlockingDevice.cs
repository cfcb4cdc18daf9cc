// Stand-in for the USB-blocking filter driver (a device driver and its control interface) that the
// IntelUSBProvider plug-in drives. One simulated driver per process: it keeps the block policy it is
// given, whether it monitors, the device classes plugged in, and refuses a plugged device whose class
// the policy blocks, telling its monitoring client.
using System;

namespace USBBlockingDriver
{
    public enum UsbDriverStatus
    {
        Success,
        DevicesConnected
    }

    public delegate void DeviceBlockedHandler(string classId);

    public class UsbBlockingDevice
    {
        public const uint PolicyDisable = 0x80000000;

        private static readonly UsbBlockingDevice device = new UsbBlockingDevice();
        private readonly object lockThis = new object();
        private uint policy;

        public static UsbBlockingDevice Open()
        {
            return device;
        }

        public event DeviceBlockedHandler DeviceBlocked;

        public bool IsConfigured { get; private set; }

        public bool IsMonitoring { get; private set; }

        public uint Policy
        {
            get { lock (lockThis) { return policy; } }
        }

        /// <summary>Device classes (policy bits) plugged in now.</summary>
        public uint ConnectedDevices { get; private set; }

        /// <summary>
        /// Without force, a policy that newly blocks a class of which a device is plugged in is refused.
        /// </summary>
        public UsbDriverStatus SetPolicy(uint newPolicy, bool force)
        {
            lock (lockThis)
            {
                if (!force && (Blocked(newPolicy) & ~Blocked(policy) & ConnectedDevices) != 0)
                {
                    return UsbDriverStatus.DevicesConnected;
                }
                policy = newPolicy;
                IsConfigured = true;
                return UsbDriverStatus.Success;
            }
        }

        public void StartMonitoring()
        {
            IsMonitoring = true;
        }

        public void StopMonitoring()
        {
            IsMonitoring = false;
        }

        /// <summary>
        /// A device of the given class arrives; returns false when the driver blocks it.
        /// </summary>
        public bool Plug(uint deviceClass, string classId)
        {
            DeviceBlockedHandler handler;
            lock (lockThis)
            {
                ConnectedDevices |= deviceClass;
                if (!IsMonitoring || (Blocked(policy) & deviceClass) == 0)
                {
                    return true;
                }
                handler = DeviceBlocked;
            }
            if (handler != null)
            {
                handler(classId);
            }
            return false;
        }

        private static uint Blocked(uint p)
        {
            return (p & PolicyDisable) != 0 ? 0 : p;
        }
    }
}
