using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Runs a scenario in a child process started from bin/, as the programs are started, so that
	/// Application.StartupPath is the programs' folder. The scenario prints what it saw.
	/// </summary>
	public static class Child
	{
		public static string Bin { get { return Path.GetDirectoryName(typeof(Child).Assembly.Location); } }

		[STAThread]
		public static int Main(string[] args)
		{
			StreamWriter output = new StreamWriter(Console.OpenStandardOutput());
			output.AutoFlush = true;
			Console.SetOut(output);
			MethodInfo scenario = typeof(Child).Assembly.GetType(args[0]).GetMethod(args[1]);
			scenario.Invoke(null, null);
			return 0;
		}

		/// <summary>
		/// The ids of the running processes whose command line names the program, lowest first.
		/// </summary>
		public static System.Collections.Generic.List<int> Processes(string program)
		{
			System.Collections.Generic.List<int> found = new System.Collections.Generic.List<int>();
			foreach (string dir in Directory.GetDirectories("/proc"))
			{
				try
				{
					if (File.ReadAllText(Path.Combine(dir, "cmdline")).Contains(program))
						found.Add(int.Parse(Path.GetFileName(dir)));
				}
				catch (Exception)
				{
				}
			}
			found.Sort();
			return found;
		}

		public static string Run(Type type, string scenario)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "Tests.exe") + "\" " + type.FullName + " " + scenario);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process process = Process.Start(info))
			{
				string output = process.StandardOutput.ReadToEnd();
				string error = process.StandardError.ReadToEnd();
				Assert.True(process.WaitForExit(120000), "scenario timed out");
				Assert.True(process.ExitCode == 0, output + error);
				return output;
			}
		}
	}
}
