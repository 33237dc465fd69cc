using System;
using Raltero.Utils.Collections;
using Raltero.Utils.Events;

namespace Raltero.Api
{
    public interface IUserSettings : IPropertyConversion
    {
        event EventHandler<ItemChangeEventArgs<string,object>> SettingChanged;

        bool AudioState { get; set; }

        /// <summary>
        /// Determines if a user property exists.
        /// </summary>
        /// <param name="key">Name of the user property.</param>
        /// <returns>True if value exists, false otherwise.</returns>
        bool HasUserProperty(string key);

        /// <summary>
        /// Gets a user property that has already been registered.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="key">Name of the user property.</param>
        /// <param name="defaultValue">Value to return if the property does not exist.</param>
        /// <returns>The property value or a default value if the key does not exist.</returns>
        T GetUserProperty<T>(string key, T defaultValue) where T : class;

        /// <summary>
        /// Registers a user property.
        /// </summary>
        /// <param name="key">Name of the user property.</param>
        /// <param name="value">Value to store for the user property</param>
        /// <remarks>Previous values will be overwritten</remarks>
        void SetUserProperty(string key, object value);

        /// <summary>
        /// Removes a user property by name.
        /// </summary>
        /// <param name="key">Name of the user property to remove.</param>
        void RemoveUserProperty(string key);
    }
}
