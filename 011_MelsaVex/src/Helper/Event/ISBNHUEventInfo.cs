using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using MelsaVex.Helper.Constant;

namespace MelsaVex.Helper.Event
{
    /// <summary>
    /// An event the service sends to the tray program as a string. The type parameters are
    /// MelsaVex.Provider.Event.ISBNHUEventType values, taken as System.Enum because that enum lives
    /// in the provider framework, which references this library.
    /// </summary>
    public class ISBNHUEventInfo
    {
        private const string ElementEvent = "ISBNHUEvent";
        private const string ElementParam = "Param";
        private const string ElementSrcIp = "SrcIp";

        public Enum eventType;
        public string eventInfoID = string.Empty;
        public enumEventSeverity eventSeverity;
        public ArrayList eventInfoParameters = new ArrayList();
        public int flag;
        public string url = string.Empty;
        public ArrayList srcIps = new ArrayList();
        public bool isValid = true;

        /// <summary>
        /// Writes the event as one XML element: type, ID, severity, flag, url and validity as
        /// attributes, then the parameters and the source IPs as text elements.
        /// </summary>
        public static string ToEventString(Enum type, ISBNHUEventInfo info)
        {
            if (info == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement(ElementEvent);
                writer.WriteAttributeString("type", Convert.ToString(info.eventType ?? type));
                writer.WriteAttributeString("id", info.eventInfoID ?? string.Empty);
                writer.WriteAttributeString("severity", info.eventSeverity.ToString());
                writer.WriteAttributeString("flag", info.flag.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("url", info.url ?? string.Empty);
                writer.WriteAttributeString("valid", info.isValid ? "true" : "false");
                WriteList(writer, ElementParam, info.eventInfoParameters);
                WriteList(writer, ElementSrcIp, info.srcIps);
                writer.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads a string written by ToEventString. eventType becomes the sender's type when it
        /// is a member of type's enum, else type. Unreadable text gives an invalid event.
        /// </summary>
        public static ISBNHUEventInfo ToEventObject(Enum type, string strEvent)
        {
            ISBNHUEventInfo info = new ISBNHUEventInfo();
            info.eventType = type;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(strEvent);
                XmlElement root = doc.DocumentElement;
                if (root.Name != ElementEvent)
                {
                    info.isValid = false;
                    return info;
                }
                string typeName = root.GetAttribute("type");
                if (type != null && !string.IsNullOrEmpty(typeName) && Enum.IsDefined(type.GetType(), typeName))
                {
                    info.eventType = (Enum)Enum.Parse(type.GetType(), typeName);
                }
                info.eventInfoID = root.GetAttribute("id");
                info.eventSeverity = (enumEventSeverity)Enum.Parse(typeof(enumEventSeverity), root.GetAttribute("severity"));
                info.flag = int.Parse(root.GetAttribute("flag"), System.Globalization.CultureInfo.InvariantCulture);
                info.url = root.GetAttribute("url");
                info.isValid = (root.GetAttribute("valid") == "true");
                foreach (XmlNode node in root.ChildNodes)
                {
                    if (node.Name == ElementParam)
                    {
                        info.eventInfoParameters.Add(node.InnerText);
                    }
                    else if (node.Name == ElementSrcIp)
                    {
                        info.srcIps.Add(node.InnerText);
                    }
                }
            }
            catch (Exception)
            {
                info.isValid = false;
            }
            return info;
        }

        /// <summary>
        /// Severity of an event ID: a blocked device class (…_CLSID) is a warning, a failure or
        /// error is an error, a disabled or stopped usage is a warning, anything else information.
        /// </summary>
        public static enumEventSeverity GetEventSeverityByID(Enum type, string eventInfoID)
        {
            string id = (eventInfoID ?? string.Empty).ToUpperInvariant();
            if (id.EndsWith("_CLSID"))
            {
                return enumEventSeverity.Warning;
            }
            if (id.Contains("FAILURE") || id.Contains("ERROR"))
            {
                return enumEventSeverity.Error;
            }
            if (id.Contains("DISABLE") || id.Contains("STOP"))
            {
                return enumEventSeverity.Warning;
            }
            return enumEventSeverity.Information;
        }

        private static void WriteList(XmlWriter writer, string element, ArrayList items)
        {
            if (items == null)
            {
                return;
            }
            foreach (object item in items)
            {
                writer.WriteElementString(element, item == null ? string.Empty : item.ToString());
            }
        }
    }
}
