using System.Collections;
using System.Collections.Generic;

namespace Raltero.Utils
{
    /// <summary>
    /// Configuration values held in a dictionary (e.g. as the server sent them).
    /// </summary>
    public class BaseConfiguration : IConfiguration, IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> configurationData;

        public BaseConfiguration(Dictionary<string, object> configData)
        {
            configurationData = configData ?? new Dictionary<string, object>();
        }

        public Dictionary<string, object> ConfigurationData
        {
            get { return configurationData; }
        }

        /// <summary>
        /// Gets the value of the key, or null when absent.
        /// </summary>
        public object GetConfigurationValue(string key)
        {
            object value;
            configurationData.TryGetValue(key, out value);
            return value;
        }

        public string GetConfigurationString(string key)
        {
            return GetConfigurationString(key, null);
        }

        public string GetConfigurationString(string key, string defaultValue)
        {
            object value = GetConfigurationValue(key);
            return value != null ? value.ToString() : defaultValue;
        }

        public bool GetConfigurationEnabled(string key)
        {
            return GetConfigurationEnabled(key, false);
        }

        public bool GetConfigurationEnabled(string key, bool defaultState)
        {
            return ValueConversion.ConvertToBoolean(GetConfigurationValue(key), defaultState);
        }

        public void SetConfigurationValue(string key, object value)
        {
            configurationData[key] = value;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return configurationData.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
