/*
 * Final wizard page that shows the outcome and can launch an application on exit. On first
 * activation it turns off auto-launch and shows the summary from the wrapper's GetEndInfo. It then
 * records the end state with SetEndState and offers a launch checkbox only when ITD is not already
 * running. The Cancel button acts as Finish, Enter triggers it, and OnFinishCancel starts the
 * chosen application.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;


namespace AMTProvisionTool
{
    /// <summary>
    /// Interaction logic for AMTProvisionPage5.xaml
    /// </summary>
    /// 
    public partial class AMTProvisionPage5 : BasePage
    {
        bool m_bHidden = true;
        bool m_bPageInited = false;
        bool m_bActive = false;

        public AMTProvisionPage5()
        {
            InitializeComponent();

            // The KeyDown handler is attached only once the page has loaded.
            this.Loaded += new RoutedEventHandler(AMTProvisionPage5_Loaded);
        }

        private void AMTProvisionPage5_Loaded(object sender, RoutedEventArgs e)
        {
            this.KeyDown += new KeyEventHandler(AMTProvisionPage5_KeyDown);
        }

        void AMTProvisionPage5_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter acts as pressing Finish, but only while that button is enabled.
            if (e.Key == Key.Return && Wizard.CancelButton.IsEnabled)
                Wizard.CancelButton_Click(this, null);
        }

        /// <summary>
        /// Back and Next stay disabled because this page is the end of the wizard. The summary is
        /// built only on the first activation.
        /// </summary>
        public override bool OnActive()
        {
            Wizard.BackButton.IsEnabled = false;
            Wizard.BackButton.Content = AMTProvisionTool.Properties.Resources.strBack;
            Wizard.NextButton.IsEnabled = false;
            Wizard.NextButton.Content = AMTProvisionTool.Properties.Resources.strNext;
            Wizard.CancelButton.IsEnabled = true;
            Wizard.CancelButton.Content = AMTProvisionTool.Properties.Resources.strFinish;
            Wizard.CancelButton.Focus();
            if (m_bPageInited)
            {
                return true;
            }

            m_bPageInited = true;

            // init finish page content
            AmtProvisionWrapper amtWrapper = AmtProvisionWrapper.GetWrapper();
            amtWrapper.SetAutoLaunch(false);

            if (amtWrapper.OpOk)
            {
                // The larger font is used only for the success text.
                this.textblockInfo.FontSize = 12;
            }
            // The AmtCalpella3rdProvisionWrapper override does not read this argument. It picks
            // the text from OpOk and the provisioning flags.
            string info = amtWrapper.GetEndInfo(false);
            ParseContentEx(info, this.textblockInfo);
            this.textblockInfo.Visibility = Visibility.Visible;
            amtWrapper.SetEndState(enumPhaseEndType.phase2End);

            // When ITD is already running, the launch option is hidden. Otherwise it is shown and
            // checked by default.
            if (CommonRoutine.IsITDRunning())
            {
                this.m_chkLaunchITD.Visibility = Visibility.Hidden;
            }
            else
            {
                this.m_chkLaunchITD.Visibility = Visibility.Visible;
                this.m_chkLaunchITD.IsChecked = true;
            }
            return true;
        }

        public override bool OnExecute()
        {
            return true;
        }

        /// <summary>
        /// An ITD launch takes precedence, and PROSet is launched only when ITD was not chosen.
        /// Each checkbox counts only while it is visible.
        /// </summary>
        public override bool OnFinishCancel()
        {
            AmtProvisionWrapper amtWrapper = AmtProvisionWrapper.GetWrapper();
            if (this.m_chkLaunchITD.Visibility == Visibility.Visible && this.m_chkLaunchITD.IsChecked.Value)
            {
                CommonRoutine.LaunchITD();
            }
            else if (this.m_chkLaunchPROSet.Visibility == Visibility.Visible && this.m_chkLaunchPROSet.IsChecked.Value)
            {
                CommonRoutine.LaunchPROSet();
            }
            return true;
        }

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

        public override string Name
        {
            get
            {
                return "Page5";
            }
        }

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

        /// <summary>
        /// Focus goes straight back to the Finish button whenever the checkbox receives it.
        /// </summary>
        private void m_chkLaunchITD_GotFocus(object sender, RoutedEventArgs e)
        {
            Wizard.CancelButton.Focus();
        }
    }
}
