/*
 * Holds bindable rows for a USB drive list and a data source that keeps those rows in an
 * observable collection. Each USBDriveItem setter compares the new value with the stored field and
 * raises PropertyChanged with the property's own name only when they differ. The constructor fills
 * the fields directly, so no events are raised while an item is being built. USBDriveDataSource
 * exposes the collection, whose adds and removes report themselves. Assigning a whole new
 * collection raises no event.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace AMTProvisionTool
{
    public class USBDriveItem : INotifyPropertyChanged
    {

        //USB labels(redirected letter), size, status(Ready or not)
        protected string m_strUSBLable;
        protected string m_strUSBSize;
        protected string m_strUSBStatus;
        protected bool m_bIsAvailable;
        protected bool m_bFirstItem;

        //USB drive object stored for look up with selection.
        protected object m_objUSBDrive;

        public string USBLableProperty
        {
            get { return m_strUSBLable; }
            set
            {
                // The static string.Equals compares by ordinal and handles null, so setting "8 GB"
                // over "8 GB" or null over null raises nothing.
                if (!string.Equals(this.m_strUSBLable, value))
                {
                    this.m_strUSBLable = value;
                    this.OnPropertyChanged("USBLableProperty");
                }
            }
        }
        public string USBSizeProperty
        {
            get { return m_strUSBSize; }
            set
            {
                if (!string.Equals(this.m_strUSBSize, value))
                {
                    this.m_strUSBSize = value;
                    this.OnPropertyChanged("USBSizeProperty");
                }
            }
        }
        public string USBStatusProperty
        {
            get { return m_strUSBStatus; }
            set
            {
                if (!string.Equals(this.m_strUSBStatus, value))
                {
                    this.m_strUSBStatus = value;
                    this.OnPropertyChanged("USBStatusProperty");
                }
            }
        }
        public bool IsAvailableProperty
        {
            get { return m_bIsAvailable; }
            set
            {
                // The value is only ever true or false, so an event is raised only when the flag
                // actually flips.
                if (!this.m_bIsAvailable.Equals(value))
                {
                    this.m_bIsAvailable = value;
                    this.OnPropertyChanged("IsAvailableProperty");
                }
            }
        }
        public bool FirstItemProperty
        {
            get { return m_bFirstItem; }
            set
            {
                if (!this.m_bFirstItem.Equals(value))
                {
                    this.m_bFirstItem = value;
                    this.OnPropertyChanged("FirstItemProperty");
                }
            }
        }
        public object USBDriveProperty
        {
            get { return m_objUSBDrive; }
            set
            {
                // object.Equals treats two nulls as equal and otherwise uses the stored object's
                // Equals override, so an equal but distinct drive object neither replaces the
                // stored reference nor raises an event.
                if (!object.Equals(this.m_objUSBDrive, value))
                {
                    this.m_objUSBDrive = value;
                    this.OnPropertyChanged("USBDriveProperty");
                }
            }
        }

        //The constructor method
        public USBDriveItem(string strUSBLable, string strUSBSize, string strUSBStatus, bool bIsAvailable, bool bFirstItem, object objUSBDrive)
        {
            // Writing the fields rather than going through the setters means construction never
            // calls OnPropertyChanged, and any initial value, including null, is kept as given.
            this.m_strUSBLable = strUSBLable;
            this.m_strUSBSize = strUSBSize;
            this.m_strUSBStatus = strUSBStatus;
            this.m_bIsAvailable = bIsAvailable;
            this.m_bFirstItem = bFirstItem;
            this.m_objUSBDrive = objUSBDrive;
        }


        //INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        //Method of raising PropertyChanged event.
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a handler that unsubscribes between the
            // null check and the call cannot leave a null being invoked.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public class USBDriveDataSource : INotifyPropertyChanged
    {
        protected ObservableCollection<USBDriveItem> m_strUSBDriveItems;
        public ObservableCollection<USBDriveItem> USBDriveCollectionProperty
        {
            get { return m_strUSBDriveItems; }
            set
            {
                // Any instance, including null, is stored without a comparison or a
                // PropertyChanged call. Only changes inside the currently held collection are
                // reported to listeners.
                this.m_strUSBDriveItems = value;
                //since ObservableCollection<T> has implemented the
                //INotifyCollectionChanged interface, so the collection change is notified automatically.
            }
        }

        public USBDriveDataSource()
            : base()
        {
            // The collection starts empty, so the property returns a usable collection until the
            // setter replaces it.
            this.m_strUSBDriveItems = new ObservableCollection<USBDriveItem>();
        }

        //INotifyPropertyChanged Members
        //Wrap the event handle delegate in the class USBDriveDataSource.
        //This is to prepare for inheritance
        public event PropertyChangedEventHandler PropertyChanged;
        //Method of raising PropertyChanged event.
        protected void OnPropertyChanged(string name)
        {
            // This uses the same local-copy guard as the item class, so removing a handler
            // concurrently cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

    }
        
}
