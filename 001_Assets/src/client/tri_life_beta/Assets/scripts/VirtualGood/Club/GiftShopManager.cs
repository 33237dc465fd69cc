/*
 * Tracks the club free-gift unlock cycle for the current player. CheckClubFreeGift first looks up
 * the player's club, then fetches that club's free-gift model, and passes any error from either
 * step to the handler. CheckAndChangeState turns the model's dates and click list into a
 * FreeItemState, stores it in the static curState and caches the start, end and cooldown-end times
 * on the singleton. GetCountDownTimer reads that state and those times, so it depends on a prior
 * state check, or on ChangeStateTo, having set curState.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

using UnityEngine;
using Raltero;

using Ixviro.V1_1;

public class GiftShopManager {
    /// <summary>
    /// Static, so it is shared across the process rather than held per instance.
    /// </summary>
    public static FreeItemState curState;
    private static GiftShopManager inst;

    /// <summary>
    /// MaxValue marks a time as not yet known. GetCountDownTimer tests endDateTime against it.
    /// </summary>
    private DateTime startDateTime = DateTime.MaxValue;    
    private DateTime endDateTime = DateTime.MaxValue;
	private DateTime cooldownEndTime = DateTime.MaxValue;

    public static GiftShopManager Inst {
        get {
            if(inst == null) {
                inst = new GiftShopManager();
            }
            return inst;
        }
    }

    /// <summary>
    /// The club free-gift request runs only after the club lookup succeeds. A null handler is
    /// allowed.
    /// </summary>
    public void CheckClubFreeGift(Delegates.Action<ClubFreeGiftModel, ClubsOperationError> handler) {
        ClubsOperationManager.Inst.GetClubByUserId(PlayerData.GetPlayerData().userId, delegate(ClubModel clubModel, ClubsOperationError clubError) {
            if (clubError != null) {
                if (handler != null) {
                    handler(null, clubError);
                }
                return;
            }

            ClubsOperationManager.Inst.CheckClubFreeGift(clubModel.clubId, (ClubFreeGiftModel giftModel, ClubsOperationError error) => {
                if (handler != null) {
                    handler(giftModel, error);
                }
            });
        });
    }

    public void ChangeStateTo(FreeItemState state) {
        curState = state;
    }

    /// <summary>
    /// A null model or an empty start date means no unlock is running, so the result is
    /// READY_TO_START.
    /// </summary>
    public FreeItemState CheckAndChangeState(ClubFreeGiftModel giftModel) {
        if (giftModel == null) {
            curState = FreeItemState.READY_TO_START;
            return curState;
        }

        var clickedUserIds = giftModel.clickedUserIds;        
        var startDate = giftModel.startDate;
        var endDate = giftModel.endDate;

        if (String.IsNullOrEmpty(startDate)) {
            curState = FreeItemState.READY_TO_START;
            return curState;
        }

        startDateTime = TimeUtils.GetDateTimeFromString(startDate, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
        endDateTime = TimeUtils.GetDateTimeFromString(endDate, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
        // Worked example: an end time of 12:00 with an UnlockCoolDown of 24 gives a cooldown end
        // of 12:00 the next day.
        cooldownEndTime = endDateTime.AddHours(GiftShopDBCfg.Inst.UnlockCoolDown);

        DateTime currentTime = CurrentTime.Now();

        if (currentTime >= startDateTime && currentTime <= endDateTime) {            
            // The claim state needs the click count to equal UnlockClickNeeded exactly.
            if (clickedUserIds.Length == GiftShopDBCfg.Inst.UnlockClickNeeded) {
                curState = FreeItemState.READY_TO_CLAIM;
                cooldownEndTime = endDateTime.AddHours(GiftShopDBCfg.Inst.UnlockCoolDown);
            } else if (IsClicked(clickedUserIds)) {
                curState = FreeItemState.UNLOCK_CLICKED;
            } else {
                curState = FreeItemState.READY_TO_UNLOCK;
            }
        } else if (currentTime > endDateTime && currentTime < cooldownEndTime) {
            if (clickedUserIds.Length == GiftShopDBCfg.Inst.UnlockClickNeeded) {
                curState = FreeItemState.READY_TO_CLAIM;
                cooldownEndTime = endDateTime.AddHours(GiftShopDBCfg.Inst.UnlockCoolDown);
            } else {                
                curState = FreeItemState.FAILED_TO_UNLOCK;
            }
        } else if (currentTime > cooldownEndTime) {//if cooldown has expired, reset everything
            curState = FreeItemState.READY_TO_START;
        } else { // should never be here
            curState = FreeItemState.NONE;
            TPL.Warn("GiftShop Free Item state should not be NONE");
        }

        return curState;
    }

    /// <summary>
    /// Compares each clicked id with the current player's id and returns true on the first match.
    /// </summary>
    private bool IsClicked(string[] clickedUserIds) {
        string myUserId = PlayerData.GetPlayerData().userId;
        foreach (var userId in clickedUserIds) {
            if (userId == myUserId) {
                return true;
            }
        }

        return false;
    }

    /*
    * unlock countdown and fail-to-unlock countdown share the same cooldownEndTime variable
    * since endDateTime can be updated right before countdown timer is called, check state
    * before calling this function
    */
    public TimeSpan GetCountDownTimer() {
        TimeSpan diffTime = TimeSpan.Zero;
        
        if(curState == FreeItemState.READY_TO_UNLOCK || curState == FreeItemState.UNLOCK_CLICKED) {
            // when gift is ready to unlock, endDateTime has not set if player doesn't visit popup.
            // so when this method is called, set endDateTime = current time        
            if (endDateTime == DateTime.MaxValue) {
                startDateTime = CurrentTime.Now();
                endDateTime = startDateTime.AddHours(GiftShopDBCfg.Inst.UnlockDuration);
                cooldownEndTime = endDateTime.AddHours(GiftShopDBCfg.Inst.UnlockCoolDown);
                // set endDateTime and return full duration
                return new TimeSpan(0, (int)(GiftShopDBCfg.Inst.UnlockDuration * 60), 0);
            } else {
                // The result becomes negative once the end time has passed.
                diffTime = endDateTime - CurrentTime.Now();
            }
        } else if (curState == FreeItemState.FAILED_TO_UNLOCK || curState == FreeItemState.READY_TO_CLAIM) {
            // FAILED_TO_UNLOCK and READY_TO_CLAIM both count down to the end of the cooldown. Any
            // other state returns zero.
            diffTime = cooldownEndTime - CurrentTime.Now();
        } 
        
        return diffTime;
    }

    public enum FreeItemState {
        NONE = 0,
        READY_TO_START = 1,
        READY_TO_UNLOCK = 2,
        UNLOCK_CLICKED = 3,
        READY_TO_CLAIM = 4,
        FAILED_TO_UNLOCK = 5
    }
}
