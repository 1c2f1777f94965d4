using System;
using System.IO;
using System.Windows.Forms;
using DemoUI;
using DemoUI.DsApiStructure;
using Xunit;

namespace Tests
{
	public class ProtectTests
	{
		/// <summary>
		/// Runs the action on the first visible form of type T that opens while it is active.
		/// </summary>
		public static Timer OnForm<T>(Action<T> action) where T : Form
		{
			Timer timer = new Timer();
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
			return timer;
		}

		private static void Next(protectdisk wizard)
		{
			ViewFormTests.Call(wizard, "nextButton_Click", wizard, EventArgs.Empty);
			Application.DoEvents();
			Console.WriteLine("page=" + ViewFormTests.Field<Page_Step>(wizard, "currentStepPage"));
		}

		/// <summary>
		/// Answers the next AddStorageForm with an address; a refused one is cancelled.
		/// </summary>
		private static void AnswerAddServer(string address)
		{
			OnForm<AddStorageForm>(delegate(AddStorageForm form)
			{
				ViewFormTests.Field<TextBox>(form, "storageServerText").Text = address;
				ViewFormTests.Call(form, "OKButton_Click", form, EventArgs.Empty);
				if (!form.IsDisposed && form.Visible)
					ViewFormTests.Call(form, "cancelButton_Click", form, EventArgs.Empty);
			});
		}

		private static void AddServer(protectdisk wizard, string address)
		{
			AnswerAddServer(address);
			ViewFormTests.Call(wizard, "addButton_Click", wizard, EventArgs.Empty);
			Console.WriteLine("servers=" + ViewFormTests.Field<ListView>(wizard, "backupListView").Items.Count);
		}

		/// <summary>
		/// The wizard as the main window opens it, page by page, with its refusals.
		/// </summary>
		public static void ProtectsADisk()
		{
			ViewForm main = ViewFormTests.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
			{
				OnForm<protectdisk>(delegate(protectdisk wizard)
				{
					ListView disks = ViewFormTests.Field<ListView>(wizard, "localDiskList");
					Console.WriteLine("disks=" + disks.Items.Count);
					disks.SelectedItems.Clear();
					Next(wizard);
					foreach (ListViewItem item in disks.Items)
						item.Selected = item.Text.Trim() == "Disk 1 Partition 1 (D:)";
					// With no server yet the wizard opens AddStorageForm by itself.
					AnswerAddServer("storage.invalid");
					Next(wizard);
					Next(wizard);
					string conf = Path.Combine(Path.GetTempPath(), "wrong-account.conf");
					File.WriteAllText(conf, File.ReadAllText(Environment.GetEnvironmentVariable("DSSTUB_CONF")).Replace("account backupuser", "account otheruser"));
					string good = Environment.GetEnvironmentVariable("DSSTUB_CONF");
					Environment.SetEnvironmentVariable("DSSTUB_CONF", conf);
					AddServer(wizard, "127.0.0.1");
					Environment.SetEnvironmentVariable("DSSTUB_CONF", good);
					AddServer(wizard, "127.0.0.1");
					ViewFormTests.Call(wizard, "removeButton_Click", wizard, EventArgs.Empty);
					Console.WriteLine("removed=" + ViewFormTests.Field<ListView>(wizard, "backupListView").Items.Count);
					AddServer(wizard, "127.0.0.1");
					Next(wizard);
					ViewFormTests.Field<ComboBox>(wizard, "dayCombo").SelectedIndex = 0;
					Next(wizard);
					ViewFormTests.Field<TextBox>(wizard, "recoveryText").Text = "recovery-pass-1";
					ViewFormTests.Field<TextBox>(wizard, "reRecoveryText").Text = "recovery-pass-2";
					Next(wizard);
					ViewFormTests.Field<TextBox>(wizard, "recoveryText").Text = "recovery-pass-1";
					ViewFormTests.Field<TextBox>(wizard, "reRecoveryText").Text = "recovery-pass-1";
					Next(wizard);
					System.Text.StringBuilder summary = new System.Text.StringBuilder();
					foreach (object line in ViewFormTests.Field<ListBox>(wizard, "summaryListBox").Items)
						summary.Append(line).Append('|');
					Console.WriteLine("summary=" + summary);
					Next(wizard);
				});
				ViewFormTests.Call(main, "protectedButton_Click", main, EventArgs.Empty);
				Console.WriteLine("boxes=" + string.Join("|", boxes.Texts.ToArray()));
			}
			Console.WriteLine("combo=" + ViewFormTests.Field<ComboBox>(main, "protectedDiskCombo").Text + " activity=" + ViewFormTests.Text(main, "activityLabel"));
			DSKEY_DISK key = new DSKEY_DISK();
			DS_MIRCONFIGLIST list = new DS_MIRCONFIGLIST();
			GlobalCaller.g_apiCaller.GetMirConfigsInfo(DS_ENUM_CONFIGSFILTER.DS_MFILTER_ALLDISKS, ref key, ref list);
			Console.WriteLine("policies=" + list.nCount);
			Service.WaitFor(delegate { return ViewFormTests.Text(main, "activityLabel") == "Waiting for the next backup"; }, 15);
			Console.WriteLine("after=" + ViewFormTests.Text(main, "activityLabel"));
			main.Close();
		}

		[Fact]
		public void ProtectsADiskTest()
		{
			using (Service service = new Service())
			{
				string output = ViewFormTests.Run(service, "ProtectsADisk", false, typeof(ProtectTests));
				Assert.Contains("disks=4\npage=DISK_SELECTION_PAGE\npage=BACKUP_LOCATION_PAGE\npage=BACKUP_LOCATION_PAGE\nservers=0\nservers=1\nremoved=0\nservers=1\npage=BACKUP_SCHEDULE_PAGE\npage=RECOVERY_PAGE\npage=RECOVERY_PAGE\npage=SUMMARY_PAGE\n", output);
				Assert.Contains("boxes=Please select a disk to protect.|The storage server could not be found at that address.|Please select a storage server."
					+ "|The storage server refused the user name or password.|Do you want to remove this storage server?|The two passwords are not the same.", output);
				Assert.Contains("summary=", output);
				Assert.Contains("combo=Disk 1 Partition 1 (D:) activity=Backing up", output);
				Assert.Contains("policies=1", output);
				Assert.Contains("after=Waiting for the next backup", output);
			}
		}
	}
}
