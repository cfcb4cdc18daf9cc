using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using MelsaVex.Helper.Logger;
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
            XmlSerializer serializer = new XmlSerializer(typeof(SystemBackupInfo));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, info);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Null when the text is not a SystemBackupInfo.
        /// </summary>
        public static SystemBackupInfo Deserialize(string text)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SystemBackupInfo));
                using (StringReader reader = new StringReader(text))
                {
                    return serializer.Deserialize(reader) as SystemBackupInfo;
                }
            }
            catch (Exception ex)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SystemBackupInfo.Deserialize", "{0}", ex.Message);
                return null;
            }
        }
    }
}
