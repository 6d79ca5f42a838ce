/*
 * Holds the user's registration choice, a license file name and a license key, and validates them
 * through IDataErrorInfo. Each field is checked only for the action that uses it: the file name
 * when State is UseLicenseFile and the key when State is UseLicenseKey. Values left over from
 * another action therefore never produce errors. The whole-object Error reports only whether an
 * action has been chosen.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using GarreTor.Utilities;

namespace GarreTor.Registration
{
    [XmlRoot("ProxyServerConnection", Namespace = "")]
    internal class RegistrationDataModel : IDataErrorInfo
    {
        /// <summary>
        /// The names the indexer answers for; any other property name returns null without running
        /// a check.
        /// </summary>
        private static readonly String[] ValidatedProperties = {
                                                                   "LicenseFileName", "LicenseKey", "State"
                                                               };

        public String LicenseFileName { get; set; }

        public String LicenseKey { get; set; }

        public RegistrationActionState State { get; set; }

        public RegistrationDataModel(RegistrationActionState initialState)
        {
            this.State = initialState;
        }

        #region IDataErrorInfo Members

        [XmlIgnore]
        string IDataErrorInfo.Error
        {
            get { return this.GetValidationError("State"); }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get { return this.GetValidationError(columnName); }
        }

        #endregion

        private string GetValidationError(String columnName)
        {
            if (Array.IndexOf(RegistrationDataModel.ValidatedProperties, columnName) < 0)
                return null;

            String toRet = null;

            switch (columnName)
            {
                case "LicenseFileName":
                    toRet = this.ValidateLicenseFilenameProperty();
                    break;
                case "LicenseKey":
                    toRet = this.ValidateLicenseKeyProperty();
                    break;
                case "State":
                    toRet = this.ValidateStateProperty();
                    break;
            }

            return toRet;
        }

        private string ValidateStateProperty()
        {
            if (this.State == RegistrationActionState.NoneSelected)
                return "A registration action must be selected.";
            return null;
        }

        private string ValidateLicenseFilenameProperty()
        {
            // The existence check reads the file system on every validation call, so a file
            // deleted after selection fails on the next check.
            if (this.State == RegistrationActionState.UseLicenseFile)
            {
                if (StringUtilities.IsStringMissing(this.LicenseFileName))
                    return "The license file filename is missing.";
                if (!File.Exists(this.LicenseFileName))
                    return "The license file does not exist.";
            }

            return null;
        }

        private string ValidateLicenseKeyProperty()
        {
            if (this.State == RegistrationActionState.UseLicenseKey)
            {
                if (StringUtilities.IsStringMissing(this.LicenseKey))
                    return "License key is missing.";
                // Example: "ABCD1234EFGH5678" passes all three checks, while "ABCD-1234-EFGH-5678"
                // is long enough but contains no run of 16 letters or digits and fails the
                // pattern.
                if (this.LicenseKey.Length < 16)
                    return "The license key must be exactly 16 characters long.";
                if (!Regex.IsMatch(this.LicenseKey, "[a-zA-Z0-9]{16}"))
                    return "The license key should only contain alphanumeric characters.";
            }

            return null;
        }
    }
}
