using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DemoUI;
using Xunit;

namespace Tests
{
	public class LicenceTests
	{
		private static object Private(FileDialog dialog, string name)
		{
			return typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
		}

		/// <summary>
		/// Answers the next file dialog shown by the given FileDialog with a file name, or
		/// cancels it when the name is null.
		/// </summary>
		public static void AnswerFileDialog(FileDialog dialog, string fileName)
		{
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				Form shown = (Form)Private(dialog, "form");
				if (shown == null || !shown.Visible)
					return;
				timer.Stop();
				if (fileName == null)
				{
					((Button)Private(dialog, "cancelButton")).PerformClick();
					return;
				}
				((ComboBox)Private(dialog, "fileNameComboBox")).Text = fileName;
				((Button)Private(dialog, "openSaveButton")).PerformClick();
			};
			timer.Start();
		}

		private static System.Collections.Generic.List<int> Agents()
		{
			return Child.Processes("ExpressNotify.exe");
		}

		/// <summary>
		/// The License, Help and Languages menus and the Agent and Exit items of the main window.
		/// </summary>
		public static void LicenceAboutHelpLanguagesAgentExit()
		{
			ViewForm form = ViewFormTests.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.OK))
			{
				ProtectTests.OnForm<License>(delegate(License dialog)
				{
					ViewFormTests.Call(dialog, "OKButton_Click", dialog, EventArgs.Empty);
					dialog.KeyCode = "ABCD-EFGH-1234";
					ViewFormTests.Call(dialog, "OKButton_Click", dialog, EventArgs.Empty);
					Console.WriteLine("registered=" + dialog.IsRegistrator);
					dialog.Close();
				});
				ViewFormTests.Call(form, "addLicenseMenuItem_Click", form, EventArgs.Empty);

				ProtectTests.OnForm<OfflineActivation>(delegate(OfflineActivation dialog)
				{
					ViewFormTests.Call(dialog, "exportButton_Click", dialog, EventArgs.Empty);
					string activation = Path.Combine(Environment.GetEnvironmentVariable("DSSTUB_STATE"), "activation.dat");
					File.WriteAllText(activation, "activation");
					AnswerFileDialog(ViewFormTests.Field<OpenFileDialog>(dialog, "openFileDialog"), activation);
					ViewFormTests.Call(dialog, "ImportButton_Click", dialog, EventArgs.Empty);
					dialog.Close();
				});
				ViewFormTests.Call(form, "activationMenuItem_Click", form, EventArgs.Empty);
				Console.WriteLine("licence=" + string.Join("|", boxes.Texts.ToArray()));
				boxes.Texts.Clear();

				ProtectTests.OnForm<AboutBox>(delegate(AboutBox dialog)
				{
					Console.WriteLine("about=" + dialog.Text + "|" + ViewFormTests.Text(dialog, "aboutProductName") + "|" + ViewFormTests.Text(dialog, "label2")
						+ "|" + ViewFormTests.Text(dialog, "linkLabel"));
					dialog.Close();
				});
				ViewFormTests.Call(form, "aboutMenuItem_Click", form, EventArgs.Empty);

				ViewFormTests.Call(form, "helpMenu_Click", form, EventArgs.Empty);
				GlobalCaller.g_config.HelpFileName = "missing.chm";
				ViewFormTests.Call(form, "helpMenu_Click", form, EventArgs.Empty);
				Console.WriteLine("help=" + string.Join("|", boxes.Texts.ToArray()));

				MenuItem languages = ViewFormTests.Field<MenuItem>(form, "LanguageMenuItem");
				ViewFormTests.Call(form, "LanguageMenuItem_Popup", languages, EventArgs.Empty);
				System.Text.StringBuilder list = new System.Text.StringBuilder();
				foreach (MenuItem item in languages.MenuItems)
					list.Append(item.Text).Append(item.Checked ? "*" : "").Append(' ');
				Console.WriteLine("languages=" + list);
				foreach (MenuItem item in languages.MenuItems)
					if (item.Text == "de-DE")
						item.PerformClick();
				string lang = "";
				GlobalCaller.g_apiCaller.getServiceLanguage(ref lang);
				Console.WriteLine("switched=" + ViewFormTests.Field<MenuItem>(form, "menuItem1").Text + " service=" + lang);

				ViewFormTests.Call(form, "menuItem10_Click", form, EventArgs.Empty);
				Console.WriteLine("agent=" + Service.WaitFor(delegate { return Agents().Count == 1; }, 10));
				// A second agent says that one is already running; its message box is closed here.
				ViewFormTests.Call(form, "menuItem10_Click", form, EventArgs.Empty);
				Console.WriteLine("second=" + Service.WaitFor(delegate { return Agents().Count == 2; }, 10));
				Service.WaitFor(delegate { return false; }, 3);
				Process.GetProcessById(Agents()[1]).Kill();
				File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("DSSTUB_STATE"), "event-DS_Express_Notification_Event.set"), "");
				Console.WriteLine("agentClosed=" + Service.WaitFor(delegate { return Agents().Count == 0; }, 20));
			}
			ViewFormTests.Call(form, "exitMenuItem_Click", form, EventArgs.Empty);
			Console.WriteLine("exit=" + form.IsDisposed);
		}

		[Fact]
		public void LicenceAboutHelpLanguagesAgentExitTest()
		{
			string german = Path.Combine(Child.Bin, "Languages", "Client Backup and Recovery_de-DE.txt");
			string link = Path.Combine(Child.Bin, "Link");
			using (Service service = new Service())
			{
				File.WriteAllText(german, "ActionMenu=&Aktion\n");
				File.WriteAllText(link, "product.example\n");
				try
				{
					string output = ViewFormTests.Run(service, "LicenceAboutHelpLanguagesAgentExit", false, typeof(LicenceTests));
					Assert.Contains("registered=False", output);
					Assert.Contains("licence=The key code is not valid.|The key code is not valid.|No licence is installed.|The key code is not valid.\n", output);
					Assert.Contains("about=About Client Backup and Recovery|Client Backup and Recovery\nVersion 1.0 (build 100)|Storage client library version 6.0.3|"
						+ "For product information, visit the product web site.", output);
					Assert.Contains("help=", output);
					Assert.Contains("missing.chm", output);
					Assert.Contains("de-DE ", output);
					Assert.Contains("en-US* ", output);
					Assert.Contains("switched=&Aktion service=de-DE", output);
					Assert.Contains("agent=True\nsecond=True\nagentClosed=True", output);
					Assert.Contains("exit=True", output);
				}
				finally
				{
					File.Delete(german);
					File.Delete(link);
				}
			}
		}
	}
}
