/*
 * A single-instance popup that tells the player the second world is unlocked, either after a
 * purchase or for completing the configured level. Showing it follows the same pattern as the
 * purchase dialog: set a showing flag, turn off check input, set translated texts and play the
 * show animation. The dialog coroutine then stays open until HideWorld2FreeDialog clears the flag.
 * The enter button hides the dialog, exits to the world map and loads the second world's map.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UnlockNowFreeController : MonoBehaviour, Ixviro.V1_1.IPopoutDialogController
{
	public static UnlockNowFreeController Inst;
		
	//World 2 free unlock
	
	public Animator     		unlockNowFreePanelAnim;
	public UnityEngine.UI.Text 		        unlockCongratulations;
	public UnityEngine.UI.Text 		        unlockMsg;
	public UnityEngine.UI.Text 		        btnText;
    /// <summary>
    /// Set after a progression unlock is shown, which stops TryShowWorld2Unlock from showing it
    /// again on this instance.
    /// </summary>
    private bool displayed = false;
	private bool isShowing=false;
	private  bool				checkInputEnabled;
	
	bool Ixviro.V1_1.IPopoutDialogController.IsShowing
	{
		get {return isShowing;}
	}
	
	public static void LoadAndCall(Delegates.Action<UnlockNowFreeController> action, bool activityIndicator = true)
	{
		Ixviro.V1_1.PrefabInstance.UseType<UnlockNowFreeController>(() => {
			return Inst != null;
		}, () => {
			action(Inst);
		}, activityIndicator, false, 0);
	}

	private void Awake()
	{
		// A second instance is ignored without a log message; the first one stays in Inst.
		if(Inst==null)
		{
			Inst = this;
		}
	}
	
	private void OnDestroy()
	{
		if(Inst == this)
		{
			Inst = null;
		}
	}

    public static bool TryShowWorld2Unlock() {
        // Skips the dialog when it was already shown for progression or the world is disabled.
        if ((Inst && Inst.displayed) || !TriPeaksUpsellWorld2Dialog.world2Config.worldEnabled) {
            return false;
        }
        int world2FreeUnlockedLevel = TriPeaksUpsellWorld2Dialog.world2Config.worldUnlockedForFreeLevel;
		// Both conditions must hold: the current level must be the configured free-unlock level,
		// and it must be completed.
		if(TriPeaks.Inst.GetCurrentLevelId() == world2FreeUnlockedLevel && TriPeaks.savedData.GetExistingLevelStatus(world2FreeUnlockedLevel).completed)
		{

            LoadAndCall(inst => {
                // Passing true selects the progress message instead of the purchase message.
                inst.ShowWorld2FreeDialog(true);
                inst.displayed = true;
            }, true);

            return true;
        }

        return false;
    }
	
	//Step 2:
	public CoroutineHandle ShowWorld2FreeDialog(bool progressionUnlock = false)
	{
		// A repeated show while the dialog is open is refused and returns null.
		if(isShowing)
		{
			TPL.Warn("do not show UnlockNowFree dialog bc it's already showing", TPL.Topic.WORLD_2);
			return null;
		}
		isShowing = true;
		
        return PopoutDialogMgr.Inst.StartDialog(DoShowWorld2FreeDialog(progressionUnlock), SequenceType.Normal, true, Ixviro.V1_1.DialogType.DIALOG, this);
	}

	public void HideDialog() {
		HideWorld2FreeDialog();
	}

	//Step 3:
	private IEnumerator DoShowWorld2FreeDialog(bool progressionUnlock = false) {

        OnEnterShow();
		unlockCongratulations.text = Text.Inst.TranslateIfContains("congratulations");
        // Without a progression flag, the dialog assumes the unlock came from a purchase.
        unlockMsg.text = Text.Inst.TranslateIfContains(!progressionUnlock ? "world_2_purchase_unlock_msg" : "world_2_progress_unlock_msg");
        btnText.text = Text.Inst.TranslateIfContains("world_2_btn_enter_now");
		// Play animation
		unlockNowFreePanelAnim.Play("unlockNow_show");

		// Holds the dialog open until HideWorld2FreeDialog clears isShowing.
		while (isShowing) {
			yield return null;
		}
	}

	public void HideWorld2FreeDialog()
	{
		isShowing = false;

		// Play animation
		unlockNowFreePanelAnim.Play("unlockNow_hide");

        OnEnterHide();
	}

    public void BuyWorld2FreeClicked() {
        UpdateMgr.Inst.StartSequence(DoBuyWorld2FreeClicked(), SequenceType.Normal, true);
    }

    public IEnumerator DoBuyWorld2FreeClicked() {
        // Hiding first restores the application state and input before the map change starts.
        HideWorld2FreeDialog();
        IslandBackButtonController.Inst.ExitToWorldMap();
        WorldMapSwitch.Inst.LoadWorldMap(WorldMapController.WorldType.TIKI_SKIES);
        yield return null;
    }

	public void OnEnterShow(){
		// Records whether check input was on, so that OnEnterHide restores it only in that case.
		checkInputEnabled = TriPeaks.Inst.isCheckInput();
		Raltero.Api.RalteroApplication.Instance.ApplicationState = Raltero.Api.RalteroApplicationState.IN_UI_MENU;
		TriPeaks.Inst.checkInputOff();
	}
	
	public void OnEnterHide(){
		Raltero.Api.RalteroApplication.Instance.ApplicationState = Raltero.Api.RalteroApplicationState.RUNNING;
		if(checkInputEnabled)
			TriPeaks.Inst.checkInputOn();
	}
	
}
