/*
 * Fills and animates one quest row in the progress dialog. UpdateDisplayInfo waits briefly for the
 * row's DCQuestDisplayItem, resets its buttons and timer, and shows the goal at zero progress.
 * DisplayWithProgress later animates the bar to the real count and, for a complete or expired
 * goal, swaps in a replacement through DCProgressUIController. The dialog calls UpdateTimer on
 * each heartbeat. The cached questDisplay is shared state, and DoDisplayWithProgress does nothing
 * until UpdateDisplayInfo has found it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Raltero.Core;

public class DCProgressItemController : MonoBehaviour
{
    public GameObject questDisplayPrefabInst;

    public Animator animator;

    private DCQuestDisplayItem questDisplay;

    /// <summary>
    /// shouldShowGoTo controls only the go-to button. The timer and collect button always start
    /// hidden, and UpdateTimer turns the timer back on for an incomplete timed goal.
    /// </summary>
    public System.Collections.IEnumerator UpdateDisplayInfo(GoalBaseData goalBD, GoalSyncBaseData goalSD, bool shouldShowGoTo)
    {
        yield return WaitForQuestDisplay();

        if (questDisplay != null)
        {
            if (questDisplay.goToButton != null)
            {
                questDisplay.goToButton.SetActive(shouldShowGoTo);
            }
            else
            {
                TPL.Warn("DCProgressItemController:UpdateDisplayInfo: questDisplay.goToButton should not be NULL");
            }
            
            if (questDisplay.timer != null)
            {
                questDisplay.timer.SetActive(false);
            }
            else
            {
                TPL.Warn("DCProgressItemController:UpdateDisplayInfo: questDisplay.timer should not be NULL");
            }
            
            if (questDisplay.collectButton != null)
            {
                questDisplay.collectButton.SetActive(false);
            }
            else
            {
                TPL.Warn("DCProgressItemController:UpdateDisplayInfo: questDisplay.collectButton should not be NULL");
            }

            questDisplay.UpdateGoalData(goalBD, goalSD, this);
            UpdateProgress(goalSD);
            UpdateTimer(goalSD);
        }
        else
        {
            TPL.Warn("DCProgressItemController:UpdateDisplayInfo: questDisplay should not be NULL");
        }
    }

    /// <summary>
    /// Retries the child lookup every 0.05 s for roughly a quarter second, warning on each miss. If
    /// the lookup never succeeds, questDisplay stays null. Once found, the item is cached and later
    /// calls return at once.
    /// </summary>
    private System.Collections.IEnumerator WaitForQuestDisplay()
    {
        if (questDisplay == null)
        {
            float timeOut = 0.25f;
            float elapsedTime = 0;
            float interval = 0.05f;

            while (elapsedTime <= timeOut)
            {
                questDisplay = questDisplayPrefabInst.GetComponentInChildren<DCQuestDisplayItem>();

                if (questDisplay == null)
                {
                    TPL.Warn("DCProgressItemController:WaitForQuestDisplay: questDisplay should not be NULL");

                    elapsedTime += interval;
                    yield return new WaitForSeconds(interval);
                }
                else
                {
                    break;
                }
            }
        }
    }

    private void UpdateProgress(GoalSyncBaseData goalSD)
    {
        // Progress always starts at zero so DoDisplayWithProgress can animate from there. For
        // example, a target of 1500 shows "0/1,500" with N0 grouping, though the separator follows
        // the current culture.
        questDisplay.status.text = "0/" + goalSD.Target.ToString("N0");
        questDisplay.progressBar.Setup(0f);
    }

    /// <summary>
    /// The timer shows only for an incomplete timed goal. An expired one reads 0:00, and a running
    /// one shows its remaining time.
    /// </summary>
    public void UpdateTimer(GoalSyncBaseData goalSD)
    {
        if (questDisplay != null)
        {
            GoalTimedSyncData timedGoal = goalSD as GoalTimedSyncData;
            if (!goalSD.IsComplete() && timedGoal != null)
            {
                questDisplay.timer.SetActive(true);

                if (timedGoal.IsExpired())
                {
                    questDisplay.timeLeft.text = "0:00";
                }
                else if (questDisplay.timeLeft != null)
                {
                    questDisplay.timeLeft.text = TimeUtils.GetTimeString(
                        timedGoal.GetRemainingTime());
                }
                else
                {
                    TPL.Warn("DCProgressItemController:UpdateTimer: questDisplay.timeLeft should not be NULL");
                }
            }
            else
            {
                questDisplay.timer.SetActive(false);
            }
        }
        else
        {
            TPL.Warn("DCProgressItemController:UpdateTimer: questDisplay should not be NULL");
        }
    }

    public CoroutineHandle DisplayWithProgress(GoalSyncBaseData goalSD, GameObject coinMeter, UnityEngine.UI.Text coinText)
    {
        return UpdateMgr.Inst.StartSequence(this.gameObject, DoDisplayWithProgress(goalSD, coinMeter, coinText), SequenceType.Normal, true, false);
    }

    /// <summary>
    /// Returns at once without a goal or a found display item. The bar animates only when Current
    /// is nonzero, and an incomplete goal that has not expired stops after that.
    /// </summary>
    private System.Collections.IEnumerator DoDisplayWithProgress(GoalSyncBaseData goalSD, GameObject coinMeter, UnityEngine.UI.Text coinText)
    {
        if (goalSD == null || questDisplay == null)
        {
            yield break;
        }

        if (goalSD.Current != 0)
        {
            yield return questDisplay.progressBar.AnimateProgressBar(goalSD.Current, goalSD.Target);
        }

        // show complete state
        GoalSyncBaseData newGoal = null;
        GoalTimedSyncData timedGoal = goalSD as GoalTimedSyncData;
        if (goalSD.IsComplete())
        {
            // The replacement is fetched with true for a completed goal and with false in the
            // expired branch below.
            newGoal = GoalSyncNamespace.Inst.GetNewGoal(goalSD.Id, true);

            questDisplay.goToButton.SetActive(false);
            questDisplay.checkMark.SetActive(true);

            DCProgressUIController.Inst.confetti.SetActive(true);

            if (goalSD.RewardType == GoalRewardData.RewardType.COINS)
            {
                // Initialize coin balanace
                coinMeter.SetActive(true);
                // Copies the HUD's displayed balance so the meter starts from the same number the
                // player already sees.
                coinText.text = RalteroHud.Inst.tokenBalanceText.text;
            }
            
            questDisplay.CollectReward(coinMeter.transform, coinText);
            yield return DCProgressUIController.Inst.SwapInNewGoal(newGoal, questDisplay);
            
        }
        // show expired state
        else if (timedGoal != null && timedGoal.IsExpired())
        {
            // The times-up panel reuses the row's reward text and hides the quest data until
            // SwapInNewGoal restores it.
            questDisplay.questExpired.SetActive(true);
            questDisplay.timesUpSubtext.text = questDisplay.reward.text;
            questDisplay.questData.SetActive(false);

            newGoal = GoalSyncNamespace.Inst.GetNewGoal(goalSD.Id, false);

            yield return DCProgressUIController.Inst.SwapInNewGoal(newGoal, questDisplay);
        }
    }
}
