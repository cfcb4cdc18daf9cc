/*
 * Shows a reminder with a caller-supplied title and text. When OK is pressed it closes itself and
 * hands the stored URL to FsRedirector.StartProcess, logging the message of any exception instead
 * of letting it escape. Cancel and the close button only close, so the URL is acted on from OK
 * alone.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using MelsaVex.Helper.FileSystem;
using MelsaVex.Helper.Logger;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Interaction logic for DialogAutoUpdateReminder.xaml
    /// </summary>
    public partial class DialogAutoUpdateReminder : Window
    {
        string m_strURL = string.Empty;

        public DialogAutoUpdateReminder(string strTitle, string strContent, string strURL)
        {
            InitializeComponent();
            this.Title = strTitle;
            TitleText.Text = strTitle;
            MessageBoxContent.Text = strContent;
            m_strURL = strURL;

            Loaded += new RoutedEventHandler(DialogAutoUpdateReminder_Loaded);
        }

        private void DialogAutoUpdateReminder_Loaded(object sender, RoutedEventArgs e)
        {
            OKButton.Focus();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // The window is closed before the process start is attempted, so a failure shows up
            // only in the log, not in this dialog.
            this.Close();
            try
            {
                FsRedirector.StartProcess(m_strURL);
            }
            catch (Exception ex)
            {
                ISBNHULogger logger = ISBNHULogger.GetLogger();
                logger.Log(ISBNHULogLevel.Error, "UI-SystemTray", "{0}", ex.Message);

            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

        }

        // When press the close button -> Same as cancel.
        void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            return;
        }


        /// <summary>
        /// Lets the user move the window by dragging wherever this left-button-down handler is
        /// attached.
        /// </summary>
        private void NonRectangularWindow_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

    }
}
