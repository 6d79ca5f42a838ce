using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using GarreTor.Explorer.Framework.Configuration;

namespace GarreTor.Explorer.Utilities
{
    /// <summary>
    /// Keeps values of windows and pages (last folders, filter indices, window places) in the
    /// application settings, by owner and key, and values of the user by key. The settings are the
    /// ones last created (loaded or made new), which are the Explorer's.
    /// </summary>
    public static class PersistenceHelper
    {
        public static ApplicationSettings Settings { get; set; }

        /// <summary>
        /// Null when the value is not set.
        /// </summary>
        public static string GetPropertyValue(string owner, string key)
        {
            var property = Find(Settings.Properties, owner, key);
            return property == null ? null : property.Value;
        }

        public static void SetPropertyValue(string owner, string key, string value)
        {
            GetOrAdd(Settings.Properties, owner, key).Value = value;
        }

        public static bool IsPropertySet(string owner, string key)
        {
            return GetPropertyValue(owner, key) != null;
        }

        public static void RemoveProperty(string owner, string key)
        {
            Settings.Properties.RemoveAll(p => p.Owner == owner && p.Key == key);
        }

        /// <summary>
        /// 0 when the value is not set or is not a number.
        /// </summary>
        public static int GetPropertyAsInt(string owner, string key)
        {
            int value;
            return int.TryParse(GetPropertyValue(owner, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        public static bool GetPropertyAsBool(string owner, string key)
        {
            bool value;
            return bool.TryParse(GetPropertyValue(owner, key), out value) && value;
        }

        /// <summary>
        /// NaN when the value is not set or is not a number.
        /// </summary>
        public static double GetPropertyAsDouble(string owner, string key)
        {
            double value;
            return double.TryParse(GetPropertyValue(owner, key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : double.NaN;
        }

        public static string GetUserPropertyValue(string key)
        {
            var property = Find(Settings.UserProperties, null, key);
            return property == null ? null : property.Value;
        }

        /// <summary>
        /// True when the value changed.
        /// </summary>
        public static bool SetUserPropertyValue(string key, string value)
        {
            var property = GetOrAdd(Settings.UserProperties, null, key);
            if (property.Value == value)
            {
                return false;
            }
            property.Value = value;
            return true;
        }

        /// <summary>
        /// A two-way binding to the stored value, which the binding writes back as the target
        /// changes.
        /// </summary>
        public static BindingBase CreateBindingToStoredApplicationProperty(string owner, string key)
        {
            return new Binding("Value")
            {
                Source = GetOrAdd(Settings.Properties, owner, key),
                Mode = BindingMode.TwoWay,
                ConverterCulture = CultureInfo.InvariantCulture
            };
        }

        private static StoredProperty Find(List<StoredProperty> properties, string owner, string key)
        {
            return properties.FirstOrDefault(p => p.Owner == owner && p.Key == key);
        }

        private static StoredProperty GetOrAdd(List<StoredProperty> properties, string owner, string key)
        {
            var property = Find(properties, owner, key);
            if (property == null)
            {
                property = new StoredProperty { Owner = owner, Key = key };
                properties.Add(property);
            }
            return property;
        }
    }
}
