using System.Collections.Generic;
using System;
using UnityEngine;

[System.Serializable]
public class DailyAnalyticsCfg
{
    public string eventName;    // This is the event type.
    public string action;       // This is the verb sent with the analytic event.
    public string keys;         // List of all keys for the analytic to be tracked daily.  Comma separated.
    public bool flushImmediate; // Should we flush right away.
    public string notes;

    // These are strings used as checks to see if daily analytics data should be captured.
    public string value_varchar2;
    public string value_varchar3;
    public string value_varchar4;
    public string value_varchar5;
}

public class DailyAnalyticsTrackerDB : ScriptableObject
{

    public DailyAnalyticsCfg[] analyticsCfgs;
    public int maxDaysToTrack = 60;

    /// <summary>
    /// Solo Instance.  Returns null if core scripts missing.
    /// </summary>
    public static DailyAnalyticsTrackerDB Inst
    {
        get
        {
            if (TripeaksGlobals.Inst == null)
            {
                return null;
            }
            return TripeaksGlobals.Inst.dailyAnalyticsTrackerDB;
        }
    }

    /// <summary>
    /// Returns the first DailyAnalyticsCfg that the parameters fall into.  Empty strings in a config
    /// act as wildcards and match any value.
    /// </summary>
    public DailyAnalyticsCfg GetDailyAnalyticsCfg(string eventName, string action, string value_varchar2 = null, string value_varchar3 = null, string value_varchar4 = null, string value_varchar5 = null)
    {
        foreach(DailyAnalyticsCfg cfg in analyticsCfgs)
        {
            if(cfg == null)
            {
                continue;
            }
            if(string.IsNullOrEmpty(cfg.eventName) || cfg.eventName == eventName)
            {
                if (string.IsNullOrEmpty(cfg.action) || cfg.action == action)
                {
                    if (string.IsNullOrEmpty(cfg.value_varchar2) || cfg.value_varchar2 == value_varchar2)
                    {
                        if (string.IsNullOrEmpty(cfg.value_varchar3) || cfg.value_varchar3 == value_varchar3)
                        {
                            if (string.IsNullOrEmpty(cfg.value_varchar4) || cfg.value_varchar4 == value_varchar4)
                            {
                                if (string.IsNullOrEmpty(cfg.value_varchar5) || cfg.value_varchar5 == value_varchar5)
                                {
                                    return cfg;
                                }
                            }
                        }
                    }
                }                
            }
        }
        return null;
    }
}
