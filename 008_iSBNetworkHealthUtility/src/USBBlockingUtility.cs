/*
 * Converts USB-blocking data into display text from the project's resources.
 * AttachUSBBlockingDevice reads a bit mask of blocked device classes and uses IsBlockedDevice to
 * test it against each class flag in Constants, appending one USBDeviceItem per matching class to
 * a collection the caller owns. GetEventInfoByID and GetMessageInfoByID map textual event ids to
 * localized strings for event and message displays. The two tables match except for the
 * policy-disabled entries, which use different resources in the message version. All members are
 * static and keep no state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using iSBNetworkHealthUtility.Properties;

namespace iSBNetworkHealthUtility
{
    public class USBBlockingUtility
    {
        #region Private Methods
        /// <summary>
        /// Returns true only when every bit of uTargetDeviceType is also set in uDeviceTypes. For
        /// example, with uDeviceTypes 0x5 and a target of 0x4, 0x5 &amp; 0x4 is 0x4, which equals
        /// the target, so the class counts as blocked; with a target of 0x2 the AND is 0 and the
        /// result is false. A target of 0 always tests true, and a target with several bits needs
        /// all of them set.
        /// </summary>
        private static bool IsBlockedDevice(uint uDeviceTypes, uint uTargetDeviceType)
        {
            return (uDeviceTypes & uTargetDeviceType) == uTargetDeviceType;
        }
        #endregion

        //---------------------------------------------------------------------------------------------------------------------------------------------------

        #region Public Methods
        public static void AttachUSBBlockingDevice(uint uBlockingType, ObservableCollection<USBDeviceItem> rUSBDeviceCollection)
        {
            // The collection is not cleared first, so existing items stay, and calling this twice
            // with the same mask adds every entry again. Items are appended in the order of these
            // checks, which sets the order they are listed in, and each Add raises its own
            // CollectionChanged notification. A mask with none of these class bits adds nothing.
            if (IsBlockedDevice(uBlockingType, Constants.AUDIO_DEVICE))
            {
                rUSBDeviceCollection.Add(new USBDeviceItem(Resources.String_SD_USB_AUDIO_DEVICE));
            }

            // The checks are independent ifs, not else-if, so a mask with several class bits set
            // adds one item per class; with both the audio and disk bits set, two items are added,
            // audio first.
            if (IsBlockedDevice(uBlockingType, Constants.COM_DEVICE))
            {
                rUSBDeviceCollection.Add(new USBDeviceItem(Resources.String_SD_USB_COM_DEVICE));
            }

            if (IsBlockedDevice(uBlockingType, Constants.GAME_DEVICE))
            {
                rUSBDeviceCollection.Add(new USBDeviceItem(Resources.String_SD_USB_GAME_DEVICE));
            }

            if (IsBlockedDevice(uBlockingType, Constants.CAM_DEVICE))
            {
                rUSBDeviceCollection.Add(new USBDeviceItem(Resources.String_SD_USB_CAM_DEVICE));
            }

            if (IsBlockedDevice(uBlockingType, Constants.PRINTER_DEVICE))
            {
                rUSBDeviceCollection.Add(new USBDeviceItem(Resources.String_SD_USB_PRINTER_DEVICE));
            }

            if (IsBlockedDevice(uBlockingType, Constants.DISK_DEVICE))
            {
                rUSBDeviceCollection.Add(new USBDeviceItem(Resources.String_SD_USB_DISK_DEVICE));
            }

            if (IsBlockedDevice(uBlockingType, Constants.SMARTCARD_DEVICE))
            {
                rUSBDeviceCollection.Add(new USBDeviceItem(Resources.String_SD_USB_SMARTCARD_DEVICE));
            }

            if (IsBlockedDevice(uBlockingType, Constants.SECURITY_DEVICE))
            {
                rUSBDeviceCollection.Add(new USBDeviceItem(Resources.String_SD_USB_SECURITY_DEVICE));
            }

            if (IsBlockedDevice(uBlockingType, Constants.VIDEO_DEVICE))
            {
                rUSBDeviceCollection.Add(new USBDeviceItem(Resources.String_SD_USB_VIDEO_DEVICE));
            }

            if (IsBlockedDevice(uBlockingType, Constants.HEALTH_DEVICE))
            {
                rUSBDeviceCollection.Add(new USBDeviceItem(Resources.String_SD_USB_HEALTH_DEVICE));
            }

            // Wireless, sync and IrDA follow the same pattern. A new class needs both a Constants
            // flag and a resource string, and the position of its check decides where it is
            // listed.
            if (IsBlockedDevice(uBlockingType, Constants.WIRELESS_DEVICE))
            {
                rUSBDeviceCollection.Add(new USBDeviceItem(Resources.String_SD_USB_WIRELESS_DEVICE));
            }

            if (IsBlockedDevice(uBlockingType, Constants.SYNC_DEVICE))
            {
                rUSBDeviceCollection.Add(new USBDeviceItem(Resources.String_SD_USB_SYNC_DEVICE));
            }

            if (IsBlockedDevice(uBlockingType, Constants.IRDA_DEVICE))
            {
                rUSBDeviceCollection.Add(new USBDeviceItem(Resources.String_SD_USB_IRDA_DEVICE));
            }

            //Special particals, bypassing.
            if (IsBlockedDevice(uBlockingType, Constants.POLICY_DISABLE))
            {
                return;
            }
        }

        /// <summary>
        /// Returns string.Empty for null or empty ids and for any id not listed below. The id is
        /// upper-cased first using the current culture's rules, so "audio_clsid" and "Audio_Clsid"
        /// both match "AUDIO_CLSID". Only the method's local copy of the parameter changes; the
        /// caller's string is left as it was, since strings are immutable.
        /// </summary>
        public static string GetEventInfoByID(string strEventID)
        {
            string strEventInfo = string.Empty;

            // Both a null reference and a zero-length string skip the table; the null test comes
            // first, so Length is never read on null.
            if ( strEventID != null && strEventID.Length > 0)
            {
                strEventID = strEventID.ToUpper();

                // The else-if chain picks at most one resource: the first literal that equals the
                // id wins and the rest are skipped.
                if (strEventID == "AUDIO_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_AUDIO_CLSID;
                }
                else if (strEventID == "COMM1_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_COMM1_CLSID;
                }
                else if (strEventID == "COMM2_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_COMM2_CLSID;
                }
                else if (strEventID == "GAME_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_GAME_CLSID;
                }
                else if (strEventID == "IMAGE_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_IMAGE_CLSID;
                }
                else if (strEventID == "PRINTER_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_PRINTER_CLSID;
                }
                else if (strEventID == "DISK_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_DISK_CLSID;
                }
                else if (strEventID == "USBHUB_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_USBHUB_CLSID;
                }
                else if (strEventID == "SMARTCARD_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_SMARTCARD_CLSID;
                }
                else if (strEventID == "CONTENT_SECURITY_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_CONTENT_SECURITY_CLSID;
                }
                else if (strEventID == "VIDEO_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_VIDEO_CLSID;
                }
                else if (strEventID == "HEALTH_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_HEALTH_CLSID;
                }
                else if (strEventID == "WIRELESS_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_WIRELESS_CLSID;
                }
                else if (strEventID == "MISC_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_MISC_CLSID;
                }
                else if (strEventID == "IRDA_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_IRDA_CLSID;
                }
                else if (strEventID == "POLICY_DISABLED")
                {
                    // The event table uses the plain resources for policy states, while
                    // GetMessageInfoByID maps POLICY_DISABLED and POLICY_DISABLE_CHANGED to
                    // separate resources, so changing one of these entries means checking the
                    // other method as well.
                    strEventInfo = Resources.String_SD_USB_POLICY_DISABLED;
                }
                else if (strEventID == "POLICY_CHANGED")
                {
                    strEventInfo = Resources.String_SD_USB_POLICY_CHANGED;
                }
                else if (strEventID == "POLICY_ENABLED")
                {
                    strEventInfo = Resources.String_SD_USB_POLICY_ENABLED;
                }
                else if (strEventID == "POLICY_ENABLE_CHANGED")
                {
                    strEventInfo = Resources.String_SD_USB_POLICY_ENABLE_CHANGED;
                }
                else if (strEventID == "POLICY_DISABLE_CHANGED")
                {
                    strEventInfo = Resources.String_SD_USB_POLICY_DISABLE_CHANGED;
                }
                else if (strEventID == "USB_STARTED")
                {
                    strEventInfo = Resources.String_SD_USB_USB_STARTED;
                }
                else if (strEventID == "USB_STOPPED")
                {
                    strEventInfo = Resources.String_SD_USB_USB_STOPPED;
                }
                else if (strEventID == "USB_MONITORING_FAILURE")
                {
                    strEventInfo = Resources.String_SD_USB_USB_MONITORING_FAILURE;
                }
                else if (strEventID == "USB_MONITORING_ERROR")
                {
                    strEventInfo = Resources.String_SD_USB_USB_MONITORING_ERROR;
                }
                else if (strEventID == "USB_MONITORING_CHANGED")
                {
                    strEventInfo = Resources.String_SD_USB_USB_MONITORING_CHANGED;
                }
                else if (strEventID == "USB_MONITORING_DISABLED")
                {
                    strEventInfo = Resources.String_SD_USB_USB_MONITORING_DISABLED;
                }
                else if (strEventID == "USB_MONITORING_ENABLED")
                {
                    strEventInfo = Resources.String_SD_USB_USB_MONITORING_ENABLED;
                }
                else if (strEventID == "GENERIC_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_GENERIC_CLSID;
                }
            }

            // strEventInfo keeps string.Empty when no literal matched, so callers cannot tell an
            // unknown id from a resource whose text is itself empty.
            return strEventInfo;
        }

        /// <summary>
        /// Same lookup and rules as GetEventInfoByID: null or empty gives string.Empty, the id is
        /// upper-cased before matching, and unknown ids give string.Empty. The difference lies in
        /// two entries, POLICY_DISABLED and POLICY_DISABLE_CHANGED, which read the resources ending
        /// in 2. An id added to only one of the two methods shows text in one view and an empty
        /// string in the other.
        /// </summary>
        public static string GetMessageInfoByID(string strEventID)
        {
            string strEventInfo = string.Empty;

            if (strEventID != null && strEventID.Length > 0)
            {
                strEventID = strEventID.ToUpper();

                if (strEventID == "AUDIO_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_AUDIO_CLSID;
                }
                else if (strEventID == "COMM1_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_COMM1_CLSID;
                }
                else if (strEventID == "COMM2_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_COMM2_CLSID;
                }
                else if (strEventID == "GAME_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_GAME_CLSID;
                }
                else if (strEventID == "IMAGE_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_IMAGE_CLSID;
                }
                else if (strEventID == "PRINTER_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_PRINTER_CLSID;
                }
                else if (strEventID == "DISK_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_DISK_CLSID;
                }
                else if (strEventID == "USBHUB_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_USBHUB_CLSID;
                }
                else if (strEventID == "SMARTCARD_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_SMARTCARD_CLSID;
                }
                else if (strEventID == "CONTENT_SECURITY_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_CONTENT_SECURITY_CLSID;
                }
                else if (strEventID == "VIDEO_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_VIDEO_CLSID;
                }
                else if (strEventID == "HEALTH_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_HEALTH_CLSID;
                }
                else if (strEventID == "WIRELESS_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_WIRELESS_CLSID;
                }
                else if (strEventID == "MISC_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_MISC_CLSID;
                }
                else if (strEventID == "IRDA_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_IRDA_CLSID;
                }
                else if (strEventID == "POLICY_DISABLED")
                {
                    // Unlike the event table, this case reads String_SD_USB_POLICY_DISABLED2.
                    strEventInfo = Resources.String_SD_USB_POLICY_DISABLED2;
                }
                else if (strEventID == "POLICY_CHANGED")
                {
                    strEventInfo = Resources.String_SD_USB_POLICY_CHANGED;
                }
                else if (strEventID == "POLICY_ENABLED")
                {
                    strEventInfo = Resources.String_SD_USB_POLICY_ENABLED;
                }
                else if (strEventID == "POLICY_ENABLE_CHANGED")
                {
                    strEventInfo = Resources.String_SD_USB_POLICY_ENABLE_CHANGED;
                }
                else if (strEventID == "POLICY_DISABLE_CHANGED")
                {
                    // Unlike the event table, this case reads
                    // String_SD_USB_POLICY_DISABLE_CHANGED2.
                    strEventInfo = Resources.String_SD_USB_POLICY_DISABLE_CHANGED2;
                }
                else if (strEventID == "USB_STARTED")
                {
                    strEventInfo = Resources.String_SD_USB_USB_STARTED;
                }
                else if (strEventID == "USB_STOPPED")
                {
                    strEventInfo = Resources.String_SD_USB_USB_STOPPED;
                }
                else if (strEventID == "USB_MONITORING_FAILURE")
                {
                    strEventInfo = Resources.String_SD_USB_USB_MONITORING_FAILURE;
                }
                else if (strEventID == "USB_MONITORING_ERROR")
                {
                    strEventInfo = Resources.String_SD_USB_USB_MONITORING_ERROR;
                }
                else if (strEventID == "USB_MONITORING_CHANGED")
                {
                    strEventInfo = Resources.String_SD_USB_USB_MONITORING_CHANGED;
                }
                else if (strEventID == "USB_MONITORING_DISABLED")
                {
                    strEventInfo = Resources.String_SD_USB_USB_MONITORING_DISABLED;
                }
                else if (strEventID == "USB_MONITORING_ENABLED")
                {
                    strEventInfo = Resources.String_SD_USB_USB_MONITORING_ENABLED;
                }
                else if (strEventID == "GENERIC_CLSID")
                {
                    strEventInfo = Resources.String_SD_USB_GENERIC_CLSID;
                }
            }

            return strEventInfo;
        }
        #endregion
    }
}
