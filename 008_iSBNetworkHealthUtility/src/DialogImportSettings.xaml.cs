/*
 * A two-page import dialog: first a settings file and its sections are chosen, then the user
 * chooses whether to save the current settings first. m_eCurPage records the visible page. Each
 * page raises an input-valid event, and the dialog uses it to enable Next or Finish only while
 * that page is current. SwitchPage fades one page grid out and the other in. Finish passes the
 * save choice from page two into ApplyConfigurations on page one, then closes with
 * m_bOKButtonClicked set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Interaction logic for DialogImportSettings.xaml: the import wizard. Page one picks a
    /// settings file and the sections to take from it, page two backs up or overwrites the
    /// current settings; Finish applies the chosen sections.
    /// </summary>
    public partial class DialogImportSettings : ModelDialogBase
    {
        public DialogImportSettings(WindowMain mainWindow)
            : base(mainWindow)
        {
            // A new wizard starts from an empty selection. Clear raises no change notices, so it
            // runs before the pages bind to the shared data source.
            ImportConfigurationsDataSource ds = Application.Current.TryFindResource("ImportConfigurationsDS") as ImportConfigurationsDataSource;
            if (ds != null)
            {
                ds.Clear();
            }

            InitializeComponent();

            // Page one is current at start; m_eCurPage must always match the visible grid, because
            // both button handlers and both event handlers test it.
            m_eCurPage = enumCurPage.SelectConfigurationsPage;
            // Handlers are wired on Loaded, after the named controls from InitializeComponent
            // exist.
            Loaded += new RoutedEventHandler(DialogImportSettings_Loaded);
        }

        private void DialogImportSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // The close button and Cancel share one handler, and both close without applying
            // anything.
            CloseButton.Click += new RoutedEventHandler(CancelButton_Click);
            CancelButton.Click += new RoutedEventHandler(CancelButton_Click);
            FinishButton.Click += new RoutedEventHandler(FinishButton_Click);
            PreviousButton.Click += new RoutedEventHandler(PreviousButton_Click);
            NextButton.Click += new RoutedEventHandler(NextButton_Click);
            ImportDlgThumb.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(ImportDlgThumb_DragDelta);
            // Both pages raise their validity through these events, and the handlers below act
            // only for the current page.
            SelectConfigurationsPage.m_InputValidChangedEvent += new PageImSelectConfigurations.InputValidChanged(SelectConfigurationsPage_m_InputValidChangedEvent);
            SaveCurrentConfigPage.m_InputValidChangedEvent += new PageImSaveCurrentConfig.InputValidChanged(SaveCurrentConfigPage_m_InputValidChangedEvent);
            // Next waits for a valid file with a supported section.
            NextButton.IsEnabled = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Runs however the dialog closes, whether through Finish, Cancel or the close button.
            SaveCurrentConfigPage.OnExit();

            base.OnClosed(e);
        }

        void ImportDlgThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            this.Left += e.HorizontalChange;
            this.Top += e.VerticalChange;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_eCurPage == enumCurPage.SelectConfigurationsPage)
            {
                // The first argument is the page that fades in and the second the one that fades
                // out.
                SwitchPage(SaveCurrentConfigPage, SelectConfigurationsPage);
                m_eCurPage = enumCurPage.SaveCurrentConfigPage;
                ConfigurationSelectionTitle.Visibility = Visibility.Collapsed;
                SaveCurrentConfigTitle.Visibility = Visibility.Visible;

                PreviousButton.IsEnabled = true;
                // Next stays disabled on the last page. UpdateInputValid makes page two raise its
                // event again, which sets Finish.
                NextButton.IsEnabled = false;
                SaveCurrentConfigPage.UpdateInputValid();
            }
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_eCurPage == enumCurPage.SaveCurrentConfigPage)
            {
                SwitchPage(SelectConfigurationsPage, SaveCurrentConfigPage);
                m_eCurPage = enumCurPage.SelectConfigurationsPage;
                ConfigurationSelectionTitle.Visibility = Visibility.Visible;
                SaveCurrentConfigTitle.Visibility = Visibility.Collapsed;

                PreviousButton.IsEnabled = false;
                // Finish is turned off on page one; it can only be turned back on through page
                // two's event while that page is current.
                FinishButton.IsEnabled = false;
                // Page one raises its event again, so Next reflects whether its input is still
                // valid.
                SelectConfigurationsPage.UpdateInputValid();
            }
        }

        private void SwitchPage(Grid inPage, Grid outPage)
        {
            // The storyboard is cloned so that this Completed handler belongs to this one fade and
            // does not pile up on the shared resource.
            Storyboard fadeOut = ((Storyboard)this.FindResource("FadeOutStoryboard")).Clone();
            // The outgoing page is hidden only once its fade ends, and Hidden keeps its layout
            // space.
            fadeOut.Completed += delegate { outPage.Visibility = Visibility.Hidden; };
            outPage.BeginStoryboard(fadeOut);

            inPage.Visibility = Visibility.Visible;
            inPage.BeginStoryboard((Storyboard)this.FindResource("FadeInStoryboard"));
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            // The current settings are written to the chosen file first when the user asked to
            // keep them; then the selected sections of the file are applied.
            SelectConfigurationsPage.ApplyConfigurations(SaveCurrentConfigPage.SaveCurrentConfigRadioButton.IsChecked == true);

            m_bOKButtonClicked = true;
            this.Close();
        }

        void SelectConfigurationsPage_m_InputValidChangedEvent(bool bAllInputsValid)
        {
            // Events from a page that is not shown are ignored, so a stale notice cannot enable
            // the other page's button.
            if (m_eCurPage == enumCurPage.SelectConfigurationsPage)
            {
                NextButton.IsEnabled = bAllInputsValid;
            }
        }

        void SaveCurrentConfigPage_m_InputValidChangedEvent(bool bAllInputsValid)
        {
            if (m_eCurPage == enumCurPage.SaveCurrentConfigPage)
            {
                FinishButton.IsEnabled = bAllInputsValid;
            }
        }

        private enum enumCurPage
        {
            SelectConfigurationsPage,
            SaveCurrentConfigPage,
        };

        private enumCurPage m_eCurPage;
    }
}
