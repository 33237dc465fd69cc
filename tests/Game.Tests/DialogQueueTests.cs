using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_1;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The pop-up queue: an alert shows at once, over anything; a dialog waits for the alerts and the dialogs before it;
    // a sub-dialog waits only for the alerts and goes before the dialogs still waiting.
    public class DialogQueueTests
    {
        readonly List<string> shown = new List<string>();
        readonly HashSet<string> open = new HashSet<string>();

        IEnumerator Show(string name)
        {
            shown.Add(name);
            open.Add(name);
            while (open.Contains(name))
            {
                yield return null;
            }
        }

        void Close(string name)
        {
            open.Remove(name);
            PlayerLoop.RunFrames(3, 0.1f);
        }

        [Fact]
        public void AlertsGoFirst_SubDialogsBeforeWaitingDialogs_DialogsInTurn()
        {
            Assert.NotNull(UpdateMgr.InstGuaranteed);
            GameObject go = new GameObject("PopoutDialogMgr");
            try
            {
                PopoutDialogMgr queue = go.AddComponent<PopoutDialogMgr>();
                queue.StartDialog(Show("shop"), SequenceType.Normal, true, DialogType.DIALOG);
                queue.StartDialog(Show("no connection"), SequenceType.Normal, true, DialogType.ALERT);
                queue.StartDialog(Show("daily bonus"), SequenceType.Normal, true, DialogType.DIALOG);
                queue.StartDialog(Show("confirm buy"), SequenceType.Normal, true, DialogType.SUB_DIALOG);
                queue.StartDialog(Show("session expired"), SequenceType.Normal, true, DialogType.ALERT);
                PlayerLoop.RunFrames(2, 0.1f);
                Assert.Equal(new[] { "shop", "no connection" }, shown);
                Assert.True(queue.HasDialogToShow);

                Close("no connection");
                Assert.Equal("session expired", shown[2]);
                Close("session expired");
                Assert.Equal(new[] { "shop", "no connection", "session expired", "confirm buy" }, shown);
                Close("shop");
                Assert.Equal(4, shown.Count);
                Close("confirm buy");
                Assert.Equal("daily bonus", shown[4]);
                Close("daily bonus");
                Assert.False(queue.HasDialogToShow);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(go);
            }
        }
    }
}
