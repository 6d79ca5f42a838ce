/*
 * Exposes a RegistrationDataModel to the registration window, passing property reads and writes
 * through and raising change notices on real changes. IsValid is decided per action: no selection
 * is invalid, and keeping the existing license or unregistering needs no input. The key and file
 * actions are valid only when that field's error is null. For the license file the model's checks
 * run first, and then the file's trimmed contents must be exactly 104 characters long.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using GarreTor.Utilities;

namespace GarreTor.Registration
{
    internal class RegistrationDataViewModel : ViewModelBase, IDataErrorInfo
    {
        private readonly RegistrationDataModel _model;

        public override bool IsValid
        {
            get
            {
                switch (this.State)
                {
                    case RegistrationActionState.NoneSelected:
                        return false;
                        
                    case RegistrationActionState.UseExisting:
                    case RegistrationActionState.Unregister:
                        return true;

                    case RegistrationActionState.UseLicenseKey:
                        return ((IDataErrorInfo)this)["LicenseKey"] == null;

                    // Goes through this class's indexer, so the content-length check below applies
                    // as well as the model's file checks.
                    case RegistrationActionState.UseLicenseFile:
                        return ((IDataErrorInfo)this)["LicenseFileName"] == null;

                    default:
                        // Reached only for a State outside the five named values.
                        return base.IsValid;
                }
            }
        }

        public String LicenseFileName
        {
            get { return this._model.LicenseFileName; }
            set
            {
                if (this._model.LicenseFileName != value)
                {
                    this._model.LicenseFileName = value;
                    this.OnPropertyChanged("LicenseFileName");
                }
            }
        }

        public String LicenseKey
        {
            get { return this._model.LicenseKey; }
            set
            {
                if (this._model.LicenseKey != value)
                {
                    this._model.LicenseKey = value;
                    this.OnPropertyChanged("LicenseKey");
                }
            }
        }


        public RegistrationActionState State
        {
            get { return this._model.State; }
            set
            {
                if (this._model.State != value)
                {
                    this._model.State = value;
                    this.OnPropertyChanged("State");
                }
            }
        }

        private string GetLicenseFileData()
        {
            // Trimmed, as WebServerRegistrar reads it.
            return File.ReadAllText(this._model.LicenseFileName).Trim();
        }

        /// <summary>
        /// Constructs an intance that wraps around the supplied model.
        /// </summary>
        /// <param name="model"></param>
        /// <exception cref="ArgumentNullException">Thrown if the <paramref name="model"/> parameter is null.</exception>
        public RegistrationDataViewModel(RegistrationDataModel model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            this._model = model;
        }

        #region IDataErrorInfo Members

        string IDataErrorInfo.Error
        {
            get { return ((IDataErrorInfo)this._model).Error; }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                if (columnName == "LicenseFileName")
                {
                    // Model errors, such as a missing name or a file that does not exist, take
                    // precedence over the content check.
                    string error = ((IDataErrorInfo)this._model)[columnName];
                    if (null != error)
                        return error;

                    if (this.State != RegistrationActionState.UseLicenseFile)
                        return null;

                    try
                    {
                        string data = this.GetLicenseFileData();
                        // Example: a file of 104 characters plus a trailing newline trims to 104
                        // and passes, while 110 characters after trimming reports "too long".
                        if(data.Length == 104)
                            return null;
                        return "The license file is " +(data.Length > 104 ? "too long.":"too short.")+" Download the file again.";
                    }
                    catch(Exception)
                    {
                        return "Unable to verify the contents of the license file.";
                    }
                }

                return ((IDataErrorInfo)this._model)[columnName];
            }
        }

        #endregion
    }
}
