using UnityEngine;

public static class PlatformUtil
{
    // true when the game runs on the named platform ("android", "ios")
    public static bool IsPlatform(string platform)
    {
        switch (platform.ToLowerInvariant())
        {
            case "android":
                return Application.platform == RuntimePlatform.Android;
            case "ios":
                return Application.platform == RuntimePlatform.IPhonePlayer;
            default:
                return false;
        }
    }
}
