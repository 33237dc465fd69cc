// Stand-in for the Unity engine: AndroidJavaObject and AndroidJavaClass, answering as a plain device: the activity and its package manager (no other app installed) and the local notification plugin (a notification is scheduled and kept); any other class is missing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        // the notifications the device holds scheduled, by id: title, message and delay in seconds
        public static readonly Dictionary<int, string> ScheduledNotifications = new Dictionary<int, string>();

        readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args) { m_ClassName = className; }

        Exception NoClass() { return new AndroidJavaException("java.lang.ClassNotFoundException: " + m_ClassName); }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            if (m_ClassName == "android.app.Activity" && methodName == "getPackageManager")
                return (ReturnType)(object)new AndroidJavaObject("android.content.pm.PackageManager");
            if (m_ClassName == "android.content.pm.PackageManager" && methodName == "getPackageInfo")
                throw new AndroidJavaException("android.content.pm.PackageManager$NameNotFoundException: " + args[0]);
            throw NoClass();
        }

        public void CallStatic(string methodName, params object[] args)
        {
            if (m_ClassName == "com.CFM.ELAN.ELANManager" && methodName == "FireNotification")
            {
                ScheduledNotifications[(int)args[3]] = args[0] + ": " + args[1] + " in " + args[2] + "s";
                Debug.Log("Device: notification " + args[3] + " scheduled: " + ScheduledNotifications[(int)args[3]]);
                return;
            }
            if (m_ClassName == "com.CFM.ELAN.ELANManager" && methodName == "CancelNotification")
            {
                ScheduledNotifications.Remove((int)args[0]);
                return;
            }
            throw NoClass();
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (m_ClassName == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
                return (FieldType)(object)new AndroidJavaObject("android.app.Activity");
            if (m_ClassName == "android.content.pm.PackageManager" && fieldName == "GET_ACTIVITIES")
                return (FieldType)(object)1;
            throw NoClass();
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
