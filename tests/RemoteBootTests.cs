using System;
using System.IO;
using System.Windows.Forms;
using DemoUI;
using DemoUI.DsApiStructure;
using Xunit;

namespace Tests
{
	public class RemoteBootTests
	{
		/// <summary>
		/// The Action menu's remote boot, repair connection and X-ray, on a computer whose system
		/// disk is protected.
		/// </summary>
		public static void RemoteBootRepairAndXray()
		{
			ViewForm form = ViewFormTests.Start();
			MenuItem remoteBoot = ViewFormTests.Field<MenuItem>(form, "remoteBootMenu");
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
			{
				Service.WaitFor(delegate { return false; }, 5);
				ViewFormTests.Call(form, "menuItem1_Popup", form, EventArgs.Empty);
				Console.WriteLine("menu=" + remoteBoot.Enabled + " " + remoteBoot.Checked);

				ProtectTests.OnForm<RemoteBootDlg>(delegate(RemoteBootDlg dialog)
				{
					ListView nics = ViewFormTests.Field<ListView>(dialog, "NICListView");
					Console.WriteLine("nics=" + (nics.Items.Count > 0));
					nics.Items[0].Selected = true;
					ViewFormTests.Call(dialog, "EnableButton_Click", dialog, EventArgs.Empty);
					TreeView steps = ViewFormTests.Field<TreeView>(dialog, "processTreeView");
					System.Text.StringBuilder text = new System.Text.StringBuilder();
					foreach (TreeNode node in steps.Nodes)
						text.Append(node.Text).Append('|');
					Console.WriteLine("steps=" + text);
					dialog.Close();
				});
				ViewFormTests.Call(form, "remoteBootMenu_Click", form, EventArgs.Empty);
				Console.WriteLine("enabled=" + ViewFormTests.Field<BOOT_PROPERTIES>(form, "remoteProp").isRemoteBoot + " " + remoteBoot.Checked);
				ViewFormTests.Call(form, "remoteBootMenu_Click", form, EventArgs.Empty);
				Console.WriteLine("disabled=" + ViewFormTests.Field<BOOT_PROPERTIES>(form, "remoteProp").isRemoteBoot + " " + remoteBoot.Checked
					+ " client=" + GlobalCaller.g_apiCaller.isEnablePXEBoot());

				// The backup disk goes offline, then Repair Connection brings it back.
				string state = Path.Combine(Environment.GetEnvironmentVariable("DSSTUB_STATE"), "state.txt");
				File.WriteAllText(state, File.ReadAllText(state).Replace("policy 0 ", "policy 1 "));
				Service.WaitFor(delegate { return ViewFormTests.Text(form, "statusLabel") == "Backup disk lost"; }, 10);
				Console.WriteLine("offline=" + ViewFormTests.Text(form, "statusLabel"));
				ViewFormTests.Call(form, "repairConnectionMenu_Click", form, EventArgs.Empty);
				Service.WaitFor(delegate { return ViewFormTests.Text(form, "statusLabel") == "Normal"; }, 10);
				Console.WriteLine("repaired=" + ViewFormTests.Text(form, "statusLabel"));

				string xray = Path.Combine(Environment.GetEnvironmentVariable("DSSTUB_STATE"), "xray.txt");
				LicenceTests.AnswerFileDialog(ViewFormTests.Field<SaveFileDialog>(form, "saveXrayFile"), null);
				ViewFormTests.Call(form, "takXrayMenu_Click", form, EventArgs.Empty);
				Console.WriteLine("cancelled=" + File.Exists(xray));
				LicenceTests.AnswerFileDialog(ViewFormTests.Field<SaveFileDialog>(form, "saveXrayFile"), xray);
				ViewFormTests.Call(form, "takXrayMenu_Click", form, EventArgs.Empty);
				Console.WriteLine("xray=" + File.ReadAllText(xray).Replace('\n', '~'));
				Console.WriteLine("boxes=" + string.Join("|", boxes.Texts.ToArray()));
			}
			form.Close();
		}

		[Fact]
		public void RemoteBootRepairAndXrayTest()
		{
			using (Service service = new Service())
			{
				service.Protect(GlobalCaller.g_apiCaller, "PhysicalDrive0", 1, 83884032);
				string output = ViewFormTests.Run(service, "RemoteBootRepairAndXray", false, typeof(RemoteBootTests));
				Assert.Contains("menu=True False", output);
				Assert.Contains("nics=True", output);
				Assert.Contains("steps=Starting remote boot|Remote boot enabled - succeeded|Enable remote boot on the storage server - succeeded|"
					+ "Enable remote boot on this computer - succeeded|Remote boot changed|Repairing the connection - succeeded|", output);
				Assert.Contains("enabled=1 True", output);
				Assert.Contains("disabled=0 False client=False", output);
				Assert.Contains("offline=Backup disk lost", output);
				Assert.Contains("repaired=Normal", output);
				Assert.Contains("cancelled=False", output);
				Assert.Contains("[Policies]~PhysicalDrive0 partition 1 -> StorageServer1:100: state", output);
				Assert.Contains("Remote boot is enabled.", output);
				Assert.Contains("The connection was repaired.", output);
			}
		}
	}
}
