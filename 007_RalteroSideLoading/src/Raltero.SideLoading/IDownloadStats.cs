/*
 * Declares a contract for download statistics: nullable start and completion times, byte and item
 * counts, completion and error rates, an untyped user object, and merging another instance through
 * Add.
 */
using System;
using UnityEngine;

namespace Raltero.SideLoading
{
    public interface IDownloadStats
    {
        void Add(IDownloadStats other);

        DateTime? WhenStarted { get; set; }

        DateTime? WhenCompleted { get; set; }

        TimeSpan? Duration { get; }

        float TotalSeconds { get; }

        ulong TotalBytes { get; set; }

        int TotalItems { get; }

        int CompletedItems { get; set; }

        int NonCompletedItems { get; set; }

	    float CompletionRate { get; }

	    float ErrorRate { get; }

    	object UserData { get; set; }
    }
}
