/*
 * Tests ViewForm's start, status display, disk choice, first launch and Exit through child runs.
 * It also tests private calculations directly on an instance made without its constructor. In the
 * child-run half, a [Fact] prepares the service, Child.Run runs the static method by name, and the
 * Fact matches the printed lines. In the other half, Ui.Call invokes private methods on Bare(),
 * with arguments written in the literal types shown (100u, 1.0), because reflection does not
 * convert an int argument to uint.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DemoUI;
using DemoUI.DsApiStructure;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The main window: start, status, the protected disk list, first launch and Exit.
	/// </summary>
	public class ViewFormTests
	{
		public static void ShowsStatus()
		{
			// Armed before Start, so a box raised while the window loads would be answered and
			// recorded; the Fact expects none.
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.OK))
			{
				ViewForm form = Ui.Start();
				ComboBox combo = Ui.Field<ComboBox>(form, "protectedDiskCombo");
				System.Text.StringBuilder disks = new System.Text.StringBuilder();
				foreach (object item in combo.Items)
					disks.Append(item).Append('|');
				Console.WriteLine("disks=" + disks);
				Console.WriteLine("disk=" + combo.Text + " server=" + Ui.Text(form, "serverNameLabel") + " id=" + Ui.Text(form, "StorageIDLabel") + " size=" + Ui.Text(form, "sizeText"));
				Console.WriteLine("status=" + Ui.Text(form, "statusLabel") + " activity=" + Ui.Text(form, "activityLabel") + " last=" + Ui.Text(form, "lastBackupLabel"));
				// Waits up to the default 25 s for the first backup to finish.
				Ui.Activity(form, "Waiting for the next backup");
				Console.WriteLine("after=" + Ui.Text(form, "activityLabel") + " last=" + Ui.Text(form, "lastBackupLabel") + " next=" + Ui.Text(form, "nextBackupLabel"));
				Console.WriteLine("boxes=" + boxes);
			}
		}

		[Fact]
		public void StartsAndShowsEachProtectedDiskStatus()
		{
			using (Service service = new Service())
			{
				// Neither policy is waited on, so the child starts while the first backup is still
				// running: Backing up, and a last backup of Never.
				service.Protect("PhysicalDrive1", 1, 41940992);
				service.Protect("PhysicalDrive0", 1, 83884032);
				string output = Child.Run(typeof(ViewFormTests), "ShowsStatus");
				// D:, protected first here, is listed first and shown first.
				Assert.Contains("disks=Disk 1 Partition 1 (D:)|Disk 0 Partition 1 (C:)|\n", output);
				Assert.Contains("disk=Disk 1 Partition 1 (D:) server=StorageServer1 id=100 size=20.0GB", output);
				Assert.Contains("status=Normal activity=Backing up", output);
				Assert.Contains(" last=Never\n", output);
				Assert.Matches("after=Waiting for the next backup last=[0-9]+/[0-9]+/[0-9]{4} [0-9]{2}:[0-9]{2} next=[0-9]", output);
				Assert.Contains("boxes=\n", output);
			}
		}

		public static void StartsWithoutService()
		{
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.OK))
			{
				ViewForm form = Ui.Start();
				Console.WriteLine("boxes=" + boxes);
				Console.WriteLine("backup=" + Ui.Field<Button>(form, "backupNowButton").Enabled + " protect=" + Ui.Field<Button>(form, "protectedButton").Enabled
					+ " about=" + Ui.Field<MenuItem>(form, "aboutMenuItem").Enabled + " timer=" + Ui.Field<Timer>(form, "statusTimer").Enabled);
				form.Close();
			}
		}

		[Fact]
		public void WithoutServiceTheServiceButtonsAreOff()
		{
			using (Service service = new Service())
			{
				// Stop writes a "stopped" file into the state folder. The child then expects the
				// connection error box, the service buttons and status timer off, and About still
				// on.
				service.Stop();
				string output = Child.Run(typeof(ViewFormTests), "StartsWithoutService");
				Assert.Contains("boxes=Cannot connect to the Client Backup and Recovery service.\n", output);
				Assert.Contains("backup=False protect=False about=True timer=False", output);
			}
		}

		[Fact]
		public void WithoutPolicyOnlyProtectIsOffered()
		{
			using (Service service = new Service())
			{
				// The same child method with a running service but no policy: no box, and Protect
				// is the only service button on.
				string output = Child.Run(typeof(ViewFormTests), "StartsWithoutService");
				Assert.Contains("boxes=\n", output);
				Assert.Contains("backup=False protect=True about=True timer=False", output);
			}
		}

		public static void ChoosesAnotherDisk()
		{
			ViewForm form = Ui.Start();
			// The panel is opened for the first disk before switching, so choosing D: is checked
			// to keep it shown and to refresh its points.
			Ui.Click(form, "restoreButton_Click");
			ListView points = Ui.Field<ListView>(form, "backupsList");
			Console.WriteLine("first=" + Ui.Field<ComboBox>(form, "protectedDiskCombo").Text + " points=" + points.Items.Count);
			Ui.Choose(form, "Disk 1 Partition 1 (D:)");
			Console.WriteLine("second=" + Ui.Field<ComboBox>(form, "protectedDiskCombo").Text + " points=" + points.Items.Count
				+ " restore=" + Ui.Field<Panel>(form, "restorePanel").Visible + " size=" + Ui.Text(form, "sizeText"));
			form.Close();
		}

		[Fact]
		public void ChoosingAnotherDiskRefreshesThePanelShown()
		{
			using (Service service = new Service())
			{
				DSKEY_DISK system = service.ProtectSystem();
				service.ProtectData();
				// C: gets a second restore point while D: keeps one, so the counts 2 and 1 tell
				// the disks apart; C: was protected first and is listed first.
				Assert.Equal(0, GlobalCaller.g_apiCaller.takeSnapshot(system));
				Service.Idle(system);
				string output = Child.Run(typeof(ViewFormTests), "ChoosesAnotherDisk");
				Assert.Contains("first=Disk 0 Partition 1 (C:) points=2\nsecond=Disk 1 Partition 1 (D:) points=1 restore=True size=20.0GB", output);
			}
		}

		public static void FirstLaunch()
		{
			// Armed before Start, since the wizard opens while the window starts. After the cancel
			// and a 3 s pause, the config read from Application.StartupPath must no longer report
			// a first launch.
			Ui.OnForm<protectdisk>(delegate(protectdisk wizard)
			{
				Console.WriteLine("wizard=" + wizard.Text);
				Ui.Click(wizard, "cancelButton_Click");
			});
			ViewForm form = Ui.Start();
			Service.Pause(3);
			LoadingConfig config = new LoadingConfig();
			config.loadConfig(Application.StartupPath);
			Console.WriteLine("firstLaunch=" + config.IsFirstLaunch);
			form.Close();
		}

		[Fact]
		public void FirstLaunchOpensTheProtectWizard()
		{
			using (Service service = new Service())
			{
				string output = Child.Run(typeof(ViewFormTests), "FirstLaunch", true);
				Assert.Contains("wizard=Protect Disk - Client Backup and Recovery\nfirstLaunch=False", output);
			}
		}

		public static void Exits()
		{
			ViewForm form = Ui.Start();
			// Exit disposes the window, stops the status timer and zeroes the API caller's handle,
			// so no Close follows.
			Ui.Click(form, "exitMenuItem_Click");
			Console.WriteLine("closed=" + form.IsDisposed + " timer=" + Ui.Field<Timer>(form, "statusTimer").Enabled
				+ " released=" + (Ui.Field<IntPtr>(GlobalCaller.g_apiCaller, "m_handle") == IntPtr.Zero));
		}

		[Fact]
		public void ExitClosesTheWindowAndItsConnection()
		{
			using (Service service = new Service())
			{
				service.Protect("PhysicalDrive1", 1, 41940992);
				Assert.Contains("closed=True timer=False released=True", Child.Run(typeof(ViewFormTests), "Exits"));
			}
		}

		private static ViewForm Bare()
		{
			// GetUninitializedObject runs no constructor, so the form has no controls or
			// connection and its fields are zero or null; it suits methods that use only their
			// arguments or fields a test sets.
			return (ViewForm)FormatterServices.GetUninitializedObject(typeof(ViewForm));
		}

		[Fact]
		public void PercentageCountsFromTheStartOfTheBackup()
		{
			ViewForm form = Bare();
			// Results come back boxed, so they are compared with uint literals; a boxed int 75
			// would not equal a boxed uint 75.
			Assert.Equal(75u, Ui.Call(form, "getCurrentPercentage", 100u, 400u, 100u));
			Assert.Equal(100u, Ui.Call(form, "getCurrentPercentage", 0u, 0u, 0u));
		}

		[Fact]
		public void TimeLeftRoundsHoursAndDropsSmallerUnits()
		{
			ViewForm form = Bare();
			// A rate of zero gives null, meaning no estimate.
			Assert.Null(Ui.Call(form, "calculateLeftTime", 0.0, 1000u));
			// 1 MB/s is 1024 KB a second: 5460 s is 1 h 31 min, shown as 2 hours.
			Assert.Equal("2", Ui.Call(form, "calculateLeftTime", 1.0, 5460u * 1024));
			// 5400 s is exactly 1 h 30 min and stays at 1, so only more than half an hour rounds
			// up.
			Assert.Equal("1", Ui.Call(form, "calculateLeftTime", 1.0, 5400u * 1024));
			// 3599 s is just under an hour, so it shows 59 minutes with the seconds dropped; 42 s
			// shows 42.
			Assert.Equal("59", Ui.Call(form, "calculateLeftTime", 1.0, 3599u * 1024));
			Assert.Equal("42", Ui.Call(form, "calculateLeftTime", 1.0, 42u * 1024));
		}

		[Fact]
		public void DiskSizeIsInMegabytesBelowOneGigabyte()
		{
			ViewForm form = Bare();
			FieldInfo current = typeof(ViewForm).GetField("m_currentDisk", BindingFlags.NonPublic | BindingFlags.Instance);
			DS_DISK disk = new DS_DISK();
			disk.diskSize.bytesPerSector = 512;
			// 1048576 sectors of 512 bytes make 536870912 bytes, exactly 512 MB and below one
			// gigabyte.
			disk.diskSize.sectors = 1048576;
			current.SetValue(form, disk);
			Assert.Equal("512MB", Ui.Call(form, "calDiskSize"));
			// 2097152 sectors are 1 GB, and 104858 more add just over 0.05 GB, about 1.0500004 GB
			// in all, shown as 1.1GB. The field is written again so the form reads the new count.
			disk.diskSize.sectors = 2097152 + 104858;
			current.SetValue(form, disk);
			Assert.Equal("1.1GB", Ui.Call(form, "calDiskSize"));
		}

		[Fact]
		public void SnapshotTimeIsShownInLocalTime()
		{
			DateTime local = new DateTime(2023, 7, 4, 9, 5, 0, DateTimeKind.Local);
			// The local time is turned into seconds since the Unix epoch in UTC, the form the
			// method takes, so the expected text holds in any time zone. Month and day are
			// unpadded, while hour and minute have two digits each.
			int time = (int)(local.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
			Assert.Equal("7/4/2023 09:05", Ui.Call(Bare(), "getSnapshotTimeString", time));
		}
	}
}
