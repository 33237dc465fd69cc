using System;

namespace Raltero.Api
{
    /// <summary>
    /// Provides an API to the RALTERO Library to interface with Unity's caching system.
    /// </summary>
    public interface IUnityCacheService
    {
        /// <summary>
        /// Determines whether cache mechanism is enabled for client use.
        /// </summary>
        bool Enabled { get; }
        /// <summary>
        /// Determines whether cache mechanism is ready to begin caching.
        /// </summary>
        bool Ready { get; }
        /// <summary>
        /// Gets actual size of the local repository
        /// </summary>
        long Size { get; }
        /// <summary>
        /// Gets the available space in the cache, not taking in account unused assets that will be cleared.
        /// </summary>
        long AvailableSpace { get; }
        /// <summary>
        /// Gets the space taken in the cache by used assets (not taking in account unused assets that still exist but will be cleared when space is needed)
        /// </summary>
        long UsedSpace { get; }
        
        /// <summary>
        /// Determines the amount of time for an asset to live in the cache without being used, before being marked as unused.
        /// </summary>
        TimeSpan UnusedAssetLifetime { get; }

        /// <summary>
        /// Clears the current cache
        /// </summary>
        /// <returns>True if all of the cache was cleared, false if unable to</returns>
        bool ClearCache();

        /// <summary>
        /// Determines <see langword="true" /> if <b>asset</b> with specified <b>version</b> is cached; otherwise <see langword="false" />
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="version">The version.</param>
        /// <returns>Returns <see langword="true" /> if asset with specified version is cached; otherwise <see langword="false" />.</returns>
        bool IsCached(string asset, Version version);
        /// <summary>
        /// Determines <see langword="true" /> if <b>asset</b> with specified <b>version</b> is cached; otherwise <see langword="false" />
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="version">The version.</param>
        /// <returns>Returns <see langword="true" /> if asset with specified version is cached; otherwise <see langword="false" />.</returns>
        bool IsCached(string asset, int version);
        /// <summary>
        /// Marks cached asset with specified <paramref name="version" /> as used.
        /// </summary>
        /// <param name="asset">The asset to mark.</param>
        /// <param name="version">The expected version of the asset bundle.</param>
        /// <returns><b>true</b> if file exists and version entry is available</returns>
        bool MarkAsUsed(string asset, Version version);
        /// <summary>
        /// Marks cached asset with specified <paramref name="version" /> as used.
        /// </summary>
        /// <param name="asset">The asset to mark.</param>
        /// <param name="version">The expected version of the asset bundle.</param>
        /// <returns><b>true</b> if file exists and version entry is available</returns>
        bool MarkAsUsed(string asset, int version);

        /// <summary>
        /// Marks the specified version of an asset as in-use by the cache system.
        /// </summary>
        /// <param name="asset">The specified asset</param>
        /// <param name="version">The specified version</param>
        void MarkAsCached(string asset, Version version);

        /// <summary>
        /// Marks the specified version of an asset as in-use by the cache system.
        /// </summary>
        /// <param name="asset">The specified asset</param>
        /// <param name="version">The specified version</param>
        void MarkAsCached(string asset, int version);
    }
}
