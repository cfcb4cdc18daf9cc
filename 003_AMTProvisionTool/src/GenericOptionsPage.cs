/*
 * A modal dialog owned by the main wizard window that shows a title, plain message text, up to
 * three radio-button options and a chosen button set. Callers construct it, assign Options before
 * it loads, and call ShowDialog. The Loaded handler shows one radio button per option and checks
 * the first. Afterwards the caller reads DialogResult, bRetryButtonClicked and SeletectedOption.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AMTProvisionTool
{
    /// <summary>
    /// Interaction logic for GenericOptionsPage.xaml
    /// </summary>
    public partial class GenericOptionsPage : Window
    {
        /// <summary>
        /// defines the Button Style
        /// </summary>
        public enum enumButtonStyle
        {
            OK,
            OK_Cancel,
            OK_Cancel_Retry,
            Yes,
            Yes_NO,
            Yes_NO_Retry,
        }

        /// <summary>
        /// Read only in the Loaded handler, so assigning Options after the window has loaded does
        /// not change the buttons shown.
        /// </summary>
        private string[] m_options;

        /// <summary>
        /// True only after the Retry button; every other button resets it.
        /// </summary>
        public bool bRetryButtonClicked;

        /// <summary>
        /// Write-only. Null or up to three entries are accepted; four or more throw
        /// AmtProvisionException. This matches the three radio buttons the Loaded handler fills.
        /// </summary>
        public string[] Options
        {
            set
            {
                if( value != null && value.Length > 3)
                {
                    throw new AmtProvisionException("GenericOptionsPage only has 3 options to show");
                }

                m_options = value;
            }
        }

        /// <summary>
        /// Index of the first visible, checked radio button, or -1 if none. With two options and
        /// the second chosen it returns 1. IsChecked is nullable, so comparing to true treats null
        /// as unchecked.
        /// </summary>
        public int SeletectedOption
        {
            get
            {
                int ret = -1;
                if (this.radioButton0.Visibility == Visibility.Visible && this.radioButton0.IsChecked == true)
                {
                    ret = 0;
                }
                else if (this.radioButton1.Visibility == Visibility.Visible && this.radioButton1.IsChecked == true)
                {
                    ret = 1;
                }
                else  if (this.radioButton2.Visibility == Visibility.Visible && this.radioButton2.IsChecked == true)
                {
                    ret = 2; 
                }
                return ret; 
            }
        }

        public GenericOptionsPage(string strTitle, string strContent, enumButtonStyle eButtonStyle)
        {
            this.InitializeComponent();

            this.Owner = AMTProvisionWizard.GetMainWindow();
            this.Loaded += new RoutedEventHandler(GenericOptionsPage_Loaded);
            this.Title = strTitle;
            this.TitleText.Text = strTitle;
            // The message is shown as plain text, with no hyperlink parsing.
            this.MessageBoxContent.Text = strContent;
            // All six styles have a case. Each makes its buttons visible and focuses the first.
            switch (eButtonStyle)
            {
                case enumButtonStyle.OK:
                    OKButton.Visibility = Visibility.Visible;
                    OKButton.Focus();
                    break;
                case enumButtonStyle.OK_Cancel:
                    OKButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    OKButton.Focus();
                    break;
                case enumButtonStyle.OK_Cancel_Retry:
                    RetryButton.Visibility = Visibility.Visible;
                    OKButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    OKButton.Focus();
                    break;
                case enumButtonStyle.Yes:
                    YesButton.Visibility = Visibility.Visible;
                    YesButton.Focus();
                    break;
                case enumButtonStyle.Yes_NO:
                    YesButton.Visibility = Visibility.Visible;
                    NoButton.Visibility = Visibility.Visible;
                    YesButton.Focus();
                    break;
                case enumButtonStyle.Yes_NO_Retry:
                    RetryButton.Visibility = Visibility.Visible;
                    YesButton.Visibility = Visibility.Visible;                    
                    NoButton.Visibility = Visibility.Visible;
                    YesButton.Focus();
                    break;
            }           
        }

        void GenericOptionsPage_Loaded(object sender, RoutedEventArgs e)
        {
            // All three radio buttons start collapsed, so any slot without an option stays hidden.
            radioButton0.Visibility = Visibility.Collapsed;
            radioButton1.Visibility = Visibility.Collapsed;
            radioButton2.Visibility = Visibility.Collapsed;

            // With no options nothing is shown or checked, and SeletectedOption returns -1.
            if (this.m_options == null || this.m_options.Length == 0 )
            {
                return;
            }

            ArrayList arrButton = new ArrayList();

            arrButton.Add(this.radioButton0);
            arrButton.Add(this.radioButton1);
            arrButton.Add(this.radioButton2);

            // The Options setter caps the count at three, so i stays within 0 to 2.
            int i = 0;
            foreach (string str in this.m_options)
            {
                RadioButton button = arrButton[i++] as RadioButton;
                button.Visibility = Visibility.Visible;
                button.Content = str;
            }

            // The first option is preselected, so whenever options exist SeletectedOption is at
            // least 0.
            radioButton0.IsChecked = true; 

        }

        private void NonRectangularWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Retry, OK and Yes give DialogResult true, and only Retry sets bRetryButtonClicked.
        /// Cancel, No and close give false.
        /// </summary>
        private void retryButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.bRetryButtonClicked = true;
            this.Close();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.bRetryButtonClicked = false;
            this.Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.bRetryButtonClicked = false;
            this.Close();
        }

        private void yesButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            bRetryButtonClicked = false;
            this.Close();
        }

        private void noButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            bRetryButtonClicked = false;
            this.Close();
        }

        /// <summary>
        /// Closing gives the same result as Cancel or No.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            bRetryButtonClicked = false;
            this.Close();
        }
    }

}
