/*
 * Tests the Action menu's remote boot, repair connection and X-ray commands by pairing each [Fact]
 * with a public static method of the same class. The Fact sets up a Service, prepares policies
 * through the API, runs the static method by name with Child.Run, and asserts on the key=value
 * lines that method printed. The static method drives a ViewForm through Ui, calling its private
 * handlers by reflection. MessageBoxes and Ui.OnForm answer the dialogs, and they are armed before
 * the click that shows a dialog, since their timers do the answering while that click is still
 * running.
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
	/// The Action menu's remote boot, repair connection and X-ray.
	/// </summary>
	public class RemoteBootTests
	{
		public static void EnablesAndDisables()
		{
			ViewForm form = Ui.Start();
			MenuItem remoteBoot = Ui.Field<MenuItem>(form, "remoteBootMenu");
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
			{
				// The Popup handler sets the menu items' state; the Fact expects Remote Boot
				// enabled and unchecked before anything is turned on.
				Ui.Click(form, "menuItem1_Popup");
				Console.WriteLine("menu=" + remoteBoot.Text + " " + remoteBoot.Enabled + " " + remoteBoot.Checked);
				// Armed before the first remoteBootMenu_Click below, which shows the dialog.
				// OnForm stops after the first dialog it handles, so the second click gets no
				// dialog answerer.
				Ui.OnForm<RemoteBootDlg>(delegate(RemoteBootDlg dialog)
				{
					// A network adapter is selected before EnableButton_Click; here it is the
					// first one in the list.
					Ui.Field<ListView>(dialog, "NICListView").Items[0].Selected = true;
					Ui.Click(dialog, "EnableButton_Click");
					// Each process step is appended with a trailing '|', so the Fact can match the
					// whole sequence in order, each step's outcome included.
					System.Text.StringBuilder steps = new System.Text.StringBuilder();
					foreach (TreeNode node in Ui.Field<TreeView>(dialog, "processTreeView").Nodes)
						steps.Append(node.Text).Append('|');
					Console.WriteLine("steps=" + steps + " close=" + Ui.Text(dialog, "ExitButton"));
					// Closing the dialog lets the first remoteBootMenu_Click return.
					dialog.Close();
				});
				Ui.Click(form, "remoteBootMenu_Click");
				// The Fact expects isRemoteBoot to be 1 and the menu item to be checked after
				// enabling.
				Console.WriteLine("enabled=" + Ui.Field<BOOT_PROPERTIES>(form, "remoteProp").isRemoteBoot + " " + remoteBoot.Checked);
				// The same handler, run while remote boot is on, turns it off; the Fact expects 0,
				// an unchecked item and isEnablePXEBoot false on the client API.
				Ui.Click(form, "remoteBootMenu_Click");
				Console.WriteLine("disabled=" + Ui.Field<BOOT_PROPERTIES>(form, "remoteProp").isRemoteBoot + " " + remoteBoot.Checked
					+ " client=" + GlobalCaller.g_apiCaller.isEnablePXEBoot());
				// Only the two boxes shown while enabling are expected, the explanation and the
				// question, so disabling must add none.
				Console.WriteLine("boxes=" + boxes);
			}
			form.Close();
		}

		[Fact]
		public void RemoteBootIsEnabledAndDisabled()
		{
			using (Service service = new Service())
			{
				// The system partition is protected and its first backup done before the child
				// starts.
				service.ProtectSystem();
				string output = Child.Run(typeof(RemoteBootTests), "EnablesAndDisables");
				Assert.Contains("menu=Remote Boot True False", output);
				Assert.Contains("steps=Starting remote boot|Enable remote boot on the network adapter - succeeded|Enable remote boot on the storage server - succeeded|"
					+ "Enable remote boot on this computer - succeeded|Remote boot is enabled|Repairing the connection - succeeded|"
					+ "Waiting for the disk to come online - succeeded|Take a restore point of the system disk - succeeded| close=&Close", output);
				Assert.Contains("enabled=1 True\ndisabled=0 False client=False", output);
				Assert.Contains("boxes=With remote boot, this computer can start from its backup on the storage server when its system disk fails.\n\n"
					+ "Client Backup and Recovery now sets up remote boot on the storage server and on this computer.|"
					+ "Enabling remote boot takes a backup of the system disk. Do you want to continue?\n", output);
			}
		}

		public static void OpensTheActionMenu()
		{
			ViewForm form = Ui.Start();
			Ui.Click(form, "menuItem1_Popup");
			Console.WriteLine("stopAll=" + Ui.Field<MenuItem>(form, "stopAllBackupsMenu").Enabled + " backup=" + Ui.Field<MenuItem>(form, "backUpNowMenu").Enabled);
			form.Close();
		}

		[Fact]
		public void InRemoteBootModeTheActionMenuKeepsBackupsOff()
		{
			using (Service service = new Service())
			{
				DSKEY_DISK key = service.ProtectSystem();
				Service.EnableRemoteBoot();
				// The API still accepts a snapshot and its cancel while remote boot is on; the
				// child then expects Stop All Backups and Back Up Now both disabled.
				Assert.Equal(0, GlobalCaller.g_apiCaller.takeSnapshot(key));
				Assert.Equal(0, GlobalCaller.g_apiCaller.cancelSnapshot(key));
				Assert.Contains("stopAll=False backup=False", Child.Run(typeof(RemoteBootTests), "OpensTheActionMenu"));
			}
		}

		public static void RepairsTheConnection()
		{
			ViewForm form = Ui.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.OK))
			{
				// WaitFor's result is ignored: on timeout the next line prints whatever status is
				// shown, and the Fact's Contains fails on that text.
				Service.WaitFor(delegate { return Ui.Text(form, "statusLabel") == "Backup disk lost"; }, 10);
				Console.WriteLine("offline=" + Ui.Text(form, "statusLabel"));
				Ui.Click(form, "repairConnectionMenu_Click");
				Service.WaitFor(delegate { return Ui.Text(form, "statusLabel") == "Normal"; }, 10);
				Console.WriteLine("repaired=" + Ui.Text(form, "statusLabel") + " boxes=" + boxes);
			}
			form.Close();
		}

		[Fact]
		public void RepairConnectionBringsTheBackupDiskBack()
		{
			using (Service service = new Service())
			{
				service.ProtectData();
				string state = Path.Combine(service.State, "state.txt");
				// Rewrites the policy line of the service's state file after ProtectData; the
				// child expects the status to read Backup disk lost until the repair. If "policy 0
				// " is absent, Replace leaves the file unchanged and the child's wait times out.
				File.WriteAllText(state, File.ReadAllText(state).Replace("policy 0 ", "policy 1 "));
				string output = Child.Run(typeof(RemoteBootTests), "RepairsTheConnection");
				Assert.Contains("offline=Backup disk lost\nrepaired=Normal boxes=The connection was repaired.", output);
			}
		}

		public static void TakesXray()
		{
			ViewForm form = Ui.Start();
			// The report goes into this test's fresh DSSTUB_STATE folder, so no file from another
			// run can make the first check true.
			string xray = Path.Combine(Environment.GetEnvironmentVariable("DSSTUB_STATE"), "xray.txt");
			// Each AnswerFileDialog call arms a timer that answers one dialog and then stops, so
			// it is called again before each click. Null cancels, and the Fact expects no file
			// after the cancel.
			Ui.AnswerFileDialog(Ui.Field<SaveFileDialog>(form, "saveXrayFile"), null);
			Ui.Click(form, "takeXrayMenu_Click");
			Console.WriteLine("cancelled=" + File.Exists(xray));
			Ui.AnswerFileDialog(Ui.Field<SaveFileDialog>(form, "saveXrayFile"), xray);
			Ui.Click(form, "takeXrayMenu_Click");
			// Newlines become '~' so the Fact can check the policy section heading and its first
			// line with one Contains.
			Console.WriteLine("xray=" + File.ReadAllText(xray).Replace('\n', '~'));
			form.Close();
		}

		[Fact]
		public void TakeXrayWritesTheReportChosen()
		{
			using (Service service = new Service())
			{
				service.ProtectData();
				string output = Child.Run(typeof(RemoteBootTests), "TakesXray");
				Assert.Contains("cancelled=False\nxray=", output);
				Assert.Contains("[Policies]~PhysicalDrive1 partition 1 -> StorageServer1:100: state", output);
			}
		}
	}
}
