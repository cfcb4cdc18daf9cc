/*
 * Static helpers for the UI: building a save dialog for configuration files, assembling and
 * sanitizing file paths, turning a business-hour definition into a day range and two "H:MM"
 * strings, reading the install mode, and starting the provisioning tool as a child process. The
 * methods share no state of their own. Each reads only its arguments, app resources, settings
 * objects or the running App instance. LanuchAmtProvWizard casts Application.Current to App, so it
 * works only inside the running application.
 */
using System;
using System.Windows;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Diagnostics;

using MelsaVex.Helper.Constant;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Setting;
using MelsaVex.Helper.Utility;
using System.Security.Principal;
using Microsoft.Win32;

namespace iSBNetworkHealthUtility
{
    public class CommonUtility
    {
        /// <summary>
        /// Returns a configured dialog without showing it, so the caller must show it.
        /// CheckFileExists is off so a new file name can be typed. AddExtension appends DefaultExt,
        /// which comes from resources through Constants.DefFileExtention, when the user types no
        /// extension.
        /// </summary>
        public static Microsoft.Win32.SaveFileDialog GetSaveConfigDialog()
        {
            Microsoft.Win32.SaveFileDialog CommonDialog2 = new Microsoft.Win32.SaveFileDialog();
            CommonDialog2.Title = Properties.Resources.String_IE_SaveConfigFileDlgTitle;
            CommonDialog2.DefaultExt = Constants.DefFileExtention;
            CommonDialog2.Filter = Properties.Resources.String_IE_SaveConfigFileDlgFilter;
            CommonDialog2.CheckFileExists = false;
            CommonDialog2.AddExtension = true;

            return CommonDialog2;
        }

        /// <summary>
        /// Combine directory read from Configuration, file name and file extention to full path name.
        /// </summary>
        /// <param name="strDirectory">The directory name with full path.</param>
        /// <param name="strFileName">The plain text file name.</param>
        /// <param name="strFileExt">The file Extention name. (with a dot .).</param>
        /// <returns>The full path name of the file.</returns>
        public static string GetValidFullPathName(string strDirectory, string strFileName, string strFileExt)
        {
            // An empty directory or file name gives an empty string rather than a partial path, so
            // callers must check for it.
            if (string.IsNullOrEmpty(strDirectory) || string.IsNullOrEmpty(strFileName))
            {
                return string.Empty;
            }
            //////////////////////////////////////////////////////////////////////////
            // Check if the dir is terminated by '\\' point.
            if (strDirectory.LastIndexOf('\\') != strDirectory.Length - 1)
            {
                // Keeps exactly one separator between directory and file: "C:\Logs" becomes
                // "C:\Logs\", and "C:\Logs\" is left as is.
                strDirectory = strDirectory + "\\";
            }
            // Check if the file is included file extention
            int nLastDot = strFileName.LastIndexOf('.');
            if (-1 != nLastDot)
            {
                string strFileExtinFile = strFileName.Substring(nLastDot);
                // The comparison ignores case and includes the dot. With ".xml", "report.XML"
                // stays unchanged, "report.txt" becomes "report.txt.xml", and "report" has no dot,
                // so the else branch makes it "report.xml".
                if (String.Compare(strFileExtinFile, strFileExt, true) != 0)
                {
                    strFileName += strFileExt;
                }
            }
            else
            {
                strFileName += strFileExt;
            }

            return (strDirectory + strFileName);
        }
        /// <summary>
        /// Compose the valid file name.
        /// The input filename should only contain the file name excluding the extention name.
        /// </summary>
        /// <param name="strInputFilename">The input file name.</param>
        /// <returns>string of the file name.</returns>
        public static string GetValidFilename(string strInputFilename)
        {
            if (string.IsNullOrEmpty(strInputFilename))
            {
                return string.Empty;
            }

            // Each character of this string is replaced with '_', including the square brackets
            // and the backslash, which appears twice, so "a/b:c" becomes "a_b_c". No extension or
            // length handling is done here.
            char[] invalids = "[\\/:*?\\\"<>|]".ToCharArray();

            foreach (char badchar in invalids)
            {
                strInputFilename = strInputFilename.Replace(badchar, '_');
            }
            return strInputFilename;
        }

        /// <summary>
        /// Walks bizDays in stored order. The first day with IsBizDay sets both day outputs and the
        /// times, and each later business day only moves dayLastWorkingDay, so the times always
        /// come from the first business day. It returns false only for a null definition. With no
        /// business days it still returns true, leaves the day refs as passed in and sets both
        /// times to ":".
        /// </summary>
        public static bool GetOfficeHour(
            HVBizHourDef OfficeHourDefinition,
            ref DayOfWeek dayFirstWorkingDay,
            ref DayOfWeek dayLastWorkingDay,
            ref string strStartTime,
            ref string strEndTime)
        {
            bool bValid = false;

            if (null != OfficeHourDefinition)
            {
                bool bfirstBiz = false;
                string strStart = string.Empty;
                string strStartMin = string.Empty;
                string strEnd = string.Empty;
                string strEndMin = string.Empty;

                foreach (HVBizDef B in OfficeHourDefinition.bizDays)
                {
                    if (B.IsBizDay)
                    {
                        // first Biz day.
                        if (!bfirstBiz)
                        {
                            dayFirstWorkingDay = B.day;
                            dayLastWorkingDay = dayFirstWorkingDay;
                            strStart = B.Start.ToString();
                            strEnd = B.End.ToString();
                            strStartMin = B.StartMin.ToString();

                            // Minutes are zero-padded but hours are not, so Start 9 with StartMin
                            // 5 gives "9:05".
                            if (B.StartMin < 10)
                            {
                                strStartMin = "0" + strStartMin;
                            }
                            strEndMin = B.EndMin.ToString();
                            if (B.EndMin < 10)
                            {
                                strEndMin = "0" + strEndMin;
                            }
                            bfirstBiz = true;
                        }
                        else
                        {
                            dayLastWorkingDay = B.day;
                        }
                    }
                }
                // Check if sunday
                if (dayFirstWorkingDay == System.DayOfWeek.Sunday &&
                    dayLastWorkingDay == System.DayOfWeek.Saturday)
                {
                    // DayOfWeek numbers Sunday as 0, so a span found as Sunday through Saturday is
                    // reported as Monday through Sunday instead.
                    dayFirstWorkingDay = DayOfWeek.Monday;
                    dayLastWorkingDay = DayOfWeek.Sunday;
                }

                strStartTime = strStart + ":" + strStartMin;
                strEndTime = strEnd + ":" + strEndMin;
                bValid = true;
            }

            return bValid;
        }

        public static bool IsFullInstallMode()
        {
            HVPrivilegeSetting hvPriv = new HVPrivilegeSetting();

            // The comparison with "NoDashboard" is case-sensitive. Any other value, including null
            // or empty, counts as full install mode.
            return (hvPriv.InstallMode != "NoDashboard");
        }

        #region AMT provision helper methods
        /// <summary>
        /// Starts the tool from the application's working directory and does not wait for it to
        /// exit. With no tray icon or an empty monitoring password, no password flag is added and
        /// standard input is not redirected.
        /// </summary>
        public static void LanuchAmtProvWizard(string strParam)
        {
            //check if settion exist
            SystemTrayIcon tryIcon = ((App)System.Windows.Application.Current).GetTrayIcon();
            string password = null;
            if (null != tryIcon)
            {
                password = tryIcon.MonitoringAccountPassword;

                // The password flag is passed only when a password is set, and the password itself
                // goes to the tool's standard input, out of its command line; without it strParam
                // is used unchanged.
                if (false == string.IsNullOrEmpty(password))
                {
                    if (string.IsNullOrEmpty(strParam))
                    {
                        strParam = AMTProvisionToolConstants.ItdPassword;
                    }
                    else
                    {
                        strParam = strParam + " " + AMTProvisionToolConstants.ItdPassword;
                    }
                }
            }

            // The executable path is a plain concatenation, so the working directory must end with
            // a separator or ProcessName must start with one.
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(((App)System.Windows.Application.Current).GetCurrentWorkingDirectory() + AMTProvisionToolConstants.ProcessName, strParam);
            // Redirecting standard input requires UseShellExecute to be false, or Process.Start
            // throws.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = (false == string.IsNullOrEmpty(password));
            System.Diagnostics.Process tool = System.Diagnostics.Process.Start(startInfo);
            if (startInfo.RedirectStandardInput)
            {
                tool.StandardInput.WriteLine(password);
                // Closing standard input after the single line signals end of input, so a tool
                // reading more than one line is not left waiting.
                tool.StandardInput.Close();
            }
        }
        #endregion
    }
}
