using System;
using Raltero.Api;

// The TriPeaks application as the Raltero platform knows it (the application info the platform was created with):
// the prefix of its store product ids and its version.
public static class TriPeaksRalteroApp
{
    public static string GetBoostPrefixId()
    {
        return RalteroApplication.Instance.ApplicationInfo.BoostPrefixId;
    }

    // The application info holds one prefix, the one of the store the application runs with.
    public static string GetBoostPrefixIdForIos()
    {
        return GetBoostPrefixId();
    }

    public static string GetBoostPrefixIdForAndroid()
    {
        return GetBoostPrefixId();
    }

    public static Version GetAppVersion()
    {
        return RalteroApplication.Instance.ApplicationInfo.AppVersion;
    }
}
