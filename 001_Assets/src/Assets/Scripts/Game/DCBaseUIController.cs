/*
 * Drives the daily quest screen. TryShow checks the feature level; a coroutine then closes the
 * loading clouds, hides whichever view was up (club screen, world map or island) and the HUD
 * buttons, builds one slot object per in-use goal slot and one totem per active goal, and plays
 * each totem's progress display. Totems are keyed by display index in activeTotemCtrls and slot
 * objects by slot id in activeSlotObjects; both dictionaries are built only in DoShowChallenges,
 * so Refresh, OnHeartBeat and GetReadyToExit depend on it having run. Hide does the reverse under
 * the clouds: it destroys every totem and slot and returns to the view stored in fromContext.
 * While the screen is shown, the Heartbeat component is enabled for timer updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixviro.V1_1;

/**
 * daily challenges base UI
 **/
public class DCBaseUIController : UIBaseController
{
    public const int NUM_TOTEMS = 6; // number of totems in the main display

    public static DCBaseUIController Inst;

    public GameObject questContainer;
    public GameObject comeBackSmall;
    public GameObject comeBackLarge;
    public GameObject exitButton;
    /// <summary>
    /// One prefab per display index; GetDisplayId picks which one a goal gets.
    /// </summary>
    public GameObject[] totemPrefabs = new GameObject[NUM_TOTEMS];
    public GameObject slotPrefab;

    Dictionary<int, DCTotemDisplayController> activeTotemCtrls;
    Dictionary<string, GameObject> activeSlotObjects;

    /// <summary>
    /// The view that was hidden when the screen opened; it is restored on exit and then cleared.
    /// </summary>
    object fromContext;
    Heartbeat heartbeat;

    /// <summary>
    /// Hands PrefabInstance.UseType a getter for Inst and a callback that runs action on it; both
    /// flags are passed through unchanged.
    /// </summary>
    public static void LoadAndCall(Delegates.Action<DCBaseUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        PrefabInstance.UseType<DCBaseUIController>(
            () => { return Inst; },
            () => { action(Inst); },
            callOnFailure, activityIndicator); 
    }

    public static bool IsShowing
    {
        get
        {
            if (Inst == null) return false;
            return Inst.panel.activeInHierarchy;
        }
    }

    void Awake()
    {
        // The first instance becomes Inst; later instances leave it unchanged.
        if (Inst == null) Inst = this;
        GetComponent<Canvas>().worldCamera = Camera.main;
        heartbeat = GetComponent<Heartbeat>();
    }

    void onDestroy()
    {
        if (Inst == this) { Inst = null; }
    }

    void Start()
    {
    }
    
    public void Refresh()
    {
        var activeGoals = GoalSyncNamespace.Inst.GetActiveGoals();
        UpdateTotemDisplay(activeGoals);
    }

    /// <summary>
    /// A stored displayId under NUM_TOTEMS is used directly. Otherwise the first index from 0 to 5
    /// that no active goal stores is returned: with active goals stored at 0, 1 and 7, the goal
    /// stored at 7 gets 2. A null goal or a full set of six falls back to 0. The result is
    /// recomputed on each call, so it can shift when other goals change.
    /// </summary>
    private int GetDisplayId(GoalSyncBaseData goalSD)
    {
        if (goalSD != null)
        {
            if (goalSD.displayId.Data < NUM_TOTEMS)
                return goalSD.displayId.Data;
            else
            {
                var activeGoals = GoalSyncNamespace.Inst.GetActiveGoals();
                for (int i = 0; i < NUM_TOTEMS; ++i)
                {
                    // Stays true while no active goal stores index i, so true means i is free.
                    bool idFound = true; // assume id found until it is known to be untrue
                    foreach (var currGoalSD in activeGoals)
                    {
                        if (currGoalSD != null)
                        {
                            var currDisplayId = currGoalSD.displayId.Data;
                            if (currDisplayId == i)
                            {
                                idFound = false;
                                break;
                            }
                        }
                    }
                    
                    if (idFound) return i;
                }
            }
        }

        return 0; // default main totem
    }

    //handles things like countdowns/timers on the main display
    public void OnHeartBeat(int limit = 100)
    {
        // Goals whose display index has no totem controller are skipped.
        var activeGoals = GoalSyncNamespace.Inst.GetActiveGoals();
        foreach (var goalSD in activeGoals)
        {
            var displayId = GetDisplayId(goalSD);
            if (activeTotemCtrls.ContainsKey(displayId))
            {
                activeTotemCtrls[displayId].UpdateTimer(goalSD);
            }
        }
    }

    public void TryShow()
    {
        // Below the feature level only an alert is shown, and the screen never opens.
        if (!GoalDataDB.Inst.FeatureLevelRequirementMet())
        {
            GenericDialog.Inst.Alert(Text.Inst.TranslateIfContains("daily_quests_title"),
                String.Format(Text.Inst.TranslateIfContains("daily_quests_level_requirement"), GoalDataDB.Inst.featureLevelRequirement),
                "OK");
        }
        else
        {
            UpdateMgr.Inst.StartSequence(DoShowChallenges(), SequenceType.Normal, wantsDisable: true);
        }
    }

    IEnumerator DoShowChallenges()
    {
        // Hidden until the progress animations end, so the screen cannot be left partway through
        // the show.
        exitButton.SetActive(false);

        // Waits for the clouds object to exist and then for it to finish closing, so the views
        // below are swapped while covered.
        while (!LoadingClouds.Inst)
            yield return null;

        LoadingClouds.Inst.StartLoading();
        while (LoadingClouds.Inst.IsCloudClosing)
        {
            yield return null;
        }

        // The club screen is hidden without its own clouds, since these are already closed, and it
        // becomes the return target; otherwise the world map or island is hidden instead.
        if (ClubMainScreenController.IsShowing)
        {
            ClubMainScreenController.HideCfg cfg = new ClubMainScreenController.HideCfg();
            cfg.needLoadingClouds = false;
            cfg.exitAndClearPrecontext = false;

            ClubMainScreenController.SafeHide(cfg);
            fromContext = ClubMainScreenController.Inst;
        }
        else 
            HideWorldMap();

        HideUIElements();

        GoalSyncNamespace.Inst.DailyGoalCheck();

        TripeaksAnalyticsV2.SendUIEvent("quest", "show", "hud");
        panel.SetActive(true);
        heartbeat.enabled = true;

        // Rebuilt on every show; GetReadyToExit empties them again.
        activeSlotObjects = new Dictionary<string, GameObject>();
        activeTotemCtrls = new Dictionary<int, DCTotemDisplayController>();

        AddSlots(); // add slots before placing totems in them

        var activeGoals = GoalSyncNamespace.Inst.GetActiveGoals();
        for (var i = 0; i < activeGoals.Count; ++i)
        {
            ActivateTotemForGoal(activeGoals[i]);
        }

        GoalSyncNamespace.Inst.ActivateTimers();

        UpdateTotemDisplay(activeGoals);
        HardwareEventsUtils.RegisterBackBtnEvent("DailyQuestsMain", Hide);

        // Releases the clouds to open, then waits for their animation so the progress display
        // plays in view.
        LoadingClouds.Inst.waiting = false;
        while (LoadingClouds.Inst.IsAnimating)
        {
            yield return null;
        }

        yield return DisplayGoalsWithProgress(activeGoals);
        // Flush runs only after all progress displays have finished.
        GoalSyncNamespace.Inst.Flush();

        exitButton.SetActive(true);

        yield return null;
    }

    IEnumerator DisplayGoalsWithProgress(List<GoalSyncBaseData> activeGoals)
    {
        // All displays are started first and then awaited in order, so the total wait is about
        // that of the longest one; goals without a totem leave a null handle, which is skipped.
        var numGoals = activeGoals.Count;
        CoroutineHandle[] coros = new CoroutineHandle[numGoals];

        for (var i = 0; i < numGoals; ++i)
        {
            var goalSD = activeGoals[i];
            var displayIndex = GetDisplayId(goalSD);
            DCTotemDisplayController totemDisplayController;
            if (activeTotemCtrls.TryGetValue(displayIndex, out totemDisplayController) && totemDisplayController)
            {
                coros[i] = UpdateMgr.Inst.StartSequence(totemDisplayController.gameObject, totemDisplayController.DisplayWithProgress(goalSD), SequenceType.Normal, wantsDisable: true, singleton: false);
            }
        }

        foreach (var coro in coros)
        {
            if (coro != null)
                yield return coro;
        }
    }

    void AddSlots()
    {
        // Only slots with a current goal are recorded, keyed by slot id, and placed under
        // questContainer.
        var inUseSlots = GoalSyncNamespace.Inst.GetInUseSlots();
        foreach (var slotSD in inUseSlots)
        {
            GameObject slotObj = GameObject.Instantiate(slotPrefab);

			if (slotSD.CurrentGoalId != null) // only add if current goal is in use
			{
				activeSlotObjects.Add(slotSD.Id, slotObj);
				slotObj.transform.SetParent(questContainer.transform, false);
			}
        }
    }

    DCTotemDisplayController ActivateTotemForGoal(GoalSyncBaseData goalSD)
    {
        // GetDisplayId's result indexes totemPrefabs, which holds one prefab per display index.
        GameObject totemObj = GameObject.Instantiate(totemPrefabs[GetDisplayId(goalSD)]);
        DCTotemDisplayController totem = totemObj.GetComponent<DCTotemDisplayController>();
        int totemDisplayIndex = GetDisplayId(goalSD);
        // Any existing entry for the index is removed first because Dictionary.Add throws on a
        // duplicate key; the new totem then takes its place.
        if(activeTotemCtrls.ContainsKey(totemDisplayIndex)){
            activeTotemCtrls.Remove(totemDisplayIndex);
        }
        activeTotemCtrls.Add(totemDisplayIndex, totem);

        var slotObjForGoal = GoalSyncNamespace.Inst.GetSlotFromGoalId(goalSD.Id) as GoalSlotSyncData;
        if (slotObjForGoal != null && activeSlotObjects.ContainsKey(slotObjForGoal.Id))
        {
            //move totem obj into appropriate slot object
            GameObject slotObj = activeSlotObjects[slotObjForGoal.Id];
            totemObj.transform.SetParent(slotObj.transform, false);
        }
        else
        {
            // legacy case where goal does not have a current slot
            GameObject slotObj = GameObject.Instantiate(slotPrefab);
            // A goal with no recorded slot gets its own slot object under a legacy_goal: key,
            // which keeps it apart from slot ids and lets GetReadyToExit destroy it with the rest.
            activeSlotObjects.Add("legacy_goal:" + goalSD.Id, slotObj);
            slotObj.transform.SetParent(questContainer.transform, false);
            totemObj.transform.SetParent(slotObj.transform, false);
        }

        return totem;
    }

    public override void Hide()
    {
        UpdateMgr.Inst.StartSequence(DoHideChallenges(), SequenceType.Normal, wantsDisable: true);
    }

    IEnumerator DoHideChallenges()
    {
        while(!LoadingClouds.Inst)
            yield return null;

        LoadingClouds.Inst.StartLoading();
        while (LoadingClouds.Inst.IsCloudClosing)
        {
            yield return null;
        }

        // Teardown happens while the clouds are closed, before the previous view returns.
        GetReadyToExit();

        // The club screen is reopened through WaitShow and awaited; the world map and the island
        // go through ShowWorldMap.
        if (fromContext is ClubMainScreenController)
        {
            ClubMainScreenController.ShowCfg cfg = new ClubMainScreenController.ShowCfg();
            cfg.needLoadingClouds = false;
            cfg.updateFromContext = false;
            yield return ClubMainScreenController.Inst.WaitShow(cfg);
            fromContext = null;
        }
        else ShowWorldMap();

        LoadingClouds.Inst.waiting = false;
        // Matches the registration made in DoShowChallenges.
        HardwareEventsUtils.UnregisterBackBtnEvent("DailyQuestsMain", Hide);
        yield return null;
    }

    public void GetReadyToExit()
    {
        // Runs before fromContext is cleared, because ShowUIElements reads it to decide whether to
        // show the world selector button.
        ShowUIElements();
        panel.SetActive(false);
        heartbeat.enabled = false;
        comeBackLarge.SetActive(false);
        comeBackSmall.SetActive(false);

        var activeGoalsSD = GoalSyncNamespace.Inst.GetActiveGoals();
        foreach (var goalSD in activeGoalsSD)
        {
            GoalTimedSyncData goalTimedSD = goalSD as GoalTimedSyncData;
            // Only timed goals past their expiry are deactivated here; other goals stay active.
            if (goalTimedSD != null && goalTimedSD.IsExpired()) // deactivate expired goals
            {
                goalSD.Deactivate();
            }
        }

        // The loops only read the dictionaries; their entries are dropped by Clear after each
        // loop.
        foreach (var totemID in activeTotemCtrls.Keys)
        {
            if (activeTotemCtrls.ContainsKey(totemID) && activeTotemCtrls[totemID] != null)
            {
                Destroy(activeTotemCtrls[totemID].gameObject);
            }
        }
        activeTotemCtrls.Clear();

        foreach (var slotID in activeSlotObjects.Keys)
        {
            if (activeSlotObjects.ContainsKey(slotID) && activeSlotObjects[slotID] != null)
            {
                Destroy(activeSlotObjects[slotID]);
            }
        }
        activeSlotObjects.Clear();
    }

    void ShowUIElements()
    {
        // The leaderboard HUD returns only when the event is enabled and player data for the
        // current event exists.
        if (LeaderboardEventStaticDB.Inst.leaderboardEnabled && LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData() != null)
        {
            LeaderboardHudUINew.LoadAndCall((inst) => { inst.Show(); }, false, false);
        }

        InboxHudButtonUIController.Inst.Show();
        ClubHudButtonController.Inst.TryShow();
        FreeCoinsHUDController.Inst.Show();
        DCHudButtonUIController.Inst.Show();
        ShareAppHudButtonUICtrl.Inst.Show();

        if (IslandController.CurrentController != null && IslandController.CurrentController.IsShowing() && IslandBackButtonController.Inst.CanShow)
        {
            IslandBackButtonController.Inst.Show();
        }

        if (fromContext is WorldMapController)
        {
            WorldSelectorButtonController.Inst.Show();
        }
    }

    void HideWorldMap()
    {
        // Prefers the active world map and falls back to the island; if neither is showing,
        // fromContext is left as it was.
        WorldMapController wmc = WorldMapSwitch.Inst.GetActiveWorldMapController();
        if (wmc != null && wmc.IsShowing())
        {
            wmc.Hide();
            fromContext = wmc;
        }
        else
        {
            var islandC = IslandController.CurrentController;
            if (islandC != null && islandC.IsShowing())
            {
                islandC.Hide();
                fromContext = islandC;
            }
        }
    }

    void ShowWorldMap()
    {
        // The world map is shown again without its cloud animation, since the clouds already cover
        // the switch; fromContext is cleared either way.
        if (fromContext != null)
        {
            if (fromContext is WorldMapController)
            {
                var config = new WorldMapController.ShowConfig();
                config.needCloudLoadingAnimation = false;
                ((WorldMapController)fromContext).Show(config); 
            }
            else if (fromContext is IslandController)
            {
                ContextSwitch.PresentBaseUI<IslandController>();
            }
        }

        fromContext = null;
    }

    void HideUIElements()
    {
        TriPeaks.Inst.SetBriefcaseViewsToPassthrough();
        InboxHudButtonUIController.Inst.Hide();
        ClubHudButtonController.Inst.Hide();
        FreeCoinsHUDController.Inst.Hide();
        DCHudButtonUIController.Inst.Hide();
        ShareAppHudButtonUICtrl.Inst.Hide();
        IslandBackButtonController.Inst.Hide();
        WorldSelectorButtonController.Inst.Hide();
    }

    void UpdateTotemDisplay(List<GoalSyncBaseData> activeGoals)
    {
        //timers, progress bars, goal names, etc.
        foreach (var goalSD in activeGoals)
        {
            var goalSDBaseData = goalSD.GetGoalData();
            int totemID = GetDisplayId(goalSD);
            // Indexes the dictionary directly, so every active goal's display index needs a
            // controller; otherwise KeyNotFoundException is thrown.
            activeTotemCtrls[totemID].UpdateDisplayInfo(goalSDBaseData, goalSD);
        }

        // With no active goals only the small come-back panel shows; with any goals both panels
        // are hidden.
        if (activeGoals.Count == 0)
        {
            comeBackLarge.SetActive(false);
            comeBackSmall.SetActive(true);
        }
        else
        {
            comeBackSmall.SetActive(false);
            comeBackLarge.SetActive(false);
        }
    }

    public IEnumerator SwapInNewGoal(GoalSyncBaseData newGoal, DCQuestDisplayItem questDisplay)
    {
        // Nothing is swapped when newGoal is null.
        string dismissedGoalId = questDisplay.goalId;
		
		if (newGoal != null)
		{
			// put away the dismissed goal
			var goalSD = GoalSyncNamespace.Inst.GetGoalForId(dismissedGoalId);
            GoalTimedSyncData goalSDTimed = goalSD as GoalTimedSyncData;
            // The dismissed goal is deactivated only if it is timed and already expired.
            if (goalSDTimed != null && goalSDTimed.IsExpired()) // in the case of timed goal check to see if expired
            {
                goalSD.Deactivate();
            }

			// A totem is built for newGoal, replacing any controller at its display index, and it
			// plays the goodbye animation before its info is filled in.
			DCTotemDisplayController totemCtrlForDismissed = ActivateTotemForGoal(newGoal);
			totemCtrlForDismissed.totemAnimator.Play("dailyQuest_goodbye");

			GoalSyncNamespace.Inst.ActivateTimers ();

			// get new one in there
			GoalBaseData goalStaticData = newGoal.GetGoalData();
			totemCtrlForDismissed.UpdateDisplayInfo(goalStaticData, newGoal);

			// add new notification
			yield return new WaitForSeconds(1.5f);

			// The new badge appears after the 1.5 second wait.
			totemCtrlForDismissed.TurnOnNewBadge();
		}

        yield return null;
    }

    /// <summary>
    /// Toggles only the panel, with no clouds, HUD or context changes, and does nothing when no
    /// instance exists.
    /// </summary>
    public static void SafeHide()
    {
        if (Inst == null) return;

        Inst.panel.SetActive(false);
    }

    public static void SafeShow()
    {
        if (Inst == null) return;

        Inst.panel.SetActive(true);
    }
}
