namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// The kind of program that is covered: a known test runner or any other application.
    /// </summary>
    public enum KnownApplications
    {
        StandaloneApplication,
        MSTest,
        NUnit
    }
}
