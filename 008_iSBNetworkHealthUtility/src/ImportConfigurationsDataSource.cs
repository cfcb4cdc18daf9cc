/*
 * Holds the state behind an import-configurations screen: a file name, a directory, a full path,
 * two nullable "all" flags and, for each configuration area, a Supported flag and a Checked flag,
 * plus two item collections tied to USB blocking and Software Health Monitor. The constructor
 * builds a default file name from today's date and takes the directory from a helper. It then
 * creates both collections before calling RestoreDefault, which resets every flag and empties the
 * full path and both collections. Clear runs the same reset. Most setters raise PropertyChanged
 * only when the value really changes, while the two collection setters raise it on every
 * assignment.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace iSBNetworkHealthUtility
{
    public class ImportConfigurationsDataSource : INotifyPropertyChanged
    {
		private string m_strFileName;
		private string m_strDirectory;
		private string m_strFullPathFilename;
		/// <summary>
		/// Nullable so it can also hold null besides true and false; Nullable&lt;bool&gt;.Equals
		/// handles a null current value, so this setter's comparison works in all three states.
		/// </summary>
		private bool? m_bAllSettingConfigurationsChecked;

		/// <summary>
		/// Each area below keeps a Supported and a Checked pair, and RestoreDefault gives both
		/// their starting values.
		/// </summary>
		private bool m_bUserPrivilegeSupported;
		private bool m_bUserPrivilegeChecked;

		private bool m_bLocalComputerMgmtSupported;
		private bool m_bLocalComputerMgmtChecked;

		private bool m_bAdditionalSubnetsSupported;
		private bool m_bAdditionalSubnetsChecked;

		private bool m_bMonitorDataBackupRestoreSupported;
		private bool m_bMonitorDataBackupRestoreChecked;

		private bool m_bSecurityCenterRequiredListSupported;
		private bool m_bSecurityCenterRequiredListChecked;

		private bool m_bHDFreeSpaceThresholgSupported;
		private bool m_bHDFreeSpaceThresholgChecked;

		private bool? m_bAllComputerConfigurationsChecked;

		private bool m_bUSBBlockingSupported;
		private bool m_bUSBBlockingChecked;
		private ObservableCollection<USBDeviceItem> m_USBDeviceItems;	//information tied to USB blocking

		private bool m_bSoftwareHealthMonitorSupported;
		private bool m_bSoftwareHealthMonitorChecked;
		private ObservableCollection<SoftwareHealthMonitorItem> m_SoftwareHealthMonitorItems;	//information tied to Software Health Monitor

		private bool m_bPowerUsageMonitorSupported;
		private bool m_bPowerUsageMonitorChecked;

		public event PropertyChangedEventHandler PropertyChanged;



		#region Member Properties

		public string FileNameProperty
		{
			get { return m_strFileName; }
			set
			{
				// The instance Equals call needs a non-null field; the constructor always sets one
				// first.
				if (!m_strFileName.Equals(value))
				{
					m_strFileName = value;
					OnPropertyChanged("FileNameProperty");
				}
			}
		}

		public string DirectoryProperty
		{
			get { return m_strDirectory; }
			set
			{
				if (!m_strDirectory.Equals(value))
				{
					m_strDirectory = value;
					OnPropertyChanged("DirectoryProperty");
				}
			}
		}

		public string FullPathFilenameProperty
		{
			get { return m_strFullPathFilename; }
			set
			{
				// RestoreDefault sets this to string.Empty rather than null, so this Equals call
				// has a non-null string to run on after construction or Clear.
				if (!m_strFullPathFilename.Equals(value))
				{
					m_strFullPathFilename = value;
					OnPropertyChanged("FullPathFilenameProperty");
				}
			}
		}

		public bool? AllSettingConfigurationsCheckedProperty
		{
			get { return m_bAllSettingConfigurationsChecked; }
			set
			{
				// Equals on bool? treats null as equal only to null, so switching between null and
				// false still counts as a change and raises the event.
				if (!m_bAllSettingConfigurationsChecked.Equals(value))
				{
					m_bAllSettingConfigurationsChecked = value;
					OnPropertyChanged("AllSettingConfigurationsCheckedProperty");
				}

			}
		}

		//User Privilege
		public bool UserPrivilegeSupportedProperty
		{
			// No setter: only RestoreDefault writes this field, always to true, so the value stays
			// fixed for the object's lifetime.
			get { return m_bUserPrivilegeSupported; }
		}
		public bool UserPrivilegeCheckedProperty
		{
			get { return m_bUserPrivilegeChecked; }
			set
			{
				if (!m_bUserPrivilegeChecked.Equals(value))
				{
					m_bUserPrivilegeChecked = value;
					OnPropertyChanged("UserPrivilegeCheckedProperty");
				}
			}
		}

		//Local Computer Management
		public bool LocalComputerMgmtSupportedProperty
		{
			// Read-only like UserPrivilegeSupportedProperty; RestoreDefault always sets it to
			// true.
			get { return m_bLocalComputerMgmtSupported; }
		}
		public bool LocalComputerMgmtCheckedProperty
		{
			get { return m_bLocalComputerMgmtChecked; }
			set
			{
				if (!m_bLocalComputerMgmtChecked.Equals(value))
				{
					m_bLocalComputerMgmtChecked = value;
					OnPropertyChanged("LocalComputerMgmtCheckedProperty");
				}
			}
		}

		//Additional Subnets
		public bool AdditionalSubnetsSupportedProperty
		{
			// Unlike the read-only Supported flags, this one can be set from outside;
			// RestoreDefault resets it to false.
			get { return m_bAdditionalSubnetsSupported; }
			set
			{
				if (!m_bAdditionalSubnetsSupported.Equals(value))
				{
					m_bAdditionalSubnetsSupported = value;
					OnPropertyChanged("AdditionalSubnetsSupportedProperty");
				}
			}
		}
		public bool AdditionalSubnetsCheckedProperty
		{
			get { return m_bAdditionalSubnetsChecked; }
			set
			{
				if (!m_bAdditionalSubnetsChecked.Equals(value))
				{
					m_bAdditionalSubnetsChecked = value;
					OnPropertyChanged("AdditionalSubnetsCheckedProperty");
				}
			}
		}

		//Monitor Data Backup/Restore
		public bool MonitorDataBackupRestoreSupportedProperty
		{
			get { return m_bMonitorDataBackupRestoreSupported; }
			set
			{
				if (!m_bMonitorDataBackupRestoreSupported.Equals(value))
				{
					m_bMonitorDataBackupRestoreSupported = value;
					OnPropertyChanged("MonitorDataBackupRestoreSupportedProperty");
				}
			}
		}
		public bool MonitorDataBackupRestoreCheckedProperty
		{
			get { return m_bMonitorDataBackupRestoreChecked; }
			set
			{
				if (!m_bMonitorDataBackupRestoreChecked.Equals(value))
				{
					m_bMonitorDataBackupRestoreChecked = value;
					OnPropertyChanged("MonitorDataBackupRestoreCheckedProperty");
				}
			}
		}

		//SecurityCenterRequiredList
		public bool SecurityCenterRequiredListSupportedProperty
		{
			get { return m_bSecurityCenterRequiredListSupported; }
			set
			{
				if (!m_bSecurityCenterRequiredListSupported.Equals(value))
				{
					m_bSecurityCenterRequiredListSupported = value;
					OnPropertyChanged("SecurityCenterRequiredListSupportedProperty");
				}
			}
		}
		public bool SecurityCenterRequiredListCheckedProperty
		{
			get { return m_bSecurityCenterRequiredListChecked; }
			set
			{
				if (!m_bSecurityCenterRequiredListChecked.Equals(value))
				{
					m_bSecurityCenterRequiredListChecked = value;
					OnPropertyChanged("SecurityCenterRequiredListCheckedProperty");
				}
			}
		}

		//HDFreeSpaceThresholg
		public bool HDFreeSpaceThresholgSupportedProperty
		{
			get { return m_bHDFreeSpaceThresholgSupported; }
			set
			{
				if (!m_bHDFreeSpaceThresholgSupported.Equals(value))
				{
					m_bHDFreeSpaceThresholgSupported = value;
					OnPropertyChanged("HDFreeSpaceThresholgSupportedProperty");
				}
			}
		}
		public bool HDFreeSpaceThresholgCheckedProperty
		{
			get { return m_bHDFreeSpaceThresholgChecked; }
			set
			{
				if (!m_bHDFreeSpaceThresholgChecked.Equals(value))
				{
					m_bHDFreeSpaceThresholgChecked = value;
					OnPropertyChanged("HDFreeSpaceThresholgCheckedProperty");
				}
			}
		}

		public bool? AllComputerConfigurationsCheckedProperty
		{
			get { return m_bAllComputerConfigurationsChecked; }
			set
			{
				// Same nullable comparison as AllSettingConfigurationsCheckedProperty, so moving
				// between null, true and false each raises the event.
				if (!m_bAllComputerConfigurationsChecked.Equals(value))
				{
					m_bAllComputerConfigurationsChecked = value;
					OnPropertyChanged("AllComputerConfigurationsCheckedProperty");
				}
			}
		}

		public bool USBBlockingSupportedProperty
		{
			get { return m_bUSBBlockingSupported; }
			set
			{
				if (!m_bUSBBlockingSupported.Equals(value))
				{
					m_bUSBBlockingSupported = value;
					OnPropertyChanged("USBBlockingSupportedProperty");
				}
			}
		}
		public bool USBBlockingCheckedProperty
		{
			get { return m_bUSBBlockingChecked; }
			set
			{
				if (!m_bUSBBlockingChecked.Equals(value))
				{
					m_bUSBBlockingChecked = value;
					OnPropertyChanged("USBBlockingCheckedProperty");
				}
			}
		}

		public ObservableCollection<USBDeviceItem> USBDeviceItemsProperty
		{
			get { return m_USBDeviceItems; }
			set
			{
				// There is no equality check, so assigning the same collection still raises the
				// event. RestoreDefault later calls Clear on whatever collection this field holds,
				// so it expects a non-null one.
				m_USBDeviceItems = value;
				OnPropertyChanged("USBDeviceItemsProperty");
			}
		}

		//Software Health Monitor
		public bool SoftwareHealthMonitorSupportedProperty
		{
			get { return m_bSoftwareHealthMonitorSupported; }
			set
			{
				if (!m_bSoftwareHealthMonitorSupported.Equals(value))
				{
					m_bSoftwareHealthMonitorSupported = value;
					OnPropertyChanged("SoftwareHealthMonitorSupportedProperty");
				}
			}
		}
		public bool SoftwareHealthMonitorCheckedProperty
		{
			get { return m_bSoftwareHealthMonitorChecked; }
			set
			{
				if (!m_bSoftwareHealthMonitorChecked.Equals(value))
				{
					m_bSoftwareHealthMonitorChecked = value;
					OnPropertyChanged("SoftwareHealthMonitorCheckedProperty");
				}
			}
		}

		public ObservableCollection<SoftwareHealthMonitorItem> SoftwareHealthMonitorItemsProperty
		{
			get { return m_SoftwareHealthMonitorItems; }
			set
			{
				// Same rules as USBDeviceItemsProperty: the event is raised on every assignment,
				// and the value must stay non-null for RestoreDefault's Clear.
				m_SoftwareHealthMonitorItems = value;
				OnPropertyChanged("SoftwareHealthMonitorItemsProperty");
			}
		}

		//PowerUsageMonitor
		public bool PowerUsageMonitorSupportedProperty
		{
			// Read-only; RestoreDefault always sets it to true.
			get { return m_bPowerUsageMonitorSupported; }
		}
		public bool PowerUsageMonitorCheckedProperty
		{
			get { return m_bPowerUsageMonitorChecked; }
			set
			{
				if (!m_bPowerUsageMonitorChecked.Equals(value))
				{
					m_bPowerUsageMonitorChecked = value;
					OnPropertyChanged("PowerUsageMonitorCheckedProperty");
				}
			}
		}
		#endregion //Member Properties

		#region Constructor/Restore
		/// <summary>
		/// Month and day use plain ToString, so they are not zero-padded (month 3 gives "-3-", not
		/// "-03-"). No file extension is added to the name.
		/// </summary>
		public ImportConfigurationsDataSource()
        {
			//Create current directory and filename
			m_strFileName = "Exported-" + DateTime.Today.Year.ToString() + "-" + DateTime.Today.Month.ToString() + "-" + DateTime.Today.Day.ToString() + "-ITDSettings";

			// The file name and directory are set only in the constructor. RestoreDefault never
			// touches them, so Clear keeps them while it empties the full path.
			m_strDirectory = MelsaVex.Helper.Utility.ISBNHUUtility.GetCurrentDirectory();

			//Create new instances to avoid assignment failures
			m_USBDeviceItems = new ObservableCollection<USBDeviceItem>();
			m_SoftwareHealthMonitorItems = new ObservableCollection<SoftwareHealthMonitorItem>();
			
			// Must come after both collections are created, because RestoreDefault calls Clear on
			// each of them.
			RestoreDefault();
        }

		/// <summary>
		/// The reset writes fields directly and not through the properties, so it raises no
		/// PropertyChanged events for the flags or the path.
		/// </summary>
		public void Clear()
		{
			RestoreDefault();
		}

		private void RestoreDefault()
		{
			m_strFullPathFilename = string.Empty;
			// Both "all" flags go back to false, not to null.
			m_bAllSettingConfigurationsChecked = false;

			//User Privilege
			m_bUserPrivilegeSupported = true;
			m_bUserPrivilegeChecked = false;

			//Local Computer Management
			m_bLocalComputerMgmtSupported = true;
			m_bLocalComputerMgmtChecked = false;

			//Additional Subnets
			m_bAdditionalSubnetsSupported = false;
			m_bAdditionalSubnetsChecked = false;

			//Monitor Data Backup/Restore
			m_bMonitorDataBackupRestoreSupported = false;
			m_bMonitorDataBackupRestoreChecked = false;

			//Security Center Required List
			m_bSecurityCenterRequiredListSupported = false;
			m_bSecurityCenterRequiredListChecked = false;

			//HDFreeSpaceThresholg
			m_bHDFreeSpaceThresholgSupported = false;
			m_bHDFreeSpaceThresholgChecked = false;

			m_bAllComputerConfigurationsChecked = false;

			//USB Blocking
			m_bUSBBlockingSupported = false;
			m_bUSBBlockingChecked = false;

			// Clears the existing instance in place rather than replacing it, so anything bound to
			// this collection sees the removal through the collection's own change notification.
			m_USBDeviceItems.Clear();

			//Software Health Monitor
			m_bSoftwareHealthMonitorSupported = false;
			m_bSoftwareHealthMonitorChecked = false;

			m_SoftwareHealthMonitorItems.Clear();

			//PowerUsageMonitor
			m_bPowerUsageMonitorSupported = true;
			m_bPowerUsageMonitorChecked = false;
		}
		#endregion //Constructor/Restore

		#region INotifyPropertyChanged Members
		/// <summary>
		/// Each setter passes its own property name as a literal; nothing checks that the string
		/// matches a real property.
		/// </summary>
		protected void OnPropertyChanged(string name)
		{
			// Copying the delegate to a local first means a handler removed between the null check
			// and the call cannot cause a null invocation.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
		#endregion //INotifyPropertyChanged Members
    }
}
