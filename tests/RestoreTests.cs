/*
 * Drives ViewForm's Restore panel: listing restore points, opening and closing read-only views,
 * restoring a disk, refusals while busy or for the running system disk, conflicts with other
 * protections, remote boot system restores and the recovery CD password. Each [Fact] prepares
 * policies through a Service, runs its paired static method with Child.Run, and checks the printed
 * lines. Where a restore finishes, it also checks the reboot count in the service's state text.
 * OpenRestore is the usual first step. It picks a disk, opens the panel, and selects the first
 * restore point through the handler the list would call.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DemoUI;
using DemoUI.DsApiStructure;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The Restore panel: restore points, views, restores and the recovery CD password.
	/// </summary>
	public class RestoreTests
	{
		/// <summary>
		/// The confirmation every data disk restore shows first; the Facts splice it into the
		/// expected box sequence, which is joined by '|'.
		/// </summary>
		private const string Confirm = "Restoring overwrites every change made to the disk since the restore point.\n\nClose every program that uses the disk.\n\n"
			+ "The disk cannot be used while it is restored.\n\nThe restore can take a long time.\n\n\nDo you want to continue?";

		private static ListView List(ViewForm form) { return Ui.Field<ListView>(form, "backupsList"); }

		/// <summary>
		/// Selected is set and the selection handler is then called directly, as the list would
		/// call it on a user's click, so the form can act on the selection.
		/// </summary>
		private static void Select(ViewForm form)
		{
			List(form).Items[0].Selected = true;
			Ui.Click(form, "backupsList_SelectedIndexChanged");
		}

		private static string State(ViewForm form)
		{
			// Takes the disk key from the form's current config and asks the API for that policy's
			// state; the enum value's name is returned, such as DS_MSTATE_WAITNEXTSYNC.
			return Service.Stat(Ui.Field<DS_MIRRORCONFIG>(form, "m_currentConfig").diskKey).state.ToString();
		}

		/// <summary>
		/// Opens the Restore panel of the disk and selects its newest restore point.
		/// </summary>
		private static void OpenRestore(ViewForm form, string disk)
		{
			// The disk is chosen first, so the panel opened next lists that disk's restore points.
			Ui.Choose(form, disk);
			Ui.Click(form, "restoreButton_Click");
			Select(form);
		}

		public static void ListsPoints()
		{
			ViewForm form = Ui.Start();
			Ui.Click(form, "restoreButton_Click");
			// Column 1 reads No for a point that is not open as a view; ViewsAPoint sees it turn
			// to Yes.
			foreach (ListViewItem item in List(form).Items)
				Console.WriteLine("point=" + item.Text + " " + item.SubItems[1].Text);
			Console.WriteLine("panel=" + Ui.Field<Panel>(form, "restorePanel").Visible);
			form.Close();
		}

		[Fact]
		public void RestorePointsAreListed()
		{
			using (Service service = new Service())
			{
				DSKEY_DISK key = service.ProtectData();
				// ProtectData leaves one restore point from the first backup. This snapshot,
				// waited out with Idle, adds a second, so two lines are expected.
				Assert.Equal(0, GlobalCaller.g_apiCaller.takeSnapshot(key));
				Service.Idle(key);
				string output = Child.Run(typeof(RestoreTests), "ListsPoints");
				Assert.Matches("point=[0-9]+/[0-9]+/[0-9]{4} [0-9]{2}:[0-9]{2} No\npoint=[0-9]+/[0-9]+/[0-9]{4} [0-9]{2}:[0-9]{2} No\npanel=True", output);
			}
		}

		public static void ViewsAPoint()
		{
			ViewForm form = Ui.Start();
			// The first call puts the recording xdg-open on PATH before any view is opened, and
			// returns nothing yet.
			Ui.Opened();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.OK))
			{
				OpenRestore(form, "Disk 1 Partition 1 (D:)");
				Ui.Click(form, "viewBackupButton_Click");
				// Polls for up to 15 s until the view handler has passed a path to the opener;
				// each Opened call also pauses for a second.
				Service.WaitFor(delegate { return Ui.Opened() != ""; }, 15);
				Console.WriteLine("opened=" + Ui.Opened().Trim());
				Service.Pause(4);
				Console.WriteLine("viewed=" + List(form).Items[0].SubItems[1].Text);
				// The point is selected again before closeViewButton_Click closes its view; the
				// column is then expected back at No.
				Select(form);
				Ui.Click(form, "closeViewButton_Click");
				Console.WriteLine("closed=" + List(form).Items[0].SubItems[1].Text + " boxes=" + boxes);
			}
			form.Close();
		}

		[Fact]
		public void ViewAndCloseTheViewOfARestorePoint()
		{
			using (Service service = new Service())
			{
				service.ProtectData();
				string output = Child.Run(typeof(RestoreTests), "ViewsAPoint");
				Assert.Matches("opened=.*/views/.*\nviewed=Yes\nclosed=No boxes=The restore point opens as a read-only view.", output);
				// After the child exits, no folder may be left under the state folder's views
				// directory; a missing directory passes too.
				Assert.False(Directory.Exists(Path.Combine(service.State, "views")) && Directory.GetDirectories(Path.Combine(service.State, "views")).Length > 0);
			}
		}

		public static void Restores()
		{
			ViewForm form = Ui.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
			{
				OpenRestore(form, "Disk 1 Partition 1 (D:)");
				// Every box is answered Yes, so the confirmation goes through here, and the stop
				// question below is also answered Yes.
				Ui.Click(form, "restoreDiskButton_Click");
				Console.WriteLine("restoring=" + Ui.Activity(form, "Restoring", 10));
				Ui.Click(form, "stopButton_Click");
				Console.WriteLine("stopped=" + Ui.Activity(form, "Stopped", 10));
				OpenRestore(form, "Disk 1 Partition 1 (D:)");
				Ui.Click(form, "restoreDiskButton_Click");
				// A finished restore ends with the main window disposed, so the method waits up to
				// 40 s for that and calls no Close.
				Console.WriteLine("restored=" + Service.WaitFor(delegate { return form.IsDisposed; }, 40));
				Console.WriteLine("boxes=" + boxes);
			}
		}

		[Fact]
		public void RestoreRollsTheDiskBackAndRestarts()
		{
			// Passes 6 to Service for DSSTUB_SECONDS instead of the default 2.
			using (Service service = new Service(6))
			{
				service.ProtectData();
				string output = Child.Run(typeof(RestoreTests), "Restores");
				Assert.Contains("restoring=True\nstopped=True\nrestored=True", output);
				Assert.Contains("boxes=" + Confirm + "|Do you want to stop the restore?|" + Confirm + "|"
					+ "The disk was restored to the restore point of Disk 1 Partition 1 (D:).\n\nClient Backup and Recovery restarts the computer to finish.\n", output);
				// The one recorded reboot is the restart that the last box announces.
				Assert.Contains("reboots 1", service.StateText);
			}
		}

		public static void RefusesWhileBusy()
		{
			ViewForm form = Ui.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
			{
				Ui.Click(form, "backupNowButton_Click");
				// Waits until the backup started by the handler shows as running before the
				// restore is tried.
				Ui.Activity(form, "Backing up");
				OpenRestore(form, "Disk 1 Partition 1 (D:)");
				Console.WriteLine("button=" + Ui.Field<Button>(form, "restoreDiskButton").Enabled);
				// The handler is called although the button is off, so the handler's own check is
				// tested. The confirmation is answered Yes, then the refusal box follows, and the
				// state stays DS_MSTATE_SNAPSHOTING.
				Ui.Click(form, "restoreDiskButton_Click");
				Console.WriteLine("state=" + State(form) + " boxes=" + boxes);
			}
			form.Close();
		}

		[Fact]
		public void RestoreIsRefusedWhileAnActivityRuns()
		{
			using (Service service = new Service(8))
			{
				service.ProtectData();
				string output = Child.Run(typeof(RestoreTests), "RefusesWhileBusy");
				Assert.Contains("button=False\nstate=DS_MSTATE_SNAPSHOTING boxes=" + Confirm + "|Another task is running on this disk.", output);
			}
		}

		public static void AsksAboutConflicts()
		{
			ViewForm form = Ui.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
			{
				foreach (string answer in new string[] { "noButton_Click", "yesButton_Click" })
				{
					// Armed again on each pass, since OnForm stops after one dialog. No leaves the
					// policy in DS_MSTATE_WAITNEXTSYNC, and Yes lets the rollback start.
					Ui.OnForm<RestoreConfliction>(delegate(RestoreConfliction dialog)
					{
						ListBox list = Ui.Field<ListBox>(dialog, "conflictionListBox");
						Console.WriteLine("conflicts=" + list.Items.Count + " " + list.Items[0]);
						Ui.Click(dialog, answer);
					});
					OpenRestore(form, "Disk 1 Partition 1 (D:)");
					Ui.Click(form, "restoreDiskButton_Click");
					Console.WriteLine(answer + "=" + State(form));
				}
			}
			form.Close();
		}

		[Fact]
		public void ConflictingProtectionsAreShownBeforeTheRestore()
		{
			using (Service service = new Service(6))
			{
				service.ProtectData();
				// Protects partition 0 of the same physical drive, which the conflict dialog then
				// lists as Disk 1 Partition 0.
				service.Protect("PhysicalDrive1", 0, 41943040);
				string output = Child.Run(typeof(RestoreTests), "AsksAboutConflicts");
				Assert.Contains("conflicts=1 Disk 1 Partition 0\nnoButton_Click=DS_MSTATE_WAITNEXTSYNC\n"
					+ "conflicts=1 Disk 1 Partition 0\nyesButton_Click=DS_MSTATE_ROLLBACKING\n", output);
			}
		}

		public static void RefusesTheSystemDisk()
		{
			ViewForm form = Ui.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
			{
				OpenRestore(form, "Disk 0 Partition 1 (C:)");
				// For the running system disk the refusal is the only box expected, with no
				// confirmation before it, and the state stays DS_MSTATE_WAITNEXTSYNC.
				Ui.Click(form, "restoreDiskButton_Click");
				Console.WriteLine("state=" + State(form) + " boxes=" + boxes);
			}
			form.Close();
		}

		[Fact]
		public void TheRunningSystemDiskIsNotRestored()
		{
			using (Service service = new Service())
			{
				service.ProtectSystem();
				string output = Child.Run(typeof(RestoreTests), "RefusesTheSystemDisk");
				Assert.Contains("state=DS_MSTATE_WAITNEXTSYNC boxes=The system disk cannot be restored while the system runs from it.\n", output);
			}
		}

		/// <summary>
		/// The system disk of a computer that boots from its backup: RestoreForm restores it to
		/// the target the test names, and RestoreStatus follows the restore to its end.
		/// </summary>
		public static void RestoresRemoteBootSystemDisk()
		{
			ViewForm form = Ui.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
			{
				// With remote boot on, the C: restore click shows RestoreForm instead of the
				// refusal that RefusesTheSystemDisk expects.
				Ui.OnForm<RestoreForm>(delegate(RestoreForm dialog)
				{
					ListView targets = Ui.Field<ListView>(dialog, "restoreDiskListView");
					// The Fact expects the original disk to be selectable and exactly one other
					// target, D:.
					Console.WriteLine("original=" + Ui.Field<RadioButton>(dialog, "restoreOriginalRadio").Enabled + " others=" + targets.Items.Count + " " + targets.Items[0].Text);
					// Armed inside the RestoreForm action, before restoreButton_Click, because
					// RestoreStatus appears during that click; it waits up to 30 s for the status
					// window to hide.
					Ui.OnForm<RestoreStatus>(delegate(RestoreStatus status)
					{
						Console.WriteLine("status=" + Service.WaitFor(delegate { return !status.Visible; }, 30));
					});
					// "original" keeps the dialog's default choice, as a user would.
					if (Environment.GetEnvironmentVariable("RESTORE_TARGET") != "original")
					{
						Ui.Field<RadioButton>(dialog, "restoreAnotherRadio").Checked = true;
						// After the radio button is checked in code, its click handler is run as a
						// user's click would run it; only then is the first target selected.
						Ui.Click(dialog, "restoreAnotherRadio_Click");
						targets.Items[0].Selected = true;
						Ui.Click(dialog, "restoreDiskListView_SelectedIndexChanged");
					}
					Ui.Click(dialog, "restoreButton_Click");
					// Closing RestoreForm lets restoreDiskButton_Click return so that the boxes
					// get printed.
					dialog.Close();
				});
				OpenRestore(form, "Disk 0 Partition 1 (C:)");
				Ui.Click(form, "restoreDiskButton_Click");
				Console.WriteLine("boxes=" + boxes);
			}
			form.Close();
		}

		private static string RestoreRemoteBootSystemDisk(string target)
		{
			using (Service service = new Service())
			{
				service.ProtectSystem();
				Service.EnableRemoteBoot();
				// The child reads RESTORE_TARGET from the environment set here before Child.Run:
				// "original" keeps the default choice, and any other value picks the other disk.
				// The finally clears it even when an assertion throws, so later tests start
				// without it.
				Environment.SetEnvironmentVariable("RESTORE_TARGET", target);
				try
				{
					string output = Child.Run(typeof(RestoreTests), "RestoresRemoteBootSystemDisk");
					Assert.Contains("original=True others=1 Disk 1 Partition 1 (D:)\nstatus=True\n", output);
					Assert.Contains("reboots 1", service.StateText);
					return output;
				}
				finally
				{
					Environment.SetEnvironmentVariable("RESTORE_TARGET", null);
				}
			}
		}

		[Fact]
		public void RemoteBootRestoreToAnotherDisk()
		{
			string output = RestoreRemoteBootSystemDisk("another");
			// For another disk, the first box warns about the target and the last names D:, the
			// disk that was written.
			Assert.Contains("boxes=Restoring replaces the content of the target disk.\n\nChoose the target carefully.|"
				+ "The disk Disk 1 Partition 1 (D:) was restored.\n\nClient Backup and Recovery restarts the computer to finish.\n", output);
		}

		[Fact]
		public void RemoteBootRestoreToTheOriginalDiskNamesIt()
		{
			// For the original disk the final box names C:; the leading '|' requires at least one
			// box before it.
			Assert.Contains("|The disk Disk 0 Partition 1 (C:) was restored.\n\n", RestoreRemoteBootSystemDisk("original"));
		}

		public static void SetsRecoveryPassword()
		{
			ViewForm form = Ui.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.OK))
			{
				Ui.OnForm<RecoveryCDPassword>(delegate(RecoveryCDPassword dialog)
				{
					Ui.Field<TextBox>(dialog, "pwdText").Text = "recovery-pass-1";
					Ui.Field<TextBox>(dialog, "rePwdText").Text = "recovery-pass-2";
					// Mismatched entries: the Fact expects the box about different passwords, an
					// emptied password field and a disabled OK button.
					Ui.Click(dialog, "OKButton_Click");
					Console.WriteLine("cleared=" + Ui.Text(dialog, "pwdText").Length + " ok=" + Ui.Field<Button>(dialog, "OKButton").Enabled);
					Ui.Field<TextBox>(dialog, "pwdText").Text = "recovery pass 2";
					Ui.Field<TextBox>(dialog, "rePwdText").Text = "recovery pass 2";
					// Matching entries set IsSuccessfully; the Fact then finds the password on the
					// server line of the state text.
					Ui.Click(dialog, "OKButton_Click");
					Console.WriteLine("password=" + dialog.IsSuccessfully);
				});
				Ui.Click(form, "recoveryPasswordButton_Click");
				Console.WriteLine("boxes=" + boxes);
			}
			form.Close();
		}

		[Fact]
		public void RecoveryCDPasswordIsSetOnTheStorageServer()
		{
			using (Service service = new Service())
			{
				service.ProtectData();
				string output = Child.Run(typeof(RestoreTests), "SetsRecoveryPassword");
				Assert.Contains("cleared=0 ok=False\npassword=True\nboxes=The two passwords are not the same.\n", output);
				Assert.Matches("server 127.0.0.1 StorageServer1 [0-9] [0-9] recovery pass 2\n", service.StateText);
			}
		}

		public static void RestoresAnotherDisk()
		{
			ViewForm form = Ui.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
			{
				OpenRestore(form, "Disk 2 Partition 1 (E:)");
				Ui.Click(form, "restoreDiskButton_Click");
				// D: is chosen while E: is restoring, so the restart request comes from E:
				// finishing while another disk is shown.
				Ui.Choose(form, "Disk 1 Partition 1 (D:)");
				Ui.Click(form, "statusButton_Click");
				Console.WriteLine("restored=" + Service.WaitFor(delegate { return form.IsDisposed; }, 40) + " boxes=" + boxes);
			}
		}

		[Fact]
		public void AnotherDiskFinishingItsRestoreAsksForTheRestart()
		{
			using (Service service = new Service())
			{
				string conf = Environment.GetEnvironmentVariable("DSSTUB_CONF");
				// Adds a third disk, E:, to the DSSTUB_CONF file that Service wrote, before any
				// policy is made for it.
				File.AppendAllText(conf, "disk PhysicalDrive2 1 2 41940992 /tmp Disk 2 Partition 1 (E:)\n");
				service.ProtectData();
				DSKEY_DISK key = service.Protect("PhysicalDrive2", 1, 41940992).diskKey;
				Service.Idle(key);
				string output = Child.Run(typeof(RestoreTests), "RestoresAnotherDisk");
				// The closing box names E:, the disk that finished, not D:, the disk on screen.
				Assert.Contains("restored=True boxes=" + Confirm + "|"
					+ "The disk was restored to the restore point of Disk 2 Partition 1 (E:).\n\nClient Backup and Recovery restarts the computer to finish.", output);
				Assert.Contains("reboots 1", service.StateText);
			}
		}
	}
}
