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
