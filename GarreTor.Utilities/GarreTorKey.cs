using System;
using System.IO;
using System.Text;
using GarreTor.KeyCheck;

namespace GarreTor.Utilities
{
    /// <summary>
    /// The licence key stored on this machine. AdminBootstrapper writes the 56 bytes of licence
    /// data (36 bytes of product data followed by a 20-byte check value) to a machine-wide file;
    /// every program reads it from there and asks the key check whether it is genuine.
    /// </summary>
    public static class GarreTorKey
    {
        public enum LicenseError
        {
            None,
            NoError = None,
            SampleLicense,
            Expired,
            StringNotValid,
            FailedMD5,
            NotInstalled
        }

        private const int LicenseDataLength = 56;
        private const int KeyLength = 16;
        private static readonly DateTime TrialEpoch = new DateTime(2000, 1, 1);

        private static bool _loaded;
        private static byte[] _data;

        /// <summary>
        /// The machine-wide licence file; any user may read it, only an administrator write it.
        /// </summary>
        public static string LicenseFilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                    Path.Combine("Gallavel", Path.Combine("GarreTor", "license.key")));
            }
        }

        public static void RegisterLicense(byte[] productData)
        {
            FileUtilities.EnsureDirectoryExists(LicenseFilePath);
            File.WriteAllBytes(LicenseFilePath, productData);
            Refresh();
        }

        public static void UnregisterLicense()
        {
            if (File.Exists(LicenseFilePath))
            {
                File.Delete(LicenseFilePath);
            }
            Refresh();
        }

        /// <summary>
        /// Reads the stored key again.
        /// </summary>
        public static void Refresh()
        {
            _data = File.Exists(LicenseFilePath) ? File.ReadAllBytes(LicenseFilePath) : null;
            _loaded = true;
        }

        private static byte[] Data
        {
            get
            {
                if (!_loaded)
                {
                    Refresh();
                }
                return _data;
            }
        }

        public static bool IsOnMachine
        {
            get { return Data != null; }
        }

        public static bool IsValid
        {
            get { return CheckLicenseForErrors() == LicenseError.None; }
        }

        public static LicenseError CheckLicenseForErrors()
        {
            return IsOnMachine ? TestLicenseDataForValidity(Data) : LicenseError.NotInstalled;
        }

        /// <summary>
        /// Checks 56 bytes of licence data: their length and the key check's verdict. Never throws.
        /// </summary>
        public static LicenseError TestLicenseDataForValidity(byte[] productData)
        {
            if (productData == null || productData.Length != LicenseDataLength)
            {
                return LicenseError.StringNotValid;
            }
            return KeyCheck.KeyCheck.IsGenuine(productData) ? LicenseError.None : LicenseError.FailedMD5;
        }

        public static string TextForLicenseError(LicenseError error)
        {
            switch (error)
            {
                case LicenseError.None:
                    return "The license key is valid.";
                case LicenseError.SampleLicense:
                    return "The installed license key is a sample key. Please register a purchased license key.";
                case LicenseError.Expired:
                    return "The installed license key has expired. Please register a new license key.";
                case LicenseError.StringNotValid:
                    return "The installed license key is not in a valid format. Please register your license key again.";
                case LicenseError.FailedMD5:
                    return "The installed license key failed its validity check. Please register your license key again.";
                default:
                    return "No license key is installed. Please register GarreTor with GarreTor.Registration.";
            }
        }

        // Product data layout: key text (16 ASCII characters), edition, major version, minor
        // version, trial flag, trial expiry (days since 2000-01-01, 2 bytes), customer number
        // (4 bytes), console licences (2 bytes). Read only from a genuine key.
        private static byte[] ValidData
        {
            get { return IsValid ? Data : null; }
        }

        public static string LicenseKey
        {
            get { return ValidData == null ? string.Empty : Encoding.ASCII.GetString(ValidData, 0, KeyLength); }
        }

        /// <summary>
        /// The key loaded now, which a key about to be registered replaces.
        /// </summary>
        public static string PreviousLicenseKey
        {
            get { return LicenseKey; }
        }

        public static string GetEditionStr()
        {
            if (ValidData == null)
            {
                return string.Empty;
            }
            return ValidData[16] == 0 ? "Classic" : "Complete";
        }

        public static int ForMajorVersion
        {
            get { return ValidData == null ? 0 : ValidData[17]; }
        }

        public static int ForMinorVersion
        {
            get { return ValidData == null ? 0 : ValidData[18]; }
        }

        public static bool ForCurrentGarreTorVersion
        {
            get { return ValidData != null && ForMajorVersion == UtilityFunctions.ProductVersion.Major; }
        }

        public static bool IsTrial
        {
            get { return ValidData != null && ValidData[19] != 0; }
        }

        public static int DaysLeftInTrial
        {
            get
            {
                if (!IsTrial)
                {
                    return 0;
                }
                DateTime expiry = TrialEpoch.AddDays(BitConverter.ToUInt16(ValidData, 20));
                return Math.Max(0, (int)Math.Ceiling((expiry - DateTime.Today).TotalDays));
            }
        }

        public static bool HasTrialExpired()
        {
            return IsTrial && DaysLeftInTrial == 0;
        }

        public static int CustomerNumber
        {
            get { return ValidData == null ? 0 : BitConverter.ToInt32(ValidData, 22); }
        }

        public static string ConsoleLicenseInformation
        {
            get
            {
                return ValidData == null
                    ? "No console licenses."
                    : string.Format("Console licenses: {0}", BitConverter.ToUInt16(ValidData, 26));
            }
        }
    }
}
