using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DemoUI;
using DemoUI.DsApiStructure;
using Xunit;

namespace Tests
{
	public class ViewFormTests
	{
		public static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		public static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(o, args);
		}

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

		/// <summary>
		/// Runs a scenario of the main window in a child process with FirstLaunch off, on a
		/// service that protects one disk when protect is set.
		/// </summary>
		public static string Run(Service service, string scenario, bool protect, Type type = null)
		{
			if (protect)
				service.Protect(GlobalCaller.g_apiCaller, "PhysicalDrive1", 1, 41940992);
			string resource = Path.Combine(Child.Bin, "resource.xml");
			string saved = File.ReadAllText(resource);
			new LoadingConfig().closeXMLFile(Child.Bin);
			try
			{
				return Child.Run(type ?? typeof(ViewFormTests), scenario);
			}
			finally
			{
				File.WriteAllText(resource, saved);
			}
		}

		public static void ShowsThePolicyStatus()
		{
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.OK))
			{
				ViewForm form = Start();
				Console.WriteLine("disk=" + Field<ComboBox>(form, "protectedDiskCombo").Text);
				Console.WriteLine("server=" + Text(form, "serverNameLabel") + " id=" + Text(form, "StorageIDLabel") + " size=" + Text(form, "sizeText"));
				Console.WriteLine("status=" + Text(form, "statusLabel") + " activity=" + Text(form, "activityLabel"));
				Console.WriteLine("last=" + Text(form, "lastBackupLabel") + " timer=" + Field<Timer>(form, "statusTimer").Enabled);
				Service.WaitFor(delegate { return Text(form, "activityLabel") == "Waiting for the next backup"; }, 15);
				Console.WriteLine("after=" + Text(form, "activityLabel") + " last=" + Text(form, "lastBackupLabel") + " next=" + Text(form, "nextBackupLabel"));

				Call(form, "scheduleButton_Click", form, EventArgs.Empty);
				Call(form, "menuItem9_Popup", form, EventArgs.Empty);
				Console.WriteLine("panels=" + Field<Panel>(form, "schedulePanel").Visible + Field<Panel>(form, "statusPanel").Visible
					+ " checked=" + Field<MenuItem>(form, "scheduleMenuItem").Checked + " day=" + Field<ComboBox>(form, "dayCombo").Text);
				Call(form, "menuItem1_Popup", form, EventArgs.Empty);
				Console.WriteLine("backupMenu=" + Field<MenuItem>(form, "backUpNowMenu").Enabled + " stopMenu=" + Field<MenuItem>(form, "stopCurrnetActivityMenu").Enabled);
				Call(form, "protectedDiskCombo_MouseMove", form, new MouseEventArgs(MouseButtons.None, 0, 1, 1, 0));
				Console.WriteLine("tip=" + Field<ToolTip>(form, "policyToolTip").GetToolTip(Field<ComboBox>(form, "protectedDiskCombo")));
				form.Close();
				Console.WriteLine("closed=" + form.IsDisposed + " timer=" + Field<Timer>(form, "statusTimer").Enabled + " released=" + (Field<IntPtr>(GlobalCaller.g_apiCaller, "m_handle") == IntPtr.Zero));
				Console.WriteLine("boxes=" + string.Join("|", boxes.Texts.ToArray()));
			}
		}

		[Fact]
		public void ShowsThePolicyStatusTest()
		{
			using (Service service = new Service())
			{
				string output = Run(service, "ShowsThePolicyStatus", true);
				Assert.Contains("disk=Disk 1 Partition 1 (D:)", output);
				Assert.Contains("server=StorageServer1 id=100 size=20.0GB", output);
				Assert.Contains("status=Normal activity=Backing up", output);
				Assert.Contains("last=Never timer=True", output);
				Assert.Matches("after=Waiting for the next backup last=[0-9]+/[0-9]+/[0-9]{4} [0-9]{2}:[0-9]{2} next=", output);
				Assert.Contains("panels=TrueFalse checked=True day=Daily", output);
				Assert.Contains("backupMenu=True stopMenu=False", output);
				Assert.Contains("tip=Disk 1 Partition 1 (D:)", output);
				Assert.Contains("closed=True timer=False released=True", output);
				Assert.Contains("boxes=\n", output);
			}
		}

		public static void WithoutServiceOrPolicy()
		{
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.OK))
			{
				ViewForm form = Start();
				Console.WriteLine("boxes=" + string.Join("|", boxes.Texts.ToArray()));
				Console.WriteLine("backup=" + Field<Button>(form, "backupNowButton").Enabled + " protect=" + Field<Button>(form, "protectedButton").Enabled
					+ " about=" + Field<MenuItem>(form, "aboutMenuItem").Enabled + " timer=" + Field<Timer>(form, "statusTimer").Enabled);
				form.Close();
			}
		}

		[Fact]
		public void WithoutServiceTheServiceButtonsAreOff()
		{
			using (Service service = new Service())
			{
				service.Stop();
				string output = Run(service, "WithoutServiceOrPolicy", false);
				Assert.Contains("boxes=Cannot connect to the Client Backup and Recovery service.", output);
				Assert.Contains("backup=False protect=False about=True timer=False", output);
			}
		}

		[Fact]
		public void WithoutPolicyOnlyProtectIsOffered()
		{
			using (Service service = new Service())
			{
				string output = Run(service, "WithoutServiceOrPolicy", false);
				Assert.Contains("boxes=\n", output);
				Assert.Contains("backup=False protect=True about=True timer=False", output);
			}
		}

		private static ViewForm Bare()
		{
			return (ViewForm)FormatterServices.GetUninitializedObject(typeof(ViewForm));
		}

		[Fact]
		public void PercentageCountsFromTheStartOfTheBackup()
		{
			ViewForm form = Bare();
			Assert.Equal(75u, Call(form, "getCurrentPercentage", 100u, 400u, 100u));
			Assert.Equal(100u, Call(form, "getCurrentPercentage", 0u, 0u, 0u));
			Assert.Equal(0u, Call(form, "getCurrentPercentage", 0u, 0u, 500u));
		}

		[Fact]
		public void TimeLeftRoundsHoursAndDropsSmallerUnits()
		{
			ViewForm form = Bare();
			Assert.Null(Call(form, "calculateLeftTime", 0.0, 1000u));
			// 1 MB/s is 1024 KB a second: 5460 s is 1 h 31 min, shown as 2 hours.
			Assert.Equal("2", Call(form, "calculateLeftTime", 1.0, 5460u * 1024));
			Assert.Equal("1", Call(form, "calculateLeftTime", 1.0, 5400u * 1024));
			Assert.Equal("59", Call(form, "calculateLeftTime", 1.0, 3599u * 1024));
			Assert.Equal("42", Call(form, "calculateLeftTime", 1.0, 42u * 1024));
		}

		[Fact]
		public void DiskSizeIsInMegabytesBelowOneGigabyte()
		{
			ViewForm form = Bare();
			DS_DISK disk = new DS_DISK();
			disk.diskSize.bytesPerSector = 512;
			disk.diskSize.sectors = 1048576;
			form.GetType().GetField("m_currentDisk", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, disk);
			Assert.Equal("512MB", Call(form, "calDiskSize"));
			disk.diskSize.sectors = 2097152 + 104858;
			form.GetType().GetField("m_currentDisk", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, disk);
			Assert.Equal("1.1GB", Call(form, "calDiskSize"));
		}

		[Fact]
		public void SnapshotTimeIsShownInLocalTime()
		{
			ViewForm form = Bare();
			DateTime local = new DateTime(2023, 7, 4, 9, 5, 0, DateTimeKind.Local);
			int time = (int)(local.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
			Assert.Equal("7/4/2023 09:05", Call(form, "getSanpshotTimeString", time));
			form.GetType().GetField("isUSTimeFormate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, true);
			local = new DateTime(2023, 7, 4, 0, 7, 0, DateTimeKind.Local);
			time = (int)(local.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
			Assert.Equal("7/4/2023 12:07", Call(form, "getSanpshotTimeString", time));
		}

		public static void ChoosesAnotherDisk()
		{
			ViewForm form = Start();
			ComboBox combo = Field<ComboBox>(form, "protectedDiskCombo");
			Console.WriteLine("first=" + combo.Text + " " + Text(form, "sizeText"));
			combo.SelectedIndex = 1;
			Call(form, "protectedDiskCombo_SelectionChangeCommitted", combo, EventArgs.Empty);
			Console.WriteLine("second=" + combo.Text + " " + Text(form, "sizeText") + " " + Text(form, "StorageIDLabel"));
			form.Close();
		}

		[Fact]
		public void ChoosingAnotherDiskSwitchesThePanels()
		{
			using (Service service = new Service())
			{
				service.Protect(GlobalCaller.g_apiCaller, "PhysicalDrive0", 1, 83884032);
				string output = Run(service, "ChoosesAnotherDisk", true);
				Assert.Contains("first=Disk 0 Partition 1 (C:) 40.0GB", output);
				Assert.Contains("second=Disk 1 Partition 1 (D:) 20.0GB 101", output);
			}
		}

		public static void EveryDialogOpens()
		{
			GlobalCaller.g_config.loadConfig(Application.StartupPath);
			GlobalCaller.g_language.initSTHandle(Path.Combine(Application.StartupPath, "Languages"), GlobalCaller.g_config.ProductName, "txt");
			GlobalCaller.g_language.setLanguage("en-US");
			GlobalCaller.g_apiCaller.connect();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.OK))
			{
				Form[] dialogs = { new AboutBox(), new AddStorageForm(), new EnableProgressBar(), new OfflineActivation(), new RecoveryCDPassword("StorageServer1"),
					new RemoteBootDlg(), new RestoreConfliction(), new RestoreForm(), new RestoreStatus(), new protectdisk(Application.StartupPath), new License() };
				foreach (Form dialog in dialogs)
				{
					dialog.Show();
					Application.DoEvents();
					Console.WriteLine(dialog.GetType().Name + "=" + dialog.Visible + " " + dialog.Text);
					dialog.Close();
				}
			}
		}

		[Fact]
		public void EveryDialogOpensTest()
		{
			using (Service service = new Service())
			{
				string output = Run(service, "EveryDialogOpens", false);
				foreach (string name in new string[] { "AboutBox", "AddStorageForm", "EnableProgressBar", "OfflineActivation", "RecoveryCDPassword",
					"RemoteBootDlg", "RestoreConfliction", "RestoreForm", "RestoreStatus", "protectdisk", "License" })
					Assert.Contains(name + "=True", output);
			}
		}
	}
}
