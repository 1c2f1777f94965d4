/*
 * Runs as a hidden tray application that turns service notifications into popups. Main loads the
 * localized strings, then creates a named manual-reset event to detect a second instance and wraps
 * its native handle in a ManualResetEvent. The form starts a NotificationThread that polls the
 * service in the background. A 2-second WinForms timer takes at most one queued notification per
 * tick and shows it in a NotifyForm. The same tick closes the form once the named event is
 * signalled. Dispose stops the listening thread and then closes the native handle.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;

using DemoUI;
using DemoUI.Controls;
using DemoUI.DsApiStructure;

using System.Threading;

namespace ExpressNotify
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList EventIconList;

		private const int IDX_ICON_EVENT	= 0;
		private const int IDX_ICON_WARNING	= 1;
		private const int IDX_ICON_ERROR	= 2;

		// return value of Win32API: CreateEvent if there is already existed.
		private const int ERROR_ALREADY_EXISTS = 183;
		private System.Windows.Forms.NotifyIcon m_notifyIcon = null;
		private System.Windows.Forms.ContextMenu m_popupMenu = null;
		private System.Windows.Forms.MenuItem m_exitItem = null;

		/// <summary>
		/// Static because Main creates it before any form exists. Closed in UninitializeForm only
		/// after the listening thread has stopped.
		/// </summary>
		private static IntPtr m_listenEvent;
		// named event for engine
		private const string DS_EXPRESS_NOTIFICATION_EVENT = "DS_Express_Notification_Event";
		/// <summary>
		/// Polled with WaitOne(0) by the timer, so another holder of the named event can signal it
		/// and close this instance.
		/// </summary>
		private static ManualResetEvent m_listenEventManaged;
		private System.Windows.Forms.Timer NotificationTimer;

		/// <summary>
		/// The visibility the form should have. Load and Activated both force Visible to this
		/// value, so the form stays hidden until ShowMainWindow(true) sets it.
		/// </summary>
		private bool m_bShowWindow = false;

		private NotifyForm		m_notifyForm;

		/// <summary>
		/// Filled in the constructor with every category selected and no date bounds. It is
		/// replaced only when the filter dialog returns OK.
		/// </summary>
		private EvtFilterArgs m_evtFilterArgs;
		/// <summary>
		/// Its Connected property is true while an earlier extraction is still running, and
		/// BeginToExtractEventList checks it.
		/// </summary>
		private WorkThreadWrapper	m_workWrapper;
		private NotificationThread	m_notificationThread;

		#region Win32 API
		[DllImport("kernel32.dll", SetLastError=true)]
		static extern IntPtr CreateEvent ( IntPtr lpEventAttributes, Boolean bManualReset, Boolean bInitialState, string lpName );

		[DllImport("kernel32.dll")]
		private static extern bool SetEvent(IntPtr hEvent);
		
		[DllImport("kernel32.dll")]
		private static extern bool ResetEvent(IntPtr hEvent);
		
		[DllImport("kernel32.dll", SetLastError=true)]
		private static extern int CloseHandle(IntPtr hObject);
		#endregion
		/// <summary>
		/// Builds the worker wrapper and starts the notification thread before the tray icon
		/// exists. The reload callback can therefore fire before Load has created m_notifyIcon,
		/// and then leaves the texts to Load.
		/// </summary>
		public MainForm()
		{
			// This enables the timer, but Tick is raised only by the message loop in
			// Application.Run. By then m_notificationThread has already been assigned below.
			InitializeComponent();

			m_bShowWindow	= false;
			m_workWrapper	= new WorkThreadWrapper();
			m_workWrapper.EventExtractOver += 
				new WorkThreadWrapper.EventExtractOverHandler(m_workWrapper_EventExtractOver);

			// Initialize notification handler
			m_notificationThread = new NotificationThread();
			// set callback for re-loading UI text
			m_notificationThread.m_reloadUIText = new ReloadUITextCallback(updateUIText);
			// Start notification thread to listen notification
			m_notificationThread.ListenNotification();

			m_evtFilterArgs = new EvtFilterArgs();
			m_evtFilterArgs.ApplicationSelected	= true;
			m_evtFilterArgs.UserSelected		= true;
			m_evtFilterArgs.InformationSelected	= true;
			m_evtFilterArgs.WarningSelected		= true;
			m_evtFilterArgs.ErrorSelected		= true;
			m_evtFilterArgs.ServiceSelected		= true;
			m_evtFilterArgs.DriverSelected		= true;
			m_evtFilterArgs.DisksSelected		= true;
			m_evtFilterArgs.GroupSelected		= true;
			m_evtFilterArgs.FromDateSelected	= false;
			m_evtFilterArgs.ToDateSelected		= false;
			m_evtFilterArgs.Description			= "";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Runs before the disposing check, so it runs whichever way Dispose is entered. It
			// blocks until the listening thread has left its polling loop.
			UninitializeForm();
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.EventIconList = new System.Windows.Forms.ImageList(this.components);
			this.NotificationTimer = new System.Windows.Forms.Timer(this.components);
			// 
			// EventIconList
			// 
			this.EventIconList.ImageSize = new System.Drawing.Size(16, 16);
			this.EventIconList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("EventIconList.ImageStream")));
			this.EventIconList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// NotificationTimer
			// 
			this.NotificationTimer.Enabled = true;
			this.NotificationTimer.Interval = 2000;
			this.NotificationTimer.Tick += new System.EventHandler(this.NotificationTimer_Tick);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(760, 515);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Client Backup and Recovery Agent";
			this.Resize += new System.EventHandler(this.MainForm_Resize);
			this.SizeChanged += new System.EventHandler(this.MainForm_SizeChanged);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Activated += new System.EventHandler(this.MainForm_Activated);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// Order matters. InitializeApplication must set the product type before
			// initLanguageHandle picks the string table, and the language must be set before any
			// text is read, including the duplicate-instance message below.
			Messages.InitializeApplication();
			DemoUI.LoadingConfig	config	= new DemoUI.LoadingConfig();
			config.loadConfig(Application.StartupPath);
			Messages.initLanguageHandle();
			Messages.setLanguage(config.SaveLanguage);

			// A manual-reset event that starts non-signalled. When another process already created
			// an event with this name, CreateEvent opens that one and sets the last error to 183.
			// SetLastError=true in the import lets GetLastWin32Error read it.
			m_listenEvent = CreateEvent ( IntPtr.Zero, true, false, DS_EXPRESS_NOTIFICATION_EVENT );
			if ( Marshal.GetLastWin32Error() == ERROR_ALREADY_EXISTS )
			{
				MessageBox.Show ( Messages.INSTANCE_ALREADY_EXISTED, Messages.APPLICATION_NAME, MessageBoxButtons.OK );
				return;
			}
			m_listenEventManaged = new ManualResetEvent ( false );
			// Replacing Handle makes WaitOne on this managed object observe the named event, which
			// is shared across processes.
			m_listenEventManaged.Handle = m_listenEvent;

			Application.Run ( new MainForm() );
		}

		private void MainForm_Activated(object sender, System.EventArgs e)
		{
			// Re-hides the form whenever it is activated, unless ShowMainWindow(true) has set the
			// flag.
			Visible		= m_bShowWindow;
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			Visible		= m_bShowWindow;
			// Application.Run shows the form after Load, so the hidden state is applied again then.
			BeginInvoke ( new MethodInvoker ( delegate { Visible = m_bShowWindow; } ) );
			// The service is started before the tray icon is built. The result of dsStartService
			// is not checked.
			if ( !DsApiWrapper.dsIsServiceRunning() )
			{
				DsApiWrapper.dsStartService();
			}

			// Create tray icon handle, in the designer's container, which Dispose releases.
			this.m_popupMenu = new System.Windows.Forms.ContextMenu();
			m_notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);

			// Menu item : exit
			m_exitItem = new System.Windows.Forms.MenuItem();
			m_exitItem.Index = 0;
			m_exitItem.Click += new System.EventHandler(this.ExitItem_Click);
			
			m_popupMenu.MenuItems.AddRange ( new System.Windows.Forms.MenuItem[] { m_exitItem } );

			// Set notify icon setting.
			m_notifyIcon.ContextMenu	= m_popupMenu;
			m_notifyIcon.Icon			= Icon;
			m_notifyIcon.Visible		= true;
			m_notifyIcon.DoubleClick	+= new System.EventHandler( NotifyIcon_DoubleClick );

			m_notifyForm = null;
			// m_notifyIcon is set by now, so this call fills in the tray and menu texts. Earlier
			// callbacks from the listening thread returned early.
			updateUIText();
		}

		private void UninitializeForm()
		{
			// shutdown notification thread
			m_notificationThread.Shutdown();
			// Safe to close only here, because Shutdown has already waited for the listening
			// thread to end.
			CloseHandle( m_listenEvent );
		}

		private void BeginToExtractEventList()
		{
			// Refuses to start a second extraction while the previous one is still running.
			if ( m_workWrapper.Connected == true )
			{
				MessageBox.Show ( this, "Last time's event refreshing is not finished!", "Warning",
					MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}
			// refresh event list
			Cursor			= Cursors.WaitCursor;

			// beign to get event list
			m_workWrapper.SetEventFilter ( m_evtFilterArgs );
			// Completion is reported through EventExtractOver, which restores the default cursor.
			m_workWrapper.BeginToGetEventList();
		}

		//The callback for re-loading UI text
		private void updateUIText()
		{
            // Runs on the notification thread when the service language changes, and also once
            // from Load. Before Load there is nothing to update yet: Load reads the new texts.
            if ( m_notifyIcon == null )
            {
                return;
            }
            // The callback arrives on the listening thread. BeginInvoke posts the update to the UI
            // thread and returns without waiting, so the polling loop is not blocked.
            if ( InvokeRequired )
            {
                BeginInvoke ( new MethodInvoker ( updateUIText ) );
                return;
            }
            m_notifyIcon.Text = Messages.APPLICATION_NAME;
			// The localized ExitText is used as a format string, with the application name as its
			// argument.
			m_exitItem.Text = string.Format ( Messages.getLocalString("ExitText"), Messages.APPLICATION_NAME );
		}

		private void m_workWrapper_EventExtractOver(object sender, object args)
		{
			// An ErrorNO of 0 means the extraction succeeded. Any other value shows the error box
			// below.
			int	iErrorCode	= m_workWrapper.ErrorNO;
			// check error and update event list
			if ( iErrorCode == 0 )
			{
				ArrayList	list	= m_workWrapper.Events;
				ListViewItem	viewItem	= null;
				EventItem		eventItem;
				bool			bValid;
				int				index;

				bValid	= true;

				for ( index = 0; index < list.Count; index ++ )
				{
					eventItem	= (EventItem) list[index];

					if ( bValid )
					{
						viewItem	= new ListViewItem ( eventItem.EventType );
						// add service date to show
						viewItem.SubItems.Add ( eventItem.Date );
						// add service time to show
						viewItem.SubItems.Add ( eventItem.Time );
						// add service description to show
						viewItem.SubItems.Add ( eventItem.Description);
					}
					else
					{
						NotifyUtility.DbgOutput ( "Invalid event type: " + eventItem.EventType );
					}
				}

			}
			else
			{
				MessageBox.Show ( this, Messages.EXTRACT_EVENT_LIST_ERROR, Messages.EVENT_ERROR,
					MessageBoxButtons.OK, MessageBoxIcon.Error );
			}

			// change cursor
			Cursor		= Cursors.Default;
		}

		private void NotifyIcon_DoubleClick(object sender, System.EventArgs e)
		{

			try
			{
				string cmdPath1 = System.IO.Path.Combine( System.IO.Path.GetDirectoryName( System.Windows.Forms.Application.ExecutablePath ), "WELROREL.exe" );
				string cmdPath2 = System.IO.Path.Combine( System.IO.Path.GetDirectoryName( System.Windows.Forms.Application.ExecutablePath ), "DiskSafeExpress.exe" );
				
				ProcessStartInfo startInfo = new ProcessStartInfo();
				// Prefers WELROREL.exe beside this executable and falls back to DiskSafeExpress.exe
				// without checking that the fallback exists. A missing file is reported by the
				// catch below.
				if (System.IO.File.Exists(cmdPath1))
				{
					startInfo.FileName = cmdPath1;
				}
				else
				{
					startInfo.FileName = cmdPath2;
				}
				// Starting through the shell lets Process.Start run the executable by its path.
				startInfo.UseShellExecute = true;
				Process.Start(startInfo);
			}
			catch ( System.Exception exception ) 
			{
				MessageBox.Show ( exception.Message, Messages.MESSAGE_TITLE,
					MessageBoxButtons.OK, MessageBoxIcon.Error );
			}

		}

		private void ShowWindow_Click(object sender, System.EventArgs e)
		{
			ShowMainWindow(true);
		}

		private void ExitItem_Click(object sender, System.EventArgs e)
		{
			DialogResult	dlgResult;

			dlgResult = MessageBox.Show ( this, Messages.MAIN_WINDOW_EXIT_MESSAGE, Messages.MESSAGE_TITLE, 
				MessageBoxButtons.YesNo, MessageBoxIcon.Question );

			if ( dlgResult == DialogResult.Yes )
			{
				// Closing the main form ends Application.Run, and disposal then shuts down the
				// listening thread.
				Close();
			}
		}

		private void MainForm_SizeChanged(object sender, System.EventArgs e)
		{
			// Minimizing hides the window instead of leaving it on the taskbar.
			if ( WindowState == FormWindowState.Minimized )
			{
				ShowMainWindow ( false );
			}
		}

		/// <summary>
		/// Passing true sets the flag before Visible, so Activated does not hide the window again.
		/// It then maximizes, focuses and starts an event refresh. Passing false only hides the
		/// window.
		/// </summary>
		private void ShowMainWindow ( bool flag )
		{
			if ( flag )
			{
				m_bShowWindow	= true;
				Visible			= true;
				WindowState		= FormWindowState.Maximized;
				Focus();

				BeginToExtractEventList();
			}
			else
			{
				Visible			= false;
				m_bShowWindow	= false;
			}
		}

		private void ShowMessage()
		{
			lock ( typeof(NotifyForm) )
			{
				m_notifyForm				= new NotifyForm();
				// Must set title and type before notification
				m_notifyForm.Title			= Messages.NotificationTitle;
				// The high 16 bits carry the notification kind and the low 16 bits the event type.
				// NotificationType splits them back: 1 << 16 gives notifyType 1
				// (RPC_NOTIFY_BACKUP_OFFLINE), and msgType becomes the DS_EVENT_WARNING value.
				m_notifyForm.NotificationType = new NotificationType( Convert.ToUInt32 ( DS_ENUM_EVENTTYPE.DS_EVENT_WARNING ) | ( 1 << 16 ) );
				m_notifyForm.Notification	= "Disk0:1 is corrupted, please repair it so that disksafe can continue.";
			}

			m_notifyForm.ScrollShow();
		}

		private void MainForm_Resize(object sender, System.EventArgs e)
		{
		}

		private void m_lstEvent_MouseDown(object sender, MouseEventArgs e)
		{
		}

		private void filterMenu_Click(object sender, System.EventArgs e)
		{
			EventFilter	eventFilter	= new EventFilter();

			// Without a chosen bound, the dialog opens with the current date and time prefilled.
			if ( !m_evtFilterArgs.FromDateSelected )
			{
				m_evtFilterArgs.FromDate	= DateTime.Now;
				m_evtFilterArgs.FromTime	= DateTime.Now;
			}
			if ( !m_evtFilterArgs.ToDateSelected )
			{
				m_evtFilterArgs.ToDate	= DateTime.Now;
				m_evtFilterArgs.ToTime	= DateTime.Now;
			}

			eventFilter.FilterArgs	= m_evtFilterArgs;

			if ( eventFilter.ShowDialog ( this ) == DialogResult.OK )
			{
				// Only OK replaces the filter and reloads the list. Cancel keeps the previous
				// arguments.
				m_evtFilterArgs	= eventFilter.FilterArgs;
				BeginToExtractEventList();
			}
		}

		private void popupMsg_Click(object sender, System.EventArgs e)
		{
			ShowMessage();
		}

		private void NotificationTimer_Tick(object sender, System.EventArgs e)
		{
			DS_NOTIFICATION	notification	= new DS_NOTIFICATION();
			int				iResult;

			// Only one notification is dequeued per tick. A burst of 3 queued items therefore
			// appears over 3 ticks, about 6 seconds.
			iResult	= m_notificationThread.RemoveNotificationItem ( ref notification );
			if ( iResult > 0 )
			{
				NotifyForm		notifyForm = new NotifyForm();

				notifyForm.Title		= Messages.NotificationTitle;
				// The raw 32-bit type is passed on, and NotificationType splits it into its two
				// halves.
				notifyForm.NotificationType	= new NotificationType ( notification.type );
				notifyForm.Notification	= notification.pszNotification;

				notifyForm.ScrollShow();
			}
			// check if close event is set
			if ( m_listenEventManaged.WaitOne ( 0, false ) )
			{
				Close();
			}
		}

		private void m_lstEvent_KeyDown(object sender, KeyEventArgs e)
		{
			// F5 triggers the same refresh, including the busy check.
			if ( e.KeyCode == Keys.F5 )
			{
				BeginToExtractEventList();
			}
		}
	}
}
