/*
 * String-keyed game settings. GetProperty<T> requires a reference type, so GetProperty<int> will
 * not compile, while SetProperty accepts any Object.
 */
using System;

using Raltero.Utils;
using Raltero.Utils.Events;

namespace Raltero.Api
{
    public interface IGameSettings
    {
        event EventHandler<ItemChangeEventArgs<string, object>> SettingChanged;

        bool HasProperty(string key);

        T GetProperty<T>(string key, T defaultValue) where T : class;

        void SetProperty(string key, Object value);

        void RemoveProperty(string key);
    }
}
