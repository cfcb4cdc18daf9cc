/*
 * Runs a WPF settings page: it reads user-privilege, local-management, discovery-subnet, IMS
 * monitoring, security-rule and disk-space settings from helper objects into a data source that
 * serves as the DataContext, tracks user edits with one change flag per group, and writes back
 * only the changed groups when Apply runs. The change flags, the three IP-segment validity flags
 * and the text/caret snapshot fields are shared by the event handlers and together decide whether
 * Apply is enabled. A worker thread started by the constructor checks service and AMT
 * password-protection status every five seconds and hands UI updates to the dispatcher. Turning
 * local management off or back on also starts a worker thread that retries disabling or
 * re-enabling the SHM policy. OnITDExit signals all of these threads to stop.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.CodeDom.Compiler;
using ISBNetworkHealthUtility;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Helper.DataObject;
using MelsaVex.Provider.ActivationHelper;
using ISBNetworkHealthUtility.Configuration;
using MelsaVex.Helper.Setting;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.Constant;
using System.ServiceProcess;
using MelsaVex.Helper.Utility;
using System.Threading;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Interaction logic for PageSettings.xaml
    /// </summary>
    public partial class PageSettings : Page
    {
        /// <summary>
        /// Callers set this before the page is shown. Loaded then scrolls down by the height of the
        /// application-preferences expander, and Unloaded sets it back to false, so the scroll
        /// happens for one visit only.
        /// </summary>
        public bool IsFromNetworkMonitoringPreferencesProperty 
        {
            get { return m_bFromNetworkMonitoringPreferences; }
            set { m_bFromNetworkMonitoringPreferences = value; }
        }

        public PageSettings()
        {
            // Only the first page constructed is stored as the static instance that
            // GetSettingsPage returns; later instances are built normally but are not reachable
            // through it.
            if (m_Instance == null)
            {
                m_Instance = this;
            }

            m_ComlianceRuleEngine = ComplianceRuleEngine.GetEngine();
            m_SettingHelper = new HVPrivilegeSetting();
            m_UISettingHelper = new UISetting();
            m_DiscoveryScopeHelper = new DiscoveryScopeSettings();
            m_SettingsDataSource = new SettingsDataSource();
			
            InitializeComponent();

            ConfigUserPrivilegeText.Text = String.Format(Properties.Resources.String_SP_UserPrivilege_ConfigureOtherUser, Properties.Resources.String_ProductName);
            AccessToBothText.Text = Properties.Resources.String_SP_UserPrivilege_AccessToBoth;
            NonAdminUserPrivilegeText.Text = String.Format(Properties.Resources.String_SP_UserPrivilege_NonAdminUser, Properties.Resources.String_ProductName);

            // The non-admin network privilege can be toggled only in full install mode;
            // LoadSettings reads that value only in that mode and leaves it unchanged otherwise.
            NonAdminMyNetworkPrivilegeCheckBox.IsEnabled = CommonUtility.IsFullInstallMode();

            ChangePasswordDes.Text = String.Format(Properties.Resources.String_SP_ChangePasswordDes, Properties.Resources.String_ProductName);

            DisableLocalCfgCheckBox.Content = String.Format(Properties.Resources.String_SP_DisableLocalMgmtDes, Properties.Resources.String_ProductName, Properties.Resources.String_ProductName);

            MonitorBackupRestoreCheckBox.Content = String.Format(Properties.Resources.String_SP_BackupRestoreContent, Properties.Resources.String_ProductName);

            HDFreeSpaceThresholdDes.Text = String.Format(Properties.Resources.String_SP_HDFresSpaceThresholdDes, Properties.Resources.String_ProductName);

            SHMBasicTitle.Text = Properties.Resources.String_SP_SHMBasicSettingsTitle;

            // Outside full install mode the network-monitoring section is collapsed and disabled,
            // in line with the other full-install-only branches in LoadSettings and
            // ApplyButton_Click.
            if (!CommonUtility.IsFullInstallMode())
            {
                NetworkMonitoringExpander.IsExpanded = false;
                NetworkMonitoringExpander.IsEnabled = false;
            }

            DataContext = m_SettingsDataSource;
            Loaded += new RoutedEventHandler(PageSettings_Loaded);
            Unloaded += new RoutedEventHandler(PageSettings_Unloaded);

            // The status thread runs for the whole life of the page, not only while the page is
            // visible. Loaded and Unloaded toggle only the flag that gates its password-protection
            // check.
            StartCheckAmtStatusThread();
            try
            {
                // On a first automatic logon the defaults are saved at once. This runs before
                // Loaded, so no change handlers are attached yet, and ApplyButton_Click finds
                // IsPrivilegeActived false and marks every group as changed. Exceptions are only
                // logged, so construction still completes.
                if (((App)Application.Current).m_bAutoLogonITDForFirstTime)
                {
                    ApplyButton_Click(null, null);
                }
            }
            catch (System.Exception exception)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-PageSettings.xaml.cs", "Apply default settings Exception: {0}", exception.Message);
            }
        }

        public static PageSettings GetSettingsPage()
        {
            // Returns null until a page has been constructed.
            return m_Instance;
        }

        public void OnITDExit()
        {
            // Each call only sets a stop flag and signals an event; each thread exits at its next
            // check of its flag, and this method does not wait for that.
            StopEnableSHMPolicyThread();
            StopDisableSHMPolicyThread();
            StopCheckAmtStatusThread();
        }

        private void PageSettings_Unloaded(object sender, RoutedEventArgs e)
        {
            // Cleared here so that a later ordinary visit does not repeat the scroll done in
            // PageSettings_Loaded.
            IsFromNetworkMonitoringPreferencesProperty = false;
            OnLeavingSettingPage();
        }

        /// <summary>
        /// Returns the button the user pressed, or Unknown when the settings tab is disabled, when
        /// Apply is off or nothing was edited, or when the dialog closes without a choice. Apply
        /// stays enabled only while a valid change is pending, so both checks must hold before the
        /// save prompt appears. While the tab is enabled, the AMT status refresh is paused whatever
        /// the user chose.
        /// </summary>
        public DialogGenericMsgBox2.enumButtons OnLeavingSettingPage()
        {
            DialogGenericMsgBox2.enumButtons result = DialogGenericMsgBox2.enumButtons.Unknown;
            if (WindowMain.GetMainWindow().tabItemSettings.IsEnabled == true)
            {
                if (ApplyButton.IsEnabled == true && m_bSettingsChanged == true)
                {
                    DialogGenericMsgBox2 dialog = new DialogGenericMsgBox2(WindowMain.GetMainWindow(),
                                                                         false, Properties.Resources.String_ProductName, Properties.Resources.String_SP_ReminderDlgText + "\n\n" + Properties.Resources.String_Dlg_NotSaveSetting_Options,
                                                                         44,
                                                                         DialogGenericMsgBox2.enumButtons.ContinueSetting,
                                                                         false);
                    if (dialog.ShowDialog() == true)
                    {
                        switch (result = dialog.m_ePressedButton)
                        {
                            case DialogGenericMsgBox2.enumButtons.Yes:
                                // When the pending change turns local management off and the tab
                                // control's selected index is 1, the view is switched back to the
                                // settings page before applying. Applying this change disables
                                // tabItemMyComputer.
                                if (m_bDisableLocalConfigChanged == true &&
                                    m_SettingsDataSource.DisableLocalConfigProperty == true &&
                                    WindowMain.GetMainWindow().tabControl1.SelectedIndex == 1)
                                {
                                    WindowMain.GetMainWindow().SwtichToPage(WindowMain.enumITDPages.Settings);
                                }
                                ApplyButton_Click(null, null);
                                break;
                            case DialogGenericMsgBox2.enumButtons.No:
                                // Discarding reloads every value from the helpers and disables
                                // Apply. The per-group change flags are not cleared by
                                // LoadSettings.
                                LoadSettings();
                                break;
                            case DialogGenericMsgBox2.enumButtons.ContinueSetting:
                                WindowMain.GetMainWindow().SwtichToPage(WindowMain.enumITDPages.Settings);
                                break;
                            default:
                                break;  // if close by X button, return to work flow
                        }
                    }
                }

                PauseRefreshSettingsPage();
            }

            return result;
        }

        private void PageSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // On first load the settings are read before the handlers are attached, so filling the
            // controls does not set any change flag. Apply starts enabled when privilege settings
            // have never been activated, which lets the user save the defaults. Export is enabled
            // only after activation, which overrides the true value LoadSettings sets.
            if (m_bInitialized == false)
            {
                LoadSettings();
                AttachEventHandler();
                UpdateInputValid(!m_SettingHelper.IsPrivilegeActived);
                ExportButton.IsEnabled = m_SettingHelper.IsPrivilegeActived;
                m_bInitialized = true;
                try
                {
                    // ActualWidth comes from layout, which has run by the time Loaded fires. Any
                    // failure while matching the widths is ignored.
                    ArrayList arrayControls = new ArrayList();
                    arrayControls.Add(ChangeWmiPasswordButton);
                    arrayControls.Add(AmtRetrievePwdButton);
                    AdjustButtonLayout(arrayControls);
                }
                catch
                {
                }
            }

            if (IsFromNetworkMonitoringPreferencesProperty == true)
            {
                // Scrolls past the application-preferences expander so that the section below it
                // is shown first.
                SettingsScrollViewer.ScrollToVerticalOffset(AppPreferencesExpander.ActualHeight);
            }

            // Stores the current protection state as the baseline that the status thread compares
            // against, then lets that thread resume its checks.
            m_bIsAmtAdminPwdProtected = AmtProvHelper.AmtGeneralHelper.IsAdminpasswordProtected();
            RetrieveAmtPwdPanel.IsEnabled = m_bIsAmtAdminPwdProtected;

            WakeupRefreshSettingsPage();
        }

        /// <summary>
        /// Gives every button in the list the largest ActualWidth found; for example, widths 90 and
        /// 120 both become 120. An empty list leaves maxWidth at 0 and changes nothing. Any element
        /// that is not a Button makes the foreach cast throw.
        /// </summary>
        private void AdjustButtonLayout(ArrayList btnList)
        {
            double maxWidth = 0;
            foreach (Button btn in btnList)
            {
                if (maxWidth < btn.ActualWidth)
                {
                    maxWidth = btn.ActualWidth;
                }
            }

            foreach (Button btn in btnList)
            {
                btn.Width = maxWidth;
            }
        }

        /// <summary>
        /// Loops every five seconds until m_bExitCheckAmtStatusThread is set. It refreshes HECI
        /// data on a counter-driven schedule while the service is stopped and reports changes in
        /// AMT admin-password protection to the UI thread. Exceptions from each check are logged,
        /// and the loop continues.
        /// </summary>
        private void CheckAmtStatusThreadProc()
        {
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-PageSettings.xaml.cs", "{0}", "Thread Started -- CheckAmtStatusThreadProc");
            // Counts loop passes from 1 to 60 to space out the service check below.
            int nCounter = 1;
            ManageabilityStack.HeciHelper heci = ManageabilityStack.HeciHelper.GetHeciHelper();
            m_bExitCheckAmtStatusThread = false;
            while (!m_bExitCheckAmtStatusThread)
            {
                try
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-PageSettings.xaml.cs", "Is heci data available : {0}", heci.IsAvailable);
                    // With HECI data available the check runs when the counter reaches 60, which
                    // is every 60 five-second waits or about five minutes. Without it, the check
                    // runs on every even count, about every ten seconds. Setting the counter to 0
                    // here means the increment below restarts it at 1.
                    if ((heci.IsAvailable == true && nCounter % 60 == 0) || (heci.IsAvailable == false && nCounter % 2 == 0))
                    {
                        ServiceController serviceController = new ServiceController(ITDServiceConstants.ProcessName);
                        // HECI data is refreshed from here only while the service is not running.
                        if (serviceController.Status != ServiceControllerStatus.Running)
                        {
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-PageSettings.xaml.cs", "{0}", "ITD Service is NOT running, refresh heci data");
                            heci.Refresh();
                        }

                        nCounter = 0;
                    }
                }
                catch (System.Exception exception)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-PageSettings.xaml.cs", "CheckAmtStatusThreadProc check ITD service and do refresh exception: {0}", exception.Message);
                }

                // The counter reaches this branch at 60 only when the check above threw before its
                // reset. The branch keeps the counter within 1 to 60.
                if (nCounter == 60)
                {
                    nCounter = 1;
                }
                else
                {
                    nCounter++;
                }

                // Checked only while the page is shown. A changed state is passed to the UI thread
                // through BeginInvoke, because WPF controls can be updated only on the thread that
                // owns them.
                if (m_bRefreshSettingsPage == true)
                {
                    try
                    {
                        bool bIsAdminpasswordProtected = AmtProvHelper.AmtGeneralHelper.IsAdminpasswordProtected();
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-PageSettings.xaml.cs", "Last Amt passowrd protection status: {0}. And current Amt passowrd protection status: {1}", m_bIsAmtAdminPwdProtected.ToString(), bIsAdminpasswordProtected.ToString());
                        if (m_bIsAmtAdminPwdProtected != bIsAdminpasswordProtected)
                        {
                            m_bIsAmtAdminPwdProtected = bIsAdminpasswordProtected;
                            AmtAdminPwdProtectChangedOnUIThread RefreshAmtAdminPwdProtectLable = new AmtAdminPwdProtectChangedOnUIThread(AmtAdminPwdProtectChangedOnUIThreadProc);
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, RefreshAmtAdminPwdProtectLable, bIsAdminpasswordProtected);
                        }
                    }
                    catch (System.Exception exception)
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-PageSettings.xaml.cs", "CheckAmtStatusThreadProc check IsAdminpasswordProtected exception: {0}", exception.Message);
                    }
                }

                // Waits up to five seconds. StopCheckAmtStatusThread sets this event so the loop
                // reaches its exit check without waiting out the interval. The return value is
                // ignored, so a signal and a timeout continue in the same way.
                m_ExitCheckAmtStatusThreadEvent.WaitOne(5000, false);
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-PageSettings.xaml.cs", "{0}", "m_ExitCheckAmtStatusThreadEvent is signaled");
            }

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-PageSettings.xaml.cs", "{0}", "Thread Exit -- CheckAmtStatusThreadProc");
        }

        public void StartCheckAmtStatusThread()
        {
            // A new Thread is a foreground thread by default, so it keeps the process alive until
            // StopCheckAmtStatusThread is called. The constructor calls this once for each page.
            Thread thd = new Thread(new ThreadStart(CheckAmtStatusThreadProc));
            thd.Start();
        }

        private void StopCheckAmtStatusThread()
        {
            // The flag is set before the event so the woken thread sees it as soon as its WaitOne
            // returns.
            m_bExitCheckAmtStatusThread = true;
            m_ExitCheckAmtStatusThreadEvent.Set();
        }

        private void WakeupRefreshSettingsPage()
        {
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-PageSettings.xaml.cs", "{0}", "Wakeup to refresh Preferences tab");
            // The status thread reads this flag once per five-second cycle, so a change takes
            // effect on its next pass.
            m_bRefreshSettingsPage = true;
        }

        private void PauseRefreshSettingsPage()
        {
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-PageSettings.xaml.cs", "{0}", "Pause to refresh Preferences tab");
            m_bRefreshSettingsPage = false;
        }

        /// <summary>
        /// Signature used to pass the new protection state to the UI thread. The AMT
        /// password-retrieval panel is enabled only while the admin password is protected.
        /// </summary>
        private delegate void AmtAdminPwdProtectChangedOnUIThread(bool bProtected);
        private void AmtAdminPwdProtectChangedOnUIThreadProc(bool bProtected)
        {
            RetrieveAmtPwdPanel.IsEnabled = bProtected;
        }

        /// <summary>
        /// Copies stored values into the data source and page text, then leaves Apply disabled and
        /// Export enabled. It does not clear the per-group change flags. When privilege settings
        /// are active it also reapplies the stored local-management state through
        /// DisableLocalManagement, which can change USB, power and SHM configuration and start an
        /// SHM worker thread.
        /// </summary>
        private void LoadSettings()
        {
            // user privilege
            CurrentUserPrivilegeText.Text = String.Format(CommonUtility.IsFullInstallMode() ? Properties.Resources.String_SP_UserPrivilege_CurrentUser : Properties.Resources.String_SP_UserPrivilege_CurrentUser_NoDashboard, m_SettingsDataSource.UserNameProperty, Properties.Resources.String_ProductName);
            m_SettingsDataSource.NonAdminMyComputerPrivilegeProperty = m_SettingHelper.IsMyComputerChecked;
            if (CommonUtility.IsFullInstallMode())
            {
                m_SettingsDataSource.NonAdminMyNetworkPrivilegeProperty = m_SettingHelper.IsMyNetworkChecked;
            }

            // disable local config
            m_SettingsDataSource.DisableLocalConfigProperty = m_UISettingHelper.IsPrivilegeSettingDisabled;
            if (m_SettingHelper.IsPrivilegeActived == true)
            {
                // Called on every load, including the first, so the rest of the application
                // matches the stored disable state.
                DisableLocalManagement(m_SettingsDataSource.DisableLocalConfigProperty);
            }

            // discovery scope
            ArrayList arrayListRange = m_DiscoveryScopeHelper.GetDiscoveryScopes();
            if (arrayListRange != null && arrayListRange.Count > 0)
            {
                DiscoveryRange range = (DiscoveryRange)(arrayListRange[0]);
                if (range != null)
                {
                    string strIPASegment = string.Empty;
                    string strIPBSegment = string.Empty;
                    string strIPCSegment = string.Empty;
                    ParseIPAddress(range.StartIP, ref strIPASegment, ref strIPBSegment, ref strIPCSegment);

                    m_SettingsDataSource.IPSegmentAProperty = strIPASegment;
                    m_SettingsDataSource.IPSegmentBProperty = strIPBSegment;
                    m_SettingsDataSource.IPSegmentCProperty = strIPCSegment;
                }
            }

            // The additional-subnets panel is enabled directly as well as through the data source,
            // so its state is correct even before any change handler runs.
            m_SettingsDataSource.IsSearchAdditionalSubnetsProperty = m_DiscoveryScopeHelper.IsAdditionalScanEnabled;
            AdditionalSubnetsPanel.IsEnabled = m_DiscoveryScopeHelper.IsAdditionalScanEnabled;

            bool bIMSCheckEnable = false;
            m_ComlianceRuleEngine.GetIMSCheckEnabled(ref bIMSCheckEnable);
            m_SettingsDataSource.IsMonitorIMSMProperty = bIMSCheckEnable;

            // security center rule
            bool bAutoUpdates = false;
            bool bFirewall = false;
            bool bAntiVirus = false;
            bool bAntiSpyware = false;
            m_ComlianceRuleEngine.GetSecurityRule(ref bAutoUpdates, ref bFirewall, ref bAntiVirus, ref bAntiSpyware);
            m_SettingsDataSource.AutoUpdatesProperty = bAutoUpdates;
            m_SettingsDataSource.FirewallProperty = bFirewall;
            m_SettingsDataSource.AntiVirusProperty = bAntiVirus;
            m_SettingsDataSource.AntiSpywareProperty = bAntiSpyware;

            // hd utilize rule
            int nError = 0;
            // The stored threshold is matched against entries in the form number plus '%'; for
            // example, 20 selects the entry "20%". If no entry matches, the selected index keeps
            // its previous value.
            m_ComlianceRuleEngine.GetHdSpaceUtilizeRule(ref nError);
            for (int nCount = 0; nCount < m_SettingsDataSource.HDSpaceCollectionProperty.Count; nCount++)
            {
                if (m_SettingsDataSource.HDSpaceCollectionProperty[nCount] == (nError.ToString() + "%"))
                {
                    m_SettingsDataSource.HDSpaceSelectedIndexProperty = nCount;
                }
            }

            ApplyButton.IsEnabled = false;
            ExportButton.IsEnabled = true;
        }

        private void ParseIPAddress(string strIPAddress, ref string strIPASegment, ref string strIPBSegment, ref string strIPCSegment)
        {
            if (!string.IsNullOrEmpty(strIPAddress))
            {
                try
                {
                    int index = strIPAddress.IndexOf('.');
                    strIPASegment = strIPAddress.Substring(0, index);
                    strIPAddress = strIPAddress.Substring(index + 1);
                    index = strIPAddress.IndexOf('.');
                    strIPBSegment = strIPAddress.Substring(0, index);
                    strIPAddress = strIPAddress.Substring(index + 1);
                    index = strIPAddress.IndexOf('.');
                    strIPCSegment = strIPAddress.Substring(0, index);
                }
                catch (System.Exception) // input format error filtered
                {
                    strIPASegment = strIPBSegment = strIPCSegment = "0";
                }
            }
            else
            {
                strIPASegment = strIPBSegment = strIPCSegment = "0";
            }
        }

        private void AttachEventHandler()
        {
            // The m_bInitialized guard attaches the handlers only once. Loaded calls this before
            // it sets the flag, and Loaded can run on every visit to the page.
            if (m_bInitialized == false)
            {
                DisableLocalCfgCheckBox.Checked += new RoutedEventHandler(DisableLocalConfig_Checked);
                DisableLocalCfgCheckBox.Unchecked += new RoutedEventHandler(DisableLocalCfgCheckBox_Unchecked);
                NonAdminMyNetworkPrivilegeCheckBox.Checked += new RoutedEventHandler(UserPrivilegeChanged);
                NonAdminMyNetworkPrivilegeCheckBox.Unchecked += new RoutedEventHandler(UserPrivilegeChanged);
                NonAdminMyComputerPrivilegeCheckBox.Checked += new RoutedEventHandler(UserPrivilegeChanged);
                NonAdminMyComputerPrivilegeCheckBox.Unchecked += new RoutedEventHandler(UserPrivilegeChanged);
                AmtRetrievePwdButton.Click += new RoutedEventHandler(AmtRetrievePwdButton_Click);


                // Clicking the caption text toggles the check box, which then raises the Checked
                // or Unchecked handler attached below.
                SearchAdditionalSubnetsText.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(SearchAdditionalSubnetsText_MouseLeftButtonUp);
                IsSearchAdditionalSubnetsCheckBox.Checked += new RoutedEventHandler(AdditionalSubnetsChecked);
                IsSearchAdditionalSubnetsCheckBox.Unchecked += new RoutedEventHandler(AdditionalSubnetsUnchecked);
                // All three boxes share one preview handler. It saves the text and caret before
                // each keystroke, and the TextChanged handlers restore that snapshot when they
                // reject the result.
                IPSegmentATextBox.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(IPSegmentTextBoxes_PreviewTextInput);
                IPSegmentBTextBox.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(IPSegmentTextBoxes_PreviewTextInput);
                IPSegmentCTextBox.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(IPSegmentTextBoxes_PreviewTextInput);
                IPSegmentATextBox.TextChanged += new TextChangedEventHandler(IPSegmentAChanged);
                IPSegmentBTextBox.TextChanged += new TextChangedEventHandler(IPSegmentBChanged);
                IPSegmentCTextBox.TextChanged += new TextChangedEventHandler(IPSegmentCChanged);
                IPSegmentATextBox.GotFocus += new RoutedEventHandler(IPSegmentTextBox_GotFocus);
                IPSegmentBTextBox.GotFocus += new RoutedEventHandler(IPSegmentTextBox_GotFocus);
                IPSegmentCTextBox.GotFocus += new RoutedEventHandler(IPSegmentTextBox_GotFocus);

                MonitorBackupRestoreCheckBox.Checked += new RoutedEventHandler(MonitorBackupRestoreChanged);
                MonitorBackupRestoreCheckBox.Unchecked += new RoutedEventHandler(MonitorBackupRestoreChanged);

                AutoUpdatesCheckBox.Checked += new RoutedEventHandler(SecurityCenterChanged);
                AutoUpdatesCheckBox.Unchecked += new RoutedEventHandler(SecurityCenterChanged);
                FirewallCheckBox.Checked += new RoutedEventHandler(SecurityCenterChanged);
                FirewallCheckBox.Unchecked += new RoutedEventHandler(SecurityCenterChanged);
                AntiVirusCheckBox.Checked += new RoutedEventHandler(SecurityCenterChanged);
                AntiVirusCheckBox.Unchecked += new RoutedEventHandler(SecurityCenterChanged);
                AntiSpywareCheckBox.Checked += new RoutedEventHandler(SecurityCenterChanged);
                AntiSpywareCheckBox.Unchecked += new RoutedEventHandler(SecurityCenterChanged);
                HDFreeSpaceComboBox.SelectionChanged += new SelectionChangedEventHandler(HDSpaceSelectionChanged);
            }
        }

        private void UserPrivilegeChanged(object sender, RoutedEventArgs e)
        {
            // Any toggle of either non-admin privilege box counts as a change, even one that
            // returns the box to its saved state.
            m_bUserPrivilegeChanged = true;
            UpdateInputValid();
        }

        /// <summary>
        /// Asks for confirmation before counting the check as a change. On cancel, the Unchecked
        /// handler is detached while the property is reset, so that any uncheck this reset causes
        /// is not counted as an edit. The stored UI setting is also forced to false.
        /// </summary>
        private void DisableLocalConfig_Checked(object sender, RoutedEventArgs e)
        {
            DialogGenericMsgBox dialog = new DialogGenericMsgBox(Properties.Resources.String_ProductName, String.Format(Properties.Resources.String_SP_DisableLocalMgmtContent1, Properties.Resources.String_ProductName) + "\n\n" + Properties.Resources.String_SP_DisableLocalMgmtContent2,
                                                                 true, false);
            if (dialog.ShowDialog() == true)
            {
                m_bDisableLocalConfigChanged = true;
                UpdateInputValid();
            }
            else
            {
                DisableLocalCfgCheckBox.Unchecked -= new RoutedEventHandler(DisableLocalCfgCheckBox_Unchecked);
                m_SettingsDataSource.DisableLocalConfigProperty = false;
                m_UISettingHelper.IsPrivilegeSettingDisabled = false;
                DisableLocalCfgCheckBox.Unchecked += new RoutedEventHandler(DisableLocalCfgCheckBox_Unchecked);
            }
        }

        private void DisableLocalCfgCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Re-enabling local management needs no confirmation; it only marks the group changed.
            m_bDisableLocalConfigChanged = true;
            UpdateInputValid();
        }

        private void AmtRetrievePwdButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is modal, and nothing on this page depends on its result.
            DialogRetrievePassword dialog = new DialogRetrievePassword(WindowMain.GetMainWindow());
            dialog.ShowDialog();
        }

        private void SearchAdditionalSubnetsText_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (IsSearchAdditionalSubnetsCheckBox.IsChecked == true)
            {
                IsSearchAdditionalSubnetsCheckBox.IsChecked = false;
            }
            else
            {
                IsSearchAdditionalSubnetsCheckBox.IsChecked = true;
            }
        }

        /// <summary>
        /// Re-validates all three segments from their current text, so UpdateInputValid judges
        /// Apply on what the boxes hold now.
        /// </summary>
        private void AdditionalSubnetsChecked(object sender, RoutedEventArgs e)
        {
            AdditionalSubnetsPanel.IsEnabled = true;

            m_bIPChanged = true;
            m_bIPSegmentAValid = InputValidator.IsValidIPSegment(IPSegmentATextBox.Text);
            m_bIPSegmentBValid = InputValidator.IsValidIPSegment(IPSegmentBTextBox.Text);
            m_bIPSegmentCValid = InputValidator.IsValidIPSegment(IPSegmentCTextBox.Text);
            UpdateInputValid();
        }

        private void AdditionalSubnetsUnchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking also counts as an IP change. With the panel disabled, UpdateInputValid
            // ignores segment validity.
            m_bIPChanged = true;
            AdditionalSubnetsPanel.IsEnabled = false;
            UpdateInputValid();
        }

        /// <summary>
        /// Runs before the text changes. It stores the text as it was before the edit, the caret
        /// position and whether the typed text is a single dot, for the TextChanged handler that
        /// follows.
        /// </summary>
        private void IPSegmentTextBoxes_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            m_strIPSegment = txtBox.Text;
            m_nCaretIndex = txtBox.CaretIndex;
            m_bDotInput = (e.Text == ".");
        }

        /// <summary>
        /// Checks box A after each edit and rolls back rejected input to the snapshot. A typed dot
        /// is always rolled back; when it lands at the end, so that "192" becomes "192.", focus
        /// also moves to box B. A four-character result such as "2555" is rolled back, "256" is
        /// rolled back as out of range, "01" becomes "1", and non-numeric text is rolled back.
        /// Empty text marks A as invalid.
        /// </summary>
        private void IPSegmentAChanged(object sender, TextChangedEventArgs e)
        {
            bool bBackupStringCaret = false;
            bool bTransferFocus = false;
            string strSegmentA = IPSegmentATextBox.Text;
            
            if (!string.IsNullOrEmpty(strSegmentA))
            {
                if (m_bDotInput)
                {
                    // True only when the only dot is the last character, that is when the dot was
                    // typed at the end of the box.
                    bTransferFocus = (strSegmentA.IndexOf('.') == strSegmentA.Length - 1);
                    bBackupStringCaret = true;
                    m_bDotInput = false;
                }
                else if (strSegmentA.Length == 4)
                {
                    bBackupStringCaret = true;
                }
                else if (InputValidator.IsNumeric(strSegmentA))
                {
                    // always valid for input x (0000 < x < 10000), since text never exceed 3 charactors
                    int nSegmentA = int.Parse(strSegmentA);
                    m_bIPSegmentAValid = !(nSegmentA < 0 || nSegmentA > 255);
                    bBackupStringCaret = !m_bIPSegmentAValid;

                    // special case "01" -> nCaridIndex > 1
                    if (m_bIPSegmentAValid == true && strSegmentA.Length > 1 && strSegmentA.StartsWith("0"))
                    {
                        m_strIPSegment = nSegmentA.ToString();
                        bBackupStringCaret = true;
                    }
                }
                else
                {
                    bBackupStringCaret = true;
                }
            }
            else
            {
                m_bIPSegmentAValid = false;
            }

            // Assigning Text raises TextChanged again. The nested call sees the restored text and
            // normally accepts it, and in the dot and four-character cases that nested call is
            // what updates the validity flag.
            if (bBackupStringCaret == true)//restore
            {
                IPSegmentATextBox.Text = m_strIPSegment;
                IPSegmentATextBox.CaretIndex = m_nCaretIndex;
            }

            if (bTransferFocus == true)
            {
                IPSegmentBTextBox.Focus();
            }

            // Every edit, including one that is rolled back, counts as an IP change.
            m_bIPChanged = true;
            UpdateInputValid();
        }

        /// <summary>
        /// Follows the same rules as box A; a dot typed at the end moves focus on to box C.
        /// </summary>
        private void IPSegmentBChanged(object sender, TextChangedEventArgs e)
        {
            bool bBackupStringCaret = false;
            bool bTransferFocus = false;
            string strSegmentB = IPSegmentBTextBox.Text;
            
            if (!string.IsNullOrEmpty(strSegmentB))
            {
                if (m_bDotInput)
                {
                    bTransferFocus = (strSegmentB.IndexOf('.') == strSegmentB.Length - 1); ;
                    bBackupStringCaret = true;
                    m_bDotInput = false;
                }
                else if (strSegmentB.Length == 4)
                {
                    bBackupStringCaret = true;
                }
                else if (InputValidator.IsNumeric(strSegmentB))
                {
                    // always valid for input x (0000 < x < 10000), since text never exceed 3 charactors
                    int nSegmentB = int.Parse(strSegmentB);
                    m_bIPSegmentBValid = !(nSegmentB < 0 || nSegmentB > 255);
                    bBackupStringCaret = !m_bIPSegmentBValid;

                    // special case "01" -> nCaridIndex > 1
                    if (m_bIPSegmentBValid == true && strSegmentB.Length > 1 && strSegmentB.StartsWith("0"))
                    {
                        m_strIPSegment = nSegmentB.ToString();
                        bBackupStringCaret = true;
                    }
                }
                else
                {
                    bBackupStringCaret = true;
                }
            }
            else
            {
                m_bIPSegmentBValid = false;
            }

            if (bBackupStringCaret == true)//restore
            {
                IPSegmentBTextBox.Text = m_strIPSegment;
                IPSegmentBTextBox.CaretIndex = m_nCaretIndex;
            }

            if (bTransferFocus == true)
            {
                IPSegmentCTextBox.Focus();
            }

            m_bIPChanged = true;
            UpdateInputValid();
        }

        /// <summary>
        /// Follows the same rules as boxes A and B, but has no dot branch. A dot typed here is not
        /// numeric, so it is rolled back and focus stays in this last box.
        /// </summary>
        private void IPSegmentCChanged(object sender, TextChangedEventArgs e)
        {
            bool bBackupStringCaret = false;
            string strSegmentC = IPSegmentCTextBox.Text;
            if (!string.IsNullOrEmpty(strSegmentC))
            {
                if (strSegmentC.Length == 4)
                {
                    bBackupStringCaret = true;
                }
                else if (InputValidator.IsNumeric(strSegmentC))
                {
                    // always valid for input x (0000 < x < 10000), since text never exceed 3 charactors
                    int nSegmentC = int.Parse(strSegmentC);
                    m_bIPSegmentCValid = !(nSegmentC < 0 || nSegmentC > 255);
                    bBackupStringCaret = !m_bIPSegmentCValid;

                    // special case "01" -> nCaridIndex > 1
                    if (m_bIPSegmentCValid == true && strSegmentC.Length > 1 && strSegmentC.StartsWith("0"))
                    {
                        m_strIPSegment = nSegmentC.ToString();
                        bBackupStringCaret = true;
                    }
                }
                else
                {
                    bBackupStringCaret = true;
                }
            }
            else
            {
                m_bIPSegmentCValid = false;
            }

            if (bBackupStringCaret == true)//restore
            {
                IPSegmentCTextBox.Text = m_strIPSegment;
                IPSegmentCTextBox.CaretIndex = m_nCaretIndex;
            }

            m_bIPChanged = true;
            UpdateInputValid();
        }

        /// <summary>
        /// Selects the whole segment when the box gains focus, so typing replaces it. This also
        /// happens when a typed dot moves focus here from the previous box.
        /// </summary>
        private void IPSegmentTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            if (txtBox != null)
            {
                txtBox.Select(0, txtBox.Text.Length);
            }
        }

        private void MonitorBackupRestoreChanged(object sender, RoutedEventArgs e)
        {
            // Like the other single-group handlers, this sets its change flag and lets
            // UpdateInputValid decide whether Apply is enabled.
            m_bMonitorChanged = true;
            UpdateInputValid();
        }

        private void SecurityCenterChanged(object sender, RoutedEventArgs e)
        {
            m_bSecurityCenterChanged = true;
            UpdateInputValid();
        }

        private void HDSpaceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_bHDSpaceChanged = true;
            UpdateInputValid();
        }

        /// <summary>
        /// After a successful password change, and only when the tray icon reports dashboard mode,
        /// the new credentials are passed to the tray icon for remote monitoring. The main window's
        /// remove-all-messages button is then enabled.
        /// </summary>
        private void ChangeWmiPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            DialogConfigITD dialog = new DialogConfigITD(WindowMain.GetMainWindow(), 18, DialogConfigITD.enumButtons.ChangePassword);
            dialog.ShowDialog();
            if (dialog.PwdChangedSuccessfullyProperty == true && ((App)Application.Current).GetTrayIcon().IsDashboard())
            {
                String strNewUserName = dialog.UsernameProperty;
                String strNewPassword = dialog.PasswordProperty;
                ((App)Application.Current).GetTrayIcon().UpdateRemoteMonitoringCredential(strNewUserName, strNewPassword);
                WindowMain mainWindow = WindowMain.GetMainWindow();
                if (mainWindow != null)
                {
                    mainWindow.buttonRemoveAllMessages.IsEnabled = true;
                }

                // administrator+paired_local_ip or paired_remote_ip
                if (((App)Application.Current).m_bWmiLogonCredentialCached == true)
                {
                    // The credentials are saved again only if some were cached before, under a
                    // file name built from the current logon user's name. The save result becomes
                    // the new cached flag, so a failed save clears it.
                    FenriTro.HVCrypto hvCrypto = new FenriTro.HVCrypto();
                    ((App)Application.Current).m_bWmiLogonCredentialCached = hvCrypto.SaveProtectData(strNewUserName, strNewPassword, CommonUtility.GetValidFilename(ISBNHUUtility.GetCurrentLogonUserName()));
                }

                // non-administrator+paired_local_ip
                // do nothing
            }
        }

        /// <summary>
        /// Enables Apply only when at least one group has changed. When the IP was edited while the
        /// subnet panel is enabled, all three segments must also be valid. Every call marks the
        /// settings as changed and disables Export, even when Apply ends up disabled. Calls made
        /// while an import reloads the settings, or before ApplyButton exists, are ignored.
        /// </summary>
        private void UpdateInputValid()
        {
            if (ApplyButton != null && m_bImportingSettings == false)
            {
                bool bValidIP = true;
                if (m_bIPChanged && AdditionalSubnetsPanel.IsEnabled)
                {
                    bValidIP = m_bIPSegmentAValid && m_bIPSegmentBValid && m_bIPSegmentCValid;
                }
               
                bool bApplyEnabled = bValidIP && (m_bIPChanged ||
                                                  m_bUserPrivilegeChanged ||
                                                  m_bDisableLocalConfigChanged ||
                                                  m_bMonitorChanged ||
                                                  m_bSecurityCenterChanged ||
                                                  m_bHDSpaceChanged);
                UpdateInputValid(bApplyEnabled);
                ExportButton.IsEnabled = false;
                m_bSettingsChanged = true;
            }
        }

        /// <summary>
        /// Writes IsEnabled only when the value differs.
        /// </summary>
        private void UpdateInputValid(bool bApplyEnabled)
        {
            if (ApplyButton.IsEnabled != bApplyEnabled)
            {
                ApplyButton.IsEnabled = bApplyEnabled;
            }
        }

        /// <summary>
        /// Applies the local-management state to each dependent feature in this order: notifies the
        /// My Computer page, adjusts USB blocking, starts an SHM worker, adjusts power, records the
        /// task with the activation manager, then updates the tabs, Import and the tray icon.
        /// Disabling forces USB blocking on and power off. Re-enabling turns each back only when
        /// its before-disabled flag, saved by ApplyButton_Click, says it was on.
        /// </summary>
        private void DisableLocalManagement(bool bDisabled)
        {
            PageMyComputer myComputerPage = PageMyComputer.GetMyComputerPage();
            if (myComputerPage != null)
            {
                myComputerPage.OnLocalSetupDisabled(bDisabled);
            }

            // USB
            IntelUSBProvider usbConfig = WindowMain.GetMainWindow().GetUSBIf();
            if (usbConfig != null)
            {
                uint uBlockPolicy = usbConfig.GetBlockPolicy();
                uint uMonitorState = usbConfig.IsMonitoringEnabled();
                // USB policy is changed only when the monitoring state has the configured bit set.
                // When disabling, the POLICY_DISABLE bit is added to the existing policy if it is
                // missing, and the policy is written back.
                if ((uMonitorState & Constants.USB_CONFIGURED) == Constants.USB_CONFIGURED)
                {
                    if (bDisabled == true)
                    {
                        if ((uBlockPolicy & Constants.POLICY_DISABLE) != Constants.POLICY_DISABLE)
                        {
                            uBlockPolicy |= Constants.POLICY_DISABLE;
                            usbConfig.SetBlockPolicy(uBlockPolicy, 1u);
                            PageMyComputer pageMyComputer = PageMyComputer.GetMyComputerPage();
                            if (pageMyComputer != null) { pageMyComputer.RefreshUSBConfiguration(); }
                        }
                    }
                    else
                    {
                        // remain the same state which user set
                        if (m_UISettingHelper.IsUSBEnableStateBeforeLocalMgmtDisabled == true)
                        {
                            // Clears only the POLICY_DISABLE bit and keeps any other policy bits.
                            if ((uBlockPolicy & Constants.POLICY_DISABLE) == Constants.POLICY_DISABLE && (uBlockPolicy & Constants.POLICY_DISABLE) == Constants.POLICY_DISABLE)
                            {
                                uBlockPolicy &= ~Constants.POLICY_DISABLE;
                                usbConfig.SetBlockPolicy(uBlockPolicy, 1u);
                                PageMyComputer pageMyComputer = PageMyComputer.GetMyComputerPage();
                                if (pageMyComputer != null) { pageMyComputer.RefreshUSBConfiguration(); }
                            }
                        }
                    }
                }
            }

            // SHM
            if (bDisabled == true)
            {
                // Runs on a worker thread because the SHM calls are retried every three seconds
                // until they succeed. Each start first signals the opposite worker to stop.
                StartDisableSHMPolicyThread();
            }
            else
            {
                StartEnableSHMPolicyThread();
            }


            // PSM
            PowerUsageProvider power = new PowerUsageProvider();
            if (power != null)
            {
                // The whole power configuration is read, one flag is changed and the whole object
                // is written back. Nothing is written when the flag already has the target value.
                PowerUsageConfigDataObject powerUsageConfigData = (PowerUsageConfigDataObject)power.GetConfiguration(null);
                if (powerUsageConfigData != null)
                {
                    if (bDisabled == true)
                    {
                        if (powerUsageConfigData.bhDef.isEnabled == true)
                        {
                            powerUsageConfigData.bhDef.isEnabled = false;
                            power.SetConfiguration(null, powerUsageConfigData);
                            PageMyComputer myComputer = PageMyComputer.GetMyComputerPage();
                            if (myComputer != null)
                            {
                                myComputer.RefreshPowerConfiguration();
                            }
                        }
                    }
                    else
                    {
                        // remain the same state which user set
                        if (m_UISettingHelper.IsPSMEnableStateBeforeLocalMgmtDisabled == true && powerUsageConfigData.bhDef.isEnabled == false)
                        {
                            powerUsageConfigData.bhDef.isEnabled = true;
                            power.SetConfiguration(null, powerUsageConfigData);
                            PageMyComputer myComputer = PageMyComputer.GetMyComputerPage();
                            if (myComputer != null)
                            {
                                myComputer.RefreshPowerConfiguration();
                            }
                        }
                    }
                }
            }

            BaseActivationManager actMgr = MasterActivationManager.GetActivationManager("ITD");
            // The task is passed the inverse of bDisabled, so it is active while local management
            // is allowed. The tray icon receives one of two mode constants, chosen by bDisabled.
            actMgr.ActiveDeactiveTask(ISBNHUUtility.GetLocalSystemUUID().ToString(), REGTYPE.REGTYPE_DISABLELOCALMANAGEMENT, !bDisabled);
            WindowMain.GetMainWindow().tabItemMyComputer.IsEnabled = !bDisabled;
            ImportButton.IsEnabled = !bDisabled;
            ((App)Application.Current).GetTrayIcon().SwitchTrayIconMode(bDisabled ? 131072L : 65536L);
        }

        /// <summary>
        /// Reads the SHM configuration, retrying every three seconds until it succeeds or the stop
        /// flag is set. It then switches SHM off if it was configured and enabled, retrying the
        /// write in the same way.
        /// </summary>
        private void DisableSHMPolicyProc()
        {
            try
            {
                SATConfiguration sat = SATConfiguration.GetConfiguration();
                SecurityAppMonitorConfigDataObject securityAppMonitorConfigDataObject = null;
                m_bStopDisableSHMPolicyThread = false;
                while (!m_bStopDisableSHMPolicyThread)
                {
                    securityAppMonitorConfigDataObject = sat.GetSecurityAppMonitorConfiguration() as SecurityAppMonitorConfigDataObject;
                    if (securityAppMonitorConfigDataObject == null)
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI-PageSettings.xaml.cs", "{0}", "Disable SHM policy failure in GetSHMConfiguration");
                        m_StopDisableSHMPolicyThreadEvent.WaitOne(3000, false);
                        continue;
                    }
                    else
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI-PageSettings.xaml.cs", "{0}", "Disable SHM policy successful in GetSHMConfiguration");
                        break;
                    }
                }

                // The before-disabled flag is cleared first and set again only when this thread
                // turns SHM off, so EnableSHMPolicyProc re-enables SHM only in that case. If the
                // stop flag ended the read loop before any configuration was read, the object is
                // still null here; the access then throws and is logged by the catch below.
                m_UISettingHelper.IsSHMEnableStateBeforeLocalMgmtDisabled = false;
                if (securityAppMonitorConfigDataObject.bIsConfigured == true && securityAppMonitorConfigDataObject.bIsEnabled == true)
                {
                    securityAppMonitorConfigDataObject.bIsEnabled = false;
                    m_UISettingHelper.IsSHMEnableStateBeforeLocalMgmtDisabled = true;
                    while (!m_bStopDisableSHMPolicyThread)
                    {
                        if (sat.SetSecurityAppMonitorConfiguration(String.Empty, String.Empty, securityAppMonitorConfigDataObject) != 0)
                        {
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI-PageSettings.xaml.cs", "{0}", "Disable SHM policy failure in SetSHMConfiguration");
                            m_StopDisableSHMPolicyThreadEvent.WaitOne(3000, false);
                            continue;
                        }
                        else
                        {
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-PageSettings.xaml.cs", "{0}", "Disable SHM policy successful in SetSHMConfiguration");
                            break;
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-PageSettings.xaml.cs", "Disable local mgmt of SHM exception: {0}", exception.Message);
            }

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-PageSettings.xaml.cs", "{0}", "Thread exit -- DisableSHMPolicyProc");
            return;
        }

        /// <summary>
        /// Does nothing unless DisableSHMPolicyProc recorded that SHM was on before. Otherwise it
        /// reads and writes the configuration with the same three-second retry loops, setting
        /// bIsEnabled to true. It leaves the before-disabled flag set afterwards.
        /// </summary>
        private void EnableSHMPolicyProc()
        {
            try
            {
                if (m_UISettingHelper.IsSHMEnableStateBeforeLocalMgmtDisabled == true)
                {
                    SATConfiguration sat = SATConfiguration.GetConfiguration();
                    SecurityAppMonitorConfigDataObject securityAppMonitorConfigDataObject = null;
                    m_bStopEnableSHMPolicyThread = false;
                    while (!m_bStopEnableSHMPolicyThread)
                    {
                        securityAppMonitorConfigDataObject = sat.GetSecurityAppMonitorConfiguration() as SecurityAppMonitorConfigDataObject;
                        if (securityAppMonitorConfigDataObject == null)
                        {
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI-PageSettings.xaml.cs", "{0}", "Enable SHM policy failure in GetSHMConfiguration");
                            m_StopEnableSHMPolicyThreadEvent.WaitOne(3000, false);
                            continue;
                        }
                        else
                        {
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI-PageSettings.xaml.cs", "{0}", "Enable SHM policy successful in GetSHMConfiguration");
                            break;
                        }
                    }

                    securityAppMonitorConfigDataObject.bIsEnabled = true;
                    while (!m_bStopEnableSHMPolicyThread)
                    {
                        if (sat.SetSecurityAppMonitorConfiguration(String.Empty, String.Empty, securityAppMonitorConfigDataObject) != 0)
                        {
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI-PageSettings.xaml.cs", "{0}", "Enable SHM policy failure in SetSHMConfiguration");
                            m_StopEnableSHMPolicyThreadEvent.WaitOne(3000, false);
                            continue;
                        }
                        else
                        {
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-PageSettings.xaml.cs", "{0}", "Enable SHM policy successful in SetSHMConfiguration");
                            break;
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-PageSettings.xaml.cs", "Enable local mgmt of SHM exception: {0}", exception.Message);
            }

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-PageSettings.xaml.cs", "{0}", "Thread exit -- EnableSHMPolicyProc");
            return;
        }

        /// <summary>
        /// Setting the AutoResetEvent cuts short the worker's current three-second wait. If no
        /// thread is waiting, the event stays signalled until the next wait.
        /// </summary>
        private void StopDisableSHMPolicyThread()
        {
            m_bStopDisableSHMPolicyThread = true;
            m_StopDisableSHMPolicyThreadEvent.Set();
        }

        private void StopEnableSHMPolicyThread()
        {
            m_bStopEnableSHMPolicyThread = true;
            m_StopEnableSHMPolicyThreadEvent.Set();
        }

        /// <summary>
        /// Signals the enable worker to stop before starting the disable worker; the signal is not
        /// waited on.
        /// </summary>
        private void StartDisableSHMPolicyThread()
        {
            StopEnableSHMPolicyThread();
            Thread thd = new Thread(new ThreadStart(DisableSHMPolicyProc));
            thd.Start();
        }

        private void StartEnableSHMPolicyThread()
        {
            StopDisableSHMPolicyThread();
            Thread thd = new Thread(new ThreadStart(EnableSHMPolicyProc));
            thd.Start();
        }

        /// <summary>
        /// Writes each group whose change flag is set, then clears that flag. On the first apply,
        /// when privilege settings have never been activated, it enables the main tabs, marks every
        /// group as changed so that all defaults are saved, and activates privilege settings. The
        /// constructor also calls it with null sender and arguments.
        /// </summary>
        public void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            bool bFirstApply = false;
            if (m_SettingHelper.IsPrivilegeActived == false)
            {
                WindowMain.GetMainWindow().tabItemMyNetwork.IsEnabled = CommonUtility.IsFullInstallMode();
                WindowMain.GetMainWindow().tabItemMyComputer.IsEnabled = true;

                bFirstApply = true;
                m_bUserPrivilegeChanged = true;
                m_bDisableLocalConfigChanged = true;
                m_bIPChanged = true;
                m_bMonitorChanged = true;
                m_bSecurityCenterChanged = true;
                m_bHDSpaceChanged = true;
                m_SettingHelper.IsPrivilegeActived = true;
            }

            if (m_bUserPrivilegeChanged == true)
            {
                m_SettingHelper.UserMode = HVPUserMode.StandardMode;
                // The owner is stored in lower case; for example, "Admin" becomes "admin".
                m_SettingHelper.SB_Owner = (m_SettingsDataSource.UserNameProperty.ToLower());
                m_SettingHelper.IsMyComputerChecked = m_SettingsDataSource.NonAdminMyComputerPrivilegeProperty;
                m_SettingHelper.IsMyNetworkChecked = m_SettingsDataSource.NonAdminMyNetworkPrivilegeProperty;

                m_bUserPrivilegeChanged = false;
            }

            if (m_bDisableLocalConfigChanged == true)
            {
                // Before local management is turned off, the current USB and power states are
                // saved so that turning it back on can restore them. This must happen before
                // DisableLocalManagement changes those states.
                if (m_SettingsDataSource.DisableLocalConfigProperty == true)
                {
                    IntelUSBProvider usbConfig = WindowMain.GetMainWindow().GetUSBIf();
                    if (usbConfig != null)
                    {
                        uint uBlockPolicy = usbConfig.GetBlockPolicy();
                        m_UISettingHelper.IsUSBEnableStateBeforeLocalMgmtDisabled = !((uBlockPolicy & Constants.POLICY_DISABLE) == Constants.POLICY_DISABLE);
                    }
                }

                if (m_SettingsDataSource.DisableLocalConfigProperty == true)
                {
                    PowerUsageProvider power = new PowerUsageProvider();
                    if (power != null)
                    {
                        PowerUsageConfigDataObject powerUsageConfigData = (PowerUsageConfigDataObject)power.GetConfiguration(null);
                        if (powerUsageConfigData != null)
                        {
                            m_UISettingHelper.IsPSMEnableStateBeforeLocalMgmtDisabled = powerUsageConfigData.bhDef.isEnabled;
                        }
                    }
                }
                m_UISettingHelper.IsPrivilegeSettingDisabled = m_SettingsDataSource.DisableLocalConfigProperty;
                DisableLocalManagement(m_SettingsDataSource.DisableLocalConfigProperty);
                m_bDisableLocalConfigChanged = false;
            }

            if (m_bIPChanged == true)
            {
                DiscoveryRange range = new DiscoveryRange();
                range.StartIP = (m_SettingsDataSource.IPSegmentAProperty + "." + m_SettingsDataSource.IPSegmentBProperty + "." + m_SettingsDataSource.IPSegmentCProperty + ".0");
                range.EndIP = (m_SettingsDataSource.IPSegmentAProperty + "." + m_SettingsDataSource.IPSegmentBProperty + "." + m_SettingsDataSource.IPSegmentCProperty + ".255");
                range.SourceIP = "0.0.0.0";
                ArrayList arrayDiscoveryScope = new ArrayList();
                arrayDiscoveryScope.Add(range);
                m_DiscoveryScopeHelper.SetDiscoveryScopes(arrayDiscoveryScope);
                // The additional-scan flag is saved together with the scope. Toggling its check
                // box sets m_bIPChanged, so the scope is written again as well.
                m_DiscoveryScopeHelper.IsAdditionalScanEnabled = m_SettingsDataSource.IsSearchAdditionalSubnetsProperty;

                m_bIPChanged = false;
            }

            if (m_bMonitorChanged == true)
            {
                m_ComlianceRuleEngine.SetIMSCheckEnabled(m_SettingsDataSource.IsMonitorIMSMProperty);

                m_bMonitorChanged = false;
            }

            if (m_bSecurityCenterChanged == true)
            {
                m_ComlianceRuleEngine.SetSecurityRule(m_SettingsDataSource.AutoUpdatesProperty,
                                                      m_SettingsDataSource.FirewallProperty,
                                                      m_SettingsDataSource.AntiVirusProperty,
                                                      m_SettingsDataSource.AntiSpywareProperty);
                m_bSecurityCenterChanged = false;
            }

            if (m_bHDSpaceChanged == true)
            {
                try
                {
                    // The selected entry, for example "20%", loses its trailing '%' and is parsed
                    // to 20. A bad index or an entry that cannot be parsed is ignored, yet the
                    // flag below is still cleared.
                    int nSelectedIndex = m_SettingsDataSource.HDSpaceSelectedIndexProperty;
                    string strSpace = m_SettingsDataSource.HDSpaceCollectionProperty[nSelectedIndex];
                    char[] charDelimiter = { '%' };
                    strSpace = strSpace.TrimEnd(charDelimiter);
                    int nSpace = Convert.ToInt32(strSpace);
                    m_ComlianceRuleEngine.SetHdSpaceUtilizeRule(nSpace);
                }
                catch (System.Exception)
                {
                }

                m_bHDSpaceChanged = false;
            }

            if (bFirstApply == true)
            {
                DoWorkForFirstApply();
            }

            // Ends with Apply disabled, Export enabled and nothing unsaved, so leaving the page
            // afterwards does not prompt. In full install mode the network page is then asked to
            // refresh.
            ApplyButton.IsEnabled = false;
            ExportButton.IsEnabled = true;
            m_bSettingsChanged = false;

            if (CommonUtility.IsFullInstallMode())
            {
                PageMyNetwork.GetMyNetworkPage().QueryEngineRefreshCallback(this, null);
            }
        }

        /// <summary>
        /// Called after the first apply, and after an import made before privilege settings were
        /// activated.
        /// </summary>
        private void DoWorkForFirstApply()
        {
            // nothing to do now
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            // Whether this is a first setup is checked before the import dialog runs.
            bool bFirstApply = false;
            if (m_SettingHelper.IsPrivilegeActived == false)
            {
                bFirstApply = true;
            }

            DialogImportSettings dialog = new DialogImportSettings(WindowMain.GetMainWindow());
            if (dialog.DoIt() == true)
            {
                // The importing flag makes UpdateInputValid ignore change events raised while the
                // reload fills the controls, so a successful import does not enable Apply.
                m_bImportingSettings = true;
                LoadSettings();
                m_bImportingSettings = false;
                if (bFirstApply == true)
                {
                    DoWorkForFirstApply();
                }

                // The My Computer page, if it exists, reloads its USB, SST and power views to show
                // the imported configuration.
                PageMyComputer myComputerPage = PageMyComputer.GetMyComputerPage();
                if (myComputerPage != null)
                {
                    myComputerPage.RefreshUSBConfiguration();
                    myComputerPage.RefreshSSTConfiguration();
                    myComputerPage.RefreshPowerConfiguration();
                }
            }
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // The export dialog handles its own outcome; this page's state is not changed.
            DialogExportSettings dialog = new DialogExportSettings(WindowMain.GetMainWindow());
            dialog.DoIt();
        }

        /// <summary>
        /// The first page constructed; returned by GetSettingsPage.
        /// </summary>
        private static PageSettings m_Instance;
        /// <summary>
        /// Set after the first Loaded so that loading, handler attachment and button sizing run
        /// only once.
        /// </summary>
        private bool m_bInitialized;
        private ComplianceRuleEngine m_ComlianceRuleEngine;
        private HVPrivilegeSetting m_SettingHelper;
        private UISetting m_UISettingHelper;
        private DiscoveryScopeSettings m_DiscoveryScopeHelper;
        private SettingsDataSource m_SettingsDataSource;
        /// <summary>
        /// One flag per settings group. Handlers set them, ApplyButton_Click clears each one after
        /// writing its group, and UpdateInputValid requires at least one of them to enable Apply.
        /// </summary>
        private bool m_bIPChanged;
        private bool m_bUserPrivilegeChanged;
        private bool m_bDisableLocalConfigChanged;
        private bool m_bMonitorChanged;
        private bool m_bSecurityCenterChanged;
        private bool m_bHDSpaceChanged;
        /// <summary>
        /// These start true so that Apply is not blocked before a segment has been edited or
        /// re-validated.
        /// </summary>
        private bool m_bIPSegmentAValid = true;
        private bool m_bIPSegmentBValid = true;
        private bool m_bIPSegmentCValid = true;
        /// <summary>
        /// Snapshot of the segment text and caret taken in PreviewTextInput; a segment handler
        /// restores it when it rejects an edit.
        /// </summary>
        private string m_strIPSegment = string.Empty;
        private int m_nCaretIndex;
        /// <summary>
        /// Set when the last typed text was a single dot; segment A and B handlers clear it when
        /// they act on it.
        /// </summary>
        private bool m_bDotInput;
        private bool m_bImportingSettings;
        /// <summary>
        /// Set by UpdateInputValid and cleared by ApplyButton_Click; OnLeavingSettingPage checks it
        /// before prompting.
        /// </summary>
        private bool m_bSettingsChanged;
        /// <summary>
        /// Written on both the UI thread and the status thread; it holds the last protection state
        /// that was reported.
        /// </summary>
        private bool m_bIsAmtAdminPwdProtected;
        private bool m_bExitCheckAmtStatusThread;
        private bool m_bRefreshSettingsPage;
        private bool m_bStopDisableSHMPolicyThread;
        private bool m_bStopEnableSHMPolicyThread;
        private bool m_bFromNetworkMonitoringPreferences;
        /// <summary>
        /// Each worker waits on its event between tries, so a stop request ends the wait early.
        /// </summary>
        private AutoResetEvent m_ExitCheckAmtStatusThreadEvent = new AutoResetEvent(false);
        private AutoResetEvent m_StopDisableSHMPolicyThreadEvent = new AutoResetEvent(false);
        private AutoResetEvent m_StopEnableSHMPolicyThreadEvent = new AutoResetEvent(false);
    }
}
