using System;

namespace Raltero.Utils.Weak
{
    /// <summary>
    /// Marks a stored field whose stored value may be missing or unreadable (older data): the load then keeps
    /// the field's default instead of failing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class WeaklyStoredAttribute : Attribute
    {
    }
}
