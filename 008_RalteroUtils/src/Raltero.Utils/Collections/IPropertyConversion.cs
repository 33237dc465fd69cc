using System;

namespace Raltero.Utils.Collections
{
    /// <summary>
    /// Reads named properties as typed values.
    /// </summary>
    public interface IPropertyConversion
    {
        bool GetPropertyAsBoolean(string key, bool defaultValue);

        int GetPropertyAsInt32(string key, int defaultValue);

        long GetPropertyAsInt64(string key, long defaultValue);

        float GetPropertyAsFloat(string key, float defaultValue);

        double GetPropertyAsDouble(string key, double defaultValue);

        DateTime GetPropertyAsDateTime(string key, DateTime defaultValue);

        TimeSpan GetPropertyAsTimeSpan(string key, TimeSpan defaultValue);

        int? GetPropertyAsInt32(string key);

        long? GetPropertyAsInt64(string key);

        float? GetPropertyAsFloat(string key);

        double? GetPropertyAsDouble(string key);

        DateTime? GetPropertyAsDateTime(string key);

        TimeSpan? GetPropertyAsTimeSpan(string key);
    }
}
