/*
 * Builds an analytics event describing a finished download batch from an IDownloadStats snapshot,
 * storing its figures as keyed values through the base event's indexer.
 * CreateDownloadAnalyticEvent picks the verb from the error and completion rates, then calls the
 * constructor, which copies the item label, counts, size and duration.
 */
using Raltero.Api;
using Raltero.SideLoading;
using Raltero.Utils;

namespace Raltero.Core.Services
{
    public class DownloadAnalyticEvent: AnalyticEvent
    {
        private static readonly AnalyticEventType DownloadStatsEventType = new AnalyticEventType("DownloadStats");
        
        public DownloadAnalyticEvent(IDownloadStats downloadStats, AnalyticEventVerb verb): base(AnalyticEventClass.Application, DownloadStatsEventType, verb)
        {
            Validation.CheckNotNull(downloadStats, "downloadStats");

            // Item is null when UserData is not a string, because the as cast yields null rather
            // than throwing.
            this.Item = downloadStats.UserData as string;
            this.CompletedItems = downloadStats.CompletedItems;
            this.FailedItems = downloadStats.NonCompletedItems;
            // Bytes become kilobytes by dividing by 1024, so 2,048,000 bytes are stored as 2000.0.
            this.TotalKilobytes = downloadStats.TotalBytes / 1024.0f;
            this.TotalSeconds = downloadStats.TotalSeconds;
        }

        /// <summary>
        /// These write-only properties exist only to put each figure under a fixed key; there is no
        /// getter to read them back.
        /// </summary>
        private string Item
        {
            set { this["item"] = value; }
        }

        private int CompletedItems
        {
            set { this["completedItems"] = value; }
        }

        private int FailedItems
        {
            set { this["failedItems"] = value; }
        }

        private float TotalKilobytes
        {
            set { this["totalKilobytes"] = value; }
        }

        private float TotalSeconds
        {
            set { this["totalSeconds"] = value; }
        }

        public static DownloadAnalyticEvent CreateDownloadAnalyticEvent(IDownloadStats downloadStats)
        {
            Validation.CheckNotNull(downloadStats, "downloadStats");

            DownloadAnalyticEvent analyticEvent;

            // The error rate is tested first, so a batch with ErrorRate 1.0 is reported as Failed
            // even if CompletionRate is also 1.0. A partial outcome, such as CompletionRate 0.8
            // with ErrorRate below 1.0, falls through to Complete.
            if (downloadStats.ErrorRate >= 1.0f)
            {
                analyticEvent = new DownloadAnalyticEvent(downloadStats, AnalyticEventVerb.Failed);
            }
            else if (downloadStats.CompletionRate >= 1.0f)
            {
                analyticEvent = new DownloadAnalyticEvent(downloadStats, AnalyticEventVerb.Success);
            }
            else
            {
                analyticEvent = new DownloadAnalyticEvent(downloadStats, AnalyticEventVerb.Complete);
            }

            return analyticEvent;
        }
    }
}
