using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DemoUI;
using DemoUI.DsApiStructure;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Gives every test a fresh state folder of the stand-in service and the registry key an
	/// installer would make; tests that share the service run one at a time.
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

		public Service()
		{
			Monitor.Enter(Lock);
			State = Path.Combine(Path.GetTempPath(), "dsstub-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(State);
			Environment.SetEnvironmentVariable("DSSTUB_STATE", State);
			Environment.SetEnvironmentVariable("DSSTUB_SECONDS", "2");
			// Disk 1 is mounted on a folder of the test's own, holding one file.
			string disk = Path.Combine(State, "disk1");
			Directory.CreateDirectory(disk);
			File.WriteAllText(Path.Combine(disk, "report.txt"), "data");
			string conf = Path.Combine(State, "dsstub.conf");
			File.WriteAllText(conf, File.ReadAllText(Path.Combine(Child.Bin, "stubs", "dsstub.conf")).Replace(" /tmp ", " " + disk + " "));
			Environment.SetEnvironmentVariable("DSSTUB_CONF", conf);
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
		public DS_MIRRORCONFIG Protect(DsApiCaller api, string id, int partition, long sectors)
		{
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

		public static DS_MIRRORSTAT Stat(DsApiCaller api, DSKEY_DISK key)
		{
			DS_MIRRORSTAT stat = new DS_MIRRORSTAT();
			Assert.Equal(0, api.getMirrorStat(key, ref stat));
			return stat;
		}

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
					foreach (Control c in form.Controls)
						if (c is Label || c.GetType().Name.Contains("Label")) Texts.Add(c.Text);
					Texts.Add(GetText(form));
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

		private static string GetText(Form form)
		{
			System.Reflection.FieldInfo field = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			return field == null ? form.Text : (string)field.GetValue(form);
		}

		public void Dispose()
		{
			timer.Stop();
			timer.Dispose();
		}
	}
}
