/*
 * Describes a dialog entirely through data fields. Trigger runs the show sequence on a copy, which
 * waits until no game is being played and a map has loaded, then shows an alert or a confirm
 * dialog. Confirming grants the configured coins, wilds and reward and runs an optional code
 * string; cancelling runs its own code string.
 */
using System;
using System.Collections;
using Ixviro.V1_1;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class GenericDialogCfg
{
    public string popupId;

    public GenericDialog.GenericType genericDialogType;
    public string title;
    public string msg;
    public string yesBtnText;
    public string noBtnText;
    public bool showExitBtn;

    public int coinReward;
    public int wildReward;
    public string rewardId;

    public DialogType dialogType;

    public bool allowOutsideOfMap;

    public string confirmCode;
    public string cancelCode;
    
    public GenericDialogCfg()
    {
    }

    /// <summary>
    /// Copies every field, giving Trigger an independent instance per run.
    /// </summary>
    public GenericDialogCfg(GenericDialogCfg other)
    {
        popupId = other.popupId;

        genericDialogType = other.genericDialogType;
        title = other.title;
        msg = other.msg;
        yesBtnText = other.yesBtnText;
        noBtnText = other.noBtnText;
        showExitBtn = other.showExitBtn;
        coinReward = other.coinReward;
        wildReward = other.wildReward;
        rewardId = other.rewardId;
        dialogType = other.dialogType;
        allowOutsideOfMap = other.allowOutsideOfMap;
        confirmCode = other.confirmCode;
        cancelCode = other.cancelCode;
    }

    public CoroutineHandle Trigger(DIPSTriggerType triggerType = DIPSTriggerType.NONE)
    {
        //need to use a copy since it can trigger multiple times and a dialog may already know is showing from a previous trigger and will skip the behavior
        var gdCopy = new GenericDialogCfg(this);
        return UpdateMgr.Inst.StartSequence(gdCopy.DoTrigger(triggerType));
    }

    /// <summary>
    /// Results-screen triggers show at once. Other triggers poll once a second while a game is
    /// being played, or until either the world map or the island map has loaded.
    /// </summary>
    private IEnumerator DoTrigger(DIPSTriggerType triggerType)
    {
        if (triggerType != DIPSTriggerType.AFTER_RESULTS_WIN && triggerType != DIPSTriggerType.AFTER_RESULTS_LOSE)
        {
            while (TriPeaks.Inst.IsPlayingGame || (!WorldMapSwitch.Inst.HasWorldMapLoadedBefore() && !IslandController.HasIslandMapLoadedBefore()))
            {
                yield return WaitTimer.Wait(1f);
            }
        }

        TripeaksAnalyticsV2.SendUIEvent("dips_generic_dialog", "show", popupId);
        // An alert has a single button that counts as confirm; any other type shows a confirm
        // dialog with yes, no and an optional exit button.
        if (genericDialogType == GenericDialog.GenericType.Alert)
        {
            yield return GenericDialog.Inst.Alert(title, msg, yesBtnText, () => { OnConfirm(); }, dialogType);
        }
        else
        {
            yield return GenericDialog.Inst.Confirm(title, msg, yesBtnText, noBtnText, (confirm) =>
            {
                if (confirm)
                {
                    OnConfirm();
                }
                else
                {
                    OnCancel();
                }

            }, showExitBtn, dialogType);
        }
    }

    /// <summary>
    /// Each reward is independent, and zero or empty fields grant nothing. The coin and wild grants
    /// pass popupId along.
    /// </summary>
    private void OnConfirm()
    {
        TripeaksAnalyticsV2.SendUIEvent("dips_generic_dialog", "yes", popupId);

        if (coinReward > 0)
        {
            PlayerData.GetPlayerData().ChangeCoins(coinReward,
                new PlayerData.TokenAdjustInfo(popupId, string.Empty, string.Empty));
        }

        if (wildReward > 0)
        {
            StoreInventory.Inst.ApplyWildDelta(wildReward, popupId);
        }

        if (!string.IsNullOrEmpty(rewardId))
        {
            RewardClaimCenter.ClaimReward(rewardId, "dips_generic_dialog", popupId);
        }

        // confirmCode runs last, after every reward has been granted.
        if (!string.IsNullOrEmpty(confirmCode))
        {
            ReflectionUtil.Eval(confirmCode);
        }
    }

    private void OnCancel()
    {
        TripeaksAnalyticsV2.SendUIEvent("dips_generic_dialog", "no", popupId);
        
        if (!string.IsNullOrEmpty(cancelCode))
        {
            ReflectionUtil.Eval(cancelCode);
        }
    }
}
