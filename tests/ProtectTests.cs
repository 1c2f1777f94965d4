/*
 * Runs the Protect a Disk wizard in child processes. Each scenario opens it from the main window
 * through Wizard and steps it with Next, which prints the page reached after each click. Each Fact
 * runs one scenario under a using Service and checks the page sequence, the message-box texts and,
 * once, the service's state text. Wizard holds one MessageBoxes scope with a single answer for the
 * whole run and cancels the wizard if the steps leave it open. AnswerAddServer sets up the steps
 * for the next AddStorageForm before the action that shows that form.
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
	/// The Protect a Disk wizard, opened from the main window.
	/// </summary>
	public class ProtectTests
	{
		private static void Next(protectdisk wizard)
		{
			Ui.Click(wizard, "nextButton_Click");
			// Pending window messages are processed before the current page is read.
			Application.DoEvents();
			Console.WriteLine("page=" + Ui.Field<Page_Step>(wizard, "currentStepPage"));
		}

		private static void SelectDisk(protectdisk wizard, string disk)
		{
			foreach (ListViewItem item in Ui.Field<ListView>(wizard, "localDiskList").Items)
				item.Selected = item.Text.Trim() == disk;
		}

		/// <summary>
		/// Answers the next AddStorageForm with an address; a refused one is cancelled.
		/// </summary>
		private static void AnswerAddServer(string address)
		{
			Ui.OnForm<AddStorageForm>(delegate(AddStorageForm form)
			{
				Ui.Field<TextBox>(form, "storageServerText").Text = address;
				Ui.Click(form, "OKButton_Click");
				// A refused address leaves the form showing, so it is cancelled here; an accepted
				// one has already closed it.
				if (!form.IsDisposed && form.Visible)
					Ui.Click(form, "cancelButton_Click");
			});
		}

		private static void AddServer(protectdisk wizard, string address)
		{
			AnswerAddServer(address);
			Ui.Click(wizard, "addButton_Click");
			Console.WriteLine("servers=" + Ui.Field<ListView>(wizard, "backupListView").Items.Count);
		}

		private static void Password(protectdisk wizard, string first, string second)
		{
			Ui.Field<TextBox>(wizard, "recoveryText").Text = first;
			Ui.Field<TextBox>(wizard, "reRecoveryText").Text = second;
		}

		/// <summary>
		/// Opens the wizard from the main window and runs the steps on it.
		/// </summary>
		private static ViewForm Wizard(Action<protectdisk> steps, DialogResult answer = DialogResult.Yes)
		{
			ViewForm main = Ui.Start();
			using (MessageBoxes boxes = new MessageBoxes(answer))
			{
				Ui.OnForm<protectdisk>(delegate(protectdisk wizard)
				{
					steps(wizard);
					// A step that ends the wizard itself leaves nothing to cancel.
					if (!wizard.IsDisposed && wizard.Visible)
						Ui.Click(wizard, "cancelButton_Click");
				});
				Ui.Click(main, "protectedButton_Click");
				Console.WriteLine("boxes=" + boxes);
			}
			return main;
		}

		public static void ProtectsADisk()
		{
			// The wizard's finishing steps close their dialogs from the worker thread.
			Control.CheckForIllegalCrossThreadCalls = false;
			ViewForm main = Wizard(delegate(protectdisk wizard)
			{
				SelectDisk(wizard, "Disk 1 Partition 1 (D:)");
				// With no server yet the wizard opens AddStorageForm by itself.
				AnswerAddServer("127.0.0.1");
				Next(wizard);
				Next(wizard);
				// The expected summary and the main window's day afterwards both read Every
				// Monday.
				Ui.Field<ComboBox>(wizard, "dayCombo").SelectedIndex = 1;
				Next(wizard);
				Password(wizard, "recovery pass 1", "recovery pass 1");
				Next(wizard);
				System.Text.StringBuilder summary = new System.Text.StringBuilder();
				foreach (object line in Ui.Field<ListBox>(wizard, "summaryListBox").Items)
					summary.Append(line).Append('|');
				Console.WriteLine("summary=" + summary);
				Next(wizard);
			});
			// These reads run after the wizard has finished and show what the main window took
			// from it.
			Console.WriteLine("combo=" + Ui.Field<ComboBox>(main, "protectedDiskCombo").Text + " activity=" + Ui.Text(main, "activityLabel"));
			Ui.Click(main, "scheduleButton_Click");
			Console.WriteLine("day=" + Ui.Field<ComboBox>(main, "dayCombo").Text);
			main.Close();
		}

		[Fact]
		public void ProtectsADiskThroughTheWizard()
		{
			using (Service service = new Service())
			{
				string output = Child.Run(typeof(ProtectTests), "ProtectsADisk");
				Assert.Contains("page=BACKUP_LOCATION_PAGE\npage=BACKUP_SCHEDULE_PAGE\npage=RECOVERY_PAGE\npage=SUMMARY_PAGE\n", output);
				Assert.Contains("summary=Protected disk: Disk 1 Partition 1 (D:)|Backup location: StorageServer1|Backup schedule: Every Monday at ", output);
				Assert.Contains("boxes=\n", output);
				Assert.Contains("combo=Disk 1 Partition 1 (D:) activity=Backing up", output);
				Assert.Contains("day=Every Monday", output);
				// The recovery password reaches the service's state text, next to the address and
				// the name the server answered with.
				Assert.Matches("server 127.0.0.1 StorageServer1 [0-9] [0-9] recovery pass 1\n", service.StateText);
			}
		}

		public static void AsksForEachChoice()
		{
			Wizard(delegate(protectdisk wizard)
			{
				// Traced against the expected output: with no disk selected, Next stays on
				// DISK_SELECTION_PAGE with a box. The unknown address is refused and cancelled
				// before BACKUP_LOCATION_PAGE, and Next with no server stays there. After a server
				// is added (servers=1), the wizard moves through the schedule page to
				// RECOVERY_PAGE, and the unequal passwords keep it there.
				Ui.Field<ListView>(wizard, "localDiskList").SelectedItems.Clear();
				Next(wizard);
				SelectDisk(wizard, "Disk 1 Partition 1 (D:)");
				AnswerAddServer("storage.invalid");
				Next(wizard);
				Next(wizard);
				AddServer(wizard, "127.0.0.1");
				Next(wizard);
				Next(wizard);
				Password(wizard, "recovery-pass-1", "recovery-pass-2");
				Next(wizard);
			});
		}

		[Fact]
		public void WizardAsksForEachChoice()
		{
			using (Service service = new Service())
			{
				string output = Child.Run(typeof(ProtectTests), "AsksForEachChoice");
				Assert.Contains("page=DISK_SELECTION_PAGE\npage=BACKUP_LOCATION_PAGE\npage=BACKUP_LOCATION_PAGE\nservers=1\npage=BACKUP_SCHEDULE_PAGE\n"
					+ "page=RECOVERY_PAGE\npage=RECOVERY_PAGE\n", output);
				Assert.Contains("boxes=Please select a disk to protect.|The storage server could not be found at that address.|Please select a storage server."
					+ "|The two passwords are not the same.\n", output);
			}
		}

		public static void AddsAndRemovesServers()
		{
			Wizard(delegate(protectdisk wizard)
			{
				SelectDisk(wizard, "Disk 1 Partition 1 (D:)");
				AnswerAddServer("storage.invalid");
				Next(wizard);
				// DSSTUB_CONF is pointed at a copy naming another account, only in this child's
				// environment, so the first add is refused (servers=0). Restoring it lets the
				// second add succeed (servers=1), and the removal is confirmed by the scope's Yes
				// answer (removed=0).
				string good = Environment.GetEnvironmentVariable("DSSTUB_CONF");
				string wrong = Path.Combine(Path.GetDirectoryName(good), "wrong-account.conf");
				File.WriteAllText(wrong, File.ReadAllText(good).Replace("account backupuser", "account otheruser"));
				Environment.SetEnvironmentVariable("DSSTUB_CONF", wrong);
				AddServer(wizard, "127.0.0.1");
				Environment.SetEnvironmentVariable("DSSTUB_CONF", good);
				AddServer(wizard, "127.0.0.1");
				Ui.Click(wizard, "removeButton_Click");
				Console.WriteLine("removed=" + Ui.Field<ListView>(wizard, "backupListView").Items.Count);
			});
		}

		[Fact]
		public void AddStorageServerRefusesUnknownAddressesAndWrongAccounts()
		{
			using (Service service = new Service())
			{
				string output = Child.Run(typeof(ProtectTests), "AddsAndRemovesServers");
				Assert.Contains("servers=0\nservers=1\nremoved=0\n", output);
				Assert.Contains("boxes=The storage server could not be found at that address.|The storage server refused the user name or password."
					+ "|Do you want to remove this storage server?\n", output);
			}
		}

		public static void OffersEligibleDisks()
		{
			Wizard(delegate(protectdisk wizard)
			{
				System.Text.StringBuilder disks = new System.Text.StringBuilder();
				foreach (ListViewItem item in Ui.Field<ListView>(wizard, "localDiskList").Items)
					disks.Append(item.Text.Trim()).Append('|');
				Console.WriteLine("disks=" + disks);
				SelectDisk(wizard, "Disk 0 Partition 1 (C:)");
				Next(wizard);
				ComboBox reusable = Ui.Field<ComboBox>(wizard, "usedMirrorDisk");
				Console.WriteLine("reusable=" + reusable.Items.Count + " " + reusable.Text);
			});
		}

		[Fact]
		public void WizardOffersOnlyDisksThatCanBeProtected()
		{
			using (Service service = new Service())
			{
				service.Protect("PhysicalDrive1", 1, 41940992);
				int vid = 0;
				// Each allocDisk call overwrites vid, so it ends with the second allocation's id;
				// the Fact expects the reusable list to offer exactly one disk, named with that
				// id.
				Assert.Equal(0, GlobalCaller.g_apiCaller.allocDisk("127.0.0.1", 11576, "", "", 41940992, ref vid));
				Assert.Equal(0, GlobalCaller.g_apiCaller.allocDisk("127.0.0.1", 11576, "", "", 83886080, ref vid));
				string output = Child.Run(typeof(ProtectTests), "OffersEligibleDisks");
				// Only Disk 0 entries are offered after PhysicalDrive1 has been protected through
				// the service.
				Assert.Contains("disks=Disk 0 (40 GB) All Volumes|Disk 0 Partition 1 (C:)|\n", output);
				Assert.Contains("page=BACKUP_EXSITING_MIRROR\nreusable=1 StorageServer1 VID " + vid + "\n", output);
			}
		}
	}
}
