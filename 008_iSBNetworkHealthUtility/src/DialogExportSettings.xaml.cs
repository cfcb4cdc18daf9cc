/*
 * Runs a two-page wizard where the user picks configuration groups and a target file, then exports
 * them on a worker thread while a modal progress box is shown. Next and Previous swap pages
 * through SwitchPage, which fades the pages and records the current and outgoing page in
 * m_eCurPage and m_eLastPage. Each page's validity event enables Next or Finish only while that
 * page is current. Finish starts ExportProc on a new thread, which writes the chosen settings and,
 * when asked, copies the tool's files, recording each destination path for rollback. The worker
 * then waits on an event released by a three-second timer or by closing the window, and posts the
 * outcome to the UI thread, which relabels the progress box and starts a rollback thread on
 * failure.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Controls;
using MelsaVex.Helper.Constant;
using System.IO;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.Utility;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Interaction logic for DialogExportSettings.xaml
    /// </summary>
    public partial class DialogExportSettings : ModelDialogBase
    {
        //-----------------------------------------------------------------------------------
        #region Constructor and Destructor
        public DialogExportSettings(WindowMain mainWindow)
            : base(mainWindow)
        {
            InitializeComponent();

            // The title resource is a format string, and the product name fills its placeholder.
            TitleText.Text = string.Format(
                Properties.Resources.String_IE_ExportTitle,
                Properties.Resources.String_ProductName);

            // The wizard opens on the selection page. m_eLastPage stays None until the first page
            // switch, so a fade-out completion before then hides nothing.
            m_eCurPage = enumCurPage.SelectConfigurationsPage;
            m_eLastPage = enumCurPage.None;

            // This is a one-shot timer: its Tick stops it and signals m_ToCompleteExportEvent, so
            // a finished export is not reported until about three seconds after Finish was
            // pressed.
            m_ToCompleteExportTimer = new DispatcherTimer();
            m_ToCompleteExportTimer.Interval = TimeSpan.FromSeconds(3);
            m_ToCompleteExportTimer.Tick += new EventHandler(
                m_ToCompleteExportTimer_Tick);

            Loaded += new RoutedEventHandler(DialogExportSettings_Loaded);
        }
        #endregion
        //-----------------------------------------------------------------------------------

        private void DialogExportSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // Close and Cancel both just close the window, and OnClosed then releases any export
            // worker still waiting.
            CloseButton.Click += new RoutedEventHandler(CloseButton_Click);
            CancelButton.Click += new RoutedEventHandler(CancelButton_Click);
            FinishButton.Click += new RoutedEventHandler(FinishButton_Click);
            PreviousButton.Click += new RoutedEventHandler(PreviousButton_Click);
            NextButton.Click += new RoutedEventHandler(NextButton_Click);
            ImportDlgThumb.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(ImportDlgThumb_DragDelta);
            // Each sub-page raises its validity event with true when all its inputs are valid. The
            // handlers below act only for the page currently shown.
            SelectConfigurationsPage.m_InputValidChangedEvent += new PageExSelectConfiguration.InputValidChanged(SelectConfigurationsPage_m_InputValidChangedEvent);
            NameConfigFilePage.m_InputValidChangedEvent += new PageExNameConfigFile.InputValidChanged(NameConfigFilePage_m_InputValidChangedEvent);
        }

        //-----------------------------------------------------------------------------------
        #region Overriden Methods
        public override bool DoIt()
        {
            // The result is m_bOKButtonClicked. FinishButton_Click sets it only after the user
            // acknowledges a successful export, or when reading the progress box result throws.
            // Closing or cancelling leaves it as it was.
            base.DoIt();

            return m_bOKButtonClicked;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stopping the timer and setting the event releases an export worker blocked in
            // WaitOne. Without this, a waiting worker would stay blocked, because the timer that
            // would otherwise signal it is stopped here.
            m_ToCompleteExportTimer.Stop();
            m_ToCompleteExportEvent.Set();

            // Lets the file-name page run its own exit handling before the base close logic.
            NameConfigFilePage.OnExit();

            base.OnClosed(e);
        }
        #endregion
        //-----------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------
        #region Event handlers for main dialog
        void ImportDlgThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Each DragDelta moves the window by the offset reported for that drag step; for
            // example, a drag of 10 pixels to the right adds 10 to Left.
            this.Left += e.HorizontalChange;
            this.Top += e.VerticalChange;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the selection page has a following page, so pressing Next anywhere else does
            // nothing.
            switch (m_eCurPage)
            {
                case enumCurPage.SelectConfigurationsPage:
                    // SwitchPage must run first. It sets m_eCurPage to the name page, so the
                    // validity event raised by UpdateInputValid below reaches EnableFinishButton
                    // instead of being ignored.
                    SwitchPage(NameConfigFilePage, SelectConfigurationsPage);
                    NameConfigFilePage.OnPreviewShow();
                    ConfigurationSelectionTitle.Visibility = Visibility.Collapsed;
                    NameFileTitle.Visibility = Visibility.Visible;

                    PreviousButton.IsEnabled = true;
                    // Next stays disabled on the last page. Finish is enabled only if the name
                    // page reports its inputs valid when UpdateInputValid runs.
                    EnableNextButton(false);
                    NameConfigFilePage.UpdateInputValid();
                    break;
            }
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the name page has a previous page.
            switch (m_eCurPage)
            {
                case enumCurPage.NameConfigFilePage:
                    // As with Next, the page swap comes before UpdateInputValid, so the selection
                    // page's validity event can re-enable Next.
                    SwitchPage(SelectConfigurationsPage, NameConfigFilePage);
                    ConfigurationSelectionTitle.Visibility = Visibility.Visible;
                    NameFileTitle.Visibility = Visibility.Collapsed;

                    PreviousButton.IsEnabled = false;
                    // Finish is disabled when leaving the last page, so it cannot be pressed from
                    // the selection page.
                    EnableFinishButton(false);
                    SelectConfigurationsPage.UpdateInputValid();
                    break;
            }
        }

        /// <summary>
        /// Either argument may be null to only fade in or only fade out. Page identity comes from
        /// the grid's Name, so the strings below must match the XAML names. A grid with any other
        /// name is still animated but changes neither m_eCurPage nor m_eLastPage.
        /// </summary>
        private void SwitchPage(Grid inPage, Grid outPage)
        {
            // The fade-out storyboard is cloned so that each switch gets its own Completed
            // subscription, instead of handlers piling up on the shared resource.
            if (null != outPage)
            {
                // fading out is done with a storyboard that is part of the XAML file
                Storyboard FadeOutStoryboard = ((System.Windows.Media.Animation.Storyboard)(this.FindResource("FadeOutStoryboard"))).Clone();
                // Hide the page once fading out has finished
                FadeOutStoryboard.Completed += new EventHandler(sbFadeOut_Completed);
                // apply the fading
                outPage.BeginStoryboard(FadeOutStoryboard);

                // m_eLastPage records which page is fading out, so that sbFadeOut_Completed knows
                // which one to hide.
                switch (outPage.Name)
                {
                    case "SelectConfigurationsPage":
                        m_eLastPage = enumCurPage.SelectConfigurationsPage;
                        break;

                    case "NameConfigFilePage":
                        m_eLastPage = enumCurPage.NameConfigFilePage;
                        break;
                }
            }

            // The incoming page is made visible before its fade-in begins; otherwise a page hidden
            // by an earlier fade-out would animate unseen.
            if (null != inPage)
            {
                // make the new page visible as the fade in animation starts
                inPage.Visibility = Visibility.Visible;
                // show the new page with fade in storyboard in xaml
                inPage.BeginStoryboard((System.Windows.Media.Animation.Storyboard)(this.FindResource("FadeInStoryboard")));

                // m_eCurPage changes as soon as the switch starts, not when the fade ends, so
                // validity events go to the new page at once.
                switch (inPage.Name)
                {
                    case "SelectConfigurationsPage":
                        m_eCurPage = enumCurPage.SelectConfigurationsPage;
                        break;

                    case "NameConfigFilePage":
                        m_eCurPage = enumCurPage.NameConfigFilePage;
                        break;
                }
            }
        }

        void sbFadeOut_Completed(object sender, EventArgs e)
        {
            // Hidden, rather than Collapsed, removes the faded page from view while it keeps its
            // layout slot.
            switch (m_eLastPage)
            {
                case enumCurPage.SelectConfigurationsPage:
                    SelectConfigurationsPage.Visibility = Visibility.Hidden;
                    break;

                case enumCurPage.NameConfigFilePage:
                    NameConfigFilePage.Visibility = Visibility.Hidden;
                    break;
            }
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            // Prepare all necessary files and export files to the given folder

            m_bExportSuccessful = false;
            // The flags and the event are reset for each attempt. Reset clears a signal left from
            // an earlier attempt, so the worker waits for this attempt's timer or a close.
            m_bExportCanceledByUser = false;
            m_ToCompleteExportEvent.Reset();
            // The timer starts before the worker, so the three-second minimum is counted from the
            // click.
            m_ToCompleteExportTimer.Start();

            // ExportProc runs on its own thread and reports back through the dispatcher rather
            // than by return value.
            Thread t1 = new Thread(ExportProc);
            t1.Start();

            // This will be modal.
            // The export runs on a separate thread while this dialog is shown.
            m_dlgExportInProgress = new DialogGenericMsgBox2(
                WindowMain.GetMainWindow(),
                false,
                Properties.Resources.String_ProductName,
                string.Format(Properties.Resources.String_IE_ExportingConfig, Properties.Resources.String_ProductName),
                2,
                DialogGenericMsgBox2.enumButtons.Cancel,
                true);
            // ShowDialog blocks here while the worker runs. ExportCompletedOnUIThreadProc later
            // switches the box to an OK button, so this returns either when the user presses
            // Cancel during the export or OK on the result message.
            m_dlgExportInProgress.ShowDialog();

            try
            {
                // Cancel raises the flag that ExportProc checks between steps.
                // ExportCompletedOnUIThreadProc also checks it and then leaves the box untouched.
                if (DialogGenericMsgBox2.enumButtons.Cancel ==
                    m_dlgExportInProgress.m_ePressedButton)
                {
                    m_bExportCanceledByUser = true;
                }
                else if (DialogGenericMsgBox2.enumButtons.OK ==
                    m_dlgExportInProgress.m_ePressedButton)
                {
                    if (m_bExportSuccessful)
                    {
                        // The currently displayed message Box is to tell user
                        // the settings is exported successfully.

                        m_bOKButtonClicked = true;
                        // Closing from this branch makes DoIt return true.
                        this.Close();
                    }
                    else
                    {
                        // The currently displayed message Box is to tell user
                        // the settings cannot be exported successfully.
                        // Inside the ExportCompletedOnUIThreadProc callback the rollback
                        // has already been started, so let's just do nothing here.
                    }
                }
            }
            catch (Exception ex)
            {
                // If reading the result throws, the error is logged and the wizard closes as if
                // the export had succeeded.
                ISBNHULogger.GetLogger().Log(
                    ISBNHULogLevel.Error,
                    "UI-Export",
                    "m_dlgExportInProgress_Closing crash: {0}",
                    ex.Message);

                m_bOKButtonClicked = true;
                this.Close();
            }
        }

        // This is the callback function after the message loop
        // returns from the asynchronous procedure.
        private void ExportCompletedOnUIThreadProc(bool bSuccessful)
        {
            // Nothing is shown if the progress box was never created or if the user already
            // cancelled it.
            if(null != m_dlgExportInProgress && !m_bExportCanceledByUser)
            {
                if (bSuccessful)
                {
                    m_dlgExportInProgress.UpdateDialog(
                        Properties.Resources.String_IE_ExportingConfigSuccessful,
                        1,
                        DialogGenericMsgBox2.enumButtons.OK,
                        false);
                }
                else
                {
                    // On failure the box shows the reason ExportProc stored. The rollback runs on
                    // a separate thread, which leaves the UI thread free while files are deleted.
                    m_dlgExportInProgress.UpdateDialog(
                        m_strExportFailureReason,
                        1,
                        DialogGenericMsgBox2.enumButtons.OK,
                        false);
                    // Set up over here to roll back.
                    Thread t5 = new Thread(RollbackExportProc);
                    t5.Start();
                }
            }
        }

        void m_ToCompleteExportTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped at its first tick, so it signals only once per export.
            m_ToCompleteExportTimer.Stop();
            m_ToCompleteExportEvent.Set();
        }

        // This is the asynchronous procedure that exports the selected settings
        // and copies the configuration tool files to the chosen folder.
        private void ExportProc()
        {
            // This starts as false, so an empty target path or a caught exception reports failure.
            m_bExportSuccessful = false;

            // The choices made on the wizard pages are read from the ExportConfigurationsDS
            // resource.
            ExportConfigurationsDataSource ecDS =
                FindResource("ExportConfigurationsDS") as ExportConfigurationsDataSource;

            // An empty result skips the whole export. ExportProc then still waits on the event and
            // reports failure with whatever reason text is stored.
            string sFilename = CommonUtility.GetValidFullPathName(
                ecDS.DirectoryProperty,
                ecDS.FileNameProperty,
                Constants.DefFileExtention);

            if (!string.IsNullOrEmpty(sFilename))
            {
                // Each checked group adds its key with the value true. The settings file is
                // written only if at least one key was added, but tool files may still be copied
                // when none was.
                Hashtable Settings = new Hashtable();

                if (ecDS.UserPrivilegeCheckedProperty)
                {
                    Settings.Add(ExportImportSettingsDataFieldConstant.Settings_UserPrivilege,
                        true);
                }
                if (ecDS.LocalComputerMgmtCheckedProperty)
                {
                    Settings.Add(ExportImportSettingsDataFieldConstant.Settings_MyComputer_DisableLocalMgmt,
                        true);
                }
                if (ecDS.AdditionalSubnetsCheckedProperty)
                {
                    Settings.Add(ExportImportSettingsDataFieldConstant.Settings_MyNetwork_AdditionalSubnets,
                        true);
                }
                if (ecDS.MonitorDataBackupRestoreCheckedProperty)
                {
                    Settings.Add(ExportImportSettingsDataFieldConstant.Settings_MyNetwork_MonitorMSBackupRestoreCheckEnabled,
                        true);
                }
                if (ecDS.SecurityCenterRequiredListCheckedProperty)
                {
                    Settings.Add(ExportImportSettingsDataFieldConstant.Settings_MyNetwork_SecurityCenterList,
                        true);
                }
                if (ecDS.HDFreeSpaceThresholgCheckedProperty)
                {
                    Settings.Add(ExportImportSettingsDataFieldConstant.Settings_MyNetwork_HDFreeSpaceThreshold,
                        true);
                }
                if (ecDS.USBBlockingCheckedProperty)
                {
                    Settings.Add(ExportImportSettingsDataFieldConstant.MyComputer_USBBlocking,
                        true);
                }
                if (ecDS.SoftwareHealthMonitorCheckedProperty)
                {
                    Settings.Add(ExportImportSettingsDataFieldConstant.MyComputer_SecurityAppMonitor,
                        true);
                }
                if (ecDS.PowerUsageMonitorCheckedProperty)
                {
                    Settings.Add(ExportImportSettingsDataFieldConstant.MyComputer_PowerUsage,
                        true);
                }

                // The rollback lists are rebuilt for this attempt. Each destination is added
                // before its write or copy starts, so a copy that fails partway is still deleted
                // on rollback.
                m_FullFilenameToExport.Clear();
                m_FullFolderNameToExport.Clear();
                try
                {
                    if (Settings.Count > 0)
                    {
                        // Each cancel check returns from ExportProc outright, which skips the wait
                        // and the UI callback, so a cancelled export is neither reported nor
                        // rolled back.
                        if (m_bExportCanceledByUser)
                        {
                            return;
                        }
                        m_FullFilenameToExport.Add(sFilename);

                        ISBNetworkHealthUtility.SettingManager.SettingManager.ExportSettings(sFilename, Settings);
                    }

                    // Tool files are copied only when the provisioning tool box is checked and the
                    // target folder differs, ignoring case, from the application's own folder.
                    // Copying a file onto itself would make File.Copy throw.
                    string sCurrentDirectory = ISBNHUUtility.GetCurrentDirectory();
                    if (string.Compare(sCurrentDirectory,
                        ecDS.DirectoryProperty,
                        true) != 0
                        && ecDS.ProvisioningToolCheckedProperty)
                    {
                        if (m_bExportCanceledByUser)
                        {
                            return;
                        }
                        // Each file is copied from the application folder to the same name in the
                        // target folder. An existing copy is overwritten because the third
                        // argument is true.
                        string SolutionEXE = CommonUtility.GetValidFullPathName(sCurrentDirectory,
                            ITDConfigurationToolConstants.ProcessName,
                            ".exe");
                        string DestinationSolutionEXE = CommonUtility.GetValidFullPathName(ecDS.DirectoryProperty,
                            ITDConfigurationToolConstants.ProcessName,
                            ".exe");
                        m_FullFilenameToExport.Add(DestinationSolutionEXE);
                        File.Copy(SolutionEXE,
                            DestinationSolutionEXE,
                            true);


                        if (m_bExportCanceledByUser)
                        {
                            return;
                        }
                        string SolutionPlatformDetectionLib = CommonUtility.GetValidFullPathName(sCurrentDirectory,
                            ITDConfigurationToolConstants.PlatformDetectionLib,
                            ".dll");
                        string DestinationPlatformDetectionLib = CommonUtility.GetValidFullPathName(ecDS.DirectoryProperty,
                            ITDConfigurationToolConstants.PlatformDetectionLib,
                            ".dll");
                        m_FullFilenameToExport.Add(DestinationPlatformDetectionLib);
                        File.Copy(SolutionPlatformDetectionLib,
                            DestinationPlatformDetectionLib,
                            true);


                        if (m_bExportCanceledByUser)
                        {
                            return;
                        }
                        string SolutionCppHelper = CommonUtility.GetValidFullPathName(sCurrentDirectory,
                            ITDConfigurationToolConstants.CppHelperLib,
                            ".dll");
                        string DestinationCppHelper = CommonUtility.GetValidFullPathName(ecDS.DirectoryProperty,
                            ITDConfigurationToolConstants.CppHelperLib,
                            ".dll");
                        m_FullFilenameToExport.Add(DestinationCppHelper);
                        File.Copy(SolutionCppHelper,
                            DestinationCppHelper,
                            true);


                        if (m_bExportCanceledByUser)
                        {
                            return;
                        }
                        string SolutionISBUesm = CommonUtility.GetValidFullPathName(sCurrentDirectory,
                            ITDConfigurationToolConstants.ISBUesmLib,
                            ".dll");
                        string DestinationISBUesm = CommonUtility.GetValidFullPathName(ecDS.DirectoryProperty,
                            ITDConfigurationToolConstants.ISBUesmLib,
                            ".dll");
                        m_FullFilenameToExport.Add(DestinationISBUesm);
                        File.Copy(SolutionISBUesm,
                            DestinationISBUesm,
                            true);


                        if (m_bExportCanceledByUser)
                        {
                            return;
                        }
                        string SolutionMsvcr90 = CommonUtility.GetValidFullPathName(sCurrentDirectory,
                            ITDConfigurationToolConstants.msvcr90Lib,
                            ".dll");
                        string DestinationMsvcr90 = CommonUtility.GetValidFullPathName(ecDS.DirectoryProperty,
                            ITDConfigurationToolConstants.msvcr90Lib,
                            ".dll");
                        m_FullFilenameToExport.Add(DestinationMsvcr90);
                        File.Copy(SolutionMsvcr90,
                            DestinationMsvcr90,
                            true);


                        if (m_bExportCanceledByUser)
                        {
                            return;
                        }
                        string SolutionMsvcp90 = CommonUtility.GetValidFullPathName(sCurrentDirectory,
                            ITDConfigurationToolConstants.msvcp90Lib,
                            ".dll");
                        string DestinationMsvcp90 = CommonUtility.GetValidFullPathName(ecDS.DirectoryProperty,
                            ITDConfigurationToolConstants.msvcp90Lib,
                            ".dll");
                        m_FullFilenameToExport.Add(DestinationMsvcp90);
                        File.Copy(SolutionMsvcp90,
                            DestinationMsvcp90,
                            true);


                        if (m_bExportCanceledByUser)
                        {
                            return;
                        }
                        string SolutionMsvcm90 = CommonUtility.GetValidFullPathName(sCurrentDirectory,
                            ITDConfigurationToolConstants.msvcm90Lib,
                            ".dll");
                        string DestinationMsvcm90 = CommonUtility.GetValidFullPathName(ecDS.DirectoryProperty,
                            ITDConfigurationToolConstants.msvcm90Lib,
                            ".dll");
                        m_FullFilenameToExport.Add(DestinationMsvcm90);
                        File.Copy(SolutionMsvcm90,
                            DestinationMsvcm90,
                            true);


                        if (m_bExportCanceledByUser)
                        {
                            return;
                        }
                        string SolutionManifest = CommonUtility.GetValidFullPathName(sCurrentDirectory,
                            ITDConfigurationToolConstants.VC90Manifest,
                            ".manifest");
                        string DestinationManifest = CommonUtility.GetValidFullPathName(ecDS.DirectoryProperty,
                            ITDConfigurationToolConstants.VC90Manifest,
                            ".manifest");
                        m_FullFilenameToExport.Add(DestinationManifest);
                        File.Copy(SolutionManifest,
                            DestinationManifest,
                            true);


                        // EULA files are found by wildcard, so every matching variant present in
                        // the application folder is copied. Names are collected first, and each is
                        // checked for existence before copying.
                        ArrayList FileNames = new ArrayList();
                        DirectoryInfo di = new DirectoryInfo(sCurrentDirectory);
                        FileInfo[] fi = di.GetFiles("EULA*.rtf", SearchOption.TopDirectoryOnly);
                        foreach (FileInfo file in fi)
                        {
                            FileNames.Add(file.Name);
                        }

                        foreach (string strFileName in FileNames)
                        {
                            if (m_bExportCanceledByUser)
                            {
                                return;
                            }
                            string SolutionEULA = CommonUtility.GetValidFullPathName(sCurrentDirectory,
                                strFileName,
                                ".rtf");
                            if (File.Exists(SolutionEULA))
                            {
                                string DestinationEULA = CommonUtility.GetValidFullPathName(ecDS.DirectoryProperty,
                                    strFileName,
                                    ".rtf");
                                m_FullFilenameToExport.Add(DestinationEULA);
                                File.Copy(SolutionEULA,
                                    DestinationEULA,
                                    true);
                            }
                        }

                        {
                            FileNames.Clear();
                            // Getting-started documents are gathered the same way, using their own
                            // wildcard.
                            fi = di.GetFiles("ITDirector_GettingStarted*.mht", SearchOption.TopDirectoryOnly);
                            foreach (FileInfo file in fi)
                            {
                                FileNames.Add(file.Name);
                            }

                            foreach (string strFileName in FileNames)
                            {
                                if (m_bExportCanceledByUser)
                                {
                                    return;
                                }
                                string SolutionGSD = CommonUtility.GetValidFullPathName(sCurrentDirectory,
                                    strFileName,
                                    ".mht");
                                if (File.Exists(SolutionGSD))
                                {
                                    string DestinationGSD = CommonUtility.GetValidFullPathName(ecDS.DirectoryProperty,
                                        strFileName,
                                        ".mht");
                                    m_FullFilenameToExport.Add(DestinationGSD);
                                    File.Copy(SolutionGSD,
                                        DestinationGSD,
                                        true);
                                }
                            }

                            {
                                // Each listed culture folder is checked for the localized resource
                                // file, and a culture whose file is missing is skipped.
                                string[] CultureNames = new string[]
                                {
                                    "en-US",
                                    "ru-RU",
                                    "fr-FR",
                                    "pt-BR",
                                    "de-DE",
                                    "ja-JP",
                                    "zh-CHS"
                                };

                                for (int nIndex = 0; nIndex < CultureNames.Length; ++nIndex)
                                {
                                    if (m_bExportCanceledByUser)
                                    {
                                        return;
                                    }
                                    string sSolutionCultureDir = CommonUtility.GetValidFullPathName(sCurrentDirectory,
                                        CultureNames[nIndex],
                                        string.Empty);
                                    string SolutionCultureMui = CommonUtility.GetValidFullPathName(sSolutionCultureDir,
                                        ITDConfigurationToolConstants.ProcessMuiName,
                                        ".mui");
                                    if (File.Exists(SolutionCultureMui))
                                    {
                                        string sDestCultureDir = CommonUtility.GetValidFullPathName(ecDS.DirectoryProperty,
                                            CultureNames[nIndex],
                                            string.Empty);

                                        // Only folders that this export creates are recorded, so
                                        // rollback never deletes a culture folder that already
                                        // existed.
                                        if (!Directory.Exists(sDestCultureDir))
                                        {
                                            m_FullFolderNameToExport.Add(sDestCultureDir);
                                            Directory.CreateDirectory(sDestCultureDir);
                                        }

                                        string DestinationCultureMui = CommonUtility.GetValidFullPathName(sDestCultureDir,
                                            ITDConfigurationToolConstants.ProcessMuiName,
                                            ".mui");
                                        m_FullFilenameToExport.Add(DestinationCultureMui);
                                        File.Copy(SolutionCultureMui,
                                            DestinationCultureMui,
                                            true);
                                    }
                                }
                            }
                        }
                    }

                    // This is reached only when every step completed without an exception or a
                    // cancel return.
                    m_bExportSuccessful = true;
                }
                catch (IOException)
                {
                    // File and directory I/O errors land here, with a message listing two reasons.
                    // Any other exception adds a third reason.
                    m_strExportFailureReason = string.Format(Properties.Resources.String_IE_ExportErrorMsg1, Properties.Resources.String_ProductName_ITDConfigTool) +
                        "\r\n" + Properties.Resources.String_IE_ExportErrorReason1 +
                        "\r\n" + Properties.Resources.String_IE_ExportErrorReason2;
                }
                catch (Exception)
                {
                    m_strExportFailureReason = string.Format(Properties.Resources.String_IE_ExportErrorMsg1, Properties.Resources.String_ProductName_ITDConfigTool) +
                        "\r\n" + Properties.Resources.String_IE_ExportErrorReason1 +
                        "\r\n" + Properties.Resources.String_IE_ExportErrorReason2 +
                        "\r\n" + Properties.Resources.String_IE_ExportErrorReason3;
                }
            }

            // Wait until the timer fires or the dialog is closed,
            // which sets the event in OnClosed.
            m_ToCompleteExportEvent.WaitOne();

            // To show user something, resume UI thread and call
            // ExportCompletedOnUIThreadProc on the UI thread.
            ExportCompletedOnUIThread OnUIThread = new ExportCompletedOnUIThread(ExportCompletedOnUIThreadProc);
            // BeginInvoke queues the callback with the result as its argument and returns at once,
            // so the worker thread ends without waiting for the UI.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                OnUIThread,
                m_bExportSuccessful);
        }

        /// <summary>
        /// Reads the fields directly, so it sees the paths recorded by the most recent ExportProc
        /// run.
        /// </summary>
        private void RollbackExportProc()
        {
            // Runs on a separate thread to remove what has been exported so far
            RollbackExport(m_FullFilenameToExport, m_FullFolderNameToExport);
        }

        /// <summary>
        /// Files are deleted before folders, and folders are deleted with their contents. Entries
        /// that are not non-empty strings, or that no longer exist, are skipped. Any exception
        /// stops the remaining deletions without being reported.
        /// </summary>
        private void RollbackExport(ArrayList FullFilenameToExport, ArrayList FullFolderNameToExport)
        {
            try
            {
                foreach (object strElem in FullFilenameToExport)
                {
                    string sFilename = strElem as string;
                    if (!string.IsNullOrEmpty(sFilename)
                        && File.Exists(sFilename))
                    {
                        File.Delete(sFilename);
                    }
                }

                foreach (object strElem in FullFolderNameToExport)
                {
                    string sFoldername = strElem as string;
                    if (!string.IsNullOrEmpty(sFoldername)
                        && Directory.Exists(sFoldername))
                    {
                        Directory.Delete(sFoldername, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This closes the wizard. It is a different button from the Cancel in the progress box.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
        //-----------------------------------------------------------------------------------


        //-----------------------------------------------------------------------------------
        #region Event handlers for the sub-pages
        void SelectConfigurationsPage_m_InputValidChangedEvent(bool bAllInputsValid)
        {
            // Events from a page that is not shown are ignored, so a page in the background cannot
            // toggle Next.
            if (m_eCurPage == enumCurPage.SelectConfigurationsPage)
            {
                EnableNextButton(bAllInputsValid);
            }
        }

        void NameConfigFilePage_m_InputValidChangedEvent(bool bAllInputsValid)
        {
            // Likewise, Finish follows only the name page and only while that page is shown.
            if (m_eCurPage == enumCurPage.NameConfigFilePage)
            {
                EnableFinishButton(bAllInputsValid);
            }
        }
        #endregion
        //-----------------------------------------------------------------------------------


        //-----------------------------------------------------------------------------------
        #region Helper functions on this page and sub-pages
        private void EnableNextButton(bool bEnable)
        {
            // IsEnabled is written only when the value actually changes.
            if (NextButton.IsEnabled != bEnable)
            {
                NextButton.IsEnabled = bEnable;
            }
        }

        private void EnableFinishButton(bool bEnable)
        {
            if (FinishButton.IsEnabled != bEnable)
            {
                FinishButton.IsEnabled = bEnable;
            }
        }
        #endregion
        //-----------------------------------------------------------------------------------

        private ArrayList m_FullFilenameToExport = new ArrayList();

        /// <summary>
        /// Holds the folders created by the export, kept alongside the file list so that rollback
        /// can delete them.
        /// </summary>
        private ArrayList m_FullFolderNameToExport = new ArrayList();

        //-----------------------------------------------------------------------------------
        #region Member variables
        private delegate void ExportCompletedOnUIThread(bool bSuccessful);

        /// <summary>
        /// Identifies the wizard pages. SwitchPage maps grid names to these values.
        /// </summary>
        private enum enumCurPage
        {
            /// <summary>
            /// Used only as m_eLastPage's initial value; sbFadeOut_Completed hides nothing for it.
            /// </summary>
            None,
            SelectConfigurationsPage,
            NameConfigFilePage,
        };

        /// <summary>
        /// The page currently shown, changed by SwitchPage when a fade-in starts.
        /// </summary>
        private enumCurPage m_eCurPage;

        /// <summary>
        /// The page most recently faded out, read by sbFadeOut_Completed.
        /// </summary>
        private enumCurPage m_eLastPage;

        /// <summary>
        /// Written by the worker thread and read on the UI thread after the result is posted.
        /// </summary>
        private bool m_bExportSuccessful;

        /// <summary>
        /// Set on the UI thread when the progress box is cancelled; the worker polls it between
        /// copy steps.
        /// </summary>
        private bool m_bExportCanceledByUser;

        /// <summary>
        /// Filled by ExportProc's catch blocks and shown by ExportCompletedOnUIThreadProc.
        /// </summary>
        private string m_strExportFailureReason = string.Empty;

        /// <summary>
        /// The progress box from the latest Finish, updated in place with the result.
        /// </summary>
        private DialogGenericMsgBox2 m_dlgExportInProgress;

        /// <summary>
        /// An auto-reset event: WaitOne consumes the signal, so each wait needs a fresh Set from
        /// the timer or from OnClosed.
        /// </summary>
        private AutoResetEvent m_ToCompleteExportEvent = new AutoResetEvent(false);

        /// <summary>
        /// A one-shot timer with a three-second interval that releases the worker through
        /// m_ToCompleteExportEvent.
        /// </summary>
        private DispatcherTimer m_ToCompleteExportTimer;
        #endregion
        //-----------------------------------------------------------------------------------
    }
}
