/*
 * Defines the constants and UI enums, and the sequential Unicode structs that carry disk,
 * mirror-policy, restore-point, PXE, storage-server and licence data across the native boundary.
 * Field order and the SizeConst sizes fix each struct's binary layout, so moving, adding or
 * resizing a field changes every offset after it. List structs pair a count with an IntPtr that
 * the native side fills. DsApiCaller hands the disk, policy, restore-point, NIC and licence lists
 * back through its matching free calls.
 */
using System;
using System.Runtime.InteropServices;

namespace DemoUI
{
	/// <summary>
	/// Layouts of the records exchanged with the backup service's client API. Strings inside the
	/// records are fixed-size UTF-16 buffers; times are 32-bit time_t values.
	/// </summary>
	public class DSAPI_CONST
	{
		/// <summary>
		/// S_OK and NSException.NSE_OK are both 0, the same value as DsApiWrapper.DS_ERROR_SUCCESS.
		/// </summary>
		public const int S_OK = 0;
		/// <summary>
		/// These are counts of UTF-16 characters, not bytes: a NAME_LEN field takes 128 bytes and a
		/// PATH_LEN field takes 520.
		/// </summary>
		public const int NAME_LEN = 64;
		public const int PATH_LEN = 260;
	}

	public class NSException
	{
		public const int NSE_OK = 0;
	}

	/// <summary>
	/// EnableProgressBar.ProgressCategory values that have a name; categories 1 to 3 are passed as
	/// literals.
	/// </summary>
	public class DisplayCurrentDlg
	{
		/// <summary>
		/// This is a separate constant from Page_Step.ENABLE_DISK, which is 7.
		/// </summary>
		public const int ENABLE_DISK = 4;
	}

	public enum Tab_Panel
	{
		STATUS_PANEL,
		SCHEDULE_PANEL,
		RESTORE_PANEL
	}

	/// <summary>
	/// Members are numbered from 0 in declaration order, so NONE is 0 and ENABLE_DISK is 7.
	/// Inserting a member renumbers every member after it.
	/// </summary>
	public enum Page_Step
	{
		NONE,
		DISK_SELECTION_PAGE,
		BACKUP_LOCATION_PAGE,
		BACKUP_EXSITING_MIRROR,
		BACKUP_SCHEDULE_PAGE,
		RECOVERY_PAGE,
		SUMMARY_PAGE,
		ENABLE_DISK
	}

	public enum ServerFlag
	{
		SERVER_FLAG_ENABLE_ISCSI = 1
	}

	public enum Protocol_Type
	{
		ISCSI_OVER_TCP = 1,
		ALL_PROTOCAL = 3
	}

	/// <summary>
	/// The values are bits that combine, and getDiskInfo receives the sum as a uint.
	/// </summary>
	[Flags]
	public enum DS_ENUM_INFO_LEVEL
	{
		DS_INFO_BASIC = 1,
		DS_INFO_PROPERTY = 2
	}

	public enum DS_DISKFILTER_RESULT
	{
		DISKS_MSG_FOUND = 0,
		DISKS_MSG_ALARM = 1,
		DISKS_ERR_INVALIDPARAM = 2
	}

	public enum DS_HEAP_FLAGS
	{
		DS_HEAP_FLAG_ALL = 1
	}

	public enum DS_ERROR_CODE
	{
		ERR_DS_ROLLBACK_USERCANCEL = 0x6FFC0065
	}
}

namespace DemoUI.DsApiStructure
{
	/// <summary>
	/// The struct is 132 bytes: 64 UTF-16 characters for diskID, then a 4-byte partition number.
	/// Many records below embed it by value, so its size shifts their later offsets.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct DSKEY_DISK
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string diskID;
		public int nPartitionNo;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct DSKEY_SNAPSHOT
	{
		public DSKEY_DISK diskKey;
		/// <summary>
		/// Together with diskKey, this time names one restore point, and that pair is what mount,
		/// unmount, rollback and getTimeViewDisk take.
		/// </summary>
		public int snapshotTime;
	}

	/// <summary>
	/// Capacity in bytes is sectors × bytesPerSector; for example, 2,097,152 × 512 = 1,073,741,824.
	/// The long aligns the struct to 8 bytes, so it occupies 16 bytes, with 4 bytes of padding
	/// after bytesPerSector.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DS_DISKSIZE
	{
		public long sectors;
		public int bytesPerSector;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct DS_SVRPROP
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string serverName;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct DS_DISKPROP
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string diskName;
		public int vscSupported;
		public int snapshotEnabled;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct DS_DISKSPEC
	{
		/// <summary>
		/// Holds up to PATH_LEN (260) characters, where the name fields hold 64.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.PATH_LEN)]
		public string drives;
		public DS_ENUM_VOLUMETYPE volType;
	}

	/// <summary>
	/// Sub-records are embedded by value, so this record's size is their sizes plus padding, and a
	/// change in any of them moves every field after it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct DS_DISK
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string diskName;
		public DSKEY_DISK diskKey;
		public int diskNo;
		public int isIPStorDisk;
		public int isPreviousMirror;
		public DS_DISKSIZE diskSize;
		public DS_SVRPROP svrProp;
		public DS_DISKPROP diskProp;
		public DS_DISKSPEC diskSpec;
	}

	/// <summary>
	/// list is a native pointer set by dsGetDiskInfo or dsGetTimeViewDisk, and freeDiskList hands
	/// it back.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DS_DISKLIST
	{
		public int nCount;
		public IntPtr list;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DS_SCHEDULE
	{
		public DS_ENUM_SCHEDULETYPE type;
		public int periodDays;
		public int periodHours;
		public int periodMinutes;
		public int actionTime;
		public int skipFrom;
		public int skipTo;
	}

	/// <summary>
	/// The path, script and key-name strings are NAME_LEN (64) characters, not PATH_LEN. The whole
	/// record goes to dsChangeMirrorConfig as it is and is embedded last in DS_ENABLEMIRRORPARAM.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct DS_MIRRORCONFIG
	{
		public DSKEY_DISK diskKey;
		public DSKEY_DISK mirrorKey;
		public DS_SCHEDULE schedule;
		public int initSyncTime;
		public DS_ENUM_MIRRORMODE mode;
		public int throttleMax;
		public int snapshotBeforeSync;
		public int snapshotAfterSchedule;
		public int maxSnapshots;
		public int postInitialMicroSync;
		public int microSyncBlock;
		public int bothSyncInterval;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string umapPath;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string preScript;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string postScript;
		public int retryPeriod;
		public int snapshotAgent;
		public int callDBAgentValve;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string encryptKeyName;
		public int zpEnabled;
		public int zpNormalThroughput;
		public int zpDeterioration;
		public int zpMonitorInterval;
		public int zpRetryInterval;
		public int maxPendingIos;
		public int desiredSyncCmdsOut;
	}

	/// <summary>
	/// The four int options come first and the mirror config last, and this order is part of the
	/// binary layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DS_ENABLEMIRRORPARAM
	{
		public int copyDataByFileSystem;
		public int scanDifference;
		public int partitionAllowed;
		public int initialMicroSync;
		public DS_MIRRORCONFIG mirrorConfig;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DS_MIRCONFIGLIST
	{
		public int nCount;
		public IntPtr list;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DS_SNAPSHOTPROGRESS
	{
		public DS_ENUM_TAKESNAPSHOT state;
		public uint totalDone;
		public uint dirtyData;
		public int iReturn;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DS_ROLLBACKPROGRESS
	{
		public DS_ENUM_ROLLBACKPROGRESS state;
		public uint totalDone;
		public uint dirtyData;
		public int iReturn;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DS_RESTOREPROGRESS
	{
		public DS_ENUM_RESTOREPROGRESS state;
		public uint totalDone;
		public uint dirtyData;
		public int iReturn;
	}

	/// <summary>
	/// The progress of whichever activity runs; the three records overlap.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct DS_PROGRESS_UNION
	{
		/// <summary>
		/// All three progress records have one shape, a 4-byte enum, two uints and an int, which is
		/// 16 bytes. So the union is 16 bytes, and each member reads the same bytes through its own
		/// state enum. For example, a state of 2 reads as DS_ROLL_FINISHED through rollbackProgress
		/// but has no name in DS_ENUM_TAKESNAPSHOT.
		/// </summary>
		[FieldOffset(0)] public DS_SNAPSHOTPROGRESS snapshotProgress;
		[FieldOffset(0)] public DS_ROLLBACKPROGRESS rollbackProgress;
		[FieldOffset(0)] public DS_RESTOREPROGRESS restoreProgress;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DS_CURPROGRESS
	{
		public DS_PROGRESS_UNION progress;
	}

	/// <summary>
	/// Five 4-byte fields plus the 16-byte progress union make this struct 36 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DS_MIRRORSTAT
	{
		public DS_ENUM_MIRRORSTATE state;
		public DS_ENUM_MIRRORERR err;
		public uint totalDone;
		public uint dirtyData;
		public int lastSync;
		public DS_CURPROGRESS curProgress;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DS_SNAPSHOT
	{
		public DSKEY_SNAPSHOT snapshotKey;
		/// <summary>
		/// A native pointer kept as it is; this layout gives it no type.
		/// </summary>
		public IntPtr timeview;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DS_SNAPSHOTLIST
	{
		public int nCount;
		public IntPtr list;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DS_CONFLICTPARTITION
	{
		public int diskNo;
		public DSKEY_DISK diskKey;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DS_CONFLICTPARTITION_LIST
	{
		public int nCount;
		public IntPtr list;
	}

	/// <summary>
	/// ByValArray copies exactly six bytes inline with no length prefix, so the struct is 6 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct NIC_ADDRESS
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public byte[] mac;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct NIC_INFO
	{
		public NIC_ADDRESS address;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string description;
	}

	/// <summary>
	/// The pointer comes first and the count second, the reverse of DS_DISKLIST. The pointer is 4
	/// or 8 bytes depending on process bitness, so count sits at offset 4 or 8.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct NIC_LIST
	{
		public IntPtr nics;
		public int count;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct REMOTEBOOT_PROPERTIES
	{
		public NIC_ADDRESS address;
		public uint bootVid;
		public int bootType;
		public int osType;
		public int timestamp;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string ipAddress;
		public int useStaticIP;
	}

	public struct DisablePxePro
	{
		public DSKEY_DISK remoteBootDiskKey;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct SafeSystemInfo
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string systemDiskId;
		public int systemPartition;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string installDiskId;
		public int installPartition;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct BOOT_PROPERTIES
	{
		public int isRemoteBoot;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string bootDiskId;
	}

	/// <summary>
	/// Five ints (20 bytes), 128 UTF-16 characters (256), three ushorts (6) and two bytes make 284
	/// bytes in all. GetVersionEx expects dwOSVersionInfoSize to hold that size before the call.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct OSVERSIONINFOEX
	{
		public int dwOSVersionInfoSize;
		public int dwMajorVersion;
		public int dwMinorVersion;
		public int dwBuildNumber;
		public int dwPlatformId;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szCSDVersion;
		public ushort wServicePackMajor;
		public ushort wServicePackMinor;
		public ushort wSuiteMask;
		public byte wProductType;
		public byte wReserved;
	}

	/// <summary>
	/// Two 64-character strings. checkLogin passes this struct by value, so it only serves as
	/// input.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct TAuthInfo
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string userName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string password;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct TDiscoveryServerInfo
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string name;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] ip;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct TiSCSIExtendedSetting
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string rPortalAddress;
	}

	/// <summary>
	/// 128 plus 128 bytes of names and a 4-byte int make 260 bytes, the stride used in
	/// TServerListRegistry.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct ISServerInfo
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string trueName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = DSAPI_CONST.NAME_LEN)]
		public string name;
		public int enabledProtocol;
	}

	/// <summary>
	/// Up to 16 ISServerInfo records (260 bytes each) packed in serverEntries.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct TServerListRegistry
	{
		public int count;
		/// <summary>
		/// Entry i starts at byte i × 260; for example, entry 3 starts at 780, with its name at
		/// +128 and enabledProtocol at +256. The whole block is 4,160 bytes.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16 * 260)]
		public byte[] serverEntries;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct TLicenseEx_ProductKeycode
	{
		public int count;
		public IntPtr keycodes;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct TLicenseEx_IsLicenseRes
	{
		public uint result;
	}

	public enum TLicenseEx_Qualifier
	{
		License_Desktop = 1
	}

	/// <summary>
	/// This is the C struct tm, nine ints. tm_mon runs from 0 to 11, tm_year counts from 1900,
	/// tm_wday 0 is Sunday, and tm_isdst is negative when unknown. mktime takes this struct, and
	/// localtime returns a pointer to one.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct TM
	{
		public int tm_sec;
		public int tm_min;
		public int tm_hour;
		public int tm_mday;
		public int tm_mon;
		public int tm_year;
		public int tm_wday;
		public int tm_yday;
		public int tm_isdst;
	}

	/// <summary>
	/// This is the Win32 SYSTEMTIME, eight 16-bit fields filled by GetLocalTime; in it, wDayOfWeek
	/// 0 is Sunday.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SYSTEMTIME
	{
		public ushort wYear;
		public ushort wMonth;
		public ushort wDayOfWeek;
		public ushort wDay;
		public ushort wHour;
		public ushort wMinute;
		public ushort wSecond;
		public ushort wMilliseconds;
	}

	/// <summary>
	/// Pointer then count, the same order as NIC_LIST.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct AL_str_array_t
	{
		public IntPtr items;
		public int count;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DS_NOTIFICATION
	{
		public uint sn;
		public uint type;
		public uint timestamp;
		/// <summary>
		/// The field is a pointer to a null-terminated UTF-16 string. Marshalling the record into
		/// managed memory copies the text into a managed string that does not depend on the native
		/// buffer.
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pszNotification;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DS_NOTIFICATIONS
	{
		public uint notificationNum;
		public IntPtr notifications;
	}

	public enum DS_ENUM_ADAPTERCALLERR { DS_FPDERR_SUCCESS = 0 }

	public enum DS_ENUM_CONFIGSFILTER { DS_MFILTER_ALLDISKS = 0, DS_MFILTER_ONEKEY = 1 }

	/// <summary>
	/// getDiskInfo casts these values to int and sends them directly. ONEKEY is 0 here but 1 in
	/// DS_ENUM_CONFIGSFILTER.
	/// </summary>
	public enum DS_ENUM_DISKSFILTER
	{
		DS_DFILTER_ONEKEY = 0,
		DS_DFILTER_ELIGIBLE = 1,
		DS_DFILTER_ELIGIBLEMIRSPART = 2,
		DS_DFILTER_ELIGIBLERSTS = 3
	}

	public enum DS_ENUM_MIRRORERR
	{
		DS_MERR_NONE = 0,
		DS_MERR_MIR_NOTFOUND = 1,
		DS_MERR_PRI_NOTFOUND = 2,
		DS_MERR_PRI_MIR_NOTFOUND = 3
	}

	/// <summary>
	/// Numbering is implicit from 0: SYNCING is 2, SWAPPED 7, SUSPENDED 10 and FUTURE 11. The value
	/// comes straight from the service, so a member inserted in the middle would shift every later
	/// value.
	/// </summary>
	public enum DS_ENUM_MIRRORSTATE
	{
		DS_MSTATE_INITIALIZING = 0,
		DS_MSTATE_STOPPED,
		DS_MSTATE_SYNCING,
		DS_MSTATE_SNAPSHOTING,
		DS_MSTATE_ROLLBACKING,
		DS_MSTATE_WAITNEXTSYNC,
		DS_MSTATE_WAITINITSYNC,
		DS_MSTATE_SWAPPED,
		DS_MSTATE_RESTORING,
		DS_MSTATE_VERIFYING,
		DS_MSTATE_SUSPENDED,
		DS_MSTATE_FUTURE
	}

	public enum DS_ENUM_RESTOREPROGRESS
	{
		DS_RESTORE_INITIALIZE = 0,
		DS_RESTORE_INPROGRESS,
		DS_RESTORE_FINISHED,
		DS_RESTORE_ERREXIT
	}

	public enum DS_ENUM_ROLLBACKPROGRESS
	{
		DS_ROLL_INITIALIZE = 0,
		DS_ROLL_INPROGRESS,
		DS_ROLL_FINISHED,
		DS_ROLL_ERREXIT
	}

	public enum DS_ENUM_SNAPSHOTSFILER { DS_SFILTER_DISK = 0 }

	public enum DS_ENUM_TAKESNAPSHOT
	{
		DS_SNAPSHOT_SYNCDATA = 0,
		DS_SNAPSHOT_TAKESNAPSHOT
	}

	public enum DS_ENUM_SCHEDULETYPE
	{
		DS_SCHEDULE_EXACT_DAYS = 0,
		DS_SCHEDULE_PERIOD
	}

	public enum DS_ENUM_MIRRORMODE { DS_MMODE_PERIODIC = 0 }

	public enum DS_ENUM_VOLUMETYPE { DS_VOLUME_BASIC = 0, DS_VOLUME_LDM }

	/// <summary>
	/// The values are powers of two but the enum lacks [Flags], so a combined value such as 5
	/// prints as a number rather than as names.
	/// </summary>
	public enum DS_ENUM_EVENTTYPE
	{
		DS_EVENT_ERROR = 1,
		DS_EVENT_WARNING = 2,
		DS_EVENT_INFO = 4
	}
}
