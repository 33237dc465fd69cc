/*
 * Per-user settings kept in an auto-committing cached store named user.settings in the application
 * user folder. AudioState is the only typed setting. Every other entry is a free-form key that
 * callers set, test, read or remove. Every member hands its key, and any default, directly to the
 * matching store method and adds no caching or checks of its own. The typed getters come in two
 * forms: one takes a default value, and the other, without a default, returns a nullable type.
 */
namespace Raltero.Core.Settings
{
    using System;
    using System.IO;
    
    using Raltero.Api;
    using Raltero.Utils.Collections;
    using Raltero.Utils.Events;

    public class UserSettings : IUserSettings, IPropertyConversion
    {
        private const string AudioStateKey = "AudioState";

        private CachedSettings settings;

        public UserSettings()
        {
            this.settings = new CachedSettings(Path.Combine(RalteroApplication.UserFolder, "user.settings"));
            this.settings.AutoCommit = true;
        }

        public event System.EventHandler<ItemChangeEventArgs<string, object>> SettingChanged
        {
            add
            {
                this.settings.SettingChanged += value;
            }

            remove
            {
                this.settings.SettingChanged -= value;
            }
        }

        public bool AudioState
        {
            // True is passed as the default, so audio counts as on until a value has been stored.
            get { return this.settings.GetProperty(AudioStateKey, true); }

            set { this.settings[AudioStateKey] = value; }
        }

        /// <summary>
        /// This lets a caller tell a missing key apart from a stored value that equals the default
        /// it would pass to a getter.
        /// </summary>
        public bool HasUserProperty(string key)
        {
            return this.settings.ContainsKey(key);
        }

        /// <summary>
        /// The class constraint limits this generic read to reference types. Numbers, dates and
        /// spans go through the typed GetPropertyAs methods.
        /// </summary>
        public T GetUserProperty<T>(string key, T defaultValue) where T : class
        {
            return this.settings.GetProperty(key, defaultValue);
        }

        public void RemoveUserProperty(string key)
        {
            this.settings.Remove(key);
        }

        public bool GetPropertyAsBoolean(string key, bool defaultValue)
        {
            return this.settings.GetPropertyAsBoolean(key, defaultValue);
        }

        public int GetPropertyAsInt32(string key, int defaultValue)
        {
            return this.settings.GetPropertyAsInt32(key, defaultValue);
        }

        public long GetPropertyAsInt64(string key, long defaultValue)
        {
            return this.settings.GetPropertyAsInt64(key, defaultValue);
        }

        public float GetPropertyAsFloat(string key, float defaultValue)
        {
            return this.settings.GetPropertyAsFloat(key, defaultValue);
        }

        public double GetPropertyAsDouble(string key, double defaultValue)
        {
            return this.settings.GetPropertyAsDouble(key, defaultValue);
        }

        public DateTime GetPropertyAsDateTime(string key, DateTime defaultValue)
        {
            return this.settings.GetPropertyAsDateTime(key, defaultValue);
        }

        public TimeSpan GetPropertyAsTimeSpan(string key, TimeSpan defaultValue)
        {
            return this.settings.GetPropertyAsTimeSpan(key, defaultValue);
        }

        public void SetUserProperty(string key, object value)
        {
            // The indexer replaces any value already stored under the key, and the store's
            // SettingChanged event is the one exposed by this class.
            this.settings[key] = value;
        }

        /// <summary>
        /// These overloads take no default, so their nullable result type allows a value to be
        /// absent.
        /// </summary>
        public DateTime? GetPropertyAsDateTime(string key)
        {
            return this.settings.GetPropertyAsDateTime(key);
        }

        public TimeSpan? GetPropertyAsTimeSpan(string key)
        {
            return this.settings.GetPropertyAsTimeSpan(key);
        }

        public int? GetPropertyAsInt32(string key)
        {
            return this.settings.GetPropertyAsInt32(key);
        }

        public long? GetPropertyAsInt64(string key)
        {
            return this.settings.GetPropertyAsInt64(key);
        }

        public float? GetPropertyAsFloat(string key)
        {
            return this.settings.GetPropertyAsFloat(key);
        }

        public double? GetPropertyAsDouble(string key)
        {
            return this.settings.GetPropertyAsDouble(key);
        }
    }
}
