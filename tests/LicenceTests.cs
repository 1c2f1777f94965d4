/*
 * Each public static method here is a scenario that a Fact runs in a child process through
 * Child.Run or Child.RunWithFile, always inside a using Service block. A scenario starts the main
 * window with Ui.Start, calls a menu handler, prints key=value lines to standard output and closes
 * the form. The Fact then checks those lines with Assert.Contains or Assert.Matches. Message boxes
 * shown during a scenario are answered by a MessageBoxes scope; the expected output shows their
 * texts printed as boxes=, joined with '|' in the order they appeared.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using DemoUI;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The License, Help and Languages menus and the Agent item of the main window.
	/// </summary>
	public class LicenceTests
	{
		/// <summary>
		/// The child gets DSSTUB_STATE from the test process's environment, because Child.Run only
		/// adds MONO_IOMAP and HOME to it.
		/// </summary>
		private static string State { get { return Environment.GetEnvironmentVariable("DSSTUB_STATE"); } }

		public static void AddsLicence()
		{
			ViewForm form = Ui.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.OK))
			{
				// These dialog steps are set up before the menu click that shows the dialog. They
				// end by closing the dialog, and the boxes line is written only after the click
				// returns.
				Ui.OnForm<License>(delegate(License dialog)
				{
					Ui.Field<TextBox>(dialog, "keyCodeText").Text = "ABCD-EFGH-1234";
					Ui.Click(dialog, "OKButton_Click");
					Console.WriteLine("registered=" + dialog.IsRegistrator + " open=" + dialog.Visible);
					dialog.Close();
				});
				Ui.Click(form, "addLicenseMenuItem_Click");
				Console.WriteLine("boxes=" + boxes);
			}
			form.Close();
		}

		[Fact]
		public void AddLicenceIsRefused()
		{
			using (Service service = new Service())
				Assert.Contains("registered=False open=True\nboxes=The key code is not valid.\n", Child.Run(typeof(LicenceTests), "AddsLicence"));
		}

		public static void ActivatesOffline()
		{
			ViewForm form = Ui.Start();
			using (MessageBoxes boxes = new MessageBoxes(DialogResult.OK))
			{
				Ui.OnForm<OfflineActivation>(delegate(OfflineActivation dialog)
				{
					Ui.Click(dialog, "exportButton_Click");
					// The file is written before the open dialog is answered, so the path handed
					// to it names an existing file.
					string activation = Path.Combine(State, "activation.dat");
					File.WriteAllText(activation, "activation");
					Ui.AnswerFileDialog(Ui.Field<OpenFileDialog>(dialog, "openFileDialog"), activation);
					Ui.Click(dialog, "ImportButton_Click");
					Console.WriteLine("open=" + dialog.Visible);
					dialog.Close();
				});
				Ui.Click(form, "activationMenuItem_Click");
				Console.WriteLine("boxes=" + boxes);
			}
			form.Close();
		}

		[Fact]
		public void OfflineActivationExportAndImportAreRefused()
		{
			using (Service service = new Service())
				Assert.Contains("open=True\nboxes=No licence is installed.|The key code is not valid.\n", Child.Run(typeof(LicenceTests), "ActivatesOffline"));
		}

		public static void ShowsAbout()
		{
			ViewForm form = Ui.Start();
			Ui.OnForm<AboutBox>(delegate(AboutBox dialog)
			{
				Console.WriteLine("about=" + dialog.Text + "|" + Ui.Text(dialog, "aboutProductName") + "|" + Ui.Text(dialog, "label2") + "|" + Ui.Text(dialog, "linkLabel"));
				dialog.Close();
			});
			Ui.Click(form, "aboutMenuItem_Click");
			form.Close();
		}

		[Fact]
		public void AboutShowsTheProductAndLibraryVersions()
		{
			using (Service service = new Service())
			{
				Assert.Contains("about=About Client Backup and Recovery|Client Backup and Recovery\nVersion 1.0 (build 100)|Storage client library version 6.0.3|"
					+ "For product information, visit the product web site.\n", Child.RunWithFile("Link", "product.example\n", typeof(LicenceTests), "ShowsAbout"));
			}
		}

		public static void OpensHelp()
		{
			ViewForm form = Ui.Start();
			// Its result is dropped here; after the click the same call is polled until it returns
			// something other than an empty string.
			Ui.Opened();
			Ui.Click(form, "helpMenu_Click");
			Service.WaitFor(delegate { return Ui.Opened() != ""; }, 10);
			Console.WriteLine("opened=" + Ui.Opened().Trim());
			form.Close();
		}

		[Fact]
		public void HelpOpensTheHelpFile()
		{
			using (Service service = new Service())
				Assert.Contains("opened=" + Path.Combine(Child.Bin, "WELROREL.chm") + "\n", Child.Run(typeof(LicenceTests), "OpensHelp"));
		}

		public static void SwitchesLanguage()
		{
			ViewForm form = Ui.Start();
			MenuItem languages = Ui.Field<MenuItem>(form, "LanguageMenuItem");
			// The Popup handler is called directly so that the menu lists its items; a '*' follows
			// the checked one.
			Ui.Call(form, "LanguageMenuItem_Popup", languages, EventArgs.Empty);
			System.Text.StringBuilder list = new System.Text.StringBuilder();
			foreach (MenuItem item in languages.MenuItems)
				list.Append(item.Text).Append(item.Checked ? "*" : "").Append(' ');
			Console.WriteLine("languages=" + list);
			foreach (MenuItem item in languages.MenuItems)
				if (item.Text == "de-DE")
					item.PerformClick();
			string lang = "";
			GlobalCaller.g_apiCaller.getServiceLanguage(ref lang);
			Console.WriteLine("switched=" + Ui.Field<MenuItem>(form, "menuItem1").Text + " service=" + lang);
			form.Close();
		}

		[Fact]
		public void LanguagesMenuSwitchesTheLanguage()
		{
			using (Service service = new Service())
			{
				string output = Child.RunWithFile(Path.Combine("Languages", "Client Backup and Recovery_de-DE.txt"), "ActionMenu=&Aktion\n", typeof(LicenceTests), "SwitchesLanguage");
				// RunWithFile lays a German table with one key in bin/Languages. The pattern
				// accepts either order of items, with en-US checked before the click; afterwards
				// menuItem1 shows the German value and the service reports de-DE.
				Assert.Matches("languages=(de-DE en-US\\* |en-US\\* de-DE )\nswitched=&Aktion service=de-DE", output);
			}
		}

		public static void StartsAgent()
		{
			ViewForm form = Ui.Start();
			Ui.Click(form, "menuItem10_Click");
			Console.WriteLine("agent=" + Service.WaitFor(delegate { return Child.Children("ExpressNotify.exe").Count == 1; }, 10));
			foreach (int id in Child.Children("ExpressNotify.exe"))
			{
				// The agent closes when its named event is set, as another program asks it to.
				Service.WaitFor(delegate { return File.Exists(Path.Combine(State, "event-DS_Express_Notification_Event.lock")); }, 20);
				Service.Pause(2);
				File.WriteAllText(Path.Combine(State, "event-DS_Express_Notification_Event.set"), "");
				Process agent = Process.GetProcessById(id);
				Console.WriteLine("agentClosed=" + agent.WaitForExit(20000));
				Child.End(agent, 0);
			}
			form.Close();
		}

		[Fact]
		public void AgentMenuStartsTheTrayAgent()
		{
			using (Service service = new Service())
				Assert.Contains("agent=True\nagentClosed=True", Child.Run(typeof(LicenceTests), "StartsAgent"));
		}
	}
}
