using DemoUI.DsApiStructure;
namespace DemoUI
{
	/// <summary>
	/// Error codes from the storage API and the iSCSI client library. Several names share one
	/// value, so two of them cannot both be case labels in one switch.
	/// </summary>
	public class ErrorStatus
	{
		/// <summary>
		/// Zero is the only success value. EnableProgressBar.finish treats any other result as an
		/// error.
		/// </summary>
		public const int DSRET_ERROR_SUCCESS = ( 0 );               ///* success */

		/// <summary>
		/// Warning codes are this base OR'd with a low code. For example, DSRET_DISK_NOT_FOUND is
		/// 0x6FFC0000 | 0x0010 = 0x6FFC0010. Every value stays below 0x7FFFFFFF, so each fits an
		/// int.
		/// </summary>
		public const int DSTATUS_WARNING_BASE = ( 0x6FFC0000 );
		/// <summary>
		/// The RPC and session codes also set bit 0x8000, e.g. 0x6FFC0000 | 0x8004 = 0x6FFC8004.
		/// This keeps them apart from the plain warning codes in 0x6FFC00xx.
		/// </summary>
		public const int DSRET_ERROR_RPC_SESSION_TIMEOUT = ( 0x6FFC8004 );
		/// <summary>
		/// Handle, context and address codes take 0x8000 to 0x8002 above the warning base. The
		/// timeout at 0x6FFC8004 is declared first, so the order of lines does not follow the
		/// values.
		/// </summary>
		public const int DSRET_ERROR_INVALID_HANDLE = ( 0x6FFC8000 );          ///* invalid handle */
		public const int DSRET_ERROR_CLIENTCONTEXT_CREATE_FAILURE = ( 0x6FFC8001 );     ///* client context creating failure */
		public const int DSRET_ERROR_HOST_IP_RESOLVE_FAILURE = ( 0x6FFC8002 );     ///* host ip resolving failure */
		/// <summary>
		/// 0x6FFC8005 is one above the session timeout, so a range from 0x6FFC8000 to 0x6FFC8005
		/// holds every RPC and session code named here.
		/// </summary>
		public const int DSRET_ERROR_RPCCALLERR = ( 0x6FFC8005 );          ///* RPC call failure */
		/// <summary>
		/// Disk and partition lookups use the low codes 0x10 and 0x11, so 0x6FFC0010 and 0x6FFC0011
		/// differ only in the last bit.
		/// </summary>
		public const int DSRET_DISK_NOT_FOUND = ( 0x6FFC0010 );     ///* DS_STATUS_WARNING | 0x0010) */
		public const int DSRET_PARTITION_NOT_FOUND = ( 0x6FFC0011 );     ///* DS_STATUS_WARNING | 0x0011)*/
		/// <summary>
		/// Task codes sit at 0x60, 0x65 and 0x67: another task running is 0x6FFC0060, a cancelled
		/// task 0x6FFC0065 and no running task 0x6FFC0067.
		/// </summary>
		public const int DSRET_OTHER_TASK_RUNNING = ( 0x6FFC0060 );      ///* DS_STATUS_WARNING | 0x0060)  */
		/// <summary>
		/// Primary and mirror codes come in pairs where the mirror code is one above the primary:
		/// 0x12 and 0x13 for not found, 0x14 and 0x15 for unavailable, 0x31 and 0x32 for offline.
		/// </summary>
		public const int DSTATUS_PRIMARY_NOT_FOUND = ( 0x6FFC0012 );   ///* DS_STATUS_WARNING | 0x0012)   */
		public const int DSTATUS_MIRROR_NOT_FOUND = ( 0x6FFC0013   );      ///* DS_STATUS_WARNING | 0x0013)    */

		public const int DSTATUS_PRIMARY_IS_UNAVAILABLE = ( 0x6FFC0014  );///* DS_STATUS_WARNING | 0x0014)     */
		public const int DSTATUS_MIRROR_IS_UNAVAILABLE =	( 0x6FFC0015 );    ///* DS_STATUS_WARNING | 0x0015)     */

		/// <summary>
		/// 0x30 covers the pair as a whole, while 0x31 and 0x32 name the primary or the mirror
		/// alone.
		/// </summary>
		public const int DSTATUS_NOT_BOTH_DISKS_PRESENT = ( 0x6FFC0030  ); ///* DS_STATUS_WARNING | 0x0030)*/

		public const int DSTATUS_PRIMARY_OFFLINE = ( 0x6FFC0031 );       ///* DS_STATUS_WARNING | 0x0031)    */
		public const int DSTATUS_MIRROR_OFFLINE = ( 0x6FFC0032 );        ///* DS_STATUS_WARNING | 0x0032)     */

		/// <summary>
		/// stopAllBackupsMenu_Click accepts this code from a cancel call as it does success, and
		/// shows no message for it.
		/// </summary>
		public const int DSTATUS_NO_RUNNING_TASK = ( 0x6FFC0067 );       ///* DS_STATUS_WARNING | 0x0067)     */
		/// <summary>
		/// This value is negative, so it cannot collide with the hexadecimal warning codes or the
		/// positive library codes.
		/// </summary>
		public const int  SERVICE_CRASH=	-7;
		/// <summary>
		/// Each short alias from here on repeats a value that is defined again below: 918 connect
		/// failed, 833 invalid parameter, 1536 signature import failed, 847 RPC authentication
		/// error, 923 client authentication failed, 1010 not enough storage, 1030 server busy, 830
		/// missing TrueName, 1523 to 1525 registration server codes, 1519 invalid keycode and 1522
		/// data generation failed. If one side is changed without the other, the two names stop
		/// agreeing.
		/// </summary>
		public const int CONNECTIONFAIL = 918;      /*RPC SERVER IP INCORRECT */
		public const int InvalidPara = 833;    	/*Invalid Parameter */
		public const int InvalidImportFile = 1536;
		public const int AuthenticateFail = 847;     	/*RPC Alert the password is not correct. */
		public const int AuthenticateFailClient = 923;     /*Iscsi Alert the password is not correct.*/
		public const int ServerNotEnoughSpace =  1010;   /* server is not enough space */
		public const int ServerBusy = 1030;				 /* Server busy */
		public const int ServerTrueName =830;    /*  The server's TrueName could not be found; reconnect the server */
		public const int ServerUnreachable = 1523;     /* The IPStor server could not be reached due to either network problems or because the server is down; try the operation again. */
		/// <summary>
		/// KeycodeConflict at 1525 is declared before NotRecordInServer at 1524. The order of
		/// declaration has no effect on the values.
		/// </summary>
		public const int KeycodeConflict = 1525; /* cannot register product to reg center because there has servers using the same keycodes */
		public const int NotRecordInServer = 1524; /* the iascii.exe did not record the key code in the server */
		public const int InvalidKey = 1519;  /* Keycode is not valid */
		public const int NoNic = 1522;  /* can't find nic ,generate data failed */
		/// <summary>
		/// Although it sits among the decimal aliases, this is a warning code: 0x6FFC0000 | 0x0065.
		/// </summary>
		public const int DSTATUS_TASK_CANCELED = ( 0x6FFC0065 ); ///* DS_STATUS_WARNING | 0x0065)     */
		/// <summary>
		/// The library codes count up from this base. The first one, ERR_ISCMLIB_ADD_PORTAL, is 818
		/// + 1 = 819.
		/// </summary>
		public const int ERR_ISCMLIB_BASE = ( 818 );   /* Same base from BIserver */
		/// <summary>
		/// 901 lies outside the run that starts at 819. It is 818 + 83, so it cannot be found by
		/// counting from the base.
		/// </summary>
		public const int ERR_ISCMLIB_MS_ISCSI_SERVICE_IS_NOT_RUNNING = ( 901 );
		public const int ERR_ISCMLIB_ADD_PORTAL = ( 819 );    /*can't connect to server IP*/
		public const int ERR_ISCMLIB_GET_TARGET_LIST = ( 820 );
		public const int ERR_ISCMLIB_LOGIN_TARGET = ( 821 );  /* Login to iSCSI Target failed! */
		public const int ERR_ISCMLIB_CANNOT_FIND_TARGET   =          ( 822  );
		public const int ERR_ISCMLIB_GETPROPERTIES = ( 823 );
		/// <summary>
		/// Codes 824 to 826 and 869 to 871 form mismatch, unsupported and match triples. 826 and
		/// 871 name a match, so not every nonzero code here names a failure.
		/// </summary>
		public const int ERR_WWID_NOT_MATCH   =  ( 824  );   /* Device wwid and db's wwid not matched */
		public const int ERR_NOT_SUPPORT_WWID   =  ( 825  );  /* No wwid info for it */
		public const int ERR_WWID_MATCH    = ( 826  );                 /* Device wwid and db's wwid matched */
		/// <summary>
		/// 827 is a separate invalid-value code. The alias InvalidPara maps to 833, not to this
		/// one.
		/// </summary>
		public const int ERR_INVLIDVALUE= ( 827 );   /* Invalid Paramtere */
		public const int ERR_SAVE_ISCSI_AUTHINFO= ( 828 );
		public const int ERR_CANNOT_FIND_DISKID= ( 829 );
		public const int ERR_ISCMLIB_NULL_SERVER_TRUENAME = ( 830 );   /* *  The server's TrueName could not be found; *  reconnect the server */
		/// <summary>
		/// This code, 831, and ERR_ISCMLIB_INVALID_INITIATOR_NAME at 875 differ by only one
		/// underscore in the name, but they are different codes.
		/// </summary>
		public const int ERR_ISCMLIB_INVALID_INITIATORNAME       =    ( 831 ); 
		public const int ERR_ISCMLIB_MS_INITIATOR_NOT_INSTALLED= ( 832 );
		public const int ERR_ISCMLIB_INVALID_PARAMETER   =               ( 833);       /*   Invalid Parameter such as IP = "" */
		public const int ERR_ISCMLIB_SERVER_INUSE   =                    ( 834 );
		public const int ERR_ISCMLIB_SERVER_ALREADY_ADDED   =            ( 835 );
		public const int ERR_ISCMLIB_SERVER_COUNT_EXCEED = ( 836);
		public const int ERR_ISCMLIB_GETTING_SECRET_FAILED        =      ( 837);
		public const int ERR_ISCMLIB_SAVE_INITIATOR_NAME          =      ( 838);
		public const int ERR_ISCMLIB_GET_INITIATOR_NAME          =       ( 839);  /* Get initator name failed */
		public const int ERR_ISCMLIB_SERVER_NOT_FOUND  =                 ( 840);     /* Can not find the server with the server ip */
		public const int ERR_ISCMLIB_LOAD_SNAPSHOT_INFO =                ( 841);
		public const int ERR_ISCMLIB_MESSAGE_NOT_FOUND =                 ( 842);  /* Can not find message file */
		public const int ERR_ISCMLIB_NO_SUGGESTION  =                    ( 843); /* resume server's iscsi setting to default*/
		public const int ERR_ISCMLIB_GET_SERVER_TYPE_FAILED         =    ( 844);
		public const int ERR_ISCMLIB_GET_REGISTRY_ISCSIINFO_FAILED  =    ( 845); /*when connect to server, fail to get MS iscsi initiator info from registry */
		public const int ERR_ISCMLIB_REFRESH_SERVER_LIST_FAILED =        ( 846);
		/// <summary>
		/// 847 is the RPC authentication failure. The iSCSI client authentication failure is 923,
		/// and each has its own short alias.
		/// </summary>
		public const int ERR_ISCMLIB_RPC_AUTHERROR =                 ( 847); /* RPC client library not authenticated! */
		public const int ERR_ISCMLIB_FATAL_ERROR   =                     ( 848); /* fatal error  fail to connect to iscsi target */
		public const int ERR_ISCMLIB_RPC_PROCUNAVAIL =                   ( 849);
		public const int ERR_ISCMLIB_BUFFER_TOO_SMALL=                   ( 850); /* the buffer size too small when get substate */
		public const int ERR_ISCMLIB_GET_ISCSI_HBA_FAILED =              ( 851);
		public const int ERR_ISCMLIB_SET_ISCSI_HBA_FAILED  =             ( 852);
		public const int ERR_ISCMLIB_GET_ISCSI_HBA_LIST_FAILED =         ( 853);
		/// <summary>
		/// Values jump from 853 to 868 here, so the position of a line in this list does not give
		/// its code.
		/// </summary>
		public const int ERR_ISCMLIB_GET_DISK_INFO_FAILED =              ( 868);  /* GetDiskInfo failed */
		public const int ERR_SN_NOT_MATCH              =                 ( 869); 
		public const int ERR_NOT_SUPPORT_SN            =                 ( 870);
		public const int ERR_SN_MATCH                 =                  ( 871);     
		public const int ERR_ISCMLIB_GET_SERVER_VERSION_FAILED =         ( 872);
		public const int ERR_ISCMLIB_GET_ISCSI_CONFIG_FAILED   =         ( 873);
		public const int ERR_ISCMLIB_SET_ISCSI_CONFIG_FAILED   =         ( 874);
		public const int ERR_ISCMLIB_INVALID_INITIATOR_NAME    =         ( 875);
		/// <summary>
		/// The short alias CONNECTIONFAIL is 918, not ERR_ISCMLIB_ADD_PORTAL at 819, although both
		/// comments speak of failing to reach the server.
		/// </summary>
		public const int ERR_ISCMLIB_CONNECT_FAILED            =         ( 918);  /* RPC SERVER IP INCORRECT */
		public const int ERR_ISCMLIB_AUTH_CLIENT_FAILED        =         ( 923);  /*Iscsi  Alert the password is not correct.*/
		public const int ERR_ISCMLIB_AUTH_DOMAIN_CLIENT_FAILED  =        ( 924);
		public const int ERR_ISCMLIB_AUTH_RESET_SECRET_FAILED  =         ( 925);
		public const int ERR_ISCMLIB_AUTH_CLIENT_IPSTOR51_ROOT_FAILED =  ( 926);
		public const int ERR_ISCMLIB_ADDING_CLIENT_FAILED     =          ( 928);
		public const int ERR_ISCMLIB_ADDING_DOMAIN_CLIENT_FAILED=        ( 929);
		/// <summary>
		/// After 928 the next codes are spaced by ten (938, 948, 958, 968). Then 973, 974 and 978
		/// break the step.
		/// </summary>
		public const int ERR_ISCMLIB_GET_PROTOCOLIST_LIST_FAILED =       ( 938);
		public const int ERR_ISCMLIB_RESET_ISCSI_PWD_FAILED            = ( 948);
		public const int ERR_ISCMLIB_ALLOCATE_DISK       =               ( 958);     
		public const int ERR_ISCMLIB_REGISTER_PROTOCOL_FAILED         =  ( 968); 
		public const int ERR_ISCMLIB_GET_CLIENT_DEVICES_FAILED        =  ( 973); 
		public const int ERR_ISCMLIB_DELETE_CLIENT_DEVICE_FAILED      =  ( 974); 
		public const int ERR_ISCMLIB_SET_ISCSI_PROPERTIES_FAILED      =  ( 978); 
		/// <summary>
		/// EnableProgressBar does not report a failed repair with 998. It passes -1 to finish
		/// instead.
		/// </summary>
		public const int ERR_ISCMLIB_REPAIR_CONNECTION_FAILED         =  ( 998);

		/// <summary>
		/// The application control codes run without gaps from 999 to 1005.
		/// </summary>
		public const int ERR_ISCMLIB_APPCTRL_RUN_FAILED               =  ( 999);  
		public const int ERR_ISCMLIB_APPCTRL_DB_RUN_FAILED            =  ( 1000); 
		public const int ERR_ISCMLIB_APPCTRL_CREATE_REG_FILE          =  ( 1001); 
		public const int ERR_ISCMLIB_APPCTRL_ADD_REG_UNIT             =  ( 1002); 
		public const int ERR_ISCMLIB_APPCTRL_REMOVE_REG_UNIT          =  ( 1003); 
		public const int ERR_ISCMLIB_APPCTRL_CLEAN_REG_FILE           =  ( 1004); 
		public const int ERR_ISCMLIB_APPCTRL_APP_NOT_FOUND            =  ( 1005);
		/// <summary>
		/// Server-side codes run from 1008 to 1040, and 1036 and 1037 are skipped.
		/// </summary>
		public const int ERR_ISCMLIB_SERVER_NO_LICENSE                =  ( 1008);
		public const int ERR_ISCMLIB_SERVER_ISCSI_OPTION_NOT_ENABLE   =  ( 1009);       /* iSCSI option not enabled */
		public const int ERR_ISCMLIB_SERVER_NOT_ENOUGH_STORAGE        =  ( 1010);       /* Not enough storage          */
		public const int ERR_ISCMLIB_SERVER_CLIENT_ISCSI_NOT_ENABLE   =  ( 1011);       /* Specified client not enabled for iSCSI */
		public const int ERR_ISCMLIB_SERVER_FC_OPTION_NOT_ENABLE      =  ( 1012);       /* FC option not enabled       */
		public const int ERR_ISCMLIB_SERVER_CLIENT_FC_NOT_ENABLE      =  ( 1013);       /* Specified client not enabled for FC */
		public const int ERR_ISCMLIB_SERVER_NOT_SUPPORT_FC_ON_ISS     =  ( 1014);       /* ISS does not support FC protocol */
		/// <summary>
		/// 1015 is the storage shortage for snapshots and has no short alias. ServerNotEnoughSpace
		/// matches only 1010.
		/// </summary>
		public const int ERR_ISCMLIB_SERVER_NOT_ENOUGH_STORAGE_FOR_SNAPSHOT  =  ( 1015);  /* Not enough storage for snapshot */
		public const int ERR_ISCMLIB_SERVER_NOT_SUPPORT_DOMAIN_AUTH   =  ( 1016);       /* Doesn't support LDAP authentication */
		public const int ERR_ISCMLIB_SERVER_CLIENT_NOT_VDEV_OWNER     =  ( 1017);
		public const int ERR_ISCMLIB_SERVER_CLIENT_NOT_VDEV_CREATOR   =  ( 1018);
		public const int ERR_ISCMLIB_SERVER_CLIENT_INCORRECT_VDEV_PROTOCOL   =   (1019);
		public const int ERR_ISCMLIB_SERVER_CLIENT_NOT_VDEV_WRITEACCESS    =     (1020);
		public const int ERR_ISCMLIB_SERVER_VDEV_NOT_SANRESOURCE   =     (1021);
		public const int ERR_ISCMLIB_SERVER_VDEV_HAS_TIMEVIEW    =       (1022);
		public const int ERR_ISCMLIB_SERVER_VDEV_IN_SNAPSHOTGROUP    =   (1023);
		public const int ERR_ISCMLIB_SERVER_VDEV_HAS_REPLICA  =          (1024);
		public const int ERR_ISCMLIB_SERVER_VDEV_SNAPSHOTCOPY_INPROGRESS   =     (1025);
		public const int ERR_ISCMLIB_SERVER_VDEV_BACKUP_ENABLED       =  ( 1026); /* Backup is enabled           */
		public const int ERR_ISCMLIB_SERVER_VDEV_TIMEMARK_ENABLED     =  ( 1027); /* Timemark is enabled         */
		public const int ERR_ISCMLIB_SERVER_VDEV_TIMEMARKCOPY_INPROGRESS  = ( 1028); /* Timemark copy in progress */
		public const int ERR_ISCMLIB_SERVER_NOT_SUPPORT_VERSION       =  ( 1029); /* Server does not support the requested version */
		public const int ERR_ISCMLIB_SERVER_BUSY                      =  ( 1030);
		public const int ERR_ISCMLIB_SERVER_NO_SNAPSHOT_LICENSE       =  ( 1031);
		public const int ERR_ISCMLIB_SERVER_EXCEED_CLIENT_QUOTA       =  ( 1032);
		public const int ERR_ISCMLIB_SERVER_POOL_AUTHORIZE_USER       =  ( 1033);
		public const int ERR_ISCMLIB_SERVER_NO_APPLICATION_POOL       =  ( 1034);
		public const int ERR_ISCMLIB_SERVER_ALLOCATION_ERROR          =  ( 1035);
		public const int ERR_ISCMLIB_SERVER_UNSUPPORT                 =  ( 1038);
		public const int ERR_ISCMLIB_SERVER_ISCSI_EXISTING_IQN        =  ( 1039);
		public const int ERR_ISCMLIB_SERVER_EXCEED_MAX_RPC_CONNECTION =  ( 1040);

		/* LIC Error Messages */
		public const int ERR_ISCMLIB_LICENSE_EX_INVALID_PRODUCTCODE      = (  1518);
		/// <summary>
		/// The license codes run without gaps from 1518 to 1541. Codes 1519, 1522 to 1525 and 1536
		/// also have short aliases above.
		/// </summary>
		public const int ERR_ISCMLIB_LICENSE_EX_INVALID_KEYCODE           =    ( 1519);  /*Keycode is not valid */
		public const int ERR_ISCMLIB_LICENSE_EX_INVALID_SIGNATURE = (  1520);
		public const int ERR_ISCMLIB_LICENSE_EX_INVALID_SIGNATURE_FILE     =   (1521);
		public const int ERR_ISCMLIB_LICENSE_EX_GEN_DATA_FAILED           =    ( 1522);
		public const int ERR_ISCMLIB_LICENSE_EX_REGSERVER_CANT_REACH       =   (1523);
		public const int ERR_ISCMLIB_LICENSE_EX_REGSERVER_NO_KEYCODE       =   (1524);
		public const int ERR_ISCMLIB_LICENSE_EX_REGSERVER_EXIST_KEYCODE    =   (1525);
		public const int ERR_ISCMLIB_LICENSE_EX_SAVE_KEYCODE_FAILED        =   (1526);
		public const int ERR_ISCMLIB_LICENSE_EX_GET_KEYCODE_FAILED        =    ( 1527);
		public const int ERR_ISCMLIB_LICENSE_EX_REMOVE_KEYCODE_FAILED      =   (1528);
		public const int ERR_ISCMLIB_LICENSE_EX_EXPORT_MATERIAL_FAILED     =   (1529);
		public const int ERR_ISCMLIB_LICENSE_EX_SAVE_SIGNATURE_FAILED      =   (1530);
		public const int ERR_ISCMLIB_LICENSE_EX_DEPOT_CREATE_FAILED        =   (1531);
		public const int ERR_ISCMLIB_LICENSE_EX_DEPOT_OPEN_FAILED          =   (1532);
		public const int ERR_ISCMLIB_LICENSE_EX_REGSERVER_REG_FAILED       =   (1533);
		public const int ERR_ISCMLIB_LICENSE_EX_GET_SIGNATURE_FAILED       =   (1534);
		public const int ERR_ISCMLIB_LICENSE_EX_REGSERVER_INVALID_CONFIG  =   (  1535);
		public const int ERR_ISCMLIB_LICENSE_EX_IMPORT_SIGNATURE_FAILED    =   (1536);
		public const int ERR_ISCMLIB_LICENSE_EX_GET_DATA_FAILED            =   (1537);
		public const int ERR_ISCMLIB_LICENSE_EX_GET_SYSINFO_FAILED         =   (1538);
		public const int ERR_ISCMLIB_LICENSE_EX_PRODUCT_REG_FAILED        = (   1539);
		public const int ERR_ISCMLIB_LICENSE_EX_INVALID_QUALIFIER         =   ( 1540);
		public const int ERR_ISCMLIB_LICENSE_EX_INVALID_CONNECTIONS       =   ( 1541);
	}
}
