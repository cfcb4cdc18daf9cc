/*
 * Holds the choices for an export as observable state: twelve check flags, two of them nullable,
 * that pick which setting and computer configuration groups are exported, plus an output file name
 * and a target directory. Each property setter compares the incoming value with its backing field
 * and, only when they differ, stores it and raises PropertyChanged with the property's own name
 * through OnPropertyChanged. A bound view therefore refreshes once per real change and not on
 * repeated assignments of the same value. The constructor writes every field directly, without
 * raising events, and fills in the defaults before any listener can subscribe.
 */
using System;
using System.ComponentModel;
using MelsaVex.Helper.Utility;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Export Configurations Data Source class
    /// </summary>
    public class ExportConfigurationsDataSource : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Nullable so this "all settings" flag can hold a third state besides true and false;
        /// nothing in this class keeps it in step with the individual setting flags that follow.
        /// </summary>
        private Nullable<Boolean> m_bAllSettingConfigurationsChecked;
        private Boolean m_bUserPrivilegeChecked;
        private Boolean m_bLocalComputerMgmtChecked;
        private Boolean m_bAdditionalSubnetsChecked;
        private Boolean m_bMonitorDataBackupRestoreChecked;
        private Boolean m_bSecurityCenterRequiredListChecked;
        private Boolean m_bHDFreeSpaceThresholgChecked;
        /// <summary>
        /// Nullable like the settings "all" flag, so it can hold a third state; this class does not
        /// derive it from, or push it into, the computer-group flags that follow.
        /// </summary>
        private Nullable<Boolean> m_bAllComputerConfigurationsChecked;
        private Boolean m_bUSBBlockingChecked;
        private Boolean m_bPowerUsageMonitorChecked;
        private Boolean m_bSoftwareHealthMonitorChecked;
        private Boolean m_bProvisioningToolChecked;
        /// <summary>
        /// Base name of the export file; the constructor builds it from today's date, and the
        /// setter replaces it whole.
        /// </summary>
        private string m_strFileName;
        /// <summary>
        /// Target folder for the export; it starts as whatever ISBNHUUtility.GetCurrentDirectory
        /// returns at construction and is not refreshed after that.
        /// </summary>
        private string m_strDirectory;
        #endregion
        #region Properties
        /// <summary>
        /// Property of AllSettingConfigurationsCheckedProperty
        /// </summary>
        public Nullable<Boolean> AllSettingConfigurationsCheckedProperty
        {
            get { return m_bAllSettingConfigurationsChecked; }
            set
            {
                // Nullable<bool>.Equals treats two nulls as equal and null as unequal to true or
                // false, so every move between the three states raises the event exactly once.
                if (!m_bAllSettingConfigurationsChecked.Equals(value))
                {
                    m_bAllSettingConfigurationsChecked = value;
                    // The string passed here must match the property name exactly, because
                    // listeners match on it; renaming the property without changing this literal
                    // silently stops view updates.
                    this.OnPropertyChanged("AllSettingConfigurationsCheckedProperty");
                }
            }
        }

        /// <summary>
        /// Property of UserPrivilegeCheckedProperty
        /// </summary>
        public Boolean UserPrivilegeCheckedProperty
        {
            get { return m_bUserPrivilegeChecked; }
            set
            {
                // Comparing before assigning keeps the event from firing when a bound control
                // writes back the value it just read.
                if (!m_bUserPrivilegeChecked.Equals(value))
                {
                    m_bUserPrivilegeChecked = value;
                    this.OnPropertyChanged("UserPrivilegeCheckedProperty");
                }
            }
        }

        /// <summary>
        /// Property of LocalComputerMgmtCheckedProperty
        /// </summary>
        public Boolean LocalComputerMgmtCheckedProperty
        {
            get { return m_bLocalComputerMgmtChecked; }
            set
            {
                if (!m_bLocalComputerMgmtChecked.Equals(value))
                {
                    m_bLocalComputerMgmtChecked = value;
                    this.OnPropertyChanged("LocalComputerMgmtCheckedProperty");
                }
            }
        }

        /// <summary>
        /// Property of AdditionalSubnetsCheckedProperty
        /// </summary>
        public Boolean AdditionalSubnetsCheckedProperty
        {
            get { return m_bAdditionalSubnetsChecked; }
            set
            {
                if (!m_bAdditionalSubnetsChecked.Equals(value))
                {
                    m_bAdditionalSubnetsChecked = value;
                    this.OnPropertyChanged("AdditionalSubnetsCheckedProperty");
                }
            }
        }

        /// <summary>
        /// Property of MonitorDataBackupRestoreCheckedProperty
        /// </summary>
        public Boolean MonitorDataBackupRestoreCheckedProperty
        {
            get { return m_bMonitorDataBackupRestoreChecked; }
            set
            {
                if (!m_bMonitorDataBackupRestoreChecked.Equals(value))
                {
                    m_bMonitorDataBackupRestoreChecked = value;
                    this.OnPropertyChanged("MonitorDataBackupRestoreCheckedProperty");
                }
            }
        }

        /// <summary>
        /// Property of SecurityCenterRequiredListCheckedProperty
        /// </summary>
        public Boolean SecurityCenterRequiredListCheckedProperty
        {
            get { return m_bSecurityCenterRequiredListChecked; }
            set
            {
                if (!m_bSecurityCenterRequiredListChecked.Equals(value))
                {
                    m_bSecurityCenterRequiredListChecked = value;
                    this.OnPropertyChanged("SecurityCenterRequiredListCheckedProperty");
                }
            }
        }

        /// <summary>
        /// Property of HDFreeSpaceThresholgCheckedProperty
        /// </summary>
        public Boolean HDFreeSpaceThresholgCheckedProperty
        {
            get { return m_bHDFreeSpaceThresholgChecked; }
            set
            {
                if (!m_bHDFreeSpaceThresholgChecked.Equals(value))
                {
                    m_bHDFreeSpaceThresholgChecked = value;
                    this.OnPropertyChanged("HDFreeSpaceThresholgCheckedProperty");
                }
            }
        }

        /// <summary>
        /// Property of AllComputerConfigurationsCheckedProperty
        /// </summary>
        public Nullable<Boolean> AllComputerConfigurationsCheckedProperty
        {
            get { return m_bAllComputerConfigurationsChecked; }
            set
            {
                // Same three-state comparison as the settings "all" flag: null to null is a no-op,
                // and null to true or false notifies.
                if (!m_bAllComputerConfigurationsChecked.Equals(value))
                {
                    m_bAllComputerConfigurationsChecked = value;
                    this.OnPropertyChanged("AllComputerConfigurationsCheckedProperty");
                }
            }
        }

        /// <summary>
        /// Property of USBBlockingCheckedProperty
        /// </summary>
        public Boolean USBBlockingCheckedProperty
        {
            get { return m_bUSBBlockingChecked; }
            set
            {
                if (!m_bUSBBlockingChecked.Equals(value))
                {
                    m_bUSBBlockingChecked = value;
                    this.OnPropertyChanged("USBBlockingCheckedProperty");
                }
            }
        }

        /// <summary>
        /// Property of SoftwareHealthMonitorCheckedProperty
        /// </summary>
        public Boolean SoftwareHealthMonitorCheckedProperty
        {
            get { return m_bSoftwareHealthMonitorChecked; }
            set
            {
                if (!m_bSoftwareHealthMonitorChecked.Equals(value))
                {
                    m_bSoftwareHealthMonitorChecked = value;
                    this.OnPropertyChanged("SoftwareHealthMonitorCheckedProperty");
                }
            }
        }

        /// <summary>
        /// Property of PowerUsageMonitorCheckedProperty
        /// </summary>
        public Boolean PowerUsageMonitorCheckedProperty
        {
            get { return m_bPowerUsageMonitorChecked; }
            set
            {
                if (!m_bPowerUsageMonitorChecked.Equals(value))
                {
                    m_bPowerUsageMonitorChecked = value;
                    this.OnPropertyChanged("PowerUsageMonitorCheckedProperty");
                }
            }
        }

        /// <summary>
        /// Property of ProvisioningToolCheckedProperty
        /// </summary>
        public Boolean ProvisioningToolCheckedProperty
        {
            get { return m_bProvisioningToolChecked; }
            set
            {
                // This flag follows the same compare, assign and notify order as the others;
                // assigning before notifying matters because handlers read the property back and
                // must see the new value.
                if (!m_bProvisioningToolChecked.Equals(value))
                {
                    m_bProvisioningToolChecked = value;
                    this.OnPropertyChanged("ProvisioningToolCheckedProperty");
                }
            }
        }

        /// <summary>
        /// Property of FileNameProperty
        /// </summary>
        public string FileNameProperty
        {
            get { return m_strFileName; }
            set
            {
                // An unchanged file name raises no event, so typing the same text again causes no
                // extra refresh.
                if (!m_strFileName.Equals(value))
                {
                    m_strFileName = value;
                    this.OnPropertyChanged("FileNameProperty");
                }
            }
        }

        /// <summary>
        /// Property of DirectoryProperty
        /// </summary>
        public string DirectoryProperty
        {
            get { return m_strDirectory; }
            set
            {
                // The directory setter follows the same rule as the file name: it notifies only
                // when the text actually differs.
                if (!m_strDirectory.Equals(value))
                {
                    m_strDirectory = value;
                    this.OnPropertyChanged("DirectoryProperty");
                }
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor of ExportConfigurationsDataSource class
        /// </summary>
        public ExportConfigurationsDataSource()
        {
            // The defaults are written to the fields and not through the properties, so
            // construction raises no PropertyChanged events. At that point nobody could be
            // subscribed anyway.
            m_bAllSettingConfigurationsChecked = true;
            m_bUserPrivilegeChecked = true;
            m_bLocalComputerMgmtChecked = true;
            m_bAdditionalSubnetsChecked = true;
            m_bMonitorDataBackupRestoreChecked = true;
            m_bSecurityCenterRequiredListChecked = true;
            m_bHDFreeSpaceThresholgChecked = true;
            m_bAllComputerConfigurationsChecked = true;
            m_bUSBBlockingChecked = true;
            m_bPowerUsageMonitorChecked = true;
            m_bSoftwareHealthMonitorChecked = true;
            // The provisioning tool is the only group left unchecked by default; all eleven other
            // flags, including both nullable "all" flags, start as true.
            m_bProvisioningToolChecked = false;

            // The formatted result of ToShortDateString is not kept, so these two lines leave no
            // state behind; the file name below reads System.DateTime.Today again itself.
            System.DateTime today = System.DateTime.Today;
            today.ToShortDateString();
            // Year, month and day are joined with hyphens and without zero padding, so year Y,
            // month 3 and day 5 give "Exported-Y-3-5-ITDSettings"; a two-digit month or day
            // lengthens the name.
            m_strFileName = "Exported-" + System.DateTime.Today.Year.ToString() + "-" +
                                System.DateTime.Today.Month.ToString() + "-" + System.DateTime.Today.Day.ToString() + "-" + "ITDSettings";

            // Taken once here, so a later change of the process directory does not update this
            // property.
            m_strDirectory = ISBNHUUtility.GetCurrentDirectory();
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
            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the null check and the call cannot leave the call on a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // The sender is this instance, and the argument carries only the property name, so
                // handlers must read the new value from the property itself.
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
