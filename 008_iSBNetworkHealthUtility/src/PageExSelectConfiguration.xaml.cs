/*
 * Selection panel for export/import that groups checkboxes into a settings group, a my-computer
 * group and a single provisioning tool option, and reports through m_InputValidChangedEvent
 * whether anything is selected. Each group has a master checkbox: clicking it checks or clears
 * every enabled member, and clicking a member recomputes the master as checked, unchecked or
 * indeterminate. On Loaded, members whose usage is unavailable or unconfigured on this machine are
 * unchecked and disabled. From then on, every group handler ignores disabled members.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Configuration;
using System.Windows.Forms;
using ISBNetworkHealthUtility.Configuration;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Constant;
using System.ServiceProcess;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Control content for ConfigTool export/import page to select configuration 
    /// </summary>
    public partial class PageExSelectConfiguration : System.Windows.Controls.Grid
    {

        /// <summary>
        /// Handler signature for the validity event. The argument is false when all three
        /// selections are fully unchecked, and true otherwise.
        /// </summary>
        public delegate void InputValidChanged(bool bAllInputsValid);
        
        /// <summary>
        /// Raised by UpdateInputValid. With no subscriber, UpdateInputValid does nothing, so a host
        /// should subscribe before the user can click.
        /// </summary>
        public event InputValidChanged m_InputValidChangedEvent;

        public PageExSelectConfiguration()
        {
            this.InitializeComponent();

            // Resource file.
            this.ProvisioningToolCheckBoxContent.Text = iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDConfigTool;

            // Member labels are assigned from resources here, replacing any content given in
            // markup.
            this.SecurityCenterRequiredListCheckBox.Content = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Basic;
            this.MonitorDataBackupRestoreCheckBox.Content = iSBNetworkHealthUtility.Properties.Resources.String_Usage_BackupRestore;
            this.USBBlockingCheckBox.Content = iSBNetworkHealthUtility.Properties.Resources.String_Usage_USBBlocking;
            this.SoftwareHealthMonitorCheckBox.Content = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv;
            this.PowerUsageCheckBox.Content = iSBNetworkHealthUtility.Properties.Resources.String_Usage_PowerMonitor;

            // Setting configurations.
            AllSettingConfigurationsCheckBox.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(AllSettingConfigurationsCheckBox_PreviewMouseLeftButtonUp);
            // The preview handler sets members and a preset master value before the checkbox
            // toggles itself; the Click that follows sees the final state and refreshes validity.
            AllSettingConfigurationsCheckBox.Click += new RoutedEventHandler(AllSettingConfigurationsCheckBox_Click);
            
            // My computer configurations.
            AllMyComputerConfigurationsCheckBox.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(AllMyComputerConfigurationsCheckBox_PreviewMouseLeftButtonUp);
            AllMyComputerConfigurationsCheckBox.Click += new RoutedEventHandler(AllMyComputerConfigurationsCheckBox_Click);

            // Check combinative CheckBox.
            UserPrivilegeCheckBox.Click += new RoutedEventHandler(SettingConfigurations_Clicked);
            // Each settings member reports to SettingConfigurations_Clicked, which recomputes the
            // master from all six members.
            LocalComputerMgmtCheckBox.Click += new RoutedEventHandler(SettingConfigurations_Clicked);
            AdditionalSubnetsCheckBox.Click += new RoutedEventHandler(SettingConfigurations_Clicked);
            MonitorDataBackupRestoreCheckBox.Click += new RoutedEventHandler(SettingConfigurations_Clicked);
            SecurityCenterRequiredListCheckBox.Click += new RoutedEventHandler(SettingConfigurations_Clicked);
            HDFreeSpaceCheckBox.Click += new RoutedEventHandler(SettingConfigurations_Clicked);

            // My-computer members recompute AllMyComputerConfigurationsCheckBox the same way
            // through MyComputerConfigurations_Clicked.
            USBBlockingCheckBox.Click += new RoutedEventHandler(MyComputerConfigurations_Clicked);
            SoftwareHealthMonitorCheckBox.Click += new RoutedEventHandler(MyComputerConfigurations_Clicked);
            PowerUsageCheckBox.Click += new RoutedEventHandler(MyComputerConfigurations_Clicked);

            // Tool set
            ProvisioningToolCheckBoxContent.MouseLeftButtonUp += new MouseButtonEventHandler(ProvisioningToolCheckBoxContent_MouseLeftButtonUp);
            // The provisioning option listens to Checked and Unchecked rather than Click, so the
            // toggle done in code when its label is clicked also updates validity.
            ProvisioningToolCheckBox.Checked += new RoutedEventHandler(ProvisioningToolCheckBox_Checked);
            ProvisioningToolCheckBox.Unchecked += new RoutedEventHandler(ProvisioningToolCheckBox_Unchecked);

            // Load.
            this.Loaded += new RoutedEventHandler(PageExSelectConfiguration_Loaded);
        }

        private void PageExSelectConfiguration_Loaded(object sender, RoutedEventArgs e)
        {
            // Availability is decided once per Loaded from the local AMT feature set; for each
            // usage, only an ErrorSuccess result from PlatformSKU.IsUsageAvailable counts as
            // available.
            Int32 iAmtFeatureSet = ISBNetworkHealthUtility.InventoryQueryEngine.GetLocalAmtFeatureSet();

            // USBBlocking
            if (PlatformSKU.ErrorSuccess == PlatformSKU.IsUsageAvailable(iAmtFeatureSet, ITDUsage.USBBlocking))
            {
                // If the provider is null, the USB blocking box keeps whatever state it already
                // had.
                IntelUSBProvider USBIf = WindowMain.GetMainWindow().GetUSBIf();
                if (USBIf != null)
                {
                    // USB not provisioned?
                    uint uiRet = USBIf.IsMonitoringEnabled();
                    // The mask test requires every bit of USB_CONFIGURED to be set in the returned
                    // flags; a partial match counts as not configured.
                    if ((uiRet & Constants.USB_CONFIGURED) != Constants.USB_CONFIGURED)
                    {
                        this.USBBlockingCheckBox.IsChecked = false;
                        this.USBBlockingCheckBox.IsEnabled = false;
                    }
                    else
                    {
                        this.USBBlockingCheckBox.IsEnabled = true;
                    }
                }
            }
            else
            {
                this.USBBlockingCheckBox.IsChecked = false;
                this.USBBlockingCheckBox.IsEnabled = false;
            }

            // SoftwareHealthMonitor
            Boolean bSoftwareHealthMonitorChecked = false;
            // Both flags start false, so the box ends up unchecked and disabled unless the usage
            // is available, a SAT configuration exists and its monitor config reports
            // bIsConfigured. In that case it is both checked and enabled.
            Boolean bSoftwareHealthMonitorEnabled = false;
            if (PlatformSKU.ErrorSuccess == PlatformSKU.IsUsageAvailable(iAmtFeatureSet, ITDUsage.SecurityAppSCMAgent))
            {
                SATConfiguration satConfig = SATConfiguration.GetConfiguration();
                if (satConfig != null)
                {
                    SecurityAppMonitorConfigDataObject SAMConfig = satConfig.GetSecurityAppMonitorConfiguration() as SecurityAppMonitorConfigDataObject;
                    if (SAMConfig != null && SAMConfig.bIsConfigured)
                    {
                        bSoftwareHealthMonitorChecked = true;
                        bSoftwareHealthMonitorEnabled = true;
                    }
                }
            }
            this.SoftwareHealthMonitorCheckBox.IsChecked = bSoftwareHealthMonitorChecked;
            this.SoftwareHealthMonitorCheckBox.IsEnabled = bSoftwareHealthMonitorEnabled;

            //PowerUsage
            PowerUsageProvider PowerIf = new PowerUsageProvider();
            // The as-cast makes a result of another type null as well, and either case disables
            // the power usage option.
            PowerUsageConfigDataObject PowerConfig = ((BaseProvider)PowerIf).GetConfiguration(null) as PowerUsageConfigDataObject;
            if (null == PowerConfig)
            {
                this.PowerUsageCheckBox.IsChecked = false;
                this.PowerUsageCheckBox.IsEnabled = false;
            }
            else
                this.PowerUsageCheckBox.IsEnabled = true;


            // When no my-computer member is enabled, the master is cleared and disabled, so that
            // group cannot count toward a valid selection.
            if (this.PowerUsageCheckBox.IsEnabled == false &&
                this.SoftwareHealthMonitorCheckBox.IsEnabled == false &&
                this.USBBlockingCheckBox.IsEnabled == false)
            {
                this.AllMyComputerConfigurationsCheckBox.IsChecked = false;
                this.AllMyComputerConfigurationsCheckBox.IsEnabled = false;
            }

            // Full install?
            if (false == CommonUtility.IsFullInstallMode())
            {
                // Outside full install mode, four of the six settings members are forced off,
                // leaving only UserPrivilegeCheckBox and LocalComputerMgmtCheckBox selectable.
                this.AdditionalSubnetsCheckBox.IsChecked = false;
                this.AdditionalSubnetsCheckBox.IsEnabled = false;

                this.MonitorDataBackupRestoreCheckBox.IsChecked = false;
                this.MonitorDataBackupRestoreCheckBox.IsEnabled = false;

                this.SecurityCenterRequiredListCheckBox.IsChecked = false;
                this.SecurityCenterRequiredListCheckBox.IsEnabled = false;

                this.HDFreeSpaceCheckBox.IsChecked = false;
                this.HDFreeSpaceCheckBox.IsEnabled = false;
            }
        }

        /// <summary>
        /// Runs before ToggleButton advances IsChecked on mouse release, so it sets the members
        /// first and then leaves the master at a value the toggle turns into the intended result.
        /// From indeterminate or unchecked, members are checked and the master is preset to false,
        /// which the toggle turns into true. From checked, members are cleared and the master is
        /// preset to null, which the toggle turns into false.
        /// </summary>
        private void AllSettingConfigurationsCheckBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Uncheck -> Check
            if (null == AllSettingConfigurationsCheckBox.IsChecked)
            {
                EnableAllSettingConfiguration(true);

                AllSettingConfigurationsCheckBox.IsChecked = false;
            }

            // Check -> Uncheck
            else if (true == AllSettingConfigurationsCheckBox.IsChecked)
            {
                EnableAllSettingConfiguration(false);

                AllSettingConfigurationsCheckBox.IsChecked = null;
            }

            // All uncheck and then tri-state to check.
            else if (false == AllSettingConfigurationsCheckBox.IsChecked)
            {
                EnableAllSettingConfiguration(true);

                AllSettingConfigurationsCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Runs after the toggle, so UpdateInputValid sees the master's final state.
        /// </summary>
        private void AllSettingConfigurationsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            UpdateInputValid();
        }

        private void AllMyComputerConfigurationsCheckBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Uncheck -> Check
            if (null == AllMyComputerConfigurationsCheckBox.IsChecked)
            {
                // Same preset-then-toggle sequence as the settings master, applied to the three
                // my-computer members.
                EnableAllMyComputerConfiguration(true);
                
                AllMyComputerConfigurationsCheckBox.IsChecked = false;
            }

            // Check -> Uncheck
            else if (true == AllMyComputerConfigurationsCheckBox.IsChecked)
            {
                EnableAllMyComputerConfiguration(false);
                
                AllMyComputerConfigurationsCheckBox.IsChecked = null;
            }

            // All uncheck and then tri-state to check.
            else if (false == AllMyComputerConfigurationsCheckBox.IsChecked)
            {
                EnableAllMyComputerConfiguration(true);
                
                AllMyComputerConfigurationsCheckBox.IsChecked = false;
            }
        }

        private void AllMyComputerConfigurationsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            UpdateInputValid();
        }

        /// <summary>
        /// Recomputes the master from enabled members only. It is checked when at least one is
        /// checked and none unchecked, indeterminate when both kinds exist, and unchecked when none
        /// is checked, including when none is enabled. Example: outside full install only two
        /// members count. With UserPrivilege checked and LocalComputerMgmt unchecked, the master
        /// becomes null; checking LocalComputerMgmt too makes it true.
        /// </summary>
        private void SettingConfigurations_Clicked(object sender, RoutedEventArgs e)
        {
            // All check - check.
            if ((UserPrivilegeCheckBox.IsEnabled && true == UserPrivilegeCheckBox.IsChecked) ||
                (LocalComputerMgmtCheckBox.IsEnabled && true == LocalComputerMgmtCheckBox.IsChecked) ||
                (AdditionalSubnetsCheckBox.IsEnabled && true == AdditionalSubnetsCheckBox.IsChecked) ||
                (MonitorDataBackupRestoreCheckBox.IsEnabled && true == MonitorDataBackupRestoreCheckBox.IsChecked) ||
                (SecurityCenterRequiredListCheckBox.IsEnabled && true == SecurityCenterRequiredListCheckBox.IsChecked) ||
                (HDFreeSpaceCheckBox.IsEnabled && true == HDFreeSpaceCheckBox.IsChecked))
            {
                if ((UserPrivilegeCheckBox.IsEnabled && false == UserPrivilegeCheckBox.IsChecked) ||
                    (LocalComputerMgmtCheckBox.IsEnabled && false == LocalComputerMgmtCheckBox.IsChecked) ||
                    (AdditionalSubnetsCheckBox.IsEnabled && false == AdditionalSubnetsCheckBox.IsChecked) ||
                    (MonitorDataBackupRestoreCheckBox.IsEnabled && false == MonitorDataBackupRestoreCheckBox.IsChecked) ||
                    (SecurityCenterRequiredListCheckBox.IsEnabled && false == SecurityCenterRequiredListCheckBox.IsChecked) ||
                    (HDFreeSpaceCheckBox.IsEnabled && false == HDFreeSpaceCheckBox.IsChecked))
                {
                    AllSettingConfigurationsCheckBox.IsChecked = null;
                }

                else
                {
                    AllSettingConfigurationsCheckBox.IsChecked = true;
                }
            }
            // All uncheck.
            else
            {
                AllSettingConfigurationsCheckBox.IsChecked = false;
            }


            UpdateInputValid();
        }

        /// <summary>
        /// Same rule for the three my-computer members; disabled ones, such as USB blocking when
        /// not configured, do not affect the master.
        /// </summary>
        private void MyComputerConfigurations_Clicked(object sender, RoutedEventArgs e)
        {
            // All check - check.
            if ((USBBlockingCheckBox.IsEnabled && true == USBBlockingCheckBox.IsChecked) ||
                (SoftwareHealthMonitorCheckBox.IsEnabled && true == SoftwareHealthMonitorCheckBox.IsChecked) ||
                (PowerUsageCheckBox.IsEnabled && true == PowerUsageCheckBox.IsChecked))
            {
                if ((USBBlockingCheckBox.IsEnabled && false == USBBlockingCheckBox.IsChecked) ||
                    (SoftwareHealthMonitorCheckBox.IsEnabled && false == SoftwareHealthMonitorCheckBox.IsChecked) ||
                    (PowerUsageCheckBox.IsEnabled && false == PowerUsageCheckBox.IsChecked))
                {
                    AllMyComputerConfigurationsCheckBox.IsChecked = null;
                }

                else
                {
                    AllMyComputerConfigurationsCheckBox.IsChecked = true;
                }
            }
            // All uncheck.
            else
            {
                AllMyComputerConfigurationsCheckBox.IsChecked = false;
            }


            UpdateInputValid();
        }

        /// <summary>
        /// Makes the label text clickable: a checked box becomes unchecked, and an unchecked or
        /// indeterminate box becomes checked.
        /// </summary>
        private void ProvisioningToolCheckBoxContent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (true == ProvisioningToolCheckBox.IsChecked)
            {
                ProvisioningToolCheckBox.IsChecked = false;
            }
            else
            {
                ProvisioningToolCheckBox.IsChecked = true;
            }
        }

        private void ProvisioningToolCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateInputValid();
        }

        private void ProvisioningToolCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            UpdateInputValid();
        }

        /// <summary>
        /// Public, so the host can also call it after subscribing to get the current state. Only
        /// the exact value false counts as unselected, so an indeterminate master still makes input
        /// valid. Example: settings master null, my-computer master false and provisioning false
        /// gives true.
        /// </summary>
        public void UpdateInputValid()
        {
            if (m_InputValidChangedEvent != null )
            {
                // They all shouldn't all unchecked at all. Otherwise, no user configuration is going to be handled.
                if (false == AllSettingConfigurationsCheckBox.IsChecked &&
                    false == AllMyComputerConfigurationsCheckBox.IsChecked &&
                    false == ProvisioningToolCheckBox.IsChecked)
                {
                    m_InputValidChangedEvent(false);
                }
                else
                {
                    m_InputValidChangedEvent(true);
                }
            }
        }

        /// <summary>
        /// Sets every enabled settings member to bEnable. Disabled members keep their state, and
        /// Loaded unchecks each member it disables.
        /// </summary>
        private void EnableAllSettingConfiguration(Boolean bEnable)
        {
            if (UserPrivilegeCheckBox.IsEnabled)
                UserPrivilegeCheckBox.IsChecked = bEnable;

            if (LocalComputerMgmtCheckBox.IsEnabled)
                LocalComputerMgmtCheckBox.IsChecked = bEnable;

            if (AdditionalSubnetsCheckBox.IsEnabled)
                AdditionalSubnetsCheckBox.IsChecked = bEnable;

            if (MonitorDataBackupRestoreCheckBox.IsEnabled)
                MonitorDataBackupRestoreCheckBox.IsChecked = bEnable;

            if (SecurityCenterRequiredListCheckBox.IsEnabled)
                SecurityCenterRequiredListCheckBox.IsChecked = bEnable;

            if (HDFreeSpaceCheckBox.IsEnabled)
                HDFreeSpaceCheckBox.IsChecked = bEnable;
        }

        /// <summary>
        /// Same for the my-computer members. It neither touches the master nor raises the event;
        /// that is left to the caller and to the Click that follows.
        /// </summary>
        private void EnableAllMyComputerConfiguration(Boolean bEnable)
        {
            if (USBBlockingCheckBox.IsEnabled)
                USBBlockingCheckBox.IsChecked = bEnable;

            if (SoftwareHealthMonitorCheckBox.IsEnabled)
                SoftwareHealthMonitorCheckBox.IsChecked = bEnable;

            if (PowerUsageCheckBox.IsEnabled)
                PowerUsageCheckBox.IsChecked = bEnable;
        }
    }
}
