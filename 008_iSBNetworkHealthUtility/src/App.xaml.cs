/*
 * Runs the WPF application's startup sequence and its cleanup on exit. Startup reads the launch
 * switches and works out whether the user is in the Administrators group, relaunching the process
 * elevated through the native helper when needed. It then tests that a registry write is allowed.
 * A global and a local named mutex decide whether this process becomes the full instance, a
 * hidden-window instance, or exits after notifying the one already running. A full instance then
 * passes a chain of gate methods, and Application_Startup stops at the first one that returns
 * false. After the gates, components are initialised, the tray icon is shown and activation tasks
 * run. The flags set during startup feed IsToShowGrayTrayIcon, which makes most gates pass
 * straight through for reduced instances.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using System.Runtime.InteropServices;
using ISBNetworkHealthUtility;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Setting;
using MelsaVex.Helper.Utility;
using MelsaVex.Helper.Logger;
using MelsaVex.Provider.ActivationHelper;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Native helper check; Application_Startup treats a return of 0 as meaning the process
        /// must be relaunched elevated.
        /// </summary>
        [DllImport("ISBNHUCppHelper.dll")]
        public static extern Int32 NeedElevate();
        /// <summary>
        /// Starts an elevated copy with the given argument string; Application_Startup passes the
        /// current process's main window handle and shuts down right after the call.
        /// </summary>
        [DllImport("ISBNHUCppHelper.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 RunElevate(System.IntPtr hwnd, string cmdline);
        /// <summary>
        /// Application_Startup reads a return of 0 as the current user being in the Administrators
        /// group; it is used as a second check when UserPrivilegeMgr says no.
        /// </summary>
        [DllImport("ISBNHUCppHelper.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 IsCurrentUserInAdminGroup();

        // Is ITD Legacy Configuration Tool to be launched
        [DllImport("ISBNHUCppHelper.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 IsLegacyToolToBeLaunched();

        // Show main UI in log on session
        [DllImport("RPCClientDLL.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int RPCClientDLL_ShowMainUI();

        // Who "user32.dll" serves, please read MSDN.
        [DllImport("user32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public extern static IntPtr FindWindow(string strClassName, string strWindowName);
        [DllImport("user32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public extern static int SendMessage(IntPtr hwnd, uint msg, uint wParam, uint lParam);
        /// <summary>
        /// Queues the message and returns at once, so NotifyExistedITD does not wait on the running
        /// instance's message loop.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public extern static bool PostMessage(IntPtr hwnd, uint msg, uint wParam, uint lParam);

      
        #region Properties
        /// <summary>
        /// Owned only by the instance that won the global check. It is released when that instance
        /// drops to disabled-endpoint mode, when its local check fails, or on exit.
        /// </summary>
        private Mutex m_AppInstanceGlobalMutex = null;
        /// <summary>
        /// Created and owned by an instance that found the local mutex absent; a later launch that
        /// finds it open notifies the existing instance and exits.
        /// </summary>
        private Mutex m_AnotherUIInstanceLocalMutex = null;
        public SystemTrayIcon m_TrayIcon = null;
        public DialogGenericMsgBox2 m_wndErrorMsgBox = null;

        //flag to indicate WMI Logon Credential is cached
        public bool m_bWmiLogonCredentialCached = false;
        /// <summary>
        /// Set first from UserPrivilegeMgr and possibly again from the native check. False sends
        /// startup down the reduced hidden-window path and makes IsToShowGrayTrayIcon true.
        /// </summary>
        public bool m_bUserInAdminGroup = false;
        /// <summary>
        /// Set when this instance won the global mutex but IsNoITDPrivilege reports the
        /// disabled-endpoint tray mode.
        /// </summary>
        public bool m_bDisabledEndpointMode = false;
        /// <summary>
        /// Set only on the admin path, when the global mutex is held elsewhere but the local one
        /// was free.
        /// </summary>
        public bool m_bAnotherUIInDiffSession = false;
        public bool m_bAutoLogonITDForFirstTime = false;
        public bool m_bAMTActivationTriggered = false;

        /// <summary>
        /// Set by the task-schedule switch; such launches skip the elevation attempt, and the flag
        /// is forwarded to the configuration tool and the tray icon.
        /// </summary>
        private bool m_bAutoStartup = false;
        /// <summary>
        /// Set by the installer switch and forwarded on the configuration tool's command line.
        /// </summary>
        private bool m_bLaunchedFromInstaller = false;

        // Is launched from ITD Configuration Tool
        private bool m_bLaunchFromLegacyConfigTool = false;

        // Is launched from AMT Provisioning Tool
        private bool m_bLaunchFromAmtProvisionTool = false;

        /// <summary>
        /// Hidden window created for reduced instances and for disabled-endpoint mode; it is closed
        /// in OnExit.
        /// </summary>
        private WindowHidden m_WndITDHidden = null;

        /// <summary>
        /// Cache for GetCurrentWorkingDirectory; an empty value means it has not been computed yet.
        /// </summary>
        private string m_strCurrentWorkingDirectory = string.Empty;
        #endregion

        /// <summary>
        /// Starts true; this class only exposes it through the property below.
        /// </summary>
        private bool m_bStartCheckDCACState = true;
        public bool StartCheckDCACStateProperty 
        { 
            get { return m_bStartCheckDCACState; } 
            set { m_bStartCheckDCACState = value; }
        }

        /// <summary>
        /// All cleanup runs inside one try block. A failure in any step, for example releasing a
        /// mutex, skips the steps after it, but base.OnExit still runs.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            #region Avoid Tray Icon clean is incomplete in the event of application terminates unusually
            try
            {
                if (m_TrayIcon != null)
                {
                    m_TrayIcon.ExitMainApp();
                }

                if (m_WndITDHidden != null)
                {
                    m_WndITDHidden.Close();
                    m_WndITDHidden = null;
                }

                //Release the UI instance global mutex
                ReleaseGlobalMutex();
                // Each release method does nothing when its field is null, so calling both works
                // whichever mutex this instance owns.
                ReleaseLocalMutex();
            }
            catch { }
            #endregion

            base.OnExit(e);
        }

        #region Event processing
        /// <summary>
        /// Runs the checks in a fixed order: switches, admin detection and elevation, the registry
        /// write test, the instance mutexes, then the gates. Shutdown does not end this method.
        /// Every branch that calls Shutdown, or gets false from a gate, must therefore return at
        /// once, or the later steps would still run.
        /// </summary>
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs",
                "{0}", "Application starts up");

            // Get input parameter 
            // -launchonlogin means this app was launched by TaskSchedule.exe
            if (e.Args.Length > 0)
            {
                foreach (string argument in e.Args)
                {
                    // Each argument is lowercased before comparing, so switches match in any case,
                    // but a constant that is not lowercase could never match. Unknown arguments
                    // are ignored, and several switches can be set together.
                    if (argument.ToLower() == ITDUIConstants.LaunchedByTaskScheduleParam)
                    {
                        m_bAutoStartup = true;
                    }
                    else if (argument.ToLower() == ITDUIConstants.LaunchedByInstallerParam)
                    {
                        m_bLaunchedFromInstaller = true;
                    }
                    else if (argument.ToLower() == ITDUIConstants.LaunchedByITDConfigParam)
                    {
                        m_bLaunchFromLegacyConfigTool = true;
                    }
                    else if (argument.ToLower() == ITDUIConstants.LaunchedByAmtConfigParam)
                    {
                        m_bLaunchFromAmtProvisionTool = true;
                    }
                }

                // Logged only when arguments were given; a launch with none keeps all four
                // switches false.
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs",
                    "Auto Startup: {0}; From Installer: {1}; From Legacy {2}; From Amt Provision {3}", m_bAutoStartup.ToString(),
                    m_bLaunchedFromInstaller.ToString(), m_bLaunchFromLegacyConfigTool.ToString(), m_bLaunchFromAmtProvisionTool.ToString());
            }

            // User privilege validation
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs",
                "{0}", "Privilege validation");

            UserPrivilegeMgr userPriMgr = UserPrivilegeMgr.GetUserPrivilegeMgr();

            // true : members that belongs to Administrators group.
            // false: members that member of other group (or another UI instance at other user session).
            m_bUserInAdminGroup = userPriMgr.IsAdminGroupUser();

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs",
                "C# -- Current user belong to Admin group: {0}", m_bUserInAdminGroup.ToString());

            // Detect if UAC is On and current user is a local administrators group member
            // Why we need to check whether it is a admin because the local have special privileges. 
            // The special privileges are assigned to Administrators group, SYSTEM etc accounts during 
            // the installation.If the default permissions on the files and registry keys are modified 
            // so that local accessing users can access and modify these files and registry keys, 
            // then the system becomes vulnerable. Possibly leading to elevation of privileges attack.  
            if (m_bUserInAdminGroup == false && m_bAutoStartup == false)
            {
                // Auto-started launches skip this fallback check and the elevation below, so they
                // stay non-admin unless UserPrivilegeMgr already reported admin.
                m_bUserInAdminGroup = IsCurrentUserInAdminGroup() == 0;

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs",
                    "WMI -- Current user belong to Admin group: {0}", m_bUserInAdminGroup.ToString());

                // Only an admin who still needs elevation is relaunched. When NeedElevate returns
                // non-zero, startup continues in this process with the admin flag now set.
                if (m_bUserInAdminGroup == true && NeedElevate() == 0)
                {
                    string cmdline = string.Empty;
                    // Rebuilds the command line by appending each argument followed by a space,
                    // without quoting; arguments -a and -b give "-a -b ".
                    for (int i = 0; i < e.Args.Length; i++)
                    {
                        cmdline = cmdline + e.Args[i] + " ";
                    }

                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", 
                        "RunElevate Arguments: {0}",cmdline.ToString());

                    // This process ends right after asking for the elevated copy, so the elevated
                    // instance is the one that carries on.
                    RunElevate(Process.GetCurrentProcess().MainWindowHandle, cmdline);
                    Shutdown();
                    return;
                }
            }

            #region Check access right of registry writing
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Check access right of registry writing");

            // Only admins are tested. Reading the version and writing the same value back attempts
            // a registry write without changing its data.
            if (m_bUserInAdminGroup == true)
            {
                try
                {               
                    String version = AuthorizationTest.ITDVersion;
                    AuthorizationTest.ITDVersion = version;
                }
                catch (System.UnauthorizedAccessException ex)
                {
                    // An access denial on that write is logged as critical and shown with the UAC
                    // message; any other exception gets the same dialog and exit in the next
                    // branch.
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Critical, "UI-App.xaml.cs",
                            "Check access right of registry writing UnauthorizedAccessException {0}", ex.ToString());

                    // The dialog blocks until it is closed, then the process shuts down; the
                    // return keeps the mutex checks from running.
                    DialogGenericMsgBox wndErrorMsgBox = new DialogGenericMsgBox(iSBNetworkHealthUtility.Properties.Resources.String_ProductName,
                        String.Format(iSBNetworkHealthUtility.Properties.Resources.String_APP_UACTurnedOffWithoutRebootOS,
                        iSBNetworkHealthUtility.Properties.Resources.String_ProductName), false, false);
                    wndErrorMsgBox.ShowDialog();

                    Shutdown();
                    return ;
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Critical, "UI-App.xaml.cs",
                        "Check access right of registry writing Exception {0}", ex.ToString());

                    DialogGenericMsgBox wndErrorMsgBox = new DialogGenericMsgBox(iSBNetworkHealthUtility.Properties.Resources.String_ProductName,
                        String.Format(iSBNetworkHealthUtility.Properties.Resources.String_APP_UACTurnedOffWithoutRebootOS,
                        iSBNetworkHealthUtility.Properties.Resources.String_ProductName), false, false);
                    wndErrorMsgBox.ShowDialog();

                    Shutdown();
                    return ;
                }
            }
            #endregion

            #region Prevent Multiple Instances of this application from running
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Prevent Multiple Instances of this application from running");

            // On the admin path, holding the global mutex makes this the full instance. Failing it
            // but holding the local one gives a hidden-window instance. Failing both means this
            // session already runs an instance.
            if (m_bUserInAdminGroup == true)
            {
                try
                {
                    // True here means the global mutex did not exist and this process now owns it.
                    if (CheckGlobalMutex(true))
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Got the ownership of global mutex");

                        if (CheckLocalMutex())
                        {
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Got the ownership of local mutex right after got the global mutex ownership");
                        }
                        else
                        { 
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Failed to get ownership of local mutex even got the global mutex ownership");

                            // Gives up the global mutex before exiting and asks the instance
                            // holding the local mutex to show itself.
                            ReleaseGlobalMutex();
                            NotifyExistedITD();
                            Shutdown();
                            return;
                        }

                        // Even the owner of the global mutex drops to disabled-endpoint mode when
                        // the tray mode says so. Releasing the global mutex lets a later launch
                        // become the full instance, while this one keeps the local mutex and shows
                        // a hidden window.
                        if (IsNoITDPrivilege() == true)
                        {
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "No ITD privilege");
                            m_bDisabledEndpointMode = true; 
                            ReleaseGlobalMutex();
                            CreateITDHiddenWindow();
                        }
                    }
                    else if (CheckLocalMutex())
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Got the ownership of local mutex while another ITD instance exists at other user session");

                        // Another UI instance is already running in other session, then the current UI instance need to 
                        // show hidden window only.
                        m_bAnotherUIInDiffSession = true; 
                        // The flag must be set before this call because WindowHidden receives it
                        // in its constructor.
                        CreateITDHiddenWindow();
                    }
                    else
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "The ITD instance already exists at the current user session");
                        
                        // At current session, already another UI instance is running
                        NotifyExistedITD();
                        Shutdown();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the mutex checks ends the process; a mutex already taken is
                    // released through OnExit.
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Critical, "UI-App.xaml.cs",
                        "Check global UI instance exception: {0}", ex.ToString());
                    Shutdown();
                    return;
                }
            }
            else
            {
                // The non-admin path never touches the global mutex. The local mutex alone decides
                // between a hidden-window instance and notifying the running one, and both mode
                // flags stay false.
                if (CheckLocalMutex())
                { 
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Got the ownership of local mutex while another ITD instance exists at other user session");
                    CreateITDHiddenWindow();
                }
                else
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "The ITD instance already exists at the current user session");
                    
                    // At current session, already another UI instance is running
                    NotifyExistedITD();
                    Shutdown();
                    return;
                }
            }
            #endregion

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Get current working directory");
            // Fills the directory cache before the gates, which build tool paths from it; the
            // returned value is not needed here.
            GetCurrentWorkingDirectory();

            // Launch IT Director Configuration Tool because 
            // 1. IT Director is not configured.
            // 2. IT Director is in Monitoring with Network Connectivity failure or other no recoverable error. (or)
            // 3  IT Director in "Degraded" AMT state.
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Launch legacy configuration tool if not configured or need re-configure");
            // Each gate returns false once it has decided startup must stop. By then it has
            // already called Shutdown or shown a replacement window, so only the return is left to
            // do here.
            if (LaunchITDConfigTool() == false)
            {
                return;
            }

            // Check platform type whether it is supported by IT Director
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Platform validation");
            // On repeated failure this can block the UI thread for about 12 seconds before
            // returning false.
            if (CheckPlatformValidation() == false)
            {
                return;
            }

            // To prevent running together with the IT Director Configuration Tool
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Prevent co-exist with ITD Configuration Tool");
            if (CheckITDConfigToolExist() == false)
            {
                return;
            }

            // Launch AMT Local Provisioning Tool because 
            // 1. AMT ASF Windows Service is not running/ Control not installed / AMT not detected.
            // 2. AMT is un-provisioned and missing license upgrade on the platform (or)
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Launch AMT configuration tool");
            // Returns false after showing a splash window, not after calling Shutdown, so the
            // application keeps running through that window.
            if (LaunchAmtConfigTool() == false)
            {
                return;
            }

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Init components & variables");
            // InitComponents itself skips all work for reduced instances.
            InitComponents();

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Show system tray icon");
            // The tray icon is shown, and StartAppActivation runs, for every instance that reaches
            // this point, reduced or not.
            ShowITDTrayIcon();

            // Here it is IT Director main entrance point after above environment settings.
            StartAppActivation();
        }

        /// <summary>
        /// Create Hidden window - always runs in the hosting user session 
        /// who launched it.
        /// </summary>
        private void CreateITDHiddenWindow()
        {
            // Guards against creating a second hidden window. The window takes both mode flags as
            // they are at this moment, so they must be set first.
            if (m_WndITDHidden == null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Created the ITD hidden window");

                m_WndITDHidden = new WindowHidden(m_bDisabledEndpointMode, m_bAnotherUIInDiffSession);
                m_WndITDHidden.Show();
            }
        }

        // Get the IT Director Current Working Directory (including the ending '\\')
        public string GetCurrentWorkingDirectory()
        {
            if (String.IsNullOrEmpty(m_strCurrentWorkingDirectory))
            {
                // The executing assembly's location.
                m_strCurrentWorkingDirectory = Assembly.GetExecutingAssembly().Location;
                int nPos = m_strCurrentWorkingDirectory.LastIndexOf('\\');
                m_strCurrentWorkingDirectory = m_strCurrentWorkingDirectory.Substring(0, nPos + 1);
            }
            return m_strCurrentWorkingDirectory; 
        }

        #endregion
        #region Get/set ITD running environment
        // AMT Platform Indentification
        // Query AMT version
        private bool CheckPlatformValidation()
        {
            // Calls ValidateItdPlatform up to maxcount times with a 3 second pause between
            // attempts. Because counter starts at 1, the fifth failure reaches counter >= 5 after
            // four pauses, about 12 seconds in all. The first HV_OK breaks out with true.
            bool bRet = true;
            int counter = 1;
            int maxcount = 5;
            try
            {
                PlatformDetectionWrapper.PlatformDetection PlatformDetection = new PlatformDetectionWrapper.PlatformDetection();
                PlatformDetectionWrapper.HV_ERROR HVRet = new PlatformDetectionWrapper.HV_ERROR();
                while (true)
                {
                    HVRet = PlatformDetection.ValidateItdPlatform();
                    if (HVRet == PlatformDetectionWrapper.HV_ERROR.HV_OK)
                    {
                        break;
                    }
                    else
                    {
                        if (counter >= maxcount)
                        {
                            // A dialog appears only for the two unsupported results, and only the
                            // OS case also writes an event log entry. Any other final error code
                            // shuts down without a message.
                            if (PlatformDetectionWrapper.HV_ERROR.OS_NOT_SUPPORTED == HVRet)
                            { 
                                // Server 2003 can't be set the registry
                                // Log to the event log
                                RecordToEventLog();
                                DialogGenericMsgBox2 wndErrorMsgBox = new DialogGenericMsgBox2(null, true, iSBNetworkHealthUtility.Properties.Resources.String_ProductName,
                                              String.Format(iSBNetworkHealthUtility.Properties.Resources.String_APP_PlatformValidationFailure, iSBNetworkHealthUtility.Properties.Resources.String_ProductName),
                                              1, DialogGenericMsgBox2.enumButtons.OK, false);
                                wndErrorMsgBox.ShowDialog();
                            }
                            else if (PlatformDetectionWrapper.HV_ERROR.HARDWARE_NOT_SUPPORTED == HVRet)
                            {
                                DialogGenericMsgBox2 wndErrorMsgBox = new DialogGenericMsgBox2(null, true, iSBNetworkHealthUtility.Properties.Resources.String_ProductName,
                                              String.Format(iSBNetworkHealthUtility.Properties.Resources.String_APP_PlatformValidationFailure, iSBNetworkHealthUtility.Properties.Resources.String_ProductName),
                                              1, DialogGenericMsgBox2.enumButtons.OK, false);
                                wndErrorMsgBox.ShowDialog();
                            }

                            bRet = false;
                            Shutdown();
                            break;
                        }
                        
                        Thread.Sleep(3000);
                        ++counter;
                    }
                }
            }
            catch
            {
                // Any exception, including one from creating the detection wrapper, counts as a
                // failed validation and ends the process.
                bRet = false;
                Shutdown();
            }

            return bRet;
        }

        // Log to the event log
        private void RecordToEventLog()
        {
            try
            {
                // Writes an error entry to the Application log under a fixed source name; any
                // exception here is swallowed so the failure dialog and shutdown still follow.
                EventLog ITElog = new System.Diagnostics.EventLog("Application");
                ITElog.Source = "Fabrikam IT Director";
                ITElog.WriteEntry("Fabrikam IT Director failed to launch on the system because it is not the supported operating system.", EventLogEntryType.Error);
            }
            catch 
            { 
            }
        }

        // To prevent running together with the IT Director Configuration Tool
        private bool CheckITDConfigToolExist()
        {
            bool bRet = true;

            // Skipped for reduced instances and when this launch came from the legacy
            // configuration tool.
            if (IsToShowGrayTrayIcon() == false
                && m_bLaunchFromLegacyConfigTool == false
                )
            {
                try
                {
                    // Opening the tool's named mutex succeeds only while it exists; the handle is
                    // closed at once because only its existence matters.
                    System.Threading.Mutex itdConfigToolMutex =
                            System.Threading.Mutex.OpenExisting(AppGUID.LegacyConfigTool);
                    itdConfigToolMutex.Close();

                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "The ITD Configuration Tool mutex is already existed");

                    m_wndErrorMsgBox = new DialogGenericMsgBox2(null, true, iSBNetworkHealthUtility.Properties.Resources.String_ProductName,
                                  String.Format(iSBNetworkHealthUtility.Properties.Resources.String_TI_OpenHVWhileLegacyCfgRunning, 
                                  iSBNetworkHealthUtility.Properties.Resources.String_ProductName, iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDConfigTool, iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDConfigTool),
                                  1, DialogGenericMsgBox2.enumButtons.OK, false);
                    // The dialog is held in the public field only while it is shown, and the field
                    // is cleared afterwards.
                    m_wndErrorMsgBox.ShowDialog();
                    m_wndErrorMsgBox = null;

                    bRet = false;
                    Shutdown();
                }
                catch (System.Threading.WaitHandleCannotBeOpenedException)
                {
                    // A missing mutex is the normal case and leaves bRet true.
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "The ITD Configuration Tool mutex is NOT existed.");

                    //Main instance not running;
                }
                catch (Exception ex)
                {
                    // Other errors are only logged, and startup continues with bRet true.
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-App.xaml.cs",
                        "Check ITD Config Tool mutex exception: {0}", ex.ToString());
                }            
            }

            return bRet;
        }

        // Launch IT Director Configuration Tool
        private bool LaunchITDConfigTool()
        {
            // Asks the native helper what to do about the legacy configuration tool, unless this
            // is a reduced instance or the launch came from that tool. Results 5 and 6 ask the
            // user first. Results 1, 3, 7, 8, 9 and 10 start the tool directly. Any other value
            // lets startup continue. Whenever the tool path is taken, this process shuts down and
            // returns false.
            bool bRet = true;

            // Gray system tray is requested if one of the condition happens:
            if (IsToShowGrayTrayIcon() == false
                )
            {
                try
                {
                    if (m_bLaunchFromLegacyConfigTool == false)
                    {
                        int needreConfigFlag = IsLegacyToolToBeLaunched();
                        switch (needreConfigFlag)
                        {
                            case 5:
                            case 6:
                                {
                                    m_wndErrorMsgBox = new DialogGenericMsgBox2(null, true, iSBNetworkHealthUtility.Properties.Resources.String_ProductName,
                                        String.Format(iSBNetworkHealthUtility.Properties.Resources.String_APP_ReconfigureSystem, iSBNetworkHealthUtility.Properties.Resources.String_ProductName, iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDConfigTool),
                                        1, DialogGenericMsgBox2.enumButtons.OK, false);
                                    m_wndErrorMsgBox.ShowDialog();
                                    // Only an OK press starts the tool, but this instance exits
                                    // either way.
                                    if (m_wndErrorMsgBox.m_ePressedButton == DialogGenericMsgBox2.enumButtons.OK)
                                    {
                                        // Launch ITD Configuration Tool with params : -launchedbyithv
                                        String strParam = ITDConfigurationToolConstants.LaunchedByITDParam;
                                        // Forwards the launch context. For an installer launch
                                        // that also came from the task scheduler, the string
                                        // becomes the configuration-tool switch, a space, the
                                        // installer switch, a space, then the task-schedule
                                        // switch.
                                        if (m_bLaunchedFromInstaller == true)
                                        {
                                            strParam = strParam + " " + ITDConfigurationToolConstants.LaunchedByInstallerParam;
                                        }
                                        if (m_bAutoStartup == true)
                                        {
                                            strParam = strParam + " " + ITDUIConstants.LaunchedByTaskScheduleParam;
                                        }
                                        // The tool is looked up next to this assembly, using the
                                        // cached directory, which already ends with a separator.
                                        Process.Start(GetCurrentWorkingDirectory() + ITDConfigurationToolConstants.ProcessName, strParam);
                                    }
                                    bRet = false;
                                    Shutdown();
                                }
                                return bRet;

                            case 1:
                                break;

                            case 3:
                                break;

                            case 7:
                                break;

                            case 8:
                                break;

                            case 9:
                                break;

                            case 10:
                                break;

                            // Unlisted results return true so Application_Startup goes on.
                            default:
                                return bRet;
                        }
                        // Launch ITD Configuration Tool with params : -launchedbyithv
                        String strParam1 = ITDConfigurationToolConstants.LaunchedByITDParam;
                        if (m_bLaunchedFromInstaller == true)
                        {
                            strParam1 = strParam1 + " " + ITDConfigurationToolConstants.LaunchedByInstallerParam;
                        }
                        if (m_bAutoStartup == true)
                        {
                            strParam1 = strParam1 + " " + ITDUIConstants.LaunchedByTaskScheduleParam;
                        }
                        Process.Start(GetCurrentWorkingDirectory() + ITDConfigurationToolConstants.ProcessName, strParam1);

                        bRet = false;
                        Shutdown();
                    }
                }
                catch
                {
                    // A failure such as Process.Start not finding the executable also ends
                    // startup.
                    bRet = false;
                    Shutdown();
                }
            }
             
             return bRet;
        }

        // Whether Launch AMT Local Provisioning Tool
        private bool LaunchAmtConfigTool()
        {
            // Only an auto-started full instance that was not launched by the provisioning tool
            // can hand off. Because of the short-circuit &&, IsLaunchAmtTool is called only when
            // m_bAutoStartup is true.
            bool bRet = true;

            // Gray system tray is requested if one of the condition happens:
            if (IsToShowGrayTrayIcon() == false
                && m_bLaunchFromAmtProvisionTool == false
                )
            {
                try
                {
                    AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode errStatusCode = new AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode();
                    if (m_bAutoStartup == true
                        && AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolResult.launch == AmtProvHelper.AmtGeneralHelper.IsLaunchAmtTool(m_bAutoStartup, ref errStatusCode))
                    {
                        // Hands off to a splash window whose next job is the provisioning tool.
                        // Shutdown is not called, so the splash stays open while
                        // Application_Startup stops.
                        WindowSplash wndSplash = new WindowSplash(WindowSplash.enumNextJob.LaunchAMTProvisionTool);
                        wndSplash.Show();
                        bRet = false;
                    }
                }
                catch
                {
                    bRet = false;
                    Shutdown();
                }
            }

            return bRet;
        }

        private void InitComponents()
        {
            // Gray system tray is requested if one of the condition happens:
            if (IsToShowGrayTrayIcon() == false
                )
            {
                new APSettings();

                ShowNotificationBalloonHandler.Init();
            }
        }

        private void ShowITDTrayIcon()
        {
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs",
                   "Show tray icon with parameters: m_bAutoStartup is {0}, m_bUserInAdminGroup is {1}, m_bAnotherUIInDiffSession is {2}",
                   m_bAutoStartup.ToString(), m_bUserInAdminGroup.ToString(), m_bAnotherUIInDiffSession.ToString());

            // Reuses an existing icon so a repeated call does not create a second one.
            if (m_TrayIcon == null)
                m_TrayIcon = new SystemTrayIcon();

            m_TrayIcon.Show(m_bAutoStartup);
        }
        #endregion
        #region App Activation
        private void StartAppActivation()
        {
            // Registers tasks on the activation manager, each keyed by the local system UUID, and
            // then runs them all with ActivationNow; every task must be registered before that
            // call.
            BaseActivationManager ActivationMng = MasterActivationManager.GetActivationManager(@"ITD");

            NormalActivationTask previousConfig  = new NormalActivationTask(ISBNHUUtility.GetLocalSystemUUID().ToString(),
                                                                             REGTYPE.REGTYPE_READONLY, 
                                                                             null);
            ActivationMng.RegisterTask(previousConfig);

            // Registered on every start with the current UI language, while the first task passes
            // null for that argument.
            NormalActivationTask langUpdate = new NormalActivationTask(ISBNHUUtility.GetLocalSystemUUID().ToString(),
                                                                             REGTYPE.REGTYPE_ALL, 
                                                                             ActivationUtility.GetCurrentUILanguage());
            ActivationMng.RegisterTask(langUpdate);

            ActivationSettings activationsetting = new ActivationSettings();
            // The CIM license task is added only while IsAMTActivated is false. The flag is set to
            // true before ActivationNow runs, so its value does not depend on how that task ends.
            if (activationsetting.IsAMTActivated == false)
            { 
              NormalActivationTask CIM_License = new NormalActivationTask(ISBNHUUtility.GetLocalSystemUUID().ToString(),
                                                                             REGTYPE.REGTYPE_CIM_LICENSE, 
                                                                             null);
              ActivationMng.RegisterTask(CIM_License);

              activationsetting.IsAMTActivated = true;
            }

            ActivationMng.ActivationNow();
        }
        #endregion

        #region Global mutex
        /// <summary>
        /// The meaning of true depends on bCreateNew. With true, it means the mutex did not exist
        /// and this process created and now owns it; an existing mutex gives false. With false,
        /// nothing is created and the result is true only when the mutex already exists. Errors
        /// other than a missing mutex, such as access denied, return false.
        /// </summary>
        public bool CheckGlobalMutex(bool bCreateNew)
        {
            bool createdNew = false;

            try
            {
                System.Threading.Mutex appInstanceExistMutex =
                        System.Threading.Mutex.OpenExisting(AppGUID.ITDirector);
                appInstanceExistMutex.Close();

                createdNew = !bCreateNew;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Global mutex is already existed");
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Global mutex is NOT existed");

                // The constructor sets createdNew to false if another process created the name
                // between OpenExisting and here; ownership is then not granted and the result is
                // false.
                if (bCreateNew == true)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Try to own the global mutex");

                    //Main instance not running;
                    m_AppInstanceGlobalMutex = new Mutex(true, AppGUID.ITDirector, out createdNew);
                }
                else
                { 
                    createdNew = false;
                }
            }
            catch
            { }

            return createdNew;
        }

        /// <summary>
        /// Returns true only when the local mutex was absent and this process created and owns it.
        /// An existing mutex, or any other exception, gives false, which Application_Startup treats
        /// as an instance already running in this session.
        /// </summary>
        private bool CheckLocalMutex()
        {
            bool createdNew = false;

            try
            {
                System.Threading.Mutex appInstanceMutexInDiffSessioin = 
                        System.Threading.Mutex.OpenExisting(AppGUID.ITDirectorInDiffSessioin);
                appInstanceMutexInDiffSessioin.Close();

                createdNew = false;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Local mutex is already existed");
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "local mutex is NOT existed, try to own the local mutex");
                
                m_AnotherUIInstanceLocalMutex = new Mutex(true, AppGUID.ITDirectorInDiffSessioin, out createdNew); 
            }
            catch
            { }

            return createdNew;
        }


        /// <summary>
        /// ReleaseMutex must run on the thread that took ownership; the startup handler and OnExit
        /// both run on the UI thread. Nulling the field makes a second call do nothing.
        /// </summary>
        public void ReleaseGlobalMutex()
        {
            if (m_AppInstanceGlobalMutex != null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Release global mutex");

                m_AppInstanceGlobalMutex.ReleaseMutex();
                m_AppInstanceGlobalMutex.Close();
                m_AppInstanceGlobalMutex = null;
            }
        }

        /// <summary>
        /// Same pattern as ReleaseGlobalMutex, for the local mutex; it is called only from OnExit.
        /// </summary>
        private void ReleaseLocalMutex()
        {
            if (m_AnotherUIInstanceLocalMutex != null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", "{0}", "Release local mutex");

                m_AnotherUIInstanceLocalMutex.ReleaseMutex();
                m_AnotherUIInstanceLocalMutex.Close();
                m_AnotherUIInstanceLocalMutex = null;
            }
        }

        /// <summary>
        /// Looks for a top-level window titled ITDHiddenWindow and posts USER_MSG_LAUNCH_ITD to it.
        /// When no such window is found it falls back to the RPC call, so exactly one of the two
        /// notifications is sent.
        /// </summary>
        private void NotifyExistedITD()
        {
            // The ITD instance already running in the current session..
            // Maybe it is a gray icon instance..
            IntPtr hGrayIconWnd = FindWindow(null, "ITDHiddenWindow");
            if (IntPtr.Zero != hGrayIconWnd)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs", 
                    "{0}", "The message was sent to the existed gray icon UI instance to show the on launch message");

                PostMessage(hGrayIconWnd, Constants.USER_MSG_LAUNCH_ITD, 0, 0);
            }
            else 
            {
                // Sorry, may be the current instance is not a gray icon instance..
                // In this point. I guess maybe it is a UAC user turned gray icon instance..
                // And there is no "ITDHiddenWindow" exists there..At this user session
                // "Startup" is with admin privilege, right?
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Information, "UI-App.xaml.cs",
                    "{0}", "The RPC interface was invoked to the existed gray icon UI instance to show the on launch message");
                
                RPCClientDLL_ShowMainUI();
            }
        }
        #endregion

        private bool IsToShowGrayTrayIcon()
        {
            // True for any reduced instance: a non-admin, an admin behind another session's
            // instance, or disabled-endpoint mode. LaunchITDConfigTool, CheckITDConfigToolExist,
            // LaunchAmtConfigTool and InitComponents all skip their work when it is true.
            return m_bUserInAdminGroup == false
                || m_bAnotherUIInDiffSession == true
                || m_bDisabledEndpointMode == true;
        }

        public bool IsNonAdminGroupUser()
        {
            return m_bUserInAdminGroup == false;
        }

        public bool IsSecondAdminGroupUser()
        {
            // True for an admin whose launch found the global mutex already held, so it runs as a
            // hidden-window instance.
            return m_bUserInAdminGroup == true
                && m_bAnotherUIInDiffSession == true;
        }

        public bool IsNoITDPrivilege()
        {
            // A user without the right gets the disabled endpoint mode from the tray icon.
            return ((long)eTrayIconMode.TrayIconMode_DisabledEndpoint == SystemTrayIcon.GetTrayIconModeByITDPrivilege());
        }

        public SystemTrayIcon GetTrayIcon()
        {
            return m_TrayIcon;
        }

        public bool IsAutoLaunched()
        {
            return m_bAutoStartup;
        }

        public bool IsLaunchedByAmtProvisionTool()
        {
            return m_bLaunchFromAmtProvisionTool;
        }
    }
}
