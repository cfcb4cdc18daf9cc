/*
 * Modal WPF dialog with three layouts, picked by which constructor runs and which grids it hides:
 * a user name and password prompt, a password-only prompt, or a single edit box (or a plain
 * message with no inputs). Callers run DoIt to show it and get whether it was accepted. They then
 * read UserName or Password from the controls, which still hold what was typed.
 */
using System;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MelsaVex.Provider.ConfigProvider;
using ISBNetworkHealthUtility.Configuration;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Constant;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Windows.Shell;
using System.ServiceProcess;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Interaction logic for DialogLogOn.xaml
    /// </summary>
    public partial class DialogLogOn : Window
    {
        protected Boolean m_bOKButtonClicked;

        /// <summary>
        /// When bShowUserName is false, only the password box is left visible, so focus goes there.
        /// Otherwise typing starts in the user name box.
        /// </summary>
        public DialogLogOn(String strTitle, String strTips, Boolean bShowUserName)
        {
            InitializeComponent();

            this.textBlockTitle.Text = strTitle;
            this.textBlockTips.Text = strTips;

            if (false == bShowUserName)
            {
                this.gridUserName.Visibility = Visibility.Hidden;
                this.passwordBox.Focus();
            }
            else
            {
                this.textBoxUserName.Focus();
            }
        }


        /// <summary>
        /// With bGenericEditBoxDialog true, the user name text box acts as a general input field,
        /// optionally prefilled with strPresetString and read back through UserName. With false,
        /// both input grids are hidden, leaving only the title and tips.
        /// </summary>
        public DialogLogOn(Boolean bGenericEditBoxDialog, String strTitle, String strTips1, String strTips2, String strPresetString)
        {
            InitializeComponent();

            this.textBlockTitle.Text = strTitle;
            this.textBlockTips.Text = strTips1;
 
            if (bGenericEditBoxDialog)
            {
                if(null != this.textBlockTips2)
                    this.textBlockTips2.Text = strTips2;

                if(null != strPresetString)
                    this.textBoxUserName.Text = strPresetString;

                this.gridPassword.Visibility = Visibility.Hidden;
                this.textBoxUserName.Focus();
            }
            else
            {
                this.gridUserName.Visibility = Visibility.Hidden;
                this.gridPassword.Visibility = Visibility.Hidden;
            }
        }

        public virtual Boolean DoIt()
        {
            // ShowDialog blocks until DialogResult is set or the window closes. Its bool? result
            // is read with Value, so cancel and the close button both yield false.
            return this.ShowDialog().Value;
        }

        /// <summary>
        /// Reads the control directly, so it is meant to be called after DoIt returns.
        /// </summary>
        public String UserName()
        {
            return this.textBoxUserName.Text;
        }

        public String Password()
        {
            return this.passwordBox.Password;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog also closes it, which ends
            // DoIt with true.
            this.DialogResult = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        // Allow window to be dragged around using left mouse button.
        private void NonRectangularWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void passwordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the password box accepts the dialog the same way the OK button does.
            if (Key.Return == e.Key)
            {
                this.DialogResult = true;
            }
        }


    }
}
