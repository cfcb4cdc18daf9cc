/*
 * Binding sources for the expandable sections of the System Details page. Each adds texts, health
 * levels or lists to the header data it inherits from HightsvilleExpanderDataSource. Every setter
 * stores a value and raises OnPropertyChanged with the property's own name only when the value
 * differs, so bound controls update once per real change and assigning an equal value raises
 * nothing. Collections are created once and exposed without setters, so bound lists follow changes
 * made to them in place.
 */
using System;
using System.Collections.ObjectModel;
using MelsaVex.Helper.DataObject;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// USB blocking section of System Details: the header (inherited), the "not configured" and
    /// enabled/disabled texts, the blocked device classes and the USB alerts.
    /// </summary>
    public class USBBlockingDataSource : HightsvilleExpanderDataSource
    {
        /// <summary>
        /// Texts start as empty strings, not null, so a binding reads empty text before the first
        /// assignment.
        /// </summary>
        private string m_NotConfiguredDescriptionProperty = string.Empty;
        private string m_USBBlockingEnableDescriptionProperty = string.Empty;
        /// <summary>
        /// Neither collection is ever assigned again, so callers fill and clear these same
        /// instances. ObservableCollection reports each add or remove to a bound list.
        /// </summary>
        private ObservableCollection<USBDeviceItem> m_USBDeviceItems = new ObservableCollection<USBDeviceItem>();
        private ObservableCollection<USBMessageItem> m_USBMessageItems = new ObservableCollection<USBMessageItem>();

        public string NotConfiguredDescriptionProperty
        {
            set
            {
                // object.Equals compares string content, so setting equal text again raises no
                // notification. null and the empty string count as different, so switching between
                // them does notify.
                if (!object.Equals(this.m_NotConfiguredDescriptionProperty, value))
                {
                    this.m_NotConfiguredDescriptionProperty = value;
                    // The name passed must match the property name exactly, because bindings look
                    // the property up by this string. Renaming the property without this string
                    // stops its updates from reaching the page.
                    this.OnPropertyChanged("NotConfiguredDescriptionProperty");
                }
            }
            get { return this.m_NotConfiguredDescriptionProperty; }
        }

        public string USBBlockingEnableDescriptionProperty
        {
            set
            {
                if (!object.Equals(this.m_USBBlockingEnableDescriptionProperty, value))
                {
                    this.m_USBBlockingEnableDescriptionProperty = value;
                    // The notification is raised after the field is stored, so a handler reading
                    // the property gets the new text.
                    this.OnPropertyChanged("USBBlockingEnableDescriptionProperty");
                }
            }
            get { return this.m_USBBlockingEnableDescriptionProperty; }
        }

        /// <summary>
        /// Getter only, so every binding sees the same instance for the life of this object.
        /// </summary>
        public ObservableCollection<USBDeviceItem> USBDeviceItemsProperty
        {
            get { return m_USBDeviceItems; }
        }

        public ObservableCollection<USBMessageItem> USBMessageItemsProperty
        {
            // Holds the USB alerts; like the device list, it is changed in place, never swapped.
            get { return m_USBMessageItems; }
        }
    }

    /// <summary>
    /// Data backup section of System Details: the header (inherited) and the backup state text.
    /// </summary>
    public class HDBackupRestoreDataSource : HightsvilleExpanderDataSource
    {
        private string m_IMSMDescriptionProperty = string.Empty;

        /// <summary>
        /// Backup state text, following the same change rule as the USB texts.
        /// </summary>
        public string IMSMDescriptionProperty
        {
            set
            {
                if (!object.Equals(this.m_IMSMDescriptionProperty, value))
                {
                    this.m_IMSMDescriptionProperty = value;
                    this.OnPropertyChanged("IMSMDescriptionProperty");
                }
            }
            get { return this.m_IMSMDescriptionProperty; }
        }
    }

    /// <summary>
    /// Software health section of System Details: the header and messages (inherited), a summary
    /// and a level with description and tooltip per product (automatic updates, firewall,
    /// anti-virus, anti-spyware).
    /// </summary>
    public class AmtSecurityCenterDataSource : HightsvilleExpanderDataSource
    {
        /// <summary>
        /// Each product has a level and a description. Firewall, anti-virus and anti-spyware also
        /// have a tooltip text; automatic updates has none.
        /// </summary>
        private string m_SummaryInfoProperty = string.Empty;
        private string m_AutoUpdateHealthDescriptionProperty = string.Empty;
        private string m_FirewallHealthDescriptionProperty = string.Empty;
        private string m_FirewallHealthDescriptionTooltipProperty = string.Empty;
        private string m_AntiVirusHealthDescriptionProperty = string.Empty;
        private string m_AntiVirusHealthDescriptionTooltipProperty = string.Empty;
        private string m_AntiSpywareHealthDescriptionProperty = string.Empty;
        private string m_AntiSpywareHealthDescriptionTooltipProperty = string.Empty;
        /// <summary>
        /// Every level starts at NotAvailable, so before the first assignment each product reads as
        /// not available.
        /// </summary>
        private ComplianceRuleLevel m_AutoUpdateHealthProperty = ComplianceRuleLevel.NotAvailable;
        private ComplianceRuleLevel m_FirewallHealthProperty = ComplianceRuleLevel.NotAvailable;
        private ComplianceRuleLevel m_AntiVirusHealthProperty = ComplianceRuleLevel.NotAvailable;
        private ComplianceRuleLevel m_AntiSpywareHealthProperty = ComplianceRuleLevel.NotAvailable;

        public string SummaryInfoProperty
        {
            set
            {
                // The summary text notifies independently of the four levels; setting a level does
                // not change or re-raise it.
                if (!object.Equals(this.m_SummaryInfoProperty, value))
                {
                    this.m_SummaryInfoProperty = value;
                    this.OnPropertyChanged("SummaryInfoProperty");
                }
            }
            get { return this.m_SummaryInfoProperty; }
        }

        public ComplianceRuleLevel AutoUpdateHealthProperty
        {
            set
            {
                // For the enum levels, object.Equals compares the boxed values. For example,
                // assigning NotAvailable over the initial NotAvailable raises nothing.
                if (!object.Equals(this.m_AutoUpdateHealthProperty, value))
                {
                    this.m_AutoUpdateHealthProperty = value;
                    this.OnPropertyChanged("AutoUpdateHealthProperty");
                }
            }
            get { return this.m_AutoUpdateHealthProperty; }
        }

        public string AutoUpdateHealthDescriptionProperty
        {
            set
            {
                if (!object.Equals(this.m_AutoUpdateHealthDescriptionProperty, value))
                {
                    this.m_AutoUpdateHealthDescriptionProperty = value;
                    this.OnPropertyChanged("AutoUpdateHealthDescriptionProperty");
                }
            }
            get { return this.m_AutoUpdateHealthDescriptionProperty; }
        }

        /// <summary>
        /// Firewall level, with the same equality check and notification as the automatic updates
        /// level.
        /// </summary>
        public ComplianceRuleLevel FirewallHealthProperty
        {
            set
            {
                if (!object.Equals(this.m_FirewallHealthProperty, value))
                {
                    this.m_FirewallHealthProperty = value;
                    this.OnPropertyChanged("FirewallHealthProperty");
                }
            }
            get { return this.m_FirewallHealthProperty; }
        }

        public string FirewallHealthDescriptionProperty
        {
            set
            {
                if (!object.Equals(this.m_FirewallHealthDescriptionProperty, value))
                {
                    this.m_FirewallHealthDescriptionProperty = value;
                    this.OnPropertyChanged("FirewallHealthDescriptionProperty");
                }
            }
            get { return this.m_FirewallHealthDescriptionProperty; }
        }

        /// <summary>
        /// Tooltip text for the firewall description, raised under its own name, so changing it
        /// leaves the description binding untouched.
        /// </summary>
        public string FirewallHealthDescriptionTooltipProperty
        {
            set
            {
                if (!object.Equals(this.m_FirewallHealthDescriptionTooltipProperty, value))
                {
                    this.m_FirewallHealthDescriptionTooltipProperty = value;
                    this.OnPropertyChanged("FirewallHealthDescriptionTooltipProperty");
                }
            }
            get { return this.m_FirewallHealthDescriptionTooltipProperty; }
        }

        public ComplianceRuleLevel AntiVirusHealthProperty
        {
            set
            {
                if (!object.Equals(this.m_AntiVirusHealthProperty, value))
                {
                    this.m_AntiVirusHealthProperty = value;
                    this.OnPropertyChanged("AntiVirusHealthProperty");
                }
            }
            get { return this.m_AntiVirusHealthProperty; }
        }

        /// <summary>
        /// Anti-virus description; it notifies separately from the anti-virus level and tooltip.
        /// </summary>
        public string AntiVirusHealthDescriptionProperty
        {
            set
            {
                if (!object.Equals(this.m_AntiVirusHealthDescriptionProperty, value))
                {
                    this.m_AntiVirusHealthDescriptionProperty = value;
                    this.OnPropertyChanged("AntiVirusHealthDescriptionProperty");
                }
            }
            get { return this.m_AntiVirusHealthDescriptionProperty; }
        }

        public string AntiVirusHealthDescriptionTooltipProperty
        {
            set
            {
                if (!object.Equals(this.m_AntiVirusHealthDescriptionTooltipProperty, value))
                {
                    this.m_AntiVirusHealthDescriptionTooltipProperty = value;
                    this.OnPropertyChanged("AntiVirusHealthDescriptionTooltipProperty");
                }
            }
            get { return this.m_AntiVirusHealthDescriptionTooltipProperty; }
        }

        /// <summary>
        /// Anti-spyware level, following the same rule as the other three levels.
        /// </summary>
        public ComplianceRuleLevel AntiSpywareHealthProperty
        {
            set
            {
                if (!object.Equals(this.m_AntiSpywareHealthProperty, value))
                {
                    this.m_AntiSpywareHealthProperty = value;
                    this.OnPropertyChanged("AntiSpywareHealthProperty");
                }
            }
            get { return this.m_AntiSpywareHealthProperty; }
        }

        public string AntiSpywareHealthDescriptionProperty
        {
            set
            {
                if (!object.Equals(this.m_AntiSpywareHealthDescriptionProperty, value))
                {
                    this.m_AntiSpywareHealthDescriptionProperty = value;
                    this.OnPropertyChanged("AntiSpywareHealthDescriptionProperty");
                }
            }
            get { return this.m_AntiSpywareHealthDescriptionProperty; }
        }

        /// <summary>
        /// Last tooltip: like the firewall and anti-virus tooltips, it notifies only when its text
        /// changes.
        /// </summary>
        public string AntiSpywareHealthDescriptionTooltipProperty
        {
            set
            {
                if (!object.Equals(this.m_AntiSpywareHealthDescriptionTooltipProperty, value))
                {
                    this.m_AntiSpywareHealthDescriptionTooltipProperty = value;
                    this.OnPropertyChanged("AntiSpywareHealthDescriptionTooltipProperty");
                }
            }
            // Returns the stored tooltip text, which is the empty string until first set.
            get { return this.m_AntiSpywareHealthDescriptionTooltipProperty; }
        }
    }

    /// <summary>
    /// Hard disk encryption section of System Details; no section binds it yet.
    /// </summary>
    public class HDEncryptionDataSource : HightsvilleExpanderDataSource
    {
    }

    /// <summary>
    /// Security Center section of System Details; the page shows Security Center data through
    /// AmtSecurityCenterDataSource, and no section binds this one.
    /// </summary>
    public class SecurityCenterDataSource : HightsvilleExpanderDataSource
    {
    }
}
