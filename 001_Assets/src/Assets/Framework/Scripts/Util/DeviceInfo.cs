using UnityEngine;

// The device the game runs on.
public static class DeviceInfo
{
    // dots per inch of the screen (160, Android's baseline, when the device doesn't tell)
    public static float DPI
    {
        get { return Screen.dpi > 0f ? Screen.dpi : 160f; }
    }

    public static int ScreenWidth
    {
        get { return Screen.width; }
    }

    public static int ScreenHeight
    {
        get { return Screen.height; }
    }

    // the device's language
    public static string Language
    {
        get { return Application.systemLanguage.ToString(); }
    }

    // good enough for the full effects: more than two cores
    public static bool IsDecent
    {
        get { return SystemInfo.processorCount > 2; }
    }
}
