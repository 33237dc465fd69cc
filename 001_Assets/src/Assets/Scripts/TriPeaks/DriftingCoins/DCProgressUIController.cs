/*
 * A modal dialog that lists the active daily quests and animates their progress. Show flushes goal
 * sync, copies the active goals and opens the dialog. OnDidStartShow sorts the goals and builds
 * one row per goal id, and OnDidFinishShow plays DisplayQuests, which runs the rows in order and
 * reveals the exit button. SwapInNewGoal replaces complete or expired goals in place, keeping
 * questWindows and displayGoals in step. OnDidFinishHide deactivates expired timed goals, destroys
 * the rows and clears the state. The heartbeat is enabled at show start and disabled after hide.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_1;
using Raltero.Core;
using Raltero.Api;

public class DCProgressUIController : UIBaseModalDialogController {
    public static DCProgressUIController Inst; // singleton

    /// <summary>
    /// Maps a goal id to its row object, holding at most one row per id.
    /// </summary>
    private Dictionary<string, GameObject> questWindows;
    public GameObject questContainer;
    public GameObject questPrefab;
    public GameObject exitButton;
    public GameObject coinsMeter;
    public UnityEngine.UI.Text coinText;
    public GameObject confetti;
    /// <summary>
    /// True from Show until OnDidFinishHide completes.
    /// </summary>
    public bool isDisplaying = false;

    private bool shouldShowGoTo = true;
    private Ixviro.V1_1.Heartbeat heartbeat;

    private List<GoalSyncBaseData> displayGoals;

    /// <summary>
    /// Hands PrefabInstance.UseType a readiness check, Inst != null, and a call that runs action on
    /// Inst.
    /// </summary>
    public static void LoadAndCall(Delegates.Action<DCProgressUIController> action, bool callOnFailure = false, bool activityIndicator = true )
    {
        PrefabInstance.UseType<DCProgressUIController>(
            () => Inst != null,
            () => action(Inst),
            callOnFailure,
            activityIndicator
        );
    }

    /// <summary>
    /// Only the first instance becomes Inst, but each instance still builds its own collections.
    /// The canvas renders through the main camera.
    /// </summary>
    protected virtual void Awake() {
        if (Inst == null) {
            Inst = this;
        }
        questWindows = new Dictionary<string, GameObject>();
        GetComponent<Canvas>().worldCamera = Camera.main;

        heartbeat = GetComponent<Heartbeat>();
        displayGoals = new List<GoalSyncBaseData>();
    }

    /// <summary>
    /// source feeds only analytics. The active goals are copied into displayGoals, so later changes
    /// to the active list don't change this dialog's rows.
    /// </summary>
    public void Show( bool shouldShowGoToBtn, string source ) {
        GoalSyncNamespace.Inst.Flush();
        questWindows.Clear();
        displayGoals.Clear();
        // Analytics
        TripeaksAnalyticsV2.SendUIEvent( "quest", "show", source );
        List<GoalSyncBaseData> activeGoals = GoalSyncNamespace.Inst.GetActiveGoals();
        shouldShowGoTo = shouldShowGoToBtn;
        foreach( GoalSyncBaseData goal in activeGoals ) {
            displayGoals.Add( goal );
        }
        isDisplaying = true;

        NewUICompatibilityHelper.Inst.HideRalteroButton();
        Show();   // ForcedDailyQuestBoardMgr is responsible for hiding the moneyhud
    }

    protected override void OnDidStartShow() {
        base.OnDidStartShow();
        confetti.SetActive(false);
        heartbeat.enabled = true;
        exitButton.SetActive(false);
        ChatUIController.Inst.Hide();

        // The goals' own ordering sets both the row order and the order DisplayQuests plays them
        // in.
        displayGoals.Sort();

        foreach (GoalSyncBaseData syncData in displayGoals)
        {
            if (!questWindows.ContainsKey(syncData.Id))
            {
                GoalTimedSyncData timedGoal = syncData as GoalTimedSyncData;

                // Timers start only for timed goals that have not expired. Expired ones keep
                // showing 0:00 until they are swapped.
                if (timedGoal != null && !timedGoal.IsExpired())
                {
                    timedGoal.ActivateTimer();
                }

                GameObject questWindow = Instantiate(questPrefab);

                DCProgressItemController itemCtrl = 
                    questWindow.GetComponent<DCProgressItemController>();  
                // The DCQuestDisplayItem is taken from the first child under
                // questDisplayPrefabInst.
                GameObject questChild = 
                    itemCtrl.questDisplayPrefabInst.transform.GetChild(0).gameObject;
                DCQuestDisplayItem questDisplay = 
                    questChild.GetComponent<DCQuestDisplayItem>();
                questDisplay.SetShowInEnd( true );

                questWindows.Add(syncData.Id, questWindow);
                questWindow.transform.SetParent(questContainer.transform, false);

                GoalBaseData goalData = syncData.GetGoalData();

                // Each row is filled asynchronously in a sequence tied to that row's object.
                UpdateMgr.Inst.StartSequence(
                    itemCtrl.gameObject, 
                    itemCtrl.UpdateDisplayInfo(goalData, syncData, shouldShowGoTo),
                    SequenceType.Normal, true, false);
            }
            else
            {
                // A repeated id gets no second row, so DisplayQuests later drives the existing row
                // for it again.
                TPL.Warn("We have a duplicate goal id. This shouldn't happen.");
            }
        }
    }
    
    protected override void OnDidFinishShow() {
        base.OnDidFinishShow();
        UpdateMgr.Inst.StartSequence(DisplayQuests(), SequenceType.Normal, true);
        
        HardwareEventsUtils.RegisterBackBtnEvent("DailyQuestsProgress", Hide);
    }

    /// <summary>
    /// Every row except the last starts without waiting, with the 0.5 delay yielded between them.
    /// Only the last row's handle is awaited, and an extra pause follows if any goal completed.
    /// With 3 goals, rows 0 and 1 start with delays and row 2 is awaited.
    /// </summary>
    private IEnumerator DisplayQuests()
    {
        float delay = 0.5f;
        // With no goals this is -1, so the loop never runs and only the exit button appears.
        int finalGoalIndex = displayGoals.Count - 1;

        bool anyGoalsComplete = false;

        for (int i = 0; i < displayGoals.Count; i++)
        {
            GoalSyncBaseData goalSD = displayGoals[i];

            if (goalSD != null)
            {
                DCProgressItemController itemCtrl = 
                    questWindows[goalSD.Id].GetComponent<DCProgressItemController>();

                if (itemCtrl != null)
                {
                    // Only wait for the final goal to finish
                    if (i < finalGoalIndex)
                    {
                        itemCtrl.DisplayWithProgress(goalSD, coinsMeter, coinText);
                        yield return delay;
                    }
                    else
                    {
                        yield return itemCtrl.DisplayWithProgress(goalSD, coinsMeter, coinText);
                    }

                    if (goalSD.IsComplete())
                    {
                        anyGoalsComplete = true;
                    }
                }
                else
                {
                    TPL.Warn("DCProgressUIController:DisplayQuests: itemCtrl should not be NULL");
                }
            }
            else
            {
                TPL.Warn("DCProgressUIController:DisplayQuests: goalSD should not be NULL");
            }
        }

        if (anyGoalsComplete)
        {
            // Wait a little extra with anything complete.
            yield return 1f;
        }

        if (exitButton != null)
        {
            exitButton.SetActive(true);
        }
    }

    public CoroutineHandle SwapInNewGoal(GoalSyncBaseData newGoal, DCQuestDisplayItem questDisplay)
    {
        return UpdateMgr.Inst.StartSequence(this.gameObject, DoSwapInNewGoal(newGoal, questDisplay), SequenceType.Normal, true, false);
    }

    private System.Collections.IEnumerator DoSwapInNewGoal(GoalSyncBaseData newGoal, DCQuestDisplayItem questDisplay)
    {
        // The id is read from the row before it is reused, because the row is re-keyed to the new
        // goal below.
        string dismissedGoalId = questDisplay.goalId;

        // Nothing happens without a replacement. Otherwise the old goal is deactivated if it is an
        // expired timed goal, and the row fades out, is re-keyed, refilled without a go-to button
        // and faded back in with a new badge.
        if (newGoal != null)
        {   
            // Destroy expired timed goals
            GoalSyncBaseData goalSD = GoalSyncNamespace.Inst.GetGoalForId(dismissedGoalId);
            GoalTimedSyncData timedGoal = goalSD as GoalTimedSyncData;
            if (timedGoal != null && timedGoal.IsExpired())
            {
                goalSD.Deactivate();
            }

            yield return 2.5f;

            // Fade out
            DCProgressItemController itemCtrl = questWindows[dismissedGoalId].GetComponent<DCProgressItemController>();
            itemCtrl.animator.Play("ReverseShow");

            yield return 1.5f;

            // Ensure we remove and replace gameobject ref
            GameObject questObj = questWindows[dismissedGoalId];
            questWindows.Remove(dismissedGoalId);
            // newGoal.Id must not already have a row, because Dictionary.Add throws on a duplicate
            // key.
            questWindows.Add(newGoal.Id, questObj);

            //Replace display goal info
            for (int i = 0; i < displayGoals.Count; i++)
            {
                if (displayGoals[i].Id.Equals(dismissedGoalId))
                {
                    displayGoals.RemoveAt(i);
                    break;
                }
            }

            // The new goal goes to the end of the list for heartbeat refreshes, while its row
            // object keeps its place in the container.
            displayGoals.Add(newGoal);

            yield return itemCtrl.UpdateDisplayInfo(newGoal.GetGoalData(), newGoal, false);
            questDisplay.questExpired.SetActive(false);

            GoalSyncNamespace.Inst.ActivateTimers();
            questDisplay.questData.SetActive(true);

            // Fade in
            itemCtrl.animator.Play("Show");

            yield return 0.75f;

            questDisplay.questNewBadge.SetActive(true);
        }
    }

    protected override void OnDidFinishHide() {
        base.OnDidFinishHide();
        // The dialog is fully hidden, so the chat that OnDidStartShow hid is offered again.
        ChatManager.Inst.TryShow();

        // Destroy expired timed goals
        List<GoalSyncBaseData> activeGoals = GoalSyncNamespace.Inst.GetActiveGoals();
        // This catches expired timed goals that SwapInNewGoal did not deactivate, such as those
        // for which no replacement was returned.
        foreach (GoalSyncBaseData syncData in activeGoals)
        {
            GoalTimedSyncData timedGoal = syncData as GoalTimedSyncData;
            if (timedGoal != null && timedGoal.IsExpired())
            {
                syncData.Deactivate();
            }
        }

        NewUICompatibilityHelper.Inst.ShowRalteroButton();
        heartbeat.enabled = false;

        coinsMeter.SetActive(false);

        foreach (KeyValuePair<string, GameObject> entry in questWindows)
        {
            Destroy(entry.Value);
        }

        questWindows.Clear();
        displayGoals.Clear();
        isDisplaying = false;
        HardwareEventsUtils.UnregisterBackBtnEvent("DailyQuestsProgress", Hide);
    }

    public void OnHeartBeat(int limit = 100)
    {
        // Each displayed goal's row is looked up by id and its timer refreshed. Goals without a
        // row are skipped.
        foreach (GoalSyncBaseData goalData in displayGoals)
        {
            GameObject questWindow = null;

            if (questWindows.TryGetValue(goalData.Id, out questWindow))
            {
                questWindow.GetComponent<DCProgressItemController>().UpdateTimer(goalData);
            }
        }   
    }

    void onDestroy() {
        if (Inst == this) {
            Inst = null;
        }
    }
}
