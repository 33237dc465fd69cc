using System.Collections.Generic;

namespace Raltero.SideLoading
{
    /// <summary>
    /// Dependency cache utils
    /// </summary>
    public static class DependencyCacheUtils
    {
        /// <summary>
        /// Removes all files in the cache that are not in the provided file key list.
        /// </summary>
        /// <param name="assetCache">The asset cache.</param>
        /// <param name="fileKeyList">The file key list.</param>
        public static void RemoveFilesInCacheNotInList(IDependencyCacheManager assetCache,
            IList<DependencyKey> fileKeyList)
        {
            // Stores all dependency keys currently in the cache
            var allFilesInCache = new List<DependencyKey>();

            // Grabs all file names within the cache
            var allFileNamesInCache = assetCache.GetContent(null);
            foreach (var fileInfo in allFileNamesInCache)
            {
                var key = assetCache.GetContentByName(fileInfo.Name);
                if (key != null)
                {
                    allFilesInCache.Add(key);
                }
            }

            // Stores all keys that should not be in the cache
            var filteredDependencyKeys = new List<DependencyKey>();
            foreach (var dependencyKey in allFilesInCache)
            {
                if (!fileKeyList.Contains(dependencyKey))
                {
                    filteredDependencyKeys.Add(dependencyKey);
                }
            }

            // Clean up assets in the cache not wanted
            foreach (var nonCachedContent in filteredDependencyKeys)
            {
                assetCache.Remove(nonCachedContent);
            }
        }
    }
}
