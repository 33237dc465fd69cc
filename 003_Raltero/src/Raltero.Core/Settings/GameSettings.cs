namespace Raltero.Core.Settings
{
    using System;
    using System.IO;
    using Raltero.Api;
    using Raltero.Utils;
    using Raltero.Utils.Collections;
    using Raltero.Utils.Events;

    /// <summary>
    /// Implementation of the <see cref="IGameSettings"/> interface.
    /// </summary>
    public class GameSettings : IGameSettings
    {
        /// <summary>
        /// The settings.
        /// </summary>
        private CachedSettings settings;

        /// <summary>
        /// Initializes a new instance of the GameSettings class.
        /// </summary>
        public GameSettings(string gameId)
        {
            Validation.CheckNotNull(gameId, "gameId");
            this.settings = new CachedSettings(Path.Combine(RalteroApplication.UserFolder, string.Format("{0}.game.settings", gameId)));
            this.settings.AutoCommit = true;
        }

        /// <summary>
        /// Occurs when [setting changed].
        /// </summary>
        public event EventHandler<ItemChangeEventArgs<string, object>> SettingChanged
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

        /// <summary>
        /// Checks if property exists.
        /// </summary>
        public bool HasProperty(string key)
        {
            return this.settings.ContainsKey(key);
        }

        /// <summary>
        /// Sets the given value associated with the given key.
        /// Note: The key may represent the class type of the value to be set.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetProperty(string key, object value)
        {
            Validation.CheckString(key, "key");
            Validation.CheckNotNull(value, "value");
            this.settings[key] = value;
        }

        /// <summary>
        /// Gets the value associated with the given key.  If the key does not
        /// exist, the default value is returned.  The default value may be
        /// typed to reflect the expected value to be returned.
        /// </summary>
        /// <typeparam name="T">The value type to be returned.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The value associated with the given key.</returns>
        public T GetProperty<T>(string key, T defaultValue)  where T : class
        {
            return this.settings.GetProperty<T>(key, defaultValue);
        }

        /// <summary>
        /// Removes the property.
        /// </summary>
        /// <param name="key">The key.</param>
        public void RemoveProperty(string key)
        {
            this.settings.Remove(key);
        }
    }
}
