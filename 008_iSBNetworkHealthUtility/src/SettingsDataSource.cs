/*
 * Holds the editable application settings as observable state for a bound view. These cover local
 * configuration and non-admin privilege switches, the user name, an optional extra subnet split
 * into three segments, monitoring and security-center requirement flags, a list of disk free-space
 * thresholds with a selected index, and a header health rating with its key-info text. Most
 * setters store the value and raise PropertyChanged with the property's name only when the value
 * differs from the field. The collection setter is the exception and always notifies. The
 * constructor writes every field directly, so it raises no events, and sets the starting values a
 * fresh settings screen shows.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Utility;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Settings Data Source 
    /// </summary>
    public class SettingsDataSource : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Fields are protected rather than private, so a derived class can set them without
        /// raising PropertyChanged; that bypasses the change rule the setters keep.
        /// </summary>
        protected bool m_bDisableLocalConfig;
        protected bool m_bNonAdminMyNetworkPrivilege;
        protected bool m_bNonAdminMyComputerPrivilege;
        protected string m_strUserName;
        protected Boolean m_bIsSearchAdditionalSubnets;
        /// <summary>
        /// The three subnet segments are kept as separate strings, each bound on its own; this
        /// class neither parses nor checks them as numbers.
        /// </summary>
        protected string m_strIPSegmentA;
        protected string m_strIPSegmentB;
        protected string m_strIPSegmentC;
        protected Boolean m_bIsMonitorIMSM;
        protected Boolean m_bAutoUpdates;
        protected Boolean m_bFirewall;
        protected Boolean m_bAntiVirus;
        protected Boolean m_bAntiSpyware;
        /// <summary>
        /// The choice list for the free-space threshold; the selected entry is tracked by index in
        /// m_nHDSpaceSelectedIndex and not by value, so both must stay consistent.
        /// </summary>
        protected ObservableCollection<String> m_HDSpaceCollection;
        protected int m_nHDSpaceSelectedIndex;
        /// <summary>
        /// The overall rating shown in the header; it is a ComplianceRuleLevel value and starts at
        /// NA until something assigns a real level.
        /// </summary>
        protected ComplianceRuleLevel m_eOverrallHealth;
        protected string m_strHeaderKeyInfo;
        #endregion
        #region Properties
        /// <summary>
        /// Disable Local Config Property
        /// </summary>
        public bool DisableLocalConfigProperty
        {
            get { return m_bDisableLocalConfig; }
            set
            {
                // bool.Equals compares by value, so writing back the same checkbox state raises no
                // event.
                if (!m_bDisableLocalConfig.Equals(value))
                {
                    m_bDisableLocalConfig = value;
                    this.OnPropertyChanged("DisableLocalConfigProperty");
                }
            }
        }

        /// <summary>
        /// Non Admin My Network Privilege Property
        /// </summary>
        public bool NonAdminMyNetworkPrivilegeProperty
        {
            get { return m_bNonAdminMyNetworkPrivilege; }
            set
            {
                if (!m_bNonAdminMyNetworkPrivilege.Equals(value))
                {
                    m_bNonAdminMyNetworkPrivilege = value;
                    this.OnPropertyChanged("NonAdminMyNetworkPrivilegeProperty");
                }
            }
        }

        /// <summary>
        /// Non Admin My Computer Privilege Property
        /// </summary>
        public bool NonAdminMyComputerPrivilegeProperty
        {
            get { return m_bNonAdminMyComputerPrivilege; }
            set
            {
                if (!m_bNonAdminMyComputerPrivilege.Equals(value))
                {
                    m_bNonAdminMyComputerPrivilege = value;
                    this.OnPropertyChanged("NonAdminMyComputerPrivilegeProperty");
                }
            }
        }

        /// <summary>
        /// User Name Property
        /// </summary>
        public string UserNameProperty
        {
            get { return m_strUserName; }
            set
            {
                // Only a changed name notifies; the starting value comes from the logon helper,
                // and later edits replace it through this setter.
                if (!m_strUserName.Equals(value))
                {
                    m_strUserName = value;
                    this.OnPropertyChanged("UserNameProperty");
                }
            }
        }

        /// <summary>
        /// IsSearchAdditionalSubnets Property
        /// </summary>
        public Boolean IsSearchAdditionalSubnetsProperty
        {
            get { return m_bIsSearchAdditionalSubnets; }
            set
            {
                if (!m_bIsSearchAdditionalSubnets.Equals(value))
                {
                    m_bIsSearchAdditionalSubnets = value;
                    this.OnPropertyChanged("IsSearchAdditionalSubnetsProperty");
                }
            }
        }

        /// <summary>
        /// First Segment of Subnets Property
        /// </summary>
        public string IPSegmentAProperty
        {
            get { return m_strIPSegmentA; }
            set
            {
                // Each segment notifies alone, so a view sees three separate change events when
                // all three parts of a subnet are edited.
                if (!m_strIPSegmentA.Equals(value))
                {
                    m_strIPSegmentA = value;
                    this.OnPropertyChanged("IPSegmentAProperty");
                }
            }
        }

        /// <summary>
        /// Second Segment of Subnets Property
        /// </summary>
        public string IPSegmentBProperty
        {
            get { return m_strIPSegmentB; }
            set
            {
                if (!m_strIPSegmentB.Equals(value))
                {
                    m_strIPSegmentB = value;
                    this.OnPropertyChanged("IPSegmentBProperty");
                }
            }
        }

        /// <summary>
        /// Third Segment of Subnets Property
        /// </summary>
        public string IPSegmentCProperty
        {
            get { return m_strIPSegmentC; }
            set
            {
                if (!m_strIPSegmentC.Equals(value))
                {
                    m_strIPSegmentC = value;
                    this.OnPropertyChanged("IPSegmentCProperty");
                }
            }
        }

        /// <summary>
        /// IsMonitorIMSM Property
        /// </summary>
        public Boolean IsMonitorIMSMProperty
        {
            get { return m_bIsMonitorIMSM; }
            set
            {
                // The monitor flag follows the same compare-then-notify rule as the other flags;
                // it starts true in the constructor.
                if (!m_bIsMonitorIMSM.Equals(value))
                {
                    m_bIsMonitorIMSM = value;
                    this.OnPropertyChanged("IsMonitorIMSMProperty");
                }
            }
        }

        /// <summary>
        /// Auto Updates Property
        /// </summary>
        public Boolean AutoUpdatesProperty
        {
            get { return m_bAutoUpdates; }
            set
            {
                if (!m_bAutoUpdates.Equals(value))
                {
                    m_bAutoUpdates = value;
                    this.OnPropertyChanged("AutoUpdatesProperty");
                }
            }
        }

        /// <summary>
        /// Firewall Property
        /// </summary>
        public Boolean FirewallProperty
        {
            get { return m_bFirewall; }
            set
            {
                // Firewall, anti-virus, anti-spyware and auto-updates are independent flags;
                // setting one never touches the others, and each raises only its own name.
                if (!m_bFirewall.Equals(value))
                {
                    m_bFirewall = value;
                    this.OnPropertyChanged("FirewallProperty");
                }
            }
        }

        /// <summary>
        /// Anti Virus Property
        /// </summary>
        public Boolean AntiVirusProperty
        {
            get { return m_bAntiVirus; }
            set
            {
                if (!m_bAntiVirus.Equals(value))
                {
                    m_bAntiVirus = value;
                    this.OnPropertyChanged("AntiVirusProperty");
                }
            }
        }

        /// <summary>
        /// Anti Spyware Property
        /// </summary>
        public Boolean AntiSpywareProperty
        {
            get { return m_bAntiSpyware; }
            set
            {
                if (!m_bAntiSpyware.Equals(value))
                {
                    m_bAntiSpyware = value;
                    this.OnPropertyChanged("AntiSpywareProperty");
                }
            }
        }

        /// <summary>
        /// HD Free Space Collection Property
        /// </summary>
        public ObservableCollection<String> HDSpaceCollectionProperty
        {
            get { return m_HDSpaceCollection; }
            set
            {
                // No equality check here: assigning any collection, even the same instance, always
                // raises the event. Adding or removing items on the existing ObservableCollection
                // raises its own CollectionChanged instead and does not pass through this setter.
                m_HDSpaceCollection = value;
                this.OnPropertyChanged("HDSpaceCollectionProperty");
            }
        }

        /// <summary>
        /// HDSpaceSelectedIndex Property
        /// </summary>
        public int HDSpaceSelectedIndexProperty
        {
            get { return m_nHDSpaceSelectedIndex; }
            set
            {
                // The index is not checked against the collection's size; with the six default
                // entries, 0 selects "5%" and 5 selects "30%".
                if (!m_nHDSpaceSelectedIndex.Equals(value))
                {
                    m_nHDSpaceSelectedIndex = value;
                    this.OnPropertyChanged("HDSpaceSelectedIndexProperty");
                }
            }
        }

        /// <summary>
        /// General Assessment Color Property
        /// </summary>
        public ComplianceRuleLevel HeaderColorRating
        {
            get { return m_eOverrallHealth; }
            set
            {
                // The event name here is "HeaderColorRating", the property's exact name, which
                // does not end in Property like the other names in this class, so listeners must
                // use that form.
                if (!m_eOverrallHealth.Equals(value))
                {
                    m_eOverrallHealth = value;
                    this.OnPropertyChanged("HeaderColorRating");
                }
            }
        }

        /// <summary>
        /// Key Info Below General Assessment Property
        /// </summary>
        public string HeaderKeyInfoProperty
        {
            get { return m_strHeaderKeyInfo; }
            set
            {
                // The static string.Equals compares null and text on either side without calling a
                // method on the field, so it also works when the key-info text has been set to
                // null.
                if (!string.Equals(m_strHeaderKeyInfo, value))
                {
                    m_strHeaderKeyInfo = value;
                    this.OnPropertyChanged("HeaderKeyInfoProperty");
                }
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Setup object with default values
        /// </summary>
        public SettingsDataSource()
        {
            // All defaults go straight into the fields, so no PropertyChanged fires while the
            // object is being built.
            m_bDisableLocalConfig = false;
            m_bNonAdminMyNetworkPrivilege = false;
            m_bNonAdminMyComputerPrivilege = false;
            // Read once from ISBNHUUtility.GetCurrentLogonUserName at construction; a later logon
            // change is not picked up.
            m_strUserName = ISBNHUUtility.GetCurrentLogonUserName();
            // Empty segments together with the additional-subnet search being off mean no extra
            // subnet is set by default.
            m_strIPSegmentA = string.Empty;
            m_strIPSegmentB = string.Empty;
            m_strIPSegmentC = string.Empty;
            m_bIsSearchAdditionalSubnets = false;
            // Monitoring and all four security-center requirements start enabled.
            m_bIsMonitorIMSM = true;   // default value
            m_bAutoUpdates = true; // default value
            m_bFirewall = true; // default value
            m_bAntiVirus = true; // default value
            m_bAntiSpyware = true; // default value
            // Six threshold choices, in steps of five percent from 5% to 30%, shown as text with a
            // percent sign.
            m_HDSpaceCollection = new ObservableCollection<String>();
            m_HDSpaceCollection.Add("5%");
            m_HDSpaceCollection.Add("10%");
            m_HDSpaceCollection.Add("15%");
            m_HDSpaceCollection.Add("20%");
            m_HDSpaceCollection.Add("25%");
            m_HDSpaceCollection.Add("30%");
            // Index 3 selects "20%", the fourth entry, as the default threshold.
            m_nHDSpaceSelectedIndex = 3;
            // The header starts with no rating and no key text until an assessment result is
            // assigned.
            m_eOverrallHealth = ComplianceRuleLevel.NA;
            m_strHeaderKeyInfo = string.Empty;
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
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a call on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
