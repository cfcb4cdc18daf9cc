/*
 * Represents one monitored software package as a friendly name and an availability flag, both
 * bindable. The constructor stores the values directly. Afterwards each setter raises
 * PropertyChanged with its own property name only when the value actually changes. The view
 * therefore refreshes only for real transitions, such as availability going from true to false.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MelsaVex.Helper;

namespace iSBNetworkHealthUtility
{
    public class SoftwareHealthMonitorItem : INotifyPropertyChanged
    {
        protected string m_strSoftwareFriendlyName;
        protected bool m_bSoftwareAvailable;
        #region Vars - Public
        public string SoftwareFriendlyNameProperty
        {
            set
            {
                // The string comparison is ordinal and case-sensitive, so a rename that differs
                // only in letter case still notifies.
                if (!this.m_strSoftwareFriendlyName.Equals(value))
                {
                    this.m_strSoftwareFriendlyName = value;
                    this.OnPropertyChanged("SoftwareFriendlyNameProperty");
                }
            }
            get
            {
                return this.m_strSoftwareFriendlyName;
            }
        }

        public bool SoftwareAvailableProperty
        {
            set
            {
                if (!this.m_bSoftwareAvailable.Equals(value))
                {
                    this.m_bSoftwareAvailable = value;
                    this.OnPropertyChanged("SoftwareAvailableProperty");
                }
            }
            get
            {
                return this.m_bSoftwareAvailable;
            }
        }

        #endregion

        #region Constructor
        public SoftwareHealthMonitorItem(string strSoftwareFriendlyName, bool bSoftwareAvailable)
        {
            this.m_strSoftwareFriendlyName = strSoftwareFriendlyName;
            this.m_bSoftwareAvailable = bSoftwareAvailable;
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        // NOTIFY
        protected void OnPropertyChanged(string name)
        {
            // The local copy guards against the last handler being removed between the check and
            // the call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
