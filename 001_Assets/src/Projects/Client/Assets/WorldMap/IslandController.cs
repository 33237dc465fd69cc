/*
 * Runs one island map screen, from showing it and entering a level to leaving for the world map. A
 * static registry of live controllers lets GetIslandController reuse the instance for a track and
 * island, or ask a helper to create one. Show activates the panel, registers the hardware back
 * button and starts DoShow, which refreshes nodes, places treasure and tribute markers, zooms,
 * drops the tiki and then works through a series of one-time dialogs before setting state to IDLE.
 * A level click is acted on only in IDLE; during SHOWING it is held in enterNode and replayed when
 * DoShow ends. ExitToWorldMap zooms out, hides and unloads the instance, while Hide only
 * deactivates it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Raltero.Api;
using Ixviro.V1_1;
using Raltero.Metrics;


[CanUnloadPrefabInstance]
public class IslandController : MonoBehaviour, IContextSwitchUI {

    /// <summary>
    /// Together with islandID this is the key GetIslandController matches on, and it is passed to
    /// every island, sector and level lookup below.
    /// </summary>
    public int trackID;
    public int islandID;

    public RectTransform contentRect;
    /// <summary>
    /// Scales used by DoZoomIn when entering: content snaps to the start scale and eases toward the
    /// end scale, stopping once within the snap threshold.
    /// </summary>
    public float enterIslandZoomStart = 0.2f;
    public float enterIslandZoomEnd = 1.5f;
    public float enterIslandSnapThreshold = 0.005f;
    public float enterIslandZoomTime = 0.5f;
    /// <summary>
    /// Starting speed for the entry zoom; DoZoomIn takes its absolute value and gives it the sign
    /// of the zoom direction.
    /// </summary>
    public float enterIslandZoomVel;

    /// <summary>
    /// Scale the content eases toward when leaving for the world map; it starts from whatever scale
    /// is current.
    /// </summary>
    public float exitIslandZoomEnd = 0.5f;
    public float exitIslandZoomThreshold = 0.005f;
    public float exitIslandZoomTime = 0.3f;

    public float panTime = 0.5f;
    /// <summary>
    /// Compared against a squared distance in DoPanTo, so 0.5 stops the pan within about 0.71 units
    /// of the target.
    /// </summary>
    public float panSnapThreshold = 0.5f;
    /// <summary>
    /// Added to the node's negated position, so the panned-to node sits this far from the view
    /// centre before scaling.
    /// </summary>
    public Vector2 panDestOffSet = new Vector2(0, 100);

    public IslandPanel islandPanel;
    public IslandSectorController islandSectorCtrl;
    public GameObject pathRoot;

    /// <summary>
    /// Filled on first read of IslandInfo and reused after that.
    /// </summary>
    private IslandManager.IslandInfo m_IslandInfo = null;

    /// <summary>
    /// Set only on the last step of DoShow, so a show that is stopped part way does not count for
    /// HasIslandMapLoadedBefore.
    /// </summary>
    private bool didShowAtLeastOnce = false;

    private enum IslandControllerState {
        SHOWING,
        ENTERING_GAME,  // Transitioning from Island Map to Level-up Game
        IDLE,
        HIDE,
    }

    /// <summary>
    /// Starts as HIDE, so OnClickLevelNode ignores clicks until Show has run.
    /// </summary>
    private IslandControllerState state = IslandControllerState.HIDE;

    /// <summary>
    /// Handle of the running level entry; Show stops it if it is still running and clears it.
    /// </summary>
    private CoroutineHandle enterPregameCo;
    /// <summary>
    /// Node clicked while SHOWING; DoShow replays it once state reaches IDLE, and any dialog that
    /// navigates elsewhere clears it so the queued level is not entered.
    /// </summary>
    private TikiLevelNode enterNode = null;

    private CoroutineHandle showCo;
    private CoroutineHandle zoomCo;
    private CoroutineHandle showTikiCo;

    /// <summary>
    /// Set by Show and cleared by ExitToWorldMap and OnDestroy; Hide leaves it set.
    /// </summary>
    public static IslandController CurrentController = null;

    /// <summary>
    /// Instances join in Start and leave in OnDestroy, so a controller cannot be found here before
    /// its Start has run.
    /// </summary>
    private static LinkedList<IslandController> IslandCtrls = new LinkedList<IslandController>();

    /// <summary>
    /// Returns the first registered controller with both ids, calling back at once; otherwise
    /// creation goes to the helper, which receives the same callback. A null callback returns
    /// before either path.
    /// </summary>
    public static void GetIslandController(int trackID_, int islandID_, Delegates.Action<IslandController> onFinished) {
        if (onFinished == null) return;

        // look up in existing islands
        foreach (var c in IslandCtrls) {
            if (c.trackID == trackID_ && c.islandID == islandID_) {
                onFinished(c);
                return;
            }
        }

        IslandInitializerHelper.Inst.CreateIslandController(trackID_, islandID_, onFinished);
    }

    /// <summary>
    /// When the lookup returns null nothing is cached, so the lookup is tried again on the next
    /// read.
    /// </summary>
    public IslandManager.IslandInfo IslandInfo {
        get {
            if (m_IslandInfo == null)
                m_IslandInfo = IslandManager.Inst.GetIslandInfo(trackID, islandID);
            return m_IslandInfo;
        }
    }

    private void Start() {
        IslandCtrls.AddLast(this);
    }

    private void OnDestroy() {
        if (CurrentController == this) {
            CurrentController = null;
        }
        IslandCtrls.Remove(this);
    }

    /// <summary>
    /// Only controllers still in the registry are checked, so a destroyed controller's earlier show
    /// is no longer counted.
    /// </summary>
    public static bool HasIslandMapLoadedBefore() {
        foreach (var c in IslandCtrls) {
            if (c.didShowAtLeastOnce) return true;
        }
        return false;
    }

    /// <summary>
    /// Tests state only; IsIdle also requires the panel to be active.
    /// </summary>
    public bool IsBriefcaseOpenAllowed() {
        return state == IslandControllerState.IDLE;
    }

    public bool IsShowing() {
        return islandPanel.gameObject.activeSelf;
    }

    public bool IsIdle() {
        return IsShowing() && state == IslandControllerState.IDLE;
    }

    /// <summary>
    /// A showConfig of any other type becomes null and takes the plain Show path with defaults.
    /// </summary>
    public CoroutineHandle CSShow(object showConfig = null) {
        var cfg = showConfig as ShowConfig;
        if (cfg != null && cfg.enterLevel) {
            return ShowAndEnterLevel(cfg);
        }

        return Show(cfg);
    }

    // This is a non-callable version of hide
    public CoroutineHandle CSHide() {
        Hide();
        return null;
    }

    /// <summary>
    /// A levelNum of -1 means the island's current level node; trackId and islandId are not read by
    /// this class.
    /// </summary>
    public class ShowConfig {
        public int levelNum = -1;
        public float delayForShowingTiki;
        public bool withZoomingAnimation;
        public bool needToShowBackButton = true;
        public bool checkUnlockBonusLevel = true;
        public bool alwaysShowTikiDropFromSky;
        public int[] notRefreshLevelNums;
        public bool enterLevel;
        public int trackId = -1;
        public int islandId = -1;
    }


    /// <summary>
    /// Show the island controller and stuffs.
    /// Should only show if the controller shows that the current track is island shown type
    /// </summary>
    public CoroutineHandle Show(ShowConfig showCfg_ = null) {
        // A repeated call while a show is running returns the running handle and ignores the new
        // config.
        if (showCo != null && !showCo.IsDone) {
            return showCo;
        }

        if (showCfg_ == null) {
            showCfg_ = new ShowConfig();
        }

        // State is set before the panel check, so when islandPanel is null the method returns with
        // state left as SHOWING.
        state = IslandControllerState.SHOWING;

        if (islandPanel == null) return null;
        
        islandPanel.gameObject.SetActive(true);
        // From here on GetIslandController callers and others reading CurrentController see this
        // island as the shown one.
        CurrentController = this;

        // Listen to hw event
        HardwareEventsUtils.RegisterBackBtnEvent("IslandToWorld", new RalteroApplication.HardwareBackPressedHandler(IslandBackButtonController.Inst.ExitToWorldMap));

        // When main game flow is interrupted by pregame flow, revert back to island,
        // allow user to click on other node.
        if (enterPregameCo != null && !enterPregameCo.IsDone) {
            // Resets state to IDLE, replacing the SHOWING set above, so during this show a click
            // is handled at once instead of being queued.
            OnEnterPreGameInterrupt();
            UpdateMgr.Inst.StopSequence(enterPregameCo);
            enterPregameCo = null;
        }
        
        showCo = UpdateMgr.Inst.StartSequence(DoShow(showCfg_), SequenceType.Normal, true);
        return showCo;

    }


    /// <summary>
    /// Each step waits for the one before it; dialogs are yielded one by one, and state becomes
    /// IDLE only after all of them.
    /// </summary>
    private IEnumerator DoShow(ShowConfig showCfg_) {
        if (TriPeaksDeco.Inst != null) {
            TriPeaksDeco.Inst.HideDeco();
        }

        // Place new level node and remove old level node (if any)
        if (islandPanel != null && showCfg_ != null) {
            // Level numbers in notRefreshLevelNums are passed through so the panel can leave those
            // nodes as they are.
            islandPanel.Refresh(showCfg_.notRefreshLevelNums);
        } else {
            TPL.Warn("islandPanel or showCfg_ is unexpectedly null in IslandController!", TPL.Topic.MAP);
        }

        if (islandSectorCtrl != null) {
            islandSectorCtrl.Refresh();
        }

        if (PoiIslandController.Inst != null) {
            TikiLevelNode poiNode = islandPanel.GetPoiTreasureNode();
            var isCfg = IslandSectorCfgDB.Inst.GetCfg(trackID, islandID);
            // The treasure marker shows when there is no sector controller, or when the sector
            // config is for this track and the treasure's level is below the last available one;
            // with last available level 40, a treasure at 38 shows and one at 40 is hidden.
            if (poiNode != null && (islandSectorCtrl == null || (islandSectorCtrl != null && isCfg != null && isCfg.trackId == trackID && poiNode.LevelNum < isCfg.LastAvailableLevelNum()))) {
                PoiIslandController.Inst.Show(poiNode);

                //Handle moving the node before the next level
                PoisTreasurePlayerData pData = PoisTreasurePlayerData.Inst;
                // Moves the treasure only when its move timer is up and the feature is enabled in
                // the global config.
                if (pData != null && pData.IsMoveTimeUp() && TripeaksGlobals.Inst.poisTreasureConfig != null && TripeaksGlobals.Inst.poisTreasureConfig.PoisTreasureFeatureEnabled) {
                    pData.RecalculatePoiNotReached();
                    // Send Event
                    int poiTrackId = 0, poiLevelNum = 0;
                    // The analytics event needs both stored strings to parse as integers; if
                    // either fails, the move still happens without an event.
                    if (int.TryParse(pData.currentPoisTreasureTrackID.Data, out poiTrackId) &&
                        int.TryParse(pData.currentPoisTreasureLevelNum.Data, out poiLevelNum)) {
                        TripeaksAnalyticsV2.SendUIEvent(
                            "poi_treasure",
                            "poi_move",
                            sessionId: pData.poisTreasureSessionId.Data,
                            campaign: "", state: "",
                            currentTrack: poiTrackId, currentLevel: poiLevelNum,
                            type: null, k1: null, v1: null, k2: null, v2: null, k3: null, v3: null, k4: null, v4: null, k5: null, v5: null, k6: null, v6: null, k7: null, v7: null, k8: null, v8: null, k9: null, v9: null, k10: null, v10: null);
                    }
                    // The node is fetched again because the recalculation above can change which
                    // node holds the treasure.
                    PoiIslandController.Inst.MovePoi(islandPanel.GetPoiTreasureNode()); //(this will also hide debug satchel buttons)
                }
            } else {
                PoiIslandController.Inst.Hide();
            }
        } else {
            TPL.Warn("PoiIslandController is unexpectedly null in IslandController!", TPL.Topic.MAP);
        }

        var tributeMgr = ClubPerkTributeManager.Inst;
        if (tributeMgr != null && tributeMgr.ShouldShowTributes()) {
            var tributeNodes = islandPanel.GetPerkTributeNodes();
            if (tributeNodes != null && tributeNodes.Count > 0) {
                var tributeIslandUICtrl = ClubPerkTributeIslandUIController.Inst;
                if (tributeIslandUICtrl != null) {
                    // Clears markers from an earlier show before one marker is added per tribute
                    // node.
                    tributeIslandUICtrl.HideAll();
                    foreach (var tributeLNode in tributeNodes) {
                        tributeIslandUICtrl.Show(tributeLNode);
                    }
                }
            }
        }
        
        if (showCfg_.needToShowBackButton && IslandBackButtonController.Inst != null) {
            IslandBackButtonController.Inst.TryShow();
        }

        // Show tiki at biggest level num and pan to it
        TikiLevelNode lNode = null;
        // -1 picks the current level; a number with no matching node also falls back to the
        // current level.
        if (showCfg_.levelNum == -1) {
            lNode = islandPanel.GetCurrentLevelNode();
        } else {
            lNode = islandPanel.GetLevelNode(showCfg_.levelNum);
            if (lNode == null) {
                lNode = islandPanel.GetCurrentLevelNode();
            }
        }

        if (WorldMapSwitch.Inst != null) {
            WorldMapSwitch.Inst.LastPlayedTrack = trackID;
            if (lNode != null) {
                WorldMapSwitch.Inst.LastPlayedLevel = lNode.LevelNum;
            }
        } else {
            TPL.Warn("WorldMapSwitch is unexpectedly null in IslandController!", TPL.Topic.MAP);
        }
        
        
        // A zoom still running from an earlier show is stopped before a new one may start.
        if (zoomCo != null && !zoomCo.IsDone) {
            UpdateMgr.Inst.StopSequence(zoomCo);
        }

        if (showCfg_.withZoomingAnimation) {
            zoomCo = UpdateMgr.Inst.StartSequence(DoZoomIn(enterIslandZoomStart, enterIslandZoomEnd,
                    enterIslandZoomTime, enterIslandSnapThreshold, enterIslandZoomVel, lNode_: lNode),
                SequenceType.Normal, true);
        }

        // The entry zoom keeps running during this delay, so the tiki appears part way through the
        // zoom.
        yield return new WaitForSeconds(showCfg_.delayForShowingTiki);

        if (showTikiCo == null || showTikiCo.IsDone) {
            showTikiCo = TikiIslandController.Inst.Show(lNode, showCfg_.alwaysShowTikiDropFromSky);
        }


        // Waits until both the tiki show and the zoom have finished.
        while ((showTikiCo != null && !showTikiCo.IsDone) || (zoomCo != null && !zoomCo.IsDone)) {
            yield return null;
        }
        
        // handle new bonus level
        if (showCfg_.checkUnlockBonusLevel && TriPeaks.trackId == PlayfieldDataDB.MAIN_TRACK_ID) {
            if (TikiIslandController.Inst && TikiIslandController.Inst.curLevelNode != null) {
                // Looks at the level before the tiki's node: with the tiki on level 21, level 20
                // must be completed and the track unlocked by level 20 shows its message.
                var lsd = TriPeaks.savedData.GetExistingLevelStatus(TikiIslandController.Inst.curLevelNode.LevelNum - 1);
                if (lsd != null && lsd.completed) {
                    var track = TripeaksGlobals.Inst.playfieldDataDB.GetTrackByUnlockLevel(TikiIslandController.Inst.curLevelNode.LevelNum - 1);
                    if (track != null) {
                        yield return track.ShowUnlockedMessage();
                    }
                }
            }
        }

        // unlock club feature
        IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetIslandInfo(trackID, islandID);
        // Read fresh rather than through the cached IslandInfo; the three unlock dialogs below
        // compare against this value.
        int latestLevel = islandInfo.CurrentLevelNum;
        // Exact equality, so the club dialog can appear only when the current level is exactly the
        // required one.
        if (ClubsCfg.Inst != null && ClubsCfg.Inst.CLUB_FEATURE_ON && 
            latestLevel == ClubsCfg.Inst.levelRequiredToHaveClubFeature &&
            ClubHudButtonController.Inst != null && !ClubHudButtonController.Inst.EverShownFeatureUnlockedDialog &&
            TriPeaks.trackId == PlayfieldDataDB.MAIN_TRACK_ID &&
            TikiIslandController.Inst && TikiIslandController.Inst.curLevelNode != null) {

            // The flag is set before the dialog opens, so the dialog is shown once whether or not
            // the player confirms.
            ClubHudButtonController.Inst.EverShownFeatureUnlockedDialog = true;
            if (GenericDialog.Inst) {
                yield return GenericDialog.Inst.Confirm(
                    Text.Inst.TranslateIfContains(ClubsText.CLUB_FEATURE_UNLOCKED_HEADER),
                    Text.Inst.TranslateIfContains(ClubsText.CLUB_FEATURE_UNLOCKED), "GO", ""
                    , delegate(bool confirm) {
                        // Confirming sends the player to clubs, so the queued node and requested
                        // level are cleared to stop a level entry after state turns IDLE.
                        if (confirm) {
                            enterNode = null;
                            showCfg_.levelNum = -1;
                            ClubHudButtonController.Inst.OnClicked();
                        }
                    });
            }
        }

        // after level DIPS
        var afterLevelDips = DIPSCfg.Inst.Trigger(DIPSTriggerType.AFTER_LEVEL);
        if (afterLevelDips != null) {
            yield return afterLevelDips;
            // Unless the player cancelled, the queued entry is dropped and HUD buttons are forced
            // back on for the rest of the sequence.
            if (!afterLevelDips.userClickedCancel) {
                enterNode = null;
                showCfg_.levelNum = -1;
                showCfg_.needToShowBackButton = true;
            }
        }
        // unlock new daily bonus feature
        if (GoalDataDB.Inst != null &&
            GoalDataDB.Inst.DAILY_QUESTS_ENABLED &&
            latestLevel == GoalDataDB.Inst.featureLevelRequirement + 1 &&
            DCHudButtonUIController.Inst != null && !DCHudButtonUIController.Inst.EverShownUnlockDialog &&
            TriPeaks.trackId == PlayfieldDataDB.MAIN_TRACK_ID &&
            TikiIslandController.Inst && TikiIslandController.Inst.curLevelNode != null) {

            DCHudButtonUIController.Inst.EverShownUnlockDialog = true;
            if (GenericDialog.Inst) {
                yield return GenericDialog.Inst.Confirm(
                    Text.Inst.TranslateIfContains("daily_quests_header"),
                    Text.Inst.TranslateIfContains("daily_quests_unlock_message"),
                    "GO", "",
                    delegate(bool confirm) {
                        if (confirm) {
                            enterNode = null;
                            showCfg_.levelNum = -1;
                            DCHudButtonUIController.Inst.OnClickDCHudButtonWithOption(true);
                        }
                    }
                );
            }
        }

        // world purchase W2
        if (WorldMapSwitch.Inst != null && WorldSelectorButtonController.Inst != null &&
            !WorldSelectorButtonController.Inst.EverShownUnlockDialog &&
            TikiIslandController.Inst && TikiIslandController.Inst.curLevelNode != null) {
            // The promo is driven by the second world's config and shows when the current level is
            // one past its purchasable level on its purchasable track.
            var wConfig = TriPeaksWorldPurchaseConfigDB.Inst.GetWorldPurchaseConfigByTrack(PlayfieldDataDB.TIKISKIES_TRACK_ID);
            if (wConfig != null && wConfig.worldEnabled && wConfig.availablePromoDialog &&
                latestLevel == wConfig.worldPurchasableLevel + 1 &&
                TriPeaks.trackId == wConfig.worldPurchasableTrackId) {

                WorldSelectorButtonController.Inst.EverShownUnlockDialog = true;
                if (GenericDialog.Inst) {
                    yield return GenericDialog.Inst.Confirm(
                        "tikiAdventure_genTitle",
                        "tikiAdventure_genBody",
                        "confirm_go", "maybe_later_button",
                        delegate(bool confirm) {
                            if (confirm) {
                                enterNode = null;
                                showCfg_.levelNum = -1;
                                // show w2 dialog
                                TriPeaksWorldPurchaseDialog.LoadAndCall(inst => {
                                    inst.checkOutW2 = true;
                                    inst.GoToWorldSelector();
                                });
                            }
                        }
                    );
                }
            }
        }

        // world unlock: w2
        var w2Cfg = TriPeaksWorldPurchaseConfigDB.Inst.GetWorldPurchaseConfigByTrack(PlayfieldDataDB.TIKISKIES_TRACK_ID);
        // Fires when the current level is the second world's free-unlock level on its track and
        // that level is already completed.
        if (w2Cfg != null && TriPeaks.Inst.GetCurrentLevelId() == w2Cfg.worldUnlockedForFreeLevel && TriPeaks.trackId == w2Cfg.worldUnlockedForFreeTrackId && w2Cfg.worldEnabled) {
            var lsd = TriPeaks.savedData.GetExistingLevelStatus(w2Cfg.worldUnlockedForFreeLevel);
            if (lsd != null && lsd.completed) {
                TriPeaksWorldUnlockEnterDialog.LoadAndCall(inst => {
                    // The flag on the dialog instance keeps this message from showing a second
                    // time.
                    if (!inst.EverShownW2ProgressUnlock) {
                        inst.ShowWorldUnlockEnterDialog(w2Cfg, false);
                        inst.EverShownW2ProgressUnlock = true;
                    }
                });
            }
        }

        // world unlock: w3
        var w3Cfg = TriPeaksWorldPurchaseConfigDB.Inst.GetWorldPurchaseConfigByTrack(PlayfieldDataDB.TIKISEAS_TRACK_ID);
        if (w3Cfg != null && TriPeaks.Inst.GetCurrentLevelId() == w3Cfg.worldUnlockedForFreeLevel && TriPeaks.trackId == w3Cfg.worldUnlockedForFreeTrackId && w3Cfg.worldEnabled) {
            // Unlike the second-world check, this status lookup is keyed by track as well as
            // level.
            var lsd = TriPeaks.savedData.GetExistingLevelStatus(w3Cfg.worldUnlockedForFreeTrackId, w3Cfg.worldUnlockedForFreeLevel);
            if (lsd != null && lsd.completed) {
                TriPeaksWorldUnlockEnterDialog.LoadAndCall(inst => {
                    if (!inst.EverShownW3ProgressUnlock) {
                        inst.ShowWorldUnlockEnterDialog(w3Cfg, false);
                        inst.EverShownW3ProgressUnlock = true;
                    }
                });
            }
        }

        // Ends the leaderboard transition that ExitToWorldMap begins with OnTransitionBegin.
        LeaderboardHudUINew.LoadAndCall(inst => {
            inst.OnTransitionEnd();
        });
        
        ChatManager.Inst.TryShow();


        // HUD buttons come back only when the config asks for the back button; an after-level DIPS
        // that is not cancelled turns this on.
        if (showCfg_.needToShowBackButton) {
            if (ClubHudButtonController.Inst) {
                ClubHudButtonController.Inst.TryShow();
            }

            if (InboxHudButtonUIController.Inst) {
                InboxHudButtonUIController.Inst.TryShow();
            }

            if (DCHudButtonUIController.Inst) {
                DCHudButtonUIController.Inst.TryShow();
            }

            if (ShareAppHudButtonUICtrl.Inst) {
                ShareAppHudButtonUICtrl.Inst.TryShow();
            }
            if (IslandBackButtonController.Inst) {
                IslandBackButtonController.Inst.TryShow();
            }
            if (NewUICompatibilityHelper.Inst) {
                NewUICompatibilityHelper.Inst.ShowExpertLevelButton(null);
                NewUICompatibilityHelper.Inst.MakeOldHudButtonClickable();
            }
        }

        if (FreeCoinsHUDController.Inst)
            FreeCoinsHUDController.Inst.TryShow();

        if (VIPMainController.Inst != null && VIPMainController.Inst.isVIPHudInitialized) {
            RalteroHud.Inst.ToggleVIPHud(true);
        }

        // Clicks made during SHOWING take effect only now; the queued node goes through
        // OnClickLevelNode in IDLE state.
        state = IslandControllerState.IDLE;
        if (enterNode != null) {
            OnClickLevelNode(enterNode);
        }

        GoalSyncNamespace.Inst.DailyGoalCheck();

        if (showCfg_.needToShowBackButton) {
            DailyBonusNetwork.Inst.CheckDailyBonus();
            if (DCHudButtonUIController.Inst != null) {
                DCHudButtonUIController.Inst.clickEnabled = true;
            }

            // The island-load DIPS needs enterPregameCo to be null; a click replayed just above
            // assigns it and so suppresses this trigger.
            if (FlagInventory.Inst.InboxTutorialDone && enterPregameCo == null && DIPSCfg.Inst != null) {
                DIPSCfg.Inst.Trigger(DIPSTriggerType.ISLAND_MAP_LOAD);
            }
        }

        // Reached only when the whole sequence ran without being stopped.
        didShowAtLeastOnce = true;
    }




    public CoroutineHandle ShowAndEnterLevel(ShowConfig showCfg_) {
        return UpdateMgr.Inst.StartSequence(DoShowAndEnterLevel(showCfg_), SequenceType.Normal, true);
    }

    private IEnumerator DoShowAndEnterLevel(ShowConfig showCfg_) {
        // This local shadows the field; it is the handle from Show, which may be an earlier show
        // still running.
        var showCo = Show(showCfg_);
        if (showCo != null) {
            yield return showCo;
        }

        // click on level showing tiki already, i.e., after raltero signin succeeded
        if (enterNode != null) {
            yield break;
        }

        TikiLevelNode lNode = islandPanel.GetLevelNode(showCfg_.levelNum);
        // A level number with no node on this island ends the sequence without entering anything.
        if (lNode == null) {
            yield break;
        }
        
        OnClickLevelNode(lNode);
    }

    /// <summary>
    /// Pan to show new tiki.
    /// </summary>
    private IEnumerator DoPanTo(TikiLevelNode lNode_) {
        if (lNode_ == null) {
            yield break;
        }

        if (contentRect == null) {
            yield break;
        }

        var scrollRect = islandPanel.GetComponent<ZoomableScrollRect>();
        if (scrollRect != null) {
            // Scrolling is turned off during the pan so user drags do not fight the animation.
            scrollRect.enabled = false;
        }


        Vector2 des = Vector2.zero;
        RectTransform rectTran = lNode_.transform.parent.GetComponent<RectTransform>();
        if (rectTran == null) yield break;

        // Example: node parent at (300, -200), offset (0, 100) and content scale 1.5 give (-300,
        // 300) × 1.5 = (-450, 450).
        des = (-rectTran.anchoredPosition + panDestOffSet) * contentRect.transform.localScale.z;
        Vector2 curVel = Vector2.zero;
        while (true) {
            // Eases the content toward the destination each frame, carrying curVel between frames.
            contentRect.anchoredPosition = Vector2.SmoothDamp(contentRect.anchoredPosition, des, ref curVel, panTime);
            if ((contentRect.anchoredPosition - des).sqrMagnitude < panSnapThreshold) {
                // Once within the squared threshold the position snaps exactly to the destination.
                contentRect.anchoredPosition = des;
                break;
            }

            yield return null;
        }

        if (scrollRect != null) {
            scrollRect.enabled = true;
        }
    }
    
    /// <summary>
    /// Animates content scale and keeps the position in step, so the view moves toward its target
    /// as the scale changes.
    /// </summary>
    private IEnumerator DoZoomIn(float fromDist_, float toDist_, float time_, float snapThreshold_,
        float zoomStartVel_ = 0.0f, TikiLevelNode lNode_ = null) {
        
        if (contentRect == null) {
            yield break;
        }

        var scrollRect = islandPanel.GetComponent<ZoomableScrollRect>();
        if (scrollRect != null) {
            scrollRect.enabled = false;
        }

        
        Vector3 initialPos = contentRect.anchoredPosition3D;
        Vector3 diff = Vector3.zero;
        if (lNode_ != null) {
            // With a node, content starts at the origin and moves toward the node's negated
            // position; without one, it moves from where it is back to the origin.
            diff = -lNode_.transform.parent.GetComponent<RectTransform>().anchoredPosition3D;
            contentRect.anchoredPosition3D = Vector3.zero;
            initialPos = contentRect.anchoredPosition3D;
        } else {
            diff = Vector3.zero - initialPos;
        }

        // The scale jumps to the start value before easing begins.
        contentRect.transform.localScale = new Vector3(fromDist_, fromDist_, fromDist_);

        // Velocity points toward the target: positive when zooming in, negative when zooming out.
        float zoomVel = fromDist_ < toDist_ ? Mathf.Abs(zoomStartVel_) : -Mathf.Abs(zoomStartVel_);

        while (true) {
            var curScale = contentRect.transform.localScale;
            // Checked before any division, so when fromDist_ equals toDist_ the loop ends at once
            // and the zero denominator below is never reached.
            if (Mathf.Abs(curScale.x - toDist_) < snapThreshold_) {
                break;
            }

            float nextScale = Mathf.SmoothDamp(curScale.x, toDist_, ref zoomVel, time_);
            contentRect.transform.localScale = new Vector3(nextScale, nextScale, nextScale);

            curScale = contentRect.transform.localScale;
            // Fraction of the scale change done so far: from 0.2 to 1.5, a scale of 0.85 gives
            // 0.65 / 1.3 = 0.5, placing content halfway to its target.
            var ratio = Mathf.Abs((curScale.x - fromDist_) / (toDist_ - fromDist_));
            var nextPos = initialPos + diff * ratio;
            // Only x and y follow the ratio; z stays at its starting value.
            contentRect.anchoredPosition3D = new Vector3(nextPos.x, nextPos.y, initialPos.z);

            yield return null;
        }

        // The final scale is left within the threshold of the target and is not snapped to it.
        if (scrollRect != null) {
            scrollRect.enabled = true;
        }
    }
    
    /// <summary>
    /// Refresh history levels
    /// </summary>
    public void Refresh() {
        // Unlike DoShow, this path passes no exclusion list, so every level node may be refreshed.
        TriPeaksDeco.Inst.HideDeco();

        // If IslandBackButtonController.Inst is not shown, try to show it
        if (IslandBackButtonController.Inst.CanShow)
            IslandBackButtonController.Inst.Show();

        islandPanel.Refresh();
    }

    /// <summary>
    /// Stops the show and tiki sequences at once; a running zoom is replaced inside
    /// DoExitToWorldMap.
    /// </summary>
    public void ExitToWorldMap(bool withAnimation_ = true) {

        if (showCo != null && !showCo.IsDone) {
            UpdateMgr.Inst.StopSequence(showCo);
            showCo = null;
        }
        
        if (showTikiCo != null && !showTikiCo.IsDone) {
            UpdateMgr.Inst.StopSequence(showTikiCo);
            showTikiCo = null;
        }

        if (CurrentController == this) {
            CurrentController = null;
        }

        IslandBackButtonController.Inst.Hide();
        // Turns off raycasting on the panel so taps are ignored while leaving.
        if (islandPanel.GetComponent<BetterGraphicRaycaster>() != null)
            islandPanel.GetComponent<BetterGraphicRaycaster>().enabled = false;

        LeaderboardHudUINew.LoadAndCall(inst => {
            inst.OnTransitionBegin();
        });

        NewUICompatibilityHelper.Inst.CloseAllBriefcases();

        UpdateMgr.Inst.StartSequence(DoExitToWorldMap(withAnimation_), SequenceType.Normal, true);
    }

    private IEnumerator DoExitToWorldMap(bool withAnimation_) {
        if (withAnimation_) {
            if (zoomCo != null && !zoomCo.IsDone) {
                UpdateMgr.Inst.StopSequence(zoomCo);
                zoomCo = null;
            }

            // Zooms from the current scale with no node, so the content also drifts back to the
            // origin as it shrinks.
            zoomCo = UpdateMgr.Inst.StartSequence(DoZoomIn(
                    contentRect.transform.localScale.x,
                    exitIslandZoomEnd, exitIslandZoomTime, exitIslandZoomThreshold
                ),
                SequenceType.Normal, true);
            while (zoomCo != null && !zoomCo.IsDone) {
                yield return null;
            }
        }
        ClubPerkTributeIslandUIController.Inst.HideAll();

        // Resets the scroll view before the panel is deactivated and the instance unloaded.
        islandPanel.GetComponent<ZoomableScrollRect>().RestoreDefault();
        islandPanel.gameObject.SetActive(false);

        state = IslandControllerState.HIDE;
        TikiIslandController.Inst.ExitToWorldMap();

        HardwareEventsUtils.UnregisterBackBtnEvent("IslandToWorld", new RalteroApplication.HardwareBackPressedHandler(IslandBackButtonController.Inst.ExitToWorldMap));
        // After this the instance is unloaded; the class is marked with CanUnloadPrefabInstance.
        PrefabInstance.UnloadInstance(this);
    }

    /// <summary>
    /// Unlike ExitToWorldMap, this neither animates nor unloads, and CurrentController stays set.
    /// </summary>
    public void Hide() {
        // Stopping the show comes before the destroyed check, so it is done even when the object
        // is gone.
        if (showCo != null && !showCo.IsDone) {
            UpdateMgr.Inst.StopSequence(showCo);
            showCo = null;
        }

        if (!this) return; //already destroyed  (prevents this error: MissingReferenceException: The object of type 'IslandController' has been destroyed but you are still trying to access it.)

        ClubPerkTributeIslandUIController.Inst.HideAll();
        islandPanel.gameObject.SetActive(false);
        IslandBackButtonController.Inst.Hide();
        state = IslandControllerState.HIDE;

        HardwareEventsUtils.UnregisterBackBtnEvent("IslandToWorld", new RalteroApplication.HardwareBackPressedHandler(IslandBackButtonController.Inst.ExitToWorldMap));
    }

    /// <summary>
    /// IDLE starts an entry and pauses the back button; SHOWING only stores the node for DoShow to
    /// replay; any other state ignores the click and returns null.
    /// </summary>
    public CoroutineHandle OnClickLevelNode(TikiLevelNode lNode_) {
        if (state == IslandControllerState.IDLE) {
            enterNode = null;
            state = IslandControllerState.ENTERING_GAME;
            // Resumed at the end of DoEnterPreGame, or by OnEnterPreGameInterrupt when Show stops
            // that sequence.
            HardwareEventsUtils.PauseBackBtn();
        } else if (state == IslandControllerState.SHOWING) {
            enterNode = lNode_;
            return null;
        } else {
            return null;
        }

        if (enterPregameCo != null && !enterPregameCo.IsDone) {
            //Cannot click on level node when transitioning between levelup and island
            return enterPregameCo;
        }

        var poiCtrl = PoisTreasure.Inst;
        // A treasure entry needs the feature to show on the map and the treasure to sit on this
        // island's track at the clicked level number.
        if (TripeaksGlobals.Inst.poisTreasureConfig.ShouldShowPoiOnMap() && poiCtrl.GetPoisTreasureTrackID() == IslandInfo.trackID && poiCtrl.GetPoisTreasureLevelNum() == lNode_.LevelNum) {
            var pData = PoisTreasurePlayerData.Inst;
            TripeaksAnalyticsV2.SendUIEvent(
                            "poi_treasure",
                            "poi_reached",
                            sessionId: pData.poisTreasureSessionId.Data,
                            campaign: "", state: "",
                            currentTrack: poiCtrl.GetPoisTreasureTrackID(), currentLevel: poiCtrl.GetPoisTreasureLevelNum(),
                            type: null, k1: null, v1: null, k2: null, v2: null, k3: null, v3: null, k4: null, v4: null, k5: null, v5: null, k6: null, v6: null, k7: null, v7: null, k8: null, v8: null, k9: null, v9: null, k10: null, v10: null);

            // This handle is not stored in enterPregameCo, so Show cannot stop this sequence, and
            // the level-entry guard above does not see it.
            return UpdateMgr.Inst.StartSequence(DoEnterPoisTreasureGame(lNode_), SequenceType.Normal, true);
        }

        enterPregameCo = UpdateMgr.Inst.StartSequence(DoEnterPreGame(lNode_), SequenceType.Normal, true);
        return enterPregameCo;
    }

    private IEnumerator DoEnterPreGame(TikiLevelNode lNode_) {
        // A locked level undoes the click by returning state to IDLE; the back button is resumed
        // in both branches.
        if (IslandInfo.IsLevelUnlocked(lNode_.LevelNum)) {
            // SetLevelToBeLoaded is called twice with different flag pairs: once before the
            // animations and again when they are done.
            TriPeaks.Inst.SetLevelToBeLoaded(trackID, lNode_.LevelNum, false, true);

            bool levelUnlockingAnimationPlayed = IslandInfo.IsLevelUnlockAnimationPlayed(lNode_.LevelNum);
            // The pan is tied to this game object and not awaited, so it runs alongside the tiki
            // move.
            UpdateMgr.Inst.StartSequence(gameObject, DoPanTo(lNode_), SequenceType.Normal, true, false);
            var movingTikiCo = TikiIslandController.Inst.MoveTiki(lNode_, levelUnlockingAnimationPlayed, false);
            while (movingTikiCo != null && !movingTikiCo.IsDone) {
                yield return null;
            }

            // The unlock animation plays only when the island records that it has not played for
            // this level yet.
            if (!levelUnlockingAnimationPlayed) {
                var levelUnlockingCo = lNode_.PlayUnlockAnimation();
                yield return levelUnlockingCo;
            }

            var poiCtrl = PoiIslandController.Inst;
            // Holds the entry while the treasure controller sets interruptPreGame.
            if (poiCtrl != null && poiCtrl.interruptPreGame) {
                //wait for poi treasure render pregame
                while (poiCtrl.interruptPreGame) {
                    yield return null;
                }
            }

            TriPeaks.Inst.SetLevelToBeLoaded(trackID, lNode_.LevelNum, true, false);

            // A short pause before the island is hidden.
            yield return new WaitForSeconds(0.5f);
            Hide();
        } else {
            state = IslandControllerState.IDLE;
        }
        // Not reached if Show stops this sequence, which is why Show calls
        // OnEnterPreGameInterrupt.
        HardwareEventsUtils.ResumeBackBtn();
    }

    private IEnumerator DoEnterPoisTreasureGame(TikiLevelNode lNode_) {
        TriPeaks.Inst.SetLevelToBeLoaded(trackID, lNode_.LevelNum, false, true);
        // Back and club buttons are hidden at once, before the tiki moves.
        IslandBackButtonController.Inst.Hide();
        ClubHudButtonController.Inst.Hide();  //hide ad button

        bool levelUnlockingAnimationPlayed = IslandInfo.IsLevelUnlockAnimationPlayed(lNode_.LevelNum);
        // Started without a game object and not awaited, so it runs alongside the tiki move.
        UpdateMgr.Inst.StartSequence(DoPanTo(lNode_), SequenceType.Normal, true);
        var movingTikiCo = TikiIslandController.Inst.MoveTiki(lNode_, levelUnlockingAnimationPlayed, false);
        while (movingTikiCo != null && !movingTikiCo.IsDone) {
            yield return null;
        }

        if (!levelUnlockingAnimationPlayed) {
            var levelUnlockingCo = lNode_.PlayUnlockAnimation();
            yield return levelUnlockingCo;
        }

        // A third flag pair, set before the treasure game is loaded and awaited.
        TriPeaks.Inst.SetLevelToBeLoaded(trackID, lNode_.LevelNum, false, false);
        yield return PoisTreasure.Inst.poisTreasureGame.LoadPoisTreasureGame();

    }

    /// <summary>
    /// Undoes the back-button pause and the ENTERING_GAME state that OnClickLevelNode set, so the
    /// map accepts clicks again.
    /// </summary>
    private void OnEnterPreGameInterrupt() {
        HardwareEventsUtils.ResumeBackBtn();
        state = IslandControllerState.IDLE;
    }

}
