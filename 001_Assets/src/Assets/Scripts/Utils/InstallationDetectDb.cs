/*
 * Holds the configured list of promotable games and answers lookups by exact game id. Inst returns
 * the asset held by the global settings object, or null when that object isn't available.
 */
using UnityEngine;
using Ixviro.V1_1;

public class InstallationDetectDb : ScriptableObject
{
    public InstallationDetectAppInfo[] appInfos = null;

    public static InstallationDetectDb Inst
    {
        get
        {
            if (!TripeaksGlobals.Inst)
                return null;

            return TripeaksGlobals.Inst.installationDetectionDb;
        }
    }

    /// <summary>
    /// Only the first entry with a matching id is checked, and an unknown id reads as not
    /// installed.
    /// </summary>
    public bool IsInstalled(string gameId)
    {
        foreach (InstallationDetectAppInfo appInfo in appInfos)
        {
            if (appInfo.gameId == gameId)
            { 
                return appInfo.IsInstalled();
            }
        }

        // Unknown game id
        return false;
    }

    public InstallationDetectAppInfo GetGameInfo(string gameId)
    {
        foreach (InstallationDetectAppInfo appInfo in appInfos)
        {
            if (appInfo.gameId == gameId)
            {
                return appInfo;
            }
        }

        // Unknown game id
        return null;
    }
}
