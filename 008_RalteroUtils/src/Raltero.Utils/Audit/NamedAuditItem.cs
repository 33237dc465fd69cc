namespace Raltero.Utils.Audit
{
    /// <summary>
    /// A named item of an audit (event class, type, verb ...); items with the same name are equal.
    /// </summary>
    public class NamedAuditItem
    {
        protected NamedAuditItem(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            NamedAuditItem other = obj as NamedAuditItem;
            return !ReferenceEquals(other, null) && string.Equals(Name, other.Name);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }

        public static bool operator ==(NamedAuditItem left, NamedAuditItem right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(NamedAuditItem left, NamedAuditItem right)
        {
            return !(left == right);
        }

        public static explicit operator string(NamedAuditItem item)
        {
            return ReferenceEquals(item, null) ? null : item.Name;
        }
    }
}
