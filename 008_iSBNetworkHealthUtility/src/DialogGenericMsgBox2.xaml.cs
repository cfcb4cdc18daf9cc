/*
 * Provides a general message box whose buttons are chosen by a bit mask of enumButtons. Its
 * content, buttons and progress bar can be changed through UpdateDialog while it stays open. The
 * constructor stores the mask and focus choice, fills the texts and sets up the progress bar; the
 * Loaded handler then applies the buttons and activates the window. Each button handler records
 * its value in the public m_ePressedButton, sets DialogResult true and closes. The close button
 * sets DialogResult false and leaves m_ePressedButton untouched.
 */
#region Using Directives

using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;


#endregion

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Interaction logic for DialogGenericMsgBox2.xaml
    /// </summary>
    public partial class DialogGenericMsgBox2 : Window
    {
        // MASK. Can be combined.
        public enum enumButtons
        {
            /// <summary>
            /// Unknown is 0 and carries no bit, so it never shows a button. It is the value
            /// m_ePressedButton keeps when the dialog is closed by the close button.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Each named button takes one bit from 0x01 to 0x80, so any mix fits in a byte; for
            /// example, Yes | No = 0x04 | 0x08 = 0x0C.
            /// </summary>
            OK = 0x01,
            Cancel = 0x02,
            Yes = 0x04,
            No = 0x08,
            Retry = 0x10,
            ContinueSetting = 0x20,
            ReEnterPassword=0x40,
            Ignore = 0x80       
        }

        public enumButtons m_ePressedButton = enumButtons.Unknown;
        private int m_nButtonMask;
        private enumButtons m_eFocusedButton;

        public DialogGenericMsgBox2(WindowMain mainWindow, bool bShowInTaskbar, string strTitle, string strContent, int nButtonMask, enumButtons eFocusedButton, bool bShowProgressBar)
        {
            InitializeComponent();
            m_nButtonMask = nButtonMask;
            m_eFocusedButton = eFocusedButton;

            // Without a main window, no owner is set and the startup location is left as it was.
            if (null != mainWindow)
            {
                this.Owner = mainWindow;
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }

            this.ShowInTaskbar = bShowInTaskbar;
            this.Title = strTitle;
            TitleText.Text = strTitle;
            MessageBoxContent.Text = strContent;	

            InitializeProgressBar(bShowProgressBar);


            Loaded += new RoutedEventHandler(DialogGenericMsgBox2_Loaded);
        }

        private void DialogGenericMsgBox2_Loaded(object sender, RoutedEventArgs e)
        {
            // Buttons and focus are applied here rather than in the constructor, so focus lands on
            // a loaded window. Activate then brings the dialog to the foreground.
            UpdateButtons(m_nButtonMask, m_eFocusedButton);
            this.Activate();
        }

        /// <summary>
        /// Can be called while the dialog is open to swap in new text, a new button mask and focus
        /// choice, and to start or hide the progress bar. It does not change m_nButtonMask or
        /// m_eFocusedButton.
        /// </summary>
        public void UpdateDialog(string strContent, int nButtonMask, enumButtons eFocusedButton, bool bShowProgressBar)
        {
            UpdateButtons(nButtonMask, eFocusedButton);
            MessageBoxContent.Text = strContent;
            InitializeProgressBar(bShowProgressBar);
        }

        private void InitializeProgressBar(bool bShowProgressBar)
        {
            if (bShowProgressBar)
            {
                // The bar runs from 0 to 100 in 10 seconds and restarts forever, which makes it a
                // looping busy indicator rather than real progress. Calling BeginAnimation again
                // replaces any animation already running on ValueProperty.
                Duration duration = new Duration(TimeSpan.FromSeconds(10));
                DoubleAnimation doubleanimation = new DoubleAnimation(0.0, 100.0, duration);

                doubleanimation.RepeatBehavior = RepeatBehavior.Forever;
                progressBar.BeginAnimation(ProgressBar.ValueProperty, doubleanimation);

                progressBar.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden, not Collapsed, so the bar keeps its space and the layout does not shift
                // when it is later shown or hidden.
                progressBar.Visibility = Visibility.Hidden;
            }
        }

        private void UpdateButtons(int nButtonMask, enumButtons eFocusedButton)
        {
            // Each line tests one bit of the mask; for a mask of 0x03, OK and Cancel are visible
            // and the other six buttons collapse.
            OKButton.Visibility = (nButtonMask & 0x01) == 0x01 ? Visibility.Visible : Visibility.Collapsed;
            CancelButton.Visibility = (nButtonMask & 0x02) == 0x02 ? Visibility.Visible : Visibility.Collapsed;
            YesButton.Visibility = (nButtonMask & 0x04) == 0x04 ? Visibility.Visible : Visibility.Collapsed;
            NoButton.Visibility = (nButtonMask & 0x08) == 0x08 ? Visibility.Visible : Visibility.Collapsed;
            RetryButton.Visibility = (nButtonMask & 0x10) == 0x10 ? Visibility.Visible : Visibility.Collapsed;
            ContinueSettingButton.Visibility = (nButtonMask & 0x20) == 0x20 ? Visibility.Visible : Visibility.Collapsed;
            ReEnterPasswordButton.Visibility = (nButtonMask & 0x40) == 0x40 ? Visibility.Visible : Visibility.Collapsed;
            IgnoreButton.Visibility = (nButtonMask & 0x80) == 0x80? Visibility.Visible : Visibility.Collapsed;


            // Only the button matching eFocusedButton gets focus, and only if it is visible. A
            // focus choice outside the mask, or Unknown, leaves focus where it was.
            if ((OKButton.Visibility == Visibility.Visible) && (eFocusedButton == enumButtons.OK))
            {
                OKButton.Focus();
            }

            if ((CancelButton.Visibility == Visibility.Visible) && (eFocusedButton == enumButtons.Cancel))
            {
                CancelButton.Focus();
            }

            if ((YesButton.Visibility == Visibility.Visible) && (eFocusedButton == enumButtons.Yes))
            {
                YesButton.Focus();
            }

            if ((NoButton.Visibility == Visibility.Visible) && (eFocusedButton == enumButtons.No))
            {
                NoButton.Focus();
            }

            if ((RetryButton.Visibility == Visibility.Visible) && (eFocusedButton == enumButtons.Retry))
            {
                RetryButton.Focus();
            }

            if ((ContinueSettingButton.Visibility == Visibility.Visible) && (eFocusedButton == enumButtons.ContinueSetting))
            {
                ContinueSettingButton.Focus();
            }

            if ((ReEnterPasswordButton.Visibility == Visibility.Visible) && (eFocusedButton == enumButtons.ReEnterPassword))
            {
                ReEnterPasswordButton.Focus();
            }

            if ((IgnoreButton.Visibility == Visibility.Visible) && (eFocusedButton == enumButtons.Ignore))
            {
                IgnoreButton.Focus();
            }            
        }
       
        private void NonRectangularWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // No m_ePressedButton is set here, so callers see false from ShowDialog with
            // m_ePressedButton at whatever value it holds, Unknown by default.
            DialogResult = false;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            m_ePressedButton = enumButtons.Cancel;
            Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            m_ePressedButton = enumButtons.No;
            Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            m_ePressedButton = enumButtons.OK;
            Close();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            m_ePressedButton = enumButtons.Yes;
            Close();
        }


        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            m_ePressedButton = enumButtons.Retry;
            Close();
        }

        private void ContinueSettingButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            m_ePressedButton = enumButtons.ContinueSetting;
            Close();
        }
        private void ReEnterPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            m_ePressedButton = enumButtons.ReEnterPassword;
            Close();
        }

        private void IgnoreButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            m_ePressedButton = enumButtons.Ignore;
            Close();
        }
    }
}
