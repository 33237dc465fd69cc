namespace Raltero.Utils
{
    /// <summary>
    /// Named configuration values.
    /// </summary>
    public interface IConfiguration
    {
        object GetConfigurationValue(string key);

        string GetConfigurationString(string key, string defaultValue);

        bool GetConfigurationEnabled(string key, bool defaultState);
    }
}
