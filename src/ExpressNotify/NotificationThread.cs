/*
 * Polls the service for notifications on a background thread and queues them for the UI. Each pass
 * waits TimerElapse milliseconds, reconnects if needed, and follows a change of service language
 * by switching the local language and invoking the reload callback. It then asks for notifications
 * after the last serial and timestamp seen. Results are appended to a list that
 * RemoveNotificationItem drains under the same lock. Shutdown signals the loop and blocks until
 * the thread reports it has finished.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;
using DemoUI;
using DemoUI.DsApiStructure;

namespace ExpressNotify
{
	public class NotificationThread
	{
		// Win32 API
		[DllImport("msvcrt.dll", CharSet=CharSet.Auto, CallingConvention=CallingConvention.Cdecl)]
		private static extern uint time(IntPtr ptr);

		public NotificationThread()
		{
			m_apiCaller		= null;
			m_listenThread	= null;
			m_quitEvent		= null;
			m_iErrorNo		= 0;

			m_iTimerElapse	= 2000;
			m_iGettingCount	= 1;
		}

		/// <summary>
		/// Read on each pass of the loop, so a change applies to the next wait.
		/// </summary>
		public int TimerElapse
		{
			get
			{
				return m_iTimerElapse;
			}
			set
			{
				m_iTimerElapse	= value;
			}
		}
		
		/// <summary>
		/// Passed unchanged as the count argument of getNotificationInfo.
		/// </summary>
		public int GettingCount
		{
			get
			{
				return m_iGettingCount;
			}
			set
			{
				m_iGettingCount	= value;
			}
		}

		public void ListenNotification()
		{
			if ( m_listenThread != null )
			{
				return;
			}

			// allocated clock tick for service
			m_notificationList	= new ArrayList();
			
			m_listenEvent	= new ManualResetEvent ( false );
			m_listenEvent.Reset();
			m_quitEvent		= new ManualResetEvent ( false );
			m_quitEvent.Reset();
			m_notificationSn	= 0;
			// The first request carries the current time and serial 0. Both are then replaced by
			// the values of the last notification received.
			m_serviceTimestamp	= time ( IntPtr.Zero );

			// create thread for listening the notification
			m_listenThread	= new Thread ( new ThreadStart (ListenThreadProc) );
			m_listenThread.Start();
		}

		// get clock tick for local time
		private uint GetLocalTime()
		{
			SYSTEMTIME	systemtime = new SYSTEMTIME();

			DsApiWrapper.GetLocalTime ( ref systemtime );

			TM	tm	= new TM();

			tm.tm_year	= systemtime.wYear - 1900;
			tm.tm_mon	= systemtime.wMonth - 1;
			tm.tm_mday	= systemtime.wDay;
			tm.tm_hour	= systemtime.wHour;
			tm.tm_min	= systemtime.wMinute;
			tm.tm_sec	= systemtime.wSecond;

			return Convert.ToUInt32(DsApiWrapper.mktime ( ref tm ));
		}

		private void ListenThreadProc ()
		{
			// One native buffer is used by every request and freed after the loop ends.
			IntPtr pRetData = Marshal.AllocCoTaskMem ( Marshal.SizeOf ( typeof(DS_NOTIFICATIONS) ) );
			m_apiCaller	= new DsApiCaller();
			string		currentLanguage	= Messages.getCurrentLanguage();

			// WaitOne returns false on timeout, which runs another pass. It returns true once
			// Shutdown sets the event.
			while ( !m_listenEvent.WaitOne ( new TimeSpan ( 0, 0, 0, 0, m_iTimerElapse ), false ) )
			{
				try
				{
					DS_NOTIFICATIONS		notifications;
					string	lang;
					IntPtr	psz;

					if ( m_apiCaller.isNoConnection )
					{
						//return back to connection
						m_apiCaller.connect();
					}

					lang = string.Empty;
					// A return of 0 means the language was read. The comparison ignores case, so a
					// change only in case triggers nothing.
					if ( 0 == m_apiCaller.getServiceLanguage ( ref lang ) )
					{
						// if the language is different and then set language and update UI text
						if ( 0 != string.Compare ( lang, currentLanguage, true ) )
						{
							// set local language
							Messages.setLanguage ( lang );
							// update UI text
							if ( null != m_reloadUIText )
							{
								m_reloadUIText ();
							}
							currentLanguage	= lang;
							// set service language
							m_apiCaller.setServiceLanguage ( lang );
						}
					}


					m_iErrorNo	= m_apiCaller.getNotificationInfo ( m_serviceTimestamp, m_notificationSn, m_iGettingCount, pRetData );
					// only process valid notification
					if ( m_iErrorNo == 0 )
					{
						notifications		= (DS_NOTIFICATIONS) Marshal.PtrToStructure ( pRetData, typeof(DS_NOTIFICATIONS) );
						// process notifications
						if ( notifications.notificationNum > 0 )
						{
							uint	i;
							
							psz = notifications.notifications;

							for ( i = 0; i < notifications.notificationNum; i ++ )
							{
								DS_NOTIFICATION	notification;
								
								notification = (DS_NOTIFICATION) Marshal.PtrToStructure ( psz, typeof(DS_NOTIFICATION) );

								// backup
								m_notificationSn	= notification.sn;
								m_serviceTimestamp	= notification.timestamp;

								// add unprocessed notification to list
								AddNotificationItem ( notification );
								
								// Walks the native array one element at a time.
								psz	= new IntPtr ( psz.ToInt64() + Marshal.SizeOf ( typeof(DS_NOTIFICATION) ) );
							}
						}
						// free memory
						DsApiWrapper.dsFreeNotifications ( pRetData );
					}
					else
					{
						// Closing marks the caller as disconnected, so the next pass reconnects
						// before retrying.
						CloseApiCaller();	

						StringBuilder	strBuild	= new StringBuilder();
						strBuild.Append ( "ListenThreadProc getting notifications list error[" ).Append ( m_iErrorNo ).Append ( "]" );
						DbgOutput ( strBuild.ToString() );
					}
				}
				catch (System.Exception exception )
				{
					CloseApiCaller();
					// After an exception the serial restarts at 0, while the timestamp keeps its
					// last value.
					m_notificationSn	= 0;
					DbgOutput ( "Listen Thread Proc Exception:" + exception.ToString() );
				}
			}

			Marshal.FreeCoTaskMem ( pRetData );
			//cleanup.
			m_quitEvent.Set();
			// release connection
			CloseApiCaller();
			m_apiCaller	= null;
		}

		private void CloseApiCaller()
		{
			try
			{
				m_apiCaller.Dispose();
				// The flag makes the next loop pass call connect again.
				m_apiCaller.isNoConnection = true;
			}
			catch ( System.Exception exception )
			{
				DbgOutput ( "Listen Thread Proc Close Exception:" + exception.ToString() );
			}
		}

		private void AddNotificationItem ( DS_NOTIFICATION notification )
		{
			// Uses the same lock as RemoveNotificationItem, because the list is shared with the UI
			// thread.
			lock ( typeof(NotificationThread) )
			{
				m_notificationList.Add ( notification );
			}
		}

		/// <summary>
		/// Takes items in first-in, first-out order. It returns 1 after copying the oldest item's
		/// four fields, or 0 when the list is empty, leaving the argument unchanged.
		/// </summary>
		public int RemoveNotificationItem ( ref DS_NOTIFICATION notification )
		{
			int		result			= 0;
			DS_NOTIFICATION	tmpNotify;

			lock ( typeof(NotificationThread) )
			{
				if ( m_notificationList.Count > 0 )
				{
					tmpNotify					= (DS_NOTIFICATION) m_notificationList[0];
					notification.sn				= tmpNotify.sn;
					notification.type				= tmpNotify.type;
					notification.timestamp		= tmpNotify.timestamp;
					notification.pszNotification		= tmpNotify.pszNotification;

					m_notificationList.RemoveAt ( 0 );
					result	= 1;
				}
			}
	
			return result;
		}

		/// <summary>
		/// Must follow ListenNotification, since both events are created there. It blocks until the
		/// thread sets the quit event.
		/// </summary>
		public void Shutdown()
		{
			m_listenEvent.Set();
			m_quitEvent.WaitOne();

			m_listenEvent.Close();
			m_quitEvent.Close();
		}

		private void DbgOutput ( string s )
		{
		}

		//The callback for re-loading UI text
		public ReloadUITextCallback m_reloadUIText;

		private DsApiCaller		m_apiCaller;

		private int				m_iTimerElapse;
		private int				m_iGettingCount;

		// manual reset event for listening the notification
		private ManualResetEvent m_listenEvent;
		// quited event of the thread
		private ManualResetEvent m_quitEvent;

		// thread handler for listening the notification
		private Thread m_listenThread;

		private ArrayList		m_notificationList;
		
		private uint			m_notificationSn;
		private uint			m_serviceTimestamp;
		private int				m_iErrorNo;
	}
}
