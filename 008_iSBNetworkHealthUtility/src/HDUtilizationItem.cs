using System;
using System.ComponentModel;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Disk Partitioning Item class
    /// </summary>
    public class HDUtilizationItem : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Both strings are compared with Equals in the setters, so they must not be null; the
        /// constructor is the only place that fills them without that comparison.
        /// </summary>
        protected String m_strPartitionName;
        public String m_strPartitionPercentageDescription;
        #endregion
        #region Properties
        /// <summary>
        /// Property of PartitionNameProperty
        /// </summary>
        public String PartitionNameProperty
        {
            get { return m_strPartitionName; }
            set
            {
                // Raises PropertyChanged only when the text really differs. string.Equals is
                // ordinal and case-sensitive, so "C:" and "c:" count as a change.
                if (!m_strPartitionName.Equals(value))
                {
                    m_strPartitionName = value;
                    this.OnPropertyChanged("PartitionNameProperty");
                }
            }
        }

        /// <summary>
        /// Property of PartitionPercentageDescriptionProperty
        /// </summary>
        public String PartitionPercentageDescriptionProperty
        {
            get { return m_strPartitionPercentageDescription; }
            set
            {
                if (!m_strPartitionPercentageDescription.Equals(value))
                {
                    m_strPartitionPercentageDescription = value;
                    this.OnPropertyChanged("PartitionPercentageDescriptionProperty");
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor with parameters
        /// </summary>
        /// <param name="strPartitionName">Partition name</param>
        /// <param name="strPartitionPercentageDescription">Partition Percentage Desc</param>
        public HDUtilizationItem(
                                String strPartitionName,
                                String strPartitionPercentageDescription
                                )
        {
            m_strPartitionName = strPartitionName;
            m_strPartitionPercentageDescription = strPartitionPercentageDescription;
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
            // Copy to a local first so a handler removed on another thread between the null check
            // and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
