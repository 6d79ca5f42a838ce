/*
 * Prints the exit code of a standalone covered program, naming it by executable file name, else by
 * service, else by a fallback phrase, so the printed line always has a subject.
 */
using GarreTor.Framework.Configuration;
using GarreTor.Interfaces;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Framework;

namespace GarreTor.ConsoleMain
{
	internal class DefaultExitCodeInterpreter : AbstractExitCodeInterpreter
	{
		public DefaultExitCodeInterpreter(ICoverageConfig settings) : base(settings)
		{ }

		/// <summary>
		/// The IIS case takes precedence over a configured service name; null when neither applies.
		/// </summary>
		private string GetCoveredServiceName()
		{
			if (this._settings.HasCoverServiceName && !this._settings.IsServiceIIS)
				return "Service '" + this._settings.CoverServiceName + "'";

			return this._settings.IsServiceIIS ? "The IIS Worker Process" : null;
		}

		#region IExitCodeInterpreter Members

		public override void InterpretAndPrintExitCode(int exitCode, IOutputWriter writer)
		{
			string subject = this.GetCoveredProcessName();
			if (string.IsNullOrEmpty(subject))
				subject = this.GetCoveredServiceName();
			if (string.IsNullOrEmpty(subject))
				subject = "Unable to determine what";
			writer.WriteLine("{0} is returning exit code #{1}", subject, exitCode);
		}

		#endregion
	}
}
