/*
 * Holds proxy server settings that are stored as XML and checked through IDataErrorInfo. LoadFrom
 * and SaveTo read and write an instance with XmlSerializer, and SaveTo falls back to a file in the
 * user's application data folder when no path is given. Each field's validation depends on the
 * UseProxyInfo and UseIEProxy flags, and Error reports the first failing field in a fixed order.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using GarreTor.Utilities;
using System.ComponentModel;

namespace GarreTor.Registration
{
    [Serializable]
    [XmlRoot("ProxyServerConnection")]
    public class ProxyInfo : IDataErrorInfo
    {
        public string LoginName { get; set; }

        public string LoginPassword { get; set; }

        public string ServerName { get; set; }

        /// <summary>
        /// Nullable so an empty port can be stored; null passes validation.
        /// </summary>
        public int? ServerPort { get; set; }

        public bool UseIEProxy { get; set; }

        public bool UseProxyInfo { get; set; }

        /// <summary>
        /// Returns a default instance when the path is missing or the file does not exist, but null
        /// when opening or deserializing fails, so callers must handle both outcomes.
        /// </summary>
        public static ProxyInfo LoadFrom(string path)
        {
            if (StringUtilities.IsStringMissing(path))
            {
                //a blank instance is a valid instance that has default values
                return new ProxyInfo();
            }
            if (!File.Exists(path))
            {
                //a blank instance is a valid instance that has default values
                return new ProxyInfo();
            }

            try
            {
                using (Stream s = File.OpenRead(path))
                {
                    var serializer = new XmlSerializer(typeof(ProxyInfo));
                    return serializer.Deserialize(s) as ProxyInfo;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Throws for a null proxy; a missing path falls back to ProxyPath. The parent folder is
        /// created first because File.Create fails when it is absent, and an existing file is
        /// overwritten.
        /// </summary>
        public static void SaveTo(string path, ProxyInfo proxy)
        {
            if (proxy == null)
            {
                throw new ArgumentNullException("proxy");
            }

            if (StringUtilities.IsStringMissing(path))
            {
                path = ProxyPath;
            }
            //make sure the parent directories have been created
            var directory = Path.GetDirectoryName(path);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            using (Stream s = File.Create(path))
            {
                var serializer = new XmlSerializer(typeof(ProxyInfo));
                serializer.Serialize(s, proxy);
            }
        }

        /// <summary>
        /// Per-user location in the roaming application data folder; it is a public, writable
        /// static field, so changing it affects every later default save.
        /// </summary>
        public static string ProxyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            @"Gallavel\GarreTorExplorer\proxyConnectInfo.config");

        #region IDataErrorInfo Members
        /// <summary>
        /// Also fixes the order Error checks in: LoginName, LoginPassword, ServerName, ServerPort.
        /// </summary>
        private static readonly string[] ValidatedProperties = new string[] { "LoginName", "LoginPassword", "ServerName", "ServerPort" };

        string IDataErrorInfo.Error
        {
            get
            {
                // Returns only the first error found; e.g. with UseProxyInfo set and both login
                // name and server name blank, only the login name message is reported.
                for (var i = 0; i < ValidatedProperties.Length; i++)
                {
                    var errorMsg = GetValidationError(ValidatedProperties[i]);
                    if (errorMsg != null)
                    {
                        return errorMsg;
                    }
                }
                return null;
            }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                return GetValidationError(columnName);
            }
        }

        private string GetValidationError(string propertyName)
        {
            // Names outside ValidatedProperties have no rule and yield null.
            if (Array.IndexOf(ValidatedProperties, propertyName) < 0)
            {
                return null;
            }

            string error = null;

            switch (propertyName)
            {
                case "LoginName":
                    error = ValidateLoginNameProperty();
                    break;

                case "LoginPassword":
                    error = ValidateLoginPasswordProperty();
                    break;

                case "ServerName":
                    error = ValidateServerNameProperty();
                    break;
                    
                case "ServerPort":
                    error = ValidateServerPortProperty();
                    break;

            }

            return error;
        }

        /// <summary>
        /// Only a negative port is rejected, and only while UseProxyInfo is set: null and 0 pass,
        /// -1 fails.
        /// </summary>
        private string ValidateServerPortProperty()
        {
            if (UseProxyInfo)
            {
                if (ServerPort != null)
                {
                    if (ServerPort.Value < 0)
                    {
                        return "The port cannot be negative.";
                    }
                }
            }
            return null;
        }

        private string ValidateServerNameProperty()
        {
            if (UseProxyInfo && !UseIEProxy && StringUtilities.IsStringMissing(ServerName))
            {
                return "The server's name is missing.";
            }
            return null;
        }

        private string ValidateLoginPasswordProperty()
        {
            // Login details are required when either the proxy flag or the Internet Explorer proxy
            // flag is set. Server name and port are checked only when the proxy flag is set, the name
            // only without the Internet Explorer proxy.
            if (UseIEProxy || UseProxyInfo)
            {
                if (StringUtilities.IsStringMissing(LoginPassword))
                {
                    return "The password is missing.";
                }
            }
            return null;
        }

        private string ValidateLoginNameProperty()
        {
            if (UseIEProxy || UseProxyInfo)
            {
                if (StringUtilities.IsStringMissing(LoginName))
                {
                    return "The login name is missing.";
                }
            }
            return null;
        }
        #endregion
    }
}
