/*
 * Describes one promotable game and checks, through the Android package manager, whether its
 * package is installed on the device.
 */
using System;
using UnityEngine;

[Serializable]
public class InstallationDetectAppInfo
{
    public string gameId;
    public string iosUrl;
    public string androidBundleId;
    public string gameName;

    public bool IsInstalled()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject android = jc.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject packageManager = android.Call<AndroidJavaObject>("getPackageManager");
        AndroidJavaClass packageManageClass = new AndroidJavaClass("android.content.pm.PackageManager");
        int activities = packageManageClass.GetStatic<int>("GET_ACTIVITIES");
        
        try
        {
            // getPackageInfo throws for a package it cannot find, which surfaces here as an
            // exception, so any failure reads as not installed.
            packageManager.Call<AndroidJavaObject>("getPackageInfo", new object[2] { androidBundleId, activities });
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }
}
