using System.Reflection;

// Shared settings of the sync data system.
public static class SyncDataManager
{
    // The fields of a namespace that hold its sync data.
    public static readonly BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
}
