/*
 * Lets the user pick a saved configuration file, see which settings it holds, choose a subset and
 * apply it. BrowseButton_Click loads the file into m_htConfigurations and marks each recognised
 * setting in the shared ImportConfigurationsDataSource resource. For the software health monitor
 * setting, it also trims the file's choices to what this machine offers. The check box handlers
 * keep each group's aggregate box in step with its members and report validity through
 * m_InputValidChangedEvent. ConfigurationItem_Click shows one detail panel at a time from the map.
 * ApplyConfigurations then removes unchosen entries from that same map, queues activations and
 * passes what remains to SettingManager.ImportSettings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ISBNetworkHealthUtility;
using System.Collections.ObjectModel;
using System.IO;
using ISBNetworkHealthUtility.SettingManager;
using MelsaVex.Helper.Constant;
using Microsoft.Win32;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Setting;
using ISBNetworkHealthUtility.Configuration;
using MelsaVex.Provider.ActivationHelper;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Interaction logic for PageImSelectConfigurations.xaml
    /// </summary>
    public partial class PageImSelectConfigurations : Grid
    {
        #region Delegate functions
        /// <summary>
        /// Signature of the validity notification. The argument is true only when the file name box
        /// is non-empty and IsValidConfigFile finds at least one item that is both checked and
        /// supported. UpdateInputValid computes it and raises it.
        /// </summary>
        public delegate void InputValidChanged(bool bAllInputsValid);
        /// <summary>
        /// Private backing delegate for m_InputValidChangedEvent. It stays null until a subscriber
        /// is added, which is why UpdateInputValid tests it before invoking.
        /// </summary>
        private event InputValidChanged g;

        /// <summary>
        /// Public face of g with explicit accessors. Outside code can subscribe and unsubscribe,
        /// but it cannot raise the notification or replace the subscriber list.
        /// </summary>
        public event InputValidChanged m_InputValidChangedEvent
        {
            add { g += value; }
            remove { g -= value; }
        }
        #endregion

        /// <summary>
        /// Settings read from the chosen file, keyed by ExportImportSettingsDataFieldConstant
        /// names, and every value read in this code is itself a Hashtable of sub-keys. It is
        /// refilled on each successful browse and edited in place for the software health monitor
        /// entry. ApplyConfigurations prunes it and then passes it by reference to
        /// SettingManager.ImportSettings.
        /// </summary>
        private Hashtable m_htConfigurations;
        /// <summary>
        /// The detail panel currently shown. SwitchDetailInfoPanel hides this one before showing
        /// another, so only one detail panel is visible at a time.
        /// </summary>
        private StackPanel m_CurrentDetailInfoPanel;

        /// <summary>
        /// Sets localized button captions, starts with the empty detail panel showing, and wires
        /// the handlers. Items in the settings group share SettingConfigurations_Clicked and items
        /// in the computer group share MyComputerConfigurations_Clicked. That way, each group's
        /// aggregate check box is recomputed whichever member changes.
        /// </summary>
        public PageImSelectConfigurations()
        {
            InitializeComponent();
            // Five detail buttons get localized captions here, reusing usage-name resources that
            // some of the not-supported texts below also use.
            SecurityCenterListButton.Content = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Basic;
            MonitorDataBackupRestoreButton.Content = iSBNetworkHealthUtility.Properties.Resources.String_Usage_BackupRestore;
            USBBlockingButton.Content = iSBNetworkHealthUtility.Properties.Resources.String_Usage_USBBlocking;
            SoftwareHealthMonitorButton.Content = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv;
            PowerUsageButton.Content = iSBNetworkHealthUtility.Properties.Resources.String_Usage_PowerMonitor;

			// Created empty, so code reading or pruning the map before any file is loaded finds no
			// entries instead of a null reference.
			m_htConfigurations = new Hashtable();
            // Seeded with NoDetailInfoPanel, so the first switch to a real detail panel hides it.
            // Switching back to it while it is current does nothing.
            m_CurrentDetailInfoPanel = NoDetailInfoPanel;
            ConfigFilenameTextBox.TextChanged += new TextChangedEventHandler(ConfigFilenameTextBox_TextChanged);
            BrowseButton.Click += new RoutedEventHandler(BrowseButton_Click);
            // Each aggregate check box gets two handlers. On mouse release the preview handler
            // runs first and sets the member check boxes. Then Click, raised by the button
            // afterwards, recomputes validity.
            AllSettingConfigurationsCheckBox.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(AllSettingConfigurationsCheckBox_PreviewMouseLeftButtonUp);
            AllSettingConfigurationsCheckBox.Click += new RoutedEventHandler(AllSettingConfigurationsCheckBox_Click);
            AllMyComputerConfigurationsCheckBox.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(AllMyComputerConfigurationsCheckBox_PreviewMouseLeftButtonUp);
            AllMyComputerConfigurationsCheckBox.Click += new RoutedEventHandler(AllMyComputerConfigurationsCheckBox_Click);
            // Member check boxes only report through Click, so setting their IsChecked from code
            // elsewhere on the page does not run these handlers.
            UserPrivilegeConfigCheckBox.Click += new RoutedEventHandler(SettingConfigurations_Clicked);
            LocalMgmtConfigCheckBox.Click += new RoutedEventHandler(SettingConfigurations_Clicked);
            AdditionalSubnetsConfigCheckBox.Click += new RoutedEventHandler(SettingConfigurations_Clicked);
            MonitorDataBackupRestoreCheckBox.Click += new RoutedEventHandler(SettingConfigurations_Clicked);
            SecurityCenterConfigCheckBox.Click += new RoutedEventHandler(SettingConfigurations_Clicked);
            HDFreeSpaceConfigCheckBox.Click += new RoutedEventHandler(SettingConfigurations_Clicked);
            USBBlockingConfigCheckBox.Click += new RoutedEventHandler(MyComputerConfigurations_Clicked);
            SoftwareHealthMonitorConfigCheckBox.Click += new RoutedEventHandler(MyComputerConfigurations_Clicked);
            PowerUsageConfigCheckBox.Click += new RoutedEventHandler(MyComputerConfigurations_Clicked);
        }

        /// <summary>
        /// Typing or clearing the file name re-evaluates validity at once. An empty box always
        /// reports false whatever the selections.
        /// </summary>
        private void ConfigFilenameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateInputValid();
        }

        /// <summary>
        /// Loads a configuration file chosen in an open-file dialog. After resetting the page, it
        /// enumerates the file into m_htConfigurations and marks each recognised key as present in
        /// the data source, along with whether this machine supports it. It then refreshes the
        /// enable states, the aggregate boxes and the shown detail panel. Cancelling the dialog
        /// leaves everything untouched; a file that fails to enumerate shows an error and leaves
        /// the page reset and disabled.
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofDlg = new Microsoft.Win32.OpenFileDialog();
            ofDlg.Title = iSBNetworkHealthUtility.Properties.Resources.String_IE_SelectConfigFileDlgTitle;
            ofDlg.DefaultExt = Constants.DefFileExtention;
            ofDlg.Filter = iSBNetworkHealthUtility.Properties.Resources.String_IE_SaveConfigFileDlgFilter;

            if (ofDlg.ShowDialog() == true)
            {
                // The reset happens before parsing, so Checked marks from a previously loaded file
                // are gone once a new file is picked, even when that file turns out to be invalid.
                RestoreConfigSelectionPanel();

                // The data source is the shared instance declared in the application resources. Every
                // binding on the page reads from this same object.
                ImportConfigurationsDataSource ds = FindResource("ImportConfigurationsDS") as ImportConfigurationsDataSource;
                // The chosen path is stored in the data source even if enumeration fails below.
                ds.FullPathFilenameProperty = ofDlg.FileName;

                // Feature set of the local platform, read once. The loop reuses it for both the
                // software health monitor and the USB blocking support checks.
                int nAmtFeatures = InventoryQueryEngine.GetLocalAmtFeatureSet();
                // Cleared before enumeration so that only what this call puts in the map is seen
                // afterwards.
                m_htConfigurations.Clear();

                // A false return is treated as an invalid file; only on true are the entries
                // walked.
                if (SettingManager.EnumerateSettingsFromFile(ofDlg.FileName, ref m_htConfigurations))
                {
                    foreach (DictionaryEntry entry in m_htConfigurations)
                    {
                        // Keys are matched against the known setting names with a case-insensitive
                        // comparison. A key matching none of them is ignored here but stays in the
                        // map, and ApplyConfigurations never removes it. Each match sets that
                        // setting's Checked flag in the data source.
                        if (string.Compare(entry.Key.ToString(), ExportImportSettingsDataFieldConstant.MyComputer_PowerUsage, true) == 0)
                        {
                            ds.PowerUsageMonitorCheckedProperty = true;
                        }
                        else if (string.Compare(entry.Key.ToString(), ExportImportSettingsDataFieldConstant.MyComputer_SecurityAppMonitor, true) == 0)
                        {
                            ds.SoftwareHealthMonitorCheckedProperty = true;

                            try
                            {
                                // The file's software health monitor part is only examined when
                                // the platform reports the usage available. Otherwise the setting
                                // is marked unsupported without looking at its content.
                                if (PlatformSKU.IsUsageAvailable(nAmtFeatures, ITDUsage.SoftwareHealthMonitor) == PSkuErrorCode.Success)
                                {
                                    // Parsed from the string nested inside the file's entry; null
                                    // when that sub-entry is missing or empty.
                                    SecurityAppMonitorConfigDataObject shmConfigInFile = GetSHMConfigFromConfigFile();

                                    SecurityAppMonitorConfigDataObject currentShmConfig = null;
                                    SATConfiguration satConfiguration = SATConfiguration.GetConfiguration();
                                    if (satConfiguration != null)
                                    {
                                        currentShmConfig = satConfiguration.GetSecurityAppMonitorConfiguration() as SecurityAppMonitorConfigDataObject;
                                    }

                                    // Trimming only happens when both configurations could be read
                                    // and the file's configuration is enabled; a disabled one is
                                    // kept as it is. Trimming clears any category the file selects
                                    // that this machine does not report as available.
                                    if ((shmConfigInFile != null) && (currentShmConfig != null) && shmConfigInFile.bIsEnabled)
                                    {
                                        bool bChanged = false;
                                        // Example: the file selects Firewall and AntiVirus, but
                                        // only the firewall is available here. AntiVirus is
                                        // cleared and bChanged becomes true. The bIsEnabled
                                        // recomputed below stays true because Firewall remains
                                        // selected.
                                        if (shmConfigInFile.Firewall.bIsSelected && !currentShmConfig.Firewall.bIsAvailable)
                                        {
                                            shmConfigInFile.Firewall.bIsSelected = false;
                                            bChanged = true;
                                        }
                                        if (shmConfigInFile.AntiVirus.bIsSelected && !currentShmConfig.AntiVirus.bIsAvailable)
                                        {
                                            shmConfigInFile.AntiVirus.bIsSelected = false;
                                            bChanged = true;
                                        }
                                        // AntiSpyware is cleared in two cases: the machine lacks
                                        // it, or it is available but the OS major version is below
                                        // 6.
                                        if (shmConfigInFile.AntiSpyware.bIsSelected)
                                        {
                                            if (currentShmConfig.AntiSpyware.bIsAvailable)
                                            {
                                                //XP does not support Anit-Spyware status configuration.
                                                if (Environment.OSVersion.Version.Major < 6)
                                                {
                                                    shmConfigInFile.AntiSpyware.bIsSelected = false;
                                                    bChanged = true;
                                                }
                                            }
                                            else
                                            {
                                                shmConfigInFile.AntiSpyware.bIsSelected = false;
                                                bChanged = true;
                                            }
                                        }

                                        // When nothing was cleared, the map keeps the file's
                                        // original string untouched.
                                        if (bChanged)
                                        {
                                            //update in-memory config map

                                            shmConfigInFile.bIsEnabled = shmConfigInFile.Firewall.bIsSelected || shmConfigInFile.AntiVirus.bIsSelected || shmConfigInFile.AntiSpyware.bIsSelected;

                                            // bIsEnabled was just recomputed as the OR of the
                                            // three selections, so a file whose only selected
                                            // category was cleared now carries a disabled
                                            // configuration. The re-serialized object replaces the
                                            // string inside the nested table, the same place
                                            // GetSHMConfigFromConfigFile reads. Later detail views
                                            // and the final import therefore both see the trimmed
                                            // version.
                                            Hashtable myComputer = m_htConfigurations[ExportImportSettingsDataFieldConstant.MyComputer_SecurityAppMonitor] as Hashtable;
                                            if (myComputer != null)
                                            {
                                                string strUpdatedSHMConfigString = BaseDataObject.Serialize(shmConfigInFile);
                                                myComputer[ExportImportSettingsDataFieldConstant.MyComputer_SecurityAppMonitor] = strUpdatedSHMConfigString;
                                            }
                                        }
                                    }

                                    // Supported is set true whenever the usage check passes,
                                    // whether or not any trimming took place.
                                    ds.SoftwareHealthMonitorSupportedProperty = true;
                                }
                                else
                                {
                                    ds.SoftwareHealthMonitorSupportedProperty = false;
                                }
                            }
                            catch
                            {
                                ds.SoftwareHealthMonitorSupportedProperty = false; //in case of IPCClass not being available.
                            }
                        }
                        else if (string.Compare(entry.Key.ToString(), ExportImportSettingsDataFieldConstant.MyComputer_USBBlocking, true) == 0)
                        {
                            ds.USBBlockingCheckedProperty = true;
                            // USB blocking support follows the same platform feature check used
                            // above for the software health monitor.
                            ds.USBBlockingSupportedProperty = (PlatformSKU.IsUsageAvailable(nAmtFeatures, ITDUsage.USBBlock) == PSkuErrorCode.Success);
                        }
                        else if (string.Compare(entry.Key.ToString(), ExportImportSettingsDataFieldConstant.Settings_MyComputer_DisableLocalMgmt, true) == 0)
                        {
                            ds.LocalComputerMgmtCheckedProperty = true;
                        }
                        else if (string.Compare(entry.Key.ToString(), ExportImportSettingsDataFieldConstant.Settings_MyNetwork_AdditionalSubnets, true) == 0)
                        {
                            ds.AdditionalSubnetsCheckedProperty = true;
                            // This and the next three network-side settings count as supported
                            // only in full install mode, independent of the file's contents.
                            ds.AdditionalSubnetsSupportedProperty = CommonUtility.IsFullInstallMode();
                        }
                        else if (string.Compare(entry.Key.ToString(), ExportImportSettingsDataFieldConstant.Settings_MyNetwork_MonitorMSBackupRestoreCheckEnabled, true) == 0)
                        {
                            ds.MonitorDataBackupRestoreCheckedProperty = true;
                            ds.MonitorDataBackupRestoreSupportedProperty = CommonUtility.IsFullInstallMode();
                        }
                        else if (string.Compare(entry.Key.ToString(), ExportImportSettingsDataFieldConstant.Settings_MyNetwork_HDFreeSpaceThreshold, true) == 0)
                        {
                            ds.HDFreeSpaceThresholgCheckedProperty = true;
                            ds.HDFreeSpaceThresholgSupportedProperty = CommonUtility.IsFullInstallMode();
                        }
                        else if (string.Compare(entry.Key.ToString(), ExportImportSettingsDataFieldConstant.Settings_MyNetwork_SecurityCenterList, true) == 0)
                        {
                            ds.SecurityCenterRequiredListCheckedProperty = true;
                            ds.SecurityCenterRequiredListSupportedProperty = CommonUtility.IsFullInstallMode();
                        }
                        else if (string.Compare(entry.Key.ToString(), ExportImportSettingsDataFieldConstant.Settings_UserPrivilege, true) == 0)
                        {
                            // User privilege, local management and power usage only get their
                            // Checked flag in this loop; their Supported flags are not written
                            // here.
                            ds.UserPrivilegeCheckedProperty = true;
                        }
                    }

                    // Runs after every key has been processed, so enable states and aggregate
                    // boxes are computed from the complete set of flags.
                    UpdateConfigItemsSelection();
                    // Shows details for the first present item straight away.
                    SetDefaultFocus();
                }
                else
                {
                    // The page stays in the reset state left by RestoreConfigSelectionPanel, so no
                    // items can be chosen until another file loads successfully.
                    DialogGenericMsgBox dlg = new DialogGenericMsgBox(iSBNetworkHealthUtility.Properties.Resources.String_ProductName,
                                                                      iSBNetworkHealthUtility.Properties.Resources.String_IE_InvalidConfigFileText, false, false);
                    dlg.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Clears every Checked flag in the data source, including both aggregate ones. It then
        /// disables all item panels, shows the empty detail panel and disables the whole selection
        /// area. Called before each new file is parsed.
        /// </summary>
        private void RestoreConfigSelectionPanel()
        {
            ImportConfigurationsDataSource ds = FindResource("ImportConfigurationsDS") as ImportConfigurationsDataSource;
            ds.UserPrivilegeCheckedProperty = false;
            ds.LocalComputerMgmtCheckedProperty = false;
            ds.AdditionalSubnetsCheckedProperty = false;
            ds.MonitorDataBackupRestoreCheckedProperty = false;
            ds.SecurityCenterRequiredListCheckedProperty = false;
            ds.HDFreeSpaceThresholgCheckedProperty = false;
            ds.AllSettingConfigurationsCheckedProperty = false;
            ds.USBBlockingCheckedProperty = false;
            ds.SoftwareHealthMonitorCheckedProperty = false;
            ds.PowerUsageMonitorCheckedProperty = false;
            ds.AllComputerConfigurationsCheckedProperty = false;
            // With all flags false, this disables every item panel and both group panels.
            UpdateConfigItemEnableState();
            SwitchDetailInfoPanel(NoDetailInfoPanel);
            // Disabled last; UpdateConfigItemsSelection re-enables it after a successful load.
            ChooseConfigsPanel.IsEnabled = false;
        }

        /// <summary>
        /// Reads the software health monitor configuration from m_htConfigurations. The data sits
        /// two levels deep: the top-level entry is a Hashtable, and the serialized string is stored
        /// inside it under the same key. Returns null when the entry or the inner string is
        /// missing, or when the result is not of the expected type. It catches nothing itself, so
        /// any exception from deserialization reaches the caller.
        /// </summary>
        private SecurityAppMonitorConfigDataObject GetSHMConfigFromConfigFile()
        {
            SecurityAppMonitorConfigDataObject  shmConfigObj  = null;

            Hashtable myComputer = m_htConfigurations[ExportImportSettingsDataFieldConstant.MyComputer_SecurityAppMonitor] as Hashtable;
            if (myComputer != null) 
            {
                string myShmString = myComputer[ExportImportSettingsDataFieldConstant.MyComputer_SecurityAppMonitor] as string;
                if (!string.IsNullOrEmpty(myShmString))
                {
                    shmConfigObj = BaseDataObject.Deserialize(typeof(SecurityAppMonitorConfigDataObject), myShmString) as SecurityAppMonitorConfigDataObject;
                }
            }

            return shmConfigObj;
        }

        /// <summary>
        /// Mirrors the data source's Checked flags onto the panels. Each item panel is enabled
        /// exactly when its flag is true, and each group panel when any member's flag is true.
        /// Example: a file holding only USB blocking and power usage enables those two item panels
        /// and the computer group panel, while the settings group panel stays disabled.
        /// </summary>
        private void UpdateConfigItemEnableState()
        {
            ImportConfigurationsDataSource ds = FindResource("ImportConfigurationsDS") as ImportConfigurationsDataSource;
            AllSettingConfigurationsPanel.IsEnabled = ds.UserPrivilegeCheckedProperty || ds.LocalComputerMgmtCheckedProperty || ds.AdditionalSubnetsCheckedProperty || ds.MonitorDataBackupRestoreCheckedProperty || ds.SecurityCenterRequiredListCheckedProperty || ds.HDFreeSpaceThresholgCheckedProperty;
            UserPrivilegeConfigPanel.IsEnabled = ds.UserPrivilegeCheckedProperty;
            LocalMgmtConfigPanel.IsEnabled = ds.LocalComputerMgmtCheckedProperty;
            AdditionalSubnetsConfigPanel.IsEnabled = ds.AdditionalSubnetsCheckedProperty;
            MonitorDataBackupRestoreConfigPanel.IsEnabled = ds.MonitorDataBackupRestoreCheckedProperty;
            SecurityCenterConfigPanel.IsEnabled = ds.SecurityCenterRequiredListCheckedProperty;
            HDFreeSpaceConfigPanel.IsEnabled = ds.HDFreeSpaceThresholgCheckedProperty;
            AllMyComputerConfigurationsPanel.IsEnabled = ds.USBBlockingCheckedProperty || ds.SoftwareHealthMonitorCheckedProperty || ds.PowerUsageMonitorCheckedProperty;
            USBBlockingConfigPanel.IsEnabled = ds.USBBlockingCheckedProperty;
            SoftwareHealthMonitorConfigPanel.IsEnabled = ds.SoftwareHealthMonitorCheckedProperty;
            PowerUsageConfigPanel.IsEnabled = ds.PowerUsageMonitorCheckedProperty;
        }

        private void UpdateConfigItemsSelection()
        {
            // Enabled before the aggregate boxes are worked out. The Clicked handlers read the
            // member check boxes' IsEnabled, and WPF reports false for any element under a
            // disabled ancestor.
            ChooseConfigsPanel.IsEnabled = true;
            UpdateConfigItemEnableState();
            if (AllSettingConfigurationsPanel.IsEnabled)
            {
                // Passing the page as sender skips the handler's switch. Only the aggregate state
                // and validity are recomputed, with no detail panel switch.
                SettingConfigurations_Clicked(this, null);
            }
            else
            {
                // A group with no present items shows its aggregate box unchecked.
                AllSettingConfigurationsCheckBox.IsChecked = false;
            }

            if (AllMyComputerConfigurationsPanel.IsEnabled)
            {
                MyComputerConfigurations_Clicked(this, null);
            }
            else
            {
                AllMyComputerConfigurationsCheckBox.IsChecked = false;
            }

            // Final state: the selection area stays enabled only if the file held at least one
            // recognised setting.
            ChooseConfigsPanel.IsEnabled = IsAnySettingSelected();
        }

        /// <summary>
        /// Shows details for the first present item by raising Click on that item's button, in a
        /// fixed order with the settings group before the computer group. ConfigurationItem_Click
        /// switches on these same button names. When no item panel is enabled nothing happens and
        /// the empty detail panel stays.
        /// </summary>
        private void SetDefaultFocus()
        {
            if (UserPrivilegeConfigPanel.IsEnabled == true)
            {
                // Raising Click this way runs the button's Click handlers as a real click would,
                // without moving keyboard focus.
                UserPrivilegeButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (LocalMgmtConfigPanel.IsEnabled == true)
            {
                LocalMgmtButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (AdditionalSubnetsConfigPanel.IsEnabled == true)
            {
                AdditionalSubnetsButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (MonitorDataBackupRestoreConfigPanel.IsEnabled == true)
            {
                MonitorDataBackupRestoreButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (SecurityCenterConfigPanel.IsEnabled == true)
            {
                SecurityCenterListButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (HDFreeSpaceConfigPanel.IsEnabled == true)
            {
                HDFreeSapceButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (USBBlockingConfigPanel.IsEnabled == true)
            {
                USBBlockingButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (SoftwareHealthMonitorConfigPanel.IsEnabled == true)
            {
                SoftwareHealthMonitorButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (PowerUsageConfigPanel.IsEnabled == true)
            {
                PowerUsageButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// True when at least one item is both checked and supported. Example: a file holding only
        /// USB blocking, on a platform whose feature check failed, gives Checked true but Supported
        /// false. This then returns false and the page reports invalid input.
        /// </summary>
        private bool IsValidConfigFile()
        {
            ImportConfigurationsDataSource ds = FindResource("ImportConfigurationsDS") as ImportConfigurationsDataSource;
            if ((ds.UserPrivilegeCheckedProperty && ds.UserPrivilegeSupportedProperty) ||
                (ds.LocalComputerMgmtCheckedProperty && ds.LocalComputerMgmtSupportedProperty) ||
                (ds.AdditionalSubnetsCheckedProperty && ds.AdditionalSubnetsSupportedProperty) ||
                (ds.MonitorDataBackupRestoreCheckedProperty && ds.MonitorDataBackupRestoreSupportedProperty) ||
                (ds.SecurityCenterRequiredListCheckedProperty && ds.SecurityCenterRequiredListSupportedProperty) ||
                (ds.HDFreeSpaceThresholgCheckedProperty && ds.HDFreeSpaceThresholgSupportedProperty) ||
                (ds.USBBlockingCheckedProperty && ds.USBBlockingSupportedProperty) ||
                (ds.SoftwareHealthMonitorCheckedProperty && ds.SoftwareHealthMonitorSupportedProperty) ||
                (ds.PowerUsageMonitorCheckedProperty && ds.PowerUsageMonitorSupportedProperty))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Like IsValidConfigFile but ignores support: true when any item's Checked flag is set.
        /// Right after a load, that means the file held at least one recognised setting.
        /// </summary>
        private bool IsAnySettingSelected()
        {
            ImportConfigurationsDataSource ds = FindResource("ImportConfigurationsDS") as ImportConfigurationsDataSource;
            return ds.UserPrivilegeCheckedProperty ||
                   ds.LocalComputerMgmtCheckedProperty ||
                   ds.AdditionalSubnetsCheckedProperty ||
                   ds.MonitorDataBackupRestoreCheckedProperty ||
                   ds.SecurityCenterRequiredListCheckedProperty ||
                   ds.HDFreeSpaceThresholgCheckedProperty ||
                   ds.USBBlockingCheckedProperty ||
                   ds.SoftwareHealthMonitorCheckedProperty ||
                   ds.PowerUsageMonitorCheckedProperty;
        }

        /// <summary>
        /// Runs before the button's own toggle on mouse release, so the value written here is what
        /// that toggle starts from. WPF's toggle turns false into true and null into false, so
        /// presetting false ends checked and presetting null ends unchecked, whatever IsThreeState
        /// is. Trace: from indeterminate or unchecked, every enabled member is checked and the box
        /// ends checked; from checked, they are unchecked and it ends unchecked.
        /// </summary>
        private void AllSettingConfigurationsCheckBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (AllSettingConfigurationsCheckBox.IsChecked == null)
            {
                EnableAllSettingConfiguration(true);
                AllSettingConfigurationsCheckBox.IsChecked = false;
            }
            else if (AllSettingConfigurationsCheckBox.IsChecked == true)
            {
                EnableAllSettingConfiguration(false);
                AllSettingConfigurationsCheckBox.IsChecked = null;
            }
            else if (AllSettingConfigurationsCheckBox.IsChecked == false)
            {
                EnableAllSettingConfiguration(true);
                AllSettingConfigurationsCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Member check boxes set from code in the preview handler raise no Click, so validity is
        /// recomputed here once the aggregate toggle is done.
        /// </summary>
        private void AllSettingConfigurationsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            UpdateInputValid();
        }

        /// <summary>
        /// Same preset-then-toggle scheme as the settings group's preview handler, applied to the
        /// three computer items.
        /// </summary>
        private void AllMyComputerConfigurationsCheckBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (AllMyComputerConfigurationsCheckBox.IsChecked == null)
            {
                EnableAllMyComputerConfiguration(true);
                AllMyComputerConfigurationsCheckBox.IsChecked = false;
            }
            else if (AllMyComputerConfigurationsCheckBox.IsChecked == true)
            {
                EnableAllMyComputerConfiguration(false);
                AllMyComputerConfigurationsCheckBox.IsChecked = null;
            }
            else if (AllMyComputerConfigurationsCheckBox.IsChecked == false)
            {
                EnableAllMyComputerConfiguration(true);
                AllMyComputerConfigurationsCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Recomputes validity after the computer group's aggregate toggle completes.
        /// </summary>
        private void AllMyComputerConfigurationsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            UpdateInputValid();
        }

        /// <summary>
        /// Recomputes the settings group's aggregate box from its six members. When a member box
        /// was the sender, it then shows that member's details, and finally it reports validity.
        /// Disabled members pass both tests, so they never stop the aggregate from reading all
        /// checked or all unchecked.
        /// </summary>
        private void SettingConfigurations_Clicked(object sender, RoutedEventArgs e)
        {
            // All enabled members checked gives true. Example: privilege and local management are
            // enabled and checked, and the other four are disabled; both pass, the rest pass for
            // being disabled, so the aggregate is checked. If every member were disabled this
            // first test would pass, but UpdateConfigItemsSelection only calls here when the group
            // panel is enabled.
            if (((UserPrivilegeConfigCheckBox.IsEnabled == false) || (UserPrivilegeConfigCheckBox.IsChecked == true)) &&
                ((LocalMgmtConfigCheckBox.IsEnabled == false) || (LocalMgmtConfigCheckBox.IsChecked == true)) &&
                ((AdditionalSubnetsConfigCheckBox.IsEnabled == false) || (AdditionalSubnetsConfigCheckBox.IsChecked == true)) &&
                ((MonitorDataBackupRestoreCheckBox.IsEnabled == false) || (MonitorDataBackupRestoreCheckBox.IsChecked == true)) &&
                ((SecurityCenterConfigCheckBox.IsEnabled == false) || (SecurityCenterConfigCheckBox.IsChecked == true)) &&
                ((HDFreeSpaceConfigCheckBox.IsEnabled == false) || (HDFreeSpaceConfigCheckBox.IsChecked == true)))
            {
                AllSettingConfigurationsCheckBox.IsChecked = true;
            }
            else if (((UserPrivilegeConfigCheckBox.IsEnabled == false) || (UserPrivilegeConfigCheckBox.IsChecked == false)) &&
                ((LocalMgmtConfigCheckBox.IsEnabled == false) || (LocalMgmtConfigCheckBox.IsChecked == false)) &&
                ((AdditionalSubnetsConfigCheckBox.IsEnabled == false) || (AdditionalSubnetsConfigCheckBox.IsChecked == false)) &&
                ((MonitorDataBackupRestoreCheckBox.IsEnabled == false) || (MonitorDataBackupRestoreCheckBox.IsChecked == false)) &&
                ((SecurityCenterConfigCheckBox.IsEnabled == false) || (SecurityCenterConfigCheckBox.IsChecked == false)) &&
                ((HDFreeSpaceConfigCheckBox.IsEnabled == false) || (HDFreeSpaceConfigCheckBox.IsChecked == false)))
            {
                // All enabled members unchecked gives false.
                AllSettingConfigurationsCheckBox.IsChecked = false;
            }
            else
            {
                // Any mix of checked and unchecked enabled members gives null, the indeterminate
                // state.
                AllSettingConfigurationsCheckBox.IsChecked = null;
            }

            // The sender is only a CheckBox for real member clicks; calls from code pass the page
            // and skip the detail switch.
            CheckBox senderCheckBox = sender as CheckBox;
            if (senderCheckBox != null)
            {
                // Matched by element name, so renaming a member check box without updating these
                // strings stops its detail panel from following clicks.
                switch (senderCheckBox.Name)
                {
                    case "UserPrivilegeConfigCheckBox":
                        UserPrivilegeButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    case "LocalMgmtConfigCheckBox":
                        LocalMgmtButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    case "AdditionalSubnetsConfigCheckBox":
                        AdditionalSubnetsButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    case "MonitorDataBackupRestoreCheckBox":
                        MonitorDataBackupRestoreButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    case "SecurityCenterConfigCheckBox":
                        SecurityCenterListButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    case "HDFreeSpaceConfigCheckBox":
                        HDFreeSapceButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                }
            }

            // Validity comes last, after the aggregate box has its new state.
            UpdateInputValid();
        }

        /// <summary>
        /// Computer-group counterpart of SettingConfigurations_Clicked with the same
        /// disabled-member rule. USB blocking, software health monitor and power usage decide the
        /// aggregate box, and a member sender shows its details.
        /// </summary>
        private void MyComputerConfigurations_Clicked(object sender, RoutedEventArgs e)
        {
            if (((USBBlockingConfigCheckBox.IsEnabled == false) || (USBBlockingConfigCheckBox.IsChecked == true)) &&
                ((SoftwareHealthMonitorConfigCheckBox.IsEnabled == false) || (SoftwareHealthMonitorConfigCheckBox.IsChecked == true)) &&
                ((PowerUsageConfigCheckBox.IsEnabled == false) || (PowerUsageConfigCheckBox.IsChecked == true)))
            {
                AllMyComputerConfigurationsCheckBox.IsChecked = true;
            }
            else if (((USBBlockingConfigCheckBox.IsEnabled == false) || (USBBlockingConfigCheckBox.IsChecked == false)) &&
                ((SoftwareHealthMonitorConfigCheckBox.IsEnabled == false) || (SoftwareHealthMonitorConfigCheckBox.IsChecked == false)) &&
                ((PowerUsageConfigCheckBox.IsEnabled == false) || (PowerUsageConfigCheckBox.IsChecked == false)))
            {
                AllMyComputerConfigurationsCheckBox.IsChecked = false;
            }
            else
            {
                AllMyComputerConfigurationsCheckBox.IsChecked = null;
            }

            CheckBox senderCheckBox = sender as CheckBox;
            if (senderCheckBox != null)
            {
                switch (senderCheckBox.Name)
                {
                    case "USBBlockingConfigCheckBox":
                        USBBlockingButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    case "SoftwareHealthMonitorConfigCheckBox":
                        SoftwareHealthMonitorButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    case "PowerUsageConfigCheckBox":
                        PowerUsageButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                }
            }

            UpdateInputValid();
        }
        /// <summary>
        /// Sets every enabled settings member to the given state and leaves disabled members
        /// unchanged. Assigning IsChecked from code raises no Click, so
        /// SettingConfigurations_Clicked does not run for these changes.
        /// </summary>
        private void EnableAllSettingConfiguration(bool bEnable)
        {
            if (UserPrivilegeConfigCheckBox.IsEnabled == true)
            {
                UserPrivilegeConfigCheckBox.IsChecked = bEnable;
            }
            if (LocalMgmtConfigCheckBox.IsEnabled == true)
            {
                LocalMgmtConfigCheckBox.IsChecked = bEnable;
            }
            if (AdditionalSubnetsConfigCheckBox.IsEnabled == true)
            {
                AdditionalSubnetsConfigCheckBox.IsChecked = bEnable;
            }
            if (MonitorDataBackupRestoreCheckBox.IsEnabled == true)
            {
                MonitorDataBackupRestoreCheckBox.IsChecked = bEnable;
            }
            if (SecurityCenterConfigCheckBox.IsEnabled == true)
            {
                SecurityCenterConfigCheckBox.IsChecked = bEnable;
            }
            if (HDFreeSpaceConfigCheckBox.IsEnabled == true)
            {
                HDFreeSpaceConfigCheckBox.IsChecked = bEnable;
            }
        }

        /// <summary>
        /// Computer-group counterpart of EnableAllSettingConfiguration with the same rule: only
        /// enabled members change.
        /// </summary>
        private void EnableAllMyComputerConfiguration(bool bEnable)
        {
            if (USBBlockingConfigCheckBox.IsEnabled == true)
            {
                USBBlockingConfigCheckBox.IsChecked = bEnable;
            }
            if (SoftwareHealthMonitorConfigCheckBox.IsEnabled == true)
            {
                SoftwareHealthMonitorConfigCheckBox.IsChecked = bEnable;
            }
            if (PowerUsageConfigCheckBox.IsEnabled == true)
            {
                PowerUsageConfigCheckBox.IsChecked = bEnable;
            }
        }

        /// <summary>
        /// Raises the validity notification with one result: false for an empty file name,
        /// otherwise the outcome of IsValidConfigFile. Being public, it can also be called from
        /// outside the page to get a fresh report.
        /// </summary>
        public void UpdateInputValid()
        {
            // With no subscriber nothing is evaluated at all.
            if (null != g)
            {
                if (String.IsNullOrEmpty(ConfigFilenameTextBox.Text))
                {
                    g(false);
                }
                else if (IsValidConfigFile())
                {
                    g(true);
                }
                else
                {
                    g(false);
                }
            }
        }

        /// <summary>
        /// Fills and shows the detail panel for the item whose button was clicked, reading that
        /// item's values from m_htConfigurations by button name. Some exceptions can arise in the
        /// switch: a missing nested table, a value of an unexpected type, or text that
        /// Convert.ToBoolean cannot parse. Any of them lands in the catch, which shows the empty
        /// detail panel instead.
        /// </summary>
        private void ConfigurationItem_Click(object sender, RoutedEventArgs e)
        {
            Button senderButton = sender as Button;
            if (senderButton != null)
            {
                try
                {
                    // Looked up once for all cases, though only the branches that test support
                    // flags use it.
                    ImportConfigurationsDataSource ds = FindResource("ImportConfigurationsDS") as ImportConfigurationsDataSource;
                    switch (senderButton.Name)
                    {
                        case "UserPrivilegeButton":
                            // Privilege data is two levels deep: the setting's table holds a
                            // privilege table, which holds the user mode as a string.
                            Hashtable htUserPri = m_htConfigurations[ExportImportSettingsDataFieldConstant.Settings_UserPrivilege] as Hashtable;
                            Hashtable privilegeSetting = htUserPri[ExportImportSettingsDataFieldConstant.HVPrivilegeSetting] as Hashtable;
                            string userMode = (string)privilegeSetting[UserPrivilegeSubkey.UserMode];
                            // The mode is stored as text, so it is compared with the enum's
                            // integer value converted to a string. A mode matching neither value
                            // shows the empty detail panel.
                            if (userMode == ((int)HVPUserMode.AdvanceMode).ToString())
                            {
                                string strCurrentLogonUserName = MelsaVex.Helper.Utility.ISBNHUUtility.GetCurrentLogonUserName();
                                // In advanced mode, full install mode selects the
                                // MyNetworkAndMyComputer non-admin description. Outside full
                                // install mode, the MyComputer one is used, with the NoDashboard
                                // text for the current user.
                                if (CommonUtility.IsFullInstallMode())
                                {
                                    CurrentUserPrivilegeDescription.Content = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_CurrentUserPrivilegeDes, strCurrentLogonUserName, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                    NonAdminUserPrivilegeDescription.Content = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_NonAdminUserWithMyNetworkAndMyComputerPrivilegeDes, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                }
                                else 
                                {
                                    CurrentUserPrivilegeDescription.Content = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_CurrentUser_NoDashboard_PrivilegeDes, strCurrentLogonUserName, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                    NonAdminUserPrivilegeDescription.Content = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_NonAdminUserWithMyComputerPrivilegeDes, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                }                                
                                SwitchDetailInfoPanel(CurrentUserPrivilegeDetailInfoPanel);
                            }
                            else if (userMode == ((int)HVPUserMode.StandardMode).ToString())
                            {
                                string strCurrentLogonUserName = MelsaVex.Helper.Utility.ISBNHUUtility.GetCurrentLogonUserName();
                                // In standard mode, two flags stored as text decide the non-admin
                                // description. Convert.ToBoolean accepts true or false in any
                                // letter case and gives false for a null string.
                                string strIsMyComputerChecked = (string)privilegeSetting[UserPrivilegeSubkey.IsMyComputerChecked];
                                string strIsMyNetworkChecked = (string)privilegeSetting[UserPrivilegeSubkey.IsMyNetworkChecked];
                                bool bIsMyComputerChecked = System.Convert.ToBoolean(strIsMyComputerChecked);
                                bool bIsMyNetworkChecked = System.Convert.ToBoolean(strIsMyNetworkChecked);
                                if (CommonUtility.IsFullInstallMode())
                                {                                 
                                    CurrentUserPrivilegeDescription.Content = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_CurrentUserPrivilegeDes, strCurrentLogonUserName, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                    // In full install mode, both flags give the combined text, one
                                    // flag gives that area's text, and neither gives an empty
                                    // description. Outside full install mode only the computer
                                    // flag matters.
                                    if (bIsMyComputerChecked && bIsMyNetworkChecked == true)
                                    {
                                        NonAdminUserPrivilegeDescription.Content = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_NonAdminUserWithMyNetworkAndMyComputerPrivilegeDes, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                    }
                                    else if (bIsMyComputerChecked)
                                    {
                                        NonAdminUserPrivilegeDescription.Content = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_NonAdminUserWithMyComputerPrivilegeDes, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                    }
                                    else if (bIsMyNetworkChecked)
                                    {
                                        NonAdminUserPrivilegeDescription.Content = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_NonAdminUserWithMyNetworkPrivilegeDes, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                    }
                                    else 
                                    {
                                        // Neither area granted: the non-admin description is
                                        // blanked rather than left from an earlier click.
                                        NonAdminUserPrivilegeDescription.Content = "";
                                    }
                                }
                                else
                                {
                                    CurrentUserPrivilegeDescription.Content = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_CurrentUser_NoDashboard_PrivilegeDes, strCurrentLogonUserName, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                    if (bIsMyComputerChecked)
                                    {
                                        NonAdminUserPrivilegeDescription.Content = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_NonAdminUserWithMyComputerPrivilegeDes, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                    }
                                    else
                                    {
                                        NonAdminUserPrivilegeDescription.Content = "";
                                    }
                                }
                                SwitchDetailInfoPanel(CurrentUserPrivilegeDetailInfoPanel);
                            }
                            else
                            {
                                SwitchDetailInfoPanel(NoDetailInfoPanel);
                            }
                            break;
                        case "LocalMgmtButton":
                            // Local management shows one of two texts depending on a stored flag;
                            // with the flag true the disable text is used.
                            Hashtable htDisableLocalMgmt = m_htConfigurations[ExportImportSettingsDataFieldConstant.Settings_MyComputer_DisableLocalMgmt] as Hashtable;
                            string strIsDisableLocalMgmtProp = (string)htDisableLocalMgmt[UISubkey.IsPrivilegeSettingDisabled];
                            // Stored as text under the privilege-disabled sub-key; an unparsable
                            // value throws and leads to the empty detail panel.
                            bool bDisableLocalMgmtProp = System.Convert.ToBoolean(strIsDisableLocalMgmtProp);
                            if (bDisableLocalMgmtProp)
                            {
                                DisableLocalMgmtDescription.Content = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_DisableLocalMgmtDes, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                            }
                            else
                            {
                                DisableLocalMgmtDescription.Content = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_EnableLocalMgmtDes, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                            }
                            SwitchDetailInfoPanel(DisableLocalMgmtDetailInfoPanel);
                            break;
                        case "AdditionalSubnetsButton":
                            // The network-side items from here on follow one pattern. When
                            // supported, the values are read and the support panel shown. When
                            // not, a not-supported text naming the usage takes its place, and the
                            // map is not read at all.
                            if (ds.AdditionalSubnetsSupportedProperty)
                            {
                                Hashtable htAdditioanlSubnet = m_htConfigurations[ExportImportSettingsDataFieldConstant.Settings_MyNetwork_AdditionalSubnets] as Hashtable;
                                string strIsAdditionalSubnetEnabledProp = (string)htAdditioanlSubnet[DiscoveryScopeSubkey.IsAdditionalScanEnabled];
                                bool bIsAdditionalSubnetEnabledProp = System.Convert.ToBoolean(strIsAdditionalSubnetEnabledProp);
                                if (bIsAdditionalSubnetEnabledProp)
                                {
                                    string strAdditionalScanRange = (string)htAdditioanlSubnet[DiscoveryScopeSubkey.ScanRange];
                                    // With the scan enabled but an empty range, the description
                                    // keeps whatever text it had before.
                                    if (!String.IsNullOrEmpty(strAdditionalScanRange))
                                    {
                                        String strStartIP = String.Empty;
                                        String strEndIP = String.Empty;
                                        string[] strArray = strAdditionalScanRange.Split(' ');
                                        if ((strArray != null) && (strArray.Length >= 2))
                                        {
                                            strStartIP = strArray[0].ToString();
                                            strEndIP = strArray[1].ToString();
                                        }
                                        AdditionalSubnetsDescription.Content = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_AdditionalSubnetsEnabledDes, strStartIP, strEndIP);
                                    }
                                }
                                else
                                {
                                    AdditionalSubnetsDescription.Content = iSBNetworkHealthUtility.Properties.Resources.String_IE_AdditionalSubnetsDisabledDes;
                                }
                                // Both visibilities are set on every call because the same panel
                                // is reused across items and files.
                                AdditionalSubnetsNotSupportDesText.Visibility = Visibility.Collapsed;
                                AdditionalSubnetsSupportPanel.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                AdditionalSubnetsNotSupportDesText.Text = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_NetworkMonitoringNotSupport, iSBNetworkHealthUtility.Properties.Resources.String_Usage_AdditionalSubnet, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                AdditionalSubnetsSupportPanel.Visibility = Visibility.Collapsed;
                                AdditionalSubnetsNotSupportDesText.Visibility = Visibility.Visible;
                            }
                            SwitchDetailInfoPanel(AdditionalSubnetsDetailInfoPanel);
                            break;
                        case "MonitorDataBackupRestoreButton":
                            if (ds.MonitorDataBackupRestoreSupportedProperty)
                            {
                                Hashtable htBUR = m_htConfigurations[ExportImportSettingsDataFieldConstant.Settings_MyNetwork_MonitorMSBackupRestoreCheckEnabled] as Hashtable;
                                // ToString is used rather than a cast, so the stored value need
                                // not be a string. A missing key still throws here and leads to
                                // the empty detail panel.
                                string strIsMonitorBackupChecked = htBUR[ComplianceRuleSubkey.BackupCheckEnabled].ToString();
                                bool bIsMonitorBackupChecked = System.Convert.ToBoolean(strIsMonitorBackupChecked);
                                MonitorDataBackupRestoreDescription.Content = (bIsMonitorBackupChecked) ? iSBNetworkHealthUtility.Properties.Resources.String_IE_MonitorDataBackupRestoreCheckedDes : iSBNetworkHealthUtility.Properties.Resources.String_IE_MonitorDataBackupRestoreUncheckedDes;
                                MonitorDataBackupRestoreNotSupportDesText.Visibility = Visibility.Collapsed;
                                MonitorDataBackupRestoreSupportPanel.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                MonitorDataBackupRestoreNotSupportDesText.Text = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_NetworkMonitoringNotSupport, iSBNetworkHealthUtility.Properties.Resources.String_Usage_BackupRestore, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                MonitorDataBackupRestoreSupportPanel.Visibility = Visibility.Collapsed;
                                MonitorDataBackupRestoreNotSupportDesText.Visibility = Visibility.Visible;
                            }
                            SwitchDetailInfoPanel(MonitorDataBackupRestoreDetailInfoPanel);
                            break;
                        case "SecurityCenterListButton":
                            // Each of the four rules shows its list item only when the compliance
                            // table contains the key and its text parses as true. A key that is
                            // absent counts as not monitored rather than failing.
                            if (ds.SecurityCenterRequiredListSupportedProperty)
                            {
                                Hashtable htSCL = m_htConfigurations[ExportImportSettingsDataFieldConstant.Settings_MyNetwork_SecurityCenterList] as Hashtable;
                                Hashtable htSCC = htSCL[ExportImportSettingsDataFieldConstant.SecurityCenterComplianceRule] as Hashtable;
                                bool bIsAutoUpdatesMonitored = false;
                                if (htSCC.Contains(ComplianceRuleSubkey.AutoUpdate) == true)
                                {
                                    string strIsAutoUpdatesMonitored = (string)htSCC[ComplianceRuleSubkey.AutoUpdate];
                                    bIsAutoUpdatesMonitored = System.Convert.ToBoolean(strIsAutoUpdatesMonitored);
                                }
                                AutoUpdatesListItem.Visibility = (bIsAutoUpdatesMonitored == true) ? Visibility.Visible : Visibility.Collapsed;

                                bool bIsFirewallMonitored = false;
                                if (htSCC.Contains(ComplianceRuleSubkey.Firewall) == true)
                                {
                                    string strIsFirewallMonitored = (string)htSCC[ComplianceRuleSubkey.Firewall];
                                    bIsFirewallMonitored = System.Convert.ToBoolean(strIsFirewallMonitored);
                                }
                                FirewallListItem.Visibility = (bIsFirewallMonitored == true) ? Visibility.Visible : Visibility.Collapsed;

                                bool bIsAntiVirusMonitored = false;
                                if (htSCC.Contains(ComplianceRuleSubkey.AntiVirus) == true)
                                {
                                    string strIsAntiVirusMonitored = (string)htSCC[ComplianceRuleSubkey.AntiVirus];
                                    bIsAntiVirusMonitored = System.Convert.ToBoolean(strIsAntiVirusMonitored);
                                }
                                AntiVirusListItem.Visibility = (bIsAntiVirusMonitored == true) ? Visibility.Visible : Visibility.Collapsed;

                                bool bIsAntiSpywareMonitored = false;
                                if (htSCC.Contains(ComplianceRuleSubkey.AntiSpyware) == true)
                                {
                                    string strIsAntiSpywareMonitored = (string)htSCC[ComplianceRuleSubkey.AntiSpyware];
                                    bIsAntiSpywareMonitored = System.Convert.ToBoolean(strIsAntiSpywareMonitored);
                                }
                                AntiSpywareListItem.Visibility = (bIsAntiSpywareMonitored == true) ? Visibility.Visible : Visibility.Collapsed;
                                // When none of the four is monitored, the empty-list text is shown
                                // alongside the collapsed items.
                                if (((bIsAutoUpdatesMonitored == false) && (bIsFirewallMonitored == false) && (bIsAntiVirusMonitored == false)) && (bIsAntiSpywareMonitored == false))
                                {
                                    SecurityCenterEmptyText.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    SecurityCenterEmptyText.Visibility = Visibility.Collapsed;
                                }

                                SecurityCenterListNotSupportDesText.Visibility = Visibility.Collapsed;
                                SecurityCenterListSupportPanel.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                SecurityCenterListNotSupportDesText.Text = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_NetworkMonitoringNotSupport, iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Basic, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                SecurityCenterListSupportPanel.Visibility = Visibility.Collapsed;
                                SecurityCenterListNotSupportDesText.Visibility = Visibility.Visible;
                            }
                            SwitchDetailInfoPanel(SecurityCenterListDetailInfoPanel);
                            break;
                        case "HDFreeSapceButton":
                            if (ds.HDFreeSpaceThresholgSupportedProperty)
                            {
                                Hashtable htHDFreeSpaceThreshold = m_htConfigurations[ExportImportSettingsDataFieldConstant.Settings_MyNetwork_HDFreeSpaceThreshold] as Hashtable;
                                // The threshold is shown as stored, without parsing, through the
                                // description's format string.
                                string strPercentFreeSpace = htHDFreeSpaceThreshold[ComplianceRuleSubkey.PercentFreeSpace].ToString();
                                HDFreeSpaceThresholdDescription.Content = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_HDFreeSpaceThresholdDes, strPercentFreeSpace);
                                HDFreeSpaceThresholdNotSupportDesText.Visibility = Visibility.Collapsed;
                                HDFreeSpaceThresholdSupportPanel.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                HDFreeSpaceThresholdNotSupportDesText.Text = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_NetworkMonitoringNotSupport, iSBNetworkHealthUtility.Properties.Resources.String_Usage_HDSpace, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                HDFreeSpaceThresholdSupportPanel.Visibility = Visibility.Collapsed;
                                HDFreeSpaceThresholdNotSupportDesText.Visibility = Visibility.Visible;
                            }
                            SwitchDetailInfoPanel(HDFreeSpaceThresholdDetailInfoPanel);
                            break;
                        case "USBBlockingButton":
                            // Unsupported shows a not-supported text. Supported reads the block
                            // mask and shows either a disabled text, an empty-list text or the
                            // device list.
                            if (ds.USBBlockingSupportedProperty)
                            {
                                USBBlockingSupportPanel.Visibility = Visibility.Visible;
                                Hashtable htUSBBlocking = m_htConfigurations[ExportImportSettingsDataFieldConstant.MyComputer_USBBlocking] as Hashtable;
                                // The mask is stored as an int and reinterpreted as uint, so the
                                // bit test below works on the same bits even when the top bit is
                                // set. The unboxing cast throws if the stored value is not an int.
                                int nMask = (int)htUSBBlocking[USBBlockingsSubkey.BlockMask];
                                uint uMask = (uint)nMask;
                                // When all bits of POLICY_DISABLE are set, the disabled text is
                                // shown and the mask's other bits are not examined.
                                if ((uMask & Constants.POLICY_DISABLE) == Constants.POLICY_DISABLE)
                                {
                                    USBEnableStateDesText.Text = iSBNetworkHealthUtility.Properties.Resources.String_IE_DisableUSBBlocking;
                                    USBEnableStateDesText.Visibility = Visibility.Visible;
                                    USBBlockingSupportPanel.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    USBEnableStateDesText.Visibility = Visibility.Collapsed;
                                    USBBlockingSupportPanel.Visibility = Visibility.Visible;
                                    // A zero mask means no device bits are set, shown as the empty
                                    // text.
                                    if (uMask == (UInt32)0)
                                    {
                                        USBBlockingEmptyText.Visibility = Visibility.Visible;
                                        USBBlockingItemsControl.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        // The device list is rebuilt from scratch each time, so
                                        // items from an earlier click or file do not accumulate.
                                        ds.USBDeviceItemsProperty.Clear();
                                        USBBlockingUtility.AttachUSBBlockingDevice(uMask, ds.USBDeviceItemsProperty);        
                                        USBBlockingEmptyText.Visibility = Visibility.Collapsed;
                                        USBBlockingItemsControl.Visibility = Visibility.Visible;
                                    }
                                }                                
                            }
                            else
                            {
                                USBEnableStateDesText.Text = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_UsageNotSupport, iSBNetworkHealthUtility.Properties.Resources.String_Usage_USBBlocking);
                                USBEnableStateDesText.Visibility = Visibility.Visible;
                                USBBlockingSupportPanel.Visibility = Visibility.Collapsed;
                            }                           
                            SwitchDetailInfoPanel(USBBlockingListDetailInfoPanel);                           
                            break;
                        case "SoftwareHealthMonitorButton":
                            // Support is rechecked here against the platform rather than read from
                            // the data source flag.
                            int nAmtFeatures = InventoryQueryEngine.GetLocalAmtFeatureSet();
                            if (PlatformSKU.IsUsageAvailable(nAmtFeatures, ITDUsage.SoftwareHealthMonitor) == PSkuErrorCode.Success)
                            {
                                SHMSupportPanel.Visibility = Visibility.Visible;

                                // Uses the map entry, which BrowseButton_Click may already have
                                // trimmed to this machine's available categories.
                                SecurityAppMonitorConfigDataObject SHMConfig = GetSHMConfigFromConfigFile();
                                // When the configuration is missing or not configured, the state
                                // text is not rewritten and the support panel stays visible with
                                // its earlier content.
                                if ((SHMConfig != null)
                                    && SHMConfig.bIsConfigured)
                                {                                    
                                    SHMEnableStateDesText.Text = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_SHMAdv_Configured, iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDService);

                                    // Only an enabled configuration lists categories. A configured
                                    // but disabled one hides the support panel, leaving just the
                                    // configured text.
                                    if (SHMConfig.bIsEnabled)
                                    {
                                        ObservableCollection<SoftwareHealthMonitorItem> collSHMItems = ds.SoftwareHealthMonitorItemsProperty;
                                        collSHMItems.Clear();

                                        SecurityAppMonitorConfigDataObject shmMachineSpec = null;
                                        SATConfiguration satConfiguration = SATConfiguration.GetConfiguration();
                                        if (satConfiguration != null)
                                        {
                                            shmMachineSpec = satConfiguration.GetSecurityAppMonitorConfiguration() as SecurityAppMonitorConfigDataObject;
                                        }

                                        // Each selected category is listed. An available one
                                        // carries the configuration's enabled state, which is true
                                        // inside this branch; an unavailable one gets the
                                        // not-available suffix and false. Availability is read
                                        // again from the machine, and a missing machine
                                        // configuration counts as unavailable.
                                        if (SHMConfig.Firewall.bIsSelected)
                                        {
                                            bool bIsFirewallInstalled = false;
                                            if (shmMachineSpec != null)
                                            {
                                                bIsFirewallInstalled = shmMachineSpec.Firewall.bIsAvailable;
                                            }
                                            if (bIsFirewallInstalled)
                                            {
                                                collSHMItems.Add(new SoftwareHealthMonitorItem(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Firewall, SHMConfig.bIsEnabled));
                                            }
                                            else
                                            {
                                                // The not-available form is the category name
                                                // followed by the suffix resource in parentheses,
                                                // and its state is false regardless of the
                                                // configuration.
                                                collSHMItems.Add(new SoftwareHealthMonitorItem(string.Format("{0} ({1})", iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Firewall, iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_SWNA), false));
                                            }
                                        }                                      

                                        if (SHMConfig.AntiVirus.bIsSelected)
                                        {
                                            bool bIsAntivirusInstalled = false;
                                            if (shmMachineSpec != null)
                                            {
                                                bIsAntivirusInstalled = shmMachineSpec.AntiVirus.bIsAvailable;
                                            }
                                            if (bIsAntivirusInstalled)
                                            {
                                                collSHMItems.Add(new SoftwareHealthMonitorItem(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiVirus, SHMConfig.bIsEnabled));
                                            }
                                            else
                                            {
                                                collSHMItems.Add(new SoftwareHealthMonitorItem(string.Format("{0} ({1})", iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiVirus, iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_SWNA), false));
                                            }
                                        }

                                        // AntiSpyware is listed only when selected on OS major
                                        // version 6 or later. On earlier versions it is always
                                        // listed, selected or not, with a suffix and false, so the
                                        // list is never empty there.
                                        if (Environment.OSVersion.Version.Major >= 6)
                                        {
                                            if (SHMConfig.AntiSpyware.bIsSelected)
                                            {
                                                bool bIsAntiSpywareInstalled = false;
                                                if (shmMachineSpec != null)
                                                {
                                                    bIsAntiSpywareInstalled = shmMachineSpec.AntiSpyware.bIsAvailable;
                                                }
                                                if (bIsAntiSpywareInstalled)
                                                {
                                                    collSHMItems.Add(new SoftwareHealthMonitorItem(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiSpyware, SHMConfig.bIsEnabled));
                                                }
                                                else
                                                {
                                                    collSHMItems.Add(new SoftwareHealthMonitorItem(string.Format("{0} ({1})", iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiSpyware, iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_SWNA), false));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            collSHMItems.Add(new SoftwareHealthMonitorItem(string.Format("{0} ({1})", iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiSpyware, iSBNetworkHealthUtility.Properties.Resources.String_IE_AntiSpyware_OnXP), false));
                                        }

                                        // On OS major version 6 or later, an enabled configuration
                                        // with no selected category yields an empty list and the
                                        // empty text.
                                        if (collSHMItems.Count > 0)
                                        {
                                            SHMItemsControl.Visibility = Visibility.Visible;
                                            SHMEmptyText.Visibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            SHMEmptyText.Visibility = Visibility.Visible;
                                            SHMItemsControl.Visibility = Visibility.Collapsed;
                                        }
                                    }
                                    else //disabled
                                    {
                                        SHMSupportPanel.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                            else
                            {
                                SHMEnableStateDesText.Text = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_UsageNotSupport, iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);
                                SHMSupportPanel.Visibility = Visibility.Collapsed;
                            }
                            SwitchDetailInfoPanel(SoftwareHealthMonitorDetailInfoPanel);
                            break;
                        case "PowerUsageButton":
                            // Power usage details come from a serialized business-hours definition
                            // stored under one sub-key. A null result from deserialization leaves
                            // the panel's texts unchanged.
                            Hashtable htPowerUsage = m_htConfigurations[ExportImportSettingsDataFieldConstant.MyComputer_PowerUsage] as Hashtable;
                            string strPowerMonitorConfig = htPowerUsage[BusinessHoursSubkey.HVBizHourDefStream] as string;
                            // The as-cast yields null if deserialization returns an object of
                            // another type.
                            HVBizHourDef powerMonitorConfig = HVBizHourDef.Deserialize(typeof(HVBizHourDef), strPowerMonitorConfig) as HVBizHourDef;
                            if (powerMonitorConfig != null)
                            {
                                if (powerMonitorConfig.isEnabled)
                                {
                                    PowerMonitorEnableStateDesText.Visibility = Visibility.Collapsed;
                                    OfficeHourDefinitionDescription.Visibility = Visibility.Visible;
                                    // Monday and empty strings are only starting values. The
                                    // description uses the filled values only if GetOfficeHour
                                    // returns true; on false it keeps its earlier content.
                                    DayOfWeek startDay = System.DayOfWeek.Monday;
                                    DayOfWeek endDay  = System.DayOfWeek.Monday;
                                    string startTime = string.Empty;
                                    string endTime = string.Empty;
                                    if (CommonUtility.GetOfficeHour(powerMonitorConfig, ref startDay, ref endDay, ref startTime, ref endTime))
                                    {
                                        // Day names follow the current UI culture, so both the
                                        // format string and the day names are localized.
                                        OfficeHourDefinitionDescription.Content = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_PowerOfficeHourDefinition, 
                                            System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.GetDayName(startDay),
                                            System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.GetDayName(endDay),
                                            startTime,
                                            endTime);                                        
                                    }                                   
                                }
                                else
                                {
                                    OfficeHourDefinitionDescription.Visibility = Visibility.Collapsed;
                                    PowerMonitorEnableStateDesText.Visibility = Visibility.Visible;
                                }
                            }
                            SwitchDetailInfoPanel(PowerUsageDetailInfoPanel);
                            break;
                        default:
                            break;
                    }
                }
                catch (System.Exception)
                {
                    // A failed read switches to the empty panel rather than showing a partly
                    // filled one.
                    SwitchDetailInfoPanel(NoDetailInfoPanel);
                }
            }            
        }

        /// <summary>
        /// Hides the current panel, shows the new one and remembers it. Hidden rather than
        /// Collapsed keeps the old panel's layout space reserved. A null argument or the already
        /// current panel does nothing.
        /// </summary>
        private void SwitchDetailInfoPanel(StackPanel newPanel)
        {
            if ((newPanel != null) && (newPanel != m_CurrentDetailInfoPanel))
            {
                if (m_CurrentDetailInfoPanel != null)
                {
                    m_CurrentDetailInfoPanel.Visibility = Visibility.Hidden;
                }
                newPanel.Visibility = Visibility.Visible;
                m_CurrentDetailInfoPanel = newPanel;
            }
        }


        /// <summary>
        /// Applies the chosen settings from the last loaded file. It prunes m_htConfigurations to
        /// the checked and enabled items, registers and runs activation for USB blocking and power
        /// usage when they remain, then hands the map to SettingManager.ImportSettings. When
        /// bSaveCurrentConfigurations is true, a file path built from the data source's directory
        /// and name is passed along. On failure an error is shown and that file is deleted if it
        /// exists.
        /// </summary>
        public void ApplyConfigurations(bool bSaveCurrentConfigurations)
        {
            ImportConfigurationsDataSource ds = FindResource("ImportConfigurationsDS") as ImportConfigurationsDataSource;
            // An entry is dropped when its checkbox is unchecked or disabled (not supported
            // here). Entries for settings absent from the file were never in the map.
            if ((UserPrivilegeConfigCheckBox.IsEnabled == false) || (ds.UserPrivilegeCheckedProperty == false))
            {
                m_htConfigurations.Remove(ExportImportSettingsDataFieldConstant.Settings_UserPrivilege);
            }
            if ((LocalMgmtConfigCheckBox.IsEnabled == false) || (ds.LocalComputerMgmtCheckedProperty == false))
            {
                m_htConfigurations.Remove(ExportImportSettingsDataFieldConstant.Settings_MyComputer_DisableLocalMgmt);
            }
            if ((AdditionalSubnetsConfigCheckBox.IsEnabled == false) || (ds.AdditionalSubnetsCheckedProperty == false))
            {
                m_htConfigurations.Remove(ExportImportSettingsDataFieldConstant.Settings_MyNetwork_AdditionalSubnets);
            }
            if ((MonitorDataBackupRestoreCheckBox.IsEnabled == false) || (ds.MonitorDataBackupRestoreCheckedProperty == false))
            {
                m_htConfigurations.Remove(ExportImportSettingsDataFieldConstant.Settings_MyNetwork_MonitorMSBackupRestoreCheckEnabled);
            }
            if ((SecurityCenterConfigCheckBox.IsEnabled == false) || (ds.SecurityCenterRequiredListCheckedProperty == false))
            {
                m_htConfigurations.Remove(ExportImportSettingsDataFieldConstant.Settings_MyNetwork_SecurityCenterList);
            }
            if ((HDFreeSpaceConfigCheckBox.IsEnabled == false) || (ds.HDFreeSpaceThresholgCheckedProperty == false))
            {
                m_htConfigurations.Remove(ExportImportSettingsDataFieldConstant.Settings_MyNetwork_HDFreeSpaceThreshold);
            }
            if ((USBBlockingConfigCheckBox.IsEnabled == false) || (ds.USBBlockingCheckedProperty == false))
            {
                m_htConfigurations.Remove(ExportImportSettingsDataFieldConstant.MyComputer_USBBlocking);
            }
            if ((SoftwareHealthMonitorConfigCheckBox.IsEnabled == false) || (ds.SoftwareHealthMonitorCheckedProperty == false))
            {
                m_htConfigurations.Remove(ExportImportSettingsDataFieldConstant.MyComputer_SecurityAppMonitor);
            }
            if ((PowerUsageConfigCheckBox.IsEnabled == false) || (ds.PowerUsageMonitorCheckedProperty == false))
            {
                m_htConfigurations.Remove(ExportImportSettingsDataFieldConstant.MyComputer_PowerUsage);
            }

            //activate USB blocking and PM
            bool bIsActivationNow = false;
            // The activation manager is fetched whether or not any task follows; tasks are only
            // registered for entries that survived the pruning.
            BaseActivationManager ITDActivationManager = MasterActivationManager.GetActivationManager("ITD");
            // Both tasks are keyed by this machine's system UUID in string form and differ only in
            // their registration type.
            if (m_htConfigurations.Contains(ExportImportSettingsDataFieldConstant.MyComputer_USBBlocking))
            {
                Guid systemUUID = MelsaVex.Helper.Utility.ISBNHUUtility.GetLocalSystemUUID();
                NormalActivationTask USB_ActivationTask = new NormalActivationTask(systemUUID.ToString(), REGTYPE.ITD_B1, null);
                ITDActivationManager.RegisterTask(USB_ActivationTask);
                bIsActivationNow = true;
            }
            if (m_htConfigurations.Contains(ExportImportSettingsDataFieldConstant.MyComputer_PowerUsage))
            {
                Guid systemUUID = MelsaVex.Helper.Utility.ISBNHUUtility.GetLocalSystemUUID();
                NormalActivationTask PM_ActivationTask = new NormalActivationTask(systemUUID.ToString(), REGTYPE.PM, null);
                ITDActivationManager.RegisterTask(PM_ActivationTask);
                bIsActivationNow = true;
            }
            // Activation runs once for all registered tasks and before the import, so it has
            // already happened if the import below fails.
            if (bIsActivationNow)
            {
                ITDActivationManager.ActivationNow();
            }

            //export full-file-path-name
            string strConfigFullFilePathNAme = String.Empty;
            // Without saving, the path stays an empty string, and RollbackExport then finds no
            // file to delete.
            if (bSaveCurrentConfigurations)
            {
                strConfigFullFilePathNAme = CommonUtility.GetValidFullPathName(ds.DirectoryProperty, ds.FileNameProperty, Constants.DefFileExtention);
            }
            try
            {
                // Both catch blocks below only report the failure and remove the saved file; the
                // pruning and activation above stay as they are.
                SettingManager.ImportSettings(ref m_htConfigurations, strConfigFullFilePathNAme);
            }
            catch (System.IO.IOException)
            {
                // I/O failures get the message with two reasons; any other exception gets the same
                // message with a third reason added.
                string OutString = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_ExportErrorMsg1, iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDConfigTool) + "\r\n" + iSBNetworkHealthUtility.Properties.Resources.String_IE_ExportErrorReason1 + "\r\n" + iSBNetworkHealthUtility.Properties.Resources.String_IE_ExportErrorReason2;
                DialogGenericMsgBox dlg = new DialogGenericMsgBox(iSBNetworkHealthUtility.Properties.Resources.String_ProductName, OutString, false, false);
                dlg.ShowDialog();
                // do rollback
                RollbackExport(strConfigFullFilePathNAme);
            }
            catch (System.Exception)
            {
                // Same steps as the I/O case with the longer message: show it, then delete the
                // saved file.
                string OutString = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_IE_ExportErrorMsg1, iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDConfigTool) + "\r\n" + iSBNetworkHealthUtility.Properties.Resources.String_IE_ExportErrorReason1 + "\r\n" + iSBNetworkHealthUtility.Properties.Resources.String_IE_ExportErrorReason2 + "\r\n" + iSBNetworkHealthUtility.Properties.Resources.String_IE_ExportErrorReason3;
                DialogGenericMsgBox dlg = new DialogGenericMsgBox(iSBNetworkHealthUtility.Properties.Resources.String_ProductName, OutString, false, false);
                dlg.ShowDialog();
                // do rollback
                RollbackExport(strConfigFullFilePathNAme);
            }
        }

        /// <summary>
        /// Deletes the file at the given path if it exists. File.Exists returns false for an empty
        /// path, so the no-save case does nothing. Any exception from the delete is swallowed, so
        /// the import error message stays the only report.
        /// </summary>
        private void RollbackExport(string strBackupFullPath)
        {
            try 
            { 
                if (File.Exists(strBackupFullPath))
                {
                    File.Delete(strBackupFullPath);
                }
            }
            catch (System.Exception) 
            {
                // roll back failed, do nothing                
            }        
        }
    }
}
