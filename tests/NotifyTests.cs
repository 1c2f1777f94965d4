using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DemoUI;
using DemoUI.DsApiStructure;
using ExpressNotify;
using Xunit;

namespace Tests
{
	public class NotifyTests
	{
		private static long Now { get { return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds; } }

		private static void Queue(string state, uint sn, uint type, string text)
		{
			File.AppendAllText(Path.Combine(state, "notifications.txt"), sn + " " + type + " " + Now + " " + text + "\n");
		}

		private static DS_NOTIFICATION Next(NotificationThread thread)
		{
			DS_NOTIFICATION n = new DS_NOTIFICATION();
			Assert.True(Service.WaitFor(delegate { return thread.RemoveNotificationItem(ref n) > 0; }, 10));
			return n;
		}

		[Fact]
		public void QueuedNotificationsArriveInOrder()
		{
			using (Service service = new Service())
			{
				NotificationThread thread = new NotificationThread();
				thread.TimerElapse = 200;
				thread.ListenNotification();
				Queue(service.State, 1, 0x00020001, "Backup of disk 0 failed.");
				Queue(service.State, 2, 0x00000004, "Backup of disk 1 finished.");
				DS_NOTIFICATION first = Next(thread), second = Next(thread);
				thread.Shutdown();
				Assert.Equal("Backup of disk 0 failed.", first.pszNotification);
				Assert.True(new NotificationType(first.type).IsErrorMsg());
				Assert.True(new NotificationType(first.type).IsNotifyBackupFail());
				Assert.Equal("Backup of disk 1 finished.", second.pszNotification);
				Assert.True(new NotificationType(second.type).IsInformationMsg());
			}
		}

		[Fact]
		public void ListenerKeepsRetryingWhileTheServiceIsDown()
		{
			using (Service service = new Service())
			{
				service.Stop();
				NotificationThread thread = new NotificationThread();
				thread.TimerElapse = 200;
				thread.ListenNotification();
				Queue(service.State, 1, 0x00000004, "Waiting for the service.");
				Thread.Sleep(1000);
				DS_NOTIFICATION n = new DS_NOTIFICATION();
				Assert.Equal(0, thread.RemoveNotificationItem(ref n));
				DsApiWrapper.dsStartService();
				Assert.Equal("Waiting for the service.", Next(thread).pszNotification);
				thread.Shutdown();
			}
		}

		[Fact]
		public void EventTypeNeedsExactlyOneBit()
		{
			NotificationType warning = new NotificationType(Convert.ToUInt32(DS_ENUM_EVENTTYPE.DS_EVENT_WARNING) | (1 << 16));
			Assert.True(warning.IsWarningMsg());
			Assert.True(warning.IsNotifyBackupOffline());
			NotificationType both = new NotificationType(0x00000003);
			Assert.False(both.IsErrorMsg());
			Assert.False(both.IsWarningMsg());
			Assert.False(both.IsInformationMsg());
		}

		private static IntPtr CreateEvent(string name)
		{
			MethodInfo create = typeof(MainForm).GetMethod("CreateEvent", BindingFlags.NonPublic | BindingFlags.Static);
			return (IntPtr)create.Invoke(null, new object[] { IntPtr.Zero, true, false, name });
		}

		[Fact]
		public void NamedEventAllowsOneInstanceAndCanBeSetFromOutside()
		{
			using (Service service = new Service())
			{
				IntPtr first = CreateEvent("Test_Event");
				Assert.NotEqual(183, Marshal.GetLastWin32Error());
				CreateEvent("Test_Event");
				Assert.Equal(183, Marshal.GetLastWin32Error());

				ManualResetEvent managed = new ManualResetEvent(false);
				managed.Handle = first;
				Assert.False(managed.WaitOne(0, false));
				// What SetEvent leaves for the process that holds the event.
				File.WriteAllText(Path.Combine(service.State, "event-Test_Event.set"), "");
				Assert.True(Service.WaitFor(delegate { return managed.WaitOne(0, false); }, 5));

				MethodInfo close = typeof(MainForm).GetMethod("CloseHandle", BindingFlags.NonPublic | BindingFlags.Static);
				close.Invoke(null, new object[] { first });
				IntPtr again = CreateEvent("Test_Event");
				Assert.NotEqual(183, Marshal.GetLastWin32Error());
				close.Invoke(null, new object[] { again });
			}
		}

		public static void AgentStartsAndFollowsTheServiceLanguage()
		{
			Messages.InitializeApplication();
			LoadingConfig config = new LoadingConfig();
			config.loadConfig(Application.StartupPath);
			Messages.intialLanguageHandle();
			Messages.setLanguage(config.SaveLanguage);
			Console.WriteLine("welrorel=" + Messages.IsWELROREL());
			Console.WriteLine("instance=" + Messages.INSTANCE_ALREADY_EXISTED);
			Console.WriteLine("title=" + Messages.NotificationTitle);

			int reloaded = 0;
			NotificationThread thread = new NotificationThread();
			thread.TimerElapse = 200;
			thread.m_reloadUIText = delegate { reloaded++; };
			new DsApiCaller().setServiceLanguage("de-DE");
			thread.ListenNotification();
			Service.WaitFor(delegate { return reloaded > 0; }, 10);
			thread.Shutdown();
			string lang = "";
			new DsApiCaller().getServiceLanguage(ref lang);
			Console.WriteLine("current=" + Messages.getCurrentLanguage());
			Console.WriteLine("exit=" + Messages.getLocalString("ExitText"));
			Console.WriteLine("service=" + lang);
		}

		[Fact]
		public void AgentStartsAndFollowsTheServiceLanguageTest()
		{
			string german = Path.Combine(Child.Bin, "Languages", "WELROREL Notification_de-DE.txt");
			using (Service service = new Service())
			{
				File.WriteAllText(german, "ExitText={0} beenden\n");
				try
				{
					string output = Child.Run(typeof(NotifyTests), "AgentStartsAndFollowsTheServiceLanguage");
					Assert.Contains("welrorel=True", output);
					Assert.Contains("instance=Client Backup and Recovery Agent is already running.", output);
					Assert.Contains("title=WELROREL Notification", output);
					Assert.Contains("current=de-DE", output);
					Assert.Contains("exit={0} beenden", output);
					Assert.Contains("service=de-DE", output);
				}
				finally
				{
					File.Delete(german);
				}
			}
		}
			private static object Invoke(object target, string name, params object[] args)
		{
			return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
		}

		/// <summary>
		/// The agent as Main starts it: the named event, the hidden form with its tray icon, the
		/// Exit item answered No then Yes, and a second agent closed by setting the event.
		/// </summary>
		public static void AgentTrayAndExit()
		{
			Messages.InitializeApplication();
			Messages.intialLanguageHandle();
			Messages.setLanguage("en-US");
			IntPtr handle = CreateEvent("DS_Express_Notification_Event");
			ManualResetEvent managed = new ManualResetEvent(false);
			managed.Handle = handle;
			typeof(MainForm).GetField("m_listenEvent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, handle);
			typeof(MainForm).GetField("m_listenEventManaged", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, managed);

			MainForm form = new MainForm();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.No))
			{
				form.Show();
				Console.WriteLine("running=" + DsApiWrapper.dsIsServiceRunning());
				Console.WriteLine("exitItem=" + ((MenuItem)typeof(MainForm).GetField("m_exitItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text);
				Invoke(form, "NotifyIcon_DoubleClick", form, EventArgs.Empty);
				bool started = Service.WaitFor(delegate { return Child.Processes("WELROREL.exe").Count > 0; }, 10);
				Console.WriteLine("mainStarted=" + started);
				foreach (int main in Child.Processes("WELROREL.exe"))
					System.Diagnostics.Process.GetProcessById(main).Kill();
				Invoke(form, "ExitItem_Click", form, EventArgs.Empty);
				Console.WriteLine("afterNo=" + form.IsDisposed + " " + string.Join("|", boxes.Texts.ToArray()));
			}
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
			{
				Invoke(form, "ExitItem_Click", form, EventArgs.Empty);
				Service.WaitFor(delegate { return form.IsDisposed; }, 5);
				Console.WriteLine("afterYes=" + form.IsDisposed);
			}
			handle = CreateEvent("DS_Express_Notification_Event");
			Console.WriteLine("released=" + (Marshal.GetLastWin32Error() != 183));

			managed = new ManualResetEvent(false);
			managed.Handle = handle;
			typeof(MainForm).GetField("m_listenEvent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, handle);
			typeof(MainForm).GetField("m_listenEventManaged", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, managed);
			form = new MainForm();
			form.Show();
			File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("DSSTUB_STATE"), "event-DS_Express_Notification_Event.set"), "");
			Console.WriteLine("closedByEvent=" + Service.WaitFor(delegate { return form.IsDisposed; }, 6));
			if (!form.IsDisposed)
				form.Dispose();
		}

		[Fact]
		public void AgentTrayAndExitTest()
		{
			using (Service service = new Service())
			{
				service.Stop();
				string output = Child.Run(typeof(NotifyTests), "AgentTrayAndExit");
				Assert.Contains("running=True", output);
				Assert.Contains("exitItem=Exit Client Backup and Recovery Agent", output);
				Assert.Contains("mainStarted=True", output);
				Assert.Contains("afterNo=False Do you want to exit the notification agent?", output);
				Assert.Contains("afterYes=True", output);
				Assert.Contains("released=True", output);
				Assert.Contains("closedByEvent=True", output);
			}
		}
	}
}
