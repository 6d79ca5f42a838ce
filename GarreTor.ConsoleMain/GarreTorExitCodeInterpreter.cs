/*
 * Reports the tool's own exit code as a single line, without interpreting its value.
 */
using System;
using GarreTor.Interfaces;

namespace GarreTor.ConsoleMain
{
	internal class GarreTorExitCodeInterpreter : IExitCodeInterpreter
	{
		#region IExitCodeInterpreter Members

		public void InterpretAndPrintExitCode(int exitCode, IOutputWriter writer)
		{
			writer.WriteLine("GarreTor.Console is returning exit code #{0}", exitCode);
		}

		#endregion
	}
}
