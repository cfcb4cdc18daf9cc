/*
 * A page for choosing the file name and destination directory kept in the ExportConfigurationsDS
 * resource; it filters what is typed into both text boxes and reports through
 * m_InputValidChangedEvent whether the inputs are usable. Typed text is checked in
 * PreviewTextInput, which saves the text and caret. TextChanged then restores that saved state
 * when the character was rejected, and opens a tooltip that an 8-second timer closes. The Browse
 * button opens a save-file dialog or a folder browser, depending on whether FileNamePanel is
 * enabled. UpdateInputValid records the last directory that passed validation, and OnExit writes
 * that directory back to the data source.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using MelsaVex.Helper.Utility;
using Forms = System.Windows.Forms;

namespace iSBNetworkHealthUtility
{
    public partial class PageExNameConfigFile
    {
        /// <summary>
        /// Listeners get false while either field is empty or the directory does not exist, and
        /// true otherwise.
        /// </summary>
        public delegate void InputValidChanged(bool bAllInputsValid);
        public event InputValidChanged m_InputValidChangedEvent;
        /// <summary>
        /// Shared by both text boxes: PreviewTextInput always runs just before the TextChanged it
        /// causes, so this snapshot belongs to whichever box is being typed in.
        /// </summary>
        string m_strPreText = string.Empty;
        int m_nCaretIndex;
        /// <summary>
        /// The last directory seen when the inputs validated; used as the dialogs' starting folder
        /// and restored by OnExit.
        /// </summary>
        string m_strExistedDirectory = string.Empty;
        /// <summary>
        /// Set by PreviewTextInput and consumed and cleared by the next TextChanged.
        /// </summary>
        bool m_bHasInvalidChar;
        /// <summary>
        /// Each timer closes its tooltip 8 seconds after the tooltip is shown.
        /// </summary>
        DispatcherTimer m_FileNameToolTipStaysOpenTimer;
        DispatcherTimer m_DirectoryToolTipStaysOpenTimer;
        ExportConfigurationsDataSource m_ExportConfigurationsDS;

        public PageExNameConfigFile()
        {
            InitializeComponent();

            m_FileNameToolTipStaysOpenTimer = new DispatcherTimer();
            m_FileNameToolTipStaysOpenTimer.Interval = TimeSpan.FromSeconds(8);
            m_FileNameToolTipStaysOpenTimer.Tick +=
             new EventHandler(m_FileNameToolTipStaysOpenTimer_Tick);

            m_DirectoryToolTipStaysOpenTimer = new DispatcherTimer();
            m_DirectoryToolTipStaysOpenTimer.Interval = TimeSpan.FromSeconds(8);
            m_DirectoryToolTipStaysOpenTimer.Tick +=
             new EventHandler(m_DirectoryToolTipStaysOpenTimer_Tick);

            m_ExportConfigurationsDS = FindResource("ExportConfigurationsDS") as ExportConfigurationsDataSource;
            if (m_ExportConfigurationsDS != null)
            {
                // Seeding here gives the dialogs a starting folder and gives OnExit a value even
                // if validation never succeeds.
                m_strExistedDirectory = m_ExportConfigurationsDS.DirectoryProperty;
            }

            FileNameTextBox.PreviewTextInput +=
             new TextCompositionEventHandler(FileNameTextBox_PreviewTextInput);
            FileNameTextBox.TextChanged += new TextChangedEventHandler(FileNameTextBox_TextChanged);
            FileNameTextBox.LostFocus += new RoutedEventHandler(FileNameTextBox_LostFocus);
            FileNameTextBoxToolTip.Closed += new RoutedEventHandler(FileNameTextBoxToolTip_Closed);

            DirectoryTextBox.PreviewTextInput +=
             new TextCompositionEventHandler(DirectoryTextBox_PreviewTextInput);
            DirectoryTextBox.TextChanged += new TextChangedEventHandler(DirectoryTextBox_TextChanged);
            DirectoryTextBox.LostFocus += new RoutedEventHandler(DirectoryTextBox_LostFocus);
            DirectoryTextBoxToolTip.Closed += new RoutedEventHandler(DirectoryTextBoxToolTip_Closed);

            BrowseButton.Click += new RoutedEventHandler(BrowseButton_Click);
        }

        public void OnPreviewShow()
        {
            if (m_ExportConfigurationsDS != null)
            {
                // bT is the provisioning-tool option alone, and bC is true when any of the other
                // nine options is checked.
                bool bT = m_ExportConfigurationsDS.ProvisioningToolCheckedProperty;
                bool bC = (m_ExportConfigurationsDS.UserPrivilegeCheckedProperty
                 || m_ExportConfigurationsDS.LocalComputerMgmtCheckedProperty
                 || m_ExportConfigurationsDS.AdditionalSubnetsCheckedProperty
                 || m_ExportConfigurationsDS.MonitorDataBackupRestoreCheckedProperty
                 || m_ExportConfigurationsDS.SecurityCenterRequiredListCheckedProperty
                 || m_ExportConfigurationsDS.HDFreeSpaceThresholgCheckedProperty
                 || m_ExportConfigurationsDS.USBBlockingCheckedProperty
                 || m_ExportConfigurationsDS.SoftwareHealthMonitorCheckedProperty
                 || m_ExportConfigurationsDS.PowerUsageMonitorCheckedProperty);

                // A file name is only asked for when one of those nine options is checked.
                FileNamePanel.IsEnabled = bC;

                // Only bC selects text 3 and only bT selects text 2; both, or neither, fall
                // through to text 1.
                if (!bT && bC)
                {
                    DestDirectoryText.Text = Properties.Resources.String_IE_DestDirectoryText_3;
                }
                else if (bT && !bC)
                {
                    DestDirectoryText.Text = string.Format(Properties.Resources.String_IE_DestDirectoryText_2,
                     Properties.Resources.String_ProductName_ITDConfigTool);
                }
                else
                {
                    DestDirectoryText.Text = string.Format(Properties.Resources.String_IE_DestDirectoryText_1,
                     Properties.Resources.String_ProductName_ITDConfigTool);
                }
            }
        }

        void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // With the file-name panel enabled, the dialog picks a file and its folder; otherwise
            // only a folder is chosen.
            if (FileNamePanel.IsEnabled)
            {
                SaveFileDialog saveDialog = CommonUtility.GetSaveConfigDialog();
                if (m_ExportConfigurationsDS != null)
                {
                    saveDialog.FileName = m_ExportConfigurationsDS.FileNameProperty;
                    saveDialog.InitialDirectory = m_strExistedDirectory;
                }

                // Invoke the savefilebox for user operation.
                bool? bNullableRet = saveDialog.ShowDialog();
                if (bNullableRet == true)
                {
                    string strSafeFileName = saveDialog.SafeFileName;
                    string strFileName = saveDialog.FileName;
                    // The directory is the full path minus the file name and its separator, e.g.
                    // "C:\Exports\cfg.xml" (18 chars) minus "cfg.xml" plus 1 (8) leaves the first
                    // 10 chars, "C:\Exports".
                    string strDirectory = strFileName.Substring(
                        0, strFileName.Length - (strSafeFileName.Length + 1));

                    // Store the file name and directory.
                    m_ExportConfigurationsDS.FileNameProperty = strSafeFileName;
                    // Only the data source is written here; UpdateInputValid below reads the text
                    // boxes.
                    m_ExportConfigurationsDS.DirectoryProperty = strDirectory;
                }
            }
            else
            // Folder browser dialog will be opened.
            {
                Forms.FolderBrowserDialog dialog = new Forms.FolderBrowserDialog();
                dialog.Description = string.Format(
                    Properties.Resources.String_IE_FolderBrowserDialogDes, Properties.Resources.String_ProductName_ITDConfigTool);
                // The folder browser opens at the last validated directory.
                dialog.SelectedPath = m_strExistedDirectory;

                Forms.DialogResult diagRes = dialog.ShowDialog();
                if (diagRes == Forms.DialogResult.OK)
                {
                    m_ExportConfigurationsDS.DirectoryProperty = dialog.SelectedPath;
                }
            }

            // Runs whether or not either dialog was confirmed.
            UpdateInputValid();
        }

        void DirectoryTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            m_strPreText = DirectoryTextBox.Text;
            m_nCaretIndex = DirectoryTextBox.CaretIndex;
            // Only the newly typed text is checked, not the whole box content.
            m_bHasInvalidChar = InputValidator.IsInvalidFilePathCharacter(e.Text);
        }

        void DirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_bHasInvalidChar)
            {
                // Setting Text below raises TextChanged again while the flag is still set. That
                // nested call finds the text equal to the snapshot, so it only clears the flag and
                // skips UpdateInputValid.
                if (DirectoryTextBox.Text != m_strPreText)
                {
                    DirectoryTextBox.Text = m_strPreText;
                    DirectoryTextBox.CaretIndex = m_nCaretIndex;

                    // The list of rejected characters goes on a new, tab-indented line. Unlike the
                    // file-name list, it omits the backslash, which a path needs as a separator.
                    DirectoryTextBoxToolTipText.Text = string.Format(Properties.Resources.String_IE_DirectoryToolTip,
                     "\n\t" + @"/:*?""<>|");
                    DirectoryTextBoxToolTip.PlacementTarget = DirectoryTextBox;
                    DirectoryTextBoxToolTip.Visibility = Visibility.Visible;
                    DirectoryTextBoxToolTip.IsOpen = true;

                    // Start the tooltip null timer.
                    m_DirectoryToolTipStaysOpenTimer.Stop();
                    m_DirectoryToolTipStaysOpenTimer.Start();
                }

                // Cleared so that the next unfiltered change is validated normally.
                m_bHasInvalidChar = false;
            }
            else
            {
                // Stop the tooltip null timer.
                m_DirectoryToolTipStaysOpenTimer.Stop();
                // An accepted edit hides any earlier warning before revalidating.
                DirectoryTextBoxToolTip.IsOpen = false;

                UpdateInputValid();
            }
        }

        void m_DirectoryToolTipStaysOpenTimer_Tick(object sender, EventArgs e)
        {
            // Stop the tooltip null timer.
            m_DirectoryToolTipStaysOpenTimer.Stop();
            DirectoryTextBoxToolTip.IsOpen = false;
        }

        void DirectoryTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Stop the tooltip null timer.
            m_DirectoryToolTipStaysOpenTimer.Stop();
            DirectoryTextBoxToolTip.IsOpen = false;
        }

        void DirectoryTextBoxToolTip_Closed(object sender, RoutedEventArgs e)
        {
            // Hidden on close; TextChanged sets Visible again before reopening it.
            DirectoryTextBoxToolTip.Visibility = Visibility.Hidden;
        }

        void FileNameTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            m_strPreText = FileNameTextBox.Text;
            m_nCaretIndex = FileNameTextBox.CaretIndex;
            // File names use the stricter character check, which also rejects the backslash.
            m_bHasInvalidChar = InputValidator.IsInvalidFilenameCharacter(e.Text);
        }

        void FileNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_bHasInvalidChar)
            {
                // As with the directory box, the nested TextChanged raised by restoring Text sees
                // equal text and only clears the flag.
                if (FileNameTextBox.Text != m_strPreText)
                {
                    FileNameTextBox.Text = m_strPreText;
                    FileNameTextBox.CaretIndex = m_nCaretIndex;

                    FileNameTextBoxToolTipText.Text = string.Format(Properties.Resources.String_IE_FileNameToolTip,
                     "\n\t" + @"\/:*?""<>|");
                    FileNameTextBoxToolTip.PlacementTarget = FileNameTextBox;
                    FileNameTextBoxToolTip.Visibility = Visibility.Visible;
                    FileNameTextBoxToolTip.IsOpen = true;

                    // Start the tooltip null timer.
                    m_FileNameToolTipStaysOpenTimer.Stop();
                    // Restarts the countdown so the tooltip stays for a full 8 seconds after the
                    // latest rejected character.
                    m_FileNameToolTipStaysOpenTimer.Start();
                }

                m_bHasInvalidChar = false;
            }
            else
            {
                // Stop the tooltip null timer.
                m_FileNameToolTipStaysOpenTimer.Stop();
                FileNameTextBoxToolTip.IsOpen = false;

                UpdateInputValid();
            }
        }

        void m_FileNameToolTipStaysOpenTimer_Tick(object sender, EventArgs e)
        {
            // Stop the tooltip null timer.
            m_FileNameToolTipStaysOpenTimer.Stop();
            FileNameTextBoxToolTip.IsOpen = false;
        }

        void FileNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Stop the tooltip null timer.
            m_FileNameToolTipStaysOpenTimer.Stop();
            FileNameTextBoxToolTip.IsOpen = false;
        }

        void FileNameTextBoxToolTip_Closed(object sender, RoutedEventArgs e)
        {
            FileNameTextBoxToolTip.Visibility = Visibility.Hidden;
        }

        public void OnExit()
        {
            if (m_ExportConfigurationsDS != null)
            {
                // Discards any directory typed or picked since the last successful validation,
                // putting back the last one that existed.
                m_ExportConfigurationsDS.DirectoryProperty = m_strExistedDirectory;
            }
        }

        public void UpdateInputValid()
        {
            // With no subscriber, nothing is checked and the invalid-directory label is left as it
            // is.
            if (null != m_InputValidChangedEvent)
            {
                if (string.IsNullOrEmpty(FileNameTextBox.Text)
                 || string.IsNullOrEmpty(DirectoryTextBox.Text))
                {
                    m_InputValidChangedEvent(false);
                }
                else
                {
                    // The existence check uses the text box content and runs on every accepted
                    // keystroke in either box.
                    if (!Directory.Exists(DirectoryTextBox.Text))
                    {
                        InvalidDirctoryText.Visibility = Visibility.Visible;

                        m_InputValidChangedEvent(false);
                    }
                    else
                    {
                        if (m_ExportConfigurationsDS != null)
                        {
                            // Copies the data source's directory, not the text box text, as the
                            // new fallback for the dialogs and OnExit.
                            m_strExistedDirectory = m_ExportConfigurationsDS.DirectoryProperty;
                        }

                        InvalidDirctoryText.Visibility = Visibility.Hidden;

                        m_InputValidChangedEvent(true);
                    }
                }
            }
        }
    }
}
