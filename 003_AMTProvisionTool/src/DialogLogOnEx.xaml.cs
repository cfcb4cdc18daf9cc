/*
 * A borderless WPF dialog that asks for the password of a fixed account chosen by LogonType. The
 * constructor picks the user name and the explanation text, and the Loaded handler copies them
 * into the controls. OK stays disabled until a non-blank password is typed; the caller reads
 * Result, Username and Password after the window closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using AMTProvisionTool.Properties;
using System.Windows.Controls.Primitives;

namespace AMTProvisionTool
{
    public partial class DialogLogOnEx : System.Windows.Window
    {
        /// <summary>
        /// Becomes true only through the OK path; every other way of closing leaves or sets it
        /// false.
        /// </summary>
        private bool m_OKClicked = false;

        public bool Result
        {
            get { return m_OKClicked; }
        }

        public string Password
        {
            get { return m_strPassword; }
        }

        public string Username
        {
            get { return m_strUserName; }
        }

        protected string m_strUserName = string.Empty;
        protected string m_strPassword = string.Empty;

        private string m_info = string.Empty;

        public enum LogonType
        {
            itdAccount,
            manageabilityAdmin
        }

        /// <summary>
        /// The user name cannot be typed in; it comes from the enum, and any other enum value
        /// leaves both the name and the info text empty.
        /// </summary>
        public DialogLogOnEx(LogonType type)
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(DialogLogOnEx_Loaded);
            if (type == LogonType.itdAccount)
            {
                m_strUserName = CommonDef.ITDAccount;
                m_info = Properties.Resources.strLogonInfo;
            }
            else if (type == LogonType.manageabilityAdmin)
            {
                m_strUserName = CommonDef.AmtAdminAccount;
                m_info = Properties.Resources.strAmtAdminLogonInfo;
            }
        }

        /// <summary>
        /// The thumb drag is hooked up here, after the XAML controls exist; OK starts disabled
        /// because the password box is empty.
        /// </summary>
        void DialogLogOnEx_Loaded(object sender, RoutedEventArgs e)
        {
            DialogThumb.DragDelta += new DragDeltaEventHandler(DialogThumb_DragDelta);
            LogonInfo.Text = m_info;
            textBoxUserName.Text = m_strUserName;
            passwordBox.Focus();
            OKButton.IsEnabled = false;
        }

        private void DialogThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Left += e.HorizontalChange;
            Top += e.VerticalChange;

        }

        /// <summary>
        /// The password is copied only here, so Password stays empty unless OK was used.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            this.m_strPassword = passwordBox.Password;
            m_OKClicked = true;
            this.Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            m_OKClicked = false;
            this.Close();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            m_OKClicked = false;
            this.Close();
        }

        private void NonRectangularWindow_MouseLeftButtonDown(
            object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Pressing Enter has the same effect as clicking OK, but only while OK is enabled, so a
        /// blank password cannot be submitted from the keyboard.
        /// </summary>
        private void passwordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && OKButton.IsEnabled)
            {
                okButton_Click(this, null);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        /// <summary>
        /// Whitespace-only input does not count, so "   " keeps OK disabled; the untrimmed password
        /// is still what gets stored.
        /// </summary>
        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.OKButton.IsEnabled =
               !string.IsNullOrEmpty(this.passwordBox.Password.Trim());
        }
    }
}
