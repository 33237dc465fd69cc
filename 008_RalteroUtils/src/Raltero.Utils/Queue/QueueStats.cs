using System;
using Raltero.Utils.Diagnostics;

namespace Raltero.Utils.Queue
{
    /// <summary>
    /// Collects statistics about the usage of a queue.
    /// </summary>
    public class QueueStats
    {
        private int peakItems;
        private int nonWaitGets;
        private int nonWaitInserts;
        private IStatsCollector getWaitStats;
        private IStatsCollector insertWaitStats;
        private IStatsCollector lifetimeStats;
        private DateTime lastGetTime;
        private DateTime lastInsertTime;

        /// <summary>
        /// Creates a queue statistics information object.
        /// </summary>
        public QueueStats()
        {
            lastGetTime = lastInsertTime = DateTime.UtcNow;
            getWaitStats = new StatsCollector("queueGetWait");
            insertWaitStats = new StatsCollector("queueInsertWait");
            lifetimeStats = new StatsCollector("queueLifetime");
        }

        /// <summary>
        /// Gets the <see cref="IStatsCollector"/> for wait times to
        /// insert a value to the queue.
        /// </summary>
        public IStatsCollector InsertWaitStats
        {
            get { return insertWaitStats; }
        }

        /// <summary>
        /// Gets the <see cref="IStatsCollector"/> for wait times for
        /// retrieving a value from the queue.
        /// </summary>
        public IStatsCollector GetWaitStats
        {
            get { return getWaitStats; }
        }

        /// <summary>
        /// Called when an insert occurs and sets up metrics.
        /// </summary>
        /// <param name="queueCount">The number of items in the queue.</param>
        /// <param name="startWaitTime">The start wait time.</param>
        public void OnInsert(int queueCount, DateTime? startWaitTime)
        {
            if (queueCount > PeakItems)
            {
                PeakItems = queueCount;
            }

            LastInsertTime = DateTime.UtcNow;
            if (!startWaitTime.HasValue)
            {
                ++NonWaitInserts;
                return;
            }

            InsertWaitStats.Add((lastInsertTime - startWaitTime.Value).Ticks);
        }

        /// <summary>
        /// Called when a get operation occurs and records metrics.
        /// </summary>
        /// <param name="startWaitTime">The start wait time.</param>
        public void OnGet(DateTime? startWaitTime)
        {
            LastGetTime = DateTime.UtcNow;
            if (!startWaitTime.HasValue)
            {
                ++NonWaitGets;
                return;
            }

            GetWaitStats.Add((LastInsertTime - startWaitTime.Value).Ticks);
        }

        /// <summary>
        /// Gets or sets the highest number of items seen in the queue.
        /// </summary>
        public int PeakItems
        {
            get { return this.peakItems; }
            set { this.peakItems = value; }
        }

        /// <summary>
        /// Gets or sets the number of gets that didn't require waiting.
        /// </summary>
        public int NonWaitGets
        {
            get { return this.nonWaitGets; }
            set { this.nonWaitGets = value; }
        }

        /// <summary>
        /// Gets or sets the number of inserts that didn't require wait times.
        /// </summary>
        public int NonWaitInserts
        {
            get { return this.nonWaitInserts; }
            set { this.nonWaitInserts = value; }
        }

        /// <summary>
        /// Sets the last get time.
        /// </summary>
        public DateTime LastGetTime
        {
            set
            {
                lifetimeStats.Add((value - lastGetTime).Ticks);
                lastGetTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the last insert time.
        /// </summary>
        public DateTime LastInsertTime
        {
            get { return this.lastInsertTime; }
            set { this.lastInsertTime = value; }
        }
    }
}
