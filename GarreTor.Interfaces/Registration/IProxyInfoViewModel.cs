namespace GarreTor.Interfaces.Registration
{
    /// <summary>
    /// The proxy settings the registration requests go through.
    /// </summary>
    public interface IProxyInfoViewModel
    {
        bool UseProxyInfo { get; }
        bool UseIEProxy { get; }
        string ServerName { get; }
        string ServerPort { get; }
        string LoginName { get; }
        string LoginPassword { get; }
    }
}
