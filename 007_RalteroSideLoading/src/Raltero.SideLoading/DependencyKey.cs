namespace Raltero.SideLoading
{
    using System;
    using Raltero.Utils;

    /// <summary>
    /// Used to hold the key information for dependencies
    /// </summary>
    public class DependencyKey : IEquatable<DependencyKey>
    {
        /// <summary>
        /// Create key with name and version information
        /// </summary>
        /// <param name="name">
        /// Key for dependency
        /// </param>
        /// <param name="version">
        /// version of dependency
        /// </param>
        public DependencyKey(string name, Version version)
        {
            Validation.CheckString(name, "name");
            Validation.CheckNotNull(version, "version");

            this.Name = name;
            this.Version = version;
        }

        /// <summary>
        /// Two keys are equal iff their names are equal and their version numbers are equal
        /// </summary>
        /// <param name="key1">First key to compare</param>
        /// <param name="key2">Second key to compare</param>
        /// <returns>True value iff both keys are equal</returns>
        public static bool operator ==(DependencyKey key1, DependencyKey key2)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(key1, key2))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (ReferenceEquals(key1, null) || ReferenceEquals(key2, null))
            {
                return ReferenceEquals(key1, key2);
            }

            // Return true if the fields match:
            return string.Compare(key1.Name, key2.Name, StringComparison.InvariantCultureIgnoreCase) == 0 && key1.Version == key2.Version;
        }

        /// <summary>
        /// Two keys are unequal iff their names are unequal or iff their version numbers are unequal
        /// </summary>
        /// <param name="key1">First key to compare</param>
        /// <param name="key2">Second key to compare</param>
        /// <returns>True value iff both keys are unequal</returns>
        public static bool operator !=(DependencyKey key1, DependencyKey key2)
        {
            return !(key1 == key2);
        }

        /// <summary>
        /// Get name of dependency
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Get version of dependency
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        /// Compare two keys, key1's name must be equal to key2's name, and key1's version must be the 
        /// same as key2's version.
        /// </summary>
        /// <param name="obj">Second argument to compare against</param>
        /// <returns>True iff both arguments are equal, false otherwise</returns>
        public override bool Equals(object obj)
        {
            return this == (obj as DependencyKey);
        }

        /// <summary>
        /// Generate hash code as formula of name and version attributes
        /// </summary>
        /// <returns>Generated Hash code</returns>
        public override int GetHashCode()
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.Name) ^ this.Version.GetHashCode();
        }

        /// <summary>
        /// Format key object as description
        /// </summary>
        /// <returns>Description with all members of a key (not binding)</returns>
        public override string ToString()
        {
            return string.Format("Name={0}, Version={1}", this.Name, this.Version);
        }

        /// <summary>
        /// Method useful in generics with EqualityComparer
        /// </summary>
        /// <param name="other"> argument against this instance with equality</param>
        /// <returns> value true iff this instance equals other</returns>
        public bool Equals(DependencyKey other)
        {
            return this == other;
        }
    }
}
