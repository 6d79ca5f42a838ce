/*
 * Prints an NUnit run's exit code under the executable's name, then explains it: zero adds
 * nothing, a positive value is read as the count of failed tests, and four negative codes map to
 * fixed messages.
 */
using GarreTor.Framework.Configuration;
using GarreTor.Interfaces;

namespace GarreTor.ConsoleMain
{
	internal class NUnitExitCodeInterpreter : AbstractExitCodeInterpreter
	{
		/// <summary>
		/// Negative codes with a known meaning; a negative value outside this set prints only the
		/// first line.
		/// </summary>
		const int INVALID_ARG = -1;
		const int FILE_NOT_FOUND = -2;
		const int FIXTURE_NOT_FOUND = -3;
		const int UNEXPECTED_ERROR = -100;

		public NUnitExitCodeInterpreter(ICoverageConfig settings) : base(settings)
		{ }
		#region IExitCodeInterpreter Members

		public override void InterpretAndPrintExitCode(int exitCode, IOutputWriter writer)
		{
			writer.WriteLine("{0} is returning exit code #{1}", this.GetCoveredProcessName(), exitCode);
			if (exitCode == 0)
				return;
		
			if (exitCode > 0)
			{
				// For example, exit code 3 prints "3 tests failed."
				writer.WriteLine("{0} tests failed. Check the NUnit test log for more details.", exitCode);
				return;
			}
			if (exitCode == NUnitExitCodeInterpreter.INVALID_ARG)
			{
				writer.WriteLine("NUnit encountered an invalid argument.");
				return;
			}
			if (exitCode == NUnitExitCodeInterpreter.FILE_NOT_FOUND)
			{
				writer.WriteLine("NUnit wasn't able to find one of the test assemblies.");
				return;
			}
			if (exitCode == NUnitExitCodeInterpreter.FIXTURE_NOT_FOUND)
			{
				writer.WriteLine("NUnit wasn't able to find the specified fixture.");
				return;
			}
			if (exitCode == NUnitExitCodeInterpreter.UNEXPECTED_ERROR)
			{
				writer.WriteLine("NUnit encountered an unexpected error. Check the console output and the error log for more details.");
				return;
			}
		}

		#endregion
	}
}
