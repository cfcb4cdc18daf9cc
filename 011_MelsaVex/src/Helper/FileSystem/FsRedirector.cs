using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using MelsaVex.Helper.Logger;

namespace MelsaVex.Helper.FileSystem
{
    /// <summary>
    /// Starts programs and links with the WOW64 file system redirection turned off, so a 32-bit
    /// process starts the system's own tools (System32) and not their 32-bit copies.
    /// </summary>
    public static class FsRedirector
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(ref IntPtr oldValue);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64RevertWow64FsRedirection(IntPtr oldValue);

        public static void StartProcess(string command)
        {
            IntPtr oldValue = IntPtr.Zero;
            bool bDisabled = false;
            try
            {
                bDisabled = Wow64DisableWow64FsRedirection(ref oldValue);
            }
            catch (Exception)
            {
                // Not a WOW64 system: nothing is redirected.
            }
            try
            {
                Process.Start(command);
            }
            catch (Exception ex)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "FsRedirector.StartProcess", "{0}: {1}", command, ex.Message);
            }
            finally
            {
                if (bDisabled)
                {
                    Wow64RevertWow64FsRedirection(oldValue);
                }
            }
        }
    }
}
