/*
 * Refreshes the form's status area from one mirror-state report for the selected disk, and holds
 * the snapshot-list helpers used around restore and unmount. updateStatusView turns the reported
 * state and error into button, menu, progress bar and label settings. It records the state in
 * lastPolicyStatus and m_lastState, so a later STOPPED report can tell whether a rollback was
 * running. The snapshot helpers fetch a disk's snapshot list from the service, walk the native
 * array with Marshal.PtrToStructure, and pass the list to freeSnapshotList on each exit after a
 * successful fetch. deleteAllMountedSnapshot opens a modal progress dialog with
 * deleteAllMountSnapshot subscribed to its unmount event; that method closes the dialog when it
 * finishes or stops early.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

#region DemoUI
namespace DemoUI
{
	public partial class ViewForm : System.Windows.Forms.Form
	{
		#region Private functions , get status from service and update view
		/// <summary>
		/// Works in a fixed order: server labels and size, then controls per state, then the
		/// offline combo text, then status text per error, then last and next backup times. The
		/// error switch runs after the state switch, so button changes made by the switchButton
		/// helpers replace those set for the state.
		/// </summary>
		private void updateStatusView(DsApiStructure.DS_MIRRORSTAT mirrorState, DsApiStructure.DS_DISK localDiskInfo)
		{
			string serverName = null;
			string storageID = null;
			// Both values start as null and are filled by reference before being shown.
			getBackupServerName(ref serverName, ref storageID);
			serverNameLabel.Text = serverName;
			StorageIDLabel.Text = storageID;

			//get disk size
			if (mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_NOTFOUND || mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND)
			{
				// When the primary disk is missing, alone or with the mirror, the size reads
				// Unknown; otherwise calDiskSize supplies the text.
				sizeText.Text = GlobalCaller.g_language.getValue("Unknown");
			}
			else
			{
				sizeText.Text = calDiskSize();
			}
			switch (mirrorState.state)
			{
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SYNCING:
				{
					// Only an error-free sync is stored in lastPolicyStatus, while m_lastState is
					// set to SYNCING in every case.
					if (mirrorState.err== DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_NONE)
						lastPolicyStatus[this.selectedDiskIndex] = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SYNCING;
					this.m_lastState = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SYNCING;
					this.backupNowButton.Enabled = false;
					backUpNowMenu.Enabled = false;
					this.stopButton.Enabled = true;
					stopCurrentActivityMenu.Enabled = true;
					this.restoreDiskButton.Enabled = false;
					this.applyButton.Enabled = true;
					progressBar.Visible = true;
					// The per-disk startTotalDone value is the baseline given to
					// getCurrentPercentage together with totalDone and dirtyData; the rollback
					// branch passes 0 instead.
					uint startTotalDonePer = this.startTotalDone[this.selectedDiskIndex];
					uint percentage = getCurrentPercentage(startTotalDonePer,mirrorState.totalDone,mirrorState.dirtyData);
					double speed = getCurrentSpeed(mirrorState);
					String leftTime = calculateLeftTime(speed,mirrorState.dirtyData);
					String strSpeed = null;
					// A negative speed is shown as "0"; otherwise it gets two decimals, e.g. 3.456
					// becomes "3.46".
					if (speed < 0)
						strSpeed = "0";
					else
						strSpeed = speed.ToString("F2");
			
					// Capped at 100 before being cast into progressBar.Value, e.g. a computed 130
					// is shown as 100.
					if (percentage < 0)
						percentage = 0;
					else if (percentage > 100)
						percentage = 100;

					this.progressBar.Value = (int)percentage;
					String tempStr = null;
					// A null remaining time selects the ActivityInfo2 format, which takes
					// percentage and speed; ActivityInfo1 also takes the remaining time as a third
					// argument.
					if (leftTime == null)
					{
						tempStr = string.Format(GlobalCaller.g_language.getValue("ActivityInfo2"), percentage, strSpeed);
					}
					else
					{
						tempStr = string.Format(GlobalCaller.g_language.getValue("ActivityInfo1"), percentage, strSpeed, leftTime);
					}
					activityLabel.Text = GlobalCaller.g_language.getValue("Sync") + tempStr;
					break;
				}
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING:
				{
					lastPolicyStatus[this.selectedDiskIndex] = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING;
					this.m_lastState = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING;
					this.backupNowButton.Enabled = false;
					backUpNowMenu.Enabled = false;
					this.stopButton.Enabled = true;
					stopCurrentActivityMenu.Enabled = true;
					progressBar.Visible = true;
					this.restoreDiskButton.Enabled = false;
					this.applyButton.Enabled = true;
					
					//snapshot state verification
					if (mirrorState.curProgress.progress.snapshotProgress.state == DsApiStructure.DS_ENUM_TAKESNAPSHOT.DS_SNAPSHOT_SYNCDATA)
					{
						// Speed and remaining time come from the top-level mirror state, while the
						// percentage below uses the snapshot progress counters.
						double speed = getCurrentSpeed(mirrorState);
						String leftTime = calculateLeftTime(speed, mirrorState.dirtyData);
						String strSpeed = null;
						if (speed < 0)
							strSpeed = "0";
						else
							strSpeed = speed.ToString("F2");


						// The bar and label change only once the snapshot progress has a non-zero
						// counter; while both are zero the label keeps its earlier text.
						if ((mirrorState.curProgress.progress.snapshotProgress.totalDone > 0) || (mirrorState.curProgress.progress.snapshotProgress.dirtyData > 0))
						{
							progressBar.Visible = true;
							uint startTotalDonePer = this.startTotalDone[this.selectedDiskIndex];
							uint percentage = getCurrentPercentage(startTotalDonePer,mirrorState.curProgress.progress.snapshotProgress.totalDone,mirrorState.curProgress.progress.snapshotProgress.dirtyData);
							if (percentage < 0 )
								percentage = 0;
							else if (percentage > 100)
								percentage = 100;
							this.progressBar.Value = (int)percentage;

							String tempStr = null;
							if (leftTime == null)
							{
								tempStr = string.Format(GlobalCaller.g_language.getValue("ActivityInfo2"), percentage, strSpeed);
							}
							else
							{
								tempStr = string.Format(GlobalCaller.g_language.getValue("ActivityInfo1"), percentage,strSpeed, leftTime);
							}

							activityLabel.Text = GlobalCaller.g_language.getValue("Sync") + tempStr;						
						}
					}
						
					else if (mirrorState.curProgress.progress.snapshotProgress.state == DsApiStructure.DS_ENUM_TAKESNAPSHOT.DS_SNAPSHOT_TAKESNAPSHOT)
					{
						// Only the label changes in the take-snapshot phase, and the bar keeps its
						// last value; any other snapshot phase leaves the label as it was.
						activityLabel.Text = GlobalCaller.g_language.getValue("TakeSanpshot");
					}
			
					
					break;
				}
				// Idle waiting state: backup-now is enabled, stop is disabled, and the bar is
				// reset to 0 and hidden; restoreDiskButton is not touched here.
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_WAITNEXTSYNC:
				{
					// Int32.MaxValue in periodDays marks "no schedule", so the idle text reads
					// "None" instead of waiting for a sync.
					if (m_currentConfig.schedule.periodDays == Int32.MaxValue)
					{
						activityLabel.Text = GlobalCaller.g_language.getValue("None");
					}
					else
					{
						activityLabel.Text = GlobalCaller.g_language.getValue("WaitingForSync");
					}
					lastPolicyStatus[this.selectedDiskIndex] = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_WAITNEXTSYNC;
					this.m_lastState = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_WAITNEXTSYNC;
					backupNowButton.Enabled = true;
					backUpNowMenu.Enabled = true;
					stopButton.Enabled = false;
					stopCurrentActivityMenu.Enabled = false;
					applyButton.Enabled = true;
					progressBar.Value = 0;
					progressBar.Visible = false;
					break;
				}
				// Apply is disabled during a rollback, unlike the sync and snapshot states, which
				// enable it.
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING:
				{
					lastPolicyStatus[this.selectedDiskIndex] = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING;
					this.m_lastState = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING;
					this.backupNowButton.Enabled = false;
					backUpNowMenu.Enabled = false;
					stopCurrentActivityMenu.Enabled = true;
					this.stopButton.Enabled = true;
					this.restoreDiskButton.Enabled = false;
					this.applyButton.Enabled = false;
					String tempStr = null;
					// Non-zero dirtyData means the rollback still has data to copy. At zero, the
					// service is asked whether the rollback has finished.
					if (mirrorState.dirtyData != 0)
					{
						//when total is set , the restore snaphot is started
						double speed = getCurrentSpeed(mirrorState);
						String leftTime = calculateLeftTime(speed,mirrorState.dirtyData);
						String strSpeed = null;
						if (speed < 0)
							strSpeed = "0";
						else
							strSpeed = speed.ToString("F2");
						//take percentage
						if ((mirrorState.curProgress.progress.rollbackProgress.totalDone > 0) || (mirrorState.curProgress.progress.rollbackProgress.dirtyData> 0))
						{
							progressBar.Visible = true;
							// A baseline of 0 makes the percentage cover the whole rollback, not
							// just progress since the view opened.
							uint percentage = getCurrentPercentage(0,mirrorState.curProgress.progress.rollbackProgress.totalDone,mirrorState.curProgress.progress.rollbackProgress.dirtyData);
						
							// At 100 the bar is zeroed and hidden; the lines below then still set
							// its value to 100 and update the label.
							if (percentage == 100)
							{
								progressBar.Value = 0;
								progressBar.Visible = false;
							}

							if (percentage < 0 )
								percentage = 0;
							else if (percentage > 100)
								percentage = 100;

							this.progressBar.Value =(int)percentage;
							tempStr = null;
							if (leftTime == null)
							{
								tempStr = string.Format(GlobalCaller.g_language.getValue("ActivityInfo2"), percentage,strSpeed);
							}
							else
							{
								tempStr = string.Format(GlobalCaller.g_language.getValue("ActivityInfo1"), percentage, strSpeed, leftTime);
							}

							activityLabel.Text = GlobalCaller.g_language.getValue("RollBacking") + tempStr;
						}

					}
					else
					{
						//maybe rollback is complete
						DsApiStructure.DS_ROLLBACKPROGRESS rollBackProgress = new DsApiStructure.DS_ROLLBACKPROGRESS();
						// Fills rollBackProgress by reference for the current disk key; only
						// DS_ROLL_FINISHED is acted on.
						GlobalCaller.g_apiCaller.retRollbackResult(m_currentConfig.diskKey,ref rollBackProgress);
						if (rollBackProgress.state == DsApiStructure.DS_ENUM_ROLLBACKPROGRESS.DS_ROLL_FINISHED)
						{
							// Any exception from the dialog, close or reboot sequence is caught
							// here, and the 100% display after the try still runs.
							try
							{
								//when the disk goes offline during rollback, the restore message is not shown
								if (mirrorState.err != DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_NOTFOUND && mirrorState.err
									!= DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND && !this.m_RestoreDlgShow && this.restoringFlags[this.selectedDiskIndex])
								{
									// The flag is set before the dialog opens, so later status
									// updates do not show it again. The disk must not be missing
									// and its restoringFlags entry must be true.
									this.m_RestoreDlgShow = true;

									string infomessage =
										String.Format(GlobalCaller.g_language.getValue("RestoreSuccessfullyInfo"),
										protectedDiskCombo.Items[selectedDiskIndex].ToString(), GlobalCaller.g_config.ProductName);
									// The localized text holds literal backslash-n pairs, which
									// are turned into real blank lines here.
									infomessage = infomessage.Replace("\\n\\n", "\n\n");
									MessageBox.Show
										(this, infomessage,
										GlobalCaller.g_language.getValue("RestoreInfoTitle"), MessageBoxButtons.OK);
								
									// Once the user clicks OK, the timer is stopped first so it
									// fires no more ticks, then the form closes and the service is
									// asked to reboot the machine.
									statusTimer.Stop();
									this.Close();
									GlobalCaller.g_apiCaller.rebootMachine();
								}
							}
							catch(Exception)
							{
							}
							
							// A finished rollback is shown as 100% at speed 0 with the
							// ActivityInfo2 format.
							progressBar.Value = 100;
							uint percentage = 100;
							double speed = 0.0;
							String speedStr = GlobalCaller.g_language.getValue("ActivityInfo2");
							speedStr = string.Format(speedStr,percentage,speed);
							activityLabel.Text = GlobalCaller.g_language.getValue("RollBacking") + speedStr;
						}
			
					}
					break;
				}
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED:
				{
					//when roll backing , check if have error
					if (lastPolicyStatus[this.selectedDiskIndex] == DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING)
					{
						this.checkRollBackFail(this.selectedDiskIndex);
					}
					else
					{
						lastPolicyStatus[this.selectedDiskIndex] = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED;
						this.m_lastState = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED;			
						progressBar.Visible = false;
						//remote boot
						if (remoteProp.isRemoteBoot == 1)
						{
							remoteBootButtonEnable(false);
						}
						else
						{
							// Backup-now stays disabled while either disk is reported missing.
							if (mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND || mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_NOTFOUND || mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND)
							{
								backupNowButton.Enabled = false;
								backUpNowMenu.Enabled = false;
							}
							else
							{
								backupNowButton.Enabled = true;
								backUpNowMenu.Enabled = true;
							}
						
							stopButton.Enabled = false;
							stopCurrentActivityMenu.Enabled = false;
							applyButton.Enabled = false;
							restoreButton.Enabled = true;
							scheduleButton.Enabled = true;
							statusButton.Enabled = true;
						}
						activityLabel.Text = GlobalCaller.g_language.getValue("ProtectionStop");
						break;
					}
					break;
				}
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_WAITINITSYNC:
				{
					if (m_currentConfig.schedule.periodDays == Int32.MaxValue)
					{
						activityLabel.Text = GlobalCaller.g_language.getValue("None");
					}
					else
					{
						activityLabel.Text = GlobalCaller.g_language.getValue("WaitingForInit");
					}
					lastPolicyStatus[this.selectedDiskIndex] = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_WAITINITSYNC;
					this.m_lastState = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_WAITINITSYNC;
					progressBar.Visible = false;
					backupNowButton.Enabled = true;
					backUpNowMenu.Enabled = true;
					stopButton.Enabled = false;
					stopCurrentActivityMenu.Enabled = false;
					applyButton.Enabled = true;
					break;
				}
				// These states change nothing in this switch, as do states with no case; the
				// sections below still run.
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SWAPPED:
				{
					break;
				}
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_RESTORING:
				{
					break;
				}
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_VERIFYING:
				{
					break;
				}
			}


			//when the selected disk was shown as offline and is found again, show its current info
			if ((mirrorState.err != DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_NOTFOUND && mirrorState.err != DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND) 
				&&	protectedDiskCombo.SelectedItem.ToString().IndexOf(GlobalCaller.g_language.getValue("Offline")) == 0)
			{
				// Runs when the disk is reachable again but its combo entry still starts with the
				// Offline text; getCurrentDiskInfo rebuilds the entry and the restore flag is
				// cleared.
				string curDisk="";
				this.getCurrentDiskInfo(ref curDisk);
				protectedDiskCombo.Items[selectedDiskIndex] = curDisk;

				// The bounds check skips the flag when selectedDiskIndex is past the end of
				// restoringFlags, instead of throwing IndexOutOfRangeException.
				if (selectedDiskIndex < this.restoringFlags.Length)
				{
					this.restoringFlags[this.selectedDiskIndex] = false;
				}
			}

			switch (mirrorState.err)
			{
				// With no error and a STOPPED state, statusLabel keeps its previous text.
				case DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_NONE:
				{
					// Status is normal only when it is running now
					if (mirrorState.state != DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED)
					{
						statusLabel.Text = GlobalCaller.g_language.getValue("Normal");
					}
					//when remote boot , don't show recovery password button
					if (remoteProp.isRemoteBoot == 0)
					{
						recoveryPasswordButton.Enabled = true;
					}
					break;
				}
				// Mirror-only loss hides the bar; the combo entry and restore flag are left as
				// they are.
				case DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND:
				{
					progressBar.Visible = false;
					statusLabel.Text = GlobalCaller.g_language.getValue("MirrorDiskLost");
					
					//this means only second disk go offline
					if (remoteProp.isRemoteBoot == 0)
					{
						switchButtonMirrorOffline();
					}
					break;
				}
				case DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_NOTFOUND:
				{
					progressBar.Visible = false;
					statusLabel.Text = GlobalCaller.g_language.getValue("PrimaryDiskLost");
					
					string diskInfoText = GlobalCaller.g_language.getValue("DiskKey");
					// The DiskKey format receives diskID and nPartitionNo as its two arguments,
					// e.g. disk 2, partition 1.
					diskInfoText = String.Format(diskInfoText,m_currentConfig.diskKey.diskID,m_currentConfig.diskKey.nPartitionNo);
					// The combo text starts with the localized "Offline", which the prefix check
					// above looks for.
					protectedDiskCombo.Items[selectedDiskIndex] = GlobalCaller.g_language.getValue("Offline") + "(" + diskInfoText + ")";
					if (selectedDiskIndex < this.restoringFlags.Length)
					{
						this.restoringFlags[this.selectedDiskIndex] = false;
					}
					//this means only source disk is offline
					if (remoteProp.isRemoteBoot == 0)
					{
						switchButtonPrimaryOffline();
					}
				
					break;
				}
				case DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND:
				{
					progressBar.Visible = false;
					statusLabel.Text = GlobalCaller.g_language.getValue("BothDiskLost");
					string diskInfoText = GlobalCaller.g_language.getValue("DiskKey");
					diskInfoText = String.Format(diskInfoText,m_currentConfig.diskKey.diskID,m_currentConfig.diskKey.nPartitionNo);
				
					protectedDiskCombo.Items[selectedDiskIndex] = GlobalCaller.g_language.getValue("Offline") + "("+ diskInfoText+ ")";
					if (selectedDiskIndex < this.restoringFlags.Length)
					{
						this.restoringFlags[this.selectedDiskIndex] = false;
					}
					// Losing both disks also replaces the server name set at the top of this
					// method.
					serverNameLabel.Text = GlobalCaller.g_language.getValue("MirrorOffline");
				
					if (remoteProp.isRemoteBoot == 0)
					{
						switchButtonOffline();
					}
				
					break;
				}
				default:
				{
					// An unrecognized error hides the bar and sets the status text only; buttons
					// keep their current state.
					progressBar.Visible = false;
					//when error is unknown , use such string					
					statusLabel.Text = GlobalCaller.g_language.getValue("Unknown");
					break;
				}
			}

			//last backup time
			if (mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND || mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND)
			{
				lastBackupLabel.Text = GlobalCaller.g_language.getValue("Unknown");
			}
			else
			{
				// m_currentLatestSync caches the last lastSync seen, so getLatestSnapshot, which
				// fills latestSnapShot, runs only when that value changes.
				if (mirrorState.lastSync != m_currentLatestSync)
				{
					//  if the lastSync has changed , refresh the latest snapshot
					this.getLatestSnapshot();
					m_currentLatestSync = mirrorState.lastSync;
				}
				int tempTime = latestSnapShot.snapshotKey.snapshotTime;
				// A snapshotTime of 0 is treated as no backup having been taken.
				if (tempTime == 0)
				{
					lastBackupLabel.Text = GlobalCaller.g_language.getValue("NeverBackup");
				}				
				else
				{
					lastBackupLabel.Text = getSnapshotTimeString(tempTime);
				}

			}
			// The second label pair always repeats the text of the first.
			lastBackLabel.Text = lastBackupLabel.Text;
			//next backup time
			if (mirrorState.state == DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_FUTURE
				|| mirrorState.state == DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED
				|| mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND
				|| mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_NOTFOUND 
				|| mirrorState.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND)
			{
				// For FUTURE or STOPPED states or any missing disk, the next time is Unknown and
				// the method returns early.
				nextBackupLabel.Text = GlobalCaller.g_language.getValue("Unknown");
				nextBackLabel.Text = nextBackupLabel.Text;
				return;
			}
			if (m_currentConfig.schedule.periodDays == Int32.MaxValue)
			{
				nextBackupLabel.Text = GlobalCaller.g_language.getValue("NoSchedule");
				nextBackLabel.Text = nextBackupLabel.Text;
				return;
			}
			// With an empty combo the method returns, and the next-backup labels keep their
			// earlier text.
			if (protectedDiskCombo.Items.Count == 0)
				return;
			// getNextSyncTime takes the schedule by reference plus initSyncTime; a non-zero result
			// is formatted the same way as snapshot times.
			int nextTime = getNextSyncTime(ref m_currentConfig.schedule,m_currentConfig.initSyncTime);
			// No next time leaves the label empty.
			if (nextTime == 0)
				nextBackupLabel.Text = "";
			else
				nextBackupLabel.Text = this.getSnapshotTimeString(nextTime);
			nextBackLabel.Text = nextBackupLabel.Text;


		}

		//check next there is mount point next to current snapshot
		private bool hasMountSnapshotForRestore()
		{
			// Returns true when a snapshot of the current disk that is newer than
			// m_selectedSnapShot has an open view, meaning a non-zero timeview. A failed service
			// check or list fetch returns false.
			if (this.checkService())
			{
				switchButtonEnable(false);
				statusTimer.Stop();
				return false;
			}

			DsApiStructure.DS_SNAPSHOTLIST snapshotlist = new DsApiStructure.DS_SNAPSHOTLIST();
			//get all target lists specify disk key
			int result = GlobalCaller.g_apiCaller.getSnapshotsInfo(DsApiStructure.DS_ENUM_SNAPSHOTSFILER.DS_SFILTER_DISK,m_currentConfig.diskKey,ref snapshotlist);
			// The list is not freed on this path, since the fetch failed.
			if (result != (int)DsApiStructure.DS_ENUM_ADAPTERCALLERR.DS_FPDERR_SUCCESS)
			{
				string tempMemo = "";
				GlobalCaller.g_apiCaller.formatErrMsg(result,ref tempMemo);
				MessageBox.Show(this, tempMemo, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			IntPtr tempPtr = snapshotlist.list;
			DsApiStructure.DS_SNAPSHOT[] tempSnapshot = new DsApiStructure.DS_SNAPSHOT[snapshotlist.nCount];
			for (int i=0; i< snapshotlist.nCount; i++)
			{		
				// The native list is a contiguous array, so each element is read in turn and the
				// pointer is advanced by the managed struct size.
				tempSnapshot[i] = (DsApiStructure.DS_SNAPSHOT)Marshal.PtrToStructure(tempPtr, typeof(DsApiStructure.DS_SNAPSHOT));
				// The comparison is strict, so the selected snapshot itself never counts: with a
				// selected time of 100, an open view at 100 is ignored and one at 120 returns
				// true.
				if ((tempSnapshot[i].timeview != IntPtr.Zero) && (tempSnapshot[i].snapshotKey.snapshotTime > this.m_selectedSnapShot.snapshotKey.snapshotTime))
				{
					this.freeSnapshotList(snapshotlist);
					return true;
				
				}

				// The stride is the marshalled size of DS_SNAPSHOT, which has to match the native
				// element size for later elements to be read correctly.
				tempPtr = new IntPtr(tempPtr.ToInt64() + Marshal.SizeOf(tempSnapshot[i]));
			}
			this.freeSnapshotList(snapshotlist);
			return false;
		}
		/// <summary>
		/// Does nothing when configMirrors is null. Otherwise it builds a new EnableProgressBar,
		/// sets its range to 0..mountSnapshotNum and its category to 3, and blocks in ShowDialog.
		/// </summary>
		private void deleteAllMountedSnapshot(int mountSnapshotNum)
		{
			if (configMirrors != null)
			{
				this.enableProgress = new EnableProgressBar();
				enableProgress.UnmountSnapshotEvent += new EnableProgressBar.UnmountSnapshotProgress(this.deleteAllMountSnapshot);
				String tempStr = GlobalCaller.g_language.getValue("UnmountViewTitle");
				enableProgress.setDlgTitle(tempStr);
				enableProgress.setProgressBarValue(0,mountSnapshotNum);
				enableProgress.MountSnapshotNum = mountSnapshotNum;
				enableProgress.ProgressCategory = 3;
				enableProgress.ShowDialog();
			}
		
		}
		/// <summary>
		/// Visits every configured mirror in order and unmounts each snapshot with an open view.
		/// processedMountSnapshotNum counts unmounted views across all disks, so two views on one
		/// disk and one on another bring it to 3.
		/// </summary>
		private void deleteAllMountSnapshot(int mountSnapshotNum)
		{
			int result = 0;
			int i = 0;
			int processedMountSnapshotNum = 0;
			string presentDisk =null;
			foreach (DsApiStructure.DS_MIRRORCONFIG configMirror in configMirrors)
			{
				if (this.checkService())
				{
					switchButtonEnable(false);
					statusTimer.Stop();
					enableProgress.Close();
					return ;
				}
				// When there are fewer combo entries than configs, presentDisk keeps the previous
				// disk's text, or null for the first disk.
				if (i < this.protectedDiskCombo.Items.Count)
				{
					presentDisk = this.protectedDiskCombo.Items[i].ToString();
				}
			
				string checkingProtectionString = GlobalCaller.g_language.getValue("CheckingProtectionText");
				checkingProtectionString = String.Format(checkingProtectionString, presentDisk);

				i++;
				//processedMountSnapshotNum is the processed snapshot number not the present diskNum
				enableProgress.setProgress(checkingProtectionString,processedMountSnapshotNum);
			
			
				DsApiStructure.DS_SNAPSHOTLIST snapshotlist = new DsApiStructure.DS_SNAPSHOTLIST();
				//get all target lists specify disk key
				result = GlobalCaller.g_apiCaller.getSnapshotsInfo(DsApiStructure.DS_ENUM_SNAPSHOTSFILER.DS_SFILTER_DISK,configMirror.diskKey,ref snapshotlist);
				if (result != (int)DsApiStructure.DS_ENUM_ADAPTERCALLERR.DS_FPDERR_SUCCESS)
				{
					string tempMemo = "";
					GlobalCaller.g_apiCaller.formatErrMsg(result,ref tempMemo);
					// Every early return shows why and closes the progress dialog.
					MessageBox.Show(tempMemo, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					enableProgress.Close();
					return;
				}
				IntPtr tempPtr = snapshotlist.list;
				DsApiStructure.DS_SNAPSHOT[] tempSnapshot = new DsApiStructure.DS_SNAPSHOT[snapshotlist.nCount];
				for (int k=0; k< snapshotlist.nCount; k++)
				{		
					// The pointer advances by one element per iteration whether or not that
					// snapshot is unmounted.
					tempSnapshot[k] = (DsApiStructure.DS_SNAPSHOT)Marshal.PtrToStructure(tempPtr, typeof(DsApiStructure.DS_SNAPSHOT));
					// In remote boot the last snapshot of the boot disk is skipped, because
					// checkRemoteBootSnapshot returns true for it.
					if ((tempSnapshot[k].timeview != IntPtr.Zero) && (!this.checkRemoteBootSnapshot(configMirror.mirrorKey,k,snapshotlist.nCount)))
					{
						string tempS = GlobalCaller.g_language.getValue("FindOpenView");
						string tempTime = this.getSnapshotTimeString(tempSnapshot[k].snapshotKey.snapshotTime);
						//the processed snapshots number
						tempS = String.Format(tempS,tempTime );
						// The post-increment gives the find message the old count and the closing
						// message the new one, e.g. 0 and then 1 for the first view.
						enableProgress.setProgress (tempS,processedMountSnapshotNum++);
					
						//close target view
						string tempI = GlobalCaller.g_language.getValue("ClosingViewText");
						tempI = String.Format(tempI,tempTime , presentDisk);
						enableProgress.setProgress (tempI,processedMountSnapshotNum);
					
						// A failed unmount ends the whole run after a warning, so views on later
						// snapshots and disks stay mounted.
						result = GlobalCaller.g_apiCaller.unmountSnapshot(tempSnapshot[k].snapshotKey);
						if (result != (int)DsApiStructure.DS_ENUM_ADAPTERCALLERR.DS_FPDERR_SUCCESS)
						{
							string tempMemo = "";
							GlobalCaller.g_apiCaller.formatErrMsg(result, ref tempMemo);
							MessageBox.Show(tempMemo, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
							freeSnapshotList(snapshotlist);
							enableProgress.Close();
							return;
						}

					}
					tempPtr = new IntPtr(tempPtr.ToInt64() + Marshal.SizeOf(tempSnapshot[k]));
				}

				freeSnapshotList(snapshotlist);
			}
			enableProgress.Close();
		}
	
		//when remote boot , the stop , save as.., incremental, apply ,all button should be disabled
		//background software will update the state
		private void remoteBootButtonEnable(bool enable)
		{
			// Sets every listed button and menu to the same flag; the stopped remote-boot path
			// calls it with false.
			backupNowButton.Enabled = enable;
			backUpNowMenu.Enabled = enable;
			stopAllBackupsMenu.Enabled = enable;
			applyButton.Enabled = enable;
			stopCurrentActivityMenu.Enabled = enable;
			stopButton.Enabled = enable;
			protectDiskMenu.Enabled = enable;
			protectedButton.Enabled = enable;
			recoveryPasswordButton.Enabled = enable;
			repairConnectionMenu.Enabled = enable;
		}
		//when remote boot check roll back snapshot
		private bool checkRemoteBootSnapshot(DsApiStructure.DSKEY_DISK key, int num, int totalSnapshot)
		{
			// True only in remote boot, for the boot disk, and for the last index of the list,
			// e.g. k 4 when nCount is 5.
			if ((this.remoteProp.isRemoteBoot == 1) && (key.diskID == this.remoteProp.bootDiskId) && (num == (totalSnapshot-1)))
			{
				return true;
			}
			return false;
		}
		private bool hasSelectedSnapshot()
		{
			// Returns true when the current disk's list has a snapshot whose snapshotTime equals
			// that of m_selectedSnapShot. Unlike hasMountSnapshotForRestore, a failed list fetch
			// returns false without a message.
			if (this.checkService())
			{
				switchButtonEnable(false);
				statusTimer.Stop();
				return false;
			}

			DsApiStructure.DS_SNAPSHOTLIST snapshotlist = new DsApiStructure.DS_SNAPSHOTLIST();
			//get all target lists specify disk key
			int result = GlobalCaller.g_apiCaller.getSnapshotsInfo(DsApiStructure.DS_ENUM_SNAPSHOTSFILER.DS_SFILTER_DISK,m_currentConfig.diskKey,ref snapshotlist);
			if (result != (int)DsApiStructure.DS_ENUM_ADAPTERCALLERR.DS_FPDERR_SUCCESS)
			{
				string tempMemo = "";
				GlobalCaller.g_apiCaller.formatErrMsg(result,ref tempMemo);
				
				return false;
			}
			IntPtr tempPtr = snapshotlist.list;
			DsApiStructure.DS_SNAPSHOT[] tempSnapshot = new DsApiStructure.DS_SNAPSHOT[snapshotlist.nCount];
			for (int i=0; i< snapshotlist.nCount; i++)
			{		
				tempSnapshot[i] = (DsApiStructure.DS_SNAPSHOT)Marshal.PtrToStructure(tempPtr, typeof(DsApiStructure.DS_SNAPSHOT));
				if (tempSnapshot[i].snapshotKey.snapshotTime == m_selectedSnapShot.snapshotKey.snapshotTime)
				{
					this.freeSnapshotList(snapshotlist);
					return true;
				
				}

				tempPtr = new IntPtr(tempPtr.ToInt64() + Marshal.SizeOf(tempSnapshot[i]));
			}
			this.freeSnapshotList(snapshotlist);
			return false;
		}
		/// <summary>
		/// Opens the machine-wide Run key for writing and deletes the named value only if it
		/// exists, so a missing value is not an error. Returns 0 on success; any exception shows
		/// its message and returns 1.
		/// </summary>
		int removeStartupEntry()
		{
			try
			{
				Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\MicroSoft\\Windows\\CurrentVersion\\Run",true);
				object oReg = regKey.GetValue("DskSafeExpress");
				if (oReg != null)
				{
					regKey.DeleteValue("DskSafeExpress");
				}
				regKey.Close();
			}
			catch(Exception e)
			{
				System.Windows.Forms.MessageBox.Show(this, e.Message, GlobalCaller.g_language.getValue("Warning"), System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return 1;
			}
			return 0;
		}
		#endregion
	}
}
#endregion
