using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace AMTProvisionTool
{
    /// <summary>
    /// The wizard window. It creates the pages, shows Page1 first and moves through the pages
    /// that are not hidden; the wrappers unhide the pages of their flow (InitPages).
    /// </summary>
    public partial class AMTProvisionWizard : Window
    {
        // Read from worker threads (wrappers' InitPages), so it is a plain field.
        private static AMTProvisionWizard s_mainWindow;

        public AMTProvisionPage1 APPage1 = new AMTProvisionPage1();
        public AMTProvisionPage2 APPage2 = new AMTProvisionPage2();
        public AMTProvisionPage3 APPage3 = new AMTProvisionPage3();
        public AMTProvisionPage4 APPage4 = new AMTProvisionPage4();
        public AMTProvisionPage5 APPage5 = new AMTProvisionPage5();
        public AMTProvisionPage6 APPage6 = new AMTProvisionPage6();
        public AMTProvisionPage7 APPage7 = new AMTProvisionPage7();
        public AMTProvisionPage8 APPage8 = new AMTProvisionPage8();
        public AMTProvisionPage9 APPage9 = new AMTProvisionPage9();
        public AMTProvisionPage10 APPage10 = new AMTProvisionPage10();
        public AMTProvisionPage11 APPage11 = new AMTProvisionPage11();
        public AMTProvisionPage12 APPage12 = new AMTProvisionPage12();
        public AMTProvisionPage13 APPage13 = new AMTProvisionPage13();
        public AMTProvisionPage14 APPage14 = new AMTProvisionPage14();

        // The order the flows go through: Page6 builds Setup.bin before Page2 copies it to the
        // key, the security questions (8) follow the admin password (4) and precede Page10.
        private List<BasePage> m_pages;
        private BasePage m_current;

        public bool Quit { get; set; }

        public static AMTProvisionWizard GetMainWindow()
        {
            return s_mainWindow;
        }

        public AMTProvisionWizard()
        {
            s_mainWindow = this;
            InitializeComponent();
            Title = Properties.Resources.strAmtProvisionProductName;
            m_pages = new List<BasePage> { APPage1, APPage14, APPage13, APPage6, APPage4, APPage8, APPage2,
                APPage3, APPage7, APPage9, APPage10, APPage12, APPage11, APPage5 };
            foreach (BasePage page in m_pages)
            {
                page.Visibility = Visibility.Collapsed;
                PagePanel.Children.Add(page);
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Page1 may open a message box at once, which needs the shown window as its owner.
            if (m_current == null)
                GotoPage(APPage1);
        }

        public void GotoPage(BasePage page)
        {
            if (m_current != null)
            {
                m_current.Active = false;
                m_current.Visibility = Visibility.Collapsed;
            }
            m_current = page;
            page.Visibility = Visibility.Visible;
            page.Active = true;
            page.OnActive();
        }

        private void MoveTo(int from, int step)
        {
            for (int i = from + step; i >= 0 && i < m_pages.Count; i += step)
            {
                if (!m_pages[i].Hidden && m_pages[i].OnPreActive())
                {
                    GotoPage(m_pages[i]);
                    return;
                }
            }
        }

        public void MoveNextPage()
        {
            MoveTo(m_pages.IndexOf(m_current), 1);
        }

        public void GotoLastPage()
        {
            MoveTo(m_pages.Count, -1);
        }

        public void ShowErrorMessageBox(string message)
        {
            new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, message,
                GenericMsgBox.enumButtonStyle.OK).ShowDialog();
        }

        public void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_current.OnExecute())
                MoveNextPage();
        }

        public void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_current.OnBack())
                MoveTo(m_pages.IndexOf(m_current), -1);
        }

        public void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_current.OnFinishCancel())
            {
                Quit = true;
                Close();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing the window other than through Cancel/Finish asks the current page first.
            if (!Quit && m_current != null)
                e.Cancel = !m_current.OnFinishCancel();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            foreach (BasePage page in m_pages)
                page.DoDispose();
            // Page1 starts the relay seeker; its threads end here.
            ReflectorSeekerWrapper.Finalize();
        }
    }
}
