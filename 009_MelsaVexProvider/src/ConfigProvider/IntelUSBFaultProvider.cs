/*
 * Keeps alert entries in an XML file in the folder that ISBNHUUtility.GetCurrentDirectory returns,
 * and reports them as USB blocking compliance data. The entries live in a static XmlDocument that
 * each constructor reloads from that file. LogAlert appends an Alert element, saves the file and
 * stores the next message ID in the registry. GetComplianceInfo deletes alerts whose time lies
 * outside the requested window, saves the pruned file and returns the remaining XML. Configuration
 * requests are ignored, and the provider reports itself as a fault provider that supports the
 * USB_LSM_LOG event.
 */
using System;
using System.Xml;

using MelsaVex.Helper.Logger;
using MelsaVex.Helper.DataObject;
using Microsoft.Win32;
using MelsaVex.Helper.Constant;

using MelsaVex.Helper.Utility;
using MelsaVex.Provider.DataType;
using BelteTix.QueryProvider;
using MelsaVex.Provider.Event;

namespace MelsaVex.Provider.ConfigProvider
{
    class IntelUSBFaultProvider:  BaseProvider
    {
        static string HV_REG_KEY = @"SOFTWARE\Intel\Intel(R) IT Director";
        static string MSGID = "MSGID";
        static string USBLOG = ISBNHUUtility.GetCurrentDirectory()+"\\USBLog.xml";
        static private XmlDocument EventObj;
        private static ISBNHULogger logger = ISBNHULogger.GetLogger();
        static ulong g_u64LogID = 0;

        public IntelUSBFaultProvider()
            : base(ISBNHUProviderType.IntelUSB)
        {
            // EventObj is static, so every new instance replaces the document shared by all
            // instances with a fresh load of the file.
            EventObj = new XmlDocument();
            try
            {
                EventObj.Load(USBLOG);
            }
            catch (Exception)
            {
                // A missing or malformed file falls back to an empty USBAlert root, which the next
                // save writes out.
                EventObj.LoadXml("<USBAlert/>");
            }
            AddEvent(ISBNHUEventType.USB_LSM_LOG);
        }

        public override bool IsProviderAvailable()
        {
            return true;
        }

        public override BaseDataObject GetConfiguration(ConfigureContext context)
        {
            return null;
        }

        public override int SetConfiguration(ConfigureContext context, BaseDataObject dataobj)
        {
            return 0;
        }

        public override bool IsFaultProvider()
        {
            return true;
        }

        public override bool IsProviderActived()
        {
            bool Rt = (PlatformSKU.IsUsageAvailable(ISBNHUUtility.GetPlatformCapability(), ITDUsage.ITD_USAGE_SECURE) == PSkuErrorCode.PSKU_ERROR_OK);
            Log(ISBNHULogLevel.INFORM, "IsProviderActived : {0}",Rt);
            return Rt;
        }

        /// <summary>
        /// The compliance flags stay fixed at not enabled, not configured and blocking type 0; only
        /// warningMessageList carries data. Any exception, such as an unparsable time, returns
        /// null.
        /// </summary>
        public override ComplianceBaseObject GetComplianceInfo(InventoryQueryContext context, DateTime start, DateTime end)
        {
            try
            {
                MelsaVex.Helper.DataObject.UsbBlockingComplianceObject compState = new UsbBlockingComplianceObject();
                compState.bEnabled = false;
                compState.bConfigured = false;
                compState.nBlockingType = 0;
                //Filt the Log by Time
                XmlNodeList LogNodes = EventObj.DocumentElement.GetElementsByTagName("Alert");
                int index = 0;
                // The list is live: a removed Alert drops out of it, so the index only moves past
                // kept ones.
                while (index < LogNodes.Count)
                {
                    string s = LogNodes[index].OuterXml;
                    // Skips the 13 characters of <Alert Time=" so the text starts at the time
                    // value. This depends on Time being the first attribute, which is how LogAlert
                    // writes it.
                    s = s.Substring(13);
                    int i = s.IndexOf("Type");
                    // Cuts from the quote and space before Type, leaving only the time text for
                    // DateTime.Parse. Parse reads it in the current culture, the same one
                    // DateTime.Now.ToString used when writing, as long as the culture has not
                    // changed.
                    s = s.Remove(i - 2);
                    DateTime logtime = DateTime.Parse(s);
                    if ((logtime.CompareTo(start) < 0) || (logtime.CompareTo(end) > 0))
                    {
                        // The save below then deletes these alerts from the file for good, not
                        // only from this result.
                        LogNodes[index].ParentNode.RemoveChild(LogNodes[index]);
                    }
                    else
                    {
                        index++;
                    }
                    
                }
                
                
                EventObj.Save(USBLOG);
                compState.warningMessageList = EventObj.InnerXml;
                
                return compState;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Stores the ID as a 64-bit QWord under HKLM, which needs write access to that key; a
        /// registry exception returns false.
        /// </summary>
        bool SetMSGID(UInt64 qwID)
        {
            try
            {
                RegistryKey HWKey = Registry.LocalMachine.OpenSubKey(HV_REG_KEY, true);//HKLM;
                if (HWKey != null)
                {
                    HWKey.SetValue(MSGID, qwID, RegistryValueKind.QWord);
                    HWKey.Close();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        static Object GetMsgID()
        {
            try
            {
                Object msgID = new Object();
                RegistryKey HWKey = Registry.LocalMachine.OpenSubKey(HV_REG_KEY);
                if (HWKey != null)
                {
                    msgID = HWKey.GetValue(MSGID);
                    HWKey.Close();
                }
                else
                {
                    msgID = 0;
                }
                return msgID;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Attributes are set in the order Time, Type, UID, Level, and GetComplianceInfo's parsing
        /// depends on that order. Example: with g_u64LogID at 0, the alert gets UID 0 and the
        /// registry receives 1. The counter restarts at 0 each time the process loads the type.
        /// </summary>
        private ProviderStatus LogAlert(string szAlert)
        {
            try
            {
                string szID = new string('0', 11);
                XmlElement xmElem = EventObj.CreateElement("Alert");
                xmElem.SetAttribute("Time", DateTime.Now.ToString());
                xmElem.SetAttribute("Type", szAlert);
                xmElem.SetAttribute("UID", g_u64LogID.ToString());
                g_u64LogID++;

                SetMSGID(g_u64LogID);

                xmElem.SetAttribute("Level", "CRITICAL");
                EventObj.DocumentElement.AppendChild(xmElem);
                EventObj.Save(USBLOG);
                return ProviderStatus.SUCCESS;
            }
            catch (Exception)
            {
                return ProviderStatus.INTERNAL_ERROR;            
            };

        }




    }
}
