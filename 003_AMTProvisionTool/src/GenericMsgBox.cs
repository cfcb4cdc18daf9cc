/*
 * A modal dialog, owned by the main wizard window, that shows a title, a message that may contain
 * inline Hyperlink markup, and a button set chosen by the caller. The constructor makes the chosen
 * buttons visible and stores the raw message. The message is only turned into text and links when
 * the window loads, and a single window-level handler then serves every link. Each button handler
 * sets DialogResult and bRetryButtonClicked before closing, so after ShowDialog a caller reads
 * both to learn which button was pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace AMTProvisionTool
{
    /// <summary>
    /// Interaction logic for GenericMsgBox.xaml
    /// </summary>
    public partial class GenericMsgBox : Window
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
            Retry_Cancel,
            Retry_Skip,
            Return_Quit,
            Overwrite_Cancel,
            Quit,
            Changelogon_Retry_Cancel,
            Regenerate_Quit,
        }


        /// <summary>
        /// Raw message text, kept from the constructor until the Loaded handler parses it into the
        /// content inlines.
        /// </summary>
        string m_strContent = String.Empty;
        /// <summary>
        /// True only after the Retry button. Every other button resets it to false, which lets
        /// callers tell Retry apart from the other buttons that also give DialogResult true.
        /// </summary>
        public bool bRetryButtonClicked;

        public GenericMsgBox(string strTitle, string strContent, enumButtonStyle eButtonStyle)
        {
            this.InitializeComponent();

            // Makes the main wizard window the owner of this dialog.
            this.Owner = AMTProvisionWizard.GetMainWindow();
            this.Loaded += new RoutedEventHandler(GenericMsgBox_Loaded);
            this.Title = strTitle;
            this.TitleText.Text = strTitle;
            m_strContent = strContent;
            // Each style only makes its own buttons visible and focuses the first one. A value
            // with no case, or the default branch, leaves every button as declared in the markup.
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
                case enumButtonStyle.Retry_Cancel:
                    RetryButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    RetryButton.Focus();
                    break;
                case enumButtonStyle.Retry_Skip:
                    RetryButton.Visibility = Visibility.Visible;
                    SkipButton.Visibility = Visibility.Visible;
                    RetryButton.Focus();
                    break;
                case enumButtonStyle.Return_Quit:
                    ReturnButton.Visibility = Visibility.Visible;
                    QuitButton.Visibility = Visibility.Visible;
                    ReturnButton.Focus();
                    break;
                case enumButtonStyle.Overwrite_Cancel:
                    OverwriteButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    OverwriteButton.Focus();
                    break;
                case enumButtonStyle.Quit:
                    QuitButton.Visibility = Visibility.Visible;
                    QuitButton.Focus();
                    break;
                case enumButtonStyle.Changelogon_Retry_Cancel:
                    ChangelogonButton.Visibility = Visibility.Visible;
                    RetryButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    RetryButton.Focus();
                    break;
                case enumButtonStyle.Regenerate_Quit:
                    RegenereateButton.Visibility = Visibility.Visible;
                    QuitButton.Visibility = Visibility.Visible;
                    RegenereateButton.Focus();
                    break;
                default:
                    break;
            }       
        }

        /// <summary>
        /// Parsing waits until Loaded. The handler registered here catches Hyperlink.ClickEvent
        /// bubbling up from any link that ParseContent adds.
        /// </summary>
        private void GenericMsgBox_Loaded(object sender, RoutedEventArgs e)
        {
            ParseContent(m_strContent);
            this.AddHandler(Hyperlink.ClickEvent, new RoutedEventHandler(Hyperlink_Click));
        }

        /// <summary>
        /// Splits the message into plain Runs and Hyperlink elements, in order. For example, "See
        /// &lt;Hyperlink ...&gt;help&lt;/Hyperlink&gt; now" yields Run "See ", the Hyperlink, then
        /// Run " now". Each tag pair must hold a fragment that XamlReader can load as a Hyperlink;
        /// otherwise Load or the cast throws.
        /// </summary>
        private void ParseContent(String str)
        {
            int startIndex = 0;
            int hyperlinkStartIndex = 0;
            int hyperlinkEndIndex = 0;
            Run element = null;

            if (String.IsNullOrEmpty(str))
            {
                return;
            }

            while(true)
            {
                // search the first hyperlink
                hyperlinkStartIndex = str.IndexOf("<Hyperlink", startIndex);
                // No further opening tag, so the remaining text becomes the final Run. It is an
                // empty Run when the message ends with a link.
                if (hyperlinkStartIndex == -1)
                {
                    element = new Run(str.Substring(startIndex));
                    this.MessageBoxContent.Inlines.Add(element);
                    break;
                }

                // The test compares against position 0 of the whole string, not against
                // startIndex. A link that directly follows another therefore adds an empty Run
                // before it.
                if (hyperlinkStartIndex != 0)
                {
                    element = new Run(str.Substring(startIndex, hyperlinkStartIndex - startIndex));
                    this.MessageBoxContent.Inlines.Add(element);
                }

                // the hyperlink is found
                hyperlinkEndIndex = str.IndexOf("</Hyperlink>", hyperlinkStartIndex);
                // An opening tag with no closing tag ends parsing. The text from that tag onward
                // is not shown.
                if (hyperlinkEndIndex == -1)
                {
                    break;
                }
                if (hyperlinkEndIndex == 0)
                {
                    return;
                }

                // The length reaches past the closing tag, which is 12 characters. With the
                // opening tag at 4 and the closing tag at 30, the length is 30 - 4 + 12 = 38.
                String strHyperlink = str.Substring(hyperlinkStartIndex, hyperlinkEndIndex - hyperlinkStartIndex + "</Hyperlink>".Length);
                StringReader reader = new StringReader(strHyperlink);
                XmlReader xmlReader = XmlReader.Create(reader);
                Hyperlink hyperlink = (Hyperlink)System.Windows.Markup.XamlReader.Load(xmlReader);
                // Keeps links out of keyboard focus, so focus stays on the button focused in the
                // constructor.
                hyperlink.Focusable = false;
                this.MessageBoxContent.Inlines.Add(hyperlink);
                // Resumes the search just after the closing tag.
                startIndex = hyperlinkEndIndex + "</Hyperlink>".Length;

            } 
        }

        void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Hyperlink)
            {
                try
                {
                    Hyperlink link = e.OriginalSource as Hyperlink;
                    // A URI shorter than seven characters makes Substring throw; the catch below
                    // logs it.
                    string pre = link.NavigateUri.ToString().Substring(0, "file://".Length);
                    if (pre.ToLower().Equals("file://"))
                    {
                        string strAnchor = link.NavigateUri.ToString().Substring("file://".Length+1);
                        UserManualWrapper.ShowHelp(strAnchor, link.Tag);
                    }
                    else if (pre.ToLower().Equals("http://"))
                    {
                        // Process.Start on a URL opens it with the shell's default handler.
                        Process.Start(link.NavigateUri.AbsoluteUri);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged by message only and are not rethrown.
                    MelsaVex.Helper.Logger.ISBNHULogger.GetLogger().Log(
                        MelsaVex.Helper.Logger.ISBNHULogLevel.Error, "GenericMsgBox.Hyperlink_Click", "Exception : {0}", ex.Message);
                }
                // Marked handled for every Hyperlink click, including failed or unmatched ones, so
                // the event stops here.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Lets the user move the window by dragging it with the left mouse button.
        /// </summary>
        private void NonRectangularWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Retry is the only handler that sets bRetryButtonClicked. DialogResult is true for Retry,
        /// OK, Yes, Quit, Overwrite and Changelogon, and false for Cancel, No, close, Skip, Return
        /// and Regenerate.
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
        /// Closing gives the same result as Cancel or No, so callers cannot tell these apart.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            bRetryButtonClicked = false;
            this.Close();
        }

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.bRetryButtonClicked = false;
            this.Close();
        }

        private void ReturnButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.bRetryButtonClicked = false;
            this.Close();
        }

        /// <summary>
        /// Quit returns true. In the Return_Quit and Regenerate_Quit styles, true therefore means
        /// Quit.
        /// </summary>
        private void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            bRetryButtonClicked = false;
            this.Close();
        }

        private void OverwriteButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            bRetryButtonClicked = false;
            this.Close();
        }

        /// <summary>
        /// Changelogon and Retry both return true. In the Changelogon_Retry_Cancel style only
        /// bRetryButtonClicked separates them.
        /// </summary>
        private void ChangelogonButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            bRetryButtonClicked = false;
            this.Close();
        }

        /// <summary>
        /// Regenerate returns false, the opposite of Quit in the same style.
        /// </summary>
        private void RegenereateButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.bRetryButtonClicked = false;
            this.Close();
        }
    }
}
