/*
 * Wraps a ProxyInfo model so proxy settings can be bound and edited. Most property reads and
 * writes pass straight through to the model, and each real change raises a notice for that
 * property and for IsValid. The server port is handled differently: the raw text is kept in _port
 * so invalid input survives, while the model receives a parsed number, null or -1. Validation
 * through IDataErrorInfo is skipped while UseProxyInfo is false, and server name and port are not
 * checked while UseIEProxy is true. Otherwise it checks the port text itself and defers to the
 * model's own rules.
 */
using System;
using System.ComponentModel;
using GarreTor.Interfaces.Registration;

namespace GarreTor.Registration
{
    internal class ProxyInfoViewModel : ViewModelBase, IDataErrorInfo, IProxyInfoViewModel
    {
        /// <summary>
        /// Never null, because the constructor rejects null, and every property reads and writes it
        /// directly.
        /// </summary>
        private readonly ProxyInfo _model;
        /// <summary>
        /// Raw port text as last typed or read; it is null until the getter first copies a port
        /// from the model.
        /// </summary>
        private string _port = null;

        public string LoginName
        {
            get { return this._model.LoginName; }
            set
            {
                if (this._model.LoginName != value)
                {
                    this._model.LoginName = value;
                    this.OnPropertyChanged("LoginName");
                    this.OnPropertyChanged("IsValid");
                }
            }
        }

        public string LoginPassword
        {
            get { return this._model.LoginPassword; }
            set
            {
                if (this._model.LoginPassword != value)
                {
                    this._model.LoginPassword = value;
                    this.OnPropertyChanged("LoginPassword");
                    this.OnPropertyChanged("IsValid");
                }
            }
        }


        public string ServerName
        {
            get { return this._model.ServerName; }
            set
            {
                if (this._model.ServerName != value)
                {
                    this._model.ServerName = value;
                    this.OnPropertyChanged("ServerName");
                    this.OnPropertyChanged("IsValid");
                }
            }
        }

        public string ServerPort
        {
            get
            {
                // Copies the model's port into text only while _port is null or empty, so a stored
                // port of 8080 first reads as "8080". After that, text the user typed is returned
                // exactly as typed rather than being regenerated.
                if (String.IsNullOrEmpty(this._port) && this._model.ServerPort != null)
                    this._port = this._model.ServerPort.ToString();
                return this._port;
            }
            set
            {
                if (this._port != value)
                {
                    this._port = value;

                    int outValue;
                    // Blank or whitespace-only text clears the port to null; TryParse accepts
                    // surrounding whitespace, so " 80 " stores 80.
                    if (this.IsStringMissing(this._port))
                    {
                        this._model.ServerPort = null;
                    }
                    else if (Int32.TryParse(this._port, out outValue))
                    {
                        this._model.ServerPort = outValue;
                    }
                    else
                    {
                        // Text that is not a number, such as "abc", stores -1 in the model while
                        // _port keeps "abc", so the indexer can still report the port error
                        // against the text.
                        this._model.ServerPort = -1;
                    }

                    this.OnPropertyChanged("ServerPort");
                    this.OnPropertyChanged("IsValid");
                }
            }
        }

        public bool UseIEProxy
        {
            get { return this._model.UseIEProxy; }
            set
            {
                if (this._model.UseIEProxy != value)
                {
                    this._model.UseIEProxy = value;
                    this.OnPropertyChanged("UseIEProxy");
                    this.OnPropertyChanged("IsValid");
                }
            }
        }

        public bool UseProxyInfo
        {
            get { return this._model.UseProxyInfo; }
            set
            {
                if (this._model.UseProxyInfo != value)
                {
                    this._model.UseProxyInfo = value;
                    this.OnPropertyChanged("UseProxyInfo");
                    this.OnPropertyChanged("IsValid");
                }
            }
        }

        /// <summary>
        /// Constructs an intance that wraps around the supplied model.
        /// </summary>
        /// <param name="model"></param>
        /// <exception cref="ArgumentNullException">Thrown if the <paramref name="model"/> parameter is null.</exception>
        public ProxyInfoViewModel(ProxyInfo model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            this._model = model;
        }

        public void SaveProxyInfo()
        {
            // Setters write through to the model immediately, so this saves whatever the fields
            // currently hold to the fixed ProxyInfo.ProxyPath location.
            ProxyInfo.SaveTo(ProxyInfo.ProxyPath, this._model);
        }

        #region IDataErrorInfo Members

        string IDataErrorInfo.Error
        {
            // The whole-object error comes from the model alone; the port text check in
            // GetValidationError is not part of it.
            get { return ((IDataErrorInfo)this._model).Error; }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get { return this.GetValidationError(columnName); }
        }

        #endregion

        private string GetValidationError(string propertyName)
        {
            // With the proxy switched off, every property is valid, including IsValid, whatever
            // the fields contain.
            if (!this.UseProxyInfo) return null;
            // When the system proxy settings are used, name and port are not entered, so their
            // checks are dropped; the login fields still go to the model.
            if (this.UseIEProxy && (propertyName == "ServerPort" || propertyName == "ServerName")) return null;

            if (propertyName == "ServerPort")
            {
                int outValue = 0;
                // Blank port text passes here; only non-blank text that TryParse rejects fails,
                // for example "80a".
                if (!this.IsStringMissing(this.ServerPort) && !Int32.TryParse(this.ServerPort, out outValue))
                    return "The server port must be a number.";
                return null;
            }

            // Asking for IsValid returns the model's whole-object error, so a bound IsValid column
            // shows what keeps the settings invalid.
            if (propertyName == "IsValid")
                return ((IDataErrorInfo)this).Error;

            return ((IDataErrorInfo)this._model)[propertyName];
        }

        private bool IsStringMissing(string val)
        {
            // True for null, empty or whitespace-only text; the ServerPort setter uses the same
            // test to decide when to store null.
            return String.IsNullOrEmpty(val) || val.Trim().Length < 1;
        }
    }
}
