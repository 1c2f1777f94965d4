/*
 * Binds the program to native code through P/Invoke: the backup service's client API, the IMA
 * storage-server and licence library, the language string table, and a few Windows and C runtime
 * calls. Each library is named by a constant. The service and IMA entries use CharSet.Unicode, so
 * strings go out as UTF-16 and StringBuilder buffers come back as wide characters with sizes
 * counted in characters. The class holds no state: DsApiCaller adds the handle and error checks on
 * top.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using DemoUI.DsApiStructure;

namespace DemoUI
{
	/// <summary>
	/// P/Invoke declarations of the backup service's client API (DsApi), the IMA/iSCSI and licence
	/// library (IMALib), the language string table (ALStrTable) and the Windows calls the program
	/// uses. Every handle is an IntPtr; strings come back as UTF-16.
	/// </summary>
	public class DsApiWrapper
	{
		public const int DS_ERROR_SUCCESS = 0;
		/// <summary>
		/// dsPXEState and dsOriginalDiskSnapshots report yes as 1. Callers compare their results
		/// with DS_TRUE, so any other value, errors included, means no.
		/// </summary>
		public const int DS_TRUE = 1;
		public const int DS_FALSE = 0;

		/// <summary>
		/// These are bare file names, so Windows finds the DLLs through its normal search order,
		/// which starts with the program's directory.
		/// </summary>
		private const string DSAPI = "DsApi.dll";
		private const string IMALIB = "IMALib.dll";
		private const string STRTABLE = "ALStrTable.dll";

		#region Windows and C runtime
		/// <summary>
		/// The explicit W entry point matches CharSet.Unicode, and the bool result marshals as a
		/// 4-byte Win32 BOOL.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetVersionExW")]
		public static extern bool GetVersionEx(ref OSVERSIONINFOEX info);

		[DllImport("kernel32.dll")]
		public static extern void GetLocalTime(ref SYSTEMTIME st);

		/// <summary>
		/// Takes the address of a 32-bit time_t and returns a pointer to a tm in the C runtime's
		/// own buffer, or IntPtr.Zero when the time cannot be converted. A later call overwrites
		/// that buffer, so copy the result with Marshal.PtrToStructure at once. Cdecl matches how
		/// the runtime exports it.
		/// </summary>
		[DllImport("msvcrt.dll", EntryPoint = "_localtime32", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr localtime(ref int time);

		/// <summary>
		/// Normalises out-of-range tm fields and writes them back through ref; for example, tm_min
		/// 75 becomes 15 with tm_hour raised by one. It returns the 32-bit time, or -1 on failure.
		/// </summary>
		[DllImport("msvcrt.dll", EntryPoint = "_mktime32", CallingConvention = CallingConvention.Cdecl)]
		public static extern int mktime(ref TM tm);

		/// <summary>
		/// ShellExecute returns a value above 32 on success and a smaller one as an error code,
		/// wrapped in an IntPtr.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "ShellExecuteW")]
		public static extern IntPtr ShellExecute(IntPtr hwnd, string verb, string file, string parameters, string dir, int showCmd);
		#endregion

		#region Language string table
		/// <summary>
		/// Returns the table handle that the later AL_st calls take, and AL_stFini releases it.
		/// </summary>
		[DllImport(STRTABLE, CharSet = CharSet.Unicode)]
		public static extern IntPtr AL_stInit(string path, string prefix, string suffix);
		[DllImport(STRTABLE)]
		public static extern void AL_stFini(IntPtr handle);
		/// <summary>
		/// The result is read as a single byte, not as a 4-byte BOOL.
		/// </summary>
		[DllImport(STRTABLE, CharSet = CharSet.Unicode)]
		public static extern byte AL_stIsLangSupported(IntPtr handle, string lang);
		[DllImport(STRTABLE, CharSet = CharSet.Unicode)]
		public static extern int AL_stSetLang(IntPtr handle, string lang);
		/// <summary>
		/// Returns a pointer to a wide string, which is read with Marshal.PtrToStringUni.
		/// </summary>
		[DllImport(STRTABLE, CharSet = CharSet.Unicode)]
		public static extern IntPtr AL_stGetValue(IntPtr handle, string key, string defaultValue);
		/// <summary>
		/// These array calls carry no CharSet, because strings come back as raw pointers that the
		/// default does not affect. AL_s_arr_get_at_c_str takes an index from 0 up to one less than
		/// AL_s_arr_count.
		/// </summary>
		[DllImport(STRTABLE)]
		public static extern void AL_stGetSupportedLangs(IntPtr handle, IntPtr strArray);
		[DllImport(STRTABLE)]
		public static extern int AL_s_arr_count(IntPtr strArray);
		[DllImport(STRTABLE)]
		public static extern IntPtr AL_s_arr_get_at_c_str(IntPtr strArray, int index);
		[DllImport(STRTABLE)]
		public static extern void AL_s_arr_destroy(IntPtr strArray);
		#endregion

		#region Backup service
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int getIMAPath();
		/// <summary>
		/// The bool marshals as a 4-byte BOOL, so any nonzero native value reads as true.
		/// </summary>
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern bool dsIsServiceRunning();
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsStartService();
		/// <summary>
		/// Writes the new handle through ref. DsApiCaller.connect treats a nonzero return as
		/// failure.
		/// </summary>
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsConnect(ref IntPtr handle);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern void dsDisconnect(IntPtr handle);
		/// <summary>
		/// size is the buffer length in characters, which DsApiCaller takes from
		/// StringBuilder.Capacity.
		/// </summary>
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsFormatMessage(int code, StringBuilder buffer, int size);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsGetMirConfigs(IntPtr handle, int filter, ref DSKEY_DISK key, ref DS_MIRCONFIGLIST list);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsFreeMirConfigList(ref DS_MIRCONFIGLIST list, uint flags);
		/// <summary>
		/// diskKey is a raw IntPtr where other calls use ref DSKEY_DISK, so it accepts IntPtr.Zero
		/// or memory the caller marshals itself.
		/// </summary>
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsGetDiskInfo(IntPtr handle, int filter, IntPtr diskKey, uint infoLevel, int forceRefresh, ref DS_DISKLIST list);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsFreeDiskList(ref DS_DISKLIST list, uint flags);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsGetMirrorStat(IntPtr handle, ref DSKEY_DISK key, ref DS_MIRRORSTAT stat);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsRetRollbackResult(IntPtr handle, ref DSKEY_DISK key, ref DS_ROLLBACKPROGRESS progress);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsRetRestoreResult(IntPtr handle, ref DSKEY_DISK key, ref DS_RESTOREPROGRESS progress);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsGetSnapshots(IntPtr handle, int filter, ref DSKEY_DISK key, ref DS_SNAPSHOTLIST list);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsFreeSnapshotList(ref DS_SNAPSHOTLIST list);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsMountSnapshot(IntPtr handle, ref DSKEY_SNAPSHOT key);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsUnmountSnapshot(IntPtr handle, ref DSKEY_SNAPSHOT key);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsGetTimeViewDisk(IntPtr handle, ref DSKEY_SNAPSHOT key, ref DS_DISKLIST list);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsPolicyAction(IntPtr handle, ref DSKEY_DISK key, int action);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsChangeMirrorConfig(IntPtr handle, ref DS_MIRRORCONFIG config);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsCheckConflictDisk(IntPtr handle, ref DSKEY_DISK key, ref DS_CONFLICTPARTITION_LIST list);
		/// <summary>
		/// toSnapshot and the yes/no ints on the calls below are passed as given. DsApiCaller only
		/// sends 0 or 1 in them.
		/// </summary>
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsRollback(IntPtr handle, ref DSKEY_SNAPSHOT key, int toSnapshot);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsRestorePrimary(IntPtr handle, ref DSKEY_DISK primary, int restoreType, ref DSKEY_DISK target);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsIsRollbackFinished(IntPtr handle, ref DSKEY_DISK key, ref int isFinished);
		/// <summary>
		/// Takes no handle, so it can be called whether or not a connection is open.
		/// </summary>
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsRebootMachine();
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsGetSystemInfo(IntPtr handle, ref SafeSystemInfo info);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsGetBootProperties(IntPtr handle, ref BOOT_PROPERTIES prop);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsPXEState(IntPtr handle, int query);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsEnablePXEBoot(IntPtr handle, ref NIC_ADDRESS mac, int reconfig);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsSetPXEBootOnServer(IntPtr handle, ref REMOTEBOOT_PROPERTIES prop, int enable);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsDisablePXEBoot(IntPtr handle, int onServer);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsGetValidNICList(IntPtr handle, ref NIC_LIST list);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsFreeNICList(ref NIC_LIST list);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsRepairConnection(IntPtr handle, int refreshOnly);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsOriginalDiskSnapshots(IntPtr handle, ref DSKEY_DISK key, int clear);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsEnableMirrorDisk(IntPtr handle, ref DS_ENABLEMIRRORPARAM param);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsGetServiceLanguage(IntPtr handle, StringBuilder lang, int size);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsSetServiceLanguage(IntPtr handle, string lang);
		/// <summary>
		/// result is a pointer supplied by the caller rather than a ref struct, so the caller
		/// allocates and reads that memory itself.
		/// </summary>
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsGetNotificationInfo(IntPtr handle, uint timestamp, uint sn, int maxCount, IntPtr result);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern void dsFreeNotifications(IntPtr notifications);
		[DllImport(DSAPI, CharSet = CharSet.Unicode)]
		public static extern int dsTakeXray(IntPtr handle, string filePath);
		#endregion

		#region IMA, storage servers and licence
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaBuildVersion(ref int major, ref int minor, ref int beta);
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaFormatMessage(int code, StringBuilder buffer, int size);
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaScanServerInfo(string host, ref TDiscoveryServerInfo info);
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaLoginServer(string ip, int port, string user, string password, int flags, string initiator, string secret);
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaCheckLogin(string ip, int port, ref TAuthInfo auth);
		/// <summary>
		/// One entry point serves two operations: DsApiCaller passes call 0 from enableProtocol and
		/// 1 from testConnection.
		/// </summary>
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaServerCall(string ip, int port, int call);
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaAllocDisk(string ip, int port, string user, string password, int sectors, ref int mirrorDiskNum);
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaSetRecoveryPwd(string server, string password);
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaISCSIExtendedSetting(string ip, ref TiSCSIExtendedSetting setting, int set);
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaGetServerlist(ref TServerListRegistry list);
		/// <summary>
		/// DsApiCaller passes set 0 from getServerFlag and 1 from setServerFlag.
		/// imaISCSIExtendedSetting takes the same 0/1 switch from its get and set methods.
		/// </summary>
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaServerFlag(string server, ref int flag, int set);
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaRemoveServer(string server);
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaGetLicenseEx(ref TLicenseEx_ProductKeycode keycodes);
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaFreeLicenseStructure(ref TLicenseEx_ProductKeycode keycodes);
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaExportRegistrat(string keyCode, string filePath);
		/// <summary>
		/// activeKeycode is a wide-character output buffer, and size is its capacity in characters,
		/// which is 128 from DsApiCaller.
		/// </summary>
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaImportSignatureEx(string filePath, StringBuilder activeKeycode, int size);
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaRemoveLicense(string keyCode);
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaRegisterKeycode(string keyCode);
		[DllImport(IMALIB, CharSet = CharSet.Unicode)]
		public static extern int imaCheckLicense(int qualifier, ref TLicenseEx_IsLicenseRes result);
		#endregion
	}
}
