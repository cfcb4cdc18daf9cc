using System;
using System.ComponentModel;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Bindable three-state check value. PropertyChanged fires only when the new state differs from
    /// the stored one.
    /// </summary>
    public class ThreeStateDataSource : INotifyPropertyChanged
    {
        /// <summary>
        /// Memeber variable
        /// </summary>
        protected enumThreeState m_eState;

        /// <summary>
        /// ThreeStateProperty property
        /// </summary>
        public enumThreeState ThreeStateProperty
        {
            get
            {
                //Get the value of ThreeStateProperty
                return m_eState;
            }
            set
            {
                if (m_eState.Equals(value) != true)
                {
                    //Set the value of ThreeStateProperty
                    m_eState = value;

                    //Trigger the property changed event
                    this.OnPropertyChanged("ThreeStateProperty");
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
            // The local copy keeps the null check and the call on the same delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Starts Unchecked so nothing shows as ticked before a check has run.
        /// </summary>
        public ThreeStateDataSource()
        {
            m_eState = enumThreeState.Unchecked;
        }
    }
}
