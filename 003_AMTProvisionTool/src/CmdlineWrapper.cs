using System;
using System.Windows;
using System.Security.Principal;
using MelsaVex.Helper.Constant;

namespace AMTProvisionTool
{
    class CmdlineWrapper
    {
        static bool _bySti = false;
        static string _itdPassword = string.Empty;
        
        public static bool BySti
        {
            get { return _bySti; }
        }
        public static string ItdPassword
        {
            get { return _itdPassword; }
        }

        /// <summary>
        /// Flags are matched without regard to case. The password flag reads the password from the
        /// first line of standard input, where the tray program writes it. Values are reset on
        /// every call.
        /// </summary>
        public static void ParseCmdline()
        {
            _bySti = false;
            _itdPassword = string.Empty;

            string[] paras = Environment.GetCommandLineArgs();
            if (paras == null || paras.Length <= 1)
                return;

            // Starting at 0 also checks the executable path, which is element 0.
            for (int i = 0; i < paras.Length; i++)
            {
                string buf = paras[i].ToLower();
                if (buf.Equals(AMTProvisionToolConstants.BySti.ToLower()))
                {
                    _bySti = true;
                }
                else if (buf.Equals(AMTProvisionToolConstants.ItdPassword.ToLower()))
                {
                    _itdPassword = Console.In.ReadLine() ?? string.Empty;
                }
            }
        }        
    }
}
