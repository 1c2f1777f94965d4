using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using DemoUI;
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
			// Controls touched off their own thread throw, as they would under a debugger.
			System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = true;
			MethodInfo scenario = typeof(Child).Assembly.GetType(args[0]).GetMethod(args[1]);
			scenario.Invoke(null, null);
			return 0;
		}

		/// <summary>
		/// The ids of this process's children (or the given parent's) whose command line names
		/// the program: what the code under test started, and nothing else on the machine.
		/// </summary>
		public static List<int> Children(string program, int parentId = 0)
		{
			List<int> found = new List<int>();
			string parent = "PPid:\t" + (parentId == 0 ? Process.GetCurrentProcess().Id : parentId) + "\n";
			foreach (string dir in Directory.GetDirectories("/proc"))
			{
				try
				{
					if (File.ReadAllText(Path.Combine(dir, "status")).Contains(parent) && File.ReadAllText(Path.Combine(dir, "cmdline")).Contains(program))
						found.Add(int.Parse(Path.GetFileName(dir)));
				}
				catch (Exception)
				{
				}
			}
			return found;
		}

		/// <summary>
		/// Ends the child, and the programs it started, by their ids unless it has already ended
		/// within the given time.
		/// </summary>
		public static void End(Process process, int milliseconds)
		{
			if (!process.WaitForExit(milliseconds))
			{
				foreach (int id in Children("", process.Id))
				{
					try
					{
						Process.GetProcessById(id).Kill();
					}
					catch (Exception)
					{
					}
				}
				process.Kill();
			}
			process.WaitForExit();
		}

		/// <summary>
		/// Runs the scenario with a file of the given text laid in bin/ for it, removed afterwards.
		/// </summary>
		public static string RunWithFile(string file, string text, Type type, string scenario)
		{
			string path = Path.Combine(Bin, file);
			File.WriteAllText(path, text);
			try
			{
				return Run(type, scenario);
			}
			finally
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// Runs the scenario with the main window's first launch on or off; the programs' resource
		/// file is put back afterwards.
		/// </summary>
		public static string Run(Type type, string scenario, bool firstLaunch = false)
		{
			string resource = Path.Combine(Bin, "resource.xml");
			string saved = File.ReadAllText(resource);
			if (!firstLaunch)
				new LoadingConfig().clearFirstLaunch(Bin);
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "Tests.exe") + "\" " + type.FullName + " " + scenario);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			// A home of its own, so that Mono's file dialogs do not open a folder an earlier run
			// left in ~/.mono/mwf_config and has since removed (they then stop on a message box).
			string home = Path.Combine(Path.GetTempPath(), "dsstub-tests-home-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			info.EnvironmentVariables["HOME"] = home;
			try
			{
				using (Process process = Process.Start(info))
				{
					System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
					System.Threading.Tasks.Task<string> output = process.StandardOutput.ReadToEndAsync();
					End(process, 150000);
					Assert.True(process.ExitCode == 0, output.Result + error.Result);
					return output.Result;
				}
			}
			finally
			{
				File.WriteAllText(resource, saved);
				Directory.Delete(home, true);
			}
		}
	}
}
