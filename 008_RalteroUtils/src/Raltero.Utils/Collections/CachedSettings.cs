using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Raltero.Utils.Events;
using Raltero.Utils.Json;

namespace Raltero.Utils.Collections
{
    /// <summary>
    /// Key/value settings kept in memory and in a JSON file.
    /// </summary>
    public class CachedSettings : IPropertyConversion
    {
        private readonly string filePath;
        private readonly Dictionary<string, object> settings;

        public CachedSettings(string filePath)
        {
            Validation.CheckString(filePath, "filePath");
            this.filePath = filePath;
            settings = File.Exists(filePath) ? JsonEncoder.ParseFile(filePath) : null;
            if (settings == null)
            {
                settings = new Dictionary<string, object>();
            }
        }

        public event EventHandler<ItemChangeEventArgs<string, object>> SettingChanged;

        /// <summary>
        /// Gets or sets whether each change is written to the file at once.
        /// </summary>
        public bool AutoCommit { get; set; }

        public object this[string key]
        {
            get
            {
                object value;
                TryGetProperty(key, out value);
                return value;
            }

            set
            {
                object oldValue;
                bool existed;
                lock (settings)
                {
                    existed = settings.TryGetValue(key, out oldValue);
                    settings[key] = value;
                    Changed();
                }

                SettingChanged.FireEvent(this, new ItemChangeEventArgs<string, object>(
                    existed ? ItemChangeEventType.Changed : ItemChangeEventType.Added, key, value, oldValue));
            }
        }

        public bool ContainsKey(string key)
        {
            lock (settings)
            {
                return settings.ContainsKey(key);
            }
        }

        public bool Remove(string key)
        {
            object oldValue;
            lock (settings)
            {
                if (!settings.TryGetValue(key, out oldValue))
                {
                    return false;
                }

                settings.Remove(key);
                Changed();
            }

            SettingChanged.FireEvent(this, new ItemChangeEventArgs<string, object>(ItemChangeEventType.Removed, key, null, oldValue));
            return true;
        }

        public bool TryGetProperty(string key, out object value)
        {
            lock (settings)
            {
                return settings.TryGetValue(key, out value);
            }
        }

        public T GetProperty<T>(string key, T defaultValue)
        {
            object value = this[key];
            if (value is T)
            {
                return (T)value;
            }

            if (value is IConvertible)
            {
                try
                {
                    return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }
            }

            return defaultValue;
        }

        public bool GetPropertyAsBoolean(string key, bool defaultValue)
        {
            return ValueConversion.ConvertToBoolean(this[key], defaultValue);
        }

        public int GetPropertyAsInt32(string key, int defaultValue)
        {
            return ValueConversion.ConvertToInt32(this[key], defaultValue);
        }

        public long GetPropertyAsInt64(string key, long defaultValue)
        {
            return ValueConversion.ConvertToInt64(this[key], defaultValue);
        }

        public float GetPropertyAsFloat(string key, float defaultValue)
        {
            return ValueConversion.ConvertToFloat(this[key], defaultValue);
        }

        public double GetPropertyAsDouble(string key, double defaultValue)
        {
            return ValueConversion.ConvertToDouble(this[key], defaultValue);
        }

        public DateTime GetPropertyAsDateTime(string key, DateTime defaultValue)
        {
            return GetPropertyAsDateTime(key) ?? defaultValue;
        }

        public TimeSpan GetPropertyAsTimeSpan(string key, TimeSpan defaultValue)
        {
            return GetPropertyAsTimeSpan(key) ?? defaultValue;
        }

        public int? GetPropertyAsInt32(string key)
        {
            object value = this[key];
            return value == null ? (int?)null : ValueConversion.ConvertToInt32(value);
        }

        public long? GetPropertyAsInt64(string key)
        {
            object value = this[key];
            return value == null ? (long?)null : ValueConversion.ConvertToInt64(value);
        }

        public float? GetPropertyAsFloat(string key)
        {
            object value = this[key];
            return value == null ? (float?)null : ValueConversion.ConvertToFloat(value);
        }

        public double? GetPropertyAsDouble(string key)
        {
            object value = this[key];
            return value == null ? (double?)null : ValueConversion.ConvertToDouble(value);
        }

        public DateTime? GetPropertyAsDateTime(string key)
        {
            object value = this[key];
            if (value is DateTime)
            {
                return (DateTime)value;
            }

            DateTime result;
            if (value is string && DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result))
            {
                return result;
            }

            return null;
        }

        public TimeSpan? GetPropertyAsTimeSpan(string key)
        {
            object value = this[key];
            if (value is TimeSpan)
            {
                return (TimeSpan)value;
            }

            TimeSpan result;
            if (value is string && TimeSpan.TryParse((string)value, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }

            return null;
        }

        private void Changed()
        {
            if (AutoCommit)
            {
                var values = new Dictionary<string, object>();
                foreach (var setting in settings)
                {
                    object value = setting.Value;
                    if (value is DateTime)
                    {
                        value = ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
                    }
                    else if (value is TimeSpan)
                    {
                        value = ((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture);
                    }

                    values[setting.Key] = JsonEncoder.JsonEncode(value);
                }

                string directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                JsonEncoder.SerializeToFile(values, filePath);
            }
        }
    }
}
