using System;
using System.Collections.ObjectModel;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Holds the disk usage view data: a not-available message, an overall free-space summary and
    /// one entry per disk.
    /// </summary>
    public class HDUtilizationDataSource : HightsvilleExpanderDataSource
    {

        #region Properties
        /// <summary>
        /// This must stay non-null, because the setter compares against it with Equals.
        /// </summary>
        protected string m_strNotAvailableText;
        /// <summary>
        /// This is the string for "Not available" message.
        /// </summary>
        public string NotAvailableTextProperty
        {
            get { return m_strNotAvailableText; }
            set
            {
                if (!m_strNotAvailableText.Equals(value))
                {
                    m_strNotAvailableText = value;

                    OnPropertyChanged("NotAvailableTextProperty");
                }
            }
        }

        /// <summary>
        /// This is the string for display that "You have XXXGB left, you passed the limitation percentage".
        /// </summary>
        protected string m_strOverallFreePercentageDescription;
        public string OverallFreePercentageDescriptionProperty
        {
            get { return m_strOverallFreePercentageDescription; }
            set
            {
                // Notifies only when the summary text changes, so reassigning the same text leaves
                // the view alone.
                if (!m_strOverallFreePercentageDescription.Equals(value))
                {
                    m_strOverallFreePercentageDescription = value;
                    OnPropertyChanged("OverallFreePercentageDescriptionProperty");
                }
            }
        }

        /// <summary>
        /// This is the property of all valid HD.
        /// </summary>
        protected ObservableCollection<HDUtilizationItem> m_HDUtilizationItems;
        /// <summary>
        /// The view learns of added or removed disks through the collection's own change events.
        /// Assigning a new collection raises no property notice here, so callers should change the
        /// existing instance.
        /// </summary>
        public ObservableCollection<HDUtilizationItem> HDUtilizationItemsProperty
        {
            get { return m_HDUtilizationItems; }
            set { m_HDUtilizationItems = value; }
        }
        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public HDUtilizationDataSource()
        {
            m_strNotAvailableText = string.Empty;
            m_strOverallFreePercentageDescription = string.Empty;

            // This is created up front so bindings and callers always find a collection, empty
            // when there are no disks.
            HDUtilizationItemsProperty = new ObservableCollection<HDUtilizationItem>();
        }
    }
}
