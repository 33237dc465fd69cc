/*
 * Holds the LastLogin record and exposes SettingChanged for string-keyed setting changes.
 */
using System;

using Raltero.Utils;
using Raltero.Utils.Events;

namespace Raltero.Api
{
    public interface IRalteroSettings
    {
        event EventHandler<ItemChangeEventArgs<string, object>> SettingChanged;

        ILoginRecord LastLogin { get; set; }
    }
}
