using System;
using UnityEngine;

/// <summary>
/// Log of the rewarded-video ads flow: each line carries the tag of the class that wrote it.
/// </summary>
public class AdLogger
{
    static AdLogger inst;

    public static AdLogger Inst
    {
        get
        {
            if (inst == null)
            {
                inst = new AdLogger();
            }
            return inst;
        }
    }

    public void InfoLog(string tag, string msg, params object[] formatter)
    {
        Debug.Log(Format(tag, msg, formatter));
    }

    public void ErrorLog(string tag, string msg, Exception ex, params object[] formatter)
    {
        TPL.Error(Format(tag, msg, formatter), TPL.Topic.SUPERSONIC_AD, ex);
    }

    static string Format(string tag, string msg, object[] formatter)
    {
        if (formatter != null && formatter.Length > 0)
        {
            msg = string.Format(msg, formatter);
        }
        return string.Format("[{0}] {1}", tag, msg);
    }
}
