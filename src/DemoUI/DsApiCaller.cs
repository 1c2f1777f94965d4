/*
 * Wraps the native backup-service and IMA calls behind one object that owns the service handle.
 * connect opens the handle once, and later calls reuse it. Most calls that use the handle pass
 * their return code through check. On an RPC or invalid-handle error, check closes the handle and
 * raises isNoConnection, so the next connect opens a fresh one. Calls that return a native list
 * are paired with free methods that hand the list back. IMA and licence calls take no handle and
 * skip check, so they never change the connection state.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using DemoUI.DsApiStructure;

namespace DemoUI
{
	/// <summary>
	/// The program's connection to the backup service. It keeps the service handle that connect
	/// opens, and words the error codes of the service and of the IMA library.
	/// </summary>
	public class DsApiCaller
	{
		/// <summary>
		/// Zero means no open connection. Dispose and a failed connect both set it back to zero,
		/// and that is what lets connect try again.
		/// </summary>
		private IntPtr m_handle = IntPtr.Zero;
		/// <summary>
		/// Public, so the UI can read it between calls. It starts true, and only connect sets it
		/// false, and only while a handle is held.
		/// </summary>
		public bool isNoConnection = true;

		public DsApiCaller()
		{
		}

		/// <summary>
		/// Returns true when the service could NOT be reached.
		/// </summary>
		public bool connect()
		{
			// When a handle is already held, no new connection is opened and the method just
			// reports success. A nonzero dsConnect result counts as failure, and zeroing the
			// handle then drops whatever the call wrote into it.
			if (m_handle == IntPtr.Zero && DsApiWrapper.dsConnect(ref m_handle) != 0)
			{
				m_handle = IntPtr.Zero;
			}
			isNoConnection = (m_handle == IntPtr.Zero);
			return isNoConnection;
		}

		/// <summary>
		/// Closes the handle only if one is open and then zeroes it, so a second call does nothing.
		/// It leaves isNoConnection alone; check sets that right after calling it.
		/// </summary>
		public void Dispose()
		{
			if (m_handle != IntPtr.Zero)
			{
				DsApiWrapper.dsDisconnect(m_handle);
				m_handle = IntPtr.Zero;
			}
		}

		// A lost service turns every later call into an RPC error until connect succeeds again.
		private int check(int result)
		{
			// Only these two codes count as a lost connection. Any other error is returned
			// unchanged and leaves the handle open.
			if (result == ErrorStatus.DSRET_ERROR_RPCCALLERR || result == ErrorStatus.DSRET_ERROR_INVALID_HANDLE)
			{
				Dispose();
				isNoConnection = true;
			}
			return result;
		}

		private IntPtr handle
		{
			get
			{
				return m_handle;
			}
		}

		/// <summary>
		/// Fills a 512-character buffer, passing its capacity as the size in characters, and
		/// returns dsFormatMessage's own result. msg is assigned even when that result is an error.
		/// </summary>
		public int formatErrMsg(int err, ref string msg)
		{
			StringBuilder text = new StringBuilder(512);
			int result = DsApiWrapper.dsFormatMessage(err, text, text.Capacity);
			msg = text.ToString();
			return result;
		}

		/// <summary>
		/// Works like formatErrMsg but goes through the IMA library, and the library's return value
		/// is dropped.
		/// </summary>
		public string formatIMAErrorMessage(int err)
		{
			StringBuilder text = new StringBuilder(512);
			DsApiWrapper.imaFormatMessage(err, text, text.Capacity);
			return text.ToString();
		}

		#region Policies, disks and status
		public int GetMirConfigsInfo(DS_ENUM_CONFIGSFILTER filter, ref DSKEY_DISK key, ref DS_MIRCONFIGLIST list)
		{
			return check(DsApiWrapper.dsGetMirConfigs(handle, (int)filter, ref key, ref list));
		}

		/// <summary>
		/// The list is taken by value, so the free call works on a copy and the caller's nCount and
		/// list fields stay as they were. The result skips check, so an error from freeing never
		/// marks the connection lost.
		/// </summary>
		public int freeMirConfigList(DS_MIRCONFIGLIST list, uint flags)
		{
			return DsApiWrapper.dsFreeMirConfigList(ref list, flags);
		}

		/// <summary>
		/// pDiskKey is a raw pointer, so IntPtr.Zero can be passed. infoLevel takes
		/// DS_ENUM_INFO_LEVEL bits; for example, DS_INFO_BASIC | DS_INFO_PROPERTY gives 3.
		/// </summary>
		public int getDiskInfo(DS_ENUM_DISKSFILTER filter, IntPtr pDiskKey, uint infoLevel, int forceRefresh, ref DS_DISKLIST list)
		{
			return check(DsApiWrapper.dsGetDiskInfo(handle, (int)filter, pDiskKey, infoLevel, forceRefresh, ref list));
		}

		public int freeDiskList(DS_DISKLIST list, uint flags)
		{
			return DsApiWrapper.dsFreeDiskList(ref list, flags);
		}

		public int getMirrorStat(DSKEY_DISK key, ref DS_MIRRORSTAT stat)
		{
			return check(DsApiWrapper.dsGetMirrorStat(handle, ref key, ref stat));
		}

		public int retRollbackResult(DSKEY_DISK key, ref DS_ROLLBACKPROGRESS progress)
		{
			return check(DsApiWrapper.dsRetRollbackResult(handle, ref key, ref progress));
		}

		public int retRestoreResult(DSKEY_DISK key, ref DS_RESTOREPROGRESS progress)
		{
			return check(DsApiWrapper.dsRetRestoreResult(handle, ref key, ref progress));
		}

		public int getSystemInfo(ref SafeSystemInfo info)
		{
			return check(DsApiWrapper.dsGetSystemInfo(handle, ref info));
		}

		public int getBootProperties(ref BOOT_PROPERTIES prop)
		{
			return check(DsApiWrapper.dsGetBootProperties(handle, ref prop));
		}

		public int enableMirrorDisk(ref DS_ENABLEMIRRORPARAM param)
		{
			return check(DsApiWrapper.dsEnableMirrorDisk(handle, ref param));
		}

		public int changeMirrorConfig(ref DS_MIRRORCONFIG config)
		{
			return check(DsApiWrapper.dsChangeMirrorConfig(handle, ref config));
		}

		/// <summary>
		/// Any result other than DS_TRUE, an error code included, gives false, and the result skips
		/// check, so a lost connection goes unnoticed here. The third argument is 0 for this query
		/// and 1 in clearOriginalDiskSnapshots.
		/// </summary>
		public bool isOriginalDiskHasSnapshots(DSKEY_DISK key)
		{
			return DsApiWrapper.dsOriginalDiskSnapshots(handle, ref key, 0) == DsApiWrapper.DS_TRUE;
		}

		public int clearOriginalDiskSnapshots(DSKEY_DISK key)
		{
			return check(DsApiWrapper.dsOriginalDiskSnapshots(handle, ref key, 1));
		}
		#endregion

		#region Activities
		/// <summary>
		/// Sends one numbered action for the disk. Each of the six public methods below fixes the
		/// number, from 1 for takeSnapshot to 6 for cancelRestore.
		/// </summary>
		private int policyAction(DSKEY_DISK key, int action)
		{
			return check(DsApiWrapper.dsPolicyAction(handle, ref key, action));
		}

		public int takeSnapshot(DSKEY_DISK key) { return policyAction(key, 1); }
		public int resumeMirror(DSKEY_DISK key) { return policyAction(key, 2); }
		public int cancelSyncMirror(DSKEY_DISK key) { return policyAction(key, 3); }
		public int cancelRollBack(DSKEY_DISK key) { return policyAction(key, 4); }
		public int cancelSnapshot(DSKEY_DISK key) { return policyAction(key, 5); }
		public int cancelRestore(DSKEY_DISK key) { return policyAction(key, 6); }

		public int checkConflictDisk(DSKEY_DISK key, ref DS_CONFLICTPARTITION_LIST list)
		{
			return check(DsApiWrapper.dsCheckConflictDisk(handle, ref key, ref list));
		}

		/// <summary>
		/// Both rollbacks send the same key to dsRollback. The last argument is 0 here and 1 in
		/// rollbackToSnapshot.
		/// </summary>
		public int rollback(DSKEY_SNAPSHOT key)
		{
			return check(DsApiWrapper.dsRollback(handle, ref key, 0));
		}

		public int rollbackToSnapshot(DSKEY_SNAPSHOT key)
		{
			return check(DsApiWrapper.dsRollback(handle, ref key, 1));
		}

		public int restorePrimary(DSKEY_DISK primary, int restoreType, DSKEY_DISK target)
		{
			return check(DsApiWrapper.dsRestorePrimary(handle, ref primary, restoreType, ref target));
		}

		public int isRollbackFinished(DSKEY_DISK key, ref int isFinished)
		{
			return check(DsApiWrapper.dsIsRollbackFinished(handle, ref key, ref isFinished));
		}

		// Restarting the machine needs no connection: the callers close the window, and with it
		// the connection, first.
		public void rebootMachine()
		{
			DsApiWrapper.dsRebootMachine();
		}

		public int takeXray(string filePath)
		{
			return check(DsApiWrapper.dsTakeXray(handle, filePath));
		}
		#endregion

		#region Restore points
		public int getSnapshotsInfo(DS_ENUM_SNAPSHOTSFILER filter, DSKEY_DISK key, ref DS_SNAPSHOTLIST list)
		{
			return check(DsApiWrapper.dsGetSnapshots(handle, (int)filter, ref key, ref list));
		}

		public int freeSnapshotList(DS_SNAPSHOTLIST list)
		{
			return DsApiWrapper.dsFreeSnapshotList(ref list);
		}

		/// <summary>
		/// The key is passed by ref, so anything dsMountSnapshot writes into it reaches the caller.
		/// </summary>
		public int mountSnapshot(ref DSKEY_SNAPSHOT key)
		{
			return check(DsApiWrapper.dsMountSnapshot(handle, ref key));
		}

		public int unmountSnapshot(DSKEY_SNAPSHOT key)
		{
			return check(DsApiWrapper.dsUnmountSnapshot(handle, ref key));
		}

		public int getTimeViewDisk(ref DSKEY_SNAPSHOT key, ref DS_DISKLIST list)
		{
			return check(DsApiWrapper.dsGetTimeViewDisk(handle, ref key, ref list));
		}
		#endregion

		#region Remote boot and repair
		/// <summary>
		/// These are queries 0 and 1 of dsPXEState. As with isOriginalDiskHasSnapshots, an error
		/// reads as false and skips check.
		/// </summary>
		public bool isCanEnablePXEBoot()
		{
			return DsApiWrapper.dsPXEState(handle, 0) == DsApiWrapper.DS_TRUE;
		}

		public bool isEnablePXEBoot()
		{
			return DsApiWrapper.dsPXEState(handle, 1) == DsApiWrapper.DS_TRUE;
		}

		/// <summary>
		/// One native call serves both methods: the last argument is 0 here and 1 in
		/// reconfigPXEBoot.
		/// </summary>
		public int enablePXEBoot(ref NIC_ADDRESS mac)
		{
			return check(DsApiWrapper.dsEnablePXEBoot(handle, ref mac, 0));
		}

		public int reconfigPXEBoot(ref NIC_ADDRESS mac)
		{
			return check(DsApiWrapper.dsEnablePXEBoot(handle, ref mac, 1));
		}

		/// <summary>
		/// dsSetPXEBootOnServer gets 1 here and 0 in setPXEBootPropertiesOnServer. dsDisablePXEBoot
		/// below gets 1 in disablePXEBootOnServer and 0 in disablePXEBoot.
		/// </summary>
		public int enablePXEBootOnServer(ref REMOTEBOOT_PROPERTIES prop)
		{
			return check(DsApiWrapper.dsSetPXEBootOnServer(handle, ref prop, 1));
		}

		public int setPXEBootPropertiesOnServer(ref REMOTEBOOT_PROPERTIES prop)
		{
			return check(DsApiWrapper.dsSetPXEBootOnServer(handle, ref prop, 0));
		}

		public int disablePXEBootOnServer()
		{
			return check(DsApiWrapper.dsDisablePXEBoot(handle, 1));
		}

		public int disablePXEBoot()
		{
			return check(DsApiWrapper.dsDisablePXEBoot(handle, 0));
		}

		public int getValidNICList(ref NIC_LIST list)
		{
			return check(DsApiWrapper.dsGetValidNICList(handle, ref list));
		}

		public int freeNICList(ref NIC_LIST list)
		{
			return DsApiWrapper.dsFreeNICList(ref list);
		}

		/// <summary>
		/// repairConnection and refreshDiskInfo share dsRepairConnection, passing 0 and 1. It goes
		/// through the handle like the other service calls, so connect must have succeeded first.
		/// </summary>
		public int repairConnection()
		{
			return check(DsApiWrapper.dsRepairConnection(handle, 0));
		}

		public int refreshDiskInfo()
		{
			return check(DsApiWrapper.dsRepairConnection(handle, 1));
		}
		#endregion

		#region Notifications and language
		/// <summary>
		/// Reads into a 64-character buffer. lang is assigned on every return, including failures.
		/// </summary>
		public int getServiceLanguage(ref string lang)
		{
			StringBuilder text = new StringBuilder(64);
			int result = check(DsApiWrapper.dsGetServiceLanguage(handle, text, text.Capacity));
			lang = text.ToString();
			return result;
		}

		public int setServiceLanguage(string lang)
		{
			return check(DsApiWrapper.dsSetServiceLanguage(handle, lang));
		}

		/// <summary>
		/// pResult is memory supplied by the caller. All four values are passed through unchanged.
		/// </summary>
		public int getNotificationInfo(uint timestamp, uint sn, int maxCount, IntPtr pResult)
		{
			return check(DsApiWrapper.dsGetNotificationInfo(handle, timestamp, sn, maxCount, pResult));
		}
		#endregion

		#region Storage servers (IMA library)
		/// <summary>
		/// No method in this region or the licence region uses the service handle or check, so they
		/// work even while isNoConnection is true.
		/// </summary>
		public int IMABuildVersion(ref int major, ref int minor, ref int beta)
		{
			return DsApiWrapper.imaBuildVersion(ref major, ref minor, ref beta);
		}

		public int scanServerInfo(string host, ref TDiscoveryServerInfo info)
		{
			return DsApiWrapper.imaScanServerInfo(host, ref info);
		}

		public int loginServer(string ip, int port, string user, string password, int flags, string initiator, string secret)
		{
			return DsApiWrapper.imaLoginServer(ip, port, user, password, flags, initiator, secret);
		}

		/// <summary>
		/// auth arrives by value and is passed by ref, so nothing the library writes into it
		/// reaches the caller.
		/// </summary>
		public int checkLogin(string ip, int port, TAuthInfo auth)
		{
			return DsApiWrapper.imaCheckLogin(ip, port, ref auth);
		}

		public int enableProtocol(string ip, int port)
		{
			return DsApiWrapper.imaServerCall(ip, port, 0);
		}

		public int testConnection(string ip, int port)
		{
			return DsApiWrapper.imaServerCall(ip, port, 1);
		}

		public int allocDisk(string ip, int port, string user, string password, int sectors, ref int mirrorDiskNum)
		{
			return DsApiWrapper.imaAllocDisk(ip, port, user, password, sectors, ref mirrorDiskNum);
		}

		public int setRecoveryPwd(string server, string password)
		{
			return DsApiWrapper.imaSetRecoveryPwd(server, password);
		}

		public int getiSCSIExtendedSetting(string ip, ref TiSCSIExtendedSetting setting)
		{
			return DsApiWrapper.imaISCSIExtendedSetting(ip, ref setting, 0);
		}

		public int setiSCSIExtendedSetting(string ip, ref TiSCSIExtendedSetting setting)
		{
			return DsApiWrapper.imaISCSIExtendedSetting(ip, ref setting, 1);
		}

		public int getServerlist(ref TServerListRegistry list)
		{
			return DsApiWrapper.imaGetServerlist(ref list);
		}

		public int getServerFlag(string server, ref int flag)
		{
			return DsApiWrapper.imaServerFlag(server, ref flag, 0);
		}

		/// <summary>
		/// flag is a local copy passed by ref. imaServerFlag gets 1 here, while getServerFlag
		/// passes 0 and receives the value through its own ref parameter.
		/// </summary>
		public int setServerFlag(string server, int flag)
		{
			return DsApiWrapper.imaServerFlag(server, ref flag, 1);
		}

		public int removeServer(string serverName)
		{
			return DsApiWrapper.imaRemoveServer(serverName);
		}
		#endregion

		#region Licence
		public int getLicenseEx(ref TLicenseEx_ProductKeycode keycodes)
		{
			return DsApiWrapper.imaGetLicenseEx(ref keycodes);
		}

		/// <summary>
		/// As with the other free methods, the struct is a copy, so the caller's count and keycodes
		/// fields stay unchanged.
		/// </summary>
		public int freeLicenseStructure(TLicenseEx_ProductKeycode keycodes)
		{
			return DsApiWrapper.imaFreeLicenseStructure(ref keycodes);
		}

		public int exportRegistrat(string keyCode, string filePath)
		{
			return DsApiWrapper.imaExportRegistrat(keyCode, filePath);
		}

		/// <summary>
		/// The activated keycode comes back in a 128-character buffer. activeKeycode is assigned
		/// whatever the buffer holds, whether or not the call succeeded.
		/// </summary>
		public int importSignatureEx(string filePath, ref string activeKeycode)
		{
			StringBuilder text = new StringBuilder(128);
			int result = DsApiWrapper.imaImportSignatureEx(filePath, text, text.Capacity);
			activeKeycode = text.ToString();
			return result;
		}

		public int removeLicense(string keyCode)
		{
			return DsApiWrapper.imaRemoveLicense(keyCode);
		}

		public int registerKeycode(string keyCode)
		{
			return DsApiWrapper.imaRegisterKeycode(keyCode);
		}

		/// <summary>
		/// The enum is cast to int, so License_Desktop goes out as 1.
		/// </summary>
		public int checkLicense(TLicenseEx_Qualifier qualifier, ref TLicenseEx_IsLicenseRes result)
		{
			return DsApiWrapper.imaCheckLicense((int)qualifier, ref result);
		}
		#endregion
	}
}
