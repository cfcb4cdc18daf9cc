/*
 * Owns the application's notification-area icon and drives the main window, the logon dialog and
 * balloon notifications from a bit-flag tray mode. Show computes the starting mode from the user's
 * group and privilege settings and applies it through SwitchTrayIconMode. For modes that allow a
 * GUI, Show also starts the RPC server, subscribes to notification events, launches the GUI and
 * starts the service-monitor and balloon timers. Event handlers, timers and worker threads feed
 * back into SwitchTrayIconMode, which merges new flags into m_lCurrentTrayIconMode under a lock
 * and then refreshes the menu and icon. Worker threads post window work to this window's
 * Dispatcher, notification handlers queue balloons under m_objBalloonQueue for a timer to show one
 * at a time, and exitMenu_Click sets m_bExitApp so that later launches stop early.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms;
using Application = System.Windows.Application;

using ISBNetworkHealthUtility;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Setting;
using MelsaVex.Helper.Utility;
using MelsaVex.Provider.Event;
using MelsaVex.Provider.ActivationHelper;
using MelsaVex.Helper.Event;
using ISBNetworkHealthUtility.Filter;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Helper.Logger;

using FenriTro; // for HVCrypto

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Derives from the WPF Window class so that it owns a Dispatcher; worker threads and Windows
    /// Forms event sources post work through this.Dispatcher to reach the thread that created it.
    /// Its Show(bool) overload does not call the base Window.Show.
    /// </summary>
    public class SystemTrayIcon : Window
    {
        #region Constructor
        /// <summary>
        /// Builds the tray context menu, the NotifyIcon and three dispatcher timers, but starts
        /// nothing and leaves the icon invisible; Show(bool) starts timers and ShowTrayIcon makes
        /// the icon visible. The Index values fix the order Open, Change Logon, separator, Exit,
        /// separator, About, and a Text of "-" is drawn by Windows Forms as a separator line.
        /// </summary>
        public SystemTrayIcon()
        {
            // Kept in a field because SwitchTrayIconMode relabels it between the Open and Sign In
            // strings and enables or disables it for each mode.
            m_openMenu = new MenuItem();
            m_openMenu.Index = 0;
            m_openMenu.Text = Properties.Resources.String_TI_OpenMenu;
            m_openMenu.Click += new EventHandler(m_openMenu_Click);

            // Also a field, so that SwitchTrayIconMode can enable it only in dashboard modes that
            // already have a credential.
            m_changeLogonMenu = new MenuItem();
            m_changeLogonMenu.Index = 1;
            m_changeLogonMenu.Text = Properties.Resources.String_TI_ChangeLogOn;
            m_changeLogonMenu.Click += new EventHandler(m_changeLogonMenu_Click);

            System.Windows.Forms.MenuItem separaterItem1 = new System.Windows.Forms.MenuItem();
            separaterItem1.Index = 2;
            separaterItem1.Text = "-";

            System.Windows.Forms.MenuItem exitMenu = new System.Windows.Forms.MenuItem();
            exitMenu.Index = 3;
            exitMenu.Text = Properties.Resources.String_TI_ExitMenu;
            exitMenu.Click += new EventHandler(exitMenu_Click);

            System.Windows.Forms.MenuItem separaterItem2 = new System.Windows.Forms.MenuItem();
            separaterItem2.Index = 4;
            separaterItem2.Text = "-";

            System.Windows.Forms.MenuItem aboutMenu = new System.Windows.Forms.MenuItem();
            aboutMenu.Index = 5;
            aboutMenu.Text = Properties.Resources.String_TI_AboutMenu;
            aboutMenu.Click += new EventHandler(aboutMenu_Click);

            m_TrayIconContextMenu = new ContextMenu();
            m_TrayIconContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {     
                                        m_openMenu,
                                        m_changeLogonMenu,
                                        separaterItem1,
                                        exitMenu,
                                        separaterItem2,
                                        aboutMenu
                                        });
            
            // A double-click goes to m_NotifyIcon_DoubleClick, which posts LaunchGUI to the
            // dispatcher in GUI modes; the hover text is the product name.
            m_NotifyIcon = new System.Windows.Forms.NotifyIcon();
            m_NotifyIcon.ContextMenu = m_TrayIconContextMenu;
            m_NotifyIcon.Text = Properties.Resources.String_ProductName;
            m_NotifyIcon.DoubleClick += new EventHandler(m_NotifyIcon_DoubleClick);

            // Checks the monitored Windows service every m_nServiceMonitorInterval seconds (60)
            // and starts it when it is not running; Show starts this timer only for GUI modes.
            m_ServiceMonitorTimer = new DispatcherTimer();
            m_ServiceMonitorTimer.Interval = TimeSpan.FromSeconds(m_nServiceMonitorInterval);
            m_ServiceMonitorTimer.Tick += new EventHandler(m_ServiceMonitorTimer_Tick);

            // Toggles the icon between querying and the last compliance symbol once per second;
            // m_queryDiscoveryTimer_Tick starts and stops it while discovery has pending entries.
            m_BlinkTrayIconTimer = new DispatcherTimer();
            m_BlinkTrayIconTimer.Interval = TimeSpan.FromMilliseconds(m_nBlinkTrayIconInterval);
            m_BlinkTrayIconTimer.Tick += new EventHandler(m_BlinkTrayIconTimer_Tick);

            // Notification handlers enqueue BalloonInfoOnUI items, and this timer dequeues one
            // every m_ShowBalloonInterval ms (2000). At most one balloon is therefore raised every
            // two seconds, however fast events arrive.
            m_BalloonQueue = new Queue();
            m_ShowBalloonTimer = new DispatcherTimer();
            m_ShowBalloonTimer.Interval = TimeSpan.FromMilliseconds(m_ShowBalloonInterval);
            m_ShowBalloonTimer.Tick += new EventHandler(m_ShowBalloonTimer_Tick);

            // When the AMT provisioning tool launched the process, the splash screen is skipped
            // and LaunchGUI goes straight to its non-splash branches.
            if (((App)Application.Current).IsLaunchedByAmtProvisionTool())
            {
                m_bShowSplashScreen = false;
            }
        }
        #endregion
        
        #region Public function
        /// <summary>
        /// Entry point after construction. m_lCurrentTrayIconMode starts at 0, so this first
        /// SwitchTrayIconMode call adopts the computed mode whole and makes the icon visible. In
        /// modes without a GUI nothing else starts, leaving only the icon and its menu.
        /// bAutoStartup is passed through so that LaunchGUI can try a cached credential silently
        /// instead of showing the splash screen.
        /// </summary>
        public void Show(bool bAutoStartup)
        {
            long mode = GetTrayIconMode();
            SwitchTrayIconMode(mode);

            // only in support GUI mode, need to start RPC server and show main window
            if (IsSupportGUIMode(mode))
            {
                // A failed start is only logged; the rest of the GUI start-up still runs.
                bool bStartRPCServerRet = RPCServerMgr.StartRPCServer();

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0} -- Start RPC server",
                                                          bStartRPCServerRet ? "SUCCESS" : "FAILED");

                // Register notification balloon event handler
                ShowNotificationBalloonHandler.TrayIconNotificationEvents.USBNotificationEvent += new USBNotificationDelegate(TrayIconNotificationEvents_USBNotificationEvent);
                ShowNotificationBalloonHandler.TrayIconNotificationEvents.AutoUpdateNotificationEvent += new AutoUpdateNotificationDelegate(TrayIconNotificationEvents_AutoUpdateNotificationEvent);
                ShowNotificationBalloonHandler.TrayIconNotificationEvents.SecurityAppNotificationEvent += new SecurityAppNotificationDelegate(TrayIconNotificationEvents_SecurityAppNotificationEvent);
                // Requests that the handler logs as coming from another UI instance arrive through
                // this event and are posted to the dispatcher by
                // RPCSinkerHandler_ShowMainUIDelegateEvent.
                RPCSinkerHandler.ShowMainUIDelegateEvent += new ShowMainUIDelegate(RPCSinkerHandler_ShowMainUIDelegateEvent);

                LaunchGUI(bAutoStartup);

                // A separate thread runs the update check so that CheckUpdate does not block the
                // UI thread; CheckAutoUpdateThreadProc posts any result back through the
                // dispatcher.
                Thread thdCheckUpdate = new Thread(new ThreadStart(CheckAutoUpdateThreadProc));
                thdCheckUpdate.Start();

                m_ServiceMonitorTimer.Start();

                m_ShowBalloonTimer.Start();
            }
        }
        #endregion

        #region Private function
        /// <summary>
        /// Runs on the thread started by Show. When CheckUpdate reports a newer version, it copies
        /// the helper's URL, version and type into an AutoUpdateInfo and posts
        /// TrayIconNotificationEvents_AutoUpdateNotificationEventOnUIThread. The reminder dialog is
        /// a WPF window, so it has to be created on this window's dispatcher thread. With no update
        /// the thread simply ends.
        /// </summary>
        private void CheckAutoUpdateThreadProc()
        {
            UpdateHelper helper = new UpdateHelper();
            bool hasNewVer = helper.CheckUpdate();

            if (hasNewVer)
            {
                AutoUpdateInfo autoUpdateInfo = new AutoUpdateInfo();
                autoUpdateInfo.m_strURL = helper.updateURL;
                autoUpdateInfo.m_strVersion = helper.newVersion;
                autoUpdateInfo.m_strType = helper.type;

                AutoUpdateNotificationEventOnUIThread autoUpdateNotificationEventOnUIThread = new AutoUpdateNotificationEventOnUIThread(TrayIconNotificationEvents_AutoUpdateNotificationEventOnUIThread);

                // BeginInvoke returns at once; the dialog appears when the UI thread processes the
                // posted item at Normal priority.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, autoUpdateNotificationEventOnUIThread, autoUpdateInfo);
            }
        }

        /// <summary>
        /// Fires on the UI thread every 60 seconds. Any status other than StartPending or Running
        /// leads to a Start call. All exceptions, for example when the service is absent or cannot
        /// be started, are swallowed so that the timer keeps running on later ticks.
        /// </summary>
        private void m_ServiceMonitorTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                System.ServiceProcess.ServiceController objService = new System.ServiceProcess.ServiceController(MelsaVex.Helper.Constant.ITDServiceConstants.ProcessName);

                if (objService.Status != System.ServiceProcess.ServiceControllerStatus.StartPending
                    && objService.Status != System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    objService.Start();
                }
                // Releases the controller's handle to the service; a new controller is built on
                // each tick.
                objService.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Merges the requested flags into the current mode, then updates the menu and icon. Each
        /// exclusive group (border colour, local management, dashboard or endpoint state) picks the
        /// first matching flag in its if-chain and replaces only the bits under that group's mask.
        /// A request can therefore change one group without disturbing the others. The whole body
        /// runs under m_objSwitchIconObj because timers, notification handlers and LaunchGUI all
        /// call it; a nested call from the same thread re-enters, since Monitor locks are
        /// reentrant.
        /// </summary>
        public void SwitchTrayIconMode(long lNewTrayIconModeElements)
        {
             // The first check inside the lock returns when every requested bit is already
             // present. For example, current 0b0110 with request 0b0100 does nothing, and a
             // request of 0 always returns there because x & 0 equals 0.
             lock (m_objSwitchIconObj)
             {
                 // no action
                 if (HasTargetMode(m_lCurrentTrayIconMode, lNewTrayIconModeElements)) 
                     return;

                 long lModeElements = m_lCurrentTrayIconMode;

                 // first tray icon mode
                 if (0 == lModeElements)
                 {
                     // The first call after construction (current mode 0) adopts the requested
                     // value wholesale and skips the group logic, so a composite mode from
                     // GetTrayIconMode is kept exactly as given.
                     lModeElements = lNewTrayIconModeElements;
                 }
                 else
                 {
                     // exclusive check for border color status
                     #region check border color status
                     if (HasTargetMode(lNewTrayIconModeElements, (long)eTrayIconMode.TrayIconMode_IconBorderOK))
                     {
                         // Border colour forms one exclusive group, tested in the order OK,
                         // Warning, Unhealthy, so a request holding more than one takes the
                         // earliest. UpdateTrayIconMode clears the IconBorderColorMask bits and
                         // ORs in the chosen flag's bits under that mask.
                         lModeElements = UpdateTrayIconMode(lModeElements, (long)eTrayIconMode.TrayIconMode_IconBorderOK, (long)eTrayIconModeMask.IconBorderColorMask);
                     }
                     else if (HasTargetMode(lNewTrayIconModeElements, (long)eTrayIconMode.TrayIconMode_IconBorderWarning))
                     {
                         lModeElements = UpdateTrayIconMode(lModeElements, (long)eTrayIconMode.TrayIconMode_IconBorderWarning, (long)eTrayIconModeMask.IconBorderColorMask);
                     }
                     else if (HasTargetMode(lNewTrayIconModeElements, (long)eTrayIconMode.TrayIconMode_IconBorderUnhealthy))
                     {
                         lModeElements = UpdateTrayIconMode(lModeElements, (long)eTrayIconMode.TrayIconMode_IconBorderUnhealthy, (long)eTrayIconModeMask.IconBorderColorMask);
                     }
                     #endregion

                     // exclusive check for enable/disable
                     #region check enable/disable status
                     if (HasTargetMode(lNewTrayIconModeElements, (long)eTrayIconMode.TrayIconMode_EnabledLocalMgmt))
                     {
                         // Local management enabled and disabled share IconAnimationMask; Enabled
                         // wins when both are requested.
                         lModeElements = UpdateTrayIconMode(lModeElements, (long)eTrayIconMode.TrayIconMode_EnabledLocalMgmt, (long)eTrayIconModeMask.IconAnimationMask);
                     }
                     else if (HasTargetMode(lNewTrayIconModeElements, (long)eTrayIconMode.TrayIconMode_DisabledLocalMgmt))
                     {
                         lModeElements = UpdateTrayIconMode(lModeElements, (long)eTrayIconMode.TrayIconMode_DisabledLocalMgmt, (long)eTrayIconModeMask.IconAnimationMask);
                     }

                     #endregion

                     // exclusive check for dashboard / endpoint and refresh record status
                     #region check dashboard and refresh record status
                     // show Dashboard or not
                     if (HasTargetMode(lNewTrayIconModeElements, (long)eTrayIconMode.TrayIconMode_EndpointOnly))
                     {
                         // switch dashboard mode to endpoint-only mode
                         DashboardModeMgr.GetDashboardModeMgr().SwitchMode(DashboardModeMgr.enumDashboardMode.Endpoint);
                         // In the endpoint/dashboard group only EndpointOnly and DashboardQuerying
                         // also switch DashboardModeMgr, to Endpoint and Dashboard respectively.
                         // The other four states only change the bits under EndpointSelectionMask.
                         // Both calls run while the lock is held.
                         lModeElements = UpdateTrayIconMode(lModeElements, (long)eTrayIconMode.TrayIconMode_EndpointOnly, (long)eTrayIconModeMask.EndpointSelectionMask);
                     }
                     else if (HasTargetMode(lNewTrayIconModeElements, (long)eTrayIconMode.TrayIconMode_DashboardWithoutCredential))
                     {
                         lModeElements = UpdateTrayIconMode(lModeElements, (long)eTrayIconMode.TrayIconMode_DashboardWithoutCredential, (long)eTrayIconModeMask.EndpointSelectionMask);
                     }
                     else if (HasTargetMode(lNewTrayIconModeElements, (long)eTrayIconMode.TrayIconMode_DashboardQuerying))
                     {
                         // switch dashboard mode to show remote machines
                         DashboardModeMgr.GetDashboardModeMgr().SwitchMode(DashboardModeMgr.enumDashboardMode.Dashboard);
                         // The check order makes EndpointOnly win over any dashboard flag in the
                         // same request, and WithoutCredential win over Querying.
                         lModeElements = UpdateTrayIconMode(lModeElements, (long)eTrayIconMode.TrayIconMode_DashboardQuerying, (long)eTrayIconModeMask.EndpointSelectionMask);
                     }
                     else if (HasTargetMode(lNewTrayIconModeElements, (long)eTrayIconMode.TrayIconMode_DashboardAllGood))
                     {
                         lModeElements = UpdateTrayIconMode(lModeElements, (long)eTrayIconMode.TrayIconMode_DashboardAllGood, (long)eTrayIconModeMask.EndpointSelectionMask);
                     }
                     else if (HasTargetMode(lNewTrayIconModeElements, (long)eTrayIconMode.TrayIconMode_DashboardPasswordInvalid))
                     {
                         lModeElements = UpdateTrayIconMode(lModeElements, (long)eTrayIconMode.TrayIconMode_DashboardPasswordInvalid, (long)eTrayIconModeMask.EndpointSelectionMask);
                     }
                     else if (HasTargetMode(lNewTrayIconModeElements, (long)eTrayIconMode.TrayIconMode_DashboardCommLost))
                     {
                         // When the request matched no flag in any group, lModeElements still
                         // equals the current mode, so the comparison at the end skips the icon
                         // refresh; the menu is still recomputed.
                         lModeElements = UpdateTrayIconMode(lModeElements, (long)eTrayIconMode.TrayIconMode_DashboardCommLost, (long)eTrayIconModeMask.EndpointSelectionMask);
                     }
                     #endregion

                 }

                 #region Check need to register ComplianceRuleLevelChangeEvent or not
                 // Subscription follows the merged mode, not the request. Once the
                 // DashboardQuerying bits are present, the compliance-level and service-state
                 // handlers are registered a single time.
                 // m_bComplianceRuleLevelChangeEventRegistered guards this, so repeated querying
                 // switches add no duplicate handlers.
                 if (HasTargetMode(lModeElements, (long)eTrayIconMode.TrayIconMode_DashboardQuerying))
                 {
                     // if support dashboard mode, need to start register ComplianceRuleLevelChangeEvent first
                     if (!m_bComplianceRuleLevelChangeEventRegistered)
                     {
                         InventoryQueryEngine inventoryQueryEngine = InventoryQueryEngine.GetInventoryQueryEngine();
                         inventoryQueryEngine.RegisterComplianceRuleLevelChangeEvent(new InventoryQueryEngine.ComplianceRuleLevelChangeHandler(ComplianceRuleLevelChangeHandler));
                         inventoryQueryEngine.RegisterServiceStateChangeEvent(new InventoryQueryEngine.ServiceStateChangeHandler(TrayIconNotificationEvents_ITDServiceNotificationEvent));
                         m_bComplianceRuleLevelChangeEventRegistered = true;
                     }
                 }
                 else if (HasTargetMode(lModeElements, (long)eTrayIconMode.TrayIconMode_EndpointOnly)
                          && m_bComplianceRuleLevelChangeEventRegistered)
                 {
                     // if user select endpoint protection only mode, need to stop register ComplianceRuleLevelChangeEvent
                     InventoryQueryEngine inventoryQueryEngine = InventoryQueryEngine.GetInventoryQueryEngine();
                     // Unregistering with fresh delegate instances works because delegates compare
                     // equal when they wrap the same method on the same target. The flag is
                     // cleared so that a later switch back to querying registers again.
                     inventoryQueryEngine.UnRegisterComplianceRuleLevelChangeEvent(new InventoryQueryEngine.ComplianceRuleLevelChangeHandler(ComplianceRuleLevelChangeHandler));
                     inventoryQueryEngine.UnRegisterServiceStateChangeEvent(new InventoryQueryEngine.ServiceStateChangeHandler(TrayIconNotificationEvents_ITDServiceNotificationEvent));
                     m_bComplianceRuleLevelChangeEventRegistered = false;
                 }
                 
                 #endregion

                 #region update "Open" context menu based on Dashboard mode
                 // In dashboard modes Open is enabled and reads Sign In until a credential exists,
                 // and Change Logon is enabled only once it does.
                 if (IsDashboard(lModeElements))
                 {
                     if (IsDashboardWithoutCredential(lModeElements))
                     {
                         m_openMenu.Text = Properties.Resources.String_TI_SignInMenu;
                         m_changeLogonMenu.Enabled = false;
                     }
                     else
                     {
                         m_openMenu.Text = Properties.Resources.String_TI_OpenMenu;
                         m_changeLogonMenu.Enabled = true;
                     }
                     m_openMenu.Enabled = true;
                 }
                 else
                 {
                     m_openMenu.Text = Properties.Resources.String_TI_OpenMenu;
                     // Outside dashboard modes Open is enabled only when the
                     // local-management-enabled bits are present or the mode is exactly
                     // NonActivated, and Change Logon is disabled.
                     m_openMenu.Enabled = HasTargetMode(lModeElements, (long)eTrayIconMode.TrayIconMode_EnabledLocalMgmt) ||
                                          (lModeElements == (long)eTrayIconMode.TrayIconMode_NonActivated);
                     m_changeLogonMenu.Enabled = false;
                 }
                 #endregion

                 // The icon is reloaded only on a real change. m_lCurrentTrayIconMode is written
                 // after ShowTrayIcon and still inside the lock, so concurrent switches apply one
                 // after another.
                 if (m_lCurrentTrayIconMode != lModeElements)
                 {
                     ShowTrayIcon(lModeElements);
                     m_lCurrentTrayIconMode = lModeElements;
                 }
             }
         }

         /// <summary>
         /// Clears both the loaded flag and the reference, so that the next ShowMainWindow or
         /// ShowMainWindowInBackground can claim SetMainWindowLoaded and build a new WindowMain. If
         /// either stayed set, no new window would be created.
         /// </summary>
         public void OnMainWindowClosed()
         {
             m_bMainWindowLoaded = false;
             m_MainWindow = null;
         }

        /// <summary>
        /// Target of LaunchGUIOnUIDelegate; wraps the parameterless LaunchGUI so it can be posted
        /// with Dispatcher.BeginInvoke.
        /// </summary>
        private void LaunchGUIOnUIThreadProc()
        {
            LaunchGUI();
        }

         /// <summary>
         /// Raised by Windows Forms for the NotifyIcon. In GUI modes the launch is posted rather
         /// than run inline, so it executes after the current tray message has been handled, and
         /// errors while posting are ignored. In modes without a GUI, the hidden window, if it
         /// exists, is asked to show its prompt instead.
         /// </summary>
         private void m_NotifyIcon_DoubleClick(object sender, EventArgs e)
         {
             if (IsSupportGUIMode(m_lCurrentTrayIconMode))
             {
                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "m_NotifyIcon_DoubleClick: {0}", "Support GUI Mode");

                 try
                 {
                     LaunchGUIOnUIDelegate launchGUIOnUIDelegate= new LaunchGUIOnUIDelegate(LaunchGUIOnUIThreadProc);
                     this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, launchGUIOnUIDelegate);
                 }
                 catch (Exception)
                 {
                 }
             }
             else
             {
                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "m_NotifyIcon_DoubleClick: {0}", "NOT Support GUI Mode");

                 WindowHidden hiddenWindow = WindowHidden.GetITDHiddenWindow();
                 if (hiddenWindow != null)
                 {
                     hiddenWindow.RequestUIThreadToPromptMsg();
                 }
             }
         }

         /// <summary>
         /// Calls LaunchGUI directly, without posting; LaunchGUI itself refuses modes that do not
         /// support a GUI.
         /// </summary>
         private void m_openMenu_Click(object sender, EventArgs e)
         {
             LaunchGUI();
         }

         /// <summary>
         /// Shows the logon dialog modally, owned by the main window, when that window exists and
         /// is not minimized; otherwise the dialog is modeless and topmost. The hidden window made
         /// by ShowMainWindowInBackground is Minimized, so it leads to the modeless form.
         /// </summary>
         private void m_changeLogonMenu_Click(object sender, EventArgs e)
         {
             bool bModelDlg = false;
             if (m_MainWindow != null)
             {
                 if (WindowState.Minimized != m_MainWindow.WindowState)
                 {
                     // if ITD UI window is shown, will display WmiLogon as a Modal dialog.
                     bModelDlg = true;
                 }
             }

             // The seconnd parameter is FirstLaunchFlag, for ChangeLogOn is false.
             ShowWmiLogonWin(bModelDlg, false, false);
         }

         /// <summary>
         /// Sets m_bExitApp first, so that any LaunchGUI or OnLogonWinClosed running during
         /// shutdown returns early. Detaching WindowMain_Closing before Close keeps that handler
         /// out of this close, and Application.Shutdown then ends the dispatcher loop.
         /// </summary>
         public void exitMenu_Click(object sender, EventArgs e)
         {
             m_bExitApp = true;

             if (m_MainWindow != null)
             {
                 m_MainWindow.Closing -= new System.ComponentModel.CancelEventHandler(m_MainWindow.WindowMain_Closing);
                 m_MainWindow.Close();
             }

             Application.Current.Shutdown();
         }

         /// <summary>
         /// In GUI modes, tears down what Show and OnLogonWinClosed started: activation tasks, the
         /// DC/AC thread, page exit hooks, the discovery timer, dashboard mode, the service and
         /// balloon timers, the RPC server, event subscriptions and the inventory engine. The icon
         /// is hidden in every mode.
         /// </summary>
         public void ExitMainApp()
         {
             if (IsSupportGUIMode(m_lCurrentTrayIconMode))
             {
                 // stop activation task timer
                 BaseActivationManager activationManager = MasterActivationManager.GetActivationManager("ITD");
                 activationManager.DeleteActivationManager();

                 // stop CheckDCACState thread
                 m_bCheckDCACState = false;
                 // Clearing m_bCheckDCACState before setting both events matters. The worker may
                 // be blocked on either wait, and whichever wait releases it, the worker must then
                 // see false at the loop test and leave. Each AutoResetEvent releases one waiter
                 // and stays signalled if nobody is waiting yet.
                 m_PauseCheckDCACStateEvent.Set();
                 m_ExitCheckDCACStateEvent.Set();

                 // inform page to exit
                 PageSettings pageSettings = PageSettings.GetSettingsPage();
                 if (pageSettings != null)
                 {
                     pageSettings.OnITDExit();
                 }

                 PageMyComputer pageMyComputer = PageMyComputer.GetMyComputerPage();
                 if (pageMyComputer != null)
                 {
                     pageMyComputer.OnITDExit();
                 }


                 // The discovery timer exists only after OnLogonWinClosed created it in a
                 // dashboard mode.
                 if (m_queryDiscoveryTimer != null)
                 {
                     m_queryDiscoveryTimer.Stop();
                 }

                 DashboardModeMgr.GetDashboardModeMgr().SwitchMode(DashboardModeMgr.enumDashboardMode.GoingToExit);

                 // stop service state monitor timer
                 m_ServiceMonitorTimer.Stop();

                 m_ShowBalloonTimer.Stop();

                 // stop RPC server
                 RPCServerMgr.StopRPCServer();

                 // Delete notification balloon event handler
                 ShowNotificationBalloonHandler.TrayIconNotificationEvents.USBNotificationEvent -= new USBNotificationDelegate(TrayIconNotificationEvents_USBNotificationEvent);
                 // These removals match the subscriptions made in Show because delegate equality
                 // compares the target and the method, not the instance.
                 ShowNotificationBalloonHandler.TrayIconNotificationEvents.AutoUpdateNotificationEvent -= new AutoUpdateNotificationDelegate(TrayIconNotificationEvents_AutoUpdateNotificationEvent);
                 ShowNotificationBalloonHandler.TrayIconNotificationEvents.SecurityAppNotificationEvent -= new SecurityAppNotificationDelegate(TrayIconNotificationEvents_SecurityAppNotificationEvent);
                 RPCSinkerHandler.ShowMainUIDelegateEvent -= new ShowMainUIDelegate(RPCSinkerHandler_ShowMainUIDelegateEvent);
                 
                 // Disposal errors are swallowed, so the icon is still hidden afterwards.
                 try
                 {
                     InventoryQueryEngine queryEngine = InventoryQueryEngine.GetInventoryQueryEngine();
                     if (queryEngine != null)
                     {
                         queryEngine.DisposeInventoryQueryEngine();
                     }
                 }
                 catch
                 { }
             }

             m_NotifyIcon.Visible = false;
         }

         public void aboutMenu_Click(object sender, EventArgs e)
         {
             LaunchAboutDialog();
         }

         /// <summary>
         /// Keeps a single About dialog. While one is open, ShowDialog is still blocking in the
         /// earlier call and m_AboutDlg is set, so a second request only activates it. The main
         /// window becomes the owner only once it has been loaded. The dialog gets its own taskbar
         /// button when there is no loaded main window, or when that window does not report itself
         /// visible.
         /// </summary>
         public void LaunchAboutDialog()
         {
             if (m_AboutDlg == null)
             {
                 m_AboutDlg = new DialogAbout();
                 if (GetMainWindowLoaded())
                 {
                     m_AboutDlg.Owner = m_MainWindow;
                     m_AboutDlg.ShowInTaskbar = !(m_MainWindow.IsVisibleWindow());
                 }
                 else
                 {
                     m_AboutDlg.ShowInTaskbar = true;
                 }
                 // ShowDialog runs a nested message loop until the dialog closes, so tray clicks
                 // during that time can re-enter this method and reach the Activate branch.
                 m_AboutDlg.ShowDialog();
                 m_AboutDlg = null;
             }
             else
             {
                 m_AboutDlg.Activate();
             }
         }

         /// <summary>
         /// Used by LaunchGUI to close the dialog and reopen it at once, so that its Owner becomes
         /// the current main window.
         /// </summary>
         private void CloseAboutDialog()
         {
             if (m_AboutDlg != null)
             {
                 m_AboutDlg.Close();
                 m_AboutDlg = null;
             }
         }

         /// <summary>
         /// Registered with InventoryQueryEngine by SwitchTrayIconMode once DashboardQuerying is
         /// active. Returns false without touching the icon when discovery has no successful
         /// entries and the compliance engine has no clients, or when reading them throws.
         /// Otherwise the level is mapped to an add-on symbol: Unavailable, Discovery and
         /// Unreachable become CommLost, AllGood stays AllGood, and LoginFailure becomes
         /// PasswordInvalid. Other levels change nothing but still return true.
         /// </summary>
         public bool ComplianceRuleLevelChangeHandler(Object sender, InventoryQueryEngine.ComplianceRuleLevelChangeArgs e)
         {
             ArrayList lSuccess = null;
             try
             {
                 lSuccess = DiscoveryEngine.GetManager().GetSuccessList();
                 ComplianceRuleEngine _engine = ComplianceRuleEngine.GetEngine();
                 if (lSuccess.Count <= 0 && _engine.GetAllClients().Count <= 0)
                     return false;
             }
             catch (Exception)
             {
                 return false;
             }
             ArrayList lPending = DiscoveryEngine.GetManager().GetPendingList();
             switch (e.Level)
             {
                 case ComplianceRuleLevel.Unavailable:
                 case ComplianceRuleLevel.Discovery:
                     m_lCurAddOnSymbol = (long)eTrayIconMode.TrayIconMode_DashboardCommLost;
                     // In each listed case the symbol is recorded, but it is applied now only when
                     // discovery has no pending entries. While entries are pending, the blink
                     // timer alternates querying with this symbol, and m_queryDiscoveryTimer_Tick
                     // applies it once the list empties.
                     if (lPending.Count <= 0)
                         SwitchTrayIconMode((long)eTrayIconMode.TrayIconMode_DashboardCommLost);
                     break;
                 case ComplianceRuleLevel.AllGood:
                     m_lCurAddOnSymbol = (long)eTrayIconMode.TrayIconMode_DashboardAllGood;
                     if (lPending.Count <= 0)
                         SwitchTrayIconMode((long)eTrayIconMode.TrayIconMode_DashboardAllGood);
                     break;
                 case ComplianceRuleLevel.LoginFailure:
                     m_lCurAddOnSymbol = (long)eTrayIconMode.TrayIconMode_DashboardPasswordInvalid;
                     if (lPending.Count <= 0)
                         SwitchTrayIconMode((long)eTrayIconMode.TrayIconMode_DashboardPasswordInvalid);
                     break;
                 case ComplianceRuleLevel.Unreachable:
                     m_lCurAddOnSymbol = (long)eTrayIconMode.TrayIconMode_DashboardCommLost;
                     if (lPending.Count <= 0)
                         SwitchTrayIconMode((long)eTrayIconMode.TrayIconMode_DashboardCommLost);
                     break;
                 default:
                     break;
             }
             return true;
         }

         /// <summary>
         /// Handles a request the log describes as coming from another UI instance; LaunchGUI is
         /// posted to this window's dispatcher instead of being called where the event is raised.
         /// Failures while posting are swallowed.
         /// </summary>
         private void RPCSinkerHandler_ShowMainUIDelegateEvent()
         {
             try
             {
                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-App.xaml.cs", "{0}", "Received notification from another UI instance to show UI");

                 RPCSinkerHandler_ShowMainUIOnUIDelegate rpcSinkerHandler_ShowMainUIOnUIDelegate = new RPCSinkerHandler_ShowMainUIOnUIDelegate(RPCSinkerHandler_ShowMainUIOnUIProc);
                 this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, rpcSinkerHandler_ShowMainUIOnUIDelegate);
             }
             catch
             { }
         }

         /// <summary>
         /// Target of RPCSinkerHandler_ShowMainUIOnUIDelegate; runs LaunchGUI once the dispatcher
         /// processes the posted item.
         /// </summary>
         private void RPCSinkerHandler_ShowMainUIOnUIProc()
         {
             LaunchGUI();
         }

         #region Handle notification balloon
         /// <summary>
         /// Handles USB notifications for members of the administrators group only. The event text
         /// is parsed into an ISBNHUEventInfo and passed through the event filter, and its source
         /// addresses go to discovery for a quick refresh. An event id of MULTIEVENT uses the
         /// unified message format. Any other id is looked up as a USB event description and
         /// formatted with the event URL into a queued balloon, together with the severity as text.
         /// Parsing and formatting errors are logged at Debug level and the event is dropped.
         /// </summary>
         private void TrayIconNotificationEvents_USBNotificationEvent(String strEventInfo)
         {
             // Only admin user need to balloon notification
             if (UserPrivilegeMgr.GetUserPrivilegeMgr().IsAdminGroupUser())
             {
                 try
                 {
                     ISBNHUEventInfo infoObj = ISBNHUEventInfo.ToEventObject(ISBNHUEventType.USBNotificationEvent, strEventInfo);
                     // Filter notification ballons
                     if (IsShowBalloonNotification(infoObj))
                     {
                         EnableQuickRefresh(ISBNHUEventType.USBNotificationEvent, infoObj);

                         String strUrl = infoObj.url;
                         String strTipInfo = infoObj.eventInfoID;
                         if ("MULTIEVENT" == strTipInfo)
                         {
                             ShowUnifiedFormatBalloon(infoObj);
                         }
                         else
                         {
                             // Enqueued under m_objBalloonQueue because the balloon timer dequeues
                             // under the same lock.
                             lock (m_objBalloonQueue)
                             {
                                 m_BalloonQueue.Enqueue(new BalloonInfoOnUI(String.Format(Properties.Resources.String_TI_USBEventInfo,
                                                                                   USBBlockingUtility.GetEventInfoByID(strTipInfo), strUrl),
                                                                         infoObj.eventSeverity.ToString()));
                             }
                         }
                     }
                 }
                 catch (Exception Ex)
                 {
                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", Ex.Message);
                 }
             }
         }

         /// <summary>
         /// Runs on the UI thread, posted either by the update-check thread or by the auto-update
         /// notification handler. Builds the reminder text and shows the dialog modelessly, so the
         /// call returns at once.
         /// </summary>
         private void TrayIconNotificationEvents_AutoUpdateNotificationEventOnUIThread(AutoUpdateInfo autoUpdateInfo)
         {
             try
             {
                 String strAutoUpdateContent = GetAutoUpdateContent(autoUpdateInfo.m_strURL, autoUpdateInfo.m_strVersion, autoUpdateInfo.m_strType);

                 DialogAutoUpdateReminder dlgBox = new DialogAutoUpdateReminder(string.Format(Properties.Resources.String_TI_AutoUpdateTitle,Properties.Resources.String_ProductName),
                                                                                strAutoUpdateContent,
                                                                                autoUpdateInfo.m_strURL);
                 dlgBox.Show();
             }
             catch (Exception Ex)
             {
                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", Ex.Message);
             }
         }

         /// <summary>
         /// Unlike the other notification handlers, this one does not check administrator
         /// membership. The event must pass the filter and carry exactly three parameters: the
         /// remote location, the version and the update type. Only the scheme-and-host part of the
         /// location is kept, and the dialog is posted to the UI thread.
         /// </summary>
         private void TrayIconNotificationEvents_AutoUpdateNotificationEvent(String strEventInfo)
         {
             try
             {
                 // need to wait UI become avaialble
                 AutoUpdateInfo autoUpdateInfo;
                 autoUpdateInfo = new AutoUpdateInfo();

                 ISBNHUEventInfo infoObj = ISBNHUEventInfo.ToEventObject(ISBNHUEventType.AutoUpdateNotificationEvent, strEventInfo);
                 // Filter notification ballons
                 if (IsShowBalloonNotification(infoObj) &&
                     infoObj.eventInfoParameters != null &&
                     infoObj.eventInfoParameters.Count == 3)
                 {
                     autoUpdateInfo.m_strVersion = infoObj.eventInfoParameters[1] as String;
                     autoUpdateInfo.m_strType = infoObj.eventInfoParameters[2] as String;

                     String strRemoteUpdateInfo = infoObj.eventInfoParameters[0] as String;

                     int nIndex = strRemoteUpdateInfo.IndexOf("//");
                     nIndex = strRemoteUpdateInfo.IndexOf('/', nIndex + 2);
                     autoUpdateInfo.m_strURL = strRemoteUpdateInfo.Substring(0, nIndex);

                     AutoUpdateNotificationEventOnUIThread autoUpdateNotificationEventOnUIThread = new AutoUpdateNotificationEventOnUIThread(TrayIconNotificationEvents_AutoUpdateNotificationEventOnUIThread);

                     this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, autoUpdateNotificationEventOnUIThread, autoUpdateInfo);
                 }
             }
             catch (Exception Ex)
             {
                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", Ex.Message);
             }
         }

         /// <summary>
         /// Administrators only. Logs the raw text, then filters the event, requests a quick
         /// discovery refresh for its source addresses and queues a unified-format balloon. Errors
         /// are logged at Error level, where the USB handler uses Debug.
         /// </summary>
         private void TrayIconNotificationEvents_SecurityAppNotificationEvent(String strEventInfo)
         {
             // Only admin user need to balloon notification
             if (UserPrivilegeMgr.GetUserPrivilegeMgr().IsAdminGroupUser())
             {
                 try
                 {
                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "Balloon notificatioin received: {0}", strEventInfo.ToString());

                     ISBNHUEventInfo infoObj = ISBNHUEventInfo.ToEventObject(ISBNHUEventType.SecurityAppNotificationEvent, strEventInfo);
                     // Filter notification ballons
                     if (IsShowBalloonNotification(infoObj))
                     {
                         EnableQuickRefresh(ISBNHUEventType.SecurityAppNotificationEvent, infoObj);
                         ShowUnifiedFormatBalloon(infoObj);
                     }
                 }
                 catch (Exception Ex)
                 {
                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-SystemTray", "{0}", Ex.Message);
                 }
             }
         }

         /// <summary>
         /// Registered as the inventory engine's service-state handler in SwitchTrayIconMode. The
         /// text is parsed as a SecurityAppNotificationEvent, and unlike the other handlers no
         /// quick discovery refresh is requested.
         /// </summary>
         private void TrayIconNotificationEvents_ITDServiceNotificationEvent(String strEventInfo)
         {
             // Only admin user need to balloon notification
             if (UserPrivilegeMgr.GetUserPrivilegeMgr().IsAdminGroupUser())
             {
                 try
                 {
                     ISBNHUEventInfo infoObj = ISBNHUEventInfo.ToEventObject(ISBNHUEventType.SecurityAppNotificationEvent, strEventInfo);
                     // Filter notification ballons
                     if (IsShowBalloonNotification(infoObj))
                     {
                         ShowUnifiedFormatBalloon(infoObj);
                     }
                 }
                 catch (Exception Ex)
                 {
                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", Ex.Message);
                 }
             }
         }

         /// <summary>
         /// Repeats the filter check, then rewrites infoObj in place. Each string parameter
         /// starting with "ID:" is replaced by the message text for the id after the
         /// three-character prefix, and the URL is inserted at index 0. The format string for
         /// eventInfoID therefore sees the URL as {0} and the original parameters from {1}: for
         /// example, ["ID:12", "abc"] becomes [url, text for 12, "abc"]. A null parameter list
         /// throws, and the exception is logged.
         /// </summary>
         private void ShowUnifiedFormatBalloon(ISBNHUEventInfo infoObj)
         {
             try
             {
                 if (IsShowBalloonNotification(infoObj))
                 {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "Valid balloon notificatioin received");

                    // Replace the message ID with actual message
                    for(int i=0;i<infoObj.eventInfoParameters.Count;i++)
                    {
                        String strMsgID = infoObj.eventInfoParameters[i] as String;
                        if(!String.IsNullOrEmpty(strMsgID) && strMsgID.StartsWith("ID:"))
                        {
                            infoObj.eventInfoParameters[i] = MessageUtility.GetEventParamByID(strMsgID.Substring(3));
                        }
                    }

                     // url need to be shown at first place.
                     infoObj.eventInfoParameters.Insert(0, infoObj.url);

                     lock (m_objBalloonQueue)
                     {
                         m_BalloonQueue.Enqueue(new BalloonInfoOnUI(String.Format(MessageUtility.GetEventInfoFormatByID(infoObj.eventInfoID), infoObj.eventInfoParameters.ToArray()),
                                                            infoObj.eventSeverity.ToString()));
                         ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "The balloon notification was added in UI queue");
                     }
                 }
             }
             catch (Exception Ex)
             {
                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-SystemTray", "{0}", Ex.Message);
             }
         }

         /// <summary>
         /// Returns false for a null or invalid event. Otherwise the filter manager decides, given
         /// a context that holds the event type's name under FilterKey and the event object under
         /// EventObj.
         /// </summary>
         private bool IsShowBalloonNotification(ISBNHUEventInfo infoObj)
         {
             if (infoObj != null && infoObj.isValid)
             {
                 FilterContext filterContext = new FilterContext();
                 filterContext.AddProperty(FilterContext.FilterKey, infoObj.eventType.ToString());
                 filterContext.AddProperty(FilterContext.EventObj, infoObj);
                 return ITDFilterManager.GetManager().CheckInfo(FilterType.EventFilter, filterContext);
             }
             return false;
         }

         /// <summary>
         /// Runs on the UI thread every two seconds and shows at most one queued balloon per tick;
         /// five events queued together take about ten seconds to drain. An item is dequeued before
         /// ShowBalloon runs, so if showing it throws, it is logged and not retried.
         /// </summary>
         private void m_ShowBalloonTimer_Tick(object sender, EventArgs e)
         {
             lock (m_objBalloonQueue)
             {
                 try
                 {
                     if (m_BalloonQueue.Count > 0)
                     {
                         BalloonInfoOnUI balloonInfoOnUIItem = (BalloonInfoOnUI)m_BalloonQueue.Dequeue();
                         ShowBalloon(balloonInfoOnUIItem.m_strBalloonContent, balloonInfoOnUIItem.m_iconToolTip);
                     }
                 }
                 catch (Exception Ex)
                 {
                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Critical, "UI-SystemTray exception: ", "{0}", Ex.Message);
                 }
             }

         }

         /// <summary>
         /// Shows a balloon at once, bypassing the queue and its two-second pacing. The display
         /// time is m_nMaxTimeout (30000 ms), and the title is the product name.
         /// </summary>
         public void ShowBalloon(String strBalloonContent, ToolTipIcon iconToolTip)
         {
             if (m_NotifyIcon != null)
             {
                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "Balloon notification was shown: {0}", strBalloonContent);

                 m_NotifyIcon.ShowBalloonTip(m_nMaxTimeout, Properties.Resources.String_ProductName, strBalloonContent, iconToolTip);
             }
         }

         /// <summary>
         /// Builds the reminder body from resource paragraphs joined by blank lines, with the first
         /// paragraph formatted with version, product name and URL in that order. Type matching
         /// ignores case. Critical and important types insert their own middle paragraph before the
         /// closing one; any other type, including null, gets just the first and last paragraphs.
         /// </summary>
         private String GetAutoUpdateContent(String strURL, String strVersion, String strType)
         {
             String strBalloonContent = String.Empty;

             if (String.Compare(strType, Constants.AU_VALUE_TYPE_CRITICAL, true) == 0)
             {

                 strBalloonContent = String.Format(Properties.Resources.String_TI_AutoUpdateContent1, strVersion, Properties.Resources.String_ProductName, strURL) + "\n\n" +
                                     Properties.Resources.String_TI_AutoUpdateContent2_Critical + "\n\n" +
                                     Properties.Resources.String_TI_AutoUpdateContent3;
             }
             else if (String.Compare(strType, Constants.AU_VALUE_TYPE_IMPORTANT, true) == 0)
             {

                 strBalloonContent = String.Format(Properties.Resources.String_TI_AutoUpdateContent1, strVersion, Properties.Resources.String_ProductName, strURL) + "\n\n" +
                                     Properties.Resources.String_TI_AutoUpdateContent2_Important + "\n\n" +
                                     Properties.Resources.String_TI_AutoUpdateContent3;
             }
             else
             {
                 strBalloonContent = String.Format(Properties.Resources.String_TI_AutoUpdateContent1, strVersion, Properties.Resources.String_ProductName, strURL) + "\n\n" +
                                     Properties.Resources.String_TI_AutoUpdateContent3;
             }

             return strBalloonContent;
         }

        /// <summary>
        /// Hands the event's source addresses to the discovery engine, tagged with the event type;
        /// an empty list skips the call.
        /// </summary>
        private void EnableQuickRefresh(ISBNHUEventType type, ISBNHUEventInfo infoObj)
        {
            if (infoObj.srcIps.Count > 0)
            {
                DiscoveryEngine.GetManager().InsertBalloonEvent (type, infoObj.srcIps);
            }
        }
        #endregion

         /// <summary>
         /// Return the credential last stored by UpdateRemoteMonitoringCredential; both are empty
         /// strings until a logon completes.
         /// </summary>
         public String MonitoringAccountUsername { get { return m_strUsername; } }
         public String MonitoringAccountPassword { get { return m_strPassword; } }
        
         private string m_strUsername = string.Empty;
         private string m_strPassword = string.Empty;

         /// <summary>
         /// Guards m_BalloonQueue, which the notification handlers fill and the balloon timer
         /// drains.
         /// </summary>
         private object m_objBalloonQueue = new object();

         /// <summary>
         /// Cleared by ShowSplashScreen, and by the constructor when the AMT provisioning tool
         /// launched the process. While it is true, LaunchGUI prefers the splash-screen path, which
         /// therefore runs at most once per process.
         /// </summary>
         private bool m_bShowSplashScreen = true;
        

        #endregion

        #region Static Method Area

        /// <summary>
        /// Chooses the start-up mode from group membership. Non-admin users get NonAdminUser, a
        /// second administrator-group user gets NonITDOwnerSecondAdminGroupUser, and only the
        /// remaining users are graded by privilege settings. IsSupportGUIMode rejects the first
        /// two, so those users get only the icon and its menu.
        /// </summary>
        private static long GetTrayIconMode()
        {
            long lMode = 0;
            // non-admin user
            if (((App)(Application.Current)).IsNonAdminGroupUser())
            {
                lMode = (long)eTrayIconMode.TrayIconMode_NonAdminUser;
            }
            else if (((App)(Application.Current)).IsSecondAdminGroupUser())
            {
                lMode = (long)eTrayIconMode.TrayIconMode_NonITDOwnerSecondAdminGroupUser;
            }
            else
            {
                lMode = GetTrayIconModeByITDPrivilege();
            }

            return lMode;
        }

        /// <summary>
        /// Maps privilege settings to a mode. Not activated gives NonActivated, and Advance user
        /// mode gives a dashboard mode, enabled or disabled by the UI setting, whatever the install
        /// type. Otherwise the current logon user is compared with the owner, both lowercased. The
        /// owner gets a dashboard mode on a full install and an endpoint mode otherwise, again
        /// enabled or disabled by the UI setting.
        /// </summary>
        public static long GetTrayIconModeByITDPrivilege()
        {
            long lMode = 0;
            // admin user
            HVPrivilegeSetting privilegeSetting = new HVPrivilegeSetting();
            UISetting uiSetting = new UISetting();
            // not actived
            if (!privilegeSetting.IsPrivilegeActived)
            {
                lMode = (long)eTrayIconMode.TrayIconMode_NonActivated;
            }
            // private mode
            else if (HVPUserMode.AdvanceMode == privilegeSetting.UserMode)
            {
                // disable certain UI function
                if (uiSetting.IsPrivilegeSettingDisabled)
                {
                    lMode = (long)eTrayIconMode.TrayIconMode_DisabledDashboard;
                }
                else
                {
                    lMode = (long)eTrayIconMode.TrayIconMode_EnabledDashboard;
                }
            }
            // public (shared) mode 
            else if (ISBNHUUtility.GetCurrentLogonUserNameInLower() == privilegeSetting.SB_Owner.ToLower())
            {
                // ITD was installed as FULL mode
                if (CommonUtility.IsFullInstallMode())
                {
                    lMode = uiSetting.IsPrivilegeSettingDisabled ? (long)eTrayIconMode.TrayIconMode_DisabledDashboard :
                                                                   (long)eTrayIconMode.TrayIconMode_EnabledDashboard;
                }
                else
                {
                    lMode = uiSetting.IsPrivilegeSettingDisabled ? (long)eTrayIconMode.TrayIconMode_DisabledEndpoint :
                                                                   (long)eTrayIconMode.TrayIconMode_EnabledEndpoint;
                }
            }
            // public (shared) mode 
            else
            {
                // ITD was installed as FULL mode
                if (CommonUtility.IsFullInstallMode())
                {
                    // For non-owners on a full install, a dashboard mode needs My Network. It is
                    // enabled only when My Computer is also checked and the UI setting is not
                    // disabled. Without My Network, My Computer decides between enabled and
                    // disabled endpoint, and with neither checked the result is DisabledEndpoint,
                    // a mode with no GUI.
                    if (privilegeSetting.IsMyNetworkChecked)
                    {
                        if (privilegeSetting.IsMyComputerChecked)
                        {
                            lMode = uiSetting.IsPrivilegeSettingDisabled ? (long)eTrayIconMode.TrayIconMode_DisabledDashboard : (long)eTrayIconMode.TrayIconMode_EnabledDashboard;
                        }
                        else
                        {
                            lMode = (long)eTrayIconMode.TrayIconMode_DisabledDashboard;
                        }
                    }
                    else
                    {
                        if (privilegeSetting.IsMyComputerChecked)
                        {
                            lMode = uiSetting.IsPrivilegeSettingDisabled ? (long)eTrayIconMode.TrayIconMode_DisabledEndpoint : (long)eTrayIconMode.TrayIconMode_EnabledEndpoint;
                        }
                        else
                        {
                            lMode = (long)eTrayIconMode.TrayIconMode_DisabledEndpoint;
                        }
                    }
                }
                else
                {
                    // Without a full install only My Computer matters, and the result is always an
                    // endpoint mode.
                    if (privilegeSetting.IsMyComputerChecked)
                    {
                        lMode = uiSetting.IsPrivilegeSettingDisabled ? (long)eTrayIconMode.TrayIconMode_DisabledEndpoint : (long)eTrayIconMode.TrayIconMode_EnabledEndpoint;
                    }
                    else
                    {
                        lMode = (long)eTrayIconMode.TrayIconMode_DisabledEndpoint;
                    }
                }
            }
            return lMode;
        }
      
        
        #region TrayIcon Mode Process routine
        /// <summary>
        /// Picks the icon file for an exact mode value and caches the loaded Icon per mode, so each
        /// cached field reads its file once. Each lookup tries App's working directory, then the
        /// process's current directory, then ..\..\images relative to it; a file found nowhere
        /// leaves the cache null, and the next call searches again. Unlisted values, including
        /// composite modes built by SwitchTrayIconMode, fall to default and keep the previous
        /// image, but the icon is still made visible. Exceptions, such as an unreadable .ico file,
        /// are logged at Critical level.
        /// </summary>
        private void ShowTrayIcon(long lTrayIconMode)
        {
             Icon icon = null;
             string strIconFilePath = string.Empty;
             try
             {
                 switch (lTrayIconMode)
                 {
                     case (long)eTrayIconMode.TrayIconMode_NonAdminUser:
                     case (long)eTrayIconMode.TrayIconMode_NonITDOwnerSecondAdminGroupUser:
                         // Non-admin and second-admin modes share the disabled endpoint image and
                         // the m_IconNonAdminUser cache.
                         if (m_IconNonAdminUser == null)
                         {
                             // The assignment inside each File.Exists call records the path being
                             // tried. The working directory is concatenated without a separator,
                             // so it must already end in one.
                             if (File.Exists(strIconFilePath = ((App)Application.Current).GetCurrentWorkingDirectory() + "TrayIcon_Disabled_EP.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "TrayIcon_Disabled_EP.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "..\\..\\images\\TrayIcon_Disabled_EP.ico"))
                                 icon = new Icon(strIconFilePath);

                             m_IconNonAdminUser = icon;
                         }
                         else
                         {
                             icon = m_IconNonAdminUser;
                         }
                         break;
                     case (long)eTrayIconMode.TrayIconMode_NonActivated:
                         if (m_IconNonActivated == null)
                         {
                             if (File.Exists(strIconFilePath = ((App)Application.Current).GetCurrentWorkingDirectory() + "TrayIcon_Disabled_EP.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "TrayIcon_Disabled_EP.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "..\\..\\images\\TrayIcon_Disabled_EP.ico"))
                                 icon = new Icon(strIconFilePath);

                             m_IconNonActivated = icon;
                         }
                         else
                         {
                             icon = m_IconNonActivated;
                         }
                         break;
                     case (long)eTrayIconMode.TrayIconMode_EnabledEndpoint:
                         if (m_IconEnabledEndpoint == null)
                         {
                             if (File.Exists(strIconFilePath = ((App)Application.Current).GetCurrentWorkingDirectory() + "TrayIcon_Enabled_EP.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "TrayIcon_Enabled_EP.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "..\\..\\images\\TrayIcon_Enabled_EP.ico"))
                                 icon = new Icon(strIconFilePath);

                             m_IconEnabledEndpoint = icon;
                         }
                         else
                         {
                             icon = m_IconEnabledEndpoint;
                         }
                         break;
                     case (long)eTrayIconMode.TrayIconMode_EnabledDashboard:
                         // EnabledDashboard and EnabledDashboardQuering load the same querying
                         // image into separate caches, so two Icon objects can hold the same
                         // picture; the disabled pair below does the same.
                         if (m_IconEnabledDashboard == null)
                         {
                             if (File.Exists(strIconFilePath = ((App)Application.Current).GetCurrentWorkingDirectory() + "TrayIcon_Enabled_DB_Querying.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "TrayIcon_Enabled_DB_Querying.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "..\\..\\images\\TrayIcon_Enabled_DB_Querying.ico"))
                                 icon = new Icon(strIconFilePath);

                             m_IconEnabledDashboard = icon;
                         }
                         else
                         {
                             icon = m_IconEnabledDashboard;
                         }
                         break;
                     case (long)eTrayIconMode.TrayIconMode_EnabledDashboardQuering:
                         if (m_IconEnabledDashboardQuering == null)
                         {
                             if (File.Exists(strIconFilePath = ((App)Application.Current).GetCurrentWorkingDirectory() + "TrayIcon_Enabled_DB_Querying.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "TrayIcon_Enabled_DB_Querying.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "..\\..\\images\\TrayIcon_Enabled_DB_Querying.ico"))
                                 icon = new Icon(strIconFilePath);

                             m_IconEnabledDashboardQuering = icon;
                         }
                         else
                         {
                             icon = m_IconEnabledDashboardQuering;
                         }
                         break;
                     case (long)eTrayIconMode.TrayIconMode_EnabledDashboardHealth:
                         if (m_IconEnabledDashboardHealth == null)
                         {
                             if (File.Exists(strIconFilePath = ((App)Application.Current).GetCurrentWorkingDirectory() + "TrayIcon_Enabled_DB_Health.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "TrayIcon_Enabled_DB_Health.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "..\\..\\images\\TrayIcon_Enabled_DB_Health.ico"))
                                 icon = new Icon(strIconFilePath);

                             m_IconEnabledDashboardHealth = icon;
                         }
                         else
                         {
                             icon = m_IconEnabledDashboardHealth;
                         }
                         break;
                     case (long)eTrayIconMode.TrayIconMode_EnabledDashboardWarning:
                         if (m_IconEnabledDashboardWarning == null)
                         {
                             if (File.Exists(strIconFilePath = ((App)Application.Current).GetCurrentWorkingDirectory() + "TrayIcon_Enabled_DB_Warning.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "TrayIcon_Enabled_DB_Warning.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "..\\..\\images\\TrayIcon_Enabled_DB_Warning.ico"))
                                 icon = new Icon(strIconFilePath);

                             m_IconEnabledDashboardWarning = icon;
                         }
                         else
                         {
                             icon = m_IconEnabledDashboardWarning;
                         }
                         break;
                     case (long)eTrayIconMode.TrayIconMode_EnabledDashboardUnHealth:
                         if (m_IconEnabledDashboardUnhealth == null)
                         {
                             if (File.Exists(strIconFilePath = ((App)Application.Current).GetCurrentWorkingDirectory() + "TrayIcon_Enabled_DB_Unhealth.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "TrayIcon_Enabled_DB_Unhealth.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "..\\..\\images\\TrayIcon_Enabled_DB_Unhealth.ico"))
                                 icon = new Icon(strIconFilePath);

                             m_IconEnabledDashboardUnhealth = icon;
                         }
                         else
                         {
                             icon = m_IconEnabledDashboardUnhealth;
                         }
                         break;
                     case (long)eTrayIconMode.TrayIconMode_DisabledEndpoint:
                         if (m_IconDisabledEndpoint == null)
                         {
                             if (File.Exists(strIconFilePath = ((App)Application.Current).GetCurrentWorkingDirectory() + "TrayIcon_Disabled_EP.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "TrayIcon_Disabled_EP.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "..\\..\\images\\TrayIcon_Disabled_EP.ico"))
                                 icon = new Icon(strIconFilePath);

                             m_IconDisabledEndpoint = icon;
                         }
                         else
                         {
                             icon = m_IconDisabledEndpoint;
                         }
                         break;
                     case (long)eTrayIconMode.TrayIconMode_DisabledDashboard:
                         if (m_IconDisabledDashboard == null)
                         {
                             if (File.Exists(strIconFilePath = ((App)Application.Current).GetCurrentWorkingDirectory() + "TrayIcon_Disabled_DB_Querying.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "TrayIcon_Disabled_DB_Querying.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "..\\..\\images\\TrayIcon_Disabled_DB_Querying.ico"))
                                 icon = new Icon(strIconFilePath);

                             m_IconDisabledDashboard = icon;
                         }
                         else
                         {
                             icon = m_IconDisabledDashboard;
                         }
                         break;
                     case (long)eTrayIconMode.TrayIconMode_DisabledDashboardQuering:
                         if (m_IconDisabledDashboardQuering == null)
                         {
                             if (File.Exists(strIconFilePath = ((App)Application.Current).GetCurrentWorkingDirectory() + "TrayIcon_Disabled_DB_Querying.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "TrayIcon_Disabled_DB_Querying.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "..\\..\\images\\TrayIcon_Disabled_DB_Querying.ico"))
                                 icon = new Icon(strIconFilePath);

                             m_IconDisabledDashboardQuering = icon;
                         }
                         else
                         {
                             icon = m_IconDisabledDashboardQuering;
                         }
                         break;
                     case (long)eTrayIconMode.TrayIconMode_DisabledDashboardHealth:
                         if (m_IconDisabledDashboardHealth == null)
                         {
                             if (File.Exists(strIconFilePath = ((App)Application.Current).GetCurrentWorkingDirectory() + "TrayIcon_Disabled_DB_Health.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "TrayIcon_Disabled_DB_Health.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "..\\..\\images\\TrayIcon_Disabled_DB_Health.ico"))
                                 icon = new Icon(strIconFilePath);

                             m_IconDisabledDashboardHealth = icon;
                         }
                         else
                         {
                             icon = m_IconDisabledDashboardHealth;
                         }
                         break;
                     case (long)eTrayIconMode.TrayIconMode_DisabledDashboardWarning:
                         if (m_IconDisabledDashboardWarning == null)
                         {
                             if (File.Exists(strIconFilePath = ((App)Application.Current).GetCurrentWorkingDirectory() + "TrayIcon_Disabled_DB_Warning.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "TrayIcon_Disabled_DB_Warning.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "..\\..\\images\\TrayIcon_Disabled_DB_Warning.ico"))
                                 icon = new Icon(strIconFilePath);

                             m_IconDisabledDashboardWarning = icon;
                         }
                         else
                         {
                             icon = m_IconDisabledDashboardWarning;
                         }
                         break;
                     case (long)eTrayIconMode.TrayIconMode_DisabledDashboardUnHealth:
                         if (m_IconDisabledDashboardUnhealth == null)
                         {
                             if (File.Exists(strIconFilePath = ((App)Application.Current).GetCurrentWorkingDirectory() + "TrayIcon_Disabled_DB_Unhealth.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "TrayIcon_Disabled_DB_Unhealth.ico"))
                                 icon = new Icon(strIconFilePath);
                             else if (File.Exists(strIconFilePath = "..\\..\\images\\TrayIcon_Disabled_DB_Unhealth.ico"))
                                 icon = new Icon(strIconFilePath);

                             m_IconDisabledDashboardUnhealth = icon;
                         }
                         else
                         {
                             icon = m_IconDisabledDashboardUnhealth;
                         }
                         break;
                     default:
                         break;
                 }

                 // A null icon leaves the current image unchanged. The NotifyIcon is made visible
                 // here, as it is not visible after construction.
                 if (icon != null)
                     m_NotifyIcon.Icon = icon;

                 if (!m_NotifyIcon.Visible)
                     m_NotifyIcon.Visible = true;

             }
             catch (Exception ex)
             {
                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Critical, "UI-SystemTrayIcon.cs", "ShowTrayIcon() exception: {0}", ex.ToString());
             }
        }

        #endregion
        #endregion

        #region Launch GUI routine

        /// <summary>
        /// Launches without the auto-startup path; used by the menu, the posted double-click and
        /// RPC requests, and ShowMainWindowFromHiddenMode.
        /// </summary>
        public void LaunchGUI()
        {
            LaunchGUI(false);
        }

        /// <summary>
        /// Brings up the UI for the current mode along one of four paths: not activated, dashboard
        /// without a credential, endpoint, and any other GUI mode. Each path shows an invisible
        /// main window plus the splash screen (first time only), shows the main window directly, or
        /// shows the logon dialog. Most direct paths register a launch activation task when My
        /// Computer is enabled. Returns at once once exit has begun, only logs in modes without a
        /// GUI, and logs every exception at Critical level.
        /// </summary>
        public void LaunchGUI(bool bAutoStartup)
         {
             try
             {
                 // if ITD is going to exit, just return
                 if(m_bExitApp)
                 {
                     return;
                 }
                
                 if (IsSupportGUIMode(m_lCurrentTrayIconMode))
                 {
                     // ITD is not activated yet
                     if (!IsActivated(m_lCurrentTrayIconMode))
                     {
                         ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}","The 1st time launch ITD");

                         if(m_bShowSplashScreen)
                         {
                             // On the first launch with the splash still pending, looks for a
                             // credential cache file in the application's working directory.
                             // Whatever happens with it, the file is then deleted, and a failed
                             // delete is only logged.
                             String strCachePwdFilePath = ((App)Application.Current).GetCurrentWorkingDirectory() + MelsaVex.Helper.Constant.ITDConfigurationToolConstants.ITDMonitorAccountCache;
                             if (File.Exists(strCachePwdFilePath))
                             {
                                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}","Found the cache pwd file for 1st launch time");

                                 if (CommonUtility.IsFullInstallMode())
                                 {
                                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "ITD was installed as full UI mode");

                                     String strUserName = null;
                                     String strPassword = null;
                                     HVCrypto cryptoObj = new HVCrypto();
                                     // GetProtectData fills the two ref strings from the cache
                                     // file and reports whether it succeeded. On success the
                                     // first-time auto-logon flag is set, which makes
                                     // OnLogonWinClosed skip applying settings and switching to
                                     // EnabledDashboard. The hidden main window is created before
                                     // the logon is completed without showing the dialog.
                                     if (cryptoObj.GetProtectData(ref strUserName, ref strPassword, strCachePwdFilePath))
                                     {
                                         ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "Found the cache password for 1st launch time");

                                         ((App)Application.Current).m_bAutoLogonITDForFirstTime = true;
                                         ShowMainWindowInBackground();
                                         OnLogonWinClosed(true, strUserName, strPassword, false ,false);

                                         // Show splash screen here, because OnLogonWinClosed will change splash screen state to 'Hidden'
                                         ShowSplashScreen();
                                     }
                                     else
                                     {
                                         ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-SystemTray", "{0}", "The 1st time launch ITD but FAILED to load ITD Remote Monitoring Account cache file");
                                         ShowMainWindowInBackground();
                                         ShowSplashScreen();
                                     }
                                 }
                                 else
                                 {
                                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-SystemTray", "{0}", "The 1st time launch ITD but ITD was installed as No Dashboard mode");

                                     ((App)Application.Current).m_bAutoLogonITDForFirstTime = true;
                                     // Without a full install there is no dashboard, so the mode
                                     // switches to EndpointOnly, which also moves DashboardModeMgr
                                     // to Endpoint.
                                     SwitchTrayIconMode((long)eTrayIconMode.TrayIconMode_EndpointOnly);
                                     ShowMainWindowInBackground();
                                     ShowSplashScreen();
                                 }

                                 try
                                 {
                                     File.Delete(strCachePwdFilePath);
                                 }
                                 catch (Exception Ex)
                                 {
                                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Critical, "UI-SystemTray", "Delete ITD Remote Monitoring Account cache Exception: {0}", Ex.ToString());
                                 }
                                 // Every cache-file branch returns here, which skips the
                                 // About-dialog and window-state handling at the end of the
                                 // method.
                                 return;
                             }
                             else
                             {
                                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-SystemTray", "{0}", "The 1st time launch ITD but NO ITD Remote Monitoring Account cache file");

                                 // show ITD splash screen
                                 ShowMainWindowInBackground();
                                 ShowSplashScreen();
                                 return;
                             }
                         }
                         else
                         {
                             // With the splash already shown or skipped, a full install asks for
                             // credentials through the modeless logon dialog over a hidden main
                             // window, while other installs show the main window directly.
                             if (CommonUtility.IsFullInstallMode())
                             {
                                 ShowMainWindowInBackground();

                                 // don't care FirstLaunchHV page
                                 ShowWmiLogonWin(false, false, false);
                             }
                             else
                             {
                                 ShowMainWindow(null, null);
                                 WindowMain mainWindow = WindowMain.GetMainWindow();
                                 if ((mainWindow != null) && (mainWindow.IsMyComputerEnabled()))
                                 {
                                     // Registers a launch-type activation task keyed by the local
                                     // system UUID with the ITD activation manager. The same block
                                     // recurs in other branches, gated on the window's My Computer
                                     // tab being enabled, except in the auto-startup
                                     // cached-credential branch, which checks the mode's
                                     // local-management bits instead.
                                     DailyActivationTask newTask = new DailyActivationTask((ISBNHUUtility.GetLocalSystemUUID()).ToString(), REGTYPE.REGTYPE_LAUNCH, null);
                                     BaseActivationManager activationManager = MasterActivationManager.GetActivationManager("ITD");
                                     activationManager.RegisterTask(newTask);
                                 }
                             }
                         }
                     }
                     // ITD was installed with Dashboard
                     else if (IsDashboardWithoutCredential(m_lCurrentTrayIconMode))
                     {
                         ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "Launch ITD with Dashboard");
                         bool bCachedPwdFound = false;
                         // On automatic start-up, a credential cached for the current logon user
                         // is tried silently, from a file named after the user name passed through
                         // GetValidFilename. The outcome is stored in
                         // App.m_bWmiLogonCredentialCached, and success completes the logon
                         // without opening any window.
                         if (bAutoStartup)
                         {
                             String strUserName = null;
                             String strPassword = null;
                             String strFileName = CommonUtility.GetValidFilename(ISBNHUUtility.GetCurrentLogonUserName());
                             HVCrypto cryptoObj = new HVCrypto();
                             ((App)Application.Current).m_bWmiLogonCredentialCached = cryptoObj.GetProtectData(ref strUserName, ref strPassword, strFileName);
                             if (((App)Application.Current).m_bWmiLogonCredentialCached)
                             {
                                 OnLogonWinClosed(true, strUserName, strPassword, false, false);
                                 if (!IsLocalMgmtDisabled(m_lCurrentTrayIconMode))
                                 {
                                     DailyActivationTask newTask = new DailyActivationTask((ISBNHUUtility.GetLocalSystemUUID()).ToString(), REGTYPE.REGTYPE_LAUNCH, null);
                                     BaseActivationManager activationManager = MasterActivationManager.GetActivationManager("ITD");
                                     activationManager.RegisterTask(newTask);
                                 }
                                 bCachedPwdFound = true;
                             }
                         }

                         // With no usable cache, the first launch shows the splash over a hidden
                         // window. Later launches read the cache again, because the earlier
                         // attempt runs only on automatic start-up, and then either show the main
                         // window and complete the logon, or fall back to the logon dialog.
                         if (!bCachedPwdFound)
                         {
                             ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "Need to show splach screen: {0}", m_bShowSplashScreen.ToString());

                             // need to show splash screen
                             if (m_bShowSplashScreen)
                             {
                                 ShowMainWindowInBackground();
                                 ShowSplashScreen();
                                 return;
                             }
                             // show main window
                             else
                             {
                                 String strUserName = null;
                                 String strPassword = null;
                                 String strFileName = CommonUtility.GetValidFilename(ISBNHUUtility.GetCurrentLogonUserName());
                                 HVCrypto cryptoObj = new HVCrypto();
                                 ((App)Application.Current).m_bWmiLogonCredentialCached = cryptoObj.GetProtectData(ref strUserName, ref strPassword, strFileName);
                                 if (((App)Application.Current).m_bWmiLogonCredentialCached)
                                 {
                                     ShowMainWindow(strUserName, strPassword);
                                     OnLogonWinClosed(true, strUserName, strPassword, false, false);
                                     WindowMain mainWindow = WindowMain.GetMainWindow();
                                     if ((mainWindow != null) && (mainWindow.IsMyComputerEnabled()))
                                     {
                                         DailyActivationTask newTask = new DailyActivationTask((ISBNHUUtility.GetLocalSystemUUID()).ToString(), REGTYPE.REGTYPE_LAUNCH, null);
                                         BaseActivationManager activationManager = MasterActivationManager.GetActivationManager("ITD");
                                         activationManager.RegisterTask(newTask);
                                     }
                                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "Called interface OnLogonWinClosed at {0}", "Show main window with cached pwd");
                                 }
                                 else
                                 {
                                     // show ITD splash screen
                                     ShowMainWindowInBackground();

                                     ShowWmiLogonWin(false, false, false);
                                 }
                             }
                         }
                     }
                     // ITD was installed as Endpoint security only
                     else if (IsEndpoiont(m_lCurrentTrayIconMode))
                     {
                         ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "Launch ITD without Dashboard");

                         // Endpoint modes do nothing on automatic start-up or when local
                         // management is disabled, leaving only the tray icon until the user asks
                         // again.
                         if (!bAutoStartup)
                         {
                             if (!IsLocalMgmtDisabled(m_lCurrentTrayIconMode))
                             {
                                 if (m_bShowSplashScreen)
                                 {
                                     ShowMainWindowInBackground();
                                     ShowSplashScreen();
                                     return;
                                 }
                                 else
                                 {
                                     ShowMainWindow(null, null);
                                     WindowMain mainWindow = WindowMain.GetMainWindow();
                                     if ((mainWindow != null) && (mainWindow.IsMyComputerEnabled()))
                                     {
                                         DailyActivationTask newTask = new DailyActivationTask((ISBNHUUtility.GetLocalSystemUUID()).ToString(), REGTYPE.REGTYPE_LAUNCH, null);
                                         BaseActivationManager activationManager= MasterActivationManager.GetActivationManager("ITD");
                                         activationManager.RegisterTask(newTask);
                                     }
                                 }
                             }
                         }
                     }
                     // RPC client executea "ISBNetworkHealthUtility.exe -show" to ask ITD to show UI
                     else
                     {
                         // Any other GUI mode follows the same splash-or-show pattern as the
                         // endpoint path, without its start-up and local-management checks.
                         ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "Launch GUI by 4th mode");

                         if (m_bShowSplashScreen)
                         {
                             ShowMainWindowInBackground();
                             ShowSplashScreen();
                             return;
                         }
                         else
                         {
                             ShowMainWindow(null, null);
                             WindowMain mainWindow = WindowMain.GetMainWindow();
                             if ((mainWindow != null) && (mainWindow.IsMyComputerEnabled()))
                             {
                                 DailyActivationTask newTask = new DailyActivationTask((ISBNHUUtility.GetLocalSystemUUID()).ToString(), REGTYPE.REGTYPE_LAUNCH, null);
                                 BaseActivationManager activationManager = MasterActivationManager.GetActivationManager("ITD");
                                 activationManager.RegisterTask(newTask);
                             }
                         }
                     }


                     // if AboutDialog was opened,bring it up on top of mainwindow
                     if (m_AboutDlg != null)
                     {
                         // An open About dialog is closed and reopened, so that LaunchAboutDialog
                         // makes the current main window its owner.
                         CloseAboutDialog();
                         LaunchAboutDialog();
                     }

                     // save current main window state in case of activation failure
                     if (m_MainWindow != null)
                     {
                         // Saved here and again in CheckAMTProvisionPreConditionsOnUIThreadProc,
                         // which restores these values after its permission dialog.
                         m_eWindowState = m_MainWindow.WindowState;
                         m_dbWindowOpacity = m_MainWindow.Opacity;
                         m_bShowInTaskbar = m_MainWindow.ShowInTaskbar;
                     }
                 }
                 else
                 {
                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-SystemTrayIcon.cs", "{0}", "LaunchGUI() Error -- current UI mode is NOT support GUI");
                 }

             }
             catch (Exception Ex)
             {
                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Critical, "UI-SystemTrayIcon.cs", "LaunchGUI() exception: {0}", Ex.ToString());
             }
         }

         /// <summary>
         /// Keeps one logon dialog. In the modal form the dialog is owned by the main window, has
         /// no taskbar button, and the call blocks until it closes. In the modeless form it is
         /// topmost with its own taskbar button, and the call returns at once. An existing dialog
         /// is restored if minimized or activated if normal, while a maximized one is left alone.
         /// </summary>
         public void ShowWmiLogonWin(bool bModelDlg, bool bFirstLaunchHV, bool bCachedPwdChanged)
         {
             if (m_WmiLogonDlg == null)
             {
                 m_WmiLogonDlg = new DialogWmiLogOn(bFirstLaunchHV, bCachedPwdChanged);

                 m_WmiLogonDlg.ShowInTaskbar = !bModelDlg;
                 if (bModelDlg)
                 {
                     m_WmiLogonDlg.Owner = m_MainWindow;
                     m_WmiLogonDlg.ShowDialog();
                 }
                 else
                 {
                     m_WmiLogonDlg.Topmost = true;
                     m_WmiLogonDlg.Show();
                 }
             }
             else
             {
                 if (WindowState.Minimized == m_WmiLogonDlg.WindowState)
                     m_WmiLogonDlg.WindowState = WindowState.Normal;
                 else if (WindowState.Normal == m_WmiLogonDlg.WindowState)
                     m_WmiLogonDlg.Activate();
             }
         }

         /// <summary>
         /// Finishes a logon, whether it comes from the dialog or from a cached credential, and
         /// does nothing but the final reset unless bOKClicked. With an incorrect password the user
         /// is told and may re-enter it, which reopens the dialog and returns. Otherwise processing
         /// continues with the rejected credential but skips the refresh task and disables the
         /// remove-all button. Exceptions are swallowed, and every path that reaches the end clears
         /// m_WmiLogonDlg, so the next ShowWmiLogonWin builds a new dialog.
         /// </summary>
         public void OnLogonWinClosed(bool bOKClicked, String strUserName, String strPassword, bool bIncorrectPassword, bool bShowMainWindowFromHiddenMode)
         {
             try
             {
                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "In the begin of OnLogonWinClosed");
                 if (bOKClicked)
                 {
                     // show mesasge to re-enter password after clicking "Incorrect Password" hyperlink
                     if (bIncorrectPassword)
                     {
                         DialogGenericMsgBox2 dlg = new DialogGenericMsgBox2(WindowMain.GetMainWindow(), false,
                                                                                Properties.Resources.String_ProductName, String.Format(Properties.Resources.String_Dlg_WmiLogOn_PasswordVerifyFailure, Properties.Resources.String_ProductName), 
                                                                                (int)eDlgBoxFormat.Button_Style3 | (int)eDlgBoxFormat.MessageType_Error,
                                                                                DialogGenericMsgBox2.enumButtons.ReEnterPassword,
                                                                                false);
                         dlg.ShowDialog();

                         // The message box runs a nested loop, and if Exit was chosen meanwhile,
                         // nothing further is done.
                         if (m_bExitApp)
                         {
                             return;
                         }

                         if (DialogGenericMsgBox2.enumButtons.ReEnterPassword == dlg.m_ePressedButton)
                         {
                             bool bIsWindowShown = false;
                             if (m_MainWindow != null)
                             {
                                 bIsWindowShown = m_MainWindow.ShowInTaskbar;
                             }

                             // Cleared first, because ShowWmiLogonWin builds a new dialog only
                             // when the field is null. The new dialog is modal when the main
                             // window currently has a taskbar button.
                             m_WmiLogonDlg = null;

                             // show "First Launch" message at second time
                             ((App)Application.Current).GetTrayIcon().ShowWmiLogonWin(bIsWindowShown, false, false);

                             return;
                         }
                     }

                     //show main window from hidden mode
                     if (bShowMainWindowFromHiddenMode)
                     {
                         // Reveals the hidden main window and registers a launch activation task
                         // when My Computer is enabled.
                         ShowMainWindowFromHiddenMode();

                         WindowMain mainWindow = WindowMain.GetMainWindow();

                         if ((mainWindow != null) && (mainWindow.IsMyComputerEnabled()))
                         {
                             Guid uuidITDLocal = ISBNHUUtility.GetLocalSystemUUID();
                             DailyActivationTask newTask = new DailyActivationTask(uuidITDLocal.ToString(), REGTYPE.REGTYPE_LAUNCH, null);
                             BaseActivationManager activationManager = MasterActivationManager.GetActivationManager("ITD");
                             activationManager.RegisterTask(newTask);
                         }
                     }


                     // Update remote monitoring credential
                     UpdateRemoteMonitoringCredential(strUserName, strPassword);

                     // A refresh-type activation task is registered only for a credential not
                     // flagged as incorrect.
                     if (!bIncorrectPassword)
                     {
                         DailyActivationTask dlyTask = new DailyActivationTask((ISBNHUUtility.GetLocalSystemUUID()).ToString(), REGTYPE.REGTYPE_REFRESH, null);
                         BaseActivationManager actManager = MasterActivationManager.GetActivationManager("ITD");
                         actManager.RegisterTask(dlyTask);
                     }

                     // not activated yet: apply current settings and switch to dashboard mode
                     if (!IsActivated(m_lCurrentTrayIconMode) && !((App)Application.Current).m_bAutoLogonITDForFirstTime)
                     {
                         // On a manual first logon before activation, the settings page's Apply
                         // handler is invoked with null arguments, and the mode moves to
                         // EnabledDashboard; the first-time auto-logon path skips this. A null
                         // settings page throws here, and the outer catch ends the processing.
                         PageSettings pageSetting = PageSettings.GetSettingsPage();
                         pageSetting.ApplyButton_Click(null,null);
                         SwitchTrayIconMode((long)eTrayIconMode.TrayIconMode_EnabledDashboard);
                     }

                     // not query, show query
                     if (!IsGotQueryResult(m_lCurrentTrayIconMode))
                     {
                         // Any mode other than the six exact health, warning and unhealth
                         // dashboard values counts as having no query result, so the querying bits
                         // are set.
                         SwitchTrayIconMode((long)eTrayIconMode.TrayIconMode_DashboardQuerying);
                     }

                     if (IsDashboard(m_lCurrentTrayIconMode) && m_queryDiscoveryTimer == null)
                     {
                         // The discovery poll timer is created once, in dashboard modes only, and
                         // runs every two seconds until ExitMainApp stops it.
                         m_queryDiscoveryTimer = new DispatcherTimer();
                         m_queryDiscoveryTimer.Interval = TimeSpan.FromSeconds(2);
                         m_queryDiscoveryTimer.Tick += new EventHandler(m_queryDiscoveryTimer_Tick);
                         m_queryDiscoveryTimer.Start();
                     }


                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "Call PageMyComputer.GetMyComputerPage().OnLogonWinClosed()");
                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "Start A routine thread to check DC / AC state");

                     MobileSettings mobileSettings = new MobileSettings();
                     // Needs the exit-reminder setting. The App flag is cleared before the thread
                     // starts, so later logons skip this step while the flag stays false.
                     if (mobileSettings.ExitAppReminder && ((App)Application.Current).StartCheckDCACStateProperty)
                     {
                         ((App)Application.Current).StartCheckDCACStateProperty = false;

                         Thread thdCheckDCACState = new Thread(new ThreadStart(CheckDCACStateThreadProc));
                         thdCheckDCACState.Start();
                     }

                     // Disable "remove all events" button on console window when wmi logon credential is wrong
                     WindowMain mainWdw = WindowMain.GetMainWindow();
                     if (mainWdw != null)
                     {
                         mainWdw.buttonRemoveAllMessages.IsEnabled = !bIncorrectPassword;
                     }

                 }
             }
             catch
             {
             }

             m_WmiLogonDlg = null;
         }

         /// <summary>
         /// Stores the credential for the public properties and passes it to the compliance rule
         /// engine's Refresh; OnLogonWinClosed calls it after every accepted logon, including one
         /// flagged as an incorrect password.
         /// </summary>
         public void UpdateRemoteMonitoringCredential(String strUsername, String strPassword)
         {
             m_strUsername = strUsername;
             m_strPassword = strPassword;

             ComplianceRuleEngine _engine = ComplianceRuleEngine.GetEngine();
             _engine.Refresh(strUsername, strPassword);
         }

         /// <summary>
         /// Every two seconds, pending discoveries start the blink timer, and once the list empties
         /// the blink stops and the icon settles on the last compliance symbol. If no compliance
         /// level has arrived yet, m_lCurAddOnSymbol is 0, so that switch does nothing and the
         /// state of the last blink remains.
         /// </summary>
         private void m_queryDiscoveryTimer_Tick(object sender, EventArgs e)
         {
             ArrayList lPending = DiscoveryEngine.GetManager().GetPendingList();
             // new add-on found during querying
             if (lPending.Count > 0 && (!m_BlinkTrayIconTimer.IsEnabled))
             {
                 m_BlinkTrayIconTimer.Start();
             }

             if ((lPending.Count <= 0) && (m_BlinkTrayIconTimer.IsEnabled))
             {
                 m_BlinkTrayIconTimer.Stop();
                 SwitchTrayIconMode(m_lCurAddOnSymbol);
             }
         }

         /// <summary>
         /// Alternates once per second: when the querying bits are present the icon switches to the
         /// compliance symbol, otherwise back to querying. Both sit in the same exclusive group of
         /// SwitchTrayIconMode, so each switch replaces the other.
         /// </summary>
         private void m_BlinkTrayIconTimer_Tick(object sender, EventArgs e)
         {
             if (HasTargetMode(m_lCurrentTrayIconMode, (long)eTrayIconMode.TrayIconMode_DashboardQuerying))
             {
                 SwitchTrayIconMode(m_lCurAddOnSymbol);
             }
             else
             {
                 SwitchTrayIconMode((long)eTrayIconMode.TrayIconMode_DashboardQuerying);
             }
         }

         #endregion

         #region AMT Provsion function
         /// <summary>
         /// Runs on the UI thread and asks the user whether to start AMT provisioning. A hidden
         /// main window is created if none is loaded, because the question dialog takes the main
         /// window as its owner. The window's state, opacity and taskbar setting are saved, the
         /// window is brought forward for the modal dialog, and the saved values are put back
         /// afterwards. OK minimizes the window and launches the provisioning wizard with the
         /// launched-by-ITD parameter, while Cancel and Remind Later restore the saved state. The
         /// pressed button's name is stored in the UI setting either way.
         /// </summary>
         public void CheckAMTProvisionPreConditionsOnUIThreadProc(String strAmtVersion)
         {
             try
             {
                 if (!GetMainWindowLoaded())
                 {
                     ShowMainWindowInBackground();
                 }

                 if (m_MainWindow == null)
                 {
                     Thread.Sleep(50);
                 }

                 // save current main window state in case of activation failure
                 m_eWindowState = m_MainWindow.WindowState;
                 m_dbWindowOpacity = m_MainWindow.Opacity;
                 m_bShowInTaskbar = m_MainWindow.ShowInTaskbar;

                 DialogGenericAskPermission dlg = new DialogGenericAskPermission(m_MainWindow, false, 
                                                                                    Properties.Resources.String_ProductName, String.Format(Properties.Resources.String_Dlg_ProvisionAmt_MainMsg, AMTCommonUtility.GetOfficialLocalAmtName(false)),
                                                                                    (int)eDlgBoxFormat.Button_Style2 | (int)eDlgBoxFormat.MessageType_Information,
                                                                                    DialogGenericAskPermission.enumButtons.OK);

                 if (!m_MainWindow.ShowInTaskbar)
                 {
                     m_MainWindow.ShowInTaskbar = true;
                 }

                 // Minimized at zero opacity is the state ShowMainWindowInBackground leaves; such
                 // a window is set to Normal, while a visibly minimized window is only activated.
                 if (m_MainWindow.WindowState == WindowState.Minimized)
                 {
                     if (0 == m_MainWindow.Opacity)
                         m_MainWindow.WindowState = WindowState.Normal;
                     else
                         m_MainWindow.Activate();
                 }
                 else
                 {
                     m_MainWindow.Activate();
                 }

                 dlg.ShowDialog();

                 switch(dlg.m_ePressedButton)
                 {
                     case DialogGenericAskPermission.enumButtons.OK:
                         m_MainWindow.WindowState = WindowState.Minimized;

                         String strParameter = MelsaVex.Helper.Constant.ITDConfigurationToolConstants.LaunchedByITDParam;
                         CommonUtility.LanuchAmtProvWizard(strParameter);
                         break;
                     case DialogGenericAskPermission.enumButtons.Cancel:
                     case DialogGenericAskPermission.enumButtons.RemindLater:
                         m_MainWindow.WindowState = m_eWindowState;
                         break;
                 }

                 // Opacity and the taskbar flag are put back after the dialog, so a hidden window
                 // turns invisible again even if it was set to Normal above.
                 m_MainWindow.Opacity = m_dbWindowOpacity;
                 m_MainWindow.ShowInTaskbar = m_bShowInTaskbar;

                 // Save provision permission to registry
                 UISetting uiSetting = new UISetting();
                 uiSetting.ProvisionAmtPermissioin = dlg.m_ePressedButton.ToString();
             }
             catch (Exception Ex)
             {
                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Critical, "UI-SystemTray", "CheckAMTProvisionPreConditionsOnUIThreadProc exception {0}", Ex.ToString());
             }
         }
         #endregion

        #region DCAC State Check area
         /// <summary>
         /// Worker loop started once by OnLogonWinClosed. On each pass, when the machine is on DC
         /// power it posts the DC-detected dialog to the UI thread, then blocks on the pause event
         /// until the dialog has been answered.
         /// </summary>
         private void CheckDCACStateThreadProc()
         {
             ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "CheckDCACStateThread start");

             while (m_bCheckDCACState)
             {
                 if (SystemPowerState.DC == ISBNHUSystemStateUtility.PowerState)
                 {
                     CheckDCACStateOnUIThread checkDCACStateOnUIThread = new CheckDCACStateOnUIThread(CheckDCACStateOnUIThreadProc);
                     this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, checkDCACStateOnUIThread);

                     m_PauseCheckDCACStateEvent.WaitOne();
                 }

                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "CheckDCACStateThread -- Wait for m_ExitCheckDCACStateEvent, time out is: {0}", m_nCheckDCACStateInterval.ToString());

                 // Waits up to m_nCheckDCACStateInterval ms (60000), or until ExitMainApp or a
                 // nonzero dialog answer signals the exit event, then tests the flag again. If the
                 // user answers 0 each time, the dialog returns about once a minute while on DC
                 // power.
                 m_ExitCheckDCACStateEvent.WaitOne(m_nCheckDCACStateInterval, false);

                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "CheckDCACStateThread -- m_ExitCheckDCACStateEvent signaled");
             }

             ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "CheckDCACStateThread exit");
         }

         /// <summary>
         /// Shown modally on the UI thread. A result of 0 only releases the worker to keep polling;
         /// any other result clears the flag and releases both waits so the worker leaves its loop.
         /// </summary>
         private void CheckDCACStateOnUIThreadProc()
         {
             DialogDCDetected dlgDCDetected = new DialogDCDetected();
             dlgDCDetected.ShowDialog();
             
             if (0 == (int)dlgDCDetected.RetValueProperty)
             {
                 m_PauseCheckDCACStateEvent.Set();
             }
             else
             {
                 m_bCheckDCACState = false;
                 m_PauseCheckDCACStateEvent.Set();
                 m_ExitCheckDCACStateEvent.Set();
             }
         }
        #endregion

        #region Private function
         /// <summary>
         /// Clears m_bShowSplashScreen before showing, so every later LaunchGUI takes the
         /// non-splash branches. The splash window is constructed with LaunchGUI as its next job.
         /// </summary>
         private void ShowSplashScreen()
         {
             ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "Show splash screen");

             m_bShowSplashScreen = false;
             WindowSplash wndSplash = new WindowSplash(WindowSplash.enumNextJob.LaunchGUI);
             wndSplash.Show();
         }
         /// <summary>
         /// Creates the visible, topmost main window when none exists and SetMainWindowLoaded
         /// grants the slot, taking its tabs and start tab from GetMainWindowAccessRight. If
         /// another caller holds the slot, nothing happens. An existing window is revealed through
         /// ShowMainWindowFromHiddenMode.
         /// </summary>
         private void ShowMainWindow(String strUserName, String strPassword)
         {
             ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "---------- start ShowMainWindow");
             if (m_MainWindow == null)
             {
                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "ShowMainWindow: {0}", "---------- m_MainWindow is null");

                 if (SetMainWindowLoaded())
                 {
                     bool bMyNetwork = true;
                     bool bMyComputer = true;
                     bool bSettings = true;
                     int nDefaultTabIndex = 0;

                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "---------- start GetMainWindowAccessRight");
                     GetMainWindowAccessRight(ref bMyNetwork, ref bMyComputer, ref bSettings, ref nDefaultTabIndex);

                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "---------- start new MainWindow instance");
                     m_MainWindow = new WindowMain(bMyNetwork, bMyComputer, bSettings, nDefaultTabIndex);
                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "---------- end new MainWindow instance");

                     m_MainWindow.Topmost = true;

                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "---------- start show MainWindow");
                     m_MainWindow.Show();

                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "---------- end (null == m_MainWindow)");
                 }
             }
             else
             {
                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "ShowMainWindow: {0}", "---------- ShowMainWindowFromHiddenMode");
                 ShowMainWindowFromHiddenMode();
             }
         }

         /// <summary>
         /// Falls back to LaunchGUI when no window exists. A window hidden at opacity 0 is made
         /// opaque and given a taskbar button, a minimized one is restored to Normal and a normal
         /// one is activated; a maximized window is left unchanged.
         /// </summary>
         private void ShowMainWindowFromHiddenMode()
         {
             if (m_MainWindow == null)
             {
                 LaunchGUI();
                 return;
             }

             if (0 == m_MainWindow.Opacity)
             {
                 m_MainWindow.Opacity = 1;
                 m_MainWindow.ShowInTaskbar = true;
             }

             if (m_MainWindow.WindowState == WindowState.Minimized)
             {
                 m_MainWindow.WindowState = WindowState.Normal;
                 m_MainWindow.ShowInTaskbar = true;
             }
             else if(m_MainWindow.WindowState == WindowState.Normal)
             {
                 m_MainWindow.Activate();
             }
         }

         /// <summary>
         /// Creates the main window invisibly: opacity 0, no taskbar button, shown and then
         /// minimized. Makes up to two attempts (i is 1, then 2), and after an exception releases
         /// the loaded flag and sleeps the calling thread for one second before retrying. If a
         /// window already exists or another caller holds the flag, both iterations do nothing.
         /// </summary>
         private void ShowMainWindowInBackground()
         {
             ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "---------- start ShowMainWindowInBackground");
             for (int i = 1;i<3;i++)
             {
                 try
                 {
                     if ((null == m_MainWindow) && (SetMainWindowLoaded()))
                     {
                         ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "ShowMainWindowInBackground: {0}", "---------- if ((null == m_MainWindow) && (SetMainWindowLoaded())) = true");
                                bool bMyNetwork = true;
                                bool bMyComputer = true;
                                bool bSettings = true;
                                int nDefaultTabIndex = 0;

                                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "---------- start GetMainWindowAccessRight");
                                GetMainWindowAccessRight(ref bMyNetwork, ref bMyComputer, ref bSettings, ref nDefaultTabIndex);

                                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "---------- start new MainWindow instance");
                                m_MainWindow = new WindowMain(bMyNetwork, bMyComputer, bSettings, nDefaultTabIndex);
                                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "---------- end new MainWindow instance");

                                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "---------- start show MainWindow");
                                m_MainWindow.Opacity = 0;
                                m_MainWindow.ShowInTaskbar = false;
                                m_MainWindow.Show();
                         // focus issue: hide main window but show the other dialog box
                                m_MainWindow.WindowState = WindowState.Minimized;
                 
                                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "{0}", "---------- end (null == m_MainWindow)");

                         break;
                     }
                 }
                 catch (Exception Ex)
                 {
                     ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Critical, "UI-SystemTray", "ShowMainWindowInBackground Exception: {0}", Ex.Message);
                     ResetMainWindowLoaded();
                     Thread.Sleep(1000);
                 }

             }
         }

         /// <summary>
         /// When activated, My Network is allowed only in dashboard modes, My Computer unless local
         /// management is disabled, and Settings only for the owner. When not activated, My Network
         /// follows the install type and the other two are allowed.
         /// </summary>
         private void GetMainWindowAccessRight(ref bool bMyNetwork, ref bool bMyComputer, ref bool bSettings, ref int nDefaultTabIndex)
         {
             if (IsActivated(m_lCurrentTrayIconMode))
             {
                 bMyNetwork = IsDashboard(m_lCurrentTrayIconMode);
                 bMyComputer = !IsLocalMgmtDisabled(m_lCurrentTrayIconMode);
                 bSettings = UserPrivilegeMgr.GetUserPrivilegeMgr().IsSBOwner();
             }
             else
             {
                 bMyNetwork = CommonUtility.IsFullInstallMode();
                 bMyComputer = true;
                 bSettings = true;
             }

             nDefaultTabIndex = GetDefaultPageIndex(bMyNetwork, bMyComputer, bSettings);
         }
         
         /// <summary>
         /// True when every bit of the target is set. For example, current 0b0110 matches target
         /// 0b0100 but not 0b0101, and a target of 0 always matches.
         /// </summary>
         private bool HasTargetMode(long lCurrentMode, long lTargetMode)
         {
             return (lCurrentMode & lTargetMode) == lTargetMode;
         }

         /// <summary>
         /// Replaces the bits under the mask with the new value's bits under the same mask and
         /// keeps the rest; bits of the new value outside the mask are dropped. For example,
         /// current 0b1101, mask 0b0011 and new 0b0010: clearing gives 0b1100, and OR-ing gives
         /// 0b1110.
         /// </summary>
         private long UpdateTrayIconMode(long lCurrentTrayIconMode, long lNewModeElements, long lNewModeMask)
         {
             lCurrentTrayIconMode &= ~(lNewModeMask);
             lCurrentTrayIconMode |= (lNewModeElements & lNewModeMask);

             return lCurrentTrayIconMode;
         }

         /// <summary>
         /// These three checks compare exact values, so a composite mode that merely contains these
         /// bits does not match.
         /// </summary>
         public bool IsNonAdminGroupUserMode(long lTrayIconMode)
         {
             return (long)eTrayIconMode.TrayIconMode_NonAdminUser == lTrayIconMode;
         }

         public bool IsDisabledEndpointMode(long lTrayIconMode)
         {
             return (long)eTrayIconMode.TrayIconMode_DisabledEndpoint == lTrayIconMode;
         }

         public bool IsSecondAdminGroupUserMode(long lTrayIconMode)
         {
             return (long)eTrayIconMode.TrayIconMode_NonITDOwnerSecondAdminGroupUser == lTrayIconMode;
         }

         /// <summary>
         /// A GUI is refused only for three exact values: DisabledEndpoint, NonAdminUser and
         /// NonITDOwnerSecondAdminGroupUser. Every other value, including 0, counts as GUI-capable.
         /// </summary>
         private bool IsSupportGUIMode(long lTrayIconMode)
         {
             return lTrayIconMode != (long)eTrayIconMode.TrayIconMode_DisabledEndpoint
                    && lTrayIconMode != (long)eTrayIconMode.TrayIconMode_NonAdminUser
                    && lTrayIconMode != (long)eTrayIconMode.TrayIconMode_NonITDOwnerSecondAdminGroupUser;
         }

         /// <summary>
         /// Only the exact NonActivated value counts as not activated; 0 and composite modes count
         /// as activated.
         /// </summary>
         private bool IsActivated(long lTrayIconMode)
         {
             return lTrayIconMode != (long)eTrayIconMode.TrayIconMode_NonActivated;
         }

         public bool IsActivated()
         {
             return IsActivated(m_lCurrentTrayIconMode);
         }

         private bool IsEndpoiont(long lTrayIconMode)
         {
             return HasTargetMode(lTrayIconMode, (long)eTrayIconMode.TrayIconMode_Endpoint);
         }

         public bool IsDashboard()
         {
             return IsDashboard(m_lCurrentTrayIconMode);
         }

         private bool IsDashboard(long lTrayIconMode)
         {
             return HasTargetMode(lTrayIconMode, (long)eTrayIconMode.TrayIconMode_Dashboard);
         }

         /// <summary>
         /// Requires both the Dashboard bits and the WithoutCredential bits.
         /// </summary>
         private bool IsDashboardWithoutCredential(long lTrayIconMode)
         {
             return HasTargetMode(lTrayIconMode, (long)(eTrayIconMode.TrayIconMode_Dashboard | eTrayIconMode.TrayIconMode_DashboardWithoutCredential));
         }

         private bool IsLocalMgmtDisabled(long lTrayIconMode)
         {
             return HasTargetMode(lTrayIconMode, (long)eTrayIconMode.TrayIconMode_DisabledLocalMgmt);
         }

         /// <summary>
         /// True only for six exact values: the enabled and disabled dashboard health, warning and
         /// unhealth modes.
         /// </summary>
         private bool IsGotQueryResult(long lTrayIconMode)
         {
             return ((long)eTrayIconMode.TrayIconMode_DisabledDashboardHealth == lTrayIconMode) ||
                    ((long)eTrayIconMode.TrayIconMode_DisabledDashboardUnHealth == lTrayIconMode) ||
                    ((long)eTrayIconMode.TrayIconMode_DisabledDashboardWarning == lTrayIconMode) ||
                    ((long)eTrayIconMode.TrayIconMode_EnabledDashboardHealth == lTrayIconMode) ||
                    ((long)eTrayIconMode.TrayIconMode_EnabledDashboardUnHealth == lTrayIconMode) ||
                    ((long)eTrayIconMode.TrayIconMode_EnabledDashboardWarning == lTrayIconMode);
         }

         /// <summary>
         /// Index of the first allowed tab in the order My Network (0), My Computer (1), Settings
         /// (2); with none allowed it stays 0.
         /// </summary>
         private int GetDefaultPageIndex(bool bMyNetwork, bool bMyComputer, bool bSettings)
         {
             int nDefaultTabIndex = 0;
             if (bMyNetwork)
                 nDefaultTabIndex = 0;
             else if (bMyComputer)
                 nDefaultTabIndex = 1;
             else if (bSettings)
                 nDefaultTabIndex = 2;

             return nDefaultTabIndex;
         }

         /// <summary>
         /// Test-and-set under m_objMainWinodwLocker: only the caller that flips the flag from
         /// false gets true, so two concurrent creators cannot both build a WindowMain. The flag
         /// stays set until ResetMainWindowLoaded or OnMainWindowClosed clears it.
         /// </summary>
         private bool SetMainWindowLoaded()
         {
             bool bRet = false;
             lock (m_objMainWinodwLocker)
             {
                 ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-SystemTray", "SetMainWindowLoaded: m_bMainWindowLoaded -- {0}", m_bMainWindowLoaded.ToString());

                 if (!m_bMainWindowLoaded)
                 {
                     m_bMainWindowLoaded = true;
                     bRet = true;
                 }
             }

             return bRet;
         }

         private void ResetMainWindowLoaded()
         {
             lock (m_objMainWinodwLocker)
             {
                 m_bMainWindowLoaded = false;
             }
         }

         /// <summary>
         /// Read under the same lock. It is true from the moment a creator claims the slot, which
         /// can be before m_MainWindow is assigned.
         /// </summary>
         private bool GetMainWindowLoaded()
         {
             bool bLoaded = false;
             lock(m_objMainWinodwLocker)
             {
                 bLoaded = m_bMainWindowLoaded;
             }

             return bLoaded;
         }
        #endregion

        #region Import DLL
        /// <summary>
        /// Check if current user is in Administrator group
        /// </summary>
        /// <returns> 0: error, others refer to HVCUBasedHelper::enmHVCUPrivilege </returns>
        [DllImport("ISBNHUCppHelper.dll")]
        public static extern Int32 IsCurrentUserInAdminGroup();
        #endregion

         #region Field Area

        /// <summary>
        /// Loop condition of the DC/AC worker; cleared by ExitMainApp or by a nonzero dialog
        /// answer.
        /// </summary>
        private bool m_bCheckDCACState = true;
        private int m_nCheckDCACStateInterval = 60000;  // 1 minute;
        /// <summary>
        /// Auto-reset events: the exit event cuts short the worker's minute-long wait, and the
        /// pause event releases the worker once the DC dialog has been answered.
        /// </summary>
        private AutoResetEvent m_ExitCheckDCACStateEvent = new AutoResetEvent(false);
        private AutoResetEvent m_PauseCheckDCACStateEvent = new AutoResetEvent(false);

        /// <summary>
        /// Serialises SwitchTrayIconMode.
        /// </summary>
        private object m_objSwitchIconObj = new object();

        /// <summary>
        /// Per-mode icon caches, filled lazily by ShowTrayIcon; a null entry means the file has not
        /// been found yet.
        /// </summary>
        private System.Drawing.Icon m_IconNonAdminUser;
        private System.Drawing.Icon m_IconNonActivated;
        private System.Drawing.Icon m_IconEnabledEndpoint;
        private System.Drawing.Icon m_IconEnabledDashboard;
        private System.Drawing.Icon m_IconEnabledDashboardQuering;
        private System.Drawing.Icon m_IconEnabledDashboardHealth;
        private System.Drawing.Icon m_IconEnabledDashboardWarning;
        private System.Drawing.Icon m_IconEnabledDashboardUnhealth;
        private System.Drawing.Icon m_IconDisabledEndpoint;
        private System.Drawing.Icon m_IconDisabledDashboard;
        private System.Drawing.Icon m_IconDisabledDashboardQuering;
        private System.Drawing.Icon m_IconDisabledDashboardHealth;
        private System.Drawing.Icon m_IconDisabledDashboardWarning;
        private System.Drawing.Icon m_IconDisabledDashboardUnhealth;

        private MenuItem m_openMenu;
        private MenuItem m_changeLogonMenu;
        private ContextMenu m_TrayIconContextMenu;

        private System.Windows.Forms.NotifyIcon m_NotifyIcon;

        /// <summary>
        /// Bit set of the current tray mode. 0 means no mode has been applied yet, which
        /// SwitchTrayIconMode treats as adopting the request as given.
        /// </summary>
        private long m_lCurrentTrayIconMode = 0;
        private DispatcherTimer m_ServiceMonitorTimer = null;
        private DispatcherTimer m_BlinkTrayIconTimer = null;

        private Queue m_BalloonQueue = null;
        private DispatcherTimer m_ShowBalloonTimer = null;

        /// <summary>
        /// Paired with m_bMainWindowLoaded, which a creator sets before assigning this field; both
        /// are cleared by OnMainWindowClosed.
        /// </summary>
        private WindowMain m_MainWindow = null;
        private DialogWmiLogOn m_WmiLogonDlg = null;
        private DialogAbout m_AboutDlg = null;
        private bool m_bComplianceRuleLevelChangeEventRegistered = false;
        private bool m_bMessageBoxOpened = false; // used to prevent opening more than one messagebox
        /// <summary>
        /// Set by exitMenu_Click; makes LaunchGUI return at once and stops OnLogonWinClosed after
        /// its message box.
        /// </summary>
        private bool m_bExitApp = false;

        /// <summary>
        /// Last dashboard symbol derived from a compliance level; 0 until the first level arrives.
        /// </summary>
        private long m_lCurAddOnSymbol = 0;
        private DispatcherTimer m_queryDiscoveryTimer = null;

        // Obj used to hide/show main window
        private double m_dbWindowOpacity = 1;
        /// <summary>
        /// Together with m_eWindowState, a snapshot of the main window's appearance taken by
        /// LaunchGUI and by the AMT provisioning prompt, which restores it after its dialog.
        /// </summary>
        private bool m_bShowInTaskbar = true;

        // Used to record main window state in case of activation fialure
        private WindowState m_eWindowState = WindowState.Minimized;

        /// <summary>
        /// Guards m_bMainWindowLoaded.
        /// </summary>
        private object m_objMainWinodwLocker = new object();
        private bool m_bMainWindowLoaded = false;

        /// <summary>
        /// Balloon display time passed to ShowBalloonTip, in milliseconds.
        /// </summary>
        private static int m_nMaxTimeout = 30000;
        /// <summary>
        /// Units differ: the service interval is in seconds, while the blink and balloon intervals
        /// are in milliseconds, matching the TimeSpan factory used for each in the constructor.
        /// </summary>
        private static int m_nServiceMonitorInterval = 60;  // 60s
        private static int m_nBlinkTrayIconInterval = 1000; // 1s
        private static int m_ShowBalloonInterval = 2000;    // 2s
        #endregion

        #region MenuItem Event Handler
        /// <summary>
        /// Delegate types for Dispatcher.BeginInvoke; each signature must match the posted method
        /// and the argument list passed to BeginInvoke.
        /// </summary>
        private delegate void AutoUpdateNotificationEventOnUIThread(AutoUpdateInfo autoUpdateInfo);
        private delegate void CheckDCACStateOnUIThread();
        private delegate void LaunchGUIOnUIDelegate();
        private delegate void RPCSinkerHandler_ShowMainUIOnUIDelegate();
        #endregion

    }
}
