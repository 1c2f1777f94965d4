using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DemoUI;
using DemoUI.DsApiStructure;
using Xunit;

namespace Tests
{
	public class RestoreTests
	{
		private static ListView List(ViewForm form) { return ViewFormTests.Field<ListView>(form, "backupsList"); }

		private static void Select(ViewForm form)
		{
			List(form).Items[0].Selected = true;
			ViewFormTests.Call(form, "backupsList_SelectedIndexChanged", form, EventArgs.Empty);
		}

		private static string Buttons(ViewForm form)
		{
			return "" + ViewFormTests.Field<Button>(form, "viewBackupButton").Enabled + ViewFormTests.Field<Button>(form, "closeViewButton").Enabled
				+ ViewFormTests.Field<Button>(form, "restoreDiskButton").Enabled;
		}

		private static string Views()
		{
			string views = Path.Combine(Environment.GetEnvironmentVariable("DSSTUB_STATE"), "views");
			string[] found = Directory.Exists(views) ? Directory.GetDirectories(views) : new string[0];
			return found.Length == 0 ? "none" : string.Join(",", Array.ConvertAll(Directory.GetFiles(found[0]), Path.GetFileName).OrderBy(n => n).ToArray());
		}

		/// <summary>
		/// The Restore panel on a protected data disk: list, select, view, close the view, a
		/// restore stopped by the user and one that runs to its end.
		/// </summary>
		public static void ViewsAndRestoresARestorePoint()
		{
			ViewForm form = ViewFormTests.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
			{
				Service.WaitFor(delegate { return ViewFormTests.Text(form, "activityLabel") == "Waiting for the next backup"; }, 30);
				ViewFormTests.Call(form, "restoreButton_Click", form, EventArgs.Empty);
				Console.WriteLine("points=" + List(form).Items.Count + " viewed=" + List(form).Items[0].SubItems[1].Text);
				ViewFormTests.Call(form, "viewBackupButton_Click", form, EventArgs.Empty);
				ViewFormTests.Call(form, "closeViewButton_Click", form, EventArgs.Empty);
				ViewFormTests.Call(form, "restoreDiskButton_Click", form, EventArgs.Empty);
				Select(form);
				Console.WriteLine("buttons=" + Buttons(form));

				ViewFormTests.Call(form, "viewBackupButton_Click", form, EventArgs.Empty);
				Service.WaitFor(delegate { return Views().Contains("restore-point.txt"); }, 10);
				// The view's disk is ready after a second; the view thread asks again after three.
				Service.WaitFor(delegate { return false; }, 4);
				Console.WriteLine("view=" + Views() + " viewed=" + List(form).Items[0].SubItems[1].Text);
				Select(form);
				Console.WriteLine("buttons=" + Buttons(form));
				ViewFormTests.Call(form, "closeViewButton_Click", form, EventArgs.Empty);
				Console.WriteLine("closed=" + Views() + " viewed=" + List(form).Items[0].SubItems[1].Text);

				Select(form);
				ViewFormTests.Call(form, "restoreDiskButton_Click", form, EventArgs.Empty);
				Console.WriteLine("state=" + Service.Stat(GlobalCaller.g_apiCaller, ViewFormTests.Field<DS_MIRRORCONFIG>(form, "m_currentCongif").diskKey).state + " timer=" + ViewFormTests.Field<Timer>(form, "statusTimer").Enabled + " activity=" + ViewFormTests.Text(form, "activityLabel"));
				Console.WriteLine("restoring=" + Service.WaitFor(delegate { return ViewFormTests.Text(form, "activityLabel").StartsWith("Restoring"); }, 10));
				ViewFormTests.Call(form, "stopButton_Click", form, EventArgs.Empty);
				Console.WriteLine("cancelled=" + Service.WaitFor(delegate { return ViewFormTests.Text(form, "activityLabel") == "Stopped"; }, 10));

				ViewFormTests.Call(form, "restoreButton_Click", form, EventArgs.Empty);
				Select(form);
				ViewFormTests.Call(form, "restoreDiskButton_Click", form, EventArgs.Empty);
				Console.WriteLine("restored=" + Service.WaitFor(delegate { return form.IsDisposed; }, 40));
				Console.WriteLine("boxes=" + string.Join("|", boxes.Texts.ToArray()));
			}
		}

		[Fact]
		public void ViewsAndRestoresARestorePointTest()
		{
			using (Service service = new Service())
			{
				Environment.SetEnvironmentVariable("DSSTUB_SECONDS", "6");
				string output = ViewFormTests.Run(service, "ViewsAndRestoresARestorePoint", true, typeof(RestoreTests));
				Assert.Contains("points=1 viewed=No", output);
				Assert.Contains("buttons=TrueFalseTrue", output);
				Assert.Contains("view=report.txt,restore-point.txt", output);
				Assert.Contains(" viewed=Yes\nbuttons=FalseTrueTrue", output);
				Assert.Contains("closed=none viewed=No", output);
				Assert.Contains("restoring=True\ncancelled=True\nrestored=True", output);
				Assert.Contains("boxes=Please select a restore point to view.|Please select a restore point to close.|Do you want to restore the disk to this restore point?|"
					+ "The restore point opens as a read-only view.", output);
				Assert.Contains("|Do you want to stop the restore?|", output);
				Assert.Contains("|The disk was restored to the restore point of Disk 1 Partition 1 (D:).\n\nClient Backup and Recovery restarts the computer to finish.", output);
				Assert.DoesNotContain("Exception", output);
				Assert.Contains("reboots 1", File.ReadAllText(Path.Combine(service.State, "state.txt")));
			}
		}

		private static void Choose(ViewForm form, string disk)
		{
			ComboBox combo = ViewFormTests.Field<ComboBox>(form, "protectedDiskCombo");
			combo.SelectedIndex = combo.Items.IndexOf(disk);
			ViewFormTests.Call(form, "protectedDiskCombo_SelectionChangeCommitted", combo, EventArgs.Empty);
			ViewFormTests.Call(form, "restoreButton_Click", form, EventArgs.Empty);
			Select(form);
		}

		/// <summary>
		/// A partition restore that conflicts with a protected whole disk, the system disk's
		/// refusal, and the recovery CD password.
		/// </summary>
		public static void RefusesConflictsAndSetsThePassword()
		{
			ViewForm form = ViewFormTests.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
			{
				Service.WaitFor(delegate { return false; }, 6);
				ProtectTests.OnForm<RestoreConfliction>(delegate(RestoreConfliction dialog)
				{
					ListBox list = ViewFormTests.Field<ListBox>(dialog, "conflictionListBox");
					Console.WriteLine("conflicts=" + list.Items.Count + " " + list.Items[0]);
					ViewFormTests.Call(dialog, "noButton_Click", dialog, EventArgs.Empty);
				});
				Choose(form, "Disk 1 Partition 1 (D:)");
				ViewFormTests.Call(form, "restoreDiskButton_Click", form, EventArgs.Empty);
				Console.WriteLine("rollback=" + Service.Stat(GlobalCaller.g_apiCaller, ViewFormTests.Field<DS_MIRRORCONFIG>(form, "m_currentCongif").diskKey).state);

				Choose(form, "Disk 0 Partition 1 (C:)");
				ViewFormTests.Call(form, "restoreDiskButton_Click", form, EventArgs.Empty);

				ProtectTests.OnForm<RecoveryCDPassword>(delegate(RecoveryCDPassword dialog)
				{
					ViewFormTests.Field<TextBox>(dialog, "pwdText").Text = "recovery-pass-1";
					ViewFormTests.Field<TextBox>(dialog, "rePwdText").Text = "recovery-pass-2";
					ViewFormTests.Call(dialog, "OKButton_Click", dialog, EventArgs.Empty);
					Console.WriteLine("cleared=" + ViewFormTests.Field<TextBox>(dialog, "pwdText").Text.Length + " ok=" + ViewFormTests.Field<Button>(dialog, "OKButton").Enabled);
					ViewFormTests.Field<TextBox>(dialog, "pwdText").Text = "recovery-pass-1";
					ViewFormTests.Field<TextBox>(dialog, "rePwdText").Text = "recovery-pass-1";
					ViewFormTests.Call(dialog, "OKButton_Click", dialog, EventArgs.Empty);
					Console.WriteLine("password=" + dialog.IsSuccessfully);
				});
				ViewFormTests.Call(form, "recoveryPasswordButton_Click", form, EventArgs.Empty);
				Console.WriteLine("boxes=" + string.Join("|", boxes.Texts.ToArray()));
			}
			form.Close();
		}

		[Fact]
		public void RefusesConflictsAndSetsThePasswordTest()
		{
			using (Service service = new Service())
			{
				service.Protect(GlobalCaller.g_apiCaller, "PhysicalDrive0", 1, 83884032);
				service.Protect(GlobalCaller.g_apiCaller, "PhysicalDrive1", 0, 41943040);
				string output = ViewFormTests.Run(service, "RefusesConflictsAndSetsThePassword", true, typeof(RestoreTests));
				Assert.Contains("conflicts=1 Disk 1 Partition 0", output);
				Assert.Contains("rollback=DS_MSTATE_WAITNEXTSYNC", output);
				Assert.Contains("cleared=0 ok=False", output);
				Assert.Contains("password=True", output);
				Assert.Contains("boxes=The system disk cannot be restored while the system runs from it.|The two passwords are not the same.", output);
				Assert.Matches("server 127.0.0.1 StorageServer1 [0-9] [0-9] recovery-pass-1", File.ReadAllText(Path.Combine(service.State, "state.txt")));
			}
		}

		/// <summary>
		/// The system disk of a computer that boots from its backup: RestoreForm restores it to
		/// the original disk and RestoreStatus follows the restore to its end.
		/// </summary>
		public static void RestoresTheRemoteBootSystemDisk()
		{
			ViewForm form = ViewFormTests.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
			{
				Service.WaitFor(delegate { return false; }, 6);
				ProtectTests.OnForm<RestoreForm>(delegate(RestoreForm dialog)
				{
					Console.WriteLine("targets=" + ViewFormTests.Field<ListView>(dialog, "restoreDiskListView").Items.Count);
					ProtectTests.OnForm<RestoreStatus>(delegate(RestoreStatus status)
					{
						Console.WriteLine("status=" + Service.WaitFor(delegate { return !status.Visible; }, 30));
					});
					ViewFormTests.Field<RadioButton>(dialog, "restoreOriginalRadio").Checked = true;
					ViewFormTests.Call(dialog, "restoreOriginalRadio_Click", dialog, EventArgs.Empty);
					ViewFormTests.Call(dialog, "resoreButton_Click", dialog, EventArgs.Empty);
					dialog.Close();
				});
				Choose(form, "Disk 0 Partition 1 (C:)");
				ViewFormTests.Call(form, "restoreDiskButton_Click", form, EventArgs.Empty);
				Console.WriteLine("boxes=" + string.Join("|", boxes.Texts.ToArray()));
			}
			form.Close();
		}

		[Fact]
		public void RestoresTheRemoteBootSystemDiskTest()
		{
			using (Service service = new Service())
			{
				service.Protect(GlobalCaller.g_apiCaller, "PhysicalDrive0", 1, 83884032);
				NIC_ADDRESS mac = new NIC_ADDRESS();
				mac.mac = new byte[] { 2, 0, 0, 0, 0, 1 };
				REMOTEBOOT_PROPERTIES prop = new REMOTEBOOT_PROPERTIES();
				prop.address = mac;
				Assert.Equal(0, GlobalCaller.g_apiCaller.enablePXEBoot(ref mac));
				Assert.Equal(0, GlobalCaller.g_apiCaller.enablePXEBootOnServer(ref prop));
				string output = ViewFormTests.Run(service, "RestoresTheRemoteBootSystemDisk", true, typeof(RestoreTests));
				Assert.Contains("targets=2", output);
				Assert.Contains("status=True", output);
				Assert.Contains("boxes=Restoring replaces the content of the target disk.\n\nChoose the target carefully.|The disk  was restored.\n\n", output);
				Assert.Contains("reboots 1", File.ReadAllText(Path.Combine(service.State, "state.txt")));
			}
		}
	}
}
