/*
 * Decodes a 32-bit notification type whose high 16 bits hold the notification kind and whose low
 * 16 bits hold the event type. Each predicate compares one half for equality with an enum value.
 * For example, 0x00020001 gives notifyType 2 (RPC_NOTIFY_BACKUP_FAIL) and msgType 1
 * (RPC_EVENT_ERROR).
 */
using System;

namespace ExpressNotify
{
	public class NotificationType
	{
		public enum RPC_ENUM_NOTIFICATION_TYPE
		{
			RPC_NOTIFY_SUCCESS						= 0x00000000,	
			RPC_NOTIFY_BACKUP_OFFLINE				= 0x00000001,	
			RPC_NOTIFY_BACKUP_FAIL					= 0x00000002,
			RPC_NOTIFY_BACKUP_SCHEDULE_FAIL			= 0x00000003,	
			RPC_NOTIFY_BACKUP_RESTORE_FAIL			= 0x00000004,	
			RPC_NOTIFY_BACKUP_CANCEL				= 0x00000005,
			RPC_NOTIFY_BACKUP_NETENV_CHANGED		= 0x00000006,
		};		

		/// <summary>
		/// The values look like bit flags, but they are compared with equality. A combined value
		/// such as 3 therefore matches none of the event predicates.
		/// </summary>
		public enum RPC_ENUM_EVENTTYPE
		{
			RPC_EVENT_ERROR				= 0x00000001,
			RPC_EVENT_WARNING			= 0x00000002,
			RPC_EVENT_INFO				= 0x00000004,
		};
		public NotificationType ( uint type )
		{
			// The shift keeps only the high half. The mask below keeps only the low half.
			notifyType	= type >> 16;
			msgType		= (type & 0x0000FFFF);
		}

		public Boolean IsErrorMsg()
		{
			return ( msgType == Convert.ToUInt32 ( RPC_ENUM_EVENTTYPE.RPC_EVENT_ERROR) );
		}

		public Boolean IsWarningMsg()
		{
			return ( msgType == Convert.ToUInt32 ( RPC_ENUM_EVENTTYPE.RPC_EVENT_WARNING) );
		}

		public Boolean IsInformationMsg()
		{
			return ( msgType == Convert.ToUInt32 ( RPC_ENUM_EVENTTYPE.RPC_EVENT_INFO) );
		}

		public Boolean IsNotifySuccess()
		{
			return ( notifyType == Convert.ToUInt32 ( RPC_ENUM_NOTIFICATION_TYPE.RPC_NOTIFY_SUCCESS ) );
		}

		public Boolean IsNotifyBackupOffline()
		{
			return ( notifyType == Convert.ToUInt32 ( RPC_ENUM_NOTIFICATION_TYPE.RPC_NOTIFY_BACKUP_OFFLINE ) );
		}

		public Boolean IsNotifyBackupFail()
		{
			return ( notifyType == Convert.ToUInt32 ( RPC_ENUM_NOTIFICATION_TYPE.RPC_NOTIFY_BACKUP_FAIL ) );
		}

		public Boolean IsNotifyBackupScheduleFail()
		{
			return ( notifyType == Convert.ToUInt32 ( RPC_ENUM_NOTIFICATION_TYPE.RPC_NOTIFY_BACKUP_SCHEDULE_FAIL ) );
		}

		public Boolean IsNotifyBackupRestoreFail()
		{
			return ( notifyType == Convert.ToUInt32 ( RPC_ENUM_NOTIFICATION_TYPE.RPC_NOTIFY_BACKUP_RESTORE_FAIL ) );
		}

		public Boolean IsNotifyBackupCancel()
		{
			return ( notifyType == Convert.ToUInt32 ( RPC_ENUM_NOTIFICATION_TYPE.RPC_NOTIFY_BACKUP_CANCEL ) );
		}

		public Boolean IsNotifyBackupNetEnvChanged()
		{
			return ( notifyType == Convert.ToUInt32 ( RPC_ENUM_NOTIFICATION_TYPE.RPC_NOTIFY_BACKUP_NETENV_CHANGED ) );
		}

		private uint notifyType	= 0;
		private uint msgType		= 0;
	}

}
