/*
 * Holds the state of one expandable header panel for data binding: an overall ComplianceRuleLevel
 * exposed as HeaderColorRating, a key-info line, several texts for a not-supported case, and an
 * observable list of MessageItem entries. Each level and string setter compares the new value with
 * the stored one and raises PropertyChanged under the property's own name only when they differ.
 * Repeated assignments of the same value therefore cause no UI refresh. The message list reports
 * its own additions and removals through ObservableCollection.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using MelsaVex.Helper;
using MelsaVex.Helper.DataObject;

namespace iSBNetworkHealthUtility
{
    public class HightsvilleExpanderDataSource : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts at Pass, so a new data source reports a passing level until HeaderColorRating is
        /// assigned.
        /// </summary>
        protected ComplianceRuleLevel m_eOverrallHealth = ComplianceRuleLevel.Pass;

        /// <summary>
        /// The text fields start as empty strings rather than null, because the setters below call
        /// Equals on the stored value.
        /// </summary>
        protected string m_strHeaderKeyInfo = string.Empty;
        protected string m_strNotSupportContent = string.Empty;
        protected string m_strNotSupportLearnMore = string.Empty;
        protected string m_strNotSupportHyperLinkContent = string.Empty;
        protected string m_strNotSupportHyperLinkTooltip = string.Empty;

        protected ObservableCollection<MessageItem> m_MessageItemsCollection = new ObservableCollection<MessageItem>();

        #region Vars - Public
        public ComplianceRuleLevel HeaderColorRating
        {
            set
            {
                // Equals on the enum compares values, so assigning the current level raises
                // nothing.
                if (!this.m_eOverrallHealth.Equals(value))
                {
                    this.m_eOverrallHealth = value;
                    this.OnPropertyChanged("HeaderColorRating");
                }
            }
            get { return this.m_eOverrallHealth; }
        }

        public string HeaderKeyInfoProperty
        {
            set
            {
                // The static string.Equals is ordinal and accepts null on either side, so this
                // comparison needs no stored instance.
                if (!string.Equals(this.m_strHeaderKeyInfo, value))
                {
                    this.m_strHeaderKeyInfo = value;
                    this.OnPropertyChanged("HeaderKeyInfoProperty");
                }
            }
            get { return this.m_strHeaderKeyInfo; }
        }

        public string NotSupportContentProperty
        {
            set
            {
                // The comparison is ordinal and case-sensitive: changing only the letter case
                // still counts as a change and notifies.
                if (!this.m_strNotSupportContent.Equals(value))
                {
                    this.m_strNotSupportContent = value;
                    this.OnPropertyChanged("NotSupportContentProperty");
                }
            }
            get { return this.m_strNotSupportContent; }
        }

        public string NotSupportLearnMoreProperty
        {
            set
            {
                if (!this.m_strNotSupportLearnMore.Equals(value))
                {
                    this.m_strNotSupportLearnMore = value;
                    this.OnPropertyChanged("NotSupportLearnMoreProperty");
                }
            }
            get { return this.m_strNotSupportLearnMore; }
        }

        public string NotSupportHyperLinkContentProperty
        {
            set
            {
                if (!this.m_strNotSupportHyperLinkContent.Equals(value))
                {
                    this.m_strNotSupportHyperLinkContent = value;
                    this.OnPropertyChanged("NotSupportHyperLinkContentProperty");
                }
            }
            get { return this.m_strNotSupportHyperLinkContent; }
        }

        public string NotSupportHyperLinkTooltipProperty
        {
            set
            {
                if (!this.m_strNotSupportHyperLinkTooltip.Equals(value))
                {
                    this.m_strNotSupportHyperLinkTooltip = value;
                    this.OnPropertyChanged("NotSupportHyperLinkTooltipProperty");
                }
            }
            get { return this.m_strNotSupportHyperLinkTooltip; }
        }

        public ObservableCollection<MessageItem> MessageItemsCollectionProperty
        {
            // Assigning a new collection raises no notification. Only changes made inside the
            // collection are reported, by the ObservableCollection itself.
            set { m_MessageItemsCollection = value; }
            get { return m_MessageItemsCollection; }
        }

        #endregion

        #region Constructor
        public HightsvilleExpanderDataSource()
        {
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        // NOTIFY
        protected void OnPropertyChanged(string name)
        {
            // The local copy keeps the delegate non-null if the last handler is removed between
            // the check and the call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
