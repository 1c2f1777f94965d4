using System;
using System.Windows.Forms;
using DemoUI;
using DemoUI.DsApiStructure;
using Xunit;

namespace Tests
{
	public class BackupTests
	{
		private static int Count(ViewForm form)
		{
			DS_SNAPSHOTLIST list = new DS_SNAPSHOTLIST();
			GlobalCaller.g_apiCaller.getSnapshotsInfo(DS_ENUM_SNAPSHOTSFILER.DS_SFILTER_DISK, ViewFormTests.Field<DS_MIRRORCONFIG>(form, "m_currentCongif").diskKey, ref list);
			GlobalCaller.g_apiCaller.freeSnapshotList(list);
			return list.nCount;
		}

		private static bool Activity(ViewForm form, string text)
		{
			return Service.WaitFor(delegate { return ViewFormTests.Text(form, "activityLabel").StartsWith(text); }, 25);
		}

		/// <summary>
		/// Backup now, stop during the backup, stop all, and a new schedule, from the main window.
		/// </summary>
		public static void BacksUpStopsAndReschedules()
		{
			ViewForm form = ViewFormTests.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
			{
				Activity(form, "Waiting for the next backup");
				int before = Count(form);
				ViewFormTests.Call(form, "backUpNowMenu_Click", form, EventArgs.Empty);
				Console.WriteLine("syncing=" + Activity(form, "Backing up"));
				Console.WriteLine("taking=" + Activity(form, "Taking a restore point"));
				Console.WriteLine("waiting=" + Activity(form, "Waiting for the next backup") + " new=" + (Count(form) - before));

				ViewFormTests.Call(form, "backupNowButton_Click", form, EventArgs.Empty);
				Activity(form, "Backing up");
				ViewFormTests.Call(form, "stopCurrnetActivityMenu_Click", form, EventArgs.Empty);
				Console.WriteLine("stopped=" + Activity(form, "Stopped"));
				ViewFormTests.Call(form, "backupNowButton_Click", form, EventArgs.Empty);
				Activity(form, "Backing up");
				ViewFormTests.Call(form, "stopAllBackupsMenu_Click", form, EventArgs.Empty);
				Console.WriteLine("state=" + Service.Stat(GlobalCaller.g_apiCaller, ViewFormTests.Field<DS_MIRRORCONFIG>(form, "m_currentCongif").diskKey).state);
				Console.WriteLine("stoppedAll=" + Activity(form, "Stopped"));

				ViewFormTests.Call(form, "scheduleButton_Click", form, EventArgs.Empty);
				ComboBox day = ViewFormTests.Field<ComboBox>(form, "dayCombo");
				string next = ViewFormTests.Text(form, "nextBackLabel");
				day.SelectedIndex = day.Items.Count - 1;
				ViewFormTests.Call(form, "dayCombo_SelectionChangeCommitted", day, EventArgs.Empty);
				Console.WriteLine("picker=" + ViewFormTests.Field<DateTimePicker>(form, "timePicker").Enabled);
				ViewFormTests.Call(form, "applyButton_Click", form, EventArgs.Empty);
				DS_MIRRORCONFIG config = ViewFormTests.Field<DS_MIRRORCONFIG[]>(form, "configMirrors")[0];
				Console.WriteLine("schedule=" + (config.schedule.periodDays == int.MaxValue) + " boxes=" + string.Join("|", boxes.Texts.ToArray()));
			}
			form.Close();
		}

		[Fact]
		public void BacksUpStopsAndReschedulesTest()
		{
			using (Service service = new Service())
			{
				// Each activity step lasts long enough for the 2-s status timer to show it.
				Environment.SetEnvironmentVariable("DSSTUB_SECONDS", "8");
				string output = ViewFormTests.Run(service, "BacksUpStopsAndReschedules", true, typeof(BackupTests));
				Assert.Contains("syncing=True", output);
				Assert.Contains("taking=True", output);
				Assert.Contains("waiting=True new=1", output);
				Assert.Contains("stopped=True", output);
				Assert.Contains("stoppedAll=True", output);
				Assert.Contains("picker=False", output);
				Assert.Contains("schedule=True boxes=Do you want to change the backup schedule?|The backup schedule has been changed.", output);
			}
		}

		private static int Now { get { return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds; } }

		[Fact]
		public void DailyNextBackupIsTodayOrTomorrow()
		{
			ViewForm form = (ViewForm)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(ViewForm));
			DateTime soon = DateTime.Now.AddHours(1), past = DateTime.Now.AddHours(-1);
			int today = (int)ViewFormTests.Call(form, "dsGetFirstDailySyncTime", soon.Hour, soon.Minute);
			Assert.InRange(today - Now, 0, 3600);
			DS_SCHEDULE daily = new DS_SCHEDULE();
			daily.periodDays = 1;
			daily.periodHours = soon.Hour;
			daily.periodMinutes = soon.Minute;
			object[] args = { daily, 0 };
			if (soon.Date == DateTime.Now.Date)
				Assert.Equal(today, ViewFormTests.Call(form, "getNextSyncTime", args));
			daily.periodHours = past.Hour;
			daily.periodMinutes = past.Minute;
			args[0] = daily;
			int next = (int)ViewFormTests.Call(form, "getNextSyncTime", args);
			if (past.Date == DateTime.Now.Date)
				Assert.InRange(next - Now, 82800 - 120, 82800 + 60);
		}

		[Fact]
		public void WeeklyNextBackupStepsWholePeriods()
		{
			ViewForm form = (ViewForm)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(ViewForm));
			DS_SCHEDULE weekly = new DS_SCHEDULE();
			weekly.type = DS_ENUM_SCHEDULETYPE.DS_SCHEDULE_PERIOD;
			weekly.periodMinutes = 7 * 24 * 60;
			weekly.actionTime = Now - 10 * 24 * 3600;
			Assert.Equal(weekly.actionTime + 2 * 604800, ViewFormTests.Call(form, "getNextSyncTime", new object[] { weekly, 0 }));
			weekly.actionTime = Now + 3600;
			Assert.Equal(weekly.actionTime, ViewFormTests.Call(form, "getNextSyncTime", new object[] { weekly, Now + 3600 }));
		}

		[Fact]
		public void DaysToTheChosenWeekdayWrapToAWeek()
		{
			ViewForm form = (ViewForm)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(ViewForm));
			int today = (int)DateTime.Now.DayOfWeek;
			Assert.Equal(7, ViewFormTests.Call(form, "calculateDays", today == 0 ? 7 : today));
			Assert.Equal(1, ViewFormTests.Call(form, "calculateDays", today + 1));
			Assert.Equal(6, ViewFormTests.Call(form, "calculateDays", today == 0 ? 6 : today - 1));
		}
	}
}
