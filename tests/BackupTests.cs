/*
 * UI tests for backing up, stopping and scheduling from ViewForm. Each public static method drives
 * a started ViewForm through its private handlers via Ui, prints results to the console and closes
 * the form. The matching fact prepares a Service, runs that method through Child.Run and checks
 * the printed text. The remaining facts call ViewForm's schedule arithmetic on an instance created
 * without a constructor.
 */
using System;
using System.Windows.Forms;
using DemoUI;
using DemoUI.DsApiStructure;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Backup now, stop, stop all and the schedule, from the main window.
	/// </summary>
	public class BackupTests
	{
		private static DSKEY_DISK Current(ViewForm form) { return Ui.Field<DS_MIRRORCONFIG>(form, "m_currentConfig").diskKey; }

		/// <summary>
		/// Counts the restore points of the currently selected disk, read straight from the API
		/// rather than from the form.
		/// </summary>
		private static int Points(ViewForm form)
		{
			DS_SNAPSHOTLIST list = new DS_SNAPSHOTLIST();
			GlobalCaller.g_apiCaller.getSnapshotsInfo(DS_ENUM_SNAPSHOTSFILER.DS_SFILTER_DISK, Current(form), ref list);
			GlobalCaller.g_apiCaller.freeSnapshotList(list);
			return list.nCount;
		}

		public static void BacksUpNow()
		{
			ViewForm form = Ui.Start();
			// Points are counted before and after, so the printed difference is the number of
			// points the backup added.
			int before = Points(form);
			Ui.Click(form, "backupNowButton_Click");
			Console.WriteLine("syncing=" + Ui.Activity(form, "Backing up"));
			Console.WriteLine("waiting=" + Ui.Activity(form, "Waiting for the next backup") + " new=" + (Points(form) - before));
			form.Close();
		}

		[Fact]
		public void BackupNowTakesARestorePoint()
		{
			using (Service service = new Service(6))
			{
				service.ProtectData();
				string output = Child.Run(typeof(BackupTests), "BacksUpNow");
				Assert.Contains("syncing=True\nwaiting=True new=1", output);
			}
		}

		public static void StopsTheActivity()
		{
			ViewForm form = Ui.Start();
			Ui.Click(form, "backupNowButton_Click");
			Ui.Activity(form, "Backing up");
			Ui.Click(form, "stopCurrentActivityMenu_Click");
			Console.WriteLine("stopped=" + Ui.Activity(form, "Stopped") + " " + Service.Stat(Current(form)).state);
			form.Close();
		}

		[Fact]
		public void StopCurrentActivityStopsTheBackup()
		{
			using (Service service = new Service(8))
			{
				service.ProtectData();
				Assert.Contains("stopped=True DS_MSTATE_STOPPED", Child.Run(typeof(BackupTests), "StopsTheActivity"));
			}
		}

		public static void StopsAll()
		{
			ViewForm form = Ui.Start();
			Ui.Activity(form, "Backing up");
			Ui.Click(form, "stopAllBackupsMenu_Click");
			foreach (DS_MIRRORCONFIG config in Ui.Field<DS_MIRRORCONFIG[]>(form, "configMirrors"))
				Console.WriteLine("state=" + Service.Stat(config.diskKey).state);
			form.Close();
		}

		[Fact]
		public void StopAllBackupsStopsEveryDisk()
		{
			using (Service service = new Service(30))
			{
				service.Protect("PhysicalDrive1", 1, 41940992);
				service.Protect("PhysicalDrive0", 1, 83884032);
				string output = Child.Run(typeof(BackupTests), "StopsAll");
				Assert.Contains("state=DS_MSTATE_STOPPED\nstate=DS_MSTATE_STOPPED\n", output);
			}
		}

		public static void ChangesTheSchedule()
		{
			ViewForm form = Ui.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
			{
				Ui.Click(form, "scheduleButton_Click");
				ComboBox day = Ui.Field<ComboBox>(form, "dayCombo");
				// The selection is set on the ComboBox and the handler invoked by hand, since
				// setting SelectedIndex in code does not raise SelectionChangeCommitted. The fact
				// expects index 5 to produce a weekly period landing on a Friday.
				day.SelectedIndex = 5;
				Ui.Call(form, "dayCombo_SelectionChangeCommitted", day, EventArgs.Empty);
				Ui.Click(form, "applyButton_Click");
				DSKEY_DISK key = Current(form);
				DS_MIRCONFIGLIST list = new DS_MIRCONFIGLIST();
				GlobalCaller.g_apiCaller.GetMirConfigsInfo(DS_ENUM_CONFIGSFILTER.DS_MFILTER_ONEKEY, ref key, ref list);
				DS_MIRRORCONFIG config = (DS_MIRRORCONFIG)System.Runtime.InteropServices.Marshal.PtrToStructure(list.list, typeof(DS_MIRRORCONFIG));
				Console.WriteLine("schedule=" + config.schedule.type + " " + config.schedule.periodMinutes + " " + DateTimeOffset.FromUnixTimeSeconds(config.schedule.actionTime).LocalDateTime.DayOfWeek
					+ " boxes=" + boxes);
			}
			form.Close();
		}

		[Fact]
		public void ChangeTheSchedule()
		{
			using (Service service = new Service())
			{
				service.ProtectData();
				string output = Child.Run(typeof(BackupTests), "ChangesTheSchedule");
				Assert.Contains("schedule=DS_SCHEDULE_PERIOD 10080 Friday boxes=Do you want to change the backup schedule?|The backup schedule has been changed.", output);
			}
		}

		private static int Now { get { return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds; } }

		/// <summary>
		/// GetUninitializedObject skips the constructor, so the form has no controls or connection;
		/// only schedule arithmetic methods are called on it.
		/// </summary>
		private static ViewForm Bare() { return (ViewForm)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(ViewForm)); }

		[Fact]
		public void DailyNextBackupIsTodayOrTomorrow()
		{
			ViewForm form = Bare();
			// soon is one hour ahead and past is one hour behind; the checks on each are skipped
			// when that hour falls on another calendar day.
			DateTime soon = DateTime.Now.AddHours(1), past = DateTime.Now.AddHours(-1);
			int today = (int)Ui.Call(form, "dsGetFirstDailySyncTime", soon.Hour, soon.Minute);
			Assert.InRange(today - Now, 0, 3600);
			DS_SCHEDULE daily = new DS_SCHEDULE();
			daily.periodDays = 1;
			daily.periodHours = soon.Hour;
			daily.periodMinutes = soon.Minute;
			object[] args = { daily, 0 };
			if (soon.Date == DateTime.Now.Date)
				Assert.Equal(today, Ui.Call(form, "getNextSyncTime", args));
			daily.periodHours = past.Hour;
			daily.periodMinutes = past.Minute;
			args[0] = daily;
			int next = (int)Ui.Call(form, "getNextSyncTime", args);
			// A daily time one hour past has already gone today, so the next run is tomorrow, 23
			// hours (82800 s) ahead, with slack for elapsed seconds.
			if (past.Date == DateTime.Now.Date)
				Assert.InRange(next - Now, 82800 - 120, 82800 + 60);
		}

		[Fact]
		public void WeeklyNextBackupStepsWholePeriods()
		{
			ViewForm form = Bare();
			DS_SCHEDULE weekly = new DS_SCHEDULE();
			weekly.type = DS_ENUM_SCHEDULETYPE.DS_SCHEDULE_PERIOD;
			weekly.periodMinutes = 7 * 24 * 60;
			// Example: a first action 10 days ago with a 604800 s week gives the next run at
			// actionTime plus two whole weeks, 4 days from now.
			weekly.actionTime = Now - 10 * 24 * 3600;
			Assert.Equal(weekly.actionTime + 2 * 604800, Ui.Call(form, "getNextSyncTime", new object[] { weekly, 0 }));
			// An action time still in the future is returned unchanged.
			weekly.actionTime = Now + 3600;
			Assert.Equal(weekly.actionTime, Ui.Call(form, "getNextSyncTime", new object[] { weekly, Now + 3600 }));
		}

		[Fact]
		public void DaysToTheChosenWeekdayWrapToAWeek()
		{
			int today = (int)DateTime.Now.DayOfWeek;
			// DayOfWeek counts Sunday as 0, but calculateDays takes Sunday as 7. Today's own
			// weekday yields a full 7 days rather than 0, and the next weekday yields 1.
			Assert.Equal(7, Ui.Call(Bare(), "calculateDays", today == 0 ? 7 : today));
			Assert.Equal(1, Ui.Call(Bare(), "calculateDays", today + 1));
		}
	}
}
