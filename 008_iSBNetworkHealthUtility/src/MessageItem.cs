/*
 * Represents one timestamped event message for display: an ID, the time as both a DateTime and a
 * preformatted string, the message text, an event severity from the Constant helper, and a flag
 * marking the first entry. The constructor fills every field directly without raising
 * notifications. Afterwards each setter raises PropertyChanged with its own property name. Every
 * setter except DTDateTimeProperty skips the notification when the new value equals the stored
 * one.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Constant = MelsaVex.Helper.Constant;

namespace iSBNetworkHealthUtility
{
    public class MessageItem : INotifyPropertyChanged
    {
        protected ulong m_u64MessageID;
        protected string m_strDateTime;
        protected DateTime m_dtDateTime;
        protected string m_strMessageInfo;
        protected Constant.enumEventSeverity m_eSeverity;
        protected bool m_bFirstItem;
        #region Vars - Public
        public ulong MessageIDProperty
        {
            set
            {
                // ulong.Equals compares numerically, so resetting the same ID is silent.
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

        public DateTime DTDateTimeProperty
        {
            set
            {
                    // There is no equality check here, so assigning the same DateTime still raises
                    // PropertyChanged. It also leaves m_strDateTime untouched; only the
                    // constructor derives the string from the DateTime.
                    this.m_dtDateTime = value;
                    this.OnPropertyChanged("DTDateTimeProperty");
            }
            get
            {
                return this.m_dtDateTime;
            }
        }

        public string MessageInfoProperty
        {
            set
            {
                if (!this.m_strMessageInfo.Equals(value))
                {
                    this.m_strMessageInfo = value;
                    this.OnPropertyChanged("MessageInfoProperty");
                }
            }
            get
            {
                return this.m_strMessageInfo;
            }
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
        /// <summary>
        /// Assigns the fields directly, bypassing the setters, so no events are raised and no
        /// equality checks run.
        /// </summary>
        public MessageItem(ulong uMessageID, DateTime dtDateTime, string strMessageInfo, Constant.enumEventSeverity eSeverity, bool bFirstItem)
        {
            this.m_u64MessageID = uMessageID;
            this.m_dtDateTime = dtDateTime;
            // DateTime.ToString() with no format uses the current culture's general ("G") pattern,
            // so the same instant formats differently under different regional settings.
            this.m_strDateTime = dtDateTime.ToString();
            this.m_strMessageInfo = strMessageInfo;
            this.m_eSeverity = eSeverity;
            this.m_bFirstItem = bFirstItem;
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
        // NOTIFY
        protected void OnPropertyChanged(string name)
        {
            // Reading the event into a local first keeps a handler removed concurrently after the
            // null check from turning the call into a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
