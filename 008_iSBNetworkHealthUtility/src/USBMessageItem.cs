/*
 * Represents one USB-related event message for binding: an ID, a timestamp already formatted as a
 * string by the caller, a message-info identifier string, an event severity from the Constant
 * helper, and a first-item flag. Unlike MessageItem, it stores no DateTime and no message text,
 * only the identifier passed in. The constructor assigns all fields directly with no
 * notifications. Each setter then raises PropertyChanged under its own property name only when the
 * value differs.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MelsaVex.Helper;
using Constant = MelsaVex.Helper.Constant;

namespace iSBNetworkHealthUtility
{
    public class USBMessageItem : INotifyPropertyChanged
    {
        protected ulong m_u64MessageID;
        /// <summary>
        /// Stored exactly as supplied; nothing in this class parses or reformats it.
        /// </summary>
        protected string m_strDateTime;
        protected string m_strMessageInfoID;
        protected Constant.enumEventSeverity m_eSeverity;
        protected bool m_bFirstItem;
        #region Vars - Public
        public ulong MessageIDProperty
        {
            set
            {
                // Numeric comparison on the 64-bit ID, so assigning the same ID raises nothing.
                if (!this.m_u64MessageID.Equals(value))
                {
                    this.m_u64MessageID = value;
                    this.OnPropertyChanged("MessageIDProperty");
                }
            }
            get
            {
                return this.m_u64MessageID;
            }
        }

        public string DateTimeProperty
        {
            set
            {
                if (!this.m_strDateTime.Equals(value))
                {
                    this.m_strDateTime = value;
                    this.OnPropertyChanged("DateTimeProperty");
                }
            }
            get
            {
                return this.m_strDateTime;
            }
        }

        public string MessageInfoIDProperty
        {
            set
            {
                // Ordinal, case-sensitive comparison: "abc" replacing "ABC" counts as a change and
                // notifies.
                if (!this.m_strMessageInfoID.Equals(value))
                {
                    this.m_strMessageInfoID = value;
                    this.OnPropertyChanged("MessageInfoIDProperty");
                }
            }
            get { return this.m_strMessageInfoID; }
        }

        public Constant.enumEventSeverity SeverityProperty
        {
            set
            {
                if (!this.m_eSeverity.Equals(value))
                {
                    this.m_eSeverity = value;
                    this.OnPropertyChanged("SeverityProperty");
                }
            }
            get
            {
                return this.m_eSeverity;
            }
        }

        public bool FirstItemProperty
        {
            set
            {
                // bool.Equals makes this a true change test, so setting false over false is silent
                // while false to true notifies once.
                if (!this.m_bFirstItem.Equals(value))
                {
                    this.m_bFirstItem = value;
                    this.OnPropertyChanged("FirstItemProperty");
                }
            }
            get
            {
                return this.m_bFirstItem;
            }
        }

        #endregion

        #region Constructor
        public USBMessageItem(ulong uMessageID, string strDateTime, string strMessageInfoID, Constant.enumEventSeverity eSeverity, bool bFirstItem)
        {
            this.m_u64MessageID = uMessageID;
            this.m_strDateTime = strDateTime;
            this.m_strMessageInfoID = strMessageInfoID;
            this.m_eSeverity = eSeverity;
            this.m_bFirstItem = bFirstItem;
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        // NOTIFY
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate first keeps it non-null even if the last subscriber detaches
            // right after the check.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
