using System;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;
using System.Windows.Markup;
using System.Windows.Xps;

namespace AMTProvisionTool
{
    /// <summary>
    /// Interaction logic for AMTProvisionPage3.xaml
    /// </summary>
    public partial class AMTProvisionPage3 : BasePage
    {
        /// <summary>
        /// underlying Visibility property
        /// </summary>
        private bool m_bHidden = true;

        /// <summary>
        /// underlying Visibility property
        /// </summary>
        private bool m_bActive = false;

        /// <summary>
        /// counter the first time Active turns true
        /// </summary>
        private bool m_bPageInited = false;

        /// <summary>
        /// constructor
        /// </summary>
        public AMTProvisionPage3()
        {
            InitializeComponent();
        }

        private void RestartSystem()
        {
            CommonRoutine.RebootSystem(false);
        }

        /// <summary>
        /// Configure: go=true, stay=false
        /// Otherwise: go=false, stay=true (first)
        /// </summary>
        public override bool OnActive()
        {
            // Back stays disabled on every activation, because this is the end of the flow.
            Wizard.BackButton.IsEnabled = false;
            Wizard.BackButton.Content = AMTProvisionTool.Properties.Resources.strBack;
            
            if (m_bPageInited)
            {
                // only do the initialization on the first activation.
                return true;
            }
            m_bPageInited = true;

            AmtProvisionWrapper args = AmtProvisionWrapper.GetWrapper();
            // The end text is shown before SetEndState marks phase 1 as ended.
            GenerateRebootInfo(args.GetEndInfo(true));
            m_tbRebootInfo.Visibility = Visibility.Visible;

            // Phase 1 ends
            args.SetEndState(enumPhaseEndType.phase1End);

            // OpOk is set by Page2 only after the setup file was copied and validated. Otherwise
            // this page offers only Finish and, optionally, launching ITD.
            if (!args.OpOk)
            {
                // setting has failed
                // don't process reboot (modify?)
                if (!CommonRoutine.IsITDRunning())
                {
                    m_chkLaunchITD.Visibility = Visibility.Visible;
                    // default: true.
                    m_chkLaunchITD.IsChecked = true;
                }
                else
                {
                    // don't show it if ITD is running.
                    m_chkLaunchITD.Visibility = Visibility.Hidden;
                }

                // disable the 'next'
                Wizard.NextButton.IsEnabled = false;
                Wizard.NextButton.Content = AMTProvisionTool.Properties.Resources.strNext;
                Wizard.CancelButton.IsEnabled = true;
                Wizard.CancelButton.Content = AMTProvisionTool.Properties.Resources.strFinish;
                Wizard.CancelButton.Focus();
            }
            else
            {
                // On success, Next becomes "reboot now" and Cancel becomes "reboot later".
                args.SetAutoLaunch(true);

                // don't show it if setting is OK.
                m_chkLaunchITD.Visibility = Visibility.Hidden;

                Wizard.NextButton.IsEnabled = true;
                Wizard.NextButton.Focus();
                Wizard.NextButton.Content = AMTProvisionTool.Properties.Resources.strRebootNow;
                Wizard.CancelButton.IsEnabled = true;
                Wizard.CancelButton.Content = AMTProvisionTool.Properties.Resources.strRebootLater;
                PrintButton.Visibility = Visibility.Visible;
            }
            return true;
        }

        #region Hyperlinks

        /// <summary>
        /// Splits the text into plain Runs and inline Hyperlink elements. For example, "A
        /// &lt;Hyperlink ...&gt;x&lt;/Hyperlink&gt; B" gives Run "A ", a Hyperlink, then Run " B".
        /// A null or empty string adds nothing. Text after an opening tag with no closing tag is
        /// dropped.
        /// </summary>
        private void GenerateRebootInfo(String str)
        {
            Int32 curIndex = 0;
            Int32 StartIndex = 0;
            Int32 EndIndex = 0;
            Run run = null;

            if (!String.IsNullOrEmpty(str))
            {
                while (true)
                {
                    // Search for <Hyperlink>
                    StartIndex = str.IndexOf("<Hyperlink", curIndex);
                    if (StartIndex == -1)
                    {
                        // Last section after final Hyperlink 
                        run = new Run(str.Substring(curIndex));
                        m_tbRebootInfo.Inlines.Add(run);
                        break;
                    }
                    // run before hyperlink
                    if (StartIndex != 0)
                    {
                        run = new Run(str.Substring(curIndex, StartIndex - curIndex));
                        m_tbRebootInfo.Inlines.Add(run);
                    }
                    // hyperlink
                    EndIndex = str.IndexOf("</Hyperlink>", StartIndex);
                    if (EndIndex == -1)
                    {
                        // Ignore rest of str.  Nothing left to do.
                        break;
                    }
                    // EndIndex == 0 -> shouldn't happen.  
                    if (EndIndex == 0)
                    {
                        // do-nothing
                        return;
                    }
                    // Extract out the stuff within <Hyperlink> and </Hyperlink> 
                    // and pop it to our text block
                    // Add on the length of '</>' to grab it all
                    String tmpStr = str.Substring(StartIndex, EndIndex - StartIndex + "</Hyperlink>".Length);

                    Object o = null;
                    using (StringReader sr = new StringReader(tmpStr))
                    using (XmlReader xr = XmlReader.Create(sr))
                    {
                        o = XamlReader.Load(xr);
                    }
                    // The parsed element is cast straight to Hyperlink, so each tagged section
                    // must parse as a Hyperlink.
                    Hyperlink hyperlink = (Hyperlink)o;
                    hyperlink.Focusable = false;
                    
                    m_tbRebootInfo.Inlines.Add(hyperlink);
                    
                    // Resume scanning just past the closing tag, so the next search cannot find
                    // the same link again.
                    curIndex = EndIndex + "</Hyperlink>".Length;
                }
            }
        }
        #endregion

        /// <summary>
        /// The reboot request is issued before the wizard closes; Quit is set so the close goes
        /// through as an exit.
        /// </summary>
        public override bool OnExecute()
        {
            RestartSystem();
            Wizard.Quit = true;
            Wizard.Close();
            return true;
        }

        /// <summary>
        /// Configure: go=true, stay=false
        /// Otherwise: go=false, stay=true (first)
        /// </summary>
        public override bool OnFinishCancel()
        {
            AmtProvisionWrapper args = AmtProvisionWrapper.GetWrapper();
            if (!args.OpOk)
            {
                // ITD is launched only when the box was offered (ITD was not already running) and
                // is still checked.
                if (m_chkLaunchITD.Visibility == Visibility.Visible)
                {
                    if (m_chkLaunchITD.IsChecked.Value)
                    {
                        CommonRoutine.LaunchITD();
                    }
                }
            }
            return true;
        }

        #region Properties

        /// <summary>
        /// return true if the page is not to be shown (when Wizard.NextPage() is called
        /// and sets the next visible page)
        /// </summary>
        public override bool Hidden
        {
            get
            {
                return m_bHidden;
            }
            set
            {
                m_bHidden = value;
            }
        }

        /// <summary>
        /// Get() returns the name of this page
        /// it is helpful when debugging the whole class
        /// </summary>
        public override string Name
        {
            get
            {
                return "Page3"; 
            }
        }

        /// <summary>
        /// return true if the page is the currently showing one
        /// </summary>
        public override bool Active
        {
            get
            {
                return m_bActive;
            }
            set
            {
                m_bActive = value;
            }
        }
        #endregion

        #region MouseEvents
// added for recording space bar event on checkbox, prevents focus outline releasing
        private void m_chkLaunchITD_Click(object sender, RoutedEventArgs e)
        {
            Wizard.CancelButton.Focus();
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog pd = new PrintDialog();

            if (pd.ShowDialog() == true)
            {
                // Create drawing visual and context
                DrawingVisual drawingVisual = new DrawingVisual();
                // The context must be closed before the visual is printed, or the drawing is not
                // committed.
                DrawingContext drawingContext = drawingVisual.RenderOpen();

                // Create size, thickness and rectangle for drawing text
                double width = pd.PrintableAreaWidth;
                double height = pd.PrintableAreaHeight;
                Thickness thickness = new Thickness(96);
                // WPF units are 1/96 inch, so a margin of 96 is one inch on each side. On a page
                // 816 x 1056 wide and high (Letter), the text box is 96,96 with size 624 x 864.
                Rect rect = new Rect(thickness.Left, thickness.Top, width - (thickness.Left + thickness.Right), height - (thickness.Top + thickness.Bottom));

                // Create formatted text
                FormattedText formattedText = new FormattedText(m_tbRebootInfo.Text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(new FontFamily("Times New Roman"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), 16, Brushes.Black);
                formattedText.MaxTextWidth = rect.Width;
                // The text is centred horizontally inside the margins and starts at the top
                // margin. MaxTextWidth is set first so that Width is measured on the wrapped text.
                Point anchorPoint = new Point(rect.Left + (rect.Width - formattedText.Width) / 2, rect.Top);

                // Draw text and close context
                drawingContext.DrawText(formattedText, anchorPoint);
                drawingContext.Close();

                // May need to rotate visual
                if (pd.PrintTicket.PageOrientation != null)
                {

                    // The drawing is made in portrait coordinates, so it is rotated to match the
                    // orientation the user picked in the dialog.
                    switch ((System.Printing.PageOrientation)pd.PrintTicket.PageOrientation)
                    {
                        case System.Printing.PageOrientation.Landscape:
                            drawingVisual.Transform = new RotateTransform(-90, (width / 2), (width / 2));
                            break;

                        case System.Printing.PageOrientation.ReversePortrait:
                            drawingVisual.Transform = new RotateTransform(180, width / 2, height / 2);
                            break;

                        case System.Printing.PageOrientation.ReverseLandscape:
                            drawingVisual.Transform = new RotateTransform(90, (height / 2), (height / 2));
                            break;

                        case System.Printing.PageOrientation.Portrait:
                        default:
                            // Do nothing
                            break;
                    }
                }

                // Print
                pd.PrintVisual(drawingVisual, "Intel(R) IT Director Manageability Setup Wizard");

            }
        }

        #endregion
    }
}
