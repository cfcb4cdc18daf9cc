using System.Threading;
using System.Windows;
using MelsaVex.Helper.Constant;

namespace AMTProvisionTool
{
    /// <summary>
    /// The wizard's start: reads the switches, holds the mutex that tells other programs the
    /// wizard is running, and shows the wizard window.
    /// </summary>
    public partial class App : Application
    {
        private Mutex m_mutex;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool createdNew;
            m_mutex = new Mutex(true, AppGUID.AMTProvisionTool, out createdNew);
            if (!createdNew)
            {
                m_mutex = null;
                Shutdown();
                return;
            }

            CmdlineWrapper.ParseCmdline();

            AMTProvisionWizard wizard = new AMTProvisionWizard();
            MainWindow = wizard;
            wizard.Show();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (m_mutex != null)
                m_mutex.ReleaseMutex();
        }
    }
}
