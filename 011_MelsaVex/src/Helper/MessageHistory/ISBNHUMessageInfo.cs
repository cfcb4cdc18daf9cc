using System;
using System.Collections;
using System.Globalization;
using System.Xml.Serialization;
using MelsaVex.Helper.Constant;

namespace MelsaVex.Helper.MessageHistory
{
    /// <summary>
    /// Which usage a history message belongs to (messages are acknowledged per usage).
    /// </summary>
    public enum MessageType
    {
        USB,
        PowerUsage,
        SecurityApp
    }

    /// <summary>
    /// One entry of a usage's message history. id is a number (as text) that identifies the
    /// message for acknowledgement; messageInfoID names the message text, and the parameters fill
    /// it in (a parameter "ID:x" names a parameter text).
    /// </summary>
    public class ISBNHUMessageInfo
    {
        public string id;
        public DateTime datetime;
        public enumEventSeverity eventSeverity;
        public string messageInfoID;

        [XmlArrayItem(typeof(string))]
        public ArrayList messageInfoParameters = new ArrayList();

        internal static ISBNHUMessageInfo Create(long id, DateTime date, string infoId, enumEventSeverity severity)
        {
            ISBNHUMessageInfo msg = new ISBNHUMessageInfo();
            msg.id = id.ToString(CultureInfo.InvariantCulture);
            msg.datetime = date;
            msg.messageInfoID = infoId;
            msg.eventSeverity = severity;
            return msg;
        }
    }
}
