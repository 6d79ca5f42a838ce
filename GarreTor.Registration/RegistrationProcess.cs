/*
 * Runs one registration request for the state chosen in a RegistrationDataViewModel: installing a
 * license from a file, fetching one from the server with a key, or unregistering. On the file and
 * key paths, license text obtained through IRegistrationDataProvider is decoded from Base64 into a
 * 56-byte product key block and tested with GarreTorKey. On success that block is stored through
 * the provider as a hex string, GarreTorKey is reloaded and a notice is sent to the server. Each
 * step reports a percentage and a message through ProgressChanged, and results travel as a Tuple
 * of a RegistrationResult and a message string.
 */
using System;
using System.Text;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.Registration;
using GarreTor.Interfaces;
using System.Diagnostics;
using GarreTor.Utilities;

namespace GarreTor.Registration
{
    internal class RegistrationProcess
    {
        private readonly IRegistrationDataProvider _provider;
        private readonly RegistrationDataViewModel _model;

        public event Action<int, string> ProgressChanged;

        /// <summary>
        /// Null unless the model is in the matching state, so at most one of LicenseFile and
        /// LicenseKey is non-null.
        /// </summary>
        public string LicenseFile
        {
            get { return _model != null && _model.State == RegistrationActionState.UseLicenseFile ? _model.LicenseFileName : null; }
        }

        public string LicenseKey
        {
            get { return _model != null && _model.State == RegistrationActionState.UseLicenseKey ? _model.LicenseKey : null; }
        }

        public string ConfirmationCode { get; private set; }

        public string LicenseData { get; private set; }

        /// <summary>
        /// Set by ValidateLicenseData before the validity test, so it holds the decoded block even
        /// when that test fails.
        /// </summary>
        public byte[] ProductKeyData { get; private set; }

        /// <summary>
        /// Translates the validity test result; any LicenseError not listed throws instead of
        /// returning a result.
        /// </summary>
        private RegistrationResult ConvertToRegistrationResult(GarreTorKey.LicenseError res)
        {
            switch (res)
            {
                case GarreTorKey.LicenseError.NoError:
                    return RegistrationResult.DataParsedSuccess;
                case GarreTorKey.LicenseError.SampleLicense:
                    return RegistrationResult.KeyIsSample;
                case GarreTorKey.LicenseError.Expired:
                    return RegistrationResult.KeyExpired;
                case GarreTorKey.LicenseError.StringNotValid:
                    return RegistrationResult.ServerErrorMaximumReplacementsUsed;
                case GarreTorKey.LicenseError.FailedMD5:
                    return RegistrationResult.KeyChecksumFail;
                default:
                    throw new ApplicationException("Unrecognized LicenseError: " + res.ToString());
            }
        }

        /// <summary>
        /// Expects the Base64 text to decode to at least 76 bytes. Bytes 0–35 are kept as they are,
        /// and bytes 36–75 are 40 hex characters turned into 20 bytes, giving 36 + 20 = 56. For
        /// example, the pair '1','F' becomes 1*16 + 15 = 31. A 104-character Base64 string decodes
        /// to at most 78 bytes, so anything past byte 75 is ignored. Shorter input makes Array.Copy
        /// throw, which ValidateLicenseData turns into GeneralFailure.
        /// </summary>
        private byte[] DecryptLicenseData(string licenseData)
        {
            var pdRaw = Convert.FromBase64String(licenseData);
            var hashRaw = new byte[40];
            Array.Copy(pdRaw, 36, hashRaw, 0, 40); //get hash portion of pdRaw, starting at 36th byte (start of hash, after pd)

            var hashRawArray = new byte[20];
            for (var i = 0; i < 20; i++)
            {
                var upper = HexValue(hashRaw[i * 2]) * 16;
                var lower = HexValue(hashRaw[i * 2 + 1]);
                hashRawArray[i] = Convert.ToByte(upper + lower);
            }

            var decrypted = new byte[56]; //56 is total length of product data array including hash
            Array.Copy(pdRaw, 0, decrypted, 0, 36);
            Array.Copy(hashRawArray, 0, decrypted, 36, 20);

            return decrypted;
        }

        /// <summary>
        /// Maps one ASCII hex character to its value: '0'–'9' give 0–9, and 'A'–'F' and 'a'–'f'
        /// give 10–15 (e.g. 'c' is 99 - 87 = 12). Any other byte is returned as its own numeric
        /// value.
        /// </summary>
        private int HexValue(byte hex)
        {
            //if its number
            if (hex >= 48 && hex <= 57)
                return Convert.ToInt32(hex) - 48;
            //if its uppercase letter
            else if (hex >= 65 && hex <= 70)
                return Convert.ToInt32(hex) - 55;
            //if its lowercase letter
            else if (hex >= 97 && hex <= 102)
                return Convert.ToInt32(hex) - 87;
            return Convert.ToInt32(hex);
        }

        /// <summary>
        /// A response starting with "error:" in any case carries a numeric code after the colon,
        /// e.g. "ERROR:3" gives 3 and ServerErrorLicenseExpired; codes outside 1 to 7 map to
        /// GeneralFailure. Any other response is treated as license data and reported as
        /// DataParsedSuccess.
        /// </summary>
        private RegistrationResult ParseServerResponse(string response)
        {
            if ("error:" == response.ToLower().Substring(0, 6))
            {
                //yes, there was an error at the server. let's see what error code we received...                        
                var errorCode = Convert.ToInt32(response.Substring(6));
                switch (errorCode)
                {
                    case 1:
                        return RegistrationResult.ServerErrorLicenseNotFound;
                    case 2:
                        return RegistrationResult.ServerErrorGivenLicenseInvalid;
                    case 3:
                        return RegistrationResult.ServerErrorLicenseExpired;
                    case 4:
                        return RegistrationResult.ServerErrorReplacementCodeMissing;
                    case 5:
                        return RegistrationResult.ServerErrorReplacementLicenseInvalid;
                    case 6:
                        return RegistrationResult.ServerErrorMaximumReplacementsUsed;
                    case 7:
                        return RegistrationResult.ServerErrorLicenseNotEligible;
                    default:
                        return RegistrationResult.GeneralFailure;
                }
            }
            return RegistrationResult.DataParsedSuccess;
        }

        private void UpdateProgress(int percent, string message)
        {
            var handler = ProgressChanged;
            if (handler != null)
            {
                handler(percent, message);
            }
        }

        /// <summary>
        /// Progress runs 0, then 10 on the key path, then 50, 75 and 90 inside
        /// ValidateAndInstallLicense, and 95 after it returns. A provider failure while reading the
        /// file or contacting the server is returned unchanged, before any install step.
        /// </summary>
        public GarreTor.Interfaces.Tuple<RegistrationResult, string> Register()
        {
            UpdateProgress(0, "Registering...");

            if (_model.State == RegistrationActionState.UseLicenseFile)
            {
                var readLicenseResult = _provider.GetLicenseDataFromLicenseFile(_model.LicenseFileName);
                if (readLicenseResult.Value1 == RegistrationResult.DataParsedSuccess)
                {
                    var installResult = ValidateAndInstallLicense(readLicenseResult.Value2);
                    UpdateProgress(95, "Installing license...");
                    return installResult;
                }
                else
                {
                    return readLicenseResult;
                }
            }
            else if (_model.State == RegistrationActionState.UseLicenseKey)
            {
                // The currently installed key is passed along only when a license is on the
                // machine; otherwise null is passed.
                var oldKey = GarreTorKey.IsOnMachine ? GarreTorKey.LicenseKey : null;
                UpdateProgress(10, "Retrieving license from GarreTor server...");
                var getLicenseDataResult = _provider.GetLicenseDataFromServer(oldKey, _model.LicenseKey);
                if (getLicenseDataResult.Value1 == RegistrationResult.DataParsedSuccess)
                {
                    var serverResult = ParseServerResponse(getLicenseDataResult.Value2);
                    if (serverResult == RegistrationResult.DataParsedSuccess)
                    {
                        // On success the whole server response is the license data, and it must be
                        // exactly 104 characters long.
                        var installResult = ValidateAndInstallLicense(getLicenseDataResult.Value2);
                        UpdateProgress(95, "Installing license...");
                        return installResult;
                    }
                    else
                    {
                        // Server-side errors carry an empty message.
                        return new GarreTor.Interfaces.Tuple<RegistrationResult, string>(serverResult, string.Empty);
                    }
                }
                else
                {
                    return getLicenseDataResult;
                }
            }
            else if (_model.State == RegistrationActionState.Unregister)
            {
                // Unregistering skips validation and reports no progress beyond 0; the provider
                // does all the work.
                return _provider.ExecuteRegistrationAction("unregisterkey", string.Empty);
            }
            else
            { throw new ArgumentOutOfRangeException("model", string.Format("Invalid RegistrationActionState: [{0}]. Expected [{1}] or [{2}] or [{3}].",
        _model.State.ToString(), RegistrationActionState.UseLicenseKey, RegistrationActionState.UseLicenseFile, RegistrationActionState.Unregister)); }
        }

        public RegistrationProcess(IRegistrationDataProvider provider, RegistrationDataViewModel model)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            // Register reads State again when it runs and throws for any other value as well.
            if ((RegistrationActionState.UseLicenseFile != model.State)
                && (RegistrationActionState.UseLicenseKey != model.State)
                && (RegistrationActionState.Unregister != model.State))
            {
                throw new ArgumentOutOfRangeException("model", "Invalid RegistrationActionState: " + model.State.ToString());
            }
            _provider = provider;
            _model = model;
        }

        private GarreTor.Interfaces.Tuple<RegistrationResult, string> ValidateAndInstallLicense(string licenseData)
        {
            // Order matters: validation fills ProductKeyData, which is then hex-encoded and
            // stored. The registration notice is sent only after GarreTorKey.Refresh has loaded the
            // new key.
            UpdateProgress(50, "Verifying license key...");
            var validationResult = ValidateLicenseData(licenseData);
            if (validationResult.Value1 == RegistrationResult.DataParsedSuccess)
            {
                var pd = new StringBuilder();
                // Each of the 56 bytes becomes two uppercase hex digits, so 112 characters are
                // stored; e.g. byte 10 becomes "0A".
                for (var i = 0; i < ProductKeyData.Length; i++)
                {
                    pd.Append(ProductKeyData[i].ToString("X2"));
                }

                // Read before Refresh so the notice can report the replaced key alongside the
                // newly loaded one.
                var prevKey = GarreTorKey.PreviousLicenseKey;

                UpdateProgress(75, "Registering license key...");
                //save the validated pd to our persisted config file
                validationResult = _provider.ExecuteRegistrationAction("registerkey", pd.ToString());
                // Any result other than Success from the provider is returned as-is, without
                // refreshing the key or notifying the server.
                if (validationResult.Value1 == RegistrationResult.Success)
                {
                    UpdateProgress(90, "Confirming license key registration...");
                    GarreTorKey.Refresh();
                    try
                    {
                        _provider.SendRegistrationNoticeToServer(prevKey, GarreTorKey.LicenseKey);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Error while sending registration data to server: " + ex.Message);
                        //catch any exceptions that might be thrown here and throw them away as sending registration data to server is not required for the registration to succeed
                    }
                }
                return validationResult;
            }
            else
            {
                return validationResult;
            }
        }

        private GarreTor.Interfaces.Tuple<RegistrationResult, string> ValidateLicenseData(string licenseData)
        {
            // Only exactly 104 characters are accepted; e.g. 100 gives DataPacketTooShort and 108
            // gives DataPacketTooLong, both with an empty message.
            if (licenseData.Length != 104)
            {
                var res = (licenseData.Length < 104) ? RegistrationResult.DataPacketTooShort : RegistrationResult.DataPacketTooLong;
                return new GarreTor.Interfaces.Tuple<RegistrationResult, string>(res, string.Empty);
            }
            else
            {
                try
                {
                    var collatedData = DecryptLicenseData(licenseData);
                    ProductKeyData = collatedData;
                    var licErr = GarreTorKey.TestLicenseDataForValidity(ProductKeyData);
                    var registrationResult = ConvertToRegistrationResult(licErr);
                    return new GarreTor.Interfaces.Tuple<RegistrationResult, string>(registrationResult, string.Empty);
                }
                catch (Exception ex)
                {
                    // Decoding errors such as invalid Base64 or too few bytes become
                    // GeneralFailure carrying the exception message.
                    return new GarreTor.Interfaces.Tuple<RegistrationResult, string>(RegistrationResult.GeneralFailure, ex.Message);
                }
            }
        }
    }
}
