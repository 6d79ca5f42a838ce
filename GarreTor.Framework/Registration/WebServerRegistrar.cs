/*
 * Carries out the program's registration steps: it fetches licence text from the server or a file,
 * runs the bootstrapper beside the program with elevation, and sends change notices. Each public
 * method except the notice turns its outcome into a RegistrationResult paired with a text. That
 * text is the licence data on success, and a message, status code or path otherwise. Server calls
 * share Send, which builds the query and applies the proxy from the view model passed to the
 * constructor.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.Registration;

namespace GarreTor.Framework.Registration
{
    using GarreTor.Interfaces;

    /// <summary>
    /// Gets licence data from the registration server (through the proxy settings) or from a
    /// licence file, and has AdminBootstrapper beside the program install or remove the licence.
    /// The server's address is the RegistrationServer setting of the program's .config.
    /// </summary>
    public class WebServerRegistrar : IRegistrationDataProvider
    {
        private const string BootstrapperFile = "AdminBootstrapper.exe";

        /// <summary>
        /// May be null, in which case requests go out without a proxy.
        /// </summary>
        private readonly IProxyInfoViewModel _proxy;

        public WebServerRegistrar(IProxyInfoViewModel proxy)
        {
            _proxy = proxy;
        }

        public Tuple<RegistrationResult, string> GetLicenseDataFromServer(string oldLicenseKey, string newLicenseKey)
        {
            // Checked before any network use; the old key may be empty, but no request is sent
            // without a new key.
            if (string.IsNullOrEmpty(newLicenseKey))
            {
                return Result(RegistrationResult.NoLicenseKeyProvided, string.Empty);
            }
            try
            {
                return Result(RegistrationResult.DataParsedSuccess, Send("register", oldLicenseKey, newLicenseKey));
            }
            catch (UriFormatException ex)
            {
                // Raised by a malformed RegistrationServer setting, or by CreateProxy for a port
                // that is not a number.
                return Result(RegistrationResult.InvalidURI, ex.Message);
            }
            catch (WebException ex)
            {
                // The server answered with an error status, so its code is returned as text (404
                // gives "404") and the response is disposed.
                using (var response = ex.Response as HttpWebResponse)
                {
                    if (response != null)
                    {
                        return Result(RegistrationResult.UnexpectedStatusCode, ((int)response.StatusCode).ToString());
                    }
                }
                // These statuses mean the server was never reached, so they are reported as no
                // internet access rather than as an unknown error.
                if (ex.Status == WebExceptionStatus.ConnectFailure || ex.Status == WebExceptionStatus.NameResolutionFailure
                    || ex.Status == WebExceptionStatus.ProxyNameResolutionFailure || ex.Status == WebExceptionStatus.Timeout)
                {
                    return Result(RegistrationResult.NoInternetAccess, ex.Message);
                }
                return Result(RegistrationResult.UnknownError, ex.Message);
            }
            catch (Exception ex)
            {
                // Anything else ends as UnknownError with its message, such as a missing
                // RegistrationServer setting, since new Uri(null) throws ArgumentNullException.
                return Result(RegistrationResult.UnknownError, ex.Message);
            }
        }

        public Tuple<RegistrationResult, string> GetLicenseDataFromLicenseFile(string licenseFile)
        {
            // A null or empty path also counts as missing, because File.Exists returns false for
            // it.
            if (!File.Exists(licenseFile))
            {
                return Result(RegistrationResult.LicenseFileMissing, string.Empty);
            }
            try
            {
                // The whole file is the licence data, trimmed of surrounding whitespace and line
                // breaks.
                return Result(RegistrationResult.DataParsedSuccess, File.ReadAllText(licenseFile).Trim());
            }
            catch (Exception ex)
            {
                return Result(RegistrationResult.LicenseFileUnreadable, ex.Message);
            }
        }

        /// <summary>
        /// Runs AdminBootstrapper with the command and waits for it; only its exit code counts.
        /// </summary>
        public Tuple<RegistrationResult, string> ExecuteRegistrationAction(string command, string argument)
        {
            // The bootstrapper must sit in the program's base directory; when it is absent, the
            // path looked for is returned as the text.
            string bootstrapper = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, BootstrapperFile);
            if (!File.Exists(bootstrapper))
            {
                return Result(RegistrationResult.CouldNotFindBootstrapper, bootstrapper);
            }
            try
            {
                // Command and argument are joined by a space and trimmed, so a null argument gives
                // just the command.
                var startInfo = new ProcessStartInfo(bootstrapper, (command + " " + argument).Trim());
                startInfo.UseShellExecute = true;
                // The runas verb asks for elevation, and it only takes effect with UseShellExecute
                // set.
                startInfo.Verb = "runas";
                using (var process = Process.Start(startInfo))
                {
                    // Blocks until the bootstrapper ends, so the caller waits for the whole action
                    // to finish.
                    process.WaitForExit();
                    return process.ExitCode == 0
                        ? Result(RegistrationResult.Success, string.Empty)
                        : Result(RegistrationResult.RegistrationError, process.ExitCode.ToString());
                }
            }
            catch (Exception ex)
            {
                // Covers a start that fails or is refused; the exception message takes the place
                // of an exit code.
                return Result(RegistrationResult.RegistrationError, ex.Message);
            }
        }

        /// <summary>
        /// Tells the server that the new key replaced the previous one on this machine.
        /// </summary>
        public void SendRegistrationNoticeToServer(string previousLicenseKey, string newLicenseKey)
        {
            // Unlike the Get methods, nothing is caught here, so errors reach the caller; the
            // server's reply is read and dropped.
            Send("notice", previousLicenseKey, newLicenseKey);
        }

        private string Send(string action, string oldLicenseKey, string newLicenseKey)
        {
            // Keys are escaped and null becomes empty; the new key goes in the key parameter and
            // the old one in oldkey.
            string query = string.Format("{0}?key={1}&oldkey={2}", action,
                                         Uri.EscapeDataString(newLicenseKey ?? string.Empty), Uri.EscapeDataString(oldLicenseKey ?? string.Empty));
            // The query is resolved relative to the configured base address, so a base path
            // without a trailing slash loses its last segment before the action is added.
            var request = WebRequest.Create(new Uri(new Uri(ConfigurationManager.AppSettings["RegistrationServer"]), query));
            // A null proxy sends the request directly.
            request.Proxy = CreateProxy();
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        private IWebProxy CreateProxy()
        {
            // No view model, or proxy use switched off, means a direct connection.
            if (_proxy == null || !_proxy.UseProxyInfo)
            {
                return null;
            }
            IWebProxy proxy;
            if (_proxy.UseIEProxy)
            {
                // The system proxy settings are used as they stand.
                proxy = WebRequest.GetSystemWebProxy();
            }
            else
            {
                int port;
                if (!int.TryParse(_proxy.ServerPort, out port))
                {
                    // Thrown as UriFormatException so that GetLicenseDataFromServer reports it as
                    // InvalidURI.
                    throw new UriFormatException("The proxy port is not a number: " + _proxy.ServerPort);
                }
                proxy = new WebProxy(_proxy.ServerName, port);
            }
            // Credentials from the login fields are set on both kinds of proxy, even when the
            // fields are empty.
            proxy.Credentials = new NetworkCredential(_proxy.LoginName, _proxy.LoginPassword);
            return proxy;
        }

        private static Tuple<RegistrationResult, string> Result(RegistrationResult result, string text)
        {
            return new Tuple<RegistrationResult, string>(result, text);
        }
    }
}
