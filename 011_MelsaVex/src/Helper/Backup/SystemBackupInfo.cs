using System;
using System.Collections;
using System.Xml.Serialization;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.MessageHistory;

namespace MelsaVex.Helper.Backup
{
    /// <summary>
    /// The Windows backup state of a machine, passed between machines as XML: whether backup is
    /// supported, the machine's date, and the backup events (ISBNHUMessageInfo).
    /// </summary>
    public class SystemBackupInfo
    {
        public bool isSupported;
        public DateTime curDate;

        [XmlArrayItem(typeof(ISBNHUMessageInfo))]
        public ArrayList events = new ArrayList();

        public static string Serialize(SystemBackupInfo info)
        {
            return BaseDataObject.Serialize(info);
        }

        /// <summary>
        /// Null when the text is not a SystemBackupInfo.
        /// </summary>
        public static SystemBackupInfo Deserialize(string text)
        {
            return BaseDataObject.Deserialize(typeof(SystemBackupInfo), text) as SystemBackupInfo;
        }
    }
}
