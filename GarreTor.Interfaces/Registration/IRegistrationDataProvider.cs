using GarreTor.Interfaces.Enumerations;

namespace GarreTor.Interfaces.Registration
{
    /// <summary>
    /// Gets licence data from the registration server or a licence file, and installs or removes
    /// the licence on this machine. Value2 of each result holds the data or the error's detail.
    /// </summary>
    public interface IRegistrationDataProvider
    {
        Tuple<RegistrationResult, string> GetLicenseDataFromServer(string oldLicenseKey, string newLicenseKey);
        Tuple<RegistrationResult, string> GetLicenseDataFromLicenseFile(string licenseFile);
        Tuple<RegistrationResult, string> ExecuteRegistrationAction(string command, string argument);
        void SendRegistrationNoticeToServer(string previousLicenseKey, string newLicenseKey);
    }
}
