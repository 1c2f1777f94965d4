/*
 * Drives the tray agent from ExpressNotify, mostly by invoking its non-public static Main in a
 * child process and acting from a Windows Forms timer once its form exists. Scenarios reach the
 * agent and the service through files in the DSSTUB_STATE folder: Queue appends a notification
 * line, and AskToClose writes the .set file for the agent's named event, which ends the Main it
 * ran in. Each Fact runs a scenario through Child.Run under a using Service and checks the printed
 * lines. The last two Facts test NotificationType and NotificationThread directly in the test
 * process.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DemoUI;
using DemoUI.Controls;
using DemoUI.DsApiStructure;
using ExpressNotify;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The tray agent, started through its own Main.
	/// </summary>
	public class NotifyTests
	{
		private static string State { get { return Environment.GetEnvironmentVariable("DSSTUB_STATE"); } }

		private static void Queue(uint sn, uint type, string text)
		{
			// Each line holds the serial number, the type in decimal, whole seconds since the Unix
			// epoch in UTC, and the text, which comes last so it may contain spaces. For example,
			// Queue(1, 0x00020001, "Backup of Disk 0 failed.") appends "1 131073 <seconds> Backup
			// of Disk 0 failed.".
			long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
			File.AppendAllText(Path.Combine(State, "notifications.txt"), sn + " " + type + " " + now + " " + text + "\n");
		}

		/// <summary>
		/// What another process does to close the agent: SetEvent on its named event.
		/// </summary>
		private static void AskToClose()
		{
			File.WriteAllText(Path.Combine(State, "event-DS_Express_Notification_Event.set"), "");
		}

		/// <summary>
		/// Runs the agent's Main in this process and calls started once its form has loaded.
		/// </summary>
		private static void RunAgent(Action<MainForm> started)
		{
			// The timer is started before Main is invoked, because Invoke does not return until
			// Main does. Its ticks, every 200 ms, are what let the scenario act while the agent
			// runs. It stops at the first MainForm whose m_notifyIcon field is set, so started
			// runs once at most.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form is MainForm && Ui.Field<NotifyIcon>(form, "m_notifyIcon") != null)
					{
						timer.Stop();
						started((MainForm)form);
						return;
					}
				}
			};
			timer.Start();
			// If Main returns without such a form ever appearing, started is never called; the
			// first Fact relies on this for the refused second start.
			typeof(MainForm).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			timer.Dispose();
			// Mono's finalizer thread hides a disposed tray icon again as the process ends.
			Control.CheckForIllegalCrossThreadCalls = false;
		}

		/// <summary>
		/// A first agent started as a user starts it, then a second start in this process, then
		/// an agent that runs with its window hidden and its tray icon shown.
		/// </summary>
		public static void AgentStarts()
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Child.Bin, "ExpressNotify.exe") + "\"");
			info.UseShellExecute = false;
			Process first = Process.Start(info);
			// The first agent runs as its own mono process. The test waits for its .lock file and
			// a short pause before starting a second agent.
			Service.WaitFor(delegate { return File.Exists(Path.Combine(State, "event-DS_Express_Notification_Event.lock")); }, 30);
			Service.Pause(2);
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.OK))
			{
				// The Fact asserts that this never prints, and that one box says the agent is
				// already running.
				RunAgent(delegate { Console.WriteLine("second=started"); });
				Console.WriteLine("refused=" + boxes);
			}
			AskToClose();
			Console.WriteLine("firstClosed=" + first.WaitForExit(20000));
			// End with 0 kills the first agent only if the 20-second wait above timed out.
			Child.End(first, 0);
			RunAgent(delegate(MainForm form)
			{
				Service.Pause(1);
				NotifyIcon icon = Ui.Field<NotifyIcon>(form, "m_notifyIcon");
				Console.WriteLine("hidden=" + !form.Visible + " tray=" + icon.Visible + " " + icon.Text);
				AskToClose();
			});
			Console.WriteLine("closed=True");
		}

		[Fact]
		public void AgentStartsHiddenAndRefusesASecondStart()
		{
			using (Service service = new Service())
			{
				string output = Child.Run(typeof(NotifyTests), "AgentStarts");
				Assert.DoesNotContain("second=started", output);
				Assert.Contains("refused=Client Backup and Recovery Agent is already running.\n", output);
				Assert.Contains("firstClosed=True", output);
				Assert.Contains("hidden=True tray=True Client Backup and Recovery Agent\nclosed=True", output);
			}
		}

		private static string Look(NotifyForm form)
		{
			Bitmap image = (Bitmap)Ui.Field<PictureBox>(form, "iconBox").Image;
			string[] names = { "error", "warning", "information" };
			Icon[] icons = { SystemIcons.Error, SystemIcons.Warning, SystemIcons.Information };
			// An icon matches only when its size and every pixel equal the picture's; the loops
			// stop at the first difference. The result is "none" when the picture is null or no
			// icon matches.
			for (int i = 0; i < icons.Length && image != null; i++)
			{
				Bitmap icon = icons[i].ToBitmap();
				bool same = icon.Size == image.Size;
				for (int x = 0; same && x < icon.Width; x++)
					for (int y = 0; same && y < icon.Height; y++)
						same = icon.GetPixel(x, y) == image.GetPixel(x, y);
				if (same)
					return names[i];
			}
			return "none";
		}

		public static void AgentPopsUpNotifications()
		{
			RunAgent(delegate
			{
				Queue(1, 0x00020001, "Backup of Disk 0 failed.");
				Queue(2, 0x00010002, "The backup disk of Disk 1 is offline.");
				Queue(3, 0x00000004, "Backup of Disk 1 finished.");
				System.Collections.Generic.List<Form> seen = new System.Collections.Generic.List<Form>();
				// Every visible NotifyForm is printed once; the seen list stops a popup that is
				// still open on a later poll from being printed again. The wait ends when three
				// have been seen or WaitFor gives up, and the agent is asked to close either way.
				Service.WaitFor(delegate
				{
					foreach (Form form in Application.OpenForms)
					{
						NotifyForm popup = form as NotifyForm;
						if (popup != null && popup.Visible && !seen.Contains(popup))
						{
							seen.Add(popup);
							Console.WriteLine("popup=" + popup.Text + "|" + popup.Notification + "|" + Look(popup));
						}
					}
					return seen.Count == 3;
				}, 40);
				AskToClose();
			});
		}

		[Fact]
		public void AgentPopsUpQueuedNotifications()
		{
			using (Service service = new Service())
			{
				string output = Child.Run(typeof(NotifyTests), "AgentPopsUpNotifications");
				// One Contains over all three lines requires the popups to appear in queue order,
				// with the error, warning and information icons in that order.
				Assert.Contains("popup=WELROREL Notification|Backup of Disk 0 failed.|error\n"
					+ "popup=WELROREL Notification|The backup disk of Disk 1 is offline.|warning\n"
					+ "popup=WELROREL Notification|Backup of Disk 1 finished.|information\n", output);
			}
		}

		public static void AgentFollowsLanguage()
		{
			RunAgent(delegate(MainForm form)
			{
				MenuItem exit = Ui.Field<MenuItem>(form, "m_exitItem");
				string before = exit.Text;
				DsApiCaller api = new DsApiCaller();
				api.connect();
				api.setServiceLanguage("de-DE");
				// The menu text is polled because it changes only after the agent learns of the
				// new service language.
				Service.WaitFor(delegate { return exit.Text != before; }, 20);
				Console.WriteLine("before=" + before + " after=" + exit.Text + " current=" + Messages.getCurrentLanguage());
				AskToClose();
			});
		}

		[Fact]
		public void AgentFollowsTheServiceLanguage()
		{
			using (Service service = new Service())
			{
				string output = Child.RunWithFile(Path.Combine("Languages", "WELROREL Notification_de-DE.txt"), "ExitText={0} beenden\n", typeof(NotifyTests), "AgentFollowsLanguage");
				// The German ExitText holds {0}, and the expected text shows it filled with the
				// agent's name.
				Assert.Contains("before=Exit Client Backup and Recovery Agent after=Client Backup and Recovery Agent beenden current=de-DE", output);
			}
		}

		public static void AgentDoubleClick()
		{
			RunAgent(delegate(MainForm form)
			{
				Ui.Click(form, "NotifyIcon_DoubleClick");
				// Children looks only at children of this child process, so a WELROREL.exe started
				// elsewhere is not counted; the started copy is then killed.
				Console.WriteLine("started=" + Service.WaitFor(delegate { return Child.Children("WELROREL.exe").Count == 1; }, 15));
				foreach (int id in Child.Children("WELROREL.exe"))
					Process.GetProcessById(id).Kill();
				AskToClose();
			});
		}

		[Fact]
		public void AgentDoubleClickStartsTheMainProgram()
		{
			using (Service service = new Service())
				Assert.Contains("started=True", Child.Run(typeof(NotifyTests), "AgentDoubleClick"));
		}

		public static void AgentExit()
		{
			RunAgent(delegate(MainForm form)
			{
				using (MessageBoxes boxes = new MessageBoxes(DialogResult.No))
				{
					Ui.Click(form, "ExitItem_Click");
					// Answering No leaves the form undisposed and prints the question asked.
					// Answering Yes disposes it, and only then does Main return and exited=True
					// print.
					Console.WriteLine("afterNo=" + form.IsDisposed + " " + boxes);
				}
				using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
				{
					Ui.Click(form, "ExitItem_Click");
					Console.WriteLine("afterYes=" + form.IsDisposed);
				}
			});
			Console.WriteLine("exited=True");
		}

		[Fact]
		public void AgentExitAsksFirst()
		{
			using (Service service = new Service())
			{
				string output = Child.Run(typeof(NotifyTests), "AgentExit");
				Assert.Contains("afterNo=False Do you want to exit the notification agent?\nafterYes=True\nexited=True", output);
			}
		}

		public static void AgentWithStoppedService()
		{
			RunAgent(delegate
			{
				// The Fact stops the service before the child starts and expects this to print
				// True.
				Console.WriteLine("running=" + DsApiWrapper.dsIsServiceRunning());
				AskToClose();
			});
		}

		[Fact]
		public void AgentStartsTheStoppedService()
		{
			using (Service service = new Service())
			{
				service.Stop();
				Assert.Contains("running=True", Child.Run(typeof(NotifyTests), "AgentWithStoppedService"));
			}
		}

		[Fact]
		public void EventTypeNeedsExactlyOneBit()
		{
			// OR-ing bit 16 into the warning value yields a type that is both a warning and a
			// backup-offline notice. The value 0x00000003 sets two low bits, and such a type
			// reports none of error, warning or information.
			NotificationType warning = new NotificationType(Convert.ToUInt32(DS_ENUM_EVENTTYPE.DS_EVENT_WARNING) | (1 << 16));
			Assert.True(warning.IsWarningMsg());
			Assert.True(warning.IsNotifyBackupOffline());
			NotificationType both = new NotificationType(0x00000003);
			Assert.False(both.IsErrorMsg());
			Assert.False(both.IsWarningMsg());
			Assert.False(both.IsInformationMsg());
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
				Queue(1, 0x00000004, "Waiting for the service.");
				// With the service down and a 200 ms timer, a second of retries must leave nothing
				// to remove. The item queued earlier arrives only after the service is started.
				Thread.Sleep(1000);
				DS_NOTIFICATION n = new DS_NOTIFICATION();
				Assert.Equal(0, thread.RemoveNotificationItem(ref n));
				DsApiWrapper.dsStartService();
				Assert.True(Service.WaitFor(delegate { return thread.RemoveNotificationItem(ref n) > 0; }, 10));
				// Shutdown comes before the final assert, so the listener stops even if the text
				// check fails.
				thread.Shutdown();
				Assert.Equal("Waiting for the service.", n.pszNotification);
			}
		}
	}
}
