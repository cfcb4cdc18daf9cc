/*
 * Holds the display texts for a power statistics panel as bindable properties on top of
 * HightsvilleExpanderDataSource: a not-configured message, an enable-state description, and
 * working days and working hours descriptions. Each setter stores a new value only when it differs
 * from the current one, then calls OnPropertyChanged with the property's own name, so assigning
 * the same text again raises no notification. The constructor also fills the inherited
 * not-supported fields, loading the learn-more label, link and tooltip from the application's
 * resource strings.
 */
using System;

namespace iSBNetworkHealthUtility
{
    public class PowerStatisticsDataSource : HightsvilleExpanderDataSource
    {
        /// <summary>
        /// Backing fields for the four text properties below. The constructor sets each one to an
        /// empty string because every setter calls Equals on the current field value before
        /// assigning.
        /// </summary>
        protected string m_strPowerMonitorNotConfigText;
        protected string m_strPowerMonitorEnableStateDes;
        protected string m_strWorkingDaysDescription;
        protected string m_strWorkingHoursDescription;
        public string PowerMonitorNotConfigTextProperty
        {
            get { return m_strPowerMonitorNotConfigText; }
            set
            {
                if (!m_strPowerMonitorNotConfigText.Equals(value))
                {
                    m_strPowerMonitorNotConfigText = value;
                    OnPropertyChanged("PowerMonitorNotConfigTextProperty");
                }
            }
        }

        public string PowerMonitorEnableStateDesProperty
        {
            get { return m_strPowerMonitorEnableStateDes; }
            set
            {
                if (!m_strPowerMonitorEnableStateDes.Equals(value))
                {
                    m_strPowerMonitorEnableStateDes = value;
                    OnPropertyChanged("PowerMonitorEnableStateDesProperty");
                }
            }
        }

        public string WorkingDaysDescriptionProperty
        {
            get { return m_strWorkingDaysDescription; }
            set
            {
                if (!m_strWorkingDaysDescription.Equals(value))
                {
                    m_strWorkingDaysDescription = value;
                    OnPropertyChanged("WorkingDaysDescriptionProperty");
                }
            }
        }

        public string WorkingHoursDescriptionProperty
        {
            get { return m_strWorkingHoursDescription; }
            set
            {
                if (!m_strWorkingHoursDescription.Equals(value))
                {
                    m_strWorkingHoursDescription = value;
                    OnPropertyChanged("WorkingHoursDescriptionProperty");
                }
            }
        }
        public PowerStatisticsDataSource()
        {
            // These four fields are not declared in this class, so they come from the base class.
            // The content starts empty, while the learn-more label, hyperlink text and tooltip are
            // taken from Properties.Resources.
            m_strNotSupportContent = string.Empty;
            m_strNotSupportLearnMore = iSBNetworkHealthUtility.Properties.Resources.String_Common_LearnMoreAt;
            m_strNotSupportHyperLinkContent = iSBNetworkHealthUtility.Properties.Resources.String_Usage_PowerOnMonitor_NotSupport_LearnMoreURL;
            m_strNotSupportHyperLinkTooltip = iSBNetworkHealthUtility.Properties.Resources.String_Common_LearnMoreToolTip;

            m_strPowerMonitorNotConfigText = string.Empty;
            m_strPowerMonitorEnableStateDes = string.Empty;
            m_strWorkingDaysDescription = string.Empty;
            m_strWorkingHoursDescription = string.Empty;
        }
    }
}
