using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_1;
using Swrve;
using Swrve.Messaging;
using UnityEngine;
using UnityEngine.UI;

public class FreeCoinsHUDController : UIBaseController {
    public static FreeCoinsHUDController Inst;

    //the red badge indicator on the FREE COINS icon in HUD
    public GameObject badge;

    public CoroutineHandle FreeCoinNotificationRoutine;

    public Selectable freeCoinsButton;

    private void Awake() {
        if (Inst != null)
        {
            Debug.LogError("Multiple instance of FreeCoinsHUDController ...");
            Destroy(gameObject);
            return;
        }
        Inst = this;
    }
    
    private void Start() {
        StartFreeCoinNotificationCheck();
    }

    public void OnClickFreeCoinsButton() {
        TripeaksAnalyticsV2.SendUIEvent("free_coins_hud", "clicked");

        if (TriPeaksActiveGameInfo.Inst != null && TriPeaksActiveGameInfo.Inst.IsGameStarting)
            return;

        if (FreeCoinsUIController.Inst != null) {
            //check if we need to activate the swrve more games button
            CheckMoreGamesView();
            
            FreeCoinsUIController.Inst.EnableAllButtonInteractions();            
            FreeCoinsUIController.Inst.Show();
            if (TreasureChestManager.Inst != null)
            {
                TreasureChestManager.Inst.CheckCurrentTreasureStatus();
            }
            
            //refresh treasure shrine badge and algorithm run time left
            if (TreasureShrineButtonController.Inst != null)
            {
                TreasureShrineButtonController.Inst.UpdateButtonInfo();
            }
        }
    }

    public CoroutineHandle TryShow()
    {
        DoBadgeCheck();

        if (NewUICompatibilityHelper.Inst.IsShowingAnnouncement) return null;
        if (NewUICompatibilityHelper.Inst.IsAnyLeaderboardViewOpen()) return null;
        if (TriPeaks.Inst.IsMapShowing() || ClubMainScreenController.IsShowing || NewUICompatibilityHelper.Inst.IsPregameScreenOpen())
            return WaitShow();
        return null;
    }

    protected override void OnDidFinishShow()
    {
        ActivateButton();
        base.OnDidFinishShow();
    }

	//right show swrve view if available
	private void CheckMoreGamesView() {
		//free coins close window
		SwrveMessage swrveMsg = SwrveDriver.SwrveCampaign("MoreGamesXPromoSwrveEvent", false);
		if (swrveMsg == null) {
            FreeCoinsUIController.Inst.DisableMoreGamesView();

			//m etric event for swrve campaign event for more games view, send this only if campaign is not available
            TripeaksAnalyticsV2.SendUIEvent("swrve_more_games", "unavailable");
		}
		else {
		    FreeCoinsUIController.Inst.EnableMoreGamesView();
            TripeaksAnalyticsV2.SendUIEvent(
                "swrve_more_games", "available", swrveMsg.Name, swrveMsg.Id.ToString());
		}
	}

    public void StartFreeCoinNotificationCheck() {
        //using this to make sure that wait for seconds runs single threaded
        FreeCoinNotificationRoutine = UpdateMgr.InstGuaranteed.StartSequence (null, DoCheckFreeToken (), SequenceType.RealTime);
    }

    private IEnumerator DoCheckFreeToken() {
        if (TreasureChestManager.Inst != null)
        {
            while (TreasureChestManager.Inst.IsTokenReadyToCollect()==false)
            {
                yield return new WaitForSeconds(1.5f);
            }
            DoBadgeCheck();
        }
        yield break;
    }


    /// <summary>
    /// Checks if free coins or a medallion is available, if true show the red badge on the icon,
    /// otherwise hide it.
    /// </summary>
    private void DoBadgeCheck() {
        if (badge != null)
        {
            bool showNotification = TreasureChestManager.Inst.IsTokenReadyToCollect() ||
                                    TreasureShrineCfgDB.Inst.AvailableMedallions > 0;
            
            SetNotificationBadge(showNotification);
        }
    }

    public void SetNotificationBadge(bool status) {
        badge.SetActive(status);
    }

    public void ActivateButton() {
        freeCoinsButton.interactable = true;
    }

    public void DeActivateButton() {
        freeCoinsButton.interactable = false;
    }
}
