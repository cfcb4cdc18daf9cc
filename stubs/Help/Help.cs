// Stand-in for the HTML Help (CHM) viewer the tray program opens its user guide with. It hands the
// guide to the system's viewer (hh.exe) at the topic asked for.
using System;
using System.Diagnostics;
using System.IO;

namespace ISBNetworkHealthUtility
{
    public static class Help
    {
        /// <summary>Open the guide at a context id.</summary>
        public const uint IMSS_HELP_CONTEXT = 0x000F;
        /// <summary>Open the guide at its table of contents.</summary>
        public const uint IMSS_HELP_TOC = 0x0001;

        /// <summary>
        /// Opens the CHM file (a name beside the program, or a full path) at the topic; returns
        /// whether the viewer started. The owner window is not used by the viewer.
        /// </summary>
        public static bool ShowHtmlHelp(IntPtr hwndCaller, uint command, uint data, string file)
        {
            string path = Path.IsPathRooted(file) ? file : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            string args = command == IMSS_HELP_CONTEXT ? string.Format("-mapid {0} \"{1}\"", data, path) : "\"" + path + "\"";
            try
            {
                return Process.Start("hh.exe", args) != null;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return false;
            }
        }
    }
}
