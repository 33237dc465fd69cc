// Stand-in for the Unity engine: SystemInfo, QualitySettings, Caching and Profiler (plain values).
using System;

namespace UnityEngine
{
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }

    public sealed class SystemInfo
    {
        public static string deviceName { get { return "StandIn"; } }
        public static string deviceModel { get { return "StandIn Device"; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static string operatingSystem { get { return "Android OS 8.0.0 / API-26"; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string graphicsDeviceName { get { return "StandIn GPU"; } }
        public static string graphicsDeviceVersion { get { return "OpenGL ES 3.0"; } }
    }

    public sealed class QualitySettings
    {
        public static string[] names { get; set; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        static int s_Level = 3;
        public static int GetQualityLevel() { return s_Level; }
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; }
    }

    public sealed class Caching
    {
        public static bool enabled { get; set; } = true;
        public static bool ready { get { return true; } }
        public static long maximumAvailableDiskSpace { get; set; } = 4L * 1024 * 1024 * 1024;
        public static long spaceOccupied { get; internal set; }
        public static long spaceFree { get { return maximumAvailableDiskSpace - spaceOccupied; } }
        public static int expirationDelay { get; set; } = 150 * 24 * 3600;
        public static bool CleanCache() { spaceOccupied = 0; return true; }
        public static bool ClearCache() { return CleanCache(); }
        public static bool IsVersionCached(string url, int version) { return false; }
        public static bool IsVersionCached(string url, Hash128 hash) { return false; }
        public static bool MarkAsUsed(string url, int version) { return false; }
        public static bool MarkAsUsed(string url, Hash128 hash) { return false; }
    }

    [Serializable]
    public struct Hash128
    {
        readonly string m_Value;
        Hash128(string value) { m_Value = value; }
        public static Hash128 Parse(string hashString) { return new Hash128(hashString); }
        public override string ToString() { return m_Value ?? "00000000000000000000000000000000"; }
    }
}

namespace UnityEngine
{
    public sealed class Profiler
    {
        public static bool supported { get { return false; } }
        public static bool enabled { get; set; }
        public static int GetRuntimeMemorySize(UnityEngine.Object o) { return 0; }
        public static uint GetMonoHeapSize() { return (uint)System.GC.GetTotalMemory(false); }
        public static uint GetMonoUsedSize() { return (uint)System.GC.GetTotalMemory(false); }
    }
}
