namespace Raltero.SideLoading
{
    using System;
    using Raltero.Utils;

    /// <summary>
    /// Represent stats about a download
    /// </summary>
    public class DownloadStats : IDownloadStats
    {
        /// <summary>
        /// Accumulate another set of stats into this one
        /// </summary>
        /// <param name="other">Stats to add</param>
        public void Add(IDownloadStats other)
        {
            Validation.CheckNotNull(other, "other");

            if (!this.WhenStarted.HasValue)
            {
                this.WhenStarted = other.WhenStarted;
            }

            this.TotalBytes += other.TotalBytes;
            this.CompletedItems += other.CompletedItems;
            this.NonCompletedItems += other.NonCompletedItems;
        }

        /// <summary>
        /// Returns Date Started downloading items
        /// </summary>
        public DateTime? WhenStarted { get; set; }

        /// <summary>
        /// Returns Date Time Completed 
        /// </summary>
        public DateTime? WhenCompleted { get; set; }

        /// <summary>
        /// Returns Duration for downloads
        /// </summary>
        public TimeSpan? Duration
        {
            get
            {
                if (this.WhenStarted.HasValue && this.WhenCompleted.HasValue)
                {
                    return this.WhenCompleted.Value - this.WhenStarted.Value;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets total time runningg
        /// </summary>
        public float TotalSeconds
        {
            get
            {
                var duration = this.Duration;
                if (!duration.HasValue)
                {
                    return 0;
                }

                return (float)duration.Value.TotalSeconds;
            }
        }

        /// <summary>
        /// Gets total bytes download
        /// </summary>
        public ulong TotalBytes { get; set; }

        /// <summary>
        /// Gets total items downloaded
        /// </summary>
        public int TotalItems 
        {
            get
            {
                return this.CompletedItems + this.NonCompletedItems;
            }
        }

        /// <summary>
        /// Gets successful download item count.
        /// </summary>
        public int CompletedItems { get; set; }

        /// <summary>
        /// Gets unsuccesful download item count.
        /// </summary>
        public int NonCompletedItems { get; set; }

        /// <summary>
        /// Gets successful download rate (compared to total items)
        /// </summary>
        public float CompletionRate
        {
            get
            {
                var totalItems = this.TotalItems;
                if (totalItems <= 0)
                {
                    return 0;
                }

                return (float)this.CompletedItems / (float)totalItems;
            }
        }

        /// <summary>
        /// Gets failed download rate 
        /// </summary>
        public float ErrorRate
        {
            get
            {
                var totalItems = this.TotalItems;
                if (totalItems <= 0)
                {
                    return 0;
                }

                return (float)this.NonCompletedItems / (float)totalItems;
            }
        }

        /// <summary>
        /// Gets or sets application specific field to cast to something else
        /// </summary>
        public object UserData { get; set; }
    }
}
