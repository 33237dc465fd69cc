/*
 * Plays a one-shot huge-win banner: draws the text, switches the animator states to "show", plays
 * the sound, and after 0.4 seconds switches back to "ready". Text and sound are kept in fields for
 * the sequence to read.
 */
using System.Collections;
using Ixviro.V1_0;
using EventStates = Ixviro.V1_1.EventStates;
using UnityEngine;

public class TriPeaksHugeWin : Dispatcher
{
    public static TriPeaksHugeWin Inst;
    public EventStates hugeWinEventstates; //ShowDialog ; animator will fire the event on exit so appState changes back to ready without having to send another message from here
    public TextField hugeWinText;
    private string currentText;
    private string currentSFX;
    private bool showInProgress;
    
    protected override void Awake()
    {
        base.Awake();
        if (Inst == null) Inst = this;
    }
    void OnDestroy()
    {
        if (Inst == this)
            Inst = null;
    }
    public void showHugeWin(string winText, string winSFX)
    {
        // Calls made while a banner is running are dropped, not queued.
        if (!showInProgress)
        {
            showInProgress = true;

            currentText = winText;
            currentSFX = winSFX;
            UpdateMgr.Inst.StartSequence(null, doShowHugeWin());
        }
    }

    IEnumerator doShowHugeWin()
    {
        hugeWinText.DrawLocalizedText(currentText);
        
        hugeWinEventstates.ChangeStateTo("show");

        Jukebox.Inst.PlaySFX(currentSFX);

        yield return WaitTimer.Wait(.4f);
        // The flag is cleared before returning to "ready", so a new banner can start from here on.
        showInProgress = false;
        hugeWinEventstates.ChangeStateTo("ready");
    }
}
