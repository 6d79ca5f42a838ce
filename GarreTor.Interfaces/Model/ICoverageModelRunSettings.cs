namespace GarreTor.Interfaces.Model
{
    /// <summary>
    /// The settings of one coverage run that its starters and script writers read.
    /// </summary>
    public interface ICoverageModelRunSettings
    {
        /// <summary>
        /// The coverage tool's executable.
        /// </summary>
        string GarreTorExe { get; }

        /// <summary>
        /// The coverage file the run writes.
        /// </summary>
        string CoverageXml { get; }
    }
}
