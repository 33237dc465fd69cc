namespace Raltero.Utils.Events
{
    /// <summary>
    /// What happened to an item of a collection.
    /// </summary>
    public enum ItemChangeEventType
    {
        Added,
        Changed,
        Removed,
    }
}
