/*
 * Asks the user whether to exit or keep running, with the product name filled into resource format
 * strings. Both radio buttons share one click handler, which keeps the do-not-ask-again box
 * unchecked and disabled while exit is chosen. On OK the choice is stored in m_eRetValue and read
 * through RetValueProperty. Exit shuts down the whole application, while continuing writes the
 * inverse of the checkbox to MobileSettings.ExitAppReminder. Closing by the close button leaves
 * the value at Unknown.
 */
#region Using Directives


using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaVex.Helper.Setting;

#endregion

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Interaction logic for DialogDCDetected.xaml
    /// </summary>
    public partial class DialogDCDetected : Window
    {
        public enum enumReturnValue
        {
            Unknown,
            ExitITD,
            ContinueUsingITD
        }

        /// <summary>
        /// Stays at its default, Unknown, until OK is pressed.
        /// </summary>
        private enumReturnValue m_eRetValue;

        public enumReturnValue RetValueProperty
        {
            get { return m_eRetValue; }
        }


        public DialogDCDetected()
        {
            InitializeComponent();
            this.Title = Properties.Resources.String_ProductName;
            TitleText.Text = Properties.Resources.String_ProductName;

            DCDetectedDes.Text = string.Format(Properties.Resources.String_Dlg_DCDetected_ExitDes, Properties.Resources.String_ProductName);
            this.ExitITDRadioButton.Content = string.Format(Properties.Resources.String_Dlg_DCDetected_Radio_ExitITD, Properties.Resources.String_ProductName);
            this.ContinueUsingITDRadioButton.Content = string.Format(Properties.Resources.String_Dlg_DCDetected_Radio_ContinueITD, Properties.Resources.String_ProductName);

            ExitITDRadioButton.Click += new RoutedEventHandler(ExitITDRadioButton_Click);
            // Uses the same handler as the exit radio. That handler reads only
            // ExitITDRadioButton's state, so choosing either radio updates the checkbox correctly.
            ContinueUsingITDRadioButton.Click += new RoutedEventHandler(ExitITDRadioButton_Click);

            Loaded += new RoutedEventHandler(DialogDCDetected_Loaded);
        }

        private void DialogDCDetected_Loaded(object sender, RoutedEventArgs e)
        {
            OKButton.Focus();
        }

        void ExitITDRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (ExitITDRadioButton.IsChecked.Value)
            {
                // Clearing the box as well as disabling it means a do-not-ask choice made earlier
                // cannot be kept once exit is picked.
                this.DoNotAskAgainCheckBox.IsChecked = false;
                this.DoNotAskAgainCheckBox.IsEnabled = false;
            }
            else
            {
                this.DoNotAskAgainCheckBox.IsEnabled = true;
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (ExitITDRadioButton.IsChecked.Value)
            {
                m_eRetValue = enumReturnValue.ExitITD;

                // Exit the program immediately.
                Application.Current.Shutdown();
            }
            else
            {
                m_eRetValue = enumReturnValue.ContinueUsingITD;

                MobileSettings mobileSettings = new MobileSettings();
                // A checked box means stop reminding: checked gives ExitAppReminder false, and
                // unchecked gives true.
                mobileSettings.ExitAppReminder = !DoNotAskAgainCheckBox.IsChecked.Value;
            }

            Close();
        }

        void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            return;
        }


        private void NonRectangularWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
