namespace Raltero.SideLoading
{
    using System.Collections.Generic;
    using System.IO;
    using Raltero.Utils.Xml;

    /// <summary>
    /// Interface for a class that manages caching of dependencies.
    /// </summary>
    public interface IDependencyCacheManager : IEnumerable<KeyValuePair<DependencyKey, FileInfo>>
    {
        #region Methods

        void Add(DependencyKey key, FileInfo value);

        bool Contains(DependencyKey key);

        void Remove(DependencyKey key);

        /// <summary>
        /// Clears the dependency cache.
        /// </summary>
        void Clear();

        #endregion

        #region Properties

        IEnumerable<DependencyKey> Keys { get; }

        #endregion

        /// <summary>
        /// Given a file name, check if a dependency already exists in cache manager's manifest.
        /// </summary>
        /// <param name="name">File name to check</param>
        /// <returns>If file exist in Cache Manager's manifest, return the key of dependency, otherwise null</returns>
        DependencyKey GetContentByName(string name);

        /// <summary>
        /// Gets the files in the cache folder that match a search pattern (all files when null).
        /// </summary>
        IEnumerable<FileInfo> GetContent(string searchPattern);

        FileInfo this[DependencyKey key] { get; }
    }
}
