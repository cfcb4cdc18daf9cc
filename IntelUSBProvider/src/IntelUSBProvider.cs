using System;
using System.IO;
using System.Xml;

using MelsaVex.Helper.Logger;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Event;
using MelsaVex.Helper.Utility;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.Event;
using BelteTix.QueryProvider;
using USBBlockingDriver;

namespace MelsaVex.Provider.ConfigProvider
{
    /// <summary>
    /// USB blocking provider: reads and writes the block policy of the USB-blocking driver. The
    /// service and the tray's balloon handler initialize it as master (the driver monitors and refused
    /// devices are logged to USBLog.xml); the console and the provisioning wizard use it as slave,
    /// for the policy only.
    /// </summary>
    public class IntelUSBProvider : BaseProvider
    {
        static string USBLOG = Path.Combine(ISBNHUUtility.GetCurrentDirectory(), "USBLog.xml");
        const uint USB_CONFIGURED = 0x10;
        const uint USB_MONITORING = 0x01;
        const uint DISK_DEVICE = 0x0020;
        static object lockLog = new object();

        private UsbBlockingDevice m_device;
        private bool m_bMaster = false;

        public IntelUSBProvider()
            : base(ISBNHUProviderType.IntelUSB)
        {
            m_device = UsbBlockingDevice.Open();
            AddEvent(ISBNHUEventType.USB_LSM_LOG);
        }

        /// <summary>
        /// Master: the driver starts monitoring and its refused devices are logged.
        /// </summary>
        public override bool Initialize()
        {
            if (m_device == null)
            {
                return false;
            }
            m_bMaster = true;
            m_device.DeviceBlocked += OnDeviceBlocked;
            m_device.StartMonitoring();
            Log(ISBNHULogLevel.INFORM, "IntelUSBProvider Initialize");
            return true;
        }

        /// <summary>
        /// Slave: policy access only; monitoring stays with the master.
        /// </summary>
        public bool InitializeAsSlave()
        {
            Log(ISBNHULogLevel.INFORM, "IntelUSBProvider InitializeAsSlave");
            return m_device != null;
        }

        public override void Uninitialize()
        {
            if (m_device != null && m_bMaster)
            {
                m_device.StopMonitoring();
                m_device.DeviceBlocked -= OnDeviceBlocked;
                m_bMaster = false;
            }
        }

        public override bool IsProviderAvailable()
        {
            return m_device != null;
        }

        public override BaseDataObject GetConfiguration(ConfigureContext context)
        {
            return null;
        }

        public override int SetConfiguration(ConfigureContext context, BaseDataObject dataobj)
        {
            return 0;
        }

        /// <summary>
        /// Status bits: USB_CONFIGURED (0x10) when a policy was written, USB_MONITORING (0x01) when
        /// the driver monitors.
        /// </summary>
        public uint IsMonitoringEnabled()
        {
            uint status = 0;
            if (m_device != null)
            {
                if (m_device.IsConfigured)
                    status |= USB_CONFIGURED;
                if (m_device.IsMonitoring)
                    status |= USB_MONITORING;
            }
            return status;
        }

        public uint GetBlockPolicy()
        {
            return m_device == null ? 0 : m_device.Policy;
        }

        /// <summary>
        /// Mode 0 refuses (CsApiBusy) a policy that blocks a class of which a device is plugged in;
        /// mode 1 writes it anyway. A failed write gives sche_mask_in_use.
        /// </summary>
        public ProviderStatus SetBlockPolicy(uint policy, uint mode)
        {
            try
            {
                UsbDriverStatus status = m_device.SetPolicy(policy, mode != 0);
                Log(ISBNHULogLevel.INFORM, "SetBlockPolicy {0:X} mode {1} : {2}", policy, mode, status);
                if (status == UsbDriverStatus.DevicesConnected)
                {
                    return ProviderStatus.CsApiBusy;
                }
                return ProviderStatus.Success;
            }
            catch (Exception e)
            {
                Log(ISBNHULogLevel.Error, "SetBlockPolicy failed : {0}", e.Message);
                return ProviderStatus.sche_mask_in_use;
            }
        }

        /// <summary>
        /// True while the driver monitors and its policy blocks USB disks.
        /// </summary>
        public bool IsUSBDriveBlocked()
        {
            uint policy = GetBlockPolicy();
            return (IsMonitoringEnabled() & USB_MONITORING) != 0
                && (policy & UsbBlockingDevice.PolicyDisable) == 0
                && (policy & DISK_DEVICE) != 0;
        }

        /// <summary>
        /// Driver state and the alerts of USBLog.xml between start and end.
        /// </summary>
        public override ComplianceBaseObject GetComplianceInfo(InventoryQueryContext context, DateTime start, DateTime end)
        {
            try
            {
                UsbBlockingComplianceObject compState = new UsbBlockingComplianceObject();
                uint policy = GetBlockPolicy();
                compState.bConfigured = (IsMonitoringEnabled() & USB_CONFIGURED) != 0;
                compState.bEnabled = (policy & UsbBlockingDevice.PolicyDisable) == 0;
                compState.nBlockingType = policy & ~UsbBlockingDevice.PolicyDisable;
                XmlDocument doc = LoadLog();
                XmlNodeList alerts = doc.DocumentElement.GetElementsByTagName("Alert");
                for (int i = alerts.Count - 1; i >= 0; i--)
                {
                    DateTime time = DateTime.Parse(((XmlElement)alerts[i]).GetAttribute("Time"));
                    if (time < start || time > end)
                    {
                        doc.DocumentElement.RemoveChild(alerts[i]);
                    }
                }
                compState.warningMessageList = doc.InnerXml;
                return compState;
            }
            catch (Exception e)
            {
                Log(ISBNHULogLevel.Error, "GetComplianceInfo failed : {0}", e.Message);
                return null;
            }
        }

        private void OnDeviceBlocked(string classId)
        {
            LogAlert(classId);
            ISBNHUEventInfo eventInfo = new ISBNHUEventInfo();
            eventInfo.eventInfoID = classId;
            eventInfo.eventSeverity = ISBNHUEventInfo.GetEventSeverityByID(ISBNHUEventType.USB_LSM_LOG, classId);
            string strEvent = ISBNHUEventInfo.ToEventString(ISBNHUEventType.USB_LSM_LOG, eventInfo);
            OnEvent(ISBNHUEventType.USB_LSM_LOG, new ISBNHUEventArgs(ISBNHUEventType.USB_LSM_LOG, strEvent));
        }

        private static XmlDocument LoadLog()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(USBLOG);
            }
            catch (Exception)
            {
                doc.LoadXml("<USBAlert/>");
            }
            return doc;
        }

        /// <summary>
        /// Appends an Alert in the format of IntelUSBFaultProvider: Time, Type, UID, Level.
        /// </summary>
        private void LogAlert(string szAlert)
        {
            try
            {
                lock (lockLog)
                {
                    XmlDocument doc = LoadLog();
                    XmlElement xmElem = doc.CreateElement("Alert");
                    xmElem.SetAttribute("Time", DateTime.Now.ToString());
                    xmElem.SetAttribute("Type", szAlert);
                    xmElem.SetAttribute("UID", doc.DocumentElement.ChildNodes.Count.ToString());
                    xmElem.SetAttribute("Level", "CRITICAL");
                    doc.DocumentElement.AppendChild(xmElem);
                    doc.Save(USBLOG);
                }
            }
            catch (Exception e)
            {
                Log(ISBNHULogLevel.Error, "LogAlert failed : {0}", e.Message);
            }
        }
    }
}
