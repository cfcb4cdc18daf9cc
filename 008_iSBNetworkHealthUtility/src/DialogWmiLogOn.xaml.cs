using System;
using System.Windows;
using FenriTro;
using MelsaVex.Helper.Utility;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Asks for the account that monitors the network's computers. OK hands it to the tray
    /// (OnLogonWinClosed); a confirmation that differs from the password is reported there as an
    /// incorrect password. "Remember" caches it, encrypted, for the current Windows user.
    /// </summary>
    public partial class DialogWmiLogOn : Window
    {
        private bool m_bOK;
        private bool m_bIncorrectPassword;
        private string m_strUserName;
        private string m_strPassword;

        public DialogWmiLogOn(bool bFirstLaunchHV, bool bCachedPwdChanged)
        {
            InitializeComponent();
            Title = Properties.Resources.String_ProductName;
            checkBoxRemember.IsChecked = ((App)Application.Current).m_bWmiLogonCredentialCached;
            if (bCachedPwdChanged)
            {
                textBlockTips.Text = string.Format(Properties.Resources.String_Dlg_WmiLogOn_PasswordVerifyFailure, Properties.Resources.String_ProductName);
            }
            textBoxUserName.Focus();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            m_bOK = true;
            m_strUserName = textBoxUserName.Text;
            m_strPassword = passwordBox.Password;
            m_bIncorrectPassword = m_strPassword != passwordBoxConfirm.Password;
            if (!m_bIncorrectPassword && checkBoxRemember.IsChecked == true)
            {
                ((App)Application.Current).m_bWmiLogonCredentialCached = new HVCrypto().SaveProtectData(m_strUserName, m_strPassword,
                    CommonUtility.GetValidFilename(ISBNHUUtility.GetCurrentLogonUserName()));
            }
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closing the dialog in any way hands the outcome to the tray; signing in also has it show
        /// the console from hidden mode.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            ((App)Application.Current).GetTrayIcon().OnLogonWinClosed(m_bOK, m_strUserName, m_strPassword, m_bIncorrectPassword, m_bOK);
        }
    }
}
