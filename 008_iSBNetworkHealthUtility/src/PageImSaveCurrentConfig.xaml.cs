using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using MelsaVex.Helper.Utility;
using System.Windows.Threading;
using iSBNetworkHealthUtility.Properties;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Interaction logic for PageImSaveCurrentConfig.xaml
    /// </summary>
    public partial class PageImSaveCurrentConfig : Grid
    {
        #region Input valid event
        /// <summary>
        /// A delegate for notifying page importconfiguration about valid of all user inputs on current page.
        /// </summary>
        /// <param name="bAllInputsValid">true if all inputs are valid. Otherwise, false.</param>
        public delegate void InputValidChanged(Boolean bAllInputsValid);

        /// <summary>
        /// Raised when the validity of all user inputs on current page has been determined.
        /// </summary>
        public event InputValidChanged m_InputValidChangedEvent;
        #endregion

        private int m_nCaretIndex;
        private Boolean m_bHasInvalidChar = false;
        private DispatcherTimer m_FileNameToolTipStaysOpenTimer;
        private DispatcherTimer m_DirectoryToolTipStaysOpenTimer;
        private String m_strPreText = String.Empty;
        private String m_strExistedDirectory = String.Empty;
        private ImportConfigurationsDataSource m_ImportConfigurationsDS;

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public PageImSaveCurrentConfig()
        {
            InitializeComponent();

            // initialize timer objects
            m_FileNameToolTipStaysOpenTimer = new System.Windows.Threading.DispatcherTimer();
            m_FileNameToolTipStaysOpenTimer.Interval = TimeSpan.FromSeconds(8);
            m_FileNameToolTipStaysOpenTimer.Tick += new EventHandler(m_FileNameToolTipStaysOpenTimer_Tick);

            m_DirectoryToolTipStaysOpenTimer = new System.Windows.Threading.DispatcherTimer();
            m_DirectoryToolTipStaysOpenTimer.Interval = TimeSpan.FromSeconds(8);
            m_DirectoryToolTipStaysOpenTimer.Tick += new EventHandler(m_DirectoryToolTipStaysOpenTimer_Tick);
            
            // Same resource instance the XAML bindings use, so property writes here show up in the
            // text boxes.
            m_ImportConfigurationsDS = FindResource("ImportConfigurationsDS") as ImportConfigurationsDataSource;
            if (m_ImportConfigurationsDS != null)
            {
                // Remember the starting directory so OnExit can put it back if the user leaves
                // with an invalid entry.
                m_strExistedDirectory = m_ImportConfigurationsDS.DirectoryProperty;
            }
            
            SaveCurrentConfigRadioButton.Click += new RoutedEventHandler(RadioButton_Click);
            OverwriteCurrentConfigRadioButton.Click += new RoutedEventHandler(RadioButton_Click);

            // Add event handlers for save group.
            FileNameTextBox.PreviewTextInput += new TextCompositionEventHandler(FileNameTextBox_PreviewTextInput);
            FileNameTextBox.TextChanged += FileNameTextBox_TextChanged;
            FileNameTextBox.LostFocus += FileNameTextBox_LostFocus;
            FileNameTextBoxToolTip.Closed += FileNameTextBoxToolTip_Closed;
            DirectoryTextBox.PreviewTextInput += new TextCompositionEventHandler(DirectoryTextBox_PreviewTextInput);
            DirectoryTextBox.TextChanged += DirectoryTextBox_TextChanged;
            DirectoryTextBox.LostFocus += DirectoryTextBox_LostFocus;
            DirectoryTextBoxToolTip.Closed += DirectoryTextBoxToolTip_Closed;
            BrowseButton.Click += BrowseButton_Click;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Handles events "Click" on "BrowseButton" control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = CommonUtility.GetSaveConfigDialog();
            if (m_ImportConfigurationsDS != null)
            {
                dlg.FileName = m_ImportConfigurationsDS.FileNameProperty;
                // Opens at the last directory known to exist rather than whatever is currently
                // typed.
                dlg.InitialDirectory = m_strExistedDirectory;
            }

            // ShowDialog returns a nullable bool; only an explicit true means a file was chosen.
            var showDialogReturns = dlg.ShowDialog();
            if (showDialogReturns == true)
            {
                // After successfully select a directory, set file name and directory here.
                var strSafeFileName = dlg.SafeFileName;
                var strFileName = dlg.FileName;
                // the extracted Lenght is one more than expected, so we substract -1 to match the expected value.
                var strExtractedDirectory = strFileName.Substring(0, strFileName.Length - strSafeFileName.Length - 1);
                // Set file name and directory on GUI.
                m_ImportConfigurationsDS.FileNameProperty = strSafeFileName;
                m_ImportConfigurationsDS.DirectoryProperty = strExtractedDirectory;
            }
        }

        /// <summary>
        /// Handles events "Click" on "SaveCurrentConfigRadioButton" and "OverwriteCurrentConfigRadioButton" control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // To save time when user click overwrite current configurations while the status
            // of textboxes and button is inactive now, try to re-enable them here.
            SaveMyCurrentConfigurationsGrid.IsEnabled = SaveCurrentConfigRadioButton.IsChecked == true;
            // Re-validate inputs in convenice in case users enable the save current configurations
            // and firstly determine whether all inputs are valid in static states.
            UpdateInputValid();
        }

        /// <summary>
        /// Handles event "FileNameTextBox_PreviewTextInput".
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// An TextCompositionEventArgs that contains the event data.
        /// </param>
        private void FileNameTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Snapshot taken before the character is inserted so TextChanged can roll back to it.
            // Both text boxes share this snapshot, caret and flag, which works only because a
            // single box receives input at a time.
            m_strPreText = FileNameTextBox.Text;
            m_nCaretIndex = FileNameTextBox.CaretIndex;
            // Only the composed text is checked here; changes that do not raise PreviewTextInput
            // never set the flag and are not rolled back.
            m_bHasInvalidChar = InputValidator.IsInvalidFilenameCharacter(e.Text);
        }

        /// <summary>
        /// Handles event "FileNameTextBox_TextChanged".
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// An TextChangedEventHandler that contains the event data.
        /// </param>
        private void FileNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This handler just handles an invalid character.
            if (!m_bHasInvalidChar)
            {
                // A valid edit hides any tip still showing from an earlier rejection.
                m_FileNameToolTipStaysOpenTimer.Stop();
                FileNameTextBoxToolTip.IsOpen = false;
                UpdateInputValid();
                return;
            }

            // Invalid input was flagged in PreviewTextInput; if the text still differs from the
            // snapshot, the rejected character got in, so restore the snapshot and caret and show
            // the tip.
            if (FileNameTextBox.Text != m_strPreText)
            {
                // Assigning Text raises TextChanged again while the flag is still set; the nested
                // call finds the text equal to the snapshot and skips this block, so no loop
                // occurs.
                FileNameTextBox.Text = m_strPreText;
                FileNameTextBox.CaretIndex = m_nCaretIndex;
                // Set target of the tool tip.
                FileNameTextBoxToolTipText.Text = String.Format(Properties.Resources.String_IE_FileNameToolTip, "\n\t\\/:*?\"<>|");
                FileNameTextBoxToolTip.PlacementTarget = FileNameTextBox;
                FileNameTextBoxToolTip.Visibility = Visibility.Visible;
                FileNameTextBoxToolTip.IsOpen = true;
                m_FileNameToolTipStaysOpenTimer.Stop();
                // Stop before Start restarts the 8 second countdown, so each new rejected
                // character keeps the tip open for a full interval.
                m_FileNameToolTipStaysOpenTimer.Start();
            }
            // Clear the flag only after restoring, so the next ordinary edit goes through the
            // validation path above.
            m_bHasInvalidChar = false;
        }

        /// <summary>
        /// This function is a timer event handler for the current tooltip window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_FileNameToolTipStaysOpenTimer_Tick(object sender, EventArgs e)
        {
            // One-shot: stop first so the tip is not closed again on later ticks.
            m_FileNameToolTipStaysOpenTimer.Stop();
            FileNameTextBoxToolTip.IsOpen = false;
        }

        /// <summary>
        /// Handles event "FileNameTextBox_LostFocus".
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// An RoutedEventArgs that contains the event data.
        /// </param>
        private void FileNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box hides the tip at once instead of waiting for the timer.
            m_FileNameToolTipStaysOpenTimer.Stop();
            FileNameTextBoxToolTip.IsOpen = false;
        }

        /// <summary>
        /// Handles event "FileNameTextBoxToolTip_Closed".
        /// </summary>
        /// <param name="sender">
        /// The sources of the event.
        /// </param>
        /// <param name="e">
        /// An RoutedEventArgs that contains the event data.
        /// </param>
        private void FileNameTextBoxToolTip_Closed(object sender, RoutedEventArgs e)
        {
            // Collapsing after close keeps the tip from reappearing on ordinary hover, since it is
            // declared as the box's ToolTip.
            FileNameTextBoxToolTip.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Handles event "DirectoryTextBox_PreviewTextInput".
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// An TextCompositionEventArgs that contains the event data.
        /// </param>
        private void DirectoryTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            m_strPreText = DirectoryTextBox.Text;
            m_nCaretIndex = DirectoryTextBox.CaretIndex;
            // Same rollback scheme as the file name box, but checked against path characters, so
            // separators stay allowed.
            m_bHasInvalidChar = InputValidator.IsInvalidFilePathCharacter(e.Text);
        }

        /// <summary>
        /// Handles event "DirectoryTextBox_TextChanged".
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// An TextChangedEventHandler that contains the event data.
        /// </param>
        private void DirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This handler just handles an invalid character.
            if (!m_bHasInvalidChar)
            {
                m_DirectoryToolTipStaysOpenTimer.Stop();
                DirectoryTextBoxToolTip.IsOpen = false;
                UpdateInputValid();
                return;
            }

            if (DirectoryTextBox.Text != m_strPreText)
            {
                DirectoryTextBox.Text = m_strPreText;
                DirectoryTextBox.CaretIndex = m_nCaretIndex;
                // Set target of the tool tip.
                DirectoryTextBoxToolTipText.Text = String.Format(Properties.Resources.String_IE_DirectoryToolTip, "\n\t/:*?\"<>|");
                DirectoryTextBoxToolTip.PlacementTarget = DirectoryTextBox;
                DirectoryTextBoxToolTip.Visibility = Visibility.Visible;
                DirectoryTextBoxToolTip.IsOpen = true;
                m_DirectoryToolTipStaysOpenTimer.Stop();
                // Restarting gives each rejection a full 8 seconds of tip.
                m_DirectoryToolTipStaysOpenTimer.Start();
            }
            m_bHasInvalidChar = false;
        }

        /// <summary>
        /// This function is a timer event handler for the current tooltip window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_DirectoryToolTipStaysOpenTimer_Tick(object sender, EventArgs e)
        {
            m_DirectoryToolTipStaysOpenTimer.Stop();
            DirectoryTextBoxToolTip.IsOpen = false;
        }

        /// <summary>
        /// Handles event "DirectoryTextBox_LostFocus".
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// An RoutedEventArgs that contains the event data.
        /// </param>
        private void DirectoryTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            m_DirectoryToolTipStaysOpenTimer.Stop();
            DirectoryTextBoxToolTip.IsOpen = false;
        }

        /// <summary>
        /// Handles event "DirectoryTextBoxToolTip_Closed".
        /// </summary>
        /// <param name="sender">
        /// The sources of the event.
        /// </param>
        /// <param name="e">
        /// An RoutedEventArgs that contains the event data.
        /// </param>
        private void DirectoryTextBoxToolTip_Closed(object sender, RoutedEventArgs e)
        {
            // Collapsing after close keeps the tip from reappearing on ordinary hover.
            DirectoryTextBoxToolTip.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Resets iterative variables from current data to initial ones on the save current configurations group.
        /// </summary>
        public void OnExit() 
        {
            if (m_ImportConfigurationsDS != null)
            {
                // Restores the last directory confirmed to exist, so leaving the page drops an
                // unconfirmed edited path.
                m_ImportConfigurationsDS.DirectoryProperty = m_strExistedDirectory;
            }
        }  

        #endregion

        /// <summary>
        /// Determines whether all user inputs are valid currently and notify the page import configurations about
        /// the result by using input valid changed event.
        /// </summary>
        public void UpdateInputValid()
        {
            // No listener means the result has nowhere to go; the invalid directory label is also
            // left untouched in this case.
            if (m_InputValidChangedEvent == null)
            {
                // The code in this function will only affect the page import configurations.
                // So if no handler is attached to the input valid changed event, ignore the rest code.
                return;
            }

            if (SaveCurrentConfigRadioButton.IsChecked == true)
            {
                if (String.IsNullOrEmpty(FileNameTextBox.Text) || String.IsNullOrEmpty(DirectoryTextBox.Text))
                {
                    m_InputValidChangedEvent(false);
                    return;
                }
                // Existence is checked on every keystroke, so the message appears while a path is
                // still being typed.
                if (false == System.IO.Directory.Exists(DirectoryTextBox.Text))
                {
                    InvalidDirctoryText.Visibility = System.Windows.Visibility.Visible;
                    m_InputValidChangedEvent(false);
                    return;
                }
                if (m_ImportConfigurationsDS != null)
                {
                    // The directory exists, so it becomes the value OnExit restores.
                    m_strExistedDirectory = m_ImportConfigurationsDS.DirectoryProperty;
                }
                InvalidDirctoryText.Visibility = System.Windows.Visibility.Collapsed;
                m_InputValidChangedEvent(true);
            }
            else
            {
                // With overwrite chosen the inputs do not matter and the page is always valid, but
                // an existing directory is still remembered for OnExit.
                if (System.IO.Directory.Exists(DirectoryTextBox.Text) && m_ImportConfigurationsDS != null)
                {
                    m_strExistedDirectory = m_ImportConfigurationsDS.DirectoryProperty;
                }
                m_InputValidChangedEvent(true);
            }
        }
    }
}
