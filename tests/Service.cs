using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DemoUI;
using DemoUI.DsApiStructure;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Gives every test a fresh state folder of the stand-in service and the registry key an
	/// installer would make, and connects the test's own API caller; tests that share the service
	/// run one at a time.
	/// </summary>
	public class Service : IDisposable
	{
		public static readonly object Lock = new object();
		public readonly string State;

		static Service()
		{
			string registry = Path.Combine(Path.GetTempPath(), "dsstub-tests-registry");
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
			Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MicroSoft\Windows\CurrentVersion\Run").Close();
		}

		public Service(int seconds = 2)
		{
			Monitor.Enter(Lock);
			State = Path.Combine(Path.GetTempPath(), "dsstub-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(State);
			Environment.SetEnvironmentVariable("DSSTUB_STATE", State);
			Environment.SetEnvironmentVariable("DSSTUB_SECONDS", seconds.ToString());
			// Disk 1 is mounted on a folder of the test's own, holding one file.
			string disk = Path.Combine(State, "disk1");
			Directory.CreateDirectory(disk);
			File.WriteAllText(Path.Combine(disk, "report.txt"), "data");
			string conf = Path.Combine(State, "dsstub.conf");
			File.WriteAllText(conf, File.ReadAllText(Path.Combine(Child.Bin, "stubs", "dsstub.conf")).Replace(" /tmp ", " " + disk + " "));
			Environment.SetEnvironmentVariable("DSSTUB_CONF", conf);
			GlobalCaller.g_apiCaller.connect();
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("DSSTUB_SECONDS", null);
			Environment.SetEnvironmentVariable("DSSTUB_CONF", null);
			GlobalCaller.g_apiCaller.Dispose();
			Monitor.Exit(Lock);
		}

		public void Stop() { File.WriteAllText(Path.Combine(State, "stopped"), ""); }

		public static DSKEY_DISK Key(string id, int partition)
		{
			DSKEY_DISK key = new DSKEY_DISK();
			key.diskID = id;
			key.nPartitionNo = partition;
			return key;
		}

		/// <summary>
		/// Protects a disk the way the wizard does: log in to the storage server, allocate a
		/// backup disk of the disk's size, enable the policy with a daily schedule.
		/// </summary>
		public DS_MIRRORCONFIG Protect(string id, int partition, long sectors)
		{
			DsApiCaller api = GlobalCaller.g_apiCaller;
			Assert.Equal(0, api.loginServer("127.0.0.1", 11576, "backupuser", "<BACKUP_PASSWORD>", 0, "", ""));
			int vid = 0;
			Assert.Equal(0, api.allocDisk("127.0.0.1", 11576, "", "", (int)sectors, ref vid));
			DS_ENABLEMIRRORPARAM para = new DS_ENABLEMIRRORPARAM();
			para.mirrorConfig.diskKey = Key(id, partition);
			para.mirrorConfig.mirrorKey = Key("StorageServer1:" + vid, 0);
			para.mirrorConfig.maxSnapshots = 4;
			para.mirrorConfig.schedule.type = DS_ENUM_SCHEDULETYPE.DS_SCHEDULE_EXACT_DAYS;
			para.mirrorConfig.schedule.periodDays = 1;
			para.mirrorConfig.schedule.periodHours = 2;
			para.mirrorConfig.schedule.actionTime = 2 * 3600;
			para.mirrorConfig.initSyncTime = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
			Assert.Equal(0, api.enableMirrorDisk(ref para));
			return para.mirrorConfig;
		}

		/// <summary>
		/// Waits until the disk's backup is done and the policy waits for the next one.
		/// </summary>
		public static DSKEY_DISK Idle(DSKEY_DISK key)
		{
			Assert.True(WaitFor(delegate { return Stat(key).state == DS_ENUM_MIRRORSTATE.DS_MSTATE_WAITNEXTSYNC; }, 20));
			return key;
		}

		/// <summary>
		/// The data disk D: protected and its initial backup done, with one restore point.
		/// </summary>
		public DSKEY_DISK ProtectData() { return Idle(Protect("PhysicalDrive1", 1, 41940992).diskKey); }

		/// <summary>
		/// The system partition C: protected and its initial backup done.
		/// </summary>
		public DSKEY_DISK ProtectSystem() { return Idle(Protect("PhysicalDrive0", 1, 83884032).diskKey); }

		/// <summary>
		/// Remote boot enabled on the storage server and on this computer, as RemoteBootDlg does.
		/// </summary>
		public static void EnableRemoteBoot()
		{
			NIC_ADDRESS mac = new NIC_ADDRESS();
			mac.mac = new byte[] { 2, 0, 0, 0, 0, 1 };
			REMOTEBOOT_PROPERTIES prop = new REMOTEBOOT_PROPERTIES();
			prop.address = mac;
			Assert.Equal(0, GlobalCaller.g_apiCaller.enablePXEBoot(ref mac));
			Assert.Equal(0, GlobalCaller.g_apiCaller.enablePXEBootOnServer(ref prop));
		}

		public static DS_MIRRORSTAT Stat(DSKEY_DISK key)
		{
			DS_MIRRORSTAT stat = new DS_MIRRORSTAT();
			Assert.Equal(0, GlobalCaller.g_apiCaller.getMirrorStat(key, ref stat));
			return stat;
		}

		public string StateText { get { return File.ReadAllText(Path.Combine(State, "state.txt")); } }

		/// <summary>
		/// Pumps the UI until the condition holds or the time is up.
		/// </summary>
		public static bool WaitFor(Func<bool> condition, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!condition())
			{
				if (DateTime.Now > end)
					return false;
				Application.DoEvents();
				Thread.Sleep(50);
			}
			return true;
		}

		public static void Pause(int seconds) { WaitFor(delegate { return false; }, seconds); }
	}

	/// <summary>
	/// Reaches the forms' private controls and handlers, and answers the dialogs they open.
	/// </summary>
	public static class Ui
	{
		private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

		public static T Field<T>(object o, string name)
		{
			Type type = o.GetType();
			while (type.GetField(name, Any) == null)
				type = type.BaseType;
			return (T)type.GetField(name, Any).GetValue(o);
		}

		public static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, Any).Invoke(o, args);
		}

		/// <summary>
		/// Calls an event handler of the form as its control does.
		/// </summary>
		public static void Click(object o, string handler) { Call(o, handler, o, EventArgs.Empty); }

		public static string Text(object o, string name) { return Field<Control>(o, name).Text; }

		/// <summary>
		/// Starts the main window as Main does and returns it loaded.
		/// </summary>
		public static ViewForm Start()
		{
			ViewForm form = new ViewForm();
			form.Show();
			Application.DoEvents();
			return form;
		}

		public static bool Activity(ViewForm form, string text, int seconds = 25)
		{
			return Service.WaitFor(delegate { return Text(form, "activityLabel").StartsWith(text); }, seconds);
		}

		/// <summary>
		/// Picks a protected disk in the main window's list as the user does.
		/// </summary>
		public static void Choose(ViewForm form, string disk)
		{
			ComboBox combo = Field<ComboBox>(form, "protectedDiskCombo");
			combo.SelectedIndex = combo.Items.IndexOf(disk);
			Call(form, "protectedDiskCombo_SelectionChangeCommitted", combo, EventArgs.Empty);
		}

		/// <summary>
		/// Puts an xdg-open before the PATH of this process that records what the program opens
		/// with the desktop's opener, and returns what it recorded so far.
		/// </summary>
		public static string Opened()
		{
			string dir = Path.Combine(Environment.GetEnvironmentVariable("DSSTUB_STATE"), "opener");
			string record = Path.Combine(dir, "opened.txt");
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
				File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\necho \"$1\" >> \"" + record + "\"\n");
				System.Diagnostics.Process.Start("chmod", "+x \"" + Path.Combine(dir, "xdg-open") + "\"").WaitForExit();
				Environment.SetEnvironmentVariable("PATH", dir + ":" + Environment.GetEnvironmentVariable("PATH"));
			}
			Service.Pause(1);
			return File.Exists(record) ? File.ReadAllText(record) : "";
		}

		/// <summary>
		/// Runs the action on the first visible form of type T that opens while it is active.
		/// </summary>
		public static void OnForm<T>(Action<T> action) where T : Form
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 150;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form is T && form.Visible)
					{
						timer.Stop();
						try
						{
							action((T)form);
						}
						catch (Exception e)
						{
							Console.WriteLine("exception=" + e);
						}
						return;
					}
				}
			};
			timer.Start();
		}

		/// <summary>
		/// Answers the next file dialog shown by the given FileDialog with a file name, or
		/// cancels it when the name is null.
		/// </summary>
		public static void AnswerFileDialog(FileDialog dialog, string fileName)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				Form shown = Field<Form>(dialog, "form");
				if (shown == null || !shown.Visible)
					return;
				timer.Stop();
				if (fileName == null)
				{
					Field<Button>(dialog, "cancelButton").PerformClick();
					return;
				}
				Field<ComboBox>(dialog, "fileNameComboBox").Text = fileName;
				Field<Button>(dialog, "openSaveButton").PerformClick();
			};
			timer.Start();
		}
	}

	/// <summary>
	/// Answers every message box the code opens while it is active: records its text and closes
	/// it with the given result, so no modal box is left waiting.
	/// </summary>
	public class MessageBoxes : IDisposable
	{
		public readonly System.Collections.Generic.List<string> Texts = new System.Collections.Generic.List<string>();
		private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

		public MessageBoxes(DialogResult answer)
		{
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form.GetType().Name != "MessageBoxForm" || !form.Visible)
						continue;
					FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					Texts.Add(field == null ? form.Text : (string)field.GetValue(form));
					// A box without the answer's button gets its OK.
					DialogResult result = DialogResult.OK;
					foreach (Control c in form.Controls)
						if (c is Button && c.Text.Replace("&", "") == answer.ToString()) result = answer;
					form.DialogResult = result;
					break;
				}
			};
			timer.Start();
		}

		public override string ToString() { return string.Join("|", Texts.ToArray()); }

		public void Dispose()
		{
			timer.Stop();
			timer.Dispose();
		}
	}
}
