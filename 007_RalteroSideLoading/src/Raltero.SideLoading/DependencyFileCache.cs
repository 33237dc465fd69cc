namespace Raltero.SideLoading
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using Raltero.Utils;

    /// <summary>
    /// The manager for content local cache based on file system
    /// </summary>
    public class DependencyFileCache : IEnumerable<KeyValuePair<DependencyKey, FileInfo>>, IDependencyCacheManager
    {
        /// <summary>
        /// Extension for KEY files
        /// </summary>
        public const string CacheKeyExtension = ".key";

        /// <summary>
        /// Separator for version upon KEY file creation
        /// </summary>
        private const char VersionSeparator = '-';

        /// <summary>
        /// Extension for temp files
        /// </summary>
        public const string TempFileExtension = ".tmp";

        /// <summary>
        /// Appended to file under deletion
        /// </summary>
        public const string DeleteFileExtension = ".delete";

        /// <summary>
        /// Map of dependency keys to their files on disk
        /// </summary>
        private Dictionary<DependencyKey, FileInfo> cache;

        /// <summary>
        /// Create a local cache manager.
        /// </summary>
        /// <param name="cachePath">Path to where game files are stored</param>
        public DependencyFileCache(string cachePath)
        {
            Validation.CheckString(cachePath, "cachePath");

            this.CachePath = cachePath;

            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }
            else
            {
                this.Scan();
            }
        }

        /// <summary>
        /// Formats the file name for the file that holds the name and version of an instance of <see cref="DependencyKey"/> 
        /// </summary>
        /// <param name="key">A <see cref="DependencyKey"/> for which we want the file name</param>
        /// <returns>File name</returns>
        public static string GetKeyFileName(DependencyKey key)
        {
            return string.Format("{0}-{1}{2}", key.Name, key.Version, CacheKeyExtension);
        }

        /// <summary>
        /// The cache path
        /// </summary>
        public string CachePath { get; private set; }

        /// <summary>
        /// Delete file iff file exists, suppressing any exceptions.
        /// </summary>
        /// <param name="fileName">file to be deleted if file exists</param>
        private void DeleteQuietly(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            catch
            {
                // Nevermind exception
            }
        }

        /// <summary>
        /// Keep a cache of DependencyKey objects mapping to their path on disk.
        /// </summary>
        private Dictionary<DependencyKey, FileInfo> Cache
        {
            get
            {
                lock (this)
                {
                    if (this.cache == null)
                    {
                        this.cache = new Dictionary<DependencyKey, FileInfo>();
                    }
                }

                return this.cache;
            }
        }

        /// <summary>
        /// Method moves the file to specified filename. Even if destination file with name already exists. 
        /// </summary>
        /// <param name="name">filename to move to</param>
        /// <param name="fileInfo">file to move</param>
        private void ForceMove(string name, FileInfo fileInfo)
        {
            var filename = Path.Combine(this.CachePath, name);
            var tempFullPath = filename + DeleteFileExtension;

            if (File.Exists(filename))
            {
                this.DeleteQuietly(tempFullPath);
                File.Move(filename, tempFullPath);
            }

            try
            {
                File.Move(fileInfo.FullName, filename);
                this.DeleteQuietly(tempFullPath);
            }
            catch (Exception)
            {
                if (File.Exists(tempFullPath))
                {
                    try
                    {
                        File.Move(tempFullPath, filename);
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Returns path to where the key file is
        /// </summary>
        /// <param name="key">Key used to describe dependencies</param>
        /// <returns>Name of key file</returns>
        private string GetKeyFilePath(DependencyKey key)
        {
            return Path.Combine(this.CachePath, GetKeyFileName(key));
        }

        /// <summary>
        /// Create ths Key file used to track dependencies cached
        /// </summary>
        /// <param name="key">Description of dependency</param>
        private void CreateKeyFile(DependencyKey key)
        {
            var keyFileName = this.GetKeyFilePath(key);

            if (!File.Exists(keyFileName))
            {
                File.Create(keyFileName).Close();
            }
        }

        /// <summary>
        /// move file to local cache and refresh file with latest caching.
        /// </summary>
        /// <param name="key">
        /// Description of dependency
        /// </param>
        /// <param name="fileInfo">arg with file info to move</param>
        private void CacheDependency(DependencyKey key, FileInfo fileInfo)
        {
            this.CreateKeyFile(key);

            this.ForceMove(key.Name, fileInfo);

            this.Cache[key] = new FileInfo(Path.Combine(this.CachePath, key.Name));
        }

        /// <summary>
        /// Scan the cache path for dependencies
        /// </summary>
        private void Scan()
        {
            var dirInfo = new DirectoryInfo(this.CachePath);
            foreach (var file in dirInfo.GetFiles())
            {
                if (file.Extension == CacheKeyExtension)
                {
                    var keyFilename = Path.GetFileNameWithoutExtension(file.Name);
                    var separatorIndex = keyFilename.LastIndexOf(VersionSeparator);
                    if (separatorIndex > 0)
                    {
                        Version version;
                        try
                        {
                            version = new Version(keyFilename.Substring(separatorIndex + 1));
                        }
                        catch (Exception)
                        {
                            this.DeleteQuietly(file.FullName);
                            continue;
                        }

                        var filename = keyFilename.Substring(0, separatorIndex);

                        if (File.Exists(Path.Combine(this.CachePath, filename)))
                        {
                            this.Cache.Add(new DependencyKey(filename, version), new FileInfo(Path.Combine(this.CachePath, filename)));
                        }
                        else
                        {
                            this.DeleteQuietly(file.FullName);
                        }
                    }
                    else
                    {
                        this.DeleteQuietly(file.FullName);
                    }
                }
                else if (file.Extension == TempFileExtension)
                {
                    this.DeleteQuietly(file.FullName);
                }
            }
        }

        /// <summary>
        /// Retrieve the active key for a given key
        /// </summary>
        /// <param name="key">
        /// keyobject
        /// </param>
        /// <returns>
        /// Active definition to replace the keyobject with
        /// </returns>
        private DependencyKey GetActiveKey(DependencyKey key)
        {
            foreach (var dependencyKey in this.Keys)
            {
                if (string.Compare(dependencyKey.Name, key.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return dependencyKey;
                }
            }

            return null;
        }

        /// <summary>
        /// Remove the given dependency from cache
        /// </summary>
        /// <param name="key">
        /// to delete
        /// </param>
        public void Remove(DependencyKey key)
        {
            Validation.CheckNotNull(key, "key");

            if (this.Cache.ContainsKey(key))
            {
                this.Cache.Remove(key);
                this.DeleteQuietly(this.GetKeyFilePath(key));
                this.DeleteQuietly(Path.Combine(this.CachePath, key.Name));
            }
        }

        /// <summary>
        /// Remove all dependencies from the cache
        /// </summary>
        public void Clear()
        {
            IList<DependencyKey> keys = new List<DependencyKey>(this.Cache.Keys);

            foreach (var key in keys)
            {
                this.Remove(key);
            }
        }

        /// <summary>
        /// Adds a dependency to the cache
        /// </summary>
        /// <param name="key">
        /// Dependency key
        /// </param>
        /// <param name="fileInfo">
        /// File representation of dependency
        /// </param>
        public void Add(DependencyKey key, FileInfo fileInfo)
        {
            Validation.CheckNotNull(key, "key");
            Validation.CheckExists(fileInfo, "fileInfo");

            if (this.Cache.ContainsKey(key))
            {
                this.ForceMove(key.Name, fileInfo);

                return;
            }

            var activeKey = this.GetActiveKey(key);
            if (activeKey != null)
            {
                this.Remove(activeKey);
            }

            this.CacheDependency(key, fileInfo);
        }

        /// <summary>
        /// Check to see if the cache contains the given dependency
        /// </summary>
        /// <param name="key">
        /// the key to search for
        /// </param>
        /// <returns>
        /// True iff the give key resides in the cache
        /// </returns>
        public bool Contains(DependencyKey key)
        {
            Validation.CheckNotNull(key, "key");

            return this.Cache.ContainsKey(key);
        }

        /// <summary>
        /// GetContentByName is the content associated with a given key from the cache. Return null if not found
        /// </summary>
        /// <param name="name">
        /// name to search for
        /// </param>
        /// <returns>
        /// The matching dependency key for the given name
        /// </returns>
        public DependencyKey GetContentByName(string name)
        {
            foreach (var key in this.Cache.Keys)
            {
                if (key.Name == name)
                {
                    return key;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the files in the cache folder that match a search pattern (all files when null).
        /// </summary>
        /// <param name="searchPattern">
        /// file name pattern, null for all files
        /// </param>
        /// <returns>
        /// The matching files
        /// </returns>
        public IEnumerable<FileInfo> GetContent(string searchPattern)
        {
            return new DirectoryInfo(this.CachePath).GetFiles(searchPattern ?? "*");
        }

        /// <summary>
        /// Get enumerable of cached keys.
        /// </summary>
        public IEnumerable<DependencyKey> Keys
        {
            get { return this.Cache.Keys; }
        }

        /// <summary>
        /// Index into the cache
        /// </summary>
        /// <param name="key">
        /// key to retrieve
        /// </param>
        /// <returns>
        /// The file associated with the given key or null if not found
        /// </returns>
        public FileInfo this[DependencyKey key]
        {
            get
            {
                FileInfo result;
                this.Cache.TryGetValue(key, out result);

                return result;
            }
        }

        /// <summary>
        /// Support iteration over the managed content
        /// </summary>
        /// <returns>Enumerator instance</returns>
        public IEnumerator GetEnumerator()
        {
            return this.Cache.GetEnumerator();
        }

        /// <summary>
        /// Support iteration over the managed content
        /// </summary>
        /// <returns>Typed enumerator instance</returns>
        IEnumerator<KeyValuePair<DependencyKey, FileInfo>> IEnumerable<KeyValuePair<DependencyKey, FileInfo>>.GetEnumerator()
        {
            return this.Cache.GetEnumerator();
        }
    }
}
