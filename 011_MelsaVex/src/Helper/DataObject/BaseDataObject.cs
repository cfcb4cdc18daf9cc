using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace MelsaVex.Helper.DataObject
{
    /// <summary>
    /// Base of every configuration object a provider hands out. Objects travel between the
    /// service, the query providers and the tray program as XmlSerializer text.
    /// </summary>
    public abstract class BaseDataObject
    {
        /// <summary>
        /// Serializes an object with XmlSerializer of its own runtime type.
        /// </summary>
        public static string Serialize(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            XmlSerializer xs = new XmlSerializer(obj.GetType());
            using (StringWriter sw = new StringWriter())
            {
                xs.Serialize(sw, obj);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Reads an object of the given type back; an empty or unreadable text gives null.
        /// </summary>
        public static object Deserialize(Type type, string xml)
        {
            if (type == null || string.IsNullOrEmpty(xml))
            {
                return null;
            }
            try
            {
                XmlSerializer xs = new XmlSerializer(type);
                using (StringReader sr = new StringReader(xml))
                {
                    return xs.Deserialize(sr);
                }
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Base of every compliance object. The version tells the reader which layout the sender used.
    /// </summary>
    public abstract class ComplianceBaseObject : BaseDataObject
    {
        public const string VERSION_1_0 = "1.0";
        public const string VERSION_1_5 = "1.5";

        [XmlAttribute]
        public string version = VERSION_1_5;

        public string GetVersion()
        {
            return version;
        }

        public void SetVersion(string ver)
        {
            version = ver;
        }

        public static new ComplianceBaseObject Deserialize(Type type, string xml)
        {
            return BaseDataObject.Deserialize(type, xml) as ComplianceBaseObject;
        }

        /// <summary>
        /// Reads a compliance object whose type is named by the root element of the text, as
        /// XmlSerializer writes it.
        /// </summary>
        public static ComplianceBaseObject Deserialize(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            string rootName = null;
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    if (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        rootName = reader.LocalName;
                    }
                }
            }
            catch (XmlException)
            {
                return null;
            }
            if (string.IsNullOrEmpty(rootName))
            {
                return null;
            }
            Type type = typeof(ComplianceBaseObject).Assembly.GetType(typeof(ComplianceBaseObject).Namespace + "." + rootName);
            if (type == null || !type.IsSubclassOf(typeof(ComplianceBaseObject)))
            {
                return null;
            }
            return Deserialize(type, xml);
        }
    }
}
