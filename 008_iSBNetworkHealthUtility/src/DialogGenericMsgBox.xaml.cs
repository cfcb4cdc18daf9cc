/*
 * Shows a title and a message in a modal-style window with up to three buttons (OK, Cancel,
 * Retry), and the caller reads the outcome from two flags. The three constructors differ only in
 * how the buttons are set up: default, with Cancel visibility and OK centring chosen, or with
 * caller-supplied captions and an optional Retry. OK sets DialogResult true, while Cancel and the
 * close button set it false; DialogResultEx is true only after Retry, so callers check it to tell
 * Retry apart from the others.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace iSBNetworkHealthUtility
{
    public partial class DialogGenericMsgBox : Window 
    {
        public DialogGenericMsgBox(string strTitle, string strContent)
        {
            InitializeComponent();

            Title = strTitle;

            TitleText.Text = strTitle;
            MessageBoxContent.Text = strContent;

            // Hidden, not Collapsed, so the Retry button keeps its layout space and the other
            // buttons keep their positions.
            RetryButton.Visibility = Visibility.Hidden;

            OKButton.Focus();
        }


        public DialogGenericMsgBox(string strTitle, string strContent, bool bShowCancelBtn, bool bCenterOKBtn)
        {
            InitializeComponent();

            Title = strTitle;

            TitleText.Text = strTitle;
            MessageBoxContent.Text = strContent;

            // Collapsed removes the Cancel button from layout, so a lone OK can sit centred or
            // right-aligned according to the next flag.
            if(bShowCancelBtn == true)
                CancelButton.Visibility = Visibility.Visible;
            else
                CancelButton.Visibility = Visibility.Collapsed;

            if (bCenterOKBtn == true)
                ButtonsPanel.HorizontalAlignment = HorizontalAlignment.Center;
            else
                ButtonsPanel.HorizontalAlignment = HorizontalAlignment.Right;

            RetryButton.Visibility = Visibility.Hidden;

            OKButton.Focus();
        }

        public DialogGenericMsgBox(string strTitle, string strContent, string strCancel, string strOK, string strRetry)
        {
            InitializeComponent();

            Title = strTitle;

            TitleText.Text = strTitle;
            MessageBoxContent.Text = strContent;

            CancelButton.Content = strCancel;
            OKButton.Content = strOK;

            RetryButton.Content = strRetry;
            // A null or empty Retry caption removes that button entirely; any other text shows it
            // with that caption.
            if (String.IsNullOrEmpty(strRetry) == true)
                RetryButton.Visibility = Visibility.Collapsed;
            else
                RetryButton.Visibility = Visibility.Visible;

            // Retry gets initial focus here, unlike the other constructors, which focus OK.
            RetryButton.Focus();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Every closing button sets DialogResultEx false, so it only reads true when Retry
            // closed the window.
            DialogResult = true;
            DialogResultEx = false;

            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            DialogResultEx = false;

            Close();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            DialogResultEx = false;

            Close();
        }

        /// <summary>
        /// Lets the user move the window by dragging with the left mouse button anywhere the
        /// handler is attached.
        /// </summary>
        private void NonRectangularWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// True only when Retry closed the dialog; read it after the window closes to pick the
        /// retry path.
        /// </summary>
        public Boolean DialogResultEx;

        private void retryButton_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is not set here, so callers must check DialogResultEx rather than
            // DialogResult to detect Retry.
            DialogResultEx = true;

            Close();
        }
    }
}
