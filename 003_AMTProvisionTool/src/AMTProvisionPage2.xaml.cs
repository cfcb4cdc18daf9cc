using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Xps;

using System.Management;
using MelsaVex.Helper.Logger;


namespace AMTProvisionTool
{
    /// <summary>
    /// Interaction logic for AMTProvisionPage2.xaml
    /// </summary>
    public partial class AMTProvisionPage2 : BasePage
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
        /// The single checked drive button, or null when none is chosen. Next is enabled only while
        /// this is non-null.
        /// </summary>
        private ToggleButton m_btnSelectedUSBDrive = null;
        private ObservableCollection<USBDriveItem> m_USBDriveCollection = null;
        private ManagementEventWatcher deviceWatcher = null;

        /// <summary>
        /// Count of WMI device-change events since the last refresh. It is incremented on the
        /// watcher's thread, so it is read and written only under m_objLock.
        /// </summary>
        private Int32 m_nUsbEventsArrivedCnts = 0;
        private DispatcherTimer m_timer = null;

        #region USB Formatting
        /// <summary>
        /// 2 x 0x40000000 = 2,147,483,648 bytes; 10 x 0x100000 = 10,485,760 bytes.
        /// </summary>
        private const ulong MAX_DRIVE_SIZE = 2UL * 0x40000000;    /* 2GB */
        private const ulong MIN_DRIVE_SIZE = 10 * 0x100000;     /* 10MB */

        enum enumFormatUsbStatus
        {
            notStarted,
            formatting,
            ok,
            fail,
        }
        /// <summary>
        /// Underlying property of FormattingUsbStatus
        /// </summary>
        private enumFormatUsbStatus m_enumFormattingUsbStatus = enumFormatUsbStatus.notStarted;
        /// <summary>
        /// Status of USB formatting progress
        /// </summary>
        private enumFormatUsbStatus FormattingUsbStatus
        {
            // The status is written on the format thread and read on the UI thread, hence the lock
            // on both get and set.
            get
            {
                enumFormatUsbStatus enumStatus;
                lock (m_objLock)
                {
                    enumStatus = m_enumFormattingUsbStatus;
                }
                return enumStatus;
            }
            set
            {
                lock (m_objLock)
                {
                    m_enumFormattingUsbStatus = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// the old Status for restoring
        /// </summary>
        private String m_oldStatus = String.Empty;

        /// <summary>
        /// Guards the event counter, the debounce flag and the formatting status, which are shared
        /// between UI, WMI and format threads.
        /// </summary>
        private Object m_objLock = new Object();

        #region Message Handling Between (Page2)UI and (Page3)system

        /// <summary>
        /// Debounce flag. The first tick after USB events shows a placeholder, and the second tick
        /// rebuilds the list. With the 3 second interval, a burst of events is folded into one
        /// refresh 3 to 6 seconds after it starts.
        /// </summary>
        private bool m_bWaitAnotherTick = true;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Constructor of Page2
        /// </summary>
        public AMTProvisionPage2()
        {
            InitializeComponent();
            // text block "Generating a USB"
            m_tbGenerateUsbInfo.Text = AMTProvisionTool.Properties.Resources.strGenerateUsbInfo;
            // text block "Getting started"
            string strGuide = String.Format("file://{0}\\{1}",
                System.Environment.CurrentDirectory,
                AMTProvisionTool.Properties.Resources.strGettingStartedGuide);
            String hyperlink = CommonRoutine.GenerateHyperlinkString(
                AMTProvisionTool.Properties.Resources.strGenerateUsbInfo2_Hyperlink,
                strGuide, null);
            // The format string receives the product name and the guide hyperlink, which points to
            // a file in the current directory.
            String str = String.Format(
                AMTProvisionTool.Properties.Resources.strGenerateUsbInfo2,  
                CommonDef.IntelAmtName, hyperlink);
            ParseContent(str, m_tbGenerateUsbInfo2);
        }
        #endregion

        #region USB ListBox

        /// <summary>
        /// Initialize USBDriveItemsControl
        /// </summary>
        private void InitUsbDriveCollections()
        {
            // Set up once; later calls keep the cached collection.
            if (m_USBDriveCollection != null)
            {
                // already inited.
                return;
            }

            // it is already put into AMTData.xaml.
            USBDriveDataSource source = (USBDriveDataSource)this.FindResource("USBDriveDS");
            // bind
            USBDriveItemsControl.DataContext = source;

            // caching
            m_USBDriveCollection = source.USBDriveCollectionProperty;
        }
        #endregion

        #region USB Drive handling

        /// <summary>
        /// Delegate for event invokation
        /// </summary>
        private delegate void InvokeDelegate();

        /// <summary>
        /// Parse the event of USB status
        /// </summary>
        /// <param name="sender">the source of event</param>
        /// <param name="e">the event args</param>
        private void deviceWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // This calls the local BeginInvoke helper, which runs the delegate at once on the WMI
            // thread. That is why NotifyUsbEvents touches only the locked counter and no UI.
            BeginInvoke(new InvokeDelegate(NotifyUsbEvents));
        }

        /// <summary>
        /// Prepare callback
        /// </summary>
        /// <param name="invokeDelegate">InvokeDelegate</param>
        private void BeginInvoke(InvokeDelegate invokeDelegate)
        {
            if (invokeDelegate != null)
            {
                invokeDelegate();
            }
        }

        /// <summary>
        /// Delegate for event invokation Arrived
        /// </summary>
        private void NotifyUsbEvents()
        {
            lock (m_objLock)
            {
                m_nUsbEventsArrivedCnts++;
            }
        }

        /// <summary>
        /// Update the listbox of Usb Drives
        /// </summary>
        private void UpdateUsbLists()
        {
            ArrayList list = new ArrayList();
            foreach (DriveInfo di in DriveInfo.GetRemovableDrives())
            {
                // Drive letters A and B are skipped, as are drives reporting a maximum size of
                // zero.
                if (di.Name[0].Equals('A')
                    || di.Name[0].Equals('B')
                    || (di.MaximumSize == 0))
                {
                    continue;
                }
                string status;
                UsbCompatibilityChecker.enumCompatibilityLevel level = UsbCompatibilityChecker.Check(di, out status);
                // Only a "fail" compatibility level makes a drive unselectable; any other level
                // stays selectable.
                bool bSupported = level != UsbCompatibilityChecker.enumCompatibilityLevel.fail;
                // The fifth argument is true only for the first drive added to the list.
                USBDriveItem item = new USBDriveItem(
                    di.Name, "(" + di.MegabyteCapacity + "MB)",
                    status + " (" + di.Model + ")",
                    bSupported,
                    (list.Count == 0),
                    di);
                list.Add(item);
            }
            // This clears the old entries, including the "updating" placeholder and the trailing
            // layout item.
            m_USBDriveCollection.Clear();
            // The old buttons are gone, so the selection is dropped with them.
            m_btnSelectedUSBDrive = null;
            if (Active)
            {
                Wizard.NextButton.IsEnabled = false;
            }
            if (list.Count == 0)
            {
                // when empty
                USBDriveEmptyText.Visibility = System.Windows.Visibility.Visible;
                USBDriveItemsControl.Visibility = System.Windows.Visibility.Collapsed;
                m_btnSelectedUSBDrive = null;

                // The wizard buttons are shared across pages, so they are touched only while this
                // page is showing.
                if (Active)
                {
                    // next button when empty only when the mode is not USB format done yet.
                    Wizard.NextButton.IsEnabled = false;
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UpdateUsbList", "Next button diabled");
                }
            }
            else
            {
                foreach (object obj in list)
                {
                    USBDriveItem item = obj as USBDriveItem;
                    m_USBDriveCollection.Add(item);
                }
                // that is used to trigger layout for drawing horizontal scroll bar
                //this allows the addition of an empty USBDriveItem for layout purposes only
                m_USBDriveCollection.Add(new USBDriveItem(String.Empty, String.Empty, String.Empty, false, false, null));
                USBDriveEmptyText.Visibility = System.Windows.Visibility.Collapsed;
                USBDriveItemsControl.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Single click on Usb drive candidate
        /// </summary>
        /// <param name="sender">the sender object</param>
        /// <param name="e">args</param>
        private void USBDriveItemButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton btn = sender as ToggleButton;
            if (btn != null)
            {
                if (btn == m_btnSelectedUSBDrive)
                {
                    // Canceled
                    m_btnSelectedUSBDrive = null;
                }
                else
                {
                    // The previous button is unchecked so that at most one drive is checked at a
                    // time.
                    if (m_btnSelectedUSBDrive != null)
                    {
                        // cancel last button
                        m_btnSelectedUSBDrive.IsChecked = false;
                    }
                    // set m_btnSelectedUSBDrive as this checked button
                    m_btnSelectedUSBDrive = btn;
                }
            }
            // Next follows the selection; focus moves to Back when nothing is selected.
            Wizard.NextButton.IsEnabled = (m_btnSelectedUSBDrive != null);
            if (Wizard.NextButton.IsEnabled)
            {
                Wizard.NextButton.Focus();
            }
            else
            {
                Wizard.BackButton.Focus();
            }
        }

        /// <summary>
        /// Delegate for Timer at intervals of 3sec
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">deliverd args</param>
        private void m_timer_Tick(object sender, EventArgs e)
        {
            // No device events since the last refresh, so the current list stays as it is.
            lock (m_objLock)
            {
                if (m_nUsbEventsArrivedCnts == 0)
                {
                    return;
                }
            }
            if (m_bWaitAnotherTick)
            {
                // Clear the listbox while waiting for the second tick
                m_USBDriveCollection.Clear();
                m_USBDriveCollection.Add(new USBDriveItem(AMTProvisionTool.Properties.Resources.strUpdate,
                    String.Empty, String.Empty, false, true, null));
                m_bWaitAnotherTick = false;
            }
            else
            {
                UpdateUsbLists();
                // The counter is reset only after the list is rebuilt. Events arriving during the
                // rebuild are still counted, though this reset also clears them.
                lock (m_objLock)
                {
                    m_nUsbEventsArrivedCnts = 0;
                    m_bWaitAnotherTick = true;
                }
            }
        }

        /// <summary>
        /// Init m_timer
        /// </summary>
        private void InitUsbTimer()
        {
            m_timer = new DispatcherTimer();
            m_timer.Tick += new EventHandler(m_timer_Tick);
            m_timer.Interval = new TimeSpan(0, 0, 3);
            m_timer.Start();
        }

        /// <summary>
        /// Registers this class to get USB events
        /// </summary>
        private void InitUsbMonitor()
        {
            try
            {
                // Creating query for listening for Win32_DeviceChangeEvent events
                WqlEventQuery eventQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent");
                // Initializing ManagementEventWatcher event watcher
                if (deviceWatcher == null)
                {
                    // The watcher is created once and reused if InitUsbMonitor runs again after a
                    // stop.
                    deviceWatcher = new ManagementEventWatcher(eventQuery);
                    // Registering for the device watcher event arrived
                    deviceWatcher.EventArrived += new EventArrivedEventHandler(deviceWatcher_EventArrived);
                }

                // Starting the monitoring in non-blocking call
                deviceWatcher.Start();
            }
            catch (ManagementException mex)
            {
                // If WMI cannot start, the list is still filled once on activation but never
                // refreshes, because the counter stays at zero.
                GenericMsgBox msgBox = new GenericMsgBox(AMTProvisionTool.Properties.Resources.strAmtProvisionProductName,
                    AMTProvisionTool.Properties.Resources.strUsbEventError + mex.Message, GenericMsgBox.enumButtonStyle.OK);
                msgBox.ShowDialog();
            }
        }

        /// <summary>
        /// stop listening of usb device events
        /// </summary>
        private void FinalizeUsbMonitor()
        {
            try
            {
                // Stopping device arrival detection call
                if (deviceWatcher != null)
                {
                    // The watcher is stopped before it is disposed. It is set to null so that
                    // InitUsbMonitor would build a new one.
                    deviceWatcher.Stop();
                    deviceWatcher.Dispose();
                    deviceWatcher = null;
                }
            }
            catch (ManagementException mex)
            {
                GenericMsgBox msgBox = new GenericMsgBox(AMTProvisionTool.Properties.Resources.strAmtProvisionProductName,
                    AMTProvisionTool.Properties.Resources.strUsbEventError + mex.Message, GenericMsgBox.enumButtonStyle.OK);
                msgBox.ShowDialog();
            }
        }
        #endregion

        #region USB Formatting
        /// <summary>
        /// Compound struct for thread parameter passing
        /// </summary>
        internal class FormatUsbInfo
        {
            /// <summary>
            /// instance of Usb class
            /// </summary>
            public USBKey usb;
            /// <summary>
            /// indicating to do quick format
            /// </summary>
            public Boolean quickFormat;
            /// <summary>
            /// reference to Page2
            /// </summary>
            public AMTProvisionPage2 UI;
            /// <summary>
            /// compound constructor
            /// </summary>
            /// <param name="key">instance of Usb class</param>
            /// <param name="quick">indicating to do quick format</param>
            /// <param name="ui">UI object</param>
            public FormatUsbInfo(USBKey key, Boolean quick, AMTProvisionPage2 ui)
            {
                this.usb = key;
                this.quickFormat = quick;
                this.UI = ui;
            }
        }

        /// <summary>
        /// Runs on a worker thread so the UI stays responsive while the drive formats. Any
        /// exception becomes the fail status, and the final status is always posted back to the UI
        /// thread.
        /// </summary>
        private void FormatUsbThreadProc(Object obj)
        {
            FormatUsbInfo info = obj as FormatUsbInfo;
            SyncOnUIThread function = new SyncOnUIThread(OnUpdateUI);
            info.UI.FormattingUsbStatus = enumFormatUsbStatus.notStarted;
            try
            {
                info.UI.FormattingUsbStatus = enumFormatUsbStatus.formatting;
                info.usb.Format(info.quickFormat);
                info.UI.FormattingUsbStatus = enumFormatUsbStatus.ok;
            }
            catch (Exception ex)
            {
                // caching fail information
                info.UI.FormattingUsbStatus = enumFormatUsbStatus.fail;

                //LOG
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error,
                    "Page2.FormatUsbThreadProc",
                    "General exeption : {0}",
                    ex.Message);
            }
            // Notify UI thread to update UI
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, function, info.UI.FormattingUsbStatus);
        }

        #endregion

        private Boolean IsMePasswordCorrect(String password)
        {
            return true;
        }

        delegate void SyncOnUIThread(enumFormatUsbStatus status);
        /// <summary>
        /// Callback after the blocking thread is finished.
        /// </summary>
        /// <param name="status">indicates the result of format</param>
        private void OnUpdateUI(enumFormatUsbStatus status)
        {
            // Only the final states, ok and fail, are acted on.
            if (status == enumFormatUsbStatus.formatting
                || status == enumFormatUsbStatus.notStarted)
            {
                // not done yet
                return;
            }

            // This uses the drive chosen in OnExecute; the wizard buttons are still disabled at
            // this point.
            USBDriveItem item = m_btnSelectedUSBDrive.DataContext as USBDriveItem;

            // On failure, the buttons and the original status text are restored and the page stays
            // put.
            if (enumFormatUsbStatus.fail == status)
            {
                // show message on UI
                GenericMsgBox msgBox = new GenericMsgBox(
                    AMTProvisionTool.Properties.Resources.strAmtProvisionProductName,
                    AMTProvisionTool.Properties.Resources.strFormatFailed,
                    GenericMsgBox.enumButtonStyle.OK);
                msgBox.ShowDialog();

                // restore
                Wizard.NextButton.IsEnabled = true;
                Wizard.BackButton.IsEnabled = true;
                Wizard.CancelButton.IsEnabled = true;
                Wizard.NextButton.Focus();
                item.USBStatusProperty = m_oldStatus;
                m_timer.Start();

                // Abort;
                return;
            }

            DriveInfo drive = item.USBDriveProperty as DriveInfo;
            USBKey key = new USBKey(drive.Name);
            BinFileStatus binStatus = BinFileStatus.OK;
            Boolean bSuccess = false;
            try
            {
                // COPY Setup.bin
                key.CopyBinToDrive("Setup.bin");
                // The copy is followed by validation; any result other than OK shows the
                // copy-failure message and keeps the user on this page.
                binStatus = key.ValidateBin();
                if (binStatus != BinFileStatus.OK)
                {
                    // show message on UI
                    GenericMsgBox msgBox = new GenericMsgBox(
                        AMTProvisionTool.Properties.Resources.strAmtProvisionProductName,
                        String.Format(AMTProvisionTool.Properties.Resources.strUsbFailCopySetupbin, 
                        CommonDef.IntelAmtName), GenericMsgBox.enumButtonStyle.OK);
                    msgBox.ShowDialog();
                }
                else
                {
                    AmtProvisionWrapper args = AmtProvisionWrapper.GetWrapper();
                    // The drive letter is recorded for later steps only after validation succeeds.
                    args.m_params.UsbThumbDriveLetter = drive.Name;
                    bSuccess = true;
                }
            }
            catch (IOException)
            {
                // show message on UI
                GenericMsgBox msgBox = new GenericMsgBox(
                    AMTProvisionTool.Properties.Resources.strAmtProvisionProductName,
                    String.Format(AMTProvisionTool.Properties.Resources.strUsbFailCopySetupbin,
                    CommonDef.IntelAmtName), GenericMsgBox.enumButtonStyle.OK);
                msgBox.ShowDialog();
            }
            // restore
            Wizard.NextButton.IsEnabled = true;
            Wizard.BackButton.IsEnabled = true;
            Wizard.CancelButton.IsEnabled = true;
            Wizard.NextButton.Focus();
            item.USBStatusProperty = m_oldStatus;
            m_timer.Start();

            if (bSuccess)
            {
                // successful!  move on to Page3.
                AmtProvisionWrapper args = AmtProvisionWrapper.GetWrapper();
                args.OpOk = true;
                // Note down the username and do not allow the user to change it in later steps.
                args.m_params.LoggedOnAccountInPreviousSteps = CommonRoutine.CurrentUserName();

                // stop GUI timer
                m_timer.Stop();
                Wizard.MoveNextPage();
            }
        }

        #region Overrides

        public override bool DoDispose()
        {
            FinalizeUsbMonitor();
            return base.DoDispose();
        }

        /// <summary>
        /// Button labels and states are applied on every activation, because the wizard buttons are
        /// shared. The monitor, list and timer are set up only on the first activation.
        /// </summary>
        public override bool OnActive()
        {
            Wizard.BackButton.IsEnabled = true;
            Wizard.BackButton.Content = AMTProvisionTool.Properties.Resources.strBack;
            Wizard.NextButton.Content = AMTProvisionTool.Properties.Resources.strGenerate;
            Wizard.CancelButton.IsEnabled = true;
            Wizard.CancelButton.Content = AMTProvisionTool.Properties.Resources.strCancel;
            if (m_btnSelectedUSBDrive != null)
            {
                // take focus
                m_btnSelectedUSBDrive.Focus();
                Wizard.NextButton.IsEnabled = true;
            }
            else
            {
                Wizard.NextButton.IsEnabled = false;
            }
            if (Wizard.NextButton.IsEnabled)
            {
                Wizard.NextButton.Focus();
            }
            else
            {
                Wizard.BackButton.Focus();
            }

            if (m_bPageInited)
            {
                // only do the initialization on the first activation.
                return true;
            }
            m_bPageInited = true;

            // display "after one sec" information
            Wizard.NextButton.IsEnabled = false;

            // listen to USB device
            InitUsbMonitor();

            // Init HU tools Listbox
            InitUsbDriveCollections();
            // The list is filled once now, because the timer refreshes it only after device
            // events.
            UpdateUsbLists();
            // Init timer
            InitUsbTimer();

            return true;
        }

        /// <summary>
        /// Always returns false. The page move happens later in OnUpdateUI, after the asynchronous
        /// format and copy succeed.
        /// </summary>
        public override bool OnExecute()
        {
            if (m_btnSelectedUSBDrive == null)
            {
                // show message on UI
                GenericMsgBox msgBox = new GenericMsgBox(
                    AMTProvisionTool.Properties.Resources.strAmtProvisionProductName,
                    AMTProvisionTool.Properties.Resources.strUsbNotSelected, 
                    GenericMsgBox.enumButtonStyle.OK);
                msgBox.ShowDialog();
                return false;
            }

            // show message on UI
            GenericMsgBox msgWarning = new GenericMsgBox(
                AMTProvisionTool.Properties.Resources.strAmtProvisionProductName,
                AMTProvisionTool.Properties.Resources.strUsbFormatWarning, GenericMsgBox.enumButtonStyle.Yes_NO);
            Boolean bYes = msgWarning.ShowDialog().Value;
            if (!bYes)
            {
                // cancel formatting
                return false;
            }

            USBDriveItem item = m_btnSelectedUSBDrive.DataContext as USBDriveItem;
            DriveInfo drive = item.USBDriveProperty as DriveInfo;

            // Navigation is locked while formatting so the user cannot leave mid-format;
            // OnUpdateUI re-enables it.
            Wizard.NextButton.IsEnabled = false;
            Wizard.BackButton.IsEnabled = false;
            Wizard.CancelButton.IsEnabled = false;
            // The list is not rebuilt while formatting; OnUpdateUI restarts the timer.
            m_timer.Stop();

            // caching original Status for restoring
            m_oldStatus = item.USBStatusProperty;
            // update Status property at text
            item.USBStatusProperty = AMTProvisionTool.Properties.Resources.strUsbGenerating;

            USBKey key = new USBKey(drive.Name);
            /* start USB formatting */
            FormattingUsbStatus = enumFormatUsbStatus.formatting;

            // true requests a quick format.
            FormatUsbInfo info = new FormatUsbInfo(key, true, this);
            Thread thread = new Thread(FormatUsbThreadProc);
            thread.Start(info);
            return false;
        }

        public override bool OnFinishCancel()
        {
            GenericMsgBox msgWarning = new GenericMsgBox(
                AMTProvisionTool.Properties.Resources.strAmtProvisionProductName,
                AmtProvisionWrapper.GetWrapper().QuitInfo, GenericMsgBox.enumButtonStyle.Return_Quit);
            // Either choice returns false. Choosing the quit option jumps to the last page
            // instead.
            Boolean bYes = msgWarning.ShowDialog().Value;
            if (bYes)
            {
                AMTProvisionWizard.GetMainWindow().GotoLastPage();
            }
            return false;
        }

        #endregion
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
                return "Page2"; 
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

        #region ETC
        private void m_btnUsbList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to open the compatibility list is only logged.
                Process.Start(new Uri(CommonDef.UsbCompatibilityUrl).AbsoluteUri);
            }
            catch (Exception exp)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "Goto usb list", "exception : {0}", exp.Message);
            }
        }
        #endregion

    }
}
