/*
 * Wraps a USB device name in a bindable object. The constructor stores the name directly. The
 * setter raises PropertyChanged for USBDeviceNameProperty only when an ordinal comparison finds
 * the new name different.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace iSBNetworkHealthUtility
{
    public class USBDeviceItem : INotifyPropertyChanged
    {
        protected string m_strUSBDeviceName;
        #region Vars - Public
        public string USBDeviceNameProperty
        {
            set
            {
                if (!this.m_strUSBDeviceName.Equals(value))
                {
                    this.m_strUSBDeviceName = value;
                    this.OnPropertyChanged("USBDeviceNameProperty");
                }
            }
            get
            {
                return this.m_strUSBDeviceName;
            }
        }

        #endregion

        #region Constructor
        public USBDeviceItem(string strUSBDeviceName)
        {
            this.m_strUSBDeviceName = strUSBDeviceName;
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        // NOTIFY
        protected void OnPropertyChanged(string name)
        {
            // Reading the event into a local first means a handler removed on another thread after
            // the null check still leaves a non-null delegate to call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
