/*
 * Runs the first wizard page, which checks the platform and then detects AMT and prepares the
 * network before the wizard goes on. The first activation runs platform checks on the UI thread
 * and starts a worker that polls for AMT, installs a wrapper and may read an existing ITD blob.
 * That worker posts its result back through UpdateUI on the dispatcher, and PostDetectAmt
 * validates it there. If a reflector is needed, a second worker keeps requesting registration and
 * posts success, failure or NIC loss the same way. Both workers poll the shared ThreadState under
 * m_lock. OnFinishCancel pauses them while its dialog is open and, on quit, sets toQuit and joins
 * them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Diagnostics;

using System.Windows.Threading;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.Utility;
using AmtProvHelper;

namespace AMTProvisionTool
{
	/// <summary>
	/// Interaction logic for Page1.xaml
	/// </summary>
	public partial class AMTProvisionPage1 : BasePage
	{
		/// <summary>
		/// Detection gives up once biCycles exceeds 3. Checks run 11 seconds apart (one check pass
		/// plus ten countdown passes), so with AMT never enabled there are checks at about 0, 11,
		/// 22 and 33 seconds and the loop exits at about 34.
		/// </summary>
		const int s_detectedTimeout = 3;
		bool m_bHidden = false;
		/// <summary>
		/// Set on the first OnActive so that the platform checks run, and the detect thread starts,
		/// only once however often the page is shown again.
		/// </summary>
		bool m_bPageInited = false;
		bool m_bActive = false;
		/// <summary>
		/// Joined in OnFinishCancel when non-null; a thread that has already finished still has its
		/// reference here, and joining it returns at once.
		/// </summary>
		Thread m_DetectAMTThread = null;
		Thread m_InitNetworkThread = null;
		/// <summary>
		/// One state value shared by both worker threads. toPause makes them spin in one-second
		/// sleeps without using up their timeouts or retry counts, and toQuit makes them stop.
		/// </summary>
		private enum enumThreadState
		{
			toRunning,
			toQuit,
			toPause,
		};
		private enumThreadState m_threadState = enumThreadState.toRunning;
		/// <summary>
		/// Read and written under m_lock because the worker threads poll it while the UI thread
		/// changes it.
		/// </summary>
		private enumThreadState ThreadState
		{
			get
			{
				enumThreadState state;
				lock (m_lock)
				{
					state = m_threadState;
				}
				return state;
			}
			set
			{
				lock (m_lock)
				{
					m_threadState = value;
				}
			}
		}
		/// <summary>
		/// Set once startup has failed, so that Cancel, now labelled Finish, quits without asking
		/// for confirmation.
		/// </summary>
		bool m_bQuitApp = false;
		/// <summary>
		/// Names are kept as declared. The value last passed to UpdateUI is stored in UIState, and
		/// OnFinishCancel picks its quit prompt from it.
		/// </summary>
		private enum enumUiState
		{
			detectingAmt,
			detectintAmtOk,
			initializingNetwork,
			initializingNetworkFailed,
			initializingNetwokOk,
			amtNicDisconnected,
			ok,
			failed,
		};

		/// <summary>
		/// Guards both m_threadState and m_uiState. Field initializers run before the constructor,
		/// so it exists before either property is first used, even though it is declared after
		/// ThreadState.
		/// </summary>
		object m_lock = new object();
		enumUiState m_uiState = enumUiState.ok;
		private enumUiState UIState
		{
			get
			{
				enumUiState state;
				lock (m_lock)
					{
					state = m_uiState;
					}
				return state;
			}
			set
			{
				lock (m_lock)
				{
					m_uiState = value;
			    }
			}
		}
		public AMTProvisionPage1()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Formats the detected version as major.minor.hotfix, for example 11, 8 and 50 give
		/// "11.8.50", and returns an empty string when either the AMT info or its version is null.
		/// </summary>
		private string GetAmtVersion()
		{
			APAmtInfo apAmtInfo = AmtProvisionWrapper.AmtInfo;
			if (apAmtInfo == null)
				return string.Empty;
			AmtVersion amtVersion = apAmtInfo.AMTVersion;
			if (amtVersion == null)
				return string.Empty;
			return string.Format("{0}.{1}.{2}", amtVersion.major, amtVersion.minor, amtVersion.hotfix);

		}

		/// <summary>
		/// Enables Next, and if the wrapper asks for a USB check, holds the user on a Return/Quit
		/// box for as long as USB drives are blocked, before moving to the next page.
		/// </summary>
		private void OnUpdateUI_Ok()
		{
			tbInitializing.Visibility = Visibility.Hidden;
			Wizard.CancelButton.IsEnabled = true;
			Wizard.BackButton.IsEnabled = false;
			Wizard.NextButton.IsEnabled = true;
			Wizard.NextButton.Focus();
			var wrapper = AmtProvisionWrapper.GetWrapper();
			if (wrapper.NeedCheckUsbIsEnabled())
			{
				IntelUSBProvider usbProvider = new IntelUSBProvider();
				bool bQuit;
				// Repeats until the drive is no longer blocked or the user quits. A false dialog
				// result (Return) runs the check again, and both exit paths call Uninitialize on
				// the provider.
				for (;;)
				{
					if (usbProvider.IsUSBDriveBlocked())
					{
				GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName,
						string.Format(Properties.Resources.strUsbBlockedInfo,UserManualWrapper.UsbBlockedSection),
						GenericMsgBox.enumButtonStyle.Return_Quit);
				bQuit = (bool)msgBox.ShowDialog();
				if (bQuit == false)
				{
					continue;
				}
				// Quitting here uninitializes the provider, clears the registry and marks the
				// operation as not OK before jumping to the last page.
				usbProvider.Uninitialize();
				CommonRoutine.ClearRegistry();
				wrapper.OpOk = false;
				Wizard.GotoLastPage();
				break;
			}
			else
					{
						usbProvider.Uninitialize();
						break;
					}
				}
			}
			Wizard.MoveNextPage();
		}

		/// <summary>
		/// Shows the wrapper's startup text and turns Cancel into Finish with m_bQuitApp set, so
		/// the next cancel ends the app with no prompt.
		/// </summary>
		private void OnUpdateUI_Failed()
		{
			AmtProvisionWrapper wrapper = AmtProvisionWrapper.GetWrapper();
			tbInitializing.Visibility = Visibility.Hidden;
			tbStartupInfo.Visibility = Visibility.Visible;
			tbStartupInfo.Text = wrapper.GetStartupInfo(false);

			Wizard.CancelButton.Content = Properties.Resources.strFinish;
			Wizard.CancelButton.Focus();
			Wizard.BackButton.IsEnabled = false;
			Wizard.NextButton.IsEnabled = false;
			m_bQuitApp = true;
		}

		private void OnUpdateUI_InitNetwork()
		{
			tbInitializing.Visibility = Visibility.Visible;
			tbInitializing.Text = Properties.Resources.strInitNetwork;
			tbStartupInfo.Visibility = Visibility.Hidden;
			Wizard.BackButton.IsEnabled = false;
			Wizard.NextButton.IsEnabled = false;
			Wizard.CancelButton.IsEnabled = true;
			Wizard.CancelButton.Focus();
		}

		private void OnUpdateUI_InitNetworkFailed()
		{
			AmtProvisionWrapper wrapper = AmtProvisionWrapper.GetWrapper();
			// Only phase 2, which registers with the relay, offers retry or a different logon;
			// every other phase abandons network setup and jumps to the end.
			if (wrapper.m_params.ProvisionPhase != AmtProvUtility.enumAPPhase.inPhase2)
			{
				m_InitNetworkThread = null;
				Wizard.GotoLastPage();
				return;
			}

			// A true dialog result means the user did not cancel. bRetry ends up true only when
			// the button pressed was not Retry, that is Change logon. For example, Retry gives
			// bRetryButtonClicked true, so bRetry is false and the network thread restarts with
			// the current account.
			bool bRetry = false;
			bool bQuit = false;
			GenericMsgBox msgBox = null;
			string info = string.Format(Properties.Resources.strNetworkPhase2FailedInfo, CommonDef.IntelAmtName, UserManualWrapper.IsvFirewallSection);
			msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, info, GenericMsgBox.enumButtonStyle.Changelogon_Retry_Cancel);
			bool ret = (bool)msgBox.ShowDialog();
			if (ret == true)
			{
				bQuit = false;
				bRetry = (!msgBox.bRetryButtonClicked);
			}
			else
				bQuit = true;

			if (bQuit == true)
			{
				m_InitNetworkThread = null;
				Wizard.GotoLastPage();
				return;
			}

			DialogLogOnEx dlgLogon;
			if (bRetry == true)
			{
				// After a change of logon, the new credentials replace ITDAccount as a monitor
				// account before registration is tried again; cancelling the logon dialog abandons
				// setup.
				dlgLogon = new DialogLogOnEx(DialogLogOnEx.LogonType.itdAccount);
				dlgLogon.ShowDialog();
				if (dlgLogon.Result == false)
				{
					m_InitNetworkThread = null;
					Wizard.GotoLastPage();
					return;
				}
				wrapper.m_params.ITDAccount = new AmtAccountParam(enumAccountType.monitor, dlgLogon.Username, dlgLogon.Password);
			}
			tbInitializing.Text = Properties.Resources.strRescanningNetword;
			m_InitNetworkThread = new Thread(new ThreadStart(UIInitNetworkThreadProc));
			// Reset before Start. A value of toQuit or toPause left over from an earlier cancel
			// prompt would make the new thread stop at once or idle.
			ThreadState = enumThreadState.toRunning;
			m_InitNetworkThread.Start();

		}

		/// <summary>
		/// Reached after the network worker has already stopped reflector registration. Outside
		/// phase 2 it goes to the last page; in phase 2 it offers Retry/Cancel, and Retry starts a
		/// fresh network worker.
		/// </summary>
		private void OnUpdateUI_AmtNicDisconnected()
		{
			AmtProvisionWrapper wrapper = AmtProvisionWrapper.GetWrapper();
			if (wrapper.m_params.ProvisionPhase != AmtProvUtility.enumAPPhase.inPhase2)
			{
				m_InitNetworkThread = null;
				Wizard.GotoLastPage();
				return;
			}
			bool bQuit = false;
			GenericMsgBox msgBox = null;

			string info = string.Format(Properties.Resources.strAmtNicDisconnected, CommonDef.IntelAmtName);
			msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, info, GenericMsgBox.enumButtonStyle.Retry_Cancel);
			bool ret = (bool)msgBox.ShowDialog();
			bQuit = (!ret);

			if (bQuit == true)
			{
				m_InitNetworkThread = null;
				Wizard.GotoLastPage();
				return;
			}

			tbInitializing.Text = Properties.Resources.strRescanningNetword;
			m_InitNetworkThread = new Thread(new ThreadStart(UIInitNetworkThreadProc));
			ThreadState = enumThreadState.toRunning;
			m_InitNetworkThread.Start();

		}

		private void OnUpdateUI_DetectAMT()
		{
			tbInitializing.Visibility = Visibility.Visible;
			tbInitializing.Text = Properties.Resources.strDetectAmt;
			tbStartupInfo.Visibility = Visibility.Hidden;
			Wizard.BackButton.IsEnabled = false;
			Wizard.NextButton.IsEnabled = false;
			Wizard.CancelButton.IsEnabled = true;
			Wizard.CancelButton.Focus();
		}
		/// <summary>
		/// Runs on the UI thread once detection has posted detectintAmtOk. An invalid wrapper sends
		/// the user to the last page after remapping the phase. Otherwise the startup status check,
		/// the logged-on account match and, when needed, reflector setup decide whether the page
		/// goes on.
		/// </summary>
		private void PostDetectAmt()
		{
			AmtProvisionWrapper wrapper = AmtProvisionWrapper.GetWrapper();
			wrapper.SetAutoLaunch(false);
			bool bValid = wrapper.IsValid();
			if (bValid == false)
			{
				// INIT, KILLOCR and TEST collapse to KILLOCR, and TRY_AMT_REPORTING,
				// WIRELESS_CONFIG and TLS collapse to WIRELESS_CONFIG. Pages are rebuilt only when
				// one of these remaps happens; any other phase goes to the last page unchanged.
				if (wrapper.m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.INIT ||
					wrapper.m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.KILLOCR ||
					wrapper.m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.TEST)
				{
					wrapper.m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.KILLOCR;
					wrapper.InitPages();
				}
				else
					if (wrapper.m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.TRY_AMT_REPORTING ||
						wrapper.m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.WIRELESS_CONFIG ||
						wrapper.m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.TLS)
				{
					wrapper.m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.WIRELESS_CONFIG;
					wrapper.InitPages();
				}
				Wizard.GotoLastPage();
				return;
			}
			try
			{
				// A false result and a thrown exception both end on the last page; the first shows
				// the wrapper's LastErrorMessage and the second shows the exception text.
				if (wrapper.CheckAmtStatusOnStartup() == false)
				{
					Wizard.ShowErrorMessageBox(wrapper.LastErrorMessage);
					Wizard.GotoLastPage();
					return;
				}
			}
			catch (Exception ex)
			{
				GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, ex.Message, GenericMsgBox.enumButtonStyle.OK);
				msgBox.ShowDialog();
				Wizard.GotoLastPage();
				return;
			}

			// The account recorded in earlier steps must match the current user, ignoring case
			// ("Admin" matches "admin"); an empty recorded account skips this check.
			if (!string.IsNullOrEmpty(wrapper.m_params.LoggedOnAccountInPreviousSteps) &&
				!wrapper.m_params.LoggedOnAccountInPreviousSteps.ToLower().Equals(CommonRoutine.CurrentUserName().ToLower()))
			{
				GenericMsgBox msgBox1 = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName,
					string.Format(Properties.Resources.strLogonSameAccount, wrapper.m_params.LoggedOnAccountInPreviousSteps), GenericMsgBox.enumButtonStyle.OK);
				msgBox1.ShowDialog();
				Wizard.GotoLastPage();
				return;
			}
			// Wired
			else if (wrapper.NeedReflector())
			{
				try
				{
					if (ReflectorSeekerWrapper.Init() == false)
					{
						GenericMsgBox msgBox1 = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName,
							string.Format(Properties.Resources.strInitRefSeekerFailed, Properties.Resources.strAmtProvisionProductName),
							GenericMsgBox.enumButtonStyle.OK);
						msgBox1.ShowDialog();
						Wizard.GotoLastPage();
						return;
					}
				}
				catch (Exception ex)
				{
					GenericMsgBox msgBox1 = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName,
							ex.Message,
							GenericMsgBox.enumButtonStyle.OK);
					msgBox1.ShowDialog();
					Wizard.GotoLastPage();
					return;
				}
				// The thread is started before the UI state is set, but its results arrive through
				// BeginInvoke and cannot run until this handler returns, so UIState is
				// initializingNetwork first.
				m_InitNetworkThread = new Thread(new ThreadStart(UIInitNetworkThreadProc));
				ThreadState = enumThreadState.toRunning;
				m_InitNetworkThread.Start();
				UpdateUI(enumUiState.initializingNetwork);
			}
			else
			{
				UpdateUI(enumUiState.ok);
			}

		}

		private void OnUpdateUI_DetectAmtOk()
		{
			PostDetectAmt();
		}
		
		/// <summary>
		/// UpdateUI has already stored initializingNetwokOk; this overwrites it with ok so that a
		/// later cancel uses the generic quit prompt.
		/// </summary>
		private void OnUpdateUI_InitNetworkOk()
		{
			UIState = enumUiState.ok;
			OnUpdateUI_Ok();
		}
		
		/// <summary>
		/// Worker threads cannot touch WPF controls, so they queue UpdateUI on the page's
		/// dispatcher through this delegate.
		/// </summary>
		delegate void SyncOnUIThread(enumUiState ui);
		/// <summary>
		/// Must run on the UI thread. It stores the state first so that OnFinishCancel sees it,
		/// then dispatches to the matching handler, and it covers all eight enumUiState values.
		/// </summary>
		private void UpdateUI(enumUiState ui)
		{
			UIState = ui;
			switch (ui)
			{
				case enumUiState.ok:
					OnUpdateUI_Ok();
					break;
				case enumUiState.failed:
					OnUpdateUI_Failed();
					break;
				case enumUiState.detectingAmt:
					OnUpdateUI_DetectAMT();
					break;
				case enumUiState.detectintAmtOk:
					OnUpdateUI_DetectAmtOk();
					break;
				case enumUiState.initializingNetwork:
					OnUpdateUI_InitNetwork();
					break;
				case enumUiState.initializingNetwokOk:
					OnUpdateUI_InitNetworkOk();
					break;
				case enumUiState.initializingNetworkFailed:
					OnUpdateUI_InitNetworkFailed();
					break;
				case enumUiState.amtNicDisconnected:
					OnUpdateUI_AmtNicDisconnected();
					break;
			}
		}

		/// <summary>
		/// Returns false when there is no wrapper or when the wrapper's check throws, so callers
		/// get a plain yes or no.
		/// </summary>
		private bool CheckReflector()
		{
			AmtProvisionWrapper wrapper = AmtProvisionWrapper.GetWrapper();
			if (wrapper == null)
				return false;
			bool bConfigured = false;
			try
			{
				bConfigured = wrapper.CheckReflector();
			}
			catch (Exception)
			{
				bConfigured = false;
			}
			return bConfigured;
		}

		private void UIDetectAMTThreadProc()
		{
			int biCycles = 0;

			SyncOnUIThread uISyncOnUIThread = new SyncOnUIThread(UpdateUI);
			int iTimeout = 0;
			while (true)
			{
				// While paused, the loop skips the countdown, so time spent in the cancel dialog
				// does not count against detection.
				if (ThreadState == enumThreadState.toPause)
				{
					Thread.Sleep(1000);
					continue;
				}
				else
					if (ThreadState == enumThreadState.toQuit)
					{
						break;
					}
					else
						if (ThreadState == enumThreadState.toRunning)
						{
							if (biCycles > s_detectedTimeout)
							{
								break;
							}
							if (iTimeout == 0)
							{
								if (AmtProvisionWrapper.AmtInfo.bEnabled)
								{
									break;
								}
								AmtProvisionWrapper.AmtInfo = null;
								biCycles++;
								ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "Page1.UIDetectAMTThreadProc", "AMT is not detected on this system. [retry : {0}]", biCycles);
								iTimeout = 10;
							}
							else
							{
								iTimeout--;
							}
						}
				Thread.Sleep(1000);
				
			}
			// Only a user quit installs the dumb wrapper (cause detectAmtCanceled, phase KILLOCR).
			// Detection that succeeds and detection that times out both install the normal
			// wrapper.
			AmtProvisionWrapper wrapper = null;
			if (ThreadState == enumThreadState.toQuit)
			{
				wrapper = AmtProvisionWrapper.Init(APWrapperFactory.APWrapperType.dumb);
				DumbAmtProvisionWrapper dw = wrapper as DumbAmtProvisionWrapper;
				dw.DumbAmtCauses = DumbAmtProvisionWrapper.enumDumbAmtCauses.detectAmtCanceled;
				wrapper.SetAutoLaunch(false);
				wrapper.m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.KILLOCR;
				wrapper.InitPages();
			}
			else
			{
				wrapper = AmtProvisionWrapper.Init(APWrapperFactory.APWrapperType.normal);
			}
			// Check if itd blob exists
			Amt3rdProvisionedWrapper w = wrapper as Amt3rdProvisionedWrapper;
			if (w!=null)
			{
				AmtRetrievePasswordHelper arph = new AmtRetrievePasswordHelper();
				if (arph.StartRetrieveITDBlob())
				{
					iTimeout = 20;
					while (true)
					{
						if (ThreadState == enumThreadState.toPause)
						{
							Thread.Sleep(1000);
							continue;
						}
						else
							if (ThreadState == enumThreadState.toQuit)
							{
								arph.Stop();
								break;
							}
							else
								if (ThreadState == enumThreadState.toRunning)
								{
									if (iTimeout == 0 || arph.State == enumAmtRetrievePasswordState.finished)
									{
										break;
									}
									iTimeout--;
								}
						Thread.Sleep(1000);

					}
					if (arph.Error == enumAmtRetrievePasswordError.ok)
					{
						ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UIDetectAMTThreadProc", "Read ITD Blob Ok");
						wrapper.m_params.ExistingITDBlob = arph.ITDBlob;
					}
					else
					{
						ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UIDetectAMTThreadProc", "Read ITD Blob Failed.[{0}]", arph.Error.ToString());
					}
				}
			}
			// Posted on every exit path, including after a quit, so PostDetectAmt always runs on
			// the UI thread once this thread ends.
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, uISyncOnUIThread, enumUiState.detectintAmtOk);
		}

		/// <summary>
		/// Each running pass first checks the AMT NIC, then whether the reflector is registered,
		/// and otherwise requests registration and waits 3 seconds. times is post-incremented, so
		/// the pass that sees 11 posts failure, which allows at most 11 registration attempts,
		/// about 33 seconds of waiting.
		/// </summary>
		private void UIInitNetworkThreadProc()
		{
			int times = 0;
			SyncOnUIThread uISyncOnUIThread = new SyncOnUIThread(UpdateUI);
			while (true)
			{
				if (ThreadState == enumThreadState.toPause)
				{
					Thread.Sleep(1000);
					continue;
				}
				else
					if (ThreadState == enumThreadState.toQuit)
					{
						return;
					}
					else
						if (ThreadState == enumThreadState.toRunning)
						{
							// BeginInvoke is asynchronous, so this thread never waits on the UI
							// thread, and OnFinishCancel can Join it from the UI thread without
							// both waiting on each other.
							if (times++ > 10)
							{
								this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, uISyncOnUIThread, enumUiState.initializingNetworkFailed);
								return;
							}
					// Pre-check if amt nic is connected.
				AmtProvisionWrapper wrapper = AmtProvisionWrapper.GetWrapper();
					if (wrapper.IsAmtNicConnected() == false)
					{
						// Registration is stopped before reporting the disconnection, and a retry
						// from OnUpdateUI_AmtNicDisconnected restarts it in a new thread.
						wrapper.StopRegisterReflector();
						this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, uISyncOnUIThread, enumUiState.amtNicDisconnected);
						return;
					}
					if (ReflectorSeekerWrapper.IsReflectorRegistered() == true)
						{
							this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, uISyncOnUIThread, enumUiState.initializingNetwokOk);
							return;
						}
						else
						{
							wrapper.StartRegisterReflector();
							Thread.Sleep(3000);
						}

				}
				
			}
		}

		/// <summary>
		/// Replaces the active wrapper with a dumb one that records why provisioning cannot
		/// continue, disables auto launch, rebuilds the pages and jumps to the last page.
		/// </summary>
		private void ProcessDumbWrapper(DumbAmtProvisionWrapper.enumDumbAmtCauses cause)
		{
			AmtProvisionWrapper wrapper = AmtProvisionWrapper.Init(APWrapperFactory.APWrapperType.dumb);
			DumbAmtProvisionWrapper dw = wrapper as DumbAmtProvisionWrapper;
			dw.DumbAmtCauses = cause;
			wrapper.SetAutoLaunch(false);
			wrapper.InitPages();
			Wizard.GotoLastPage();
			return;
		}

		/// <summary>
		/// Button labels and states are reset on every activation. The checks run only the first
		/// time: AMT support, then driver, then DHCP, then a wired AMT IP. Each failure leaves
		/// through ProcessDumbWrapper with its own cause, and an exception in the first two checks
		/// is logged and treated as a failure.
		/// </summary>
		public override bool OnActive()
		{
			Wizard.BackButton.IsEnabled = false;
			Wizard.BackButton.Content = Properties.Resources.strBack;
			Wizard.NextButton.IsEnabled = true;
			Wizard.NextButton.Content = Properties.Resources.strNext;
			Wizard.CancelButton.IsEnabled = true;
			Wizard.CancelButton.Content = Properties.Resources.strCancel;
			Wizard.NextButton.Focus();
			if (m_bPageInited)
				return true;
			m_bPageInited = true;
			PlatformDetectionWrapper.PlatformDetection pd = new PlatformDetectionWrapper.PlatformDetection();
			bool bAmtSupport = false;
			try
			{
				bAmtSupport = pd.IsAmtSupport();
			}
			catch (Exception ex)
			{
				ISBNHULogger.GetLogger().Log(MelsaVex.Helper.Logger.ISBNHULogLevel.Warning, "PlatformMgr.IsAmtSupport", "Exception : {0}", ex.Message);
			}
			if (bAmtSupport == false)
			{

				ProcessDumbWrapper(pd.IsB43WithoutAmt() ? DumbAmtProvisionWrapper.enumDumbAmtCauses.b43WithoutAmt : DumbAmtProvisionWrapper.enumDumbAmtCauses.amtFeatureNotSupported);
				return true;
			}

			bool bAmtDriverInstalled = false;
			try
			{
				bAmtDriverInstalled = pd.IsAmtDriverInstalled();
			}
			catch (Exception ex)
			{
				ISBNHULogger.GetLogger().Log(MelsaVex.Helper.Logger.ISBNHULogLevel.Warning, "PlatformMgr.IsAmtDriverInstalled", "Exception : {0}", ex.Message);
			}
			if (bAmtDriverInstalled == false)
			{
				ProcessDumbWrapper(DumbAmtProvisionWrapper.enumDumbAmtCauses.driverNotInstalled);
				return true;
			}

			// Check if DHCP is disabled on the wired nic
			if (CommonDef.AmtWiredNicSettings.Dhcp == false)
			{
				ProcessDumbWrapper(DumbAmtProvisionWrapper.enumDumbAmtCauses.staticIpMode);
				return true;
			}

			// Keeps asking until the wired NIC reports an AMT IP or the user cancels; Refresh
			// re-reads the NIC settings before the next test.
			while (string.IsNullOrEmpty(CommonDef.AmtWiredNicSettings.AmtIp))
			{
				GenericMsgBox msgBox1 = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName,
					string.Format(Properties.Resources.strWiredNicDisconnected,
					CommonDef.IntelAmtName), GenericMsgBox.enumButtonStyle.Retry_Cancel);
				bool bCancel = (!(bool)msgBox1.ShowDialog());
				if (bCancel == true)
				{
					ProcessDumbWrapper(DumbAmtProvisionWrapper.enumDumbAmtCauses.amtWiredNicDisconnected);
					return true;
				}
				CommonDef.AmtWiredNicSettings.Refresh();
			}

			// The UI state is set before the thread starts, so a cancel pressed during detection
			// already shows the detection-specific quit prompt.
			UpdateUI(enumUiState.detectingAmt);
			m_DetectAMTThread = new Thread(new ThreadStart(UIDetectAMTThreadProc));
			m_DetectAMTThread.Start();
			
			return true;
		}

		public override bool OnExecute()
		{
			return true;
		}

		/// <summary>
		/// Pauses the workers while the dialog is open. A worker inside a sleep or a blocking call
		/// only sees the pause when that call returns.
		/// </summary>
		public override bool OnFinishCancel()
		{
			bool bQuit = false;
			GenericMsgBox msgBox = null;
			ThreadState = enumThreadState.toPause;
			if (m_bQuitApp == true)
			{
				bQuit = true;
			}
			else
			{
				// In detect amt thread, give user a chance to quit.
				if (UIState == enumUiState.detectingAmt)
				{
					msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, string.Format(Properties.Resources.strQuitDetectAmt, Properties.Resources.strAmtProvisionProductName),
						GenericMsgBox.enumButtonStyle.Return_Quit);
					bool? ret = msgBox.ShowDialog();
					bQuit = (bool)ret;
				}
				else
					if (UIState == enumUiState.initializingNetwork)
					{
						msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, AmtProvisionWrapper.GetWrapper().QuitInfo,
							GenericMsgBox.enumButtonStyle.Return_Quit);
						bool? ret = msgBox.ShowDialog();
						bQuit = (bool)ret;
					}
					else
					{
						msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, AmtProvisionWrapper.GetWrapper().QuitInfo,
							GenericMsgBox.enumButtonStyle.Return_Quit);
						bQuit = (bool)msgBox.ShowDialog();
					}
			}
			// On quit, both workers are told to stop and are joined on the UI thread, which blocks
			// until each one has seen toQuit. The detect thread may install the dumb wrapper
			// during that wait. Declining resumes the workers.
			if (bQuit == true)
			{
				ThreadState = enumThreadState.toQuit;
				if (m_DetectAMTThread != null)
					m_DetectAMTThread.Join();
				if (m_InitNetworkThread != null)
					m_InitNetworkThread.Join();
				AMTProvisionWizard.GetMainWindow().GotoLastPage();
			}
			else
			{
				ThreadState = enumThreadState.toRunning;
			}
			// Returns false on every path; any navigation is done through GotoLastPage above.
			return false;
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
		/// The page reports the fixed name "Page1" regardless of its XAML name.
		/// </summary>
		public override string Name
		{
			get
			{
				return "Page1";
			}
		}

		/// <summary>
		/// The Next button follows the check box, enabled while it is checked and disabled when it
		/// is unchecked.
		/// </summary>
		private void checkBox1_Checked(object sender, RoutedEventArgs e)
		{
			Wizard.NextButton.IsEnabled = true;  
		}

		private void checkBox1_Unchecked(object sender, RoutedEventArgs e)
		{
			Wizard.NextButton.IsEnabled = false;
		}

		/// <summary>
		/// Shows a fixed placeholder text in an OK-only box.
		/// </summary>
		private void m_btnLearnMore_Click(object sender, RoutedEventArgs e)
		{
			GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, "Learn More...",
				GenericMsgBox.enumButtonStyle.OK);
			msgBox.ShowDialog();
		}
	}
}
