namespace Raltero.Core.Services
{
    using System;
    using Raltero.Api;
    using Raltero.Utils;
    using Raltero.Utils.Audit;
    using UnityEngine;

    /// <summary>
    /// Implementation of the <see cref="IUnityCacheService"/> interface.
    /// </summary>
    public class UnityCacheService : IUnityCacheService
    {
        /// <summary>
        /// The maximum size of the cache is 4096MB (4GB).
        /// </summary>
        private const long MaxCacheSize          = 4294967296L;

        /// <summary>
        /// The minimum size of the cache is 8MB.
        /// </summary>
        private const long MinCacheSize          = 8388608L;

        /// <summary>
        /// The maximum expiration is 150 days.
        /// </summary>
        private const long MaxAssetExpirationDays = 150L;

        /// <summary>
        /// The minimum expiration is 1 day.
        /// </summary>
        private const long MinAssetExpirationDays = 1L;

        /// <summary>
        /// How big we want our cache to be.
        /// </summary>
        private long cacheSize;

        /// <summary>
        /// Audit helper for tracking Unity Cache operations.
        /// </summary>
        private AuditHelper auditHelper;

        /// <summary>
        /// Initializes a new instance of the UnityCacheService class.
        /// </summary>
        /// <param name="enabled">If cache service is to be enabled.</param>
        /// <param name="cacheSize">How big to set the cache.</param>
        public UnityCacheService(bool enabled, long cacheSize)
        {
            this.auditHelper = new AuditHelper(this);
            this.auditHelper.AuditDebug("Create", "Creating Unity Cache Service", string.Format("Unity Cache Service Enabled={0}, Size={1}", enabled, cacheSize));
            this.cacheSize = cacheSize;
            this.Enabled = enabled;
        }

        /// <summary>
        /// Called when version is changed.
        /// </summary>
        /// <param name="version">The new version.</param>
        /// <returns>int representation of version</returns>
        public static int VersionToInt(Version version)
        {
            int compoundVersion = (version.Major & 255) << 24;
            compoundVersion = compoundVersion|((version.Minor & 255) << 16);
            compoundVersion = compoundVersion|((version.Build & 255) << 8);
            compoundVersion = compoundVersion|(version.Revision & 255);

            return compoundVersion;
        }

        /// <summary>
        /// Called when Clear Cache is called.
        /// </summary>
        /// <returns>
        /// true if successful, false otherwise.
        /// </returns>
        public bool ClearCache()
        {
            if (!this.Enabled)
            {
                return false;
            }

            this.auditHelper.Audit(AuditSeverity.Debug, "Remove", "Clear Cache", "Clearing Unity Cache");
            return Caching.CleanCache();
        }

        /// <summary>
        /// Determines whether the given asset with the given version is cached.
        /// </summary>
        /// <param name="asset">Name of asset.</param>
        /// <param name="version">The version.</param>
        /// <returns>
        /// true is asset is cached for given version, false otherwise.
        /// </returns>
        public bool IsCached(string asset, Version version)
        {
            Validation.CheckNotNull(version, "version");
            return this.IsCached(asset, VersionToInt(version));
        }

        /// <summary>
        /// Determines whether the given asset with the given version is cached.
        /// </summary>
        /// <param name="asset">Name of asset.</param>
        /// <param name="version">The version.</param>
        /// <returns>
        /// true if asset is cached for given version, false otherwise.
        /// </returns>
        public bool IsCached(string asset, int version)
        {
            Validation.CheckString(asset, "asset");
            Validation.CheckNotNegative(version, "version");

            if (!this.Enabled)
            {
                return false;
            }

            return Caching.IsVersionCached(asset, version);
        }

        /// <summary>
        /// Tells the cache the given asset version is in use.
        /// </summary>
        /// <param name="asset">The name of the asset.</param>
        /// <param name="version">The version.</param>
        /// <returns>
        /// true if successful, false otherwise.
        /// </returns>
        public bool MarkAsUsed(string asset, Version version)
        {
            Validation.CheckNotNull(version, "version");
            return this.MarkAsUsed(asset, VersionToInt(version));
        }

        /// <summary>
        /// Tells the cache the given asset version is in use.
        /// </summary>
        /// <param name="asset">The name of the asset.</param>
        /// <param name="version">The version.</param>
        /// <returns>
        /// true if successful, false otherwise.
        /// </returns>
        public bool MarkAsUsed(string asset, int version)
        {
            Validation.CheckString(asset, "asset");
            Validation.CheckNotNegative(version, "version");

            this.auditHelper.Audit(AuditSeverity.Debug, "Mark", "Mark as Used", string.Format("Mark Asset '{0}' in use (version={1})", asset, version));

            if (!this.Enabled)
            {
                return false;
            }

            return Caching.MarkAsUsed(asset, version);
        }

        /// <summary>
        /// Marks an asset as cached, for the purpose of tracking what is streamed into the cache and what is already there.
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="version">The version.</param>
        public void MarkAsCached(string asset, Version version)
        {
            Validation.CheckNotNull(version, "version");
            this.MarkAsCached(asset, VersionToInt(version));
        }

        /// <summary>
        /// Marks an asset as cached, for the purpose of tracking what is streamed into the cache and what is already there.
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="version">The version.</param>
        public void MarkAsCached(string asset, int version)
        {
            Validation.CheckString(asset, "asset");
            Validation.CheckNotNegative(version, "version");

            if (this.Enabled)
            {
                this.auditHelper.Audit(AuditSeverity.Debug, "Mark", "Mark as Cached", string.Format("Mark Asset '{0}' as in cache (version={1})", asset, version));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the cache is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled
        {
            get
            {
                return Caching.enabled;
            }

            private set
            {
                if (value != Caching.enabled)
                {
                    if (value)
                    {
                        this.auditHelper.Audit(AuditSeverity.Debug, "Enable", "Enable Unity Cache", "Enabling Unity Cache");
                    }
                    else
                    {
                        this.auditHelper.Audit(AuditSeverity.Debug, "Disable", "Disable Unity Cache", "Disabling Unity Cache");
                    }

                    Caching.enabled = value;
                }

                if (Caching.enabled)
                {
                    this.Size = this.cacheSize;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the cache is enabled and finished initializing.
        /// </summary>
        /// <value><c>true</c> if ready; otherwise, <c>false</c>.</value>
        public bool Ready
        {
            get
            {
                if (!this.Enabled)
                {
                    return false;
                }

                return Caching.ready;
            }
        }

        /// <summary>
        /// Gets or sets the maximum size of the cache in bytes.  If cache is disabled, returns zero.
        /// </summary>
        /// <value>The size.</value>
        public long Size
        {
            get
            {
                if (!this.Enabled)
                {
                    return 0;
                }

                return (long)Caching.maximumAvailableDiskSpace;
            }

            private set
            {
                Validation.CheckRangeInclusive(value, MinCacheSize, MaxCacheSize, "value");
                this.auditHelper.Audit(AuditSeverity.Debug, "Set", "Set Unity Cache Size", string.Format("Setting Unity Cache Size = {0}mb", value / 1048576));
                Caching.maximumAvailableDiskSpace = value;
            }
        }

        /// <summary>
        /// Gets the amount of free space available in the cache, in bytes.
        /// </summary>
        /// <value>The free space.</value>
        public long AvailableSpace
        {
            get
            {
                if (!this.Enabled)
                {
                    return 0;
                }

                return Caching.spaceFree;
            }
        }

        /// <summary>
        /// Gets amount of space used by the cache, in bytes.
        /// </summary>
        /// <value>Amount of space used.</value>
        public long UsedSpace
        {
            get
            {
                if (!this.Enabled)
                {
                    return 0;
                }

                return Caching.spaceOccupied;
            }
        }

        /// <summary>
        /// Gets the amount of time asset resources should stay alive, after they are marked as unused.
        /// </summary>
        /// <value>Amount of time.</value>
        public TimeSpan UnusedAssetLifetime
        {
            get { return TimeSpan.FromSeconds(Caching.expirationDelay); }
        }
    }
}
