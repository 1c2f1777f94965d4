/*
 * Button, menu and timer handlers for the main view form act on the disk that is currently
 * selected, which is held in m_currentConfig, m_currentDisk and m_currentState. They call
 * GlobalCaller.g_apiCaller for service operations and take their message text from g_language.
 * Most handlers call checkService first. When it returns true, they disable the buttons, stop
 * statusTimer and leave. Otherwise statusTimer keeps polling the mirror state that
 * stopButton_Click later reads. To view a restore point, the snapshot is mounted on the UI thread,
 * and a worker thread then waits for its partitions and opens them in the shell. Rollback passes
 * the system-disk, install-path, conflict and mounted-snapshot checks before it calls rollback and
 * marks restoringFlags for the selected combo index.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DemoUI.DsApiStructure;

namespace DemoUI
{
	public partial class ViewForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// 发出停止同步或者停止回滚活动
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void stopButton_Click(object sender, System.EventArgs e)
		{
			// iResult starts at S_OK, so the switch below shows nothing in three cases: the state
			// is not syncing, rolling back or snapshotting; the rollback warning is cancelled; or
			// no call was made.
			int iResult = DSAPI_CONST.S_OK;
			//判断服务是否启动
			if(checkService())
			{
				// When checkService returns true, the handler ends here. statusTimer is stopped so
				// that it no longer polls the service.
				switchButtonEnable(false);
				statusTimer.Stop();
				return;
			}
			// m_currentState is the last DS_MIRRORSTAT stored by statusTimer_Tick. The branch
			// taken therefore follows the state seen at the last successful poll, not a fresh
			// query.
			if(m_currentState.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_SYNCING)
			{
				//先禁用该按钮,挂起或恢复同步
				this.stopButton.Enabled = false;
				// 挂起或恢复同步活动
				iResult = GlobalCaller.g_apiCaller.cancelSyncMirror(m_currentConfig.diskKey);
			}
			else if(m_currentState.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING)
			{
				// Button2 is the default, so pressing Enter cancels. The rollback is stopped only
				// on an explicit OK.
				if(System.Windows.Forms.DialogResult.OK == MessageBox.Show(this,
					GlobalCaller.g_language.getValue("StopRollBackActivity"),
					GlobalCaller.g_language.getValue("Warning"),
					System.Windows.Forms.MessageBoxButtons.OKCancel,
					System.Windows.Forms.MessageBoxIcon.Warning,
					System.Windows.Forms.MessageBoxDefaultButton.Button2))
				{
					// 先禁用该按钮,停止回滚活动
					this.stopButton.Enabled = false;
					// 停止回滚活动
					iResult = GlobalCaller.g_apiCaller.cancelRollBack(m_currentConfig.diskKey);
					//某个盘停止回滚不能在恢复点视图中显示该磁盘
					if(protectedDiskCombo.SelectedIndex < this.restoringFlags.Length)
					{
						// restoringFlags is indexed by combo position. The length check skips an
						// index past its end, for example SelectedIndex 3 with a three-element
						// array.
						this.restoringFlags[protectedDiskCombo.SelectedIndex] = false;
					}
				}
			}
			else if(m_currentState.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING)
			{
				//先禁用该按钮,停止快照
				this.stopButton.Enabled = false;
				//停止快照
				iResult = GlobalCaller.g_apiCaller.cancelSnapshot(m_currentConfig.diskKey);
			}
			// The result is cast to uint so it can be compared with the unsigned case constants. A
			// negative code is matched by its unsigned bit pattern.
			switch((uint)iResult)
			{
				case DSAPI_CONST.S_OK:
					break;
				// No running task means there was nothing to cancel. It is treated like success,
				// and no warning appears.
				case (uint)ErrorStatus.DSTATUS_NO_RUNNING_TASK:		// 该资源未激活
					break;
				//此处为求快照、同步比、回滚比、退出快照、退出同步、退出回滚失败时输出
				default:
					string szMsg = "";
					// formatErrMsg turns the numeric code into the text shown in the warning box.
					GlobalCaller.g_apiCaller.formatErrMsg(iResult, ref szMsg);
					MessageBox.Show(this, szMsg, GlobalCaller.g_language.getValue("Warning"),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
			}
		}

		/// <summary>
		/// 判断硬盘是否在主窗口下拉列表中
		/// </summary>
		/// <param name="diskKey"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		private bool diskInComboList(DSKEY_DISK diskKey, ref int index)
		{
			//再找下拉列表中对应的反选此硬盘
			for(int i = 0; i < this.configMirrors.Length;i++)
			{
				// A match needs both diskID and nPartitionNo. An entry for the whole disk
				// (partition 0) therefore does not match a partition on that disk.
				if((diskKey.diskID == configMirrors[i].diskKey.diskID) && 
					(diskKey.nPartitionNo == configMirrors[i].diskKey.nPartitionNo))
				{
					// The first matching entry wins. On a false return, index is not written, so
					// the caller's value stays as it was.
					index = i;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 保护磁盘信息触发的事件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void protectedButton_Click(object sender, System.EventArgs e)
		{
			// An exception from the dialog or from the API calls is shown as a warning. In that
			// case the handler ends without restarting statusTimer.
			try
			{
				//只要点击过保护磁盘，m_selectedSnapShot都被重设为空
				this.m_selectedSnapShot = new DS_SNAPSHOT();
				//停掉计时器
				this.statusTimer.Stop();
				// 显示保护磁盘对话框
				protectdisk diskDlg = new protectdisk(Application.StartupPath, this.allMirrorServerName);
				// ShowDialog blocks until the dialog closes. Only then is ClickCancel read.
				diskDlg.ShowDialog();
				//如果没有点击取消,则点击OK
				if(!diskDlg.ClickCancel)
				{
					// 重新初始化主窗口
					setupMainForm();
					//判断下拉列表是否为空
					if(protectedDiskCombo.Items.Count != 0)
					{
						// index is used only after diskInComboList returns true and has
						// overwritten it.
						int index = 0;
						
						//如果下拉列表中有这个盘
						if(this.diskInComboList(diskDlg.getProtectDiskKey(),ref index))
						{
							// The combo selection, m_currentConfig, m_currentDisk and
							// selectedDiskIndex are all set from the same index. The code relies
							// on configMirrors, protectedDisks and the combo items sharing one
							// order.
							switchButtonEnable(true);
							protectedDiskCombo.SelectedIndex = index;
							m_currentConfig = configMirrors[index];
							m_currentDisk = protectedDisks[index];
							selectedDiskIndex = index;
							//在保护磁盘的时候检测是否是系统盘（PXE模式点击“确定”或者Local模式能判断出系统盘），并且是否是AGENT模式
							if(remoteProp.isRemoteBoot == 0)
							{
								// Outside remote boot, protecting the system partition or the
								// whole system disk (partition 0) makes createPXEconfigFile record
								// the mirror's diskID under SystemMirrorID in the startup folder.
								DSKEY_DISK diskKey = diskDlg.getProtectDiskKey();
								if((diskKey.diskID == m_systemInfo.systemDiskId && diskKey.nPartitionNo == m_systemInfo.systemPartition) 
									|| (diskKey.diskID == m_systemInfo.systemDiskId && diskKey.nPartitionNo == 0 ))
								{
									GlobalCaller.g_config.createPXEconfigFile(m_currentConfig.mirrorKey.diskID, System.Windows.Forms.Application.StartupPath, "SystemMirrorID");
								}
							}

							//初始化最新的备份点
							this.latestSnapShot = new DS_SNAPSHOT();
							// 根据系统镜像的快照来确定是否挂载了系统盘
							getLatestSnapshot();
						}

						// When the new disk is not found in the combo list, m_currentConfig still
						// refers to the previously selected disk, and the status query below uses
						// it.
						DS_MIRRORSTAT ms = new DS_MIRRORSTAT();
						int fResult = GlobalCaller.g_apiCaller.getMirrorStat(m_currentConfig.diskKey, ref ms);
						// This early return skips the shared cleanup at the end, so the dialog is
						// disposed and the timer restarted here.
						if(fResult != DSAPI_CONST.S_OK)
						{
							string szMsg = "";
							GlobalCaller.g_apiCaller.formatErrMsg(fResult, ref szMsg);
							MessageBox.Show(this, szMsg, GlobalCaller.g_language.getValue("Warning"),
								MessageBoxButtons.OK, MessageBoxIcon.Warning);
							diskDlg.Dispose();
							this.statusTimer.Start();
							return;
						}
						// 显示状态信息到状态窗口
						statusButton_Click(sender, e);
						// statusButton_Click switches to the status view first. updateStatusView
						// then fills it with the ms fetched above rather than waiting for the next
						// timer tick.
						updateStatusView(ms, m_currentDisk);
					}
					//下拉列表为空
					else
					{
						// With no protected disks left, most buttons are disabled, but the protect
						// actions and takeXrayMenu stay enabled so a disk can still be added.
						this.switchButtonEnable(false);
						this.takeXrayMenu.Enabled = true;
						this.protectDiskMenu.Enabled = true;
						this.protectedButton.Enabled = true;
						// This return skips restarting statusTimer, so polling stays off while no
						// disk is protected.
						diskDlg.Dispose();
						return;
					}
				}
				// Reached after Cancel or after a successful status refresh. Both paths dispose
				// the dialog and restart the timer.
				diskDlg.Dispose();
				// 启动定时器
				this.statusTimer.Start();
			}
			catch(Exception ex)
			{
				// ex.Message is shown as it stands, with the localized Warning title.
				MessageBox.Show(this, ex.Message, GlobalCaller.g_language.getValue("Warning"),
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// 应用修改之后的镜像规则
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void applyButton_Click(object sender, System.EventArgs e)
		{
			// Choosing No leaves the edited schedule in the controls and sends nothing to the
			// service.
			if(System.Windows.Forms.DialogResult.Yes == MessageBox.Show(this,
				GlobalCaller.g_language.getValue("ReSchedule"),
				GlobalCaller.g_language.getValue("BackSchedule"),
				System.Windows.Forms.MessageBoxButtons.YesNo))
			{
				// The edited schedule is written into m_currentConfig before the service check. If
				// the service check fails, the local copy already differs from what the service
				// holds.
				resetSchedule(ref this.m_currentConfig);
				if(checkService())
				{
					switchButtonEnable(false);
					statusTimer.Stop();
					return;
				}
				// 修改镜像规则
				int iResult = GlobalCaller.g_apiCaller.changeMirrorConfig(ref this.m_currentConfig);
				// On failure, m_currentConfig keeps the edited schedule, and the list below is not
				// re-read.
				if(iResult != DSAPI_CONST.S_OK)
				{
					string szMsg = "";
					GlobalCaller.g_apiCaller.formatErrMsg(iResult, ref szMsg);
					MessageBox.Show(this, szMsg, GlobalCaller.g_language.getValue("Warning"),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);

					return;
				}
				// The success notice comes before the configurations are re-read.
				MessageBox.Show(this, GlobalCaller.g_language.getValue("ChangeScheduleText"),
					GlobalCaller.g_language.getValue("ScheduleButton"),
					MessageBoxButtons.OK);

				// 重新获取镜像规则
				DSKEY_DISK diskKey = new DSKEY_DISK();
				// An empty DSKEY_DISK goes with the DS_MFILTER_ALLDISKS filter to ask for the
				// configurations of all disks.
				DS_MIRCONFIGLIST configList =new DS_MIRCONFIGLIST();
				if(checkService())
				{
					switchButtonEnable(false);
					statusTimer.Stop();
					return;
				}
				int fResult = GlobalCaller.g_apiCaller.GetMirConfigsInfo(DS_ENUM_CONFIGSFILTER.DS_MFILTER_ALLDISKS,
					ref diskKey, ref configList);
				if(fResult != DSAPI_CONST.S_OK)
				{
					string szMsg = "";
					GlobalCaller.g_apiCaller.formatErrMsg(fResult, ref szMsg);
					MessageBox.Show(this, szMsg, GlobalCaller.g_language.getValue("Warning"),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				// Only configMirrors is replaced. m_currentConfig, protectedDisks and the combo
				// items are not rebuilt here.
				this.configMirrors = getMirrorConfigs(configList);
				// The native list is freed after getMirrorConfigs has copied its entries into
				// managed structures.
				GlobalCaller.g_apiCaller.freeMirConfigList(configList, (uint)DS_HEAP_FLAGS.DS_HEAP_FLAG_ALL);
			}
		}

		/// <summary>
		/// 管理员模式查看恢复点
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void viewBackupButton_Click(object sender, System.EventArgs e)
		{
			//未选择恢复点
			if(backupsList.SelectedItems.Count == 0)
			{
				// With nothing selected, the handler only shows a prompt. The selection state and
				// buttons are left unchanged.
				MessageBox.Show(this, GlobalCaller.g_language.getValue("SelectViewbackup"),
					GlobalCaller.g_language.getValue("ViewBackUPTitle"), MessageBoxButtons.OK);
				return;
			}
			// hasSelectedSnapshot decides whether m_selectedSnapShot refers to an existing
			// snapshot. If not, NotFoundBackup is shown.
			if(hasSelectedSnapshot())
			{
				string strMsg = GlobalCaller.g_language.getValue("ViewDlgLabel1");  
				strMsg += "\n\n" + GlobalCaller.g_language.getValue("ViewDlgLabel2");
				strMsg += "\n\n" + GlobalCaller.g_language.getValue("ViewDlgLabel3");
				MessageBox.Show(this, strMsg,
						GlobalCaller.g_language.getValue("ViewBackUPTitle"), MessageBoxButtons.OK,
						MessageBoxIcon.Information);
				if(checkService())
				{
					switchButtonEnable(false);
					statusTimer.Stop();
					return;
				}
				// The wait cursor covers the blocking mountSnapshot call. It is reset on both the
				// failure path and the success path.
				Cursor = Cursors.WaitCursor;
				// 挂接快照
				int iResult = GlobalCaller.g_apiCaller.mountSnapshot(ref m_selectedSnapShot.snapshotKey);
				if(iResult != DSAPI_CONST.S_OK)
				{
					Cursor = Cursors.Default;
					string szMsg = "";
					GlobalCaller.g_apiCaller.formatErrMsg(iResult, ref szMsg);
					MessageBox.Show(this, szMsg, GlobalCaller.g_language.getValue("Warning"),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				// 开一个线程来查看时间点
				DSKEY_SNAPSHOT viewKey = m_selectedSnapShot.snapshotKey;
				// The key is copied into viewKey so that the worker uses it as it was here.
				// m_selectedSnapShot is reset at the end of this handler, right after the thread
				// starts.
				Thread viewThread = new Thread(delegate() { this.exploreBackupView(viewKey); });
				viewThread.Start();
				// The cursor is restored at once, although the worker may keep retrying for about
				// a minute.
				this.Cursor = Cursors.Default;
			}
			else
			{
				MessageBox.Show(this, GlobalCaller.g_language.getValue("NotFoundBackup"),
					GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK,
					MessageBoxIcon.Warning);
			}
			// 更新恢复点信息
			updateRestoreView();
			// Whether or not a snapshot was found, the restore view is refreshed and the three
			// snapshot buttons are disabled. The selection is also cleared, so the next action
			// needs a new choice. The early returns above skip this.
			this.viewBackupButton.Enabled = false;
			this.closeViewButton.Enabled = false;
			this.restoreDiskButton.Enabled = false;
			this.m_selectedSnapShot = new DS_SNAPSHOT();
		}

		/// <summary>
		/// 根据显示框中的脏数据字节数和当前的速度计算剩余时间
		/// </summary>
		/// <returns>剩余的分钟</returns>
		private string calculateLeftTime(double currentSpeed, uint dirtyData)
		{
			// currentSpeed is multiplied by 1024 and truncated to uint. Any speed below 1/1024
			// becomes 0, and the method returns null instead of dividing by zero, so callers must
			// handle null.
			string leftTime = null;
			//将速度转换成整数
			uint byteSpeed = (uint)(currentSpeed * 1024);
			//速度为零的情况下
			if(byteSpeed == 0)
			{
				leftTime = null;
				return leftTime;
			}
			//速度不为零的情况下
			else
			{
				StringBuilder builder = new StringBuilder();
				//总共计算出的有多少秒
				uint totalSeconds = dirtyData / byteSpeed;
				// Example: dirtyData 10,000,000 and currentSpeed 2.5 give byteSpeed 2560 and
				// totalSeconds 3906. That makes hours 1, minutes 5 and seconds 6.
				uint hours = totalSeconds / 3600;
				uint minutes = totalSeconds % 3600 / 60;
				uint seconds = totalSeconds % 3600 % 60;
				if(hours > 0)
				{
					// From one hour up, only whole hours are shown, and more than 30 minutes
					// rounds up. So 1h31m shows 2, while 1h30m shows 1.
					if(minutes > 30)
					{
						hours ++;
					}
					builder.Append(hours.ToString()).Append(GlobalCaller.g_language.getValue("HoursLeft"));
				}
				else if(minutes > 0)
				{
					builder.Append(minutes.ToString()).Append(GlobalCaller.g_language.getValue("MinutesLeft"));
				}
				else
				{
					// Below one minute, only seconds are shown. When dirtyData is smaller than
					// byteSpeed this is 0.
					builder.Append(seconds.ToString()).Append(GlobalCaller.g_language.getValue("SecondLeft"));
				}
				leftTime = builder.ToString();
				return leftTime;
			}
		}

		/// <summary>
		/// 统计所有策略下仍被挂接的快照数目
		/// </summary>
		/// <returns>被挂接的快照数目</returns>
		private int detectAllpolicyMountSnapshot()
		{
			// Every config in configMirrors is queried, and each snapshot whose timeview is
			// non-zero counts as mounted.
			int mountedCount = 0;
			bool hasRemoteBootSnapshot = false;
			if(this.configMirrors != null)
			{
				foreach(DS_MIRRORCONFIG config in this.configMirrors)
				{
					DS_SNAPSHOTLIST snapshotList = new DS_SNAPSHOTLIST();
					int iResult = GlobalCaller.g_apiCaller.getSnapshotsInfo(DS_ENUM_SNAPSHOTSFILER.DS_SFILTER_DISK, config.diskKey, ref snapshotList);
					// On failure the message is formatted but not shown, and that config adds
					// nothing to the count.
					if(iResult != DSAPI_CONST.S_OK)
					{
						string szMsg = "";
						GlobalCaller.g_apiCaller.formatErrMsg(iResult, ref szMsg);
					}
					else
					{
						// The native list is read element by element: PtrToStructure copies each
						// entry out before the pointer is advanced.
						IntPtr pSnapshot = snapshotList.list;
						DS_SNAPSHOT[] snapshots = new DS_SNAPSHOT[snapshotList.nCount];
						for(int i = 0; i < snapshotList.nCount; i++)
						{
							snapshots[i] = (DS_SNAPSHOT)Marshal.PtrToStructure(pSnapshot, typeof(DS_SNAPSHOT));
							//该快照已挂接
							if(snapshots[i].timeview != IntPtr.Zero)
							{
								// Any mounted snapshot for which checkRemoteBootSnapshot returns
								// true sets hasRemoteBootSnapshot.
								if(checkRemoteBootSnapshot(config.mirrorKey, i, snapshotList.nCount))
								{
									hasRemoteBootSnapshot = true;
								}
								mountedCount++;
							}
							// The pointer advances by the managed size of one DS_SNAPSHOT on each
							// pass, so that size must match the native element stride.
							pSnapshot = new IntPtr((pSnapshot.ToInt64() + Marshal.SizeOf(snapshots[i])));
						}
						// The list is freed only after all of its entries have been copied out.
						freeSnapshotList(snapshotList);
					}
				}
			}
			//仅有的一个挂接快照属于远程启动时不计入
			if(mountedCount == 1)
			{
				// The exception applies only when the total is exactly one. A single mounted
				// remote-boot snapshot counts as 0. Two mounted snapshots, one of them remote
				// boot, still count as 2.
				if(hasRemoteBootSnapshot)
				{
					mountedCount = 0;
				}
			}
			return mountedCount;
		}

		/// <summary>
		/// 本地查看具体的恢复点的数据
		/// </summary>
		private void exploreBackupView(DSKEY_SNAPSHOT snapshotkey)
		{
			//循环1分钟知道挂接成功，否则超时退出
			bool result = false;
			//程序启动时间
			long startTime = Environment.TickCount;
			//当前系统时间
			long currentTime = Environment.TickCount;
			// This runs on the worker thread started by viewBackupButton_Click, with a copy of the
			// snapshot key.
			DS_DISKLIST diskList = new DS_DISKLIST();
			string strOutputMsg = "";
			// The loop ends in one of three ways. S_OK succeeds. Partition-not-found or
			// disk-not-found retries every 3 seconds until more than 60 seconds have passed. Any
			// other code stops with its message.
			while(true)
			{
				// 获得快照中的分区数目以及分区盘符
				int iResult = GlobalCaller.g_apiCaller.getTimeViewDisk(ref snapshotkey, ref diskList);
				if(iResult == DSAPI_CONST.S_OK)
				{
					result = true;
					break;
				}
				else if((iResult == ErrorStatus.DSRET_PARTITION_NOT_FOUND) || (iResult == ErrorStatus.DSRET_DISK_NOT_FOUND))
				{
					result = true;
					// Elapsed time is in whole seconds, and it is checked before each sleep. With
					// 3-second sleeps, the last attempt comes at about 63 seconds.
					currentTime = Environment.TickCount;
					//循环1分钟，如果仍不成功退出循环
					if((currentTime - startTime)/1000 > 60)
					{
						result = false;
						strOutputMsg = GlobalCaller.g_language.getValue("ViewBackTimeOut");
						break;
					}
					System.Threading.Thread.Sleep(3 * 1000);
				}
				else
				{
					// For other errors result stays false, and strOutputMsg is shown by the
					// BeginInvoke below.
					GlobalCaller.g_apiCaller.formatErrMsg(iResult, ref strOutputMsg);
					currentTime = Environment.TickCount;
					break;
				}
			}
			// This runs on its own thread: the message and the refresh below are left to the UI
			// thread.
			if(!result)
			{
				// BeginInvoke posts the message box to the UI thread, and the worker returns
				// without waiting for it.
				BeginInvoke(new MethodInvoker(delegate
				{
					MessageBox.Show(this, strOutputMsg, GlobalCaller.g_language.getValue("Warning"),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}));
				return;
			}

			// The disk list is walked in the same way as the snapshot list, one managed DS_DISK
			// size per step.
			IntPtr pDiskInfo = diskList.list;

			DS_DISK[] disks = new DS_DISK[diskList.nCount];
			bool hasNoDriveLetter = false;
			bool isSuccess = false;
			for(int i = 0; i < diskList.nCount; i++)
			{
				disks[i] = (DS_DISK)Marshal.PtrToStructure(pDiskInfo, typeof(DS_DISK));
				// Only partition entries (nPartitionNo not 0) with a non-empty drives string are
				// opened. Whole-disk entries are skipped.
				if(disks[i].diskKey.nPartitionNo != 0 && disks[i].diskSpec.drives != null && disks[i].diskSpec.drives != "")
				{
					// 启动一个磁盘资源管理器来显示快照资源
					DsApiWrapper.ShellExecute(IntPtr.Zero, "open", disks[i].diskSpec.drives, null, null, 1);
					// isSuccess is set after the ShellExecute call, whatever that call returns.
					isSuccess = true;
				}
				//该分区类型为EISA分区，未分配盘符
				else if(disks[i].diskSpec.drives == "")
				{
					// An empty drives string marks a partition without a letter. A null drives
					// string falls into neither branch.
					hasNoDriveLetter = true;
				}
				pDiskInfo = new IntPtr((pDiskInfo.ToInt64() + Marshal.SizeOf(disks[i]))); 
			}
			//当有EISA类型分区时进行提示,注意打开资源管理器成功时不再弹出
			if(hasNoDriveLetter && !isSuccess)
			{
				//分区类型不能打开,卸载快照
				int iResult = GlobalCaller.g_apiCaller.unmountSnapshot(snapshotkey);
				// The snapshot is unmounted only when nothing could be opened and at least one
				// partition had no letter.
				if(iResult != DSAPI_CONST.S_OK)
				{
					//返回快照未挂接成功的提示
					GlobalCaller.g_apiCaller.formatErrMsg(iResult, ref strOutputMsg);
					// On unmount failure the text is formatted but not shown, and the worker ends.
					return;
				}
				//在EISA的类型（或win9X）上显示快照不能被挂接到资源管理器上
				BeginInvoke(new MethodInvoker(delegate
				{
					MessageBox.Show(this ,GlobalCaller.g_language.getValue("ViewBackForEISA"),
						GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
					// The restore view is refreshed on the UI thread after the message box closes.
					updateRestoreView();
				}));
			}
		}
		
		/// <summary>
		/// 管理员模式关闭备份点
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void closeViewButton_Click(object sender, System.EventArgs e)
		{
			//未选择恢复点
			if(backupsList.SelectedItems.Count == 0)
			{
				MessageBox.Show(this, GlobalCaller.g_language.getValue("SelectCloseBackup"),
					GlobalCaller.g_language.getValue("SelectCloseBackupTitle"), MessageBoxButtons.OK);
				return;
			}
			// The wait cursor is set before the service check, and each early return below resets
			// it.
			Cursor = Cursors.WaitCursor;
			if(hasSelectedSnapshot())
			{
				if(checkService())
				{
					Cursor = Cursors.Default;
					switchButtonEnable(false);
					statusTimer.Stop();
					return;
				}
				// 关闭快照查看
				int iResult = GlobalCaller.g_apiCaller.unmountSnapshot(m_selectedSnapShot.snapshotKey);
				// If unmount fails, the handler returns early, leaving the selection and buttons
				// as they were.
				if(iResult != DSAPI_CONST.S_OK)
				{
					Cursor = Cursors.Default;
					string szMsg = "";
					GlobalCaller.g_apiCaller.formatErrMsg(iResult, ref szMsg);
					MessageBox.Show(this, szMsg, GlobalCaller.g_language.getValue("Warning"),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
			}
			else
			{
				MessageBox.Show(this, GlobalCaller.g_language.getValue("NotFoundBackup"),
					GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK,
					MessageBoxIcon.Warning);
			}
			// 更新恢复点信息
			updateRestoreView();
			// This reset mirrors the one in viewBackupButton_Click, so both handlers leave the
			// snapshot buttons disabled and the selection empty.
			Cursor = Cursors.Default;
			this.viewBackupButton.Enabled = false;
			this.closeViewButton.Enabled = false;
			this.restoreDiskButton.Enabled = false;
			this.m_selectedSnapShot = new DS_SNAPSHOT();
		}

		/// <summary>
		/// 回滚之前检测回滚后要覆盖的甬道
		/// </summary>
		/// <returns></returns>
		private bool getRollBackConfliction()
		{
			//判断是否是整盘的回滚
			if(this.m_currentConfig.diskKey.nPartitionNo != 0)
			{
				// Only a single partition (nPartitionNo not 0) is checked for conflicts. A
				// whole-disk rollback skips this and returns true.
				DS_CONFLICTPARTITION_LIST confliction = new DS_CONFLICTPARTITION_LIST();
				int iResult = GlobalCaller.g_apiCaller.checkConflictDisk(this.m_currentConfig.diskKey, ref confliction);
				if(iResult != DSAPI_CONST.S_OK)
				{
					string szMsg = "";
					GlobalCaller.g_apiCaller.formatErrMsg(iResult, ref szMsg);
					MessageBox.Show(this, szMsg, GlobalCaller.g_language.getValue("Warning"),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
				// With no conflicts, control falls through to return true.
				if(confliction.nCount > 0)
				{
					RestoreConfliction conflictionDlg = new RestoreConfliction();
					IntPtr pconfliction = confliction.list;
					DS_CONFLICTPARTITION[] conflictions = new DS_CONFLICTPARTITION[confliction.nCount];
					for(int i=0;i<confliction.nCount;i++)
					{
						conflictions[i] = (DS_CONFLICTPARTITION)Marshal.PtrToStructure(pconfliction, typeof(DS_CONFLICTPARTITION));
						// Each conflicting partition is listed in the dialog as "Disk n Partition
						// m".
						conflictionDlg.setConflictBox("Disk " + conflictions[i].diskNo + 
								" Partition " + conflictions[i].diskKey.nPartitionNo);
						pconfliction = new IntPtr((pconfliction.ToInt64() + Marshal.SizeOf(conflictions[i]))); 
					}
					conflictionDlg.ShowDialog();
					// The rollback goes ahead only if the user clicked OK in the conflict dialog.
					return conflictionDlg.ClickOK;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Returns true when the current config is the install partition or the whole install disk.
		/// Example with install disk 1, partition 2: key (1,2) is true, (1,0) is true, (1,3) is
		/// false.
		/// </summary>
		private bool checkRestoreInstallPath()
		{
			if((this.m_systemInfo.installDiskId == this.m_currentConfig.diskKey.diskID) 
				&& (this.m_systemInfo.installPartition == this.m_currentConfig.diskKey.nPartitionNo))
			{
				return true;
			}
			else if((this.m_systemInfo.installDiskId == this.m_currentConfig.diskKey.diskID)
				&& (this.m_currentConfig.diskKey.nPartitionNo == 0))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns true only when isRemoteBoot is 1 and bootDiskId equals the diskID of the
		/// config's mirrorKey, not its diskKey.
		/// </summary>
		private bool isSystemPolicyPXEMode(DS_MIRRORCONFIG config)
		{
			if(this.remoteProp.isRemoteBoot == 1)
			{
				if(this.remoteProp.bootDiskId == config.mirrorKey.diskID)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// 回滚到恢复点
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void restoreDiskButton_Click(object sender, System.EventArgs e)
		{
			// 必须确定回滚目标.检验镜像，将拖到快照
			if(backupsList.SelectedItems.Count == 0)
			{
				MessageBox.Show(this, GlobalCaller.g_language.getValue("Restore"),
					GlobalCaller.g_language.getValue("RestoreInfoTitle"), MessageBoxButtons.OK);
				return;
			}
			if(hasSelectedSnapshot())
			{
				// 更新PXE客户端存储的MirrorID信息（bootconfig文件中）
				if(isSystemPolicyPXEMode(this.m_currentConfig))
				{
					// In PXE mode the rollback is handed to RestoreForm. The method returns before
					// the reset at the end, so m_selectedSnapShot and the button states stay as
					// they are.
					RestoreForm restoreForm = new RestoreForm();
					restoreForm.DiskKey = this.m_currentConfig.diskKey;
					restoreForm.RollbackSnapshot = this.m_selectedSnapShot;
					restoreForm.ShowDialog();
					restoreForm.Dispose();
					backupsList.SelectedItems.Clear();
					return;
				}
				// Blocking is checked in this order: system partition or whole system disk, then
				// install path, then partition conflicts. The first blocking case shows a message
				// and no rollback happens.
				if((this.m_currentConfig.diskKey.diskID == this.m_systemInfo.systemDiskId
					&& this.m_currentConfig.diskKey.nPartitionNo == this.m_systemInfo.systemPartition)
					|| (this.m_currentConfig.diskKey.diskID == this.m_systemInfo.systemDiskId
					&& this.m_currentConfig.diskKey.nPartitionNo == 0))
				{
					MessageBox.Show(this, GlobalCaller.g_language.getValue("RestoreSystemDisk"),
						GlobalCaller.g_language.getValue("RestoreInfoTitle"), MessageBoxButtons.OK);
				}
				else if(checkRestoreInstallPath())
				{
					MessageBox.Show(this, GlobalCaller.g_language.getValue("WELRORELInstallRollBack"),
						GlobalCaller.g_language.getValue("RestoreInfoTitle"), MessageBoxButtons.OK);
				}
				else if(getRollBackConfliction())
				{
					string detailMsg = GlobalCaller.g_language.getValue("RestoreDlgLabel1");
					detailMsg += "\n\n" + GlobalCaller.g_language.getValue("RestoreDlgLabel2");
					detailMsg += "\n\n" + GlobalCaller.g_language.getValue("RestoreDlgLabel3");
					detailMsg += "\n\n" + GlobalCaller.g_language.getValue("RestoreDlgLabel4");
					detailMsg += "\n\n\n" + GlobalCaller.g_language.getValue("RestoreDlgLabel5");
					//如果点击Yes
					if(System.Windows.Forms.DialogResult.Yes == MessageBox.Show(this,
						detailMsg,
						GlobalCaller.g_language.getValue("RestoreInfoTitle"),
						System.Windows.Forms.MessageBoxButtons.YesNo,
						System.Windows.Forms.MessageBoxIcon.Warning))
					{
						// 禁用状态按钮和镜像规则按钮，因为恢复点挂载在快照上
						this.scheduleButton.Enabled = false;
						// Both buttons are disabled before the service check. If checkService
						// returns true, they stay disabled along with the rest.
						this.statusButton.Enabled = false;
						if(checkService())
						{
							switchButtonEnable(false);
							statusTimer.Stop();
							return;
						}
						//探测是否有删除的快照	
						int detectResult = detectAllpolicyMountSnapshot();
						//如果有策略已经没有恢复点但是该快照没有被卸载
						if(detectResult > 0)
						{
							string deleteString = GlobalCaller.g_language.getValue("UnMountSnapshot");
							deleteString = deleteString.Replace("\\n", "\n");
							//询问是否要回滚	
							if(System.Windows.Forms.DialogResult.Yes == MessageBox.Show(this,
								deleteString,
								GlobalCaller.g_language.getValue("Warning"),
								System.Windows.Forms.MessageBoxButtons.YesNo,
								System.Windows.Forms.MessageBoxIcon.Warning))
							{
								//卸载被删除的快照
								deleteAllMountedSnapshot(detectResult);
								// 进行回滚
								int iResult = GlobalCaller.g_apiCaller.rollback(m_selectedSnapShot.snapshotKey);
								if(iResult != DSAPI_CONST.S_OK)
								{
									string szMsg = "";
									GlobalCaller.g_apiCaller.formatErrMsg(iResult, ref szMsg);
									MessageBox.Show(this, szMsg, GlobalCaller.g_language.getValue("Warning"),
										MessageBoxButtons.OK, MessageBoxIcon.Warning);
									// On failure the schedule and status buttons are enabled
									// again; the restore point stays selected.
									this.scheduleButton.Enabled = true;
									this.statusButton.Enabled = true;
									return;
								}
								// 更新恢复点视图
								updateRestoreView();
								// 显示状态信息到状态窗口
								statusButton_Click(sender, e);
								if(protectedDiskCombo.SelectedIndex < this.restoringFlags.Length)
								{
									// Marking the combo index as restoring lets statusTimer_Tick
									// find a restoring policy and call checkRestorePolicy.
									this.restoringFlags[protectedDiskCombo.SelectedIndex] = true;
								}
							}
							//重新启动统计信息
							this.scheduleButton.Enabled = true;
							this.statusButton.Enabled = true;
						}
						else
						{
							// 进行回滚
							int iResult = GlobalCaller.g_apiCaller.rollback(m_selectedSnapShot.snapshotKey);
							if(iResult != DSAPI_CONST.S_OK)
							{
								string szMsg = "";
								GlobalCaller.g_apiCaller.formatErrMsg(iResult, ref szMsg);
								MessageBox.Show(this, szMsg, GlobalCaller.g_language.getValue("Warning"),
									MessageBoxButtons.OK, MessageBoxIcon.Warning);
								this.scheduleButton.Enabled = true;
								this.statusButton.Enabled = true;
								return;
							}
							// 更新恢复点视图
							updateRestoreView();
							// 重新启动统计信息
							this.scheduleButton.Enabled = true;
							// On success the buttons are re-enabled before the status view is
							// shown.
							this.statusButton.Enabled = true;
							// 显示状态信息到状态窗口
							statusButton_Click(sender, e);
							if(protectedDiskCombo.SelectedIndex < this.restoringFlags.Length)
							{
								this.restoringFlags[protectedDiskCombo.SelectedIndex] = true;
							}
						}
					}
				}
			}
			else
			{
				// NotFoundBackup means the selected point no longer exists, so the restore view is
				// re-read.
				MessageBox.Show(this, GlobalCaller.g_language.getValue("NotFoundBackup"),
					GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK,
					MessageBoxIcon.Warning);
				// 或者恢复点信息
				updateRestoreView();
			}
			// Every path that does not return early clears the selection and the three snapshot
			// buttons here.
			this.viewBackupButton.Enabled = false;
			this.closeViewButton.Enabled = false;
			this.restoreDiskButton.Enabled = false;
			this.backupsList.SelectedItems.Clear();
			this.m_selectedSnapShot = new DS_SNAPSHOT();
		}


		/// <summary>
		/// 设置回复操作密码的按钮时间处理函数 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void recoveryPasswordButton_Click(object sender, System.EventArgs e)
		{
			this.backupsList.SelectedItems.Clear();
			// The dialog is given the text of serverNameLabel. The list selection is cleared
			// first.
			RecoveryCDPassword aDlg = new RecoveryCDPassword(this.serverNameLabel.Text);
			aDlg.ShowDialog();
			aDlg.Dispose();
		}

		/// <summary>
		/// 保护新磁盘的按钮时间处理函数
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void protectDiskMenu_Click(object sender, System.EventArgs e)
		{
			// Menu and button share one handler, so both run the same dialog, refresh and timer
			// handling.
			this.protectedButton_Click(sender, e);	
		}

		/// <summary>
		/// 初始化惊喜api使用rpc调用
		/// </summary>
		private void initializeRpcHandle()
		{
			//与api建立连接
			isNoConnect = GlobalCaller.g_apiCaller.connect();
			// The value of connect is stored in isNoConnect. When it is true, NoConnMsg is
			// formatted with ProductName, and isLoadConfigFail is set for later checks.
			if(isNoConnect)
			{	
				string szMsg = string.Format(GlobalCaller.g_language.getValue("NoConnMsg"),GlobalCaller.g_config.ProductName);
				MessageBox.Show(this, szMsg, GlobalCaller.g_language.getValue("Warning"),
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				this.isLoadConfigFail = true;
			}
		}
		
		//退出按钮事件处理
		private void exitMenuItem_Click(object sender, System.EventArgs e)
		{
			// Close goes through the form's normal closing events.
			this.Close();
		}

		//快捷菜单状态窗体
		private void statusMenuItem_Click(object sender, System.EventArgs e)
		{
			// The button is focused first so that it looks active, then its own click handler
			// runs.
			statusButton.Focus();
			statusButton_Click(sender, e);
		}

		//快捷菜单镜像规则窗体
		private void scheduleMenuItem_Click(object sender, System.EventArgs e)
		{
			scheduleButton.Focus();
			scheduleButton_Click(sender, e);
		}

		//快捷菜单回复点窗体
		private void restoreMenuItem_Click(object sender, System.EventArgs e)
		{
			restoreButton.Focus();
			restoreButton_Click(sender, e);
		}


		/// <summary>
		/// 时钟事件处理，更新状态窗口
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void statusTimer_Tick(object sender, System.EventArgs e)
		{
			//检测服务
			if(checkService())
			{
				switchButtonEnable(false);
				statusTimer.Stop();
				return;
			}
			DS_MIRRORSTAT  diskStat = new DS_MIRRORSTAT();
			// If the status query fails, the tick ends quietly, and m_currentState keeps its
			// previous value.
			int iResult = GlobalCaller.g_apiCaller.getMirrorStat(m_currentConfig.diskKey, ref diskStat);
			if(iResult != DSAPI_CONST.S_OK)
			{
				return;
			}
			// Storing the state here is what stopButton_Click relies on when it picks sync,
			// rollback or snapshot cancellation.
			m_currentState = diskStat;
			updateStatusView(diskStat, m_currentDisk);
			//如果目前刷新界面时，有磁盘正在回滚
			if(hasRestoringPolicy())
			{
				//检查该策略下的快照是否有删除的情况
				checkRestorePolicy();
			}
			// Update forces an immediate repaint of the invalidated areas.
			this.Update();

			// GC.Collect(0) collects only generation 0, and it runs on every tick.
			System.GC.Collect(0);
		}
	}
}
