// Stand-in for the Unity engine: AndroidJavaObject and AndroidJavaClass (there is no Java VM here: every call fails as for a missing class).
using System;

namespace UnityEngine
{
    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args) { m_ClassName = className; }

        Exception NoClass() { return new AndroidJavaException("java.lang.ClassNotFoundException: " + m_ClassName); }

        public ReturnType Call<ReturnType>(string methodName, params object[] args) { throw NoClass(); }
        public void CallStatic(string methodName, params object[] args) { throw NoClass(); }
        public FieldType GetStatic<FieldType>(string fieldName) { throw NoClass(); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
