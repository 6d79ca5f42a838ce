using System;
using System.Diagnostics;
using System.Linq;
using GarreTor.Framework.Configuration;
using GarreTor.Utilities.OutputWriters;

namespace GarreTor.ConsoleMain.Example
{
	/// <summary>
	/// The one example of GarreTor.ConsoleMain, in the place of the coverage console that would call
	/// it (that console is not part of this code): runs the program named on its command line, prints
	/// what the interpreters say of that program's exit code and of its own, and returns that code.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("Usage: GarreTor.ConsoleMain.Example.exe <program> [arguments...]");
				return -1;
			}
			int exitCode;
			string arguments = string.Join(" ", args.Skip(1).Select(a => "\"" + a.Replace("\"", "\\\"") + "\""));
			using (Process process = Process.Start(new ProcessStartInfo(args[0], arguments) { UseShellExecute = false }))
			{
				process.WaitForExit();
				exitCode = process.ExitCode;
			}
			var output = new ConsoleOutputWriter();
			ExitCodeInterpreterFactory.GetInterpreter(new CommandLine { CommandLineExe = args[0] }).InterpretAndPrintExitCode(exitCode, output);
			ExitCodeInterpreterFactory.GetGarreTorInterpreter().InterpretAndPrintExitCode(exitCode, output);
			return exitCode;
		}

		/// <summary>
		/// A coverage run of a command line's executable.
		/// </summary>
		private class CommandLine : ICoverageConfig
		{
			public string CommandLineExe { get; set; }
			public bool HasCommandLineExe { get { return !string.IsNullOrEmpty(CommandLineExe); } }
			public string CoverServiceName { get { return null; } }
			public bool HasCoverServiceName { get { return false; } }
			public bool IsServiceIIS { get { return false; } }
		}
	}
}
