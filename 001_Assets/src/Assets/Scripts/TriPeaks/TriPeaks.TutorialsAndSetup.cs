/*
 * Runs the scripted first-time tutorials as coroutines, sets up the map or the level-1 onboarding
 * once network sync finishes, builds the card deck, and gates input and power-up purchases. Each
 * tutorial coroutine switches the four input-check flags on the TriPeaksTutorial singleton, waits
 * on timers, arrow coroutines, game counters or wait flags that other code clears, then moves
 * tutorialState on and saves it. DoStartMap waits for GAENetworkUtil sync and offers a retry
 * dialog when sync fails or times out. It then either starts the level-1 playfield or presents the
 * island of the last played track and level behind the loading clouds. DoInitDeck finds or creates
 * the CachedCards holder, fills its card arrays from a prefab, shuffles the standard cards and
 * creates the playfields on first use. The Can* checks and the purchase callbacks read and update
 * the same shared fields: the card-move coroutine, the flick times, myActivePowerUps and
 * savedData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Core;
using Raltero.Metrics;
using Raltero.Utils.Events;
using Ixviro;
using Ixviro.V1_0;
using Ixviro.V1_1;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public partial class TriPeaks : Dispatcher
{
    /// <summary>
    /// First tutorial. It starts with every input kind blocked. It walks the player through
    /// playable-card taps until no moves are left, then asks for a stock tap, and only then
    /// re-enables input and sets the saved state to Tutorial2Streak.
    /// </summary>
    private System.Collections.IEnumerator DoTutorialSequence1Basic()
    {
        StopTimers();
        TripeaksAnalyticsV2.SentFtueEvent("tutorial1", 0);

        TriPeaksTutorial myTutorial = TriPeaksTutorial.Inst;
        // All four flags start false and are switched on one at a time as the text asks for each
        // action, so the player can only do what the current step describes.
        myTutorial.checkPlayablePFCardInput = false;
        myTutorial.checkStockCardInput = false;
        myTutorial.checkUndoInput = false;
        myTutorial.checkWildCardInput = false;

        myTutorial.Show(Text.Inst["welcome_tutorial"]);
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");
        yield return WaitTimer.Wait(3.125f);

        myTutorial.ChangeTutorialText(Text.Inst["tap_tutorial"]);
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");
        yield return WaitTimer.Wait(1.5f);

        myTutorial.checkPlayablePFCardInput = true;

        CoroutineHandle arrowCoro = null;
        // When no playfield card can be played, the arrow step is skipped and the sequence goes
        // straight on. There is then nothing to point at.
        if(AnyMovesLeft(false))
        {
            arrowCoro = UpdateMgr.Inst.StartSequence(null, DoTutorialArrows(TutorialArrowType.PlayablePFCards), SequenceType.Normal, true);
            // Polls once per frame until the arrow coroutine reports done.
            while(!arrowCoro.IsDone)
            {
                yield return null;
            }
        }

        TripeaksAnalyticsV2.SentFtueEvent("tutorial1", 1);

        // Playfield input is off while the text changes and comes back 0.2 s later, partway
        // through the 2 s pause.
        myTutorial.checkPlayablePFCardInput = false;

        myTutorial.ChangeTutorialText(Text.Inst["encouraging_tutorial_01"]);
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");
        yield return WaitTimer.Wait(0.2f);
        myTutorial.checkPlayablePFCardInput = true;
        yield return WaitTimer.Wait(1.8f);

        if (AnyMovesLeft(false))
        {
            arrowCoro = UpdateMgr.Inst.StartSequence(null, DoTutorialArrows(TutorialArrowType.PlayablePFCards), SequenceType.Normal, true);
            // This loop also ends when the playfield runs out of moves, not only when the arrow
            // coroutine finishes.
            while (!arrowCoro.IsDone && AnyMovesLeft(false))
            {
                yield return null;
            }
        }
        TriPeaksTutorial.Inst.HideArrow();

        // The same arguments are used wherever a tutorial hands free play back to the player:
        // here, in the streak sequence and at the end of the undo sequence.
        PlayerAssist(int.MaxValue, 3, 6f);

        // Holds here until no playfield moves remain, so the stockpile step only appears once
        // drawing from the stock is the player's only option.
        while (AnyMovesLeft(false))
        {
            yield return null;
        }

        TripeaksAnalyticsV2.SentFtueEvent("tutorial1", 2);

        assistTimer = 0;
        TriPeaksTutorial.Inst.HideArrow();
        myTutorial.ChangeTutorialText(Text.Inst["stockpile_tutorial"]);
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");
        myTutorial.checkStockCardInput = true;
        // The flag is cleared by other code when the stock card is taken. The loop has no timeout.
        myTutorial.waitForActionStockCard = true;
        while (myTutorial.waitForActionStockCard)
        {
            // assistTimer is written back to float.MaxValue every frame of the wait, so any change
            // made to it elsewhere during the wait is overwritten until the stock card is taken.
            assistTimer = float.MaxValue;
            yield return null;
        }

        TripeaksAnalyticsV2.SentFtueEvent("tutorial1", 3);

        myTutorial.ChangeTutorialText(Text.Inst["encouraging_tutorial_02"]);
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");
        yield return WaitTimer.Wait(5f);

        myTutorial.Hide();
        myTutorial.checkPlayablePFCardInput = true;
        myTutorial.checkStockCardInput = true;
        StartTimers();
        // The new state is saved straight away with GamePrefs.Save, so the next tutorial stage is
        // the streak one.
        myTutorial.tutorialState = TriPeaksTutorial.TutorialState.Tutorial2Streak;
        GamePrefs.Save(myTutorial.savedData, true);
    }

    /// <summary>
    /// Streak tutorial. Its texts are keyed on currentCardStreak. With streak thresholds 2, 4, 10,
    /// 12 and 15, the second text shows at 2 and hides at 4. The third text shows at 10 and hides
    /// at 12, and the closing texts show at 15. Stock input stays blocked until the last text.
    /// </summary>
    private System.Collections.IEnumerator DoTutorialSequence2Streak()
    {
        StopTimers();
        TripeaksAnalyticsV2.SentFtueEvent("tutorial2", 0);

        TriPeaksTutorial myTutorial = TriPeaksTutorial.Inst;
        myTutorial.checkPlayablePFCardInput = true;
        myTutorial.checkStockCardInput = false;
        myTutorial.checkUndoInput = false;
        myTutorial.checkWildCardInput = false;

        myTutorial.Show(Text.Inst["streak_tutorial_01"]);
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");

        yield return WaitTimer.Wait(1.0f);

        CoroutineHandle arrowCoro = UpdateMgr.Inst.StartSequence(null, DoTutorialArrows(TutorialArrowType.PlayablePFCards), SequenceType.Normal, true);
        while (!arrowCoro.IsDone)
        {
            yield return null;
        }

        PlayerAssist(int.MaxValue, 3, 6f);

        // No timeout: the sequence stays on each step until the streak counter, updated elsewhere,
        // reaches the threshold.
        while (currentCardStreak < 2)
        {
            yield return null;
        }

        TripeaksAnalyticsV2.SentFtueEvent("tutorial2", 1);

        myTutorial.ChangeTutorialText(Text.Inst["streak_tutorial_02"]);
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");

        while (currentCardStreak < 4)
            yield return null;

        myTutorial.Hide();

        while (currentCardStreak < 10)
            yield return null;

        TripeaksAnalyticsV2.SentFtueEvent("tutorial2", 2);

        myTutorial.Show(Text.Inst["streak_tutorial_03"]);
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");

        while (currentCardStreak < 12)
            yield return null;

        myTutorial.Hide();

        while (currentCardStreak < 15)
            yield return null;

        TripeaksAnalyticsV2.SentFtueEvent("tutorial2", 3);

        myTutorial.Show(Text.Inst["streak_tutorial_04"]);
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");
        yield return WaitTimer.Wait(3f);

        myTutorial.ChangeTutorialText(Text.Inst["streak_star_tutorial"]);
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");
        // Stock input is enabled only here, together with the star text, 15 cards into the streak.
        myTutorial.checkStockCardInput = true;
        yield return WaitTimer.Wait(5f);

        myTutorial.Hide();

        StartTimers();
        myTutorial.tutorialState = TriPeaksTutorial.TutorialState.Tutorial3Totem;
        GamePrefs.Save(myTutorial.savedData, true);
    }

    /// <summary>
    /// This tiki text and the black, flower-blossom and volcano ones below share one pattern: show
    /// a text for 6 s and hide it. None of them touch the input flags or the saved state.
    /// </summary>
    private System.Collections.IEnumerator DoTutorialSequence1RedTiki()
    {
        TriPeaksTutorial myTutorial = TriPeaksTutorial.Inst;

        myTutorial.Show(Text.Inst["red_tiki_tutorial"]);

        yield return WaitTimer.Wait(6f);

        myTutorial.Hide();
    }

    private System.Collections.IEnumerator DoTutorialSequence2BlackTiki()
    {
        TriPeaksTutorial myTutorial = TriPeaksTutorial.Inst;

        myTutorial.Show(Text.Inst["black_tiki_tutorial"]);

        yield return WaitTimer.Wait(6f);

        myTutorial.Hide();
    }

    /// <summary>
    /// Golden tiki tutorial. It blocks every input, shows the text, and asks for exactly one
    /// playfield card through waitForActionPFCard and PlayerAssist. It then re-enables the other
    /// three input kinds, and playable-card input is left on.
    /// </summary>
    private System.Collections.IEnumerator DoTutorialSequence3GoldenTiki()
    {
        TriPeaksTutorial myTutorial = TriPeaksTutorial.Inst;
        myTutorial.checkPlayablePFCardInput = false;
        myTutorial.checkStockCardInput = false;
        myTutorial.checkUndoInput = false;
        myTutorial.checkWildCardInput = false;

        yield return WaitTimer.Wait(1.5f);

        myTutorial.Show(Text.Inst["golden_tiki_tutorial"]);

        yield return WaitTimer.Wait(1f);

        myTutorial.waitForActionPFCard = true;
        PlayerAssist(1, 0, 0, true);

        // Playfield input is enabled one frame after the assist call, not on the same frame.
        yield return null;

        myTutorial.checkPlayablePFCardInput = true;

        // waitForActionPFCard is cleared elsewhere once the card is played. Until then the
        // sequence waits with no timeout.
        while (myTutorial.waitForActionPFCard)
        {
            yield return null;
        }

        myTutorial.Hide();
        myTutorial.checkStockCardInput = true;
        myTutorial.checkUndoInput = true;
        myTutorial.checkWildCardInput = true;
    }

    private System.Collections.IEnumerator DoTutorialSequence4FlowerBlossomTiki()
    {
        TriPeaksTutorial myTutorial = TriPeaksTutorial.Inst;

        myTutorial.Show(Text.Inst["flower_blossom_tutorial"]);

        yield return WaitTimer.Wait(6f);

        myTutorial.Hide();
    }

    private System.Collections.IEnumerator DoTutorialSequence5VolcanoTiki()
    {
        TriPeaksTutorial myTutorial = TriPeaksTutorial.Inst;

        myTutorial.Show(Text.Inst["volcano_tutorial"]);

        yield return WaitTimer.Wait(6f);

        myTutorial.Hide();
    }

    /// <summary>
    /// Undo tutorial. It leaves normal play running until missedACard is set elsewhere. Then it
    /// blocks all input and the buy-wild button, gives an Undo through the Undo UI, and points at
    /// it with arrows before restoring input.
    /// </summary>
    private System.Collections.IEnumerator DoTutorialSequence4Undo()
    {
        TriPeaksTutorial myTutorial = TriPeaksTutorial.Inst;
        myTutorial.checkPlayablePFCardInput = true;
        myTutorial.checkStockCardInput = true;
        myTutorial.checkUndoInput = false;
        myTutorial.checkWildCardInput = true;

        // Cleared before watching, so a miss recorded before this sequence started does not
        // trigger it.
        missedACard = false;
        while (!missedACard)
        {
            // A redeal ends the sequence early. The flags set above stay as they are, with undo
            // input off, and tutorialState is not changed.
            if (redealing)
            {
                yield break;
            }
            yield return null;
        }
        missedACard = false;
        myTutorial.checkPlayablePFCardInput = false;
        myTutorial.checkStockCardInput = false;
        myTutorial.checkWildCardInput = false;
        myTutorial.checkUndoInput = false;
        TriPeaksWildUI.Inst.disableBuyWildButton = true;

        myTutorial.Show("Oh! You missed a move there...");
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");
        yield return WaitTimer.Wait(3f);

        myTutorial.ChangeTutorialText("Here is a free Undo to help you out!\nUse Undos to go back to your last move!");
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");
        TriPeaksWildUI.Inst.ShowUndoUI();
        yield return WaitTimer.Wait(1f);

        // The state is saved as NoTutorial before the player has used the Undo. If the session
        // ends during the arrow step, this tutorial is not shown again.
        myTutorial.tutorialState = TriPeaksTutorial.TutorialState.NoTutorial;
        GamePrefs.Save(myTutorial.savedData, true);
        yield return WaitTimer.Wait(1f);
        CoroutineHandle arrowCoro = UpdateMgr.Inst.StartSequence(null, DoTutorialArrows(TutorialArrowType.Undo), SequenceType.Normal, true);
        // As in the totem sequence, one frame passes after the arrow coroutine starts before the
        // matching input is enabled.
        yield return null;
        myTutorial.checkUndoInput = true;
        myTutorial.waitForActionUndo = true;
        while (!arrowCoro.IsDone)
        {
            yield return null;
        }
        myTutorial.checkPlayablePFCardInput = true;
        myTutorial.checkStockCardInput = true;
        myTutorial.checkWildCardInput = true;
        // The buy-wild button and the other inputs come back only after the undo arrow step
        // completes.
        TriPeaksWildUI.Inst.disableBuyWildButton = false;

        myTutorial.ChangeTutorialText("Good job! Use Undos to help you\nwhen you make a mistake!");
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");
        yield return WaitTimer.Wait(5f);

        myTutorial.Hide();
        PlayerAssist(int.MaxValue, 3, 6f);
    }

    /// <summary>
    /// Totem tutorial. It runs two tap rounds, each guarded by an arrow coroutine and
    /// waitForActionPFCard. It ends with every input on, timers restarted and the saved state set
    /// to NoTutorial.
    /// </summary>
    private System.Collections.IEnumerator DoTutorialSequenceTotem()
    {
        StopTimers();
        TriPeaksTutorial myTutorial = TriPeaksTutorial.Inst;
        myTutorial.checkPlayablePFCardInput = false;
        myTutorial.checkStockCardInput = false;
        myTutorial.checkUndoInput = false;
        myTutorial.checkWildCardInput = false;

        myTutorial.Show(Text.Inst["totem_welcome"]);
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");
        // These two waits run back to back, giving 5.25 s on the welcome text.
        yield return WaitTimer.Wait(2.125f);
        yield return WaitTimer.Wait(3.125f);

        myTutorial.ChangeTutorialText(Text.Inst["totem_tap"]);
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");
        yield return WaitTimer.Wait(1.5f);

        CoroutineHandle arrowCoro = UpdateMgr.Inst.StartSequence(null, DoTutorialArrows(TutorialArrowType.PlayablePFCards), SequenceType.Normal, true);
        yield return null;
        myTutorial.checkPlayablePFCardInput = true;
        myTutorial.waitForActionPFCard = true;

        while (!arrowCoro.IsDone)
        {
            yield return null;
        }

        // Both the input flag and the wait flag are cleared between rounds. Taps are then blocked
        // while the encouragement text shows, and the second round begins from the same state as
        // the first.
        myTutorial.checkPlayablePFCardInput = false;
        myTutorial.waitForActionPFCard = false;

        myTutorial.ChangeTutorialText(Text.Inst["totem_encourage_01"]);
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");
        yield return WaitTimer.Wait(3.125f);

        arrowCoro = UpdateMgr.Inst.StartSequence(null, DoTutorialArrows(TutorialArrowType.PlayablePFCards), SequenceType.Normal, true);
        yield return null;
        myTutorial.checkPlayablePFCardInput = true;
        myTutorial.waitForActionPFCard = true;

        while (!arrowCoro.IsDone)
        {
            yield return null;
        }

        myTutorial.ChangeTutorialText(Text.Inst["totem_encourage_02"]);
        Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick");
        yield return WaitTimer.Wait(6f);

        myTutorial.Hide();
        myTutorial.checkPlayablePFCardInput = true;
        myTutorial.checkStockCardInput = true;
        myTutorial.checkUndoInput = true;
        myTutorial.checkWildCardInput = true;
        StartTimers();
        myTutorial.tutorialState = TriPeaksTutorial.TutorialState.NoTutorial;
        GamePrefs.Save(myTutorial.savedData, true);
    }

    /// <summary>
    /// Restarts the game when the user is deactivated, unless disableRestartFromUserDeactivate is
    /// set.
    /// </summary>
    static void HandleUserDeactivated(object sender, ValueChangedEventArgs<IUser> e)
    {
        if (!disableRestartFromUserDeactivate)
        {
            restartGameInternal();
        }
    }

    /// <summary>
    /// Restarts the app on every session timeout, with no condition.
    /// </summary>
    private static void HandleSessionTimeout(object sender, EventArgs eventArgs)
    {
        RestartApp();
    }

    /// <summary>
    /// sender is not used. The method only starts the DoStartMap sequence.
    /// </summary>
    public void SetupMap(Dispatcher sender)
    {
        UpdateMgr.Inst.StartSequence(DoStartMap(), SequenceType.Normal, true);
    }

    /// <summary>
    /// Fades in, waits for network sync with a timeout and a retry dialog, then branches on whether
    /// level 1 is completed. isMapSetupDone is set at the end of either branch.
    /// </summary>
    private IEnumerator DoStartMap()
    {
        FlareMgr.Inst.FadeToBrightness(0f, 1f);
        yield return null;

        // undosTotal is set to int.MaxValue while the map is being set up.
        undosTotal = int.MaxValue;
        float startTime = Time.time;
        // The base timeout is 11 s, plus 5 s when this method starts the sync itself, plus
        // GAENetworkUtil.loginTimeoutExtension. For example, with a zero extension and a sync
        // started here, the dialog appears after 16 s.
        float timeout = 11f;

        GAENetworkUtil gaeNetworkUtil = GAENetworkUtil.Inst;
        if (!gaeNetworkUtil.IsSynced && !gaeNetworkUtil.SyncFailed && !gaeNetworkUtil.SyncInProgress)
        {
            gaeNetworkUtil.Sync();
            timeout += 5f;
        }

        while (!gaeNetworkUtil.IsSynced)
        {
            if (gaeNetworkUtil.SyncFailed)
            {
                // A failed sync drops the base timeout to 0, so the dialog appears as soon as the
                // elapsed time exceeds loginTimeoutExtension.
                timeout = 0f;
            }
            if (Time.time - startTime > timeout + GAENetworkUtil.loginTimeoutExtension)
            {
                // The dialog may return null, in which case there is nothing to wait on. While it
                // is open, a sync that completes closes it early and marks the error dialog as
                // available again.
                CoroutineHandle handle = ShowErrorRestartDialog("error_sync_msg", "retry", "error_restart", "error");
                if (handle != null)
                {
                    while (!handle.IsDone)
                    {
                        yield return null;
                        if (gaeNetworkUtil.IsSynced)
                        {
                            GenericDialog.Inst.HideSpecificDialog(handle);
                            errorDialogState = ErrorDialogState.Available;
                            handle = null; //to prevent us from hiding it twice
                            break;
                        }
                    }
                }
                // A failed sync is restarted. In every case the timeout window is measured again
                // from the moment the dialog ends.
                if (gaeNetworkUtil.SyncFailed)
                {
                    startTime = Time.time;
                    gaeNetworkUtil.Sync();
                }

                startTime = Time.time;
            }
            yield return null;
        }

        // Level 1's status is looked up by the key "1". If it is not completed, the player goes
        // through onboarding: the level-1 playfield starts at once, and the deco scene load runs
        // as its own sequence without being awaited.
        LevelStatusData lsd = savedData.GetOrCreateLevelStatus(1.ToString());
        if (!lsd.completed)
        {
            //Onboarding
            firstStartAfterIntro = false;
            currentLevelText = 1;
            UpdateMgr.InstGuaranteed.StartSequence(DoStartMapForFirstTimePlayer(), SequenceType.Normal, true);
            TripeaksAnalyticsV2.SetLevelNewLevelSessionId();
            TriPeaksLoadPlayfield.Inst.StartPlayfield();
        }
        else
        {
            CoroutineHandle cloudCoro = null;
            // When the intro was just shown and no clouds instance exists yet, the clouds are
            // started by a parallel coroutine. Otherwise this method waits for the instance,
            // starts it and, if not coming straight from the intro, waits for the clouds to finish
            // closing.
            if (firstStartAfterIntro && !LoadingClouds.Inst)
            {
                cloudCoro = UpdateMgr.Inst.StartSequence(DoStartLoadingCloudsAsync(), SequenceType.Normal, true);
            }
            else
            {
                while (!LoadingClouds.Inst)
                    yield return null;

                LoadingClouds.Inst.StartLoading(true);
                if (!firstStartAfterIntro)
                {
                    while (LoadingClouds.Inst.IsCloudClosing)
                    {
                        yield return null;
                    }
                }
            }

            DownloadProgressTracker.Show();
            TriPeaksWorldPurchaseConfig wConfig = null;
            WorldMapSwitch wmSwitch = WorldMapSwitch.Inst;
            // A missing WorldMapSwitch shows an error dialog and waits for it to close before
            // continuing.
            if (wmSwitch == null)
            {
                yield return Inst.ShowErrorRestartDialog(Text.Inst.TranslateIfContains("error_unexpected_msg"), "error_ignore", "error_restart", "error");
            }

            if (TriPeaksWorldPurchaseConfigDB.Inst != null)
            {
                wConfig = TriPeaksWorldPurchaseConfigDB.Inst.GetWorldPurchaseConfigByTrack(wmSwitch.LastPlayedTrack);
            }

            // A last played track whose world is disabled is replaced by the main track at its
            // unlocked level, and the switch is logged as an error.
            if (wConfig != null && !wConfig.worldEnabled)
            {
                wmSwitch.LastPlayedTrack = PlayfieldDataDB.MAIN_TRACK_ID;
                wmSwitch.LastPlayedLevel = GetUnlockedLevel(PlayfieldDataDB.MAIN_TRACK_ID);
                TPL.Error(string.Format("Track {0} was disabled!", wConfig.trackId), TPL.Topic.MAP);
            }

            // The island is resolved from the last played track and level, then presented with a
            // zoom animation to that level.
            IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetIslandInfoThroughLevelNum(WorldMapSwitch.Inst.LastPlayedTrack, WorldMapSwitch.Inst.LastPlayedLevel);

            IslandController.ShowConfig islandShowCfg = new IslandController.ShowConfig
            {
                withZoomingAnimation = true,
                levelNum = WorldMapSwitch.Inst.LastPlayedLevel,
                trackId = WorldMapSwitch.Inst.LastPlayedTrack,
                islandId = islandInfo.islandID
            };
            yield return ContextSwitch.PresentBaseUI<IslandController>(null, islandShowCfg);

            DownloadProgressTracker.Hide();

            hudEventStates.ChangeStateTo("showingMap");
            yield return null;

            TriPeaksDeco.Inst.HideDeco(false);
            RalteroApplication.Instance.PlatformProvider.StopActivity();
            UpdateMgr.Inst.StopSequence(cloudCoro, true);
            if (LoadingClouds.Inst)
            {
                // Releases the clouds' wait. Unless this is the first start after the intro, the
                // method then waits for the cloud animation to finish before marking setup done.
                LoadingClouds.Inst.waiting = false;
                if (!firstStartAfterIntro)
                {
                    while (LoadingClouds.Inst.IsAnimating)
                    {
                        yield return null;
                    }
                }
            }

            firstStartAfterIntro = false;
        }
        isMapSetupDone = true;
    }

    private IEnumerator DoStartLoadingCloudsAsync()
    {
        while (!LoadingClouds.Inst)
            yield return null;

        LoadingClouds.Inst.StartLoading(true);
    }

    /// <summary>
    /// The deco scene is loaded synchronously first. The level-1 island controller for the main
    /// track is then fetched and made current through the callback.
    /// </summary>
    private IEnumerator DoStartMapForFirstTimePlayer()
    {
        TriPeaksDeco.Inst.requestSyncLoad = true;
        yield return TriPeaksDeco.Inst.LoadDecoScene("loc_TikiBeach", true);
        IslandController.GetIslandController(PlayfieldDataDB.MAIN_TRACK_ID, 1, (ic) => { IslandController.CurrentController = ic; });
    }

    public bool IsMapShowing()
    {
        WorldMapSwitch wmSwitch = WorldMapSwitch.Inst;
        WorldMapController c = wmSwitch ? wmSwitch.GetActiveWorldMapController() : null;

        // && binds tighter than ||, so this is true if the active world map controller is showing,
        // or if the current island controller is showing.
        return c != null && c.IsShowing() || IslandController.CurrentController != null && IslandController.CurrentController.IsShowing();
    }

    public bool IsResultsShowing()
    {
        return showResults;
    }

    /// <summary>
    /// Plays the unlock for every briefcase on the given track. If no briefcase matches, nothing
    /// happens.
    /// </summary>
    public void ShowUnlockAnim(int trackId)
    {
        foreach (Briefcase a in briefcases)
        {
            if (a.trackId == trackId)
            {
                a.OnUnlock(null);
            }
        }
    }

    /// <summary>
    /// Rebuilds the active flags from scratch by ORing in the type of each active pre-game slot.
    /// For example, if slots 1 and 3 are active, both of their type bits are set. Without a
    /// pre-game instance the result stays None.
    /// </summary>
    public void ActivatePowerUps()
    {
        myActivePowerUps = PowerUp.PowerUpType.None;
        TriPeaksPreGame pregame = TriPeaksPreGame.Inst;
        if (pregame != null)
        {
            if (pregame.slot1PowerUpPrefab.powerUpActive)
                myActivePowerUps |= pregame.slot1PowerUpPrefab.type;
            if (pregame.slot2PowerUpPrefab.powerUpActive)
                myActivePowerUps |= pregame.slot2PowerUpPrefab.type;
            if (pregame.slot3PowerUpPrefab.powerUpActive)
                myActivePowerUps |= pregame.slot3PowerUpPrefab.type;
        }
    }

    /// <summary>
    /// Returns the deck setup handle, or null when the deck was already initialized and nothing is
    /// started.
    /// </summary>
    public CoroutineHandle InitDeck()
    {
        if (!alreadyInitializedDeck)
        {
            return UpdateMgr.Inst.StartSequence(DoInitDeck(), SequenceType.Normal, true);
        }
        return null;
    }

    /// <summary>
    /// logicOnly builds the card data without calling Init on cards, without setting
    /// alreadyInitializedDeck and without placing the stock marker.
    /// </summary>
    private IEnumerator DoInitDeck(bool logicOnly = false)
    {
        if (!logicOnly)
        {
            alreadyInitializedDeck = true;
        }

        if (!myDeckOfCards)
        {
            myDeckOfCards = 
                CachedCards.Inst;
            
            if( !myDeckOfCards )
            {
                // The card scene is loaded at most once. Later calls that still find no
                // CachedCards fall straight through to adding the component to this object.
                if( !loadedCardsScene )
                {
                    loadedCardsScene = true;
                    AsyncOperation op = SceneManager.LoadSceneAsync("tri_peaks_cards", LoadSceneMode.Additive);
                    while (op != null && !op.isDone)
                    {
                        yield return null;
                    }
                }
                
                if( !myDeckOfCards )
                {
                    myDeckOfCards = 
                        CachedCards.Inst;
            
                    if( !myDeckOfCards )
                    {
                        myDeckOfCards = 
                            gameObject.AddComponent< CachedCards >();
                    }
                }
            }
        }

        myDeckOfCards.InitCardArrays();

        int i = 0;
        // i advances over every suit and face value, so the standard array needs at least 4 ×
        // numFaceValues slots. If numFaceValues is 13, that is indices 0 to 51.
        for (int suit = 1; suit <= 4; ++suit)
        {
            for (int faceValue = 1; faceValue <= numFaceValues; ++faceValue)
            {
                Card c = myDeckOfCards.cards[i];
                // An existing card is reused. A new one is duplicated from the prefab only when
                // the slot is empty.
                if (!c)
                {
                    c = cardPrefab.Duplicate();
                }

                c.faceValue = (Card.FaceValue)faceValue;
                c.suit = (Card.Suit)suit;
                c.root.parent = cardsRoot;
                c.SetVisible(false);

                myDeckOfCards.cards[i++] = c;

                // autoInitialize marks a card whose Init has already run, so reused cards are not
                // initialized again.
                if (!logicOnly && !c.autoInitialize)
                {
                    c.Init();
                    c.autoInitialize = true;
                }
            }
        }

        i = 0;

        //
        // add the wild cards
        //

        for (; i < 2; ++i)
        {
            Card c = myDeckOfCards.wildCards[i];
            if (!c)
            {
                c = cardPrefab.Duplicate();
            }

            c.faceValue = Card.FaceValue.Joker;
            c.suit = Card.Suit.None;
            c.root.parent = cardsRoot;
            c.SetVisible(false);

            myDeckOfCards.wildCards[i] = c;

            if (!logicOnly && !c.autoInitialize)
            {
                c.Init();
                c.autoInitialize = true;
            }
        }

        for (i = 0; i < 16; ++i)
        {
            Card c = myDeckOfCards.hazardCards[i];
            if (!c)
            {
                c = cardPrefab.Duplicate();
            }

            c.faceValue = Card.FaceValue.Joker;
            c.suit = Card.Suit.None;
            c.root.parent = cardsRoot;
            c.SetVisible(false);

            myDeckOfCards.hazardCards[i] = c;

            if (!logicOnly && !c.autoInitialize)
            {
                c.Init();
                c.autoInitialize = true;
            }
        }

        for (i = 0; i < 16; ++i)
        {
            Card c = myDeckOfCards.tikiCards[i];
            if (!c)
            {
                c = cardPrefab.Duplicate();
            }

            c.faceValue = Card.FaceValue.Joker;
            c.suit = Card.Suit.None;
            c.root.parent = cardsRoot;
            c.SetVisible(false);

            myDeckOfCards.tikiCards[i] = c;

            if (!logicOnly && !c.autoInitialize)
            {
                c.Init();
                c.autoInitialize = true;
            }
        }

        for (i = 0; i < 16; ++i)
        {
            Card c = myDeckOfCards.extraCards[i];
            if (!c)
            {
                c = cardPrefab.Duplicate();
            }

            // Extra cards are created as suitless Aces.
            c.faceValue = Card.FaceValue.Ace;
            c.suit = Card.Suit.None;
            c.root.parent = cardsRoot;
            c.SetVisible(false);

            myDeckOfCards.extraCards[i] = c;

            if (!logicOnly && !c.autoInitialize)
            {
                c.Init();
                c.autoInitialize = true;
            }
        }

        // Only the standard cards are shuffled. The wild, hazard, tiki and extra arrays keep their
        // slot order.
        MathUtil.Shuffle(myDeckOfCards.cards);

        // Both playfields are created on first use and kept across calls. myPlayField defaults to
        // the normal one when it is not already set.
        if (normalPlayField == null)
        {
            normalPlayField = new PlayField(false);
        }
        if (holdCardPlayField == null)
        {
            holdCardPlayField = new PlayField(true);
        }

        if (myPlayField == null)
        {
            myPlayField = normalPlayField;
        }

        if (!logicOnly)
        {
            // The marker object is created once, then reparented and reset to a fixed local pose
            // on every non-logic run.
            if (!stockPivotMarkerTransform)
            {
                stockPivotMarkerTransform = new GameObject("stockPivotMarkerTransform").transform;
            }
            stockPivotMarkerTransform.parent = cardsRoot;
            stockPivotMarkerTransform.localPosition = new Vector3(-1f, -2f, -0.085f);
            stockPivotMarkerTransform.localRotation = Quaternion.identity;
            stockPivotMarkerTransform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Each call adds one more forfeit handler. The handler stops assist and the wild offer, hides
    /// the related UI and sends a "quit" event with the duration truncated to whole units before
    /// ending the game.
    /// </summary>
    private void SetupHUD()
    {
        TriPeaksRalteroButtons.Inst.onForfeitGameClicked += () =>
        {
            assistingPlayer = false;
            showBuyWildCard = false;
            TriPeaksHUD.Inst.HideEndGameButton();
            TriPeaksWildUI.Inst.Hide();
            TriPeaksTutorial.Inst.HideArrow();
            TripeaksAnalyticsV2.SendLevelEvent("quit", ((int)gameDuration), -1, -1);
            EndGame(null);
        };
    }

    private bool UserCanUndo()
    {
        // An undo needs a recorded move, a game in progress, undos remaining, at least 0.5 s since
        // the last undo flick and a finished card-move coroutine. A null coroutine fails the
        // check.
        return myUndoInfos.Count > 0 && isPlayingGame && undosTotal > 0 && Time.time - lastUndoFlickTime > 0.5f && moveCardCoro != null && moveCardCoro.IsDone;
    }

    /// <summary>
    /// Equal coin counts pass. On too few coins, the purchase UI opens with the given reason and
    /// the method returns false.
    /// </summary>
    public bool UserCanWager(long tokens, string reason)
    {
        if (PlayerData.GetCoins() >= tokens)
        {
            return true;
        }
        CoinsPurchaseUI.Inst.Show(null, reason);
        return false;
    }

    /// <summary>
    /// A wild is allowed when the game is not paused, input is on and no undo is running. The top
    /// waste card must not already be wild, no card move may be in progress, at least 0.25 s must
    /// have passed since the last stock flick, and the held card must be absent or not wild.
    /// </summary>
    public bool UserCanUseWild()
    {
        if (PauseManager.Inst.IsPaused() || !checkInput || undoing)
        {
            return false;
        }
        if (myWastePileCards[0].cardType != Card.CardType.Wild && (moveCardCoro == null || (moveCardCoro != null && moveCardCoro.IsDone))
            && Time.time - lastStockFlickTime > 0.25f && (myHoldCard == null || (myHoldCard != null && myHoldCard.cardType != Card.CardType.Wild)))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same checks as for a wild, but against a volcano top card and without the held-card
    /// condition.
    /// </summary>
    public bool UserCanUseVolcano()
    {
        if (PauseManager.Inst.IsPaused() || !checkInput || undoing)
        {
            return false;
        }
        if (myWastePileCards[0].cardType != Card.CardType.Volcano && (moveCardCoro == null || (moveCardCoro != null && moveCardCoro.IsDone))
            && Time.time - lastStockFlickTime > 0.25f)
        {
            return true;
        }
        return false;
    }

    private void SetupWildUI()
    {
        wildUICamAngleDiffBeforeUpdate = TriPeaksWildUI.Inst.camAngleDiffBeforeUpdate;
    }

    private void SetUpBoosterCallbacks()
    {
        if (BoosterHUD.Inst != null)
        {
            foreach (PowerUp boosterButton in BoosterHUD.Inst.boosterButtons)
            {
                SetUpBoosterCallback(boosterButton);
            }
        }
    }

    /// <summary>
    /// ResetOnPowerUpPurchased runs before the handler is added. The handler turns the booster on
    /// for the current game, adds its bit to the saved purchases, saves, then runs the booster
    /// check.
    /// </summary>
    private void SetUpBoosterCallback(PowerUp button)
    {
        button.ResetOnPowerUpPurchased();

        button.onPowerUpPurchased += () =>
        {
            myActivePowerUps |= button.type;

            savedData.powerUpPurchased = savedData.powerUpPurchased | button.type;
            GamePrefs.Save(savedData, true);
            BoosterCheck(button, false);
        };
    }

    private void SetUpPowerUpCallbacks()
    {
        // Runs once the pre-game is loaded. Unlike the in-game boosters, these handlers only
        // record the purchase and call CheckInGameBooster. They do not set myActivePowerUps, and a
        // missing slot logs an error and gets no handler.
        TriPeaksPreGame.LoadAndCall((inst) =>
        {
            if (inst.slot1PowerUpPrefab)
            {
                inst.slot1PowerUpPrefab.onPowerUpPurchased += () =>
                {
                    // inst.slot1PowerUpPrefab.type is read when the purchase fires, not when the
                    // handler is added.
                    savedData.powerUpPurchased = savedData.powerUpPurchased | inst.slot1PowerUpPrefab.type;
                    GamePrefs.Save(savedData, true);
                    CheckInGameBooster(inst.slot1PowerUpPrefab.type);
                };
            }
            else
            {
                TPL.Error("slot1PowerUpPrefab is null when it should never be!");
            }
            if (inst.slot2PowerUpPrefab)
            {
                inst.slot2PowerUpPrefab.onPowerUpPurchased += () =>
                {
                    savedData.powerUpPurchased = savedData.powerUpPurchased | inst.slot2PowerUpPrefab.type;
                    GamePrefs.Save(savedData, true);
                    CheckInGameBooster(inst.slot2PowerUpPrefab.type);
                };
            }
            else
            {
                TPL.Error("slot2PowerUpPrefab is null when it should never be!");
            }
            if (inst.slot3PowerUpPrefab)
            {
                inst.slot3PowerUpPrefab.onPowerUpPurchased += () =>
                {
                    savedData.powerUpPurchased = savedData.powerUpPurchased | inst.slot3PowerUpPrefab.type;
                    GamePrefs.Save(savedData, true);
                    CheckInGameBooster(inst.slot3PowerUpPrefab.type);
                };
            }
            else
            {
                TPL.Error("slot3PowerUpPrefab is null when it should never be!");
            }

        });
    }
}
