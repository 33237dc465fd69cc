// Stands in for the Crittercism SDK's CrittercismAndroid: keeps the breadcrumbs, exceptions, user name and metadata it is given; reports nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class CrittercismAndroid
{
    public static readonly List<string> Breadcrumbs = new List<string>();
    public static readonly List<Exception> HandledExceptions = new List<Exception>();
    public static readonly Dictionary<string, string> Metadata = new Dictionary<string, string>();
    public static string Username;

    // No log handler: nothing is sent on.
    public static Application.LogCallback Init(string appID, CrittercismConfig config)
    {
        return null;
    }

    public static void LeaveBreadcrumb(string breadcrumb)
    {
        Breadcrumbs.Add(breadcrumb);
    }

    public static void LogHandledException(Exception e)
    {
        HandledExceptions.Add(e);
    }

    public static void SetUsername(string username)
    {
        Username = username;
    }

    public static void SetMetadata(string[] keys, string[] values)
    {
        for (int i = 0; i < keys.Length && i < values.Length; i++)
        {
            Metadata[keys[i]] = values[i];
        }
    }
}
