using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The game's error dialogs (TriPeaks.ShowErrorRestartDialog): one at a time, a fatal one (restart only) may still
    // replace an ignorable one, and after a fatal one no other is shown.
    public class ErrorDialogTests
    {
        [Fact]
        public void OnlyOneErrorDialogAtATimeAndNothingAfterAFatalOne()
        {
            GameObject root = new GameObject("TriPeaks");
            CoroutineHandle error = null, fatal = null;
            try
            {
                TriPeaks game = root.AddComponent<TriPeaks>();

                error = game.ShowErrorRestartDialog("error_sync_msg");            // waits for the dialog to exist
                Assert.NotNull(error);
                Assert.Null(game.ShowErrorRestartDialog("error_sync_msg"));
                Assert.Null(game.ShowAssetDownloadErrorRestartDialog());

                fatal = game.ShowErrorRestartDialog("error_fatal_msg", "");
                Assert.NotNull(fatal);
                Assert.Null(game.ShowErrorRestartDialog("error_fatal_msg", ""));
                Assert.Null(game.ShowErrorRestartDialog("error_sync_msg"));
            }
            finally
            {
                UpdateMgr.InstGuaranteed.StopSequence(error);
                UpdateMgr.InstGuaranteed.StopSequence(fatal);
                Object.DestroyImmediate(root);
            }
        }
    }
}
