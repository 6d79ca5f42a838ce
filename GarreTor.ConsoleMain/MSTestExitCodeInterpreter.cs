/*
 * Prints an MSTest run's exit code under the executable's name and, for code 1 only, adds a line
 * listing possible causes.
 */
using GarreTor.Framework.Configuration;
using GarreTor.Interfaces;

namespace GarreTor.ConsoleMain
{
	internal class MSTestExitCodeInterpreter : AbstractExitCodeInterpreter
	{
		/// <summary>
		/// The only code given an explanation; any other value, including zero, prints just the
		/// first line.
		/// </summary>
		private const int SOMETHING_BAD_HAPPENED = 1;

		public MSTestExitCodeInterpreter(ICoverageConfig settings) : base(settings)
		{ }

		#region IExitCodeInterpreter Members

		public override void InterpretAndPrintExitCode(int exitCode, IOutputWriter writer)
		{
			writer.WriteLine("{0} is returning exit code #{1}", this.GetCoveredProcessName(), exitCode);
			if (exitCode == MSTestExitCodeInterpreter.SOMETHING_BAD_HAPPENED)
				writer.WriteLine("Either there was an invalid command line, or some tests failed, or MSTest encountered an unexprected exception.");
		}

		#endregion
	}
}
