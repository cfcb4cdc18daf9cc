/*
 * Groups eight separate data sources behind one observable object, so a view can bind to a single
 * root and reach each group's details through a property path. The constructor creates a new
 * instance of every group. Each property setter replaces a whole group and always raises
 * PropertyChanged with that property's name, with no equality check. Changes inside a group are
 * left to that group's own notification, not relayed through this object.
 */
using System;
using System.ComponentModel;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Acts only as a container: it holds no values of its own besides the eight references.
    /// </summary>
    public class SystemDetailsSource : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Each field refers to one group's data source; the objects are created in the constructor
        /// and can be swapped out whole through the matching property.
        /// </summary>
        private HDEncryptionDataSource m_DataEncryptionDS;
        private USBBlockingDataSource m_USBBlockingDS;
        private HDBackupRestoreDataSource m_HDBackupRestoreDS;
        private SecurityCenterDataSource m_SecurityCenterDS;
        private AmtSecurityCenterDataSource m_AmtSecurityCenterDS;
        private SystemAssetDataSource m_SystemAssetDS;
        private PowerStatisticsDataSource m_PowerStatisticsDS;
        private HDUtilizationDataSource m_HDUtilizationDS;
        #endregion
        #region Properties
        public HDEncryptionDataSource DataEncryptionDSProperty
        {
            get { return m_DataEncryptionDS; }
            set
            {
                // The reference is stored first and the event raised after, so handlers that read
                // the property see the new instance; even assigning the same instance notifies.
                m_DataEncryptionDS = value;
                // After this event, bindings whose path runs through this property read it again
                // and attach to the new data source.
                this.OnPropertyChanged("DataEncryptionDSProperty");
            }
        }
        public USBBlockingDataSource USBBlockingDSProperty
        {
            get { return m_USBBlockingDS; }
            set
            {
                m_USBBlockingDS = value;
                this.OnPropertyChanged("USBBlockingDSProperty");
            }
        }
        public HDBackupRestoreDataSource HDBackupRestoreDSProperty
        {
            get { return m_HDBackupRestoreDS; }
            set
            {
                m_HDBackupRestoreDS = value;
                this.OnPropertyChanged("HDBackupRestoreDSProperty");
            }
        }
        public SecurityCenterDataSource SecurityCenterDSProperty
        {
            get { return m_SecurityCenterDS; }
            set
            {
                m_SecurityCenterDS = value;
                this.OnPropertyChanged("SecurityCenterDSProperty");
            }
        }
        public AmtSecurityCenterDataSource AmtSecurityCenterDSProperty
        {
            get { return m_AmtSecurityCenterDS; }
            set
            {
                m_AmtSecurityCenterDS = value;
                this.OnPropertyChanged("AmtSecurityCenterDSProperty");
            }
        }
        public SystemAssetDataSource SystemAssetDSProperty
        {
            get { return m_SystemAssetDS; }
            set
            {
                m_SystemAssetDS = value;
                this.OnPropertyChanged("SystemAssetDSProperty");
            }
        }
        public PowerStatisticsDataSource PowerStatisticsDSProperty
        {
            get { return m_PowerStatisticsDS; }
            set
            {
                m_PowerStatisticsDS = value;
                this.OnPropertyChanged("PowerStatisticsDSProperty");
            }
        }

        public HDUtilizationDataSource HDUtilizationDSProperty
        {
            get { return m_HDUtilizationDS; }
            set
            {
                m_HDUtilizationDS = value;
                this.OnPropertyChanged("HDUtilizationDSProperty");
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Every group is created here with its own parameterless constructor, so all eight
        /// properties start as distinct, newly built instances.
        /// </summary>
        public SystemDetailsSource()
        {
            // The order of creation does not match the field order; no group receives another
            // group, so the order does not affect the result.
            this.m_USBBlockingDS = new USBBlockingDataSource();
            this.m_HDBackupRestoreDS = new HDBackupRestoreDataSource();
            this.m_DataEncryptionDS = new HDEncryptionDataSource();
            this.m_SecurityCenterDS = new SecurityCenterDataSource();
            this.m_AmtSecurityCenterDS = new AmtSecurityCenterDataSource();
            this.m_SystemAssetDS = new SystemAssetDataSource();
            m_PowerStatisticsDS = new PowerStatisticsDataSource();
            m_HDUtilizationDS = new HDUtilizationDataSource();
        }
        #endregion
        #region Property Change Event
        /// <summary>
        /// Property changed event subscribing
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This event will be called when a data field value changed
        /// </summary>
        /// <param name="name">Field name</param>
        protected void OnPropertyChanged(String name)
        {
            // Copying the delegate before the null check keeps a concurrent unsubscribe from
            // causing a call on a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
