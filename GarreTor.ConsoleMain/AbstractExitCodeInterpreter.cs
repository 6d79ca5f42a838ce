/*
 * Base class for interpreters that report a covered program's exit code; it keeps the non-null
 * coverage settings and derives the covered executable's name for subclasses.
 */
using System;
using System.IO;
using GarreTor.Framework.Configuration;
using GarreTor.Interfaces;

namespace GarreTor.ConsoleMain
{
	internal abstract class AbstractExitCodeInterpreter : IExitCodeInterpreter
	{
		protected readonly ICoverageConfig _settings;

		public abstract void InterpretAndPrintExitCode(int exitCode, IOutputWriter writer);

		public AbstractExitCodeInterpreter(ICoverageConfig settings)
		{
			if (null == settings)
				throw new ArgumentNullException("settings");

			this._settings = settings;
		}

		protected string GetCoveredProcessName()
		{
			// Trims invalid path and file-name characters from both ends before taking the file
			// name; null when no exe is configured.
			return this._settings.HasCommandLineExe ? Path.GetFileName(this._settings.CommandLineExe.Trim(Path.GetInvalidPathChars()).Trim(Path.GetInvalidFileNameChars())) : null;
		}
	}
}
