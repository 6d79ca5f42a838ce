namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// The file format of a report: Html is made from the Xml by an XSLT.
    /// </summary>
    public enum ReportFormat
    {
        Html,
        Xml
    }
}
