/*
 * Rates a drive for use by the tool: a drive of 2048 MB or more fails, and the result comes back
 * with a localized message from Resources.
 */
using System.Management;
using AMTProvisionTool.Properties;



namespace AMTProvisionTool
{
    class UsbCompatibilityChecker
    {
        public enum enumCompatibilityLevel
        {
            ok,
            fail,
        };

        /// <summary>
        /// A 4096 MB drive yields fail with info set to strUsbNotAvailable, " : " and
        /// strUsbTooLargeSize, while a 2047 MB drive yields ok with strUsbAvailable.
        /// </summary>
        public static enumCompatibilityLevel Check(DriveInfo drv, out string info)
        {
            enumCompatibilityLevel level = enumCompatibilityLevel.ok;
            info = string.Empty;
            string strTmpErrInfo = string.Empty;

            if (drv.MegabyteCapacity >= 2048)
            {
                level = enumCompatibilityLevel.fail;
                strTmpErrInfo = Resources.strUsbTooLargeSize;
            }

            if (level == enumCompatibilityLevel.ok)
            {
                info = Resources.strUsbAvailable;
            }
            else if (level == enumCompatibilityLevel.fail)
            {
                info = Resources.strUsbNotAvailable + " : " + strTmpErrInfo;
            }

            return level;
        }

        private static string GetSystemModelString()
        {
            return string.Empty;
        }

        private static string GetBiosVersionString()
        {
            return string.Empty;
        }
    }

}
