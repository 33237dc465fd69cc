using System;
using System.IO;
using Raltero.Api;
using Raltero.Utils;

/// <summary>
/// Tells the player when a download could not be written because the device storage is full.
/// </summary>
public static class OutOfDiskSpace
{
    // IOException.HResult of a full disk: ERROR_HANDLE_DISK_FULL and ERROR_DISK_FULL (Windows), ENOSPC (Unix)
    private static readonly int[] DiskFullHResults = { unchecked((int)0x80070027), unchecked((int)0x80070070), 28 };

    public static void ShowErrorIfFullDisk(Exception ex)
    {
        IOException ioException = ex as IOException;
        if (ioException == null || Array.IndexOf(DiskFullHResults, ioException.HResult) < 0)
        {
            return;
        }

        RalteroApplication app = RalteroApplication.Instance;
        if (app == null || !app.HasService(typeof(IMessageService)) || app.AsyncDispatch == null)
        {
            return;
        }

        // Downloads report from their own threads: show the message on the main thread.
        app.DispatchAsyncResult(result => app.MessageService.ShowError("Out of Space", ex), new AsyncCallResult(ex));
    }
}
