/*
 * Runs the provisioning step of the wizard. On first activation it can clear collateral from a USB
 * drive, then starts the wrapper's operation and polls it from a background thread. That thread
 * checks once a second until the operation finishes or two minutes pass, then posts the outcome to
 * the UI thread. UpdateUI stops the progress animation and then does one of three things: advances
 * the wizard, restarts provisioning after a Retry prompt, or marks the run failed and jumps to the
 * last page. m_bInProvisioning blocks Cancel while an attempt is running.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Threading;

namespace AMTProvisionTool
{
	/// <summary>
	/// Interaction logic for AMTProvisionPage9.xaml
	/// </summary>  
	public partial class AMTProvisionPage9 : BasePage
	{
		#region member variable
		private bool                m_bHidden = true;       // 页面是否隐藏
		/// <summary>
		/// Guards the one-time work in OnActive, so a later activation only resets the buttons and
		/// does not clear the USB drive or start provisioning again.
		/// </summary>
		private bool                m_bPageInited = false;  // 是否完成初始化
		private bool                m_bActive;
		/// <summary>
		/// Delegate type used to marshal the monitor thread's result onto the dispatcher thread
		/// through BeginInvoke.
		/// </summary>
		private delegate void       SyncOnUIThread(ProvisionEventType type);
		/// <summary>
		/// Seconds compared against TotalSeconds: 2 * 60 = 120. Because the check follows a
		/// one-second sleep, a timeout is reported after roughly 121 seconds.
		/// </summary>
		private const double	    TIMEOUT = 2 * 60;		// 超时时间为2分钟

		/// <summary>
		/// Replaced by a new thread on each DoProvision call, retries included.
		/// </summary>
		private Thread				m_MonitorProvisionThread = null;
		/// <summary>
		/// True from thread start until a success or give-up path in UpdateUI clears it. Retry
		/// paths leave it set.
		/// </summary>
		private bool				m_bInProvisioning = false;
		#endregion

		#region constructor
		public AMTProvisionPage9()
		{
			InitializeComponent();
		}
		#endregion

		#region override functions
		public override bool OnActive()
		{
			// The buttons are disabled on every activation and stay disabled, because the page
			// moves on only through UpdateUI or the Cancel prompt.
			Wizard.BackButton.IsEnabled = false;
			Wizard.BackButton.Content = Properties.Resources.strBack;
			Wizard.NextButton.IsEnabled = false;
			Wizard.NextButton.Content = Properties.Resources.strProvision;
			Wizard.CancelButton.IsEnabled = false;
			Wizard.CancelButton.Content = Properties.Resources.strCancel;

			if (m_bPageInited)
			{
				return true;
			}

			// 执行初始化操作
			m_bPageInited = true;

			// 更新TextBlock中的内容
			tbInfo.Visibility = System.Windows.Visibility.Visible;
			AmtProvisionWrapper amtObj = AmtProvisionWrapper.GetWrapper();
			tbInfo.Text = string.Format(Properties.Resources.strProvisionPageInfo,
				CommonDef.IntelAmtName,
				Properties.Resources.strAmtProvisionProductName);

			// 清除U盘中的配置文件
			if (!string.IsNullOrEmpty(amtObj.m_params.UsbThumbDriveLetter))
			{
				// Loops until clearing succeeds or the user picks Skip. Skip blanks the drive
				// letter, which is the same condition that bypasses this block.
				while (!amtObj.ClearUsbCollateral())
				{
					string msg = string.Format(Properties.Resources.strClearUsbFail, CommonDef.IntelAmtName);
					GenericMsgBox tmpBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, msg, GenericMsgBox.enumButtonStyle.Retry_Skip);
					bool? result = tmpBox.ShowDialog();
					if (result.Value)
					{
						continue;
					}
					else
					{
						amtObj.m_params.UsbThumbDriveLetter = string.Empty;
						break;
					}
				}				
			}

			// 执行Provision过程
			DoProvision();

			return true;
		}

		/// <summary>
		/// The 0-to-100 animation over 5 seconds repeats forever. It signals activity and does not
		/// measure real progress.
		/// </summary>
		private void ShowProgressInfo(bool show)
		{
			if (show)
			{
				tbProvInfo.Visibility = Visibility.Visible;
				tbProvInfo.Text = string.Format(Properties.Resources.strProvisionProgress, CommonDef.IntelAmtName);

				progressBar1.Value = 0;
				progressBar1.Visibility = Visibility.Visible;
				Duration duration = new Duration(TimeSpan.FromSeconds(5));
				DoubleAnimation doubleanimation = new DoubleAnimation(0, 100, duration);
				doubleanimation.RepeatBehavior = RepeatBehavior.Forever;
				progressBar1.BeginAnimation(ProgressBar.ValueProperty, doubleanimation);
			}
			else
			{
				progressBar1.Value = 0;
				tbProvInfo.Text = string.Empty;
				progressBar1.Visibility = System.Windows.Visibility.Hidden;
				tbProvInfo.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		/// <summary>
		/// If StartOperation fails, no monitor thread starts, m_bInProvisioning is left as it was,
		/// and the wizard jumps to the last page.
		/// </summary>
		private void DoProvision()
		{
			// 执行设备Activate操作
			AmtProvisionWrapper amtObj = AmtProvisionWrapper.GetWrapper();
			if (!amtObj.StartOperation())
			{
				// 显示报错信息
				Wizard.ShowErrorMessageBox(amtObj.LastErrorMessage);

				// 退回到AMTProvisionLastPage
				Wizard.GotoLastPage();
				return;
			}

			// 禁用按钮
			Wizard.NextButton.IsEnabled = false;
			Wizard.CancelButton.IsEnabled = false;
			Wizard.BackButton.IsEnabled = false;

			// 显示进度条
			ShowProgressInfo(true);

			// 启动监控线程
			m_MonitorProvisionThread = new Thread(MonitorProvisionThreadProc);
			m_MonitorProvisionThread.Start();
			m_bInProvisioning = true;
		}

		private void MonitorProvisionThreadProc()
		{
			AmtProvisionWrapper amtObj = AmtProvisionWrapper.GetWrapper();
			// UpdateUI is not called directly because it touches controls. It is posted through
			// the dispatcher at the end of this method.
			SyncOnUIThread updateFunc = new SyncOnUIThread(this.UpdateUI);
			DateTime startTime = DateTime.Now;
			ProvisionEventType eType = ProvisionEventType.finished;
			do
			{
				// The sleep comes before the first check, so even an operation that is already
				// finished is reported about one second later.
				Thread.Sleep(1000);
				if (amtObj.OperationFinished)
				{
					eType = ProvisionEventType.finished;
					break;
				}

				TimeSpan ts = DateTime.Now - startTime;
				if (ts.TotalSeconds > TIMEOUT)
				{
					eType = ProvisionEventType.timeout;
					break;
				}
			} while (true);

			// 同步到UI线程刷新界面
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, updateFunc, eType);
		}

		private void UpdateUI(ProvisionEventType type)
		{
			string msg = string.Empty;
			AmtProvisionWrapper amtObj = AmtProvisionWrapper.GetWrapper();
			// Reset to 0 so a plain retry starts without delay. The timeout and NIC paths set it
			// to 10 before calling DoProvision again.
			amtObj.m_params.DelayedSeconds = 0;

			// 停止进度条
			ShowProgressInfo(false);

			switch (type)
			{
				// 超时或网络断开操作
				case ProvisionEventType.timeout:
				// A timeout leaves the operation running, so StopOperation is called before the
				// user is asked to retry.
				case ProvisionEventType.nicBroken:
					{
						// 停止监控
						amtObj.StopOperation();

						// 确认用户操作
						if (type == ProvisionEventType.nicBroken)
						{
							msg = string.Format(Properties.Resources.strAmtNicDisconnectedInProvision, CommonDef.IntelAmtName);
						}
						else
						{
							msg = string.Format(Properties.Resources.strTimeoutInProvision, CommonDef.IntelAmtName);
						}
						GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, msg, GenericMsgBox.enumButtonStyle.Retry_Cancel);
						bool? bResult = msgBox.ShowDialog();
						if (bResult.Value)
						{
							// 延迟10秒
							amtObj.m_params.DelayedSeconds = 10;

							// 重新启动Provision
							DoProvision();
							return;
						}
						else
						{
							// 退出Provision过程
							m_bInProvisioning = false;
							// OpOk and GeneralProvision are both set false, recording the failure
							// before the jump to the last page.
							amtObj.OpOk = false;
							amtObj.m_params.GeneralProvision = false;
							Wizard.GotoLastPage();
						}
					}
					break;

				// 正常结束
				case ProvisionEventType.finished:
					{
						// After a normal finish, TaskError decides the outcome: none advances the
						// wizard, a NIC disconnect gets a delayed retry prompt, and any other
						// error shows the wrapper's message.
						if (amtObj.TaskError == enumTaskError.none)
						{
							// 成功完成激活，跳转到Last页面
							m_bInProvisioning = false;
							Wizard.MoveNextPage();
						}
						else if ( amtObj.TaskError == enumTaskError.amtNicDisconnectedErr)
						{
							// 确认网络连接是否中断
							msg = string.Format(Properties.Resources.strAmtNicDisconnectedInProvision, CommonDef.IntelAmtName);
							GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, msg, GenericMsgBox.enumButtonStyle.Retry_Cancel);
							bool? bResult = msgBox.ShowDialog();
							if (bResult.Value)
							{
								// 延迟10秒
								amtObj.m_params.DelayedSeconds = 10;

								// 重新启动Provision
								DoProvision();
								return;
							}
							else
							{
								// 退出Provision过程
								m_bInProvisioning = false;
								amtObj.OpOk = false;
								amtObj.m_params.GeneralProvision = false;
								Wizard.GotoLastPage();
							}
						}
						else
						{
							// 显示无法Provision信息
							msg = string.Format(Properties.Resources.strProvisionFail, CommonDef.IntelAmtName);
							// The wrapper's last error text is appended after a blank line.
							msg = msg + "\n\n" + amtObj.LastErrorMessage;

							// 提示用户重试或取消
							GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, msg, GenericMsgBox.enumButtonStyle.Retry_Cancel);							
							bool? result = msgBox.ShowDialog();
							// This retry adds no delay because DelayedSeconds was already reset to
							// 0.
							if (result.Value)
							{
								// 重新启动Provision
								DoProvision();
							}
							else
							{
								// 跳转到LastPage
								m_bInProvisioning = false;
								amtObj.m_params.GeneralProvision = false;
								amtObj.OpOk = false;
								Wizard.GotoLastPage();
							}
						}
					}
					break;
			}
		}

		public override bool OnExecute()
		{
			// Always returns false. The page advances only from UpdateUI through MoveNextPage.
			return false;
		}

		// Cancel回调操作
		public override bool OnFinishCancel()
		{
			// 如果正在执行Provision过程，用户操作无效
			if (m_bInProvisioning)
			{
				// While an attempt runs, Cancel is ignored. Otherwise a Return/Quit prompt decides
				// whether to jump to the last page, and false is returned either way.
				return false;
			}

			// 退出页面，让用户选择确认退出
			GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName,
				AmtProvisionWrapper.GetWrapper().QuitInfo, GenericMsgBox.enumButtonStyle.Return_Quit);
			bool result = msgBox.ShowDialog().Value;
			if (result)
			{
				AMTProvisionWizard wizard = AMTProvisionWizard.GetMainWindow();
				// 跳转到LastPage
				wizard.GotoLastPage();
			}
			return false;
		}
		#endregion

		#region public properties
		public override bool Hidden
		{
			get { return m_bHidden; }
			set { m_bHidden = value; }
		}
		public override string Name
		{
			get { return "Page9"; }
		}
		public override bool Active
		{
			get { return m_bActive; }
			set { m_bActive = value; }
		}
		#endregion

		/// <summary>
		/// Outcomes passed from the monitor thread to UpdateUI. timeout and nicBroken share one
		/// branch that stops the operation and prompts for a retry.
		/// </summary>
		enum ProvisionEventType
		{
			finished = 0,
			timeout,
			nicBroken,
		};
	}
}
