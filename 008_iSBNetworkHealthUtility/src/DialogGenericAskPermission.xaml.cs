/*
 * Shows a permission prompt whose visible buttons come from a bit mask of enumButtons values, with
 * one of them given focus once the window loads. Each button stores its value in the public
 * m_ePressedButton and closes the dialog. OK, Cancel and Remind Later set DialogResult true, while
 * the close button sets it false and records Cancel. The optional owner ties the dialog to the
 * main window.
 */
#region Using Directives


using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Interaction logic for DialogGenericAskPermission.xaml
    /// </summary>
    public partial class DialogGenericAskPermission : Window
    {
        // MASK. Can be combined.
        public enum enumButtons
        {
            /// <summary>
            /// Each value is a single bit so values can be OR-ed into the mask passed to the
            /// constructor; for example, 1 | 4 = 5 shows OK and Remind Later.
            /// </summary>
            OK              = 1,
            Cancel          = 2,
            RemindLater     = 4
        }

        private int m_nButtonMask;
        /// <summary>
        /// Starts as RemindLater, so a dialog closed without any of the handlers below reports
        /// Remind Later.
        /// </summary>
        public enumButtons m_ePressedButton = enumButtons.RemindLater;
        private enumButtons m_eFocusedButton = enumButtons.OK;


        public DialogGenericAskPermission(WindowMain mainWindow, bool bShowInTaskbar, string strTitle, string strContent, int nButtonMask, enumButtons eFocusedButton)
        {
            InitializeComponent();
            m_nButtonMask = nButtonMask;
            m_eFocusedButton = eFocusedButton;

            if (null != mainWindow)
            {
                this.Owner = mainWindow;
            }

            this.ShowInTaskbar = bShowInTaskbar;
            this.Title = strTitle;
            TitleText.Text = strTitle;
            MessageBoxContent.Text = strContent;

            Loaded += new RoutedEventHandler(DialogGenericAskPermission_Loaded);
        }

        private void DialogGenericAskPermission_Loaded(object sender, RoutedEventArgs e)
        {
            // Visibility and focus are applied on Loaded rather than in the constructor, so Focus
            // is requested only on a window that is already loaded.
            UpdateButtons(m_nButtonMask, m_eFocusedButton);
        }


        private void UpdateButtons(int nButtonMask, enumButtons eFocusedButton)
        {
            // Bits other than 0x01, 0x02 and 0x04 are ignored, and a mask of 0 collapses every
            // button.
            OKButton.Visibility = (nButtonMask & 0x01) == 0x01 ? Visibility.Visible : Visibility.Collapsed;
            CancelButton.Visibility = (nButtonMask & 0x02) == 0x02 ? Visibility.Visible : Visibility.Collapsed;
            RemindLaterButton.Visibility = (nButtonMask & 0x04) == 0x04 ? Visibility.Visible : Visibility.Collapsed;

            // If the requested focus button is hidden by the mask, none of these branches run and
            // no button is focused here.
            if ((OKButton.Visibility == Visibility.Visible) && (eFocusedButton == enumButtons.OK))
            {
                OKButton.Focus();
            }

            if ((CancelButton.Visibility == Visibility.Visible) && (eFocusedButton == enumButtons.Cancel))
            {
                CancelButton.Focus();
            }

            if ((RemindLaterButton.Visibility == Visibility.Visible) && (eFocusedButton == enumButtons.RemindLater))
            {
                RemindLaterButton.Focus();
            }
        }
       
        private void NonRectangularWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            m_ePressedButton = enumButtons.Cancel;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            m_ePressedButton = enumButtons.Cancel;
            Close();
        }

        private void RemindLaterButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            m_ePressedButton = enumButtons.RemindLater;
            Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            m_ePressedButton = enumButtons.OK;
            Close();
        }
    }
}
