/*
 * Modal dialog that presents newly unlocked portrait collection goals one at a time. Initialize
 * takes the ready goals, sets the counter and button label, and shows the goal at index 0.
 * ShowNext marks that goal as shown, removes it and calls Initialize again, so the list shrinks
 * until one goal remains. Closing marks every remaining goal as shown, clears the new-portrait
 * flag and hides the HUD badge. LoadAndCall and DoLoadAndCall load the prefab on demand and run
 * the caller's action on Inst.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Ixviro.V1_1;

public class PortraitUnlockUIController : UIBaseModalDialogController
{
    public BetterButton okBtn, closeBtn;
    public UnityEngine.UI.Text btnTxt, titleTxt;
    public GameObject counterGO;
    public UnityEngine.UI.Text counterTxt;
    public GameObject userPortraitGO;

    private List<CollectionGoalSyncData> readyGoalsSyncData;
    private CollectionGoalSyncData curGoalSyncData;

    //////////////////////////////////////////////////////////////////////
    /// 				Instantiation Utilities
    //////////////////////////////////////////////////////////////////////
    static private Delegates.ActionWithReturn<bool> _PIIsUsable = () => Inst;
    /// <summary>
    /// The usability check treats the dialog as ready while Inst refers to a live Unity object.
    /// </summary>
    static public void LoadAndCall(Delegates.Action<PortraitUnlockUIController> action, bool callOnFailure=false, bool activityIndicator=true) {
        PrefabInstance.UseType<PortraitUnlockUIController>(_PIIsUsable, () => action(Inst), callOnFailure, activityIndicator);
    }

    /// <summary>
    /// Always asks UseType to report back, then runs the action only if Inst exists or
    /// callOnFailure is set. It waits until loading ends and yields the action's result, or null if
    /// the action was skipped.
    /// </summary>
    static public IEnumerator DoLoadAndCall(Delegates.ActionWithReturn<CoroutineHandle, PortraitUnlockUIController> action, bool callOnFailure=false, bool activityIndicator=true) {
        bool loaded = false;
        object result = null;
        PrefabInstance.UseType<PortraitUnlockUIController>(() => Inst, () => {
            loaded = true;
            if (Inst || callOnFailure)
                result = action(Inst);
        }, true, activityIndicator);
        while (!loaded)
            yield return null;
        yield return result;
    }

   
    //////////////////////////////////////////////////////////////////////
    ///                     Static Members
    //////////////////////////////////////////////////////////////////////
    public static PortraitUnlockUIController Inst;

    //////////////////////////////////////////////////////////////////////
    ///                   	Mono-related Functions
    //////////////////////////////////////////////////////////////////////
    void Awake() {
        // A second instance destroys its whole GameObject and leaves the first one as Inst.
        if ( Inst != null ) {
            Debug.LogError("Multiple instance of PortraitUnlockUIController ...");
            Destroy( gameObject );
            return;
        }
        Inst = this;
        GetComponent<Canvas>().worldCamera = Camera.main;
    }

    //////////////////////////////////////////////////
    public void Initialize(List<CollectionGoalSyncData> readyGoals_)
    {
        readyGoalsSyncData = readyGoals_;

        // With no goals, the dialog closes at once.
        if (readyGoalsSyncData == null || readyGoalsSyncData.Count == 0) {
            Hide();	// Just close me
            return;
        }

        // The counter shows how many goals remain, including the current one. With three goals it
        // reads 3 and the button says next. After two Next presses one goal is left, so the
        // counter hides and the button says ok.
        if (readyGoalsSyncData.Count == 1) {
            counterGO.SetActive(false);
            btnTxt.text = Text.Inst.TranslateIfContains("ok");
        }
        else {
            counterTxt.text = readyGoalsSyncData.Count.ToString();
            counterGO.SetActive(true);
            btnTxt.text = Text.Inst.TranslateIfContains("next");
        }
        curGoalSyncData = readyGoalsSyncData[0];
        SetupPanel();
    }

    private void SetupPanel() {
        SetPortrait();

        CollectionGoalBaseData goalData = CollectionDataDB.Inst.GetGoalById(curGoalSyncData.id.Data);
        titleTxt.text = goalData.TitleText;
    }

    public void OnClickCloseButton() {

        closeBtn.interactable = false;
        Hide();
        if (readyGoalsSyncData != null)
            foreach (CollectionGoalSyncData goal in readyGoalsSyncData)
                goal.MarkAsShownInPopUp();
        FlagInventory.Inst.SetBool(PortraitCollectionData.KEY_NEW_PORTRAIT, false);
        RalteroHud.Inst.HidePCBadge();
    }

    public void OnClickOkButton() {

        // Disables the OK button for half a second so repeated taps are ignored while the panel
        // changes.
        UpdateMgr.Inst.StartSequence(this.gameObject, OkButtonSwitch(), SequenceType.Normal, true);

        if (readyGoalsSyncData == null)
        {
            OnClickCloseButton();
        }
        else
        {
            // The last goal closes the dialog, and closing marks it as shown; while more remain,
            // the next one is displayed.
            if (readyGoalsSyncData.Count == 1)
            {
                OnClickCloseButton();
            }
            else
            {
                ShowNext();
            }
        }
    }

    private IEnumerator OkButtonSwitch()
    {
        okBtn.interactable = false;
        yield return new WaitForSeconds(0.5f);
        okBtn.interactable = true;
    }

    /// <summary>
    /// Reached only with at least two goals, so after the current one is removed a goal is still
    /// left for Initialize.
    /// </summary>
    private void ShowNext()
    {
        if (curGoalSyncData != null) {
            MarkGoalAsShownInPopUp(curGoalSyncData);
        }

        if (readyGoalsSyncData.Count > 0)
            Initialize(readyGoalsSyncData);
    }

    private void MarkGoalAsShownInPopUp(CollectionGoalSyncData goal) {
        if (goal == null) {
            return;
        }

        goal.MarkAsShownInPopUp();
        readyGoalsSyncData.Remove(goal);
    }

    private void SetPortrait() {
        // Reuses an existing portrait item or instantiates one. Either way, the item shows the
        // current goal with its button disabled, restarts the unlock animation from the start and
        // plays a sound.
        if (userPortraitGO.transform.childCount > 0)
        {
            PortraitItem portraitIcon = userPortraitGO.transform.GetChild(0).GetComponent<PortraitItem>();
            portraitIcon.Initialize(curGoalSyncData.Id, false, true);
            portraitIcon.button.interactable = false;
            portraitIcon.anim.Play("portraitUnlock_unlock", -1, 0f);
            Jukebox.Inst.PlaySFX("SFX_magicExplosion");
        }
        else { //instantiate
            PrefabInstance pi = userPortraitGO.GetComponent<PrefabInstance>();
            if (pi == null)
                return;

            pi.Instantiate((t) => {
                PortraitItem portraitIcon = t.GetComponent<PortraitItem>();
                portraitIcon.Initialize(curGoalSyncData.Id, false, true);
                portraitIcon.button.interactable = false;
                portraitIcon.anim.Play("portraitUnlock_unlock", -1, 0f);
                Jukebox.Inst.PlaySFX("SFX_magicExplosion");
            });
        }

    }

}
