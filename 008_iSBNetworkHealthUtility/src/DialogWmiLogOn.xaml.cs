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
        private readonly bool m_bFirstLaunchHV;
        private bool m_bNotified;

        public DialogWmiLogOn(bool bFirstLaunchHV, bool bCachedPwdChanged)
        {
            InitializeComponent();
            Title = Properties.Resources.String_ProductName;
            m_bFirstLaunchHV = bFirstLaunchHV;
            checkBoxRemember.IsChecked = ((App)Application.Current).m_bWmiLogonCredentialCached;
            if (bCachedPwdChanged)
            {
                textBlockTips.Text = string.Format(Properties.Resources.String_Dlg_WmiLogOn_PasswordVerifyFailure, Properties.Resources.String_ProductName);
            }
            textBoxUserName.Focus();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            string strUserName = textBoxUserName.Text;
            string strPassword = passwordBox.Password;
            bool bIncorrectPassword = strPassword != passwordBoxConfirm.Password;
            if (!bIncorrectPassword && checkBoxRemember.IsChecked == true)
            {
                ((App)Application.Current).m_bWmiLogonCredentialCached = new HVCrypto().SaveProtectData(strUserName, strPassword,
                    CommonUtility.GetValidFilename(ISBNHUUtility.GetCurrentLogonUserName()));
            }
            Notify(true, strUserName, strPassword, bIncorrectPassword);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Notify(false, null, null, false);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Notify(false, null, null, false);
        }

        private void Notify(bool bOK, string strUserName, string strPassword, bool bIncorrectPassword)
        {
            if (m_bNotified)
            {
                return;
            }
            m_bNotified = true;
            Close();
            ((App)Application.Current).GetTrayIcon().OnLogonWinClosed(bOK, strUserName, strPassword, bIncorrectPassword, m_bFirstLaunchHV);
        }
    }
}
