/*
 * Combines a registration view model and a proxy view model into one window model, and derives
 * enable flags and overall validity from their state. The constructor subscribes to both
 * children's PropertyChanged, so a change such as State or UseProxyInfo re-raises the dependent
 * Enable* flags, and every change re-raises IsValid. Closing runs in two steps: this model's
 * RequestClose calls CloseModels, which forwards the close to both children, and the proxy child's
 * own RequestClose saves proxy settings once. Validation errors come from the registration model
 * first and then from the proxy model. The registration action is raised only while both children
 * are valid.
 */
using System;
using System.ComponentModel;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Utilities;

namespace GarreTor.Registration
{
    internal class MainWindowViewModel : ViewModelBase, IDataErrorInfo
    {
        public event EventHandler RequestRegistrationAction;

        /// <summary>
        /// True only while the registration model is set to use a license file; re-raised whenever
        /// its State changes.
        /// </summary>
        public bool EnableLicenseFileNameEntry
        {
            get
            {
                return _regModel.State == RegistrationActionState.UseLicenseFile;
            }
        }

        public bool EnableLicenseKeyEntry
        {
            get
            {
                return _regModel.State == RegistrationActionState.UseLicenseKey;
            }
        }

        /// <summary>
        /// Connection fields are editable when a proxy is used but not the Internet Explorer proxy;
        /// e.g. UseProxyInfo true and UseIEProxy true gives false here, while the login fields
        /// below stay enabled.
        /// </summary>
        public bool EnableProxyConnectInfoEntry
        {
            get { return _proxyModel.UseProxyInfo && !_proxyModel.UseIEProxy; }
        }

        public bool EnableProxyLoginInfoEntry
        {
            get { return _proxyModel.UseProxyInfo; }
        }

        /// <summary>
        /// Reads the key from the static GarreTorKey; returns an empty string when there is no key
        /// or reading it throws, otherwise the key behind a label for display.
        /// </summary>
        public string ExistingLicenseKey
        {
            get
            {
                var text = string.Empty;
                try
                {
                    text = GarreTorKey.LicenseKey;
                    if (!string.IsNullOrEmpty(text))
                    {
                        text = "Existing license key is: " + text;
                    }
                }
                catch (Exception ex)
                {
                }

                return text;
            }
        }

        public bool IsLicenseAvailable 
        { 
            get
            {
                return GarreTorKey.IsOnMachine;
            }
        }

        /// <summary>
        /// Valid only when both child models report valid; their PropertyChanged events are turned
        /// into an IsValid notification here.
        /// </summary>
        public override bool IsValid
        {
            get { return _proxyModel.IsValid && _regModel.IsValid; }
        }

        public ProxyInfoViewModel Proxy
        {
            get
            {
                return _proxyModel;
            }
        }

        public RegistrationDataViewModel Registration
        {
            get
            {
                return _regModel;
            }
        }

        public MainWindowViewModel(RegistrationDataViewModel registrationModel, ProxyInfoViewModel proxyModel)
        {
            if (registrationModel == null)
            {
                throw new ArgumentNullException("registrationModel");
            }
            if (proxyModel == null)
            {
                throw new ArgumentNullException("proxyModel");
            }
            _regModel = registrationModel;
            _proxyModel = proxyModel;
            // The handler is declared before it is assigned so the lambda can refer to itself and
            // unsubscribe; without that, every later RequestClose from the proxy model would save
            // again.
            EventHandler saveToProxyModel = null;
            saveToProxyModel = (sender, e) =>
            {
                //unchain so that the proxy settings are saved only once
                _proxyModel.RequestClose -= saveToProxyModel;
                try
                {
                    _proxyModel.SaveProxyInfo();
                }
                catch (Exception ex)
                {
                    //catch this exception and eat it as we don't care about the proxy settings as much as the rest of settings
                }
            };
            _proxyModel.RequestClose += saveToProxyModel;

            // Closing this window model also closes both children through CloseModels.
            RequestClose += CloseModels;

            _regModel.PropertyChanged += new PropertyChangedEventHandler(_regModel_PropertyChanged);
            _proxyModel.PropertyChanged += new PropertyChangedEventHandler(_proxyModel_PropertyChanged);
        }

        private void _proxyModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e != null)
            {
                switch (e.PropertyName)
                {
                    case "UseProxyInfo":
                        OnPropertyChanged("EnableProxyLoginInfoEntry");
                        OnPropertyChanged("EnableProxyConnectInfoEntry");
                        break;

                    case "UseIEProxy":
                        OnPropertyChanged("EnableProxyConnectInfoEntry");
                        break;

                }
                // Raised for every proxy property change, not just the two named above, since any
                // field can affect validation.
                OnPropertyChanged("IsValid");
            }
        }

        private void _regModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e != null)
            {
                switch (e.PropertyName)
                {
                    case "State":
                        OnPropertyChanged("EnableLicenseKeyEntry");
                        OnPropertyChanged("EnableLicenseFileNameEntry");
                        break;
                }

                OnPropertyChanged("IsValid");
            }
        }

        public bool CanRegister()
        {
            return IsValid;
        }

        private readonly RegistrationDataViewModel _regModel;
        private readonly ProxyInfoViewModel _proxyModel;

        private void CloseModels(object sender, EventArgs e)
        {
            if (_regModel != null)
            {
                _regModel.Execute_RequestClose(sender, e);
            }
            if (_proxyModel != null)
            {
                _proxyModel.Execute_RequestClose(sender, e);
            }
        }

        /// <summary>
        /// Call after a license is installed or removed; both properties read static GarreTorKey
        /// state and raise no notification of their own, so bindings refresh only through this
        /// method.
        /// </summary>
        public void Execute_LicenseAvailableUpdated()
        {
            OnPropertyChanged("IsLicenseAvailable");
            OnPropertyChanged("ExistingLicenseKey");
        }

        public void Execute_RequestRegistrationAction(object sender, EventArgs e)
        {
            //if is valid, then dispatch the RequestRegistrationAction event
            if (CanRegister())
            {
                var handler = RequestRegistrationAction;
                if (handler != null)
                {
                    handler(sender, e);
                }
            }
        }

        #region IDataErrorInfo Members
        /// <summary>
        /// The indexer returns null for these names without asking either child.
        /// </summary>
        private static readonly string[] NotValidatedProperties = new string[] { "EnableLicenseFileNameEntry", "EnableLicenseKeyEntry", "EnableProxyConnectInfoEntry", "EnableProxyLoginInfoEntry", "IsValid", "Proxy", "Registration" };

        string IDataErrorInfo.Error
        {
            get
            {
                // The first non-null error wins: the proxy model's error is reported only when the
                // registration model has none.
                return ((IDataErrorInfo)_regModel).Error ?? ((IDataErrorInfo)_proxyModel).Error;
            }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                if (Array.IndexOf(NotValidatedProperties, columnName) >= 0)
                {
                    return null;
                }

                // Any other name is asked of the registration model first; when it returns null,
                // the proxy model's answer is used.
                return ((IDataErrorInfo)_regModel)[columnName] ?? ((IDataErrorInfo)_proxyModel)[columnName];
            }
        }
        #endregion
    }
}
