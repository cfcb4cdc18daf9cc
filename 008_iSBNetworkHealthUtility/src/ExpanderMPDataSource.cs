/*
 * A small bindable view model for an expander header that holds a colour rating and a key-info
 * string. Each setter stores the new value and raises PropertyChanged with the property's name
 * only when the value differs, so bound views refresh without repeated notifications.
 */
using System;
using System.ComponentModel;
namespace iSBNetworkHealthUtility
{
    public class ExpanderMPDataSource : INotifyPropertyChanged
    {
        /// <summary>
        /// Memeber variable
        /// </summary>
        protected enumGenericColorRating m_eGenericColorRating;
        protected string m_strHeaderKeyInfo;

        /// <summary>
        /// GenericColorRating property
        /// </summary>
        public enumGenericColorRating HeaderColorRating
        {
            get
            {
                //Get the value of GenericColorRating
                return m_eGenericColorRating;
            }
            set
            {
                // Equals on the enum compares values, so setting the current rating again raises
                // no event.
                if (m_eGenericColorRating.Equals(value) != true)
                {
                    //Set the value of GenericColorRating
                    m_eGenericColorRating = value;

                    //Trigger the property changed event
                    this.OnPropertyChanged("HeaderColorRating");
                }
            }
        }

        /// <summary>
        /// HeaderKeyInfoProperty
        /// </summary>
        public string HeaderKeyInfoProperty
        {
            get
            {
                return m_strHeaderKeyInfo;
            }
            set
            {
                // The static string.Equals accepts null on either side, so assigning null or
                // moving from null never throws. The comparison is ordinal and case-sensitive.
                if( string.Equals(m_strHeaderKeyInfo, value) != true)
                {
                    m_strHeaderKeyInfo = value;
                    this.OnPropertyChanged("HeaderKeyInfoProperty");
                }            
            }
        }

        /// <summary>
        /// INotifyPropertyChanged member
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Function to trigger the property changed event
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local means a handler that unsubscribes between the null
            // check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The constructor starts from Red and an empty string and raises no events.
        /// </summary>
        public ExpanderMPDataSource()
        {
            m_eGenericColorRating = enumGenericColorRating.Red;
            m_strHeaderKeyInfo = string.Empty;            
        }
    }
}
