/*
 * Picks the exit-code interpreter: a fixed one for the tool's own code, and for the covered
 * program one matched to the application kind detected from the coverage settings.
 */
using GarreTor.Framework.Configuration;
using GarreTor.Interfaces;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Framework;

namespace GarreTor.ConsoleMain
{
	internal static class ExitCodeInterpreterFactory
	{
		public static IExitCodeInterpreter GetGarreTorInterpreter ()
		{
			return new GarreTorExitCodeInterpreter();
		}
		public static IExitCodeInterpreter GetInterpreter (ICoverageConfig settings)
		{
			switch (RunSettingsFactory.DetermineCoveredApplication(settings))
			{
				case KnownApplications.MSTest:
					return new MSTestExitCodeInterpreter(settings);
				case KnownApplications.NUnit:
					return new NUnitExitCodeInterpreter(settings);
				// Unrecognised kinds fall back to the default interpreter.
				case KnownApplications.StandaloneApplication:
				default:
					return new DefaultExitCodeInterpreter(settings);
			}
		}
	}
}
