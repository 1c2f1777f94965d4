/*
 * Builds the main window's view of protected disks from a native disk-mirroring API reached
 * through GlobalCaller.g_apiCaller. setupMainForm first checks the service connection, then
 * fetches every mirror config, copies it into configMirrors, frees the native list and calls
 * updateViewForm. updateViewForm walks configMirrors in order, filling the disk combo and
 * per-config arrays (restoringFlags, protectedDisks, lastPolicyStatus, startTotalDone) by the same
 * index. Native lists are read by stepping a pointer one structure size at a time with
 * Marshal.PtrToStructure. The speed helper keeps its last time, state and counter in fields
 * between calls.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.Cryptography;
using Microsoft.Win32;


namespace DemoUI
{
	public partial class ViewForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread; visual styles must be
		/// enabled before the first form is created.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.EnableVisualStyles();
			Application.Run(new ViewForm());   
		}


		#region parser administration code

		/// <summary>
		/// Shows exactly one of the three panels for the known tab values; any other value leaves
		/// visibility as it was.
		/// </summary>
		public void updatePanel()
		{
			switch (currentTabPanel)
			{
				case Tab_Panel.STATUS_PANEL:
					statusPanel.Visible = true;
					schedulePanel.Visible = false;
					restorePanel.Visible = false;
					break;
				case Tab_Panel.SCHEDULE_PANEL:
					statusPanel.Visible = false;
					schedulePanel.Visible = true;
					restorePanel.Visible = false;
					break;
				case Tab_Panel.RESTORE_PANEL:
					statusPanel.Visible = false;
					schedulePanel.Visible = false;
					restorePanel.Visible = true;
					break;
			}
		}

		/// <summary>
		/// Copies the API's no-connection flag into isNoConnect and returns it, so true means the
		/// service is unreachable.
		/// </summary>
		private bool checkService()
		{
			if (GlobalCaller.g_apiCaller.isNoConnection)
			{
				isNoConnect = true;
			}
			else
			{
				isNoConnect = false;
			}
			return isNoConnect;
		}

		/// <summary>
		/// With no connection, the buttons are disabled and the status timer is stopped so polling
		/// does not continue against a dead service.
		/// </summary>
		public void setupMainForm()
		{
			if (checkService())
			{
				switchButtonEnable(false);
				statusTimer.Stop();
				return;
			}
			DsApiStructure.DSKEY_DISK oneKeyDiskKey = new DsApiStructure.DSKEY_DISK();
			DsApiStructure.DS_MIRCONFIGLIST allConfigsList = new DsApiStructure.DS_MIRCONFIGLIST();

			// The ALLDISKS filter ignores the key, so an empty DSKEY_DISK is passed only to
			// satisfy the ref parameter.
			int iReturn = GlobalCaller.g_apiCaller.GetMirConfigsInfo(DsApiStructure.DS_ENUM_CONFIGSFILTER.DS_MFILTER_ALLDISKS,
				ref oneKeyDiskKey, ref allConfigsList);
			// Any nonzero result stops the timer and shows the formatted error under a localized
			// caption, leaving configMirrors as it was.
			if (0 != iReturn)
			{
				statusTimer.Stop();
				string errMsg = "";
				GlobalCaller.g_apiCaller.formatErrMsg(iReturn, ref errMsg);
				MessageBox.Show(this, errMsg, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return ;
			}

			// The configs are copied into managed structs before the native list is freed, because
			// the list memory cannot be read after freeList.
			configMirrors = getMirrorConfigs(allConfigsList);
			
			GlobalCaller.g_apiCaller.freeMirConfigList(allConfigsList,(uint) DS_HEAP_FLAGS.DS_HEAP_FLAG_ALL);
			
			updateViewForm();
		}

		/// <summary>
		/// The remote boot menu is enabled only when PXE boot is allowed, no restore is in
		/// progress, the mirror status can be read, and the mirror is not stopped; every other path
		/// disables it.
		/// </summary>
		private void updateRemoteBootMenu()
		{
		        bool result = GlobalCaller.g_apiCaller.isCanEnablePXEBoot();

		        if (result)
		        {
		                if (hasRestoringPolicy())
		                {
		                        remoteBootMenu.Enabled = false;
		                        return;
		                }

		                DsApiStructure.DSKEY_DISK diskKey = getRemoteBootDiskKey();

		                DsApiStructure.DS_MIRRORSTAT state = new DsApiStructure.DS_MIRRORSTAT();
		                int iReturn = GlobalCaller.g_apiCaller.getMirrorStat(diskKey, ref state);
		                if (iReturn != 0)
		                {
		                        remoteBootMenu.Enabled = false;
		                        return;
		                }

		                if (state.state == DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED)
		                {
		                        remoteBootMenu.Enabled = false;
		                        return;
		                }
		                remoteBootMenu.Enabled = true;
		        }
		        else
		        {
		                remoteBootMenu.Enabled = false;
		        }
		}

		/// <summary>
		/// Only the existence of this HKLM key matters; no value is read and the key is closed at
		/// once.
		/// </summary>
		private bool needRebootMachine()
		{
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SYSTEM\ZenteTix_DiskSafe_TagNeedReboot", true);

			if (rk != null)
			{
				rk.Close();
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Converts the native array at list into managed structs; for nCount 3 and structure size
		/// S it reads at list, list+S and list+2S.
		/// </summary>
		private DsApiStructure.DS_MIRRORCONFIG[] getMirrorConfigs(DsApiStructure.DS_MIRCONFIGLIST mirrorConfigList)
		{
			int count = mirrorConfigList.nCount;
			DsApiStructure.DS_MIRRORCONFIG[] mirrorConfig = new DsApiStructure.DS_MIRRORCONFIG[count];
			IntPtr ip = mirrorConfigList.list;

			for (int i = 0; i < count; i++)
			{
				mirrorConfig[i] = (DsApiStructure.DS_MIRRORCONFIG) Marshal.PtrToStructure(ip,typeof(DsApiStructure.DS_MIRRORCONFIG));

				ip = new IntPtr(ip.ToInt64() + Marshal.SizeOf(mirrorConfig[i]));
			}

			return mirrorConfig;
		}

		/// <summary>
		/// Looks up the disk of m_currentConfig. Offline or invalid-key results give
		/// "Offline(key)"; a found list leaves diskName set to the last disk's name; other errors
		/// leave diskName unchanged.
		/// </summary>
		private void getCurrentDiskInfo(ref string diskName)
		{
			IntPtr diskKeyPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DsApiStructure.DSKEY_DISK)));

			Marshal.StructureToPtr(m_currentConfig.diskKey,diskKeyPtr,false);

			DsApiStructure.DS_DISKLIST diskList = new DsApiStructure.DS_DISKLIST();

			int iReturn = GlobalCaller.g_apiCaller.getDiskInfo(DsApiStructure.DS_ENUM_DISKSFILTER.DS_DFILTER_ONEKEY,
				diskKeyPtr,(uint)(DS_ENUM_INFO_LEVEL.DS_INFO_BASIC | DS_ENUM_INFO_LEVEL.DS_INFO_PROPERTY),0,ref diskList);
			// An alarm or invalid-parameter result is treated as the disk being offline, not as a
			// failure.
			if ((iReturn == (int)DS_DISKFILTER_RESULT.DISKS_MSG_ALARM) || (iReturn == (int)DS_DISKFILTER_RESULT.DISKS_ERR_INVALIDPARAM))
			{
				String diskKeyStr = String.Format(GlobalCaller.g_language.getValue("DiskKey"), m_currentConfig.diskKey.diskID,m_currentConfig.diskKey.nPartitionNo);
				diskName = GlobalCaller.g_language.getValue("Offline")+"(" + diskKeyStr + ")";
			}
			else if (iReturn == (int)DS_DISKFILTER_RESULT.DISKS_MSG_FOUND)
			{
				IntPtr ip = diskList.list;
				DsApiStructure.DS_DISK[] diskListResult = new DsApiStructure.DS_DISK[diskList.nCount];

				for (int i = 0; i < diskList.nCount; i++)
				{
					diskListResult[i] = (DsApiStructure.DS_DISK) Marshal.PtrToStructure(ip,typeof(DsApiStructure.DS_DISK));

					ip = new IntPtr(ip.ToInt64() + Marshal.SizeOf(diskListResult[i]));
					diskName = diskListResult[i].diskName;
				}
				iReturn = GlobalCaller.g_apiCaller.freeDiskList(diskList,(uint)(DS_HEAP_FLAGS.DS_HEAP_FLAG_ALL));
				Marshal.FreeHGlobal(diskKeyPtr);
				return ;
			}

			String errMsg = "";
			GlobalCaller.g_apiCaller.formatErrMsg(iReturn,ref errMsg);
			Marshal.FreeHGlobal(diskKeyPtr);
		}


		/// <summary>
		/// Rebuilds the combo and resizes all per-config arrays to configMirrors.Length, so an
		/// index into them matches the position in configMirrors.
		/// </summary>
		private void updateViewForm()
		{
			this.protectedDiskCombo.Items.Clear();

			restoringFlags = new bool[configMirrors.Length];
			protectedDisks= new DsApiStructure.DS_DISK[configMirrors.Length];
			int index = 0;
			int count = 0;
			allMirrorServerName = new String[configMirrors.Length];

			startTotalDone = new uint[configMirrors.Length];
			lastPolicyStatus = new DsApiStructure.DS_ENUM_MIRRORSTATE[configMirrors.Length];
			foreach (DsApiStructure.DS_MIRRORCONFIG mirrorConfig in configMirrors)
			{
				IntPtr diskKeyPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DsApiStructure.DSKEY_DISK)));
				IntPtr mirrorKeyPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DsApiStructure.DSKEY_DISK)));

				Marshal.StructureToPtr(mirrorConfig.diskKey,diskKeyPtr,false);
				Marshal.StructureToPtr(mirrorConfig.mirrorKey,mirrorKeyPtr,false);
				DsApiStructure.DS_DISKLIST diskList = new DsApiStructure.DS_DISKLIST();

				// The connection is rechecked for each config; losing it stops the walk, leaving
				// later combo entries and array slots unfilled.
				if (checkService())
				{
					switchButtonEnable(false);
					statusTimer.Stop();
					break;
				}
				int iReturn = GlobalCaller.g_apiCaller.getDiskInfo(DsApiStructure.DS_ENUM_DISKSFILTER.DS_DFILTER_ONEKEY,
					diskKeyPtr,(uint)(DS_ENUM_INFO_LEVEL.DS_INFO_BASIC | DS_ENUM_INFO_LEVEL.DS_INFO_PROPERTY),0,ref diskList);

				// Offline configs still get a combo entry and a false restoring flag, so the combo
				// rows stay aligned with the config order.
				if ((iReturn == (int)DS_DISKFILTER_RESULT.DISKS_MSG_ALARM) || (iReturn == (int)DS_DISKFILTER_RESULT.DISKS_ERR_INVALIDPARAM))
				{
					String diskKeyStr = String.Format(GlobalCaller.g_language.getValue("DiskKey"), mirrorConfig.diskKey.diskID,mirrorConfig.diskKey.nPartitionNo);
					this.protectedDiskCombo.Items.Add(GlobalCaller.g_language.getValue("Offline")+"(" + diskKeyStr + ")");
					try {
					if (index < restoringFlags.Length)
						restoringFlags[index] = false;

					index++;
					}
					catch (Exception)
					{
					}
					continue;
				}
				else if (iReturn != (int)DS_DISKFILTER_RESULT.DISKS_MSG_FOUND)
				{
					statusTimer.Stop();
					String errMsg = "";
					GlobalCaller.g_apiCaller.formatErrMsg(iReturn,ref errMsg);
					index++;
					continue;
				}

				DsApiStructure.DS_DISK[] diskListRS = getDisks(diskList, index);

				foreach (DsApiStructure.DS_DISK disk in diskListRS)
				{
					this.protectedDiskCombo.Items.Add(disk.diskName);
					DsApiStructure.DS_MIRRORSTAT mirrorState = new DsApiStructure.DS_MIRRORSTAT();
					// The disk belongs to the config being walked.
					int result = GlobalCaller.g_apiCaller.getMirrorStat(mirrorConfig.diskKey,ref mirrorState);
					if (result != 0)
					{
						String errMsg = "";
						GlobalCaller.g_apiCaller.formatErrMsg(result,ref errMsg);
					}
					// A config counts as restoring only while it is rolling back and still has
					// dirty data; a rollback with zero dirty data reads as not restoring.
					if ((mirrorState.state == DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING)
						&& (mirrorState.dirtyData != 0))
					{
						if(index < restoringFlags.Length)
							restoringFlags[index] = true;
					}
					else
					{
						if(index < restoringFlags.Length)
							restoringFlags[index] = false;
					}

				}
				// index advances once per config, for offline and found disks alike, so
				// restoringFlags and protectedDisks follow the order of configMirrors.
				index++;

				iReturn = GlobalCaller.g_apiCaller.freeDiskList(diskList,(uint)(DS_HEAP_FLAGS.DS_HEAP_FLAG_ALL));
				Marshal.FreeHGlobal(diskKeyPtr);

				// get mirror server name
				iReturn = GlobalCaller.g_apiCaller.getDiskInfo(DsApiStructure.DS_ENUM_DISKSFILTER.DS_DFILTER_ONEKEY,
					mirrorKeyPtr,(uint)(DS_ENUM_INFO_LEVEL.DS_INFO_BASIC | DS_ENUM_INFO_LEVEL.DS_INFO_PROPERTY),0,ref diskList);
				if (iReturn != 0)
				{
					String errMsg = "";
					GlobalCaller.g_apiCaller.formatErrMsg(iReturn,ref errMsg);
				}
				else
				{
					DsApiStructure.DS_DISK mirrorDisk = getFirstDisk(diskList);
					// count advances only when this lookup succeeds, so allMirrorServerName fills
					// from the front with one entry per successful lookup.
					allMirrorServerName[count++] = mirrorDisk.svrProp.serverName;

					iReturn = GlobalCaller.g_apiCaller.freeDiskList(diskList,(uint)(DS_HEAP_FLAGS.DS_HEAP_FLAG_ALL));
					Marshal.FreeHGlobal(mirrorKeyPtr);
				}
			}

		}

		/// <summary>
		/// Takes the text after the first '@' as the policy VID, e.g. "store@42" gives 42; with no
		/// '@' the VID is 0. Non-numeric text there makes Convert.ToUInt32 throw.
		/// </summary>
		private void getSystemPolicyVID(string storageName)
		{
			int atIndex = storageName.IndexOf('@');

			if (atIndex >= 0)
			{
				storageName = storageName.Substring(atIndex+1);
				systemPolicyVID = Convert.ToUInt32(storageName);
			}
			else
			{
				systemPolicyVID = 0;
			}
		}
		/// <summary>
		/// Reads only the first element of the list, whatever nCount is.
		/// </summary>
		private DsApiStructure.DS_DISK getFirstDisk(DsApiStructure.DS_DISKLIST list)
		{
			IntPtr ip = list.list;
			DsApiStructure.DS_DISK disk  = (DsApiStructure.DS_DISK) Marshal.PtrToStructure(ip,typeof(DsApiStructure.DS_DISK));
			return disk;
		}

		/// <summary>
		/// Each disk read is also stored in protectedDisks[index], so with several disks that slot
		/// ends up holding the last one.
		/// </summary>
		private DsApiStructure.DS_DISK[] getDisks(DsApiStructure.DS_DISKLIST diskList, int index)
		{
			IntPtr ip = diskList.list;
			DsApiStructure.DS_DISK[] diskArray = new DsApiStructure.DS_DISK[diskList.nCount];

			for (int i = 0; i < diskList.nCount; i++)
			{
				diskArray[i] = (DsApiStructure.DS_DISK) Marshal.PtrToStructure(ip,typeof(DsApiStructure.DS_DISK));
				ip = new IntPtr(ip.ToInt64() + Marshal.SizeOf(diskArray[i]));
				this.protectedDisks[index] = diskArray[i];
			}
			return diskArray;
		}

		/// <summary>
		/// Fills both outputs only when the current config has a mirror key; otherwise the caller's
		/// values are left untouched.
		/// </summary>
		private void getBackupServerName(ref string serverName,ref string storageName)
		{
			int iReturn = 0;

			if (m_currentConfig.mirrorKey.diskID != null)
			{
				DsApiStructure.DS_DISKLIST diskList= new DsApiStructure.DS_DISKLIST();
				IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DsApiStructure.DSKEY_DISK)));
				Marshal.StructureToPtr(m_currentConfig.mirrorKey,ptr,false);

				if (checkService())
				{
					switchButtonEnable(false);
					statusTimer.Stop();
					Marshal.FreeHGlobal(ptr);
					return ;
				}
				iReturn = GlobalCaller.g_apiCaller.getDiskInfo(DsApiStructure.DS_ENUM_DISKSFILTER.DS_DFILTER_ONEKEY,
					ptr,(uint)(DS_ENUM_INFO_LEVEL.DS_INFO_BASIC | DS_ENUM_INFO_LEVEL.DS_INFO_PROPERTY),0,ref diskList);
				// A lost mirror disk gives localized "MirrorDiskLost" and "NotAvailable" text in
				// place of real names.
				if ((iReturn == (int)DS_DISKFILTER_RESULT.DISKS_MSG_ALARM) || (iReturn == (int)DS_DISKFILTER_RESULT.DISKS_ERR_INVALIDPARAM))
				{
					serverName = GlobalCaller.g_language.getValue("MirrorDiskLost");
					storageName = GlobalCaller.g_language.getValue("NotAvailable");
					Marshal.FreeHGlobal(ptr);
					return ;
				}
				else if (iReturn != 0)
				{

					String errMsg = "";
					GlobalCaller.g_apiCaller.formatErrMsg(iReturn,ref errMsg); 
					Marshal.FreeHGlobal(ptr);
					return ;
				}
				if (diskList.nCount > 0)
				{
				
					IntPtr ip = diskList.list;
					DsApiStructure.DS_DISK[] disks = new DsApiStructure.DS_DISK[diskList.nCount];

					for (int i = 0; i < diskList.nCount; i++)
					{
						disks[i] = (DsApiStructure.DS_DISK) Marshal.PtrToStructure(ip,typeof(DsApiStructure.DS_DISK));

						ip = new IntPtr(ip.ToInt64() + Marshal.SizeOf(disks[i]));
					}

					// The first disk gives both names; the storage name keeps only the part after
					// '@', e.g. "pool@7" becomes "7", or "NotAvailable" if there is no '@'.
					serverName = disks[0].svrProp.serverName;
					storageName = disks[0].diskProp.diskName;

					int atIndex = storageName.IndexOf('@');
					if (atIndex >= 0)
						storageName = storageName.Substring(atIndex+1);
					else
						storageName = GlobalCaller.g_language.getValue("NotAvailable");


				}
				else
				{
					// An empty list sets both outputs to null, which callers must handle.
					serverName = null;
					storageName = null;
				}
				iReturn = GlobalCaller.g_apiCaller.freeDiskList(diskList,(uint)(DS_HEAP_FLAGS.DS_HEAP_FLAG_ALL));
				Marshal.FreeHGlobal(ptr);
			}
		}


		/// <summary>
		/// For 2,097,152 sectors of 512 bytes the size is 1,073,741,824 bytes, exactly 1.0, shown
		/// as "1.0GB"; half that is 0.5 GB, multiplied by 1024 and shown as "512MB".
		/// </summary>
		private string calDiskSize()
		{
			// Get DiskSize
			long sectors = m_currentDisk.diskSize.sectors;
			long bytesPerSector = m_currentDisk.diskSize.bytesPerSector;
			double disksize = (sectors * bytesPerSector)/ 1024.0 / 1024.0 / 1024.00;

			StringBuilder sizeString = new StringBuilder();

			if (disksize < 1)
			{
				disksize = disksize * 1024;
				sizeString.Append( Convert.ToInt32(disksize));
				sizeString.Append("MB");
			}
			else
			{  
				sizeString.Append(disksize.ToString("F1"));
				sizeString.Append("GB");
			}

			return sizeString.ToString();
		}

		/// <summary>
		/// Gives units per time unit between two counter readings, e.g. end 5000, start 3000,
		/// timeDiff 2 gives 1000. A counter that went backwards or a zero interval gives 0.
		/// </summary>
		private double getSpeed( uint end, uint start, int timeDiff)
		{
			double remainIO;
			if ( end < start)
				return 0;

			if (timeDiff == 0 )
				return 0;

			remainIO = end - start;

			return ( remainIO/timeDiff);
		}

		/// <summary>
		/// Speed is measured only when the state matches the previous call and a previous counter
		/// exists; the first sample of a state gives 0. Each state reads its own counter, and
		/// m_lastTime is updated on every call.
		/// </summary>
		private double getCurrentSpeed(DsApiStructure.DS_MIRRORSTAT currentState)
		{
			int timeDiff;
			double curSpeed = 0;
			int timeNow = getCurrentTime();


			timeDiff = timeNow - m_lastTime;

			switch (currentState.state)
			{
				case  DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SYNCING:
					if ( m_lastState == currentState.state && m_lastIO != 0)
					{
						curSpeed = getSpeed(currentState.totalDone,m_lastIO,timeDiff);
					}
					m_lastIO = currentState.totalDone;
					break;
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_ROLLBACKING:
					if ( m_lastState == currentState.state && m_lastIO != 0)
					{
						curSpeed = getSpeed(currentState.curProgress.progress.rollbackProgress.totalDone,m_lastIO,timeDiff);
					}
					m_lastIO = currentState.curProgress.progress.rollbackProgress.totalDone;
					break;
				case DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING:
					if ( m_lastState == currentState.state && m_lastIO != 0)
					{
						curSpeed = getSpeed(currentState.curProgress.progress.snapshotProgress.totalDone,m_lastIO,timeDiff);
					}
					m_lastIO = currentState.curProgress.progress.snapshotProgress.totalDone;
					break;
				default:
					
					break;
			}
			
			m_lastTime = timeNow;
			// The rate from getSpeed is divided by 1024 before it is returned.
			return curSpeed/1024;
		}

		/// <summary>
		/// Percent done against done plus remaining dirty data: start 100, current 400, dirty 100
		/// gives 30000 / 400 = 75. A zero total reports 100.
		/// </summary>
		private uint getCurrentPercentage(uint startDone,uint currentDone, uint dirtyData)
		{

				float total = currentDone - startDone;
				total +=   dirtyData;
				float done = currentDone - startDone;
				done *= 100;

				if ( total != 0 )
					return Convert.ToUInt32(done/total);
				else
					return 100;

		}
		/// <summary>
		/// The slot defaults to stopped before the query. Only an error exit that is not a user
		/// cancel shows a warning and clears the restoring flag; a cancel passes silently.
		/// </summary>
		private void checkRollBackFail(int index)
		{
			// set default
			lastPolicyStatus[index] = DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED;

			DsApiStructure.DS_ROLLBACKPROGRESS rollBackProgress = new DsApiStructure.DS_ROLLBACKPROGRESS();
			GlobalCaller.g_apiCaller.retRollbackResult(this.configMirrors[index].diskKey,ref rollBackProgress);

			if (rollBackProgress.state == DsApiStructure.DS_ENUM_ROLLBACKPROGRESS.DS_ROLL_ERREXIT)
			{
				if (rollBackProgress.iReturn != (int)DS_ERROR_CODE.ERR_DS_ROLLBACK_USERCANCEL)
				{
					String errMsg = "";
					GlobalCaller.g_apiCaller.formatErrMsg(rollBackProgress.iReturn,ref errMsg); 
					MessageBox.Show(this,errMsg,GlobalCaller.g_language.getValue("Warning"),MessageBoxButtons.OK,MessageBoxIcon.Warning);

					if (index < this.restoringFlags.Length)
						restoringFlags[index] = false;
				}			
			}
		
		}
		#endregion
	}
}
