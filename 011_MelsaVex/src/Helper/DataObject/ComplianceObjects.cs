/*
 * Plain data classes that providers fill in and pass around as XmlSerializer text; each compliance
 * class gets the version attribute and the root-name lookup of ComplianceBaseObject, so its class
 * name must stay unique within this namespace.
 */
using System.Collections;
using System.Xml.Serialization;

namespace MelsaVex.Helper.DataObject
{
    /// <summary>
    /// USB blocking state. nBlockingType 0 blocks every device class; warningMessageList is the
    /// XML of the logged alerts (Alert elements with UID, Time and Type attributes).
    /// </summary>
    public class UsbBlockingComplianceObject : ComplianceBaseObject
    {
        public bool bEnabled;
        public bool bConfigured;
        public uint nBlockingType;
        public string warningMessageList;
    }

    /// <summary>
    /// Holds the fields of AmtGeneralInfoDataObject plus AmtSku, with every value kept as a string.
    /// </summary>
    public class AmtGeneralInfoComplianceObject : ComplianceBaseObject
    {
        public string AmtSupport;
        public string AmtVersion;
        public string AmtEnabled;
        public string ProvisionState;
        public string AmtSku;
    }

    public class AutoUpdateComplianceObject : ComplianceBaseObject
    {
        public string UpdateURL;
        public string NewVersion;
    }

    public class BackupComplianceObject : ComplianceBaseObject
    {
        public bool bIMSInstalled;
        public bool bRAIDCapable;
    }

    public class ThirdPartyFirewallInfo
    {
        public string displayName;
        public bool enabled;
    }

    public class FirewallComplianceObject : ComplianceBaseObject
    {
        /// <summary>
        /// When the element is missing from the text, XmlSerializer leaves this at its default of
        /// 0, which reads as NA.
        /// </summary>
        public WindowsFirewallStatus WindowsFirewallStatus;

        /// <summary>
        /// An ArrayList is untyped, so XmlSerializer can write and read ThirdPartyFirewallInfo
        /// items here only because of this attribute; the other lists in this file follow the same
        /// pattern.
        /// </summary>
        [XmlArrayItem(typeof(ThirdPartyFirewallInfo))]
        public ArrayList FirewallList;
    }

    public class AntiVirusInfo
    {
        public string displayName;
        public bool onAccessScanningEnabled;
        public bool productUptoDate;
    }

    public class AntiVirusComplianceObject : ComplianceBaseObject
    {
        [XmlArrayItem(typeof(AntiVirusInfo))]
        public ArrayList AntiViruseList;
    }

    public class AntiSpywareInfo
    {
        public string displayName;
        public bool productEnabled;
        public bool productUptoDate;
    }

    public class AntiSpywareComplianceObject : ComplianceBaseObject
    {
        public AntiSpywareStatus Status;

        [XmlArrayItem(typeof(AntiSpywareInfo))]
        public ArrayList AntiSpywareList;
    }

    public class PartitionDetail
    {
        public string Name;
        public double FreeMegabytes;
        public double TotalMegabytes;
    }

    public class HDUtilizationComplianceObject : ComplianceBaseObject
    {
        [XmlArrayItem(typeof(PartitionDetail))]
        public ArrayList HDDetail;
    }
}
