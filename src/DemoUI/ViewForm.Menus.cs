/*
 * Load, close and menu handlers of the main window, all working through GlobalCaller's API,
 * language and config objects. Load connects, reads the system and boot properties, then selects
 * the first protected disk. The selection handler copies that disk's config, disk and mirror state
 * into m_currentConfig, m_currentDisk and m_currentState, which the views and the backup-list
 * handler read. configMirrors, protectedDisks, restoringFlags and the items of protectedDiskCombo
 * share indexes, so index i means the same policy in each. When checkService returns true, the
 * handlers treat the service as unavailable and leave or disable the controls.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DemoUI.DsApiStructure;

namespace DemoUI
{
	public partial class ViewForm : System.Windows.Forms.Form
	{
		#region Form events
		/// <summary>
		/// Connects to the service, reads the system disk and remote boot properties, lists the
		/// protected disks and selects the first. Without a service only the rest stays usable.
		/// </summary>
		private void ViewForm_Load(object sender, System.EventArgs e)
		{
			initializeRpcHandle();
			// Without a connection the rest of the setup is skipped: no system info, no disk list,
			// and the status timer stays stopped.
			if (isNoConnect)
			{
				switchButtonEnable(false);
				statusTimer.Stop();
				return;
			}
			// m_systemInfo is matched by getRemoteBootDiskKey and remoteProp drives the remote
			// boot menu, so both are read before the main form is set up.
			GlobalCaller.g_apiCaller.getSystemInfo(ref m_systemInfo);
			GlobalCaller.g_apiCaller.getBootProperties(ref remoteProp);
			// Only the value 1 counts as enabled here.
			isPXEbootEnabled = (remoteProp.isRemoteBoot == 1);

			setupMainForm();
			currentTabPanel = Tab_Panel.STATUS_PANEL;
			updatePanel();
			// An empty combo means no protected disk was listed, so there is nothing to select and
			// the timer is not started.
			if (protectedDiskCombo.Items.Count != 0)
			{
				switchButtonEnable(true);
				protectedDiskCombo.SelectedIndex = 0;
				// Setting SelectedIndex in code does not raise SelectionChangeCommitted, so the
				// handler is called directly to load the first policy's config, disk and state.
				protectedDiskCombo_SelectionChangeCommitted(sender, e);
				statusTimer.Start();
			}
			else
			{
				// With no protected disk only the protect actions are offered.
				switchButtonEnable(false);
				this.takeXrayMenu.Enabled = true;
				this.protectDiskMenu.Enabled = true;
				this.protectedButton.Enabled = true;
			}
			updateRemoteBootMenu();

			// The first launch opens the protect-a-disk wizard; once it closes FirstLaunch is off.
			if (firstLaunch)
			{
				firstLaunch = false;
				// BeginInvoke posts the wizard to the message queue so it opens after Load
				// returns. firstLaunch is cleared first so a repeated Load does not queue it
				// again, and the config flag is cleared only after protectedButton_Click returns.
				BeginInvoke(new MethodInvoker(delegate
				{
					protectedButton_Click(this, EventArgs.Empty);
					GlobalCaller.g_config.clearFirstLaunch(Application.StartupPath);
				}));
			}
		}

		private void ViewForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			statusTimer.Stop();
		}

		private void uninitInstanceSection()
		{
			// Stops polling, closes the scanner only if one was created, and zeroes the
			// call-section handle field.
			statusTimer.Stop();
			if (scanner != null)
				scanner.Close();
			g_hIMACallSection = IntPtr.Zero;
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Enables or disables every control that works on a protected disk through the service.
		/// </summary>
		private void switchButtonEnable(bool enable)
		{
			backupNowButton.Enabled = enable;
			backUpNowMenu.Enabled = enable;
			stopButton.Enabled = enable;
			stopCurrentActivityMenu.Enabled = enable;
			stopAllBackupsMenu.Enabled = enable;
			protectedButton.Enabled = enable;
			protectDiskMenu.Enabled = enable;
			protectedDiskCombo.Enabled = enable;
			applyButton.Enabled = enable;
			viewBackupButton.Enabled = enable;
			closeViewButton.Enabled = enable;
			restoreDiskButton.Enabled = enable;
			recoveryPasswordButton.Enabled = enable;
			repairConnectionMenu.Enabled = enable;
			remoteBootMenu.Enabled = enable;
			takeXrayMenu.Enabled = enable;
			// Only disabling hides the progress bar; enabling leaves its visibility unchanged.
			if (!enable)
				progressBar.Visible = false;
		}

		private void freeSnapshotList(DS_SNAPSHOTLIST list)
		{
			GlobalCaller.g_apiCaller.freeSnapshotList(list);
		}

		/// <summary>
		/// The key of the policy that protects the system disk, whole or its system partition.
		/// </summary>
		private DSKEY_DISK getRemoteBootDiskKey()
		{
			if (configMirrors != null)
			{
				foreach (DS_MIRRORCONFIG config in configMirrors)
				{
					// Example: with systemPartition 2, a policy on the system disk with
					// nPartitionNo 2 or 0 matches, and the first match in configMirrors order is
					// returned.
					if (config.diskKey.diskID == m_systemInfo.systemDiskId &&
						(config.diskKey.nPartitionNo == m_systemInfo.systemPartition || config.diskKey.nPartitionNo == 0))
					{
						return config.diskKey;
					}
				}
			}
			// With no list or no match the result is a default-constructed key.
			return new DSKEY_DISK();
		}

		private bool hasRestoringPolicy()
		{
			// A null array counts as no restore in progress.
			if (restoringFlags != null)
			{
				foreach (bool restoring in restoringFlags)
				{
					if (restoring)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks the rollbacks of the other disks that have left their rolling-back state: a
		/// finished one asks for the restart as the selected disk does, a failed one says why.
		/// </summary>
		private void checkRestorePolicy()
		{
			// The loop stops at the shorter of restoringFlags and configMirrors. A failed
			// getMirrorStat leaves the flag set, so that disk is checked again on the next call.
			for (int i = 0; i < restoringFlags.Length && i < configMirrors.Length; i++)
			{
				if (!restoringFlags[i] || i == selectedDiskIndex)
					continue;
				DS_MIRRORSTAT state = new DS_MIRRORSTAT();
				if (GlobalCaller.g_apiCaller.getMirrorStat(configMirrors[i].diskKey, ref state) != DSAPI_CONST.S_OK)
					continue;
				// Example: ROLLBACKING with dirtyData 5 is still running and is skipped.
				// ROLLBACKING with dirtyData 0, or any other state, has ended, so its rollback
				// result is read.
				if (state.state != DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING || state.dirtyData == 0)
				{
					DS_ROLLBACKPROGRESS result = new DS_ROLLBACKPROGRESS();
					GlobalCaller.g_apiCaller.retRollbackResult(configMirrors[i].diskKey, ref result);
					// m_RestoreDlgShow lets the success prompt appear only once. A finished
					// rollback seen while it is already set falls through to clearing the flag and
					// calling checkRollBackFail.
					if (result.state == DS_ENUM_ROLLBACKPROGRESS.DS_ROLL_FINISHED && !m_RestoreDlgShow)
					{
						m_RestoreDlgShow = true;
						string message = String.Format(GlobalCaller.g_language.getValue("RestoreSuccessfullyInfo"),
							protectedDiskCombo.Items[i].ToString(), GlobalCaller.g_config.ProductName);
						// The string table holds literal backslash-n pairs; Replace turns the
						// doubled pair into a real blank line.
						MessageBox.Show(this, message.Replace("\\n\\n", "\n\n"), GlobalCaller.g_language.getValue("RestoreInfoTitle"), MessageBoxButtons.OK);
						// The timer is stopped before the form closes so no further status poll
						// runs, and the reboot request comes last. The return skips the remaining
						// disks.
						statusTimer.Stop();
						this.Close();
						GlobalCaller.g_apiCaller.rebootMachine();
						return;
					}
					// Clearing the flag stops later calls from checking this disk again.
					restoringFlags[i] = false;
					checkRollBackFail(i);
				}
			}
		}
		#endregion

		#region Menu and control events
		private void menuItem1_Popup(object sender, System.EventArgs e)
		{
			// With the service unavailable, the menu keeps its current enabled states.
			if (checkService())
				return;
			// The menu items follow their buttons' enabled state.
			backUpNowMenu.Enabled = backupNowButton.Enabled;
			stopCurrentActivityMenu.Enabled = stopButton.Enabled;
			updateRemoteBootMenu();
			remoteBootMenu.Checked = (remoteProp.isRemoteBoot == 1);
		}

		private void menuItem9_Popup(object sender, System.EventArgs e)
		{
			// The visible panel decides the checked item: restore first, then schedule, otherwise
			// status.
			if (restorePanel.Visible)
				currentTabPanel = Tab_Panel.RESTORE_PANEL;
			else if (schedulePanel.Visible)
				currentTabPanel = Tab_Panel.SCHEDULE_PANEL;
			else
				currentTabPanel = Tab_Panel.STATUS_PANEL;
			statusMenuItem.Enabled = statusButton.Enabled;
			scheduleMenuItem.Enabled = scheduleButton.Enabled;
			restoreMenuItem.Enabled = restoreButton.Enabled;
			statusMenuItem.Checked = (currentTabPanel == Tab_Panel.STATUS_PANEL);
			scheduleMenuItem.Checked = (currentTabPanel == Tab_Panel.SCHEDULE_PANEL);
			restoreMenuItem.Checked = (currentTabPanel == Tab_Panel.RESTORE_PANEL);
		}

		private void protectedDiskCombo_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			int index = protectedDiskCombo.SelectedIndex;
			// Returns on no selection (-1) or on an index beyond configMirrors, leaving the
			// previous disk loaded.
			if (index < 0 || configMirrors == null || index >= configMirrors.Length)
				return;
			selectedDiskIndex = index;
			m_currentConfig = configMirrors[index];
			m_currentDisk = protectedDisks[index];
			// Both snapshots are reset before getLatestSnapshot so nothing from the previously
			// selected disk remains.
			m_selectedSnapShot = new DS_SNAPSHOT();
			latestSnapShot = new DS_SNAPSHOT();
			getLatestSnapshot();

			DS_MIRRORSTAT ms = new DS_MIRRORSTAT();
			int result = GlobalCaller.g_apiCaller.getMirrorStat(m_currentConfig.diskKey, ref ms);
			if (result != DSAPI_CONST.S_OK)
			{
				string szMsg = "";
				GlobalCaller.g_apiCaller.formatErrMsg(result, ref szMsg);
				return;
			}
			// m_currentState is also what backupsList_SelectedIndexChanged reads to decide whether
			// a restore can start.
			m_currentState = ms;
			updateStatusView(ms, m_currentDisk);
			// Hidden schedule and restore panels are not refreshed here.
			if (schedulePanel.Visible)
				updateScheduleView(ms);
			if (restorePanel.Visible)
				updateRestoreView();
		}

		private void protectedDiskCombo_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// MouseMove fires repeatedly, so the tooltip is reset only when the combo text differs
			// from it.
			if (policyToolTip.GetToolTip(protectedDiskCombo) != protectedDiskCombo.Text)
				policyToolTip.SetToolTip(protectedDiskCombo, protectedDiskCombo.Text);
		}

		private void dayCombo_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			// The last dayCombo entry disables the time picker and any other entry enables it;
			// every change enables Apply.
			timePicker.Enabled = (dayCombo.SelectedIndex != dayCombo.Items.Count - 1);
			applyButton.Enabled = true;
		}

		/// <summary>
		/// A view can be opened on a restore point that has none, and closed on one that has; a
		/// restore needs a point and no running activity.
		/// </summary>
		private void backupsList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (backupsList.SelectedItems.Count == 0)
			{
				m_selectedSnapShot = new DS_SNAPSHOT();
				return;
			}
			// Each list item's Tag holds its DS_SNAPSHOT, and a non-zero timeview marks a point
			// with an open view.
			m_selectedSnapShot = (DS_SNAPSHOT)backupsList.SelectedItems[0].Tag;
			bool viewed = (m_selectedSnapShot.timeview != IntPtr.Zero);
			// Only WAITNEXTSYNC and STOPPED count as idle, judged from m_currentState as last
			// stored by the selection handler.
			bool idle = (m_currentState.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_WAITNEXTSYNC ||
				m_currentState.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED);
			viewBackupButton.Enabled = !viewed;
			closeViewButton.Enabled = viewed;
			restoreDiskButton.Enabled = idle;
		}

		private void backUpNowMenu_Click(object sender, System.EventArgs e)
		{
			backupNowButton_Click(sender, e);
		}

		private void stopCurrentActivityMenu_Click(object sender, System.EventArgs e)
		{
			stopButton_Click(sender, e);
		}

		/// <summary>
		/// Stops the running activity of every policy, as the Stop button does for one.
		/// </summary>
		private void stopAllBackupsMenu_Click(object sender, System.EventArgs e)
		{
			// With the service unavailable, every service control is disabled and polling stops
			// before anything is attempted.
			if (checkService())
			{
				switchButtonEnable(false);
				statusTimer.Stop();
				return;
			}
			// A policy whose state cannot be read is skipped without a message.
			for (int i = 0; configMirrors != null && i < configMirrors.Length; i++)
			{
				DS_MIRRORSTAT state = new DS_MIRRORSTAT();
				int iResult = GlobalCaller.g_apiCaller.getMirrorStat(configMirrors[i].diskKey, ref state);
				if (iResult != DSAPI_CONST.S_OK)
					continue;
				// Example: SYNCING calls cancelSyncMirror and SNAPSHOTING calls cancelSnapshot.
				// Any other state keeps iResult at S_OK from getMirrorStat, so there is no cancel
				// and no message.
				if (state.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_SYNCING)
					iResult = GlobalCaller.g_apiCaller.cancelSyncMirror(configMirrors[i].diskKey);
				else if (state.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING)
					iResult = GlobalCaller.g_apiCaller.cancelSnapshot(configMirrors[i].diskKey);
				else if (state.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING)
				{
					// A rollback is cancelled only after confirmation, with Cancel as the default
					// button; declining moves on to the next policy.
					if (DialogResult.OK != MessageBox.Show(this, GlobalCaller.g_language.getValue("StopRollBackActivity"),
						GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
						continue;
					iResult = GlobalCaller.g_apiCaller.cancelRollBack(configMirrors[i].diskKey);
					// The flag is cleared so checkRestorePolicy stops following this rollback.
					if (i < restoringFlags.Length)
						restoringFlags[i] = false;
				}
				// A task that already ended is not an error.
				if (iResult != DSAPI_CONST.S_OK && iResult != ErrorStatus.DSTATUS_NO_RUNNING_TASK)
				{
					string szMsg = "";
					GlobalCaller.g_apiCaller.formatErrMsg(iResult, ref szMsg);
					MessageBox.Show(this, szMsg, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		private void takeXrayMenu_Click(object sender, System.EventArgs e)
		{
			if (saveXrayFile.ShowDialog(this) != DialogResult.OK)
				return;
			int iResult = GlobalCaller.g_apiCaller.takeXray(saveXrayFile.FileName);
			if (iResult != DSAPI_CONST.S_OK)
			{
				string szMsg = "";
				GlobalCaller.g_apiCaller.formatErrMsg(iResult, ref szMsg);
				MessageBox.Show(this, szMsg, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void repairConnectionMenu_Click(object sender, System.EventArgs e)
		{
			// After the modal progress dialog closes, the selected disk is reloaded so its state
			// is read again.
			EnableProgressBar progress = new EnableProgressBar();
			progress.setDlgTitle(GlobalCaller.g_language.getValue("RepairConnectionTitle"));
			progress.ProgressCategory = 2;
			progress.ShowDialog(this);
			progress.Dispose();
			protectedDiskCombo_SelectionChangeCommitted(sender, e);
		}

		/// <summary>
		/// Enables remote boot through RemoteBootDlg, or disables it on the server and this client.
		/// </summary>
		private void remoteBootMenu_Click(object sender, System.EventArgs e)
		{
			// 0 takes the enable path; any other value takes the disable path.
			if (remoteProp.isRemoteBoot == 0)
			{
				RemoteBootDlg remoteBootDlg = new RemoteBootDlg();
				DSKEY_DISK bootKey = getRemoteBootDiskKey();
				int index = 0;
				// diskInComboList fills index when the boot key's policy is listed; otherwise the
				// dialog gets no keys.
				if (diskInComboList(bootKey, ref index))
				{
					// The storage VID and server come from the system policy's backup disk.
					IntPtr keyPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DSKEY_DISK)));
					// The mirror key is copied into unmanaged memory for getDiskInfo's pointer
					// argument. keyPtr is freed whether or not the query succeeds, and the disk
					// list is freed only when it did.
					Marshal.StructureToPtr(configMirrors[index].mirrorKey, keyPtr, false);
					DS_DISKLIST diskList = new DS_DISKLIST();
					if (GlobalCaller.g_apiCaller.getDiskInfo(DS_ENUM_DISKSFILTER.DS_DFILTER_ONEKEY, keyPtr,
						(uint)(DS_ENUM_INFO_LEVEL.DS_INFO_BASIC | DS_ENUM_INFO_LEVEL.DS_INFO_PROPERTY), 0, ref diskList) == 0 && diskList.nCount > 0)
					{
						DS_DISK mirror = getFirstDisk(diskList);
						getSystemPolicyVID(mirror.diskProp.diskName);
						systemPolicyServerName = mirror.svrProp.serverName;
						GlobalCaller.g_apiCaller.freeDiskList(diskList, (uint)DS_HEAP_FLAGS.DS_HEAP_FLAG_ALL);
					}
					Marshal.FreeHGlobal(keyPtr);
					remoteBootDlg.RebootKey = bootKey;
					remoteBootDlg.MirrorKey = configMirrors[index].mirrorKey;
				}
				// When no policy matched, setMirrordiskInfo receives whatever systemPolicyVID and
				// systemPolicyServerName already hold.
				remoteBootDlg.setMirrordiskInfo(systemPolicyVID, systemPolicyServerName);
				remoteBootDlg.ShowDialog(this);
				remoteBootDlg.Dispose();
			}
			else
			{
				EnableProgressBar progress = new EnableProgressBar();
				progress.disablePxePro.remoteBootDiskKey = getRemoteBootDiskKey();
				progress.setDlgTitle(GlobalCaller.g_language.getValue("PXEDlgTitle"));
				progress.ProgressCategory = 1;
				progress.ShowDialog(this);
				progress.Dispose();
			}
			// Boot properties are read again after either dialog, so the menu check follows the
			// service's value, not the requested one.
			GlobalCaller.g_apiCaller.getBootProperties(ref remoteProp);
			isPXEbootEnabled = (remoteProp.isRemoteBoot == 1);
			remoteBootMenu.Checked = isPXEbootEnabled;
		}

		private void addLicenseMenuItem_Click(object sender, System.EventArgs e)
		{
			License licenseDlg = new License();
			licenseDlg.ShowDialog(this);
			licenseDlg.Dispose();
		}

		private void activationMenuItem_Click(object sender, System.EventArgs e)
		{
			OfflineActivation activation = new OfflineActivation();
			activation.ShowDialog(this);
			activation.Dispose();
		}

		/// <summary>
		/// Starts the management agent beside the program; an agent that already runs says so
		/// itself.
		/// </summary>
		private void menuItem10_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Process.Start throws when the file is missing or cannot be run; the exception
				// text is then shown as a warning.
				Process.Start(Path.Combine(Application.StartupPath, GlobalCaller.g_config.ManagementAgentName));
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void helpMenu_Click(object sender, System.EventArgs e)
		{
			// Opens the help file from the program folder with its associated shell handler.
			DsApiWrapper.ShellExecute(this.Handle, "open", Path.Combine(Application.StartupPath, GlobalCaller.g_config.HelpFileName), null, null, 1);
		}

		private void aboutMenuItem_Click(object sender, System.EventArgs e)
		{
			AboutBox about = new AboutBox();
			about.ShowDialog(this);
			about.Dispose();
		}

		/// <summary>
		/// Lists the languages of the string table, or only the fixed one, with the current checked.
		/// </summary>
		private void LanguageMenuItem_Popup(object sender, System.EventArgs e)
		{
			// Without MultiLanguage the menu offers only the saved language.
			string[] languages = GlobalCaller.g_config.MultiLanguage ?
				GlobalCaller.g_language.getAvailableLanguages() : new string[] { GlobalCaller.g_config.SaveLanguage };
			// The submenu is rebuilt on every popup, so it is cleared first to avoid duplicate
			// items.
			LanguageMenuItem.MenuItems.Clear();
			foreach (string language in languages)
			{
				MenuItem item = new MenuItem(language, new EventHandler(languageItem_Click));
				item.RadioCheck = true;
				// The check uses exact string equality with the current language name.
				item.Checked = (language == GlobalCaller.g_language.CurrentLanguage);
				LanguageMenuItem.MenuItems.Add(item);
			}
		}

		private void languageItem_Click(object sender, System.EventArgs e)
		{
			string language = ((MenuItem)sender).Text;
			// When setLanguage fails, nothing is saved and the UI keeps its text.
			if (!GlobalCaller.g_language.setLanguage(language))
				return;
			GlobalCaller.g_config.SaveLanguage = language;
			// The window text is replaced first, then the selected disk is reloaded so its views
			// are rebuilt after the language change.
			updateUIText();
			if (protectedDiskCombo.Items.Count != 0)
				protectedDiskCombo_SelectionChangeCommitted(sender, e);
			// The tray agent follows the service's language.
			if (!checkService())
				GlobalCaller.g_apiCaller.setServiceLanguage(language);
		}
		#endregion
	}
}
