namespace GarreTor.Reporting
{
    /// <summary>
    /// The exit codes of GarreTor.Reporting.
    /// </summary>
    public enum ReportingExitCodes
    {
        OK = 0,
        BadLicense = 1,
        Exception = 2,
        FailedMinimumCoverage = 3
    }
}
