/*
 * Hidden WPF window that receives a custom Windows message and answers it by telling the user, in
 * a dialog, why the main window could not be launched. Once loaded, it stores itself as the shared
 * instance and hooks its window procedure. When the launch message arrives, the hook queues
 * ShowNoLaunchMsgOnUIProc on the dispatcher. That method picks a message from the App's current
 * checks and from two history flags, which start from the constructor arguments and are set here
 * on failed checks. ShowMessageBox keeps at most one dialog open, reusing it for identical text
 * and replacing it for different text.
 */
using iSBNetworkHealthUtility.Properties;
using System;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Security.Principal;
using MelsaVex.Helper.Logger;
using iSBNetworkHealthUtility;
using System.Runtime.InteropServices.ComTypes;
namespace iSBNetworkHealthUtility
{
    public partial class WindowHidden : Window
    {
        public delegate void ShowNoLaunchMsgOnUIDelegate();

        /// <summary>
        /// Set only by the first window whose Loaded runs; later windows leave it unchanged, and it
        /// stays null until a load happens.
        /// </summary>
        static WindowHidden m_Instance = null;
        DialogGenericMsgBox2 m_wndErrorMsgBox = null;

        string m_strLastMessage = "";
        bool m_bMessageBoxOpened = false;

        #region Hidden Window related
        private void WindowHidden_Loaded(object sender, RoutedEventArgs e)
        {
            if (null == m_Instance)
            {
                m_Instance = this;
            }

            base.OnSourceInitialized(e);
            // The HwndSource exists only once the window has a native handle, so the hook is added
            // on Loaded rather than in the constructor.
            HwndSource presentationSource = PresentationSource.FromVisual(this) as HwndSource;
            if (presentationSource != null)
            {
                presentationSource.AddHook(new HwndSourceHook(WndProc));
            }
        }

        public static WindowHidden GetITDHiddenWindow()
        {
            return m_Instance;
        }

        /// <summary>
        /// windows hook to catch the message from ITD
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="bHandled"></param>
        /// <returns></returns>
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
        {
            // Other messages leave bHandled unchanged and fall through to default handling; the
            // return value is zero either way.
            if (msg == (int)Constants.USER_MSG_LAUNCH_ITD)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Normal, "UI-WindowHidden", "{0}", "ITD notify UI message received");
                // Only queues the work, so the hook returns at once and the dialog is shown later
                // on the UI thread.
                RequestUIThreadToPromptMsg();
                bHandled = true;
            }

            return IntPtr.Zero;
        }
        #endregion

        private bool m_bNoITDPrivilegeInHistory = false;
        public bool NoITDPrivilegeInHistory
        {
            get { return m_bNoITDPrivilegeInHistory; }
        }

        private bool m_bSecondAdminGroupUserInHistory = false;
        public bool SecondAdminGroupUserInHistory
        {
            get { return m_bSecondAdminGroupUserInHistory; }
        }
        /// <summary>
        /// The two flags let a new instance carry forward failures recorded earlier, which later
        /// pick the "just got access" or "just became first admin" messages.
        /// </summary>
        public WindowHidden(bool  bNoITDPrivilegeInHistory, bool bSecondAdminGroupUserInHistory)
        {
            InitializeComponent();
            m_bNoITDPrivilegeInHistory = bNoITDPrivilegeInHistory;
            m_bSecondAdminGroupUserInHistory = bSecondAdminGroupUserInHistory;
            // Kept hidden; the window exists only to own a handle for the message hook.
            Visibility = Visibility.Hidden;
            Loaded += WindowHidden_Loaded;
        }

        public void RequestUIThreadToPromptMsg()
        {
            ShowNoLaunchMsgOnUIDelegate showMsgWindowDelegate = new ShowNoLaunchMsgOnUIDelegate(ShowNoLaunchMsgOnUIProc);
            System.Windows.Threading.Dispatcher dp = this.Dispatcher;
            dp.BeginInvoke(DispatcherPriority.Normal, showMsgWindowDelegate);
        }

        public void ShowNoLaunchMsgOnUIProc()
        {
            // Checks run in a fixed order, non-admin group first, then missing privilege, then the
            // global mutex, and the first failing one decides the message.
            if (((App)Application.Current).IsNonAdminGroupUser())
            {
                ShowMessageBox(string.Format(Properties.Resources.String_TI_NonWindowsAdminUserOpenHV, Properties.Resources.String_ProductName));
                return;
            }

            bool bHasPrivillige = false;
            if (((App)Application.Current).IsNoITDPrivilege())
            {
                m_bNoITDPrivilegeInHistory = true;
                ShowMessageBox(string.Format(Properties.Resources.String_TI_NoHVAccessRightOpenHV, Properties.Resources.String_ProductName));
                return;
            }
            else
            {
                bHasPrivillige = true;
            }

            bool bGotMutex = false;
            // A true result is treated as another admin user already holding the mutex.
            if (((App)Application.Current).CheckGlobalMutex(false))
            {
                m_bSecondAdminGroupUserInHistory = true;
                ShowMessageBox(string.Format(Properties.Resources.String_TI_SecondAdminUserOpenHV, Properties.Resources.String_ProductName));
                return;
            }
            else
            {
                bGotMutex = true;
            }

            // Both locals are always true here, so the choice rests on the history flags. Example:
            // an earlier call set m_bNoITDPrivilegeInHistory, and the privilege is now present, so
            // the "just got access right" text is shown.
            if (bHasPrivillige && m_bNoITDPrivilegeInHistory)
            {
                ShowMessageBox(string.Format(Properties.Resources.String_TI_JustGotAccessRightOpenHV, Properties.Resources.String_ProductName));
                return;
            }
            else if (bGotMutex && m_bSecondAdminGroupUserInHistory)
            {
                ShowMessageBox(string.Format(Properties.Resources.String_TI_JustBeFirstAdminUserOpenHV, Properties.Resources.String_ProductName));
                return;
            }
            else
            {
                ShowMessageBox(string.Format(Properties.Resources.String_TI_UnknownReasonOpenHV, Properties.Resources.String_ProductName));
                return;
            }
        }

        void ShowMessageBox(string strContent)
        {
            try
            {
                // ShowDialog runs a nested message loop, so a second launch message can arrive
                // while this dialog is still open and re-enter this method.
                if (!m_bMessageBoxOpened)
                {
                    m_bMessageBoxOpened = true;
                    m_strLastMessage = strContent;
                    m_wndErrorMsgBox = new DialogGenericMsgBox2(null, true, Properties.Resources.String_ProductName, strContent, 1, DialogGenericMsgBox2.enumButtons.OK, false);
                    m_wndErrorMsgBox.ShowDialog();
                    m_bMessageBoxOpened = false;
                    return;
                }
                else
                {
                    if (m_strLastMessage == strContent)
                    {
                        // Same text: bring the open dialog forward rather than stacking a
                        // duplicate.
                        m_wndErrorMsgBox.Activate();//instead of opening another one
                        return;
                    }
                    else
                    {
                        // Different text: close the old dialog and clear the state, so the
                        // recursive call takes the first branch and opens the new dialog.
                        m_wndErrorMsgBox.Close();
                        m_wndErrorMsgBox = null;
                        m_bMessageBoxOpened = false;
                        ShowMessageBox(strContent);//open a new message box
                        return;
                    }
                }
            }
            catch { }
        }
    }
}
