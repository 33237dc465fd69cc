/*
 * Shows one gem-exchange entry of the gift shop and handles buying it. Initialize looks the gem
 * config up by id, takes the first item of its reward list, and fills in amount, cost, title and
 * icon. Timer rewards stay greyed out while their shared end time in TimerSyncData lies ahead, and
 * UpdateTimer counts that time down. OnClickBuy deducts the gems, claims the reward, starts timers
 * or opens a gift box, then calls Initialize again so the row shows the new timer state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ixviro.V1_1;
using System;
using System.Collections;

public class GiftShopExchangeListItem : MonoBehaviour {
	public UnityEngine.UI.Text titleTxt;
	public UnityEngine.UI.Text costTxt;
	public UnityEngine.UI.Text amount;
	public Image icon;
	public Image overlay;
	public UnityEngine.UI.Text timeLeft;
	public BetterButton button;

	/// <summary>
	/// Kept so OnClickBuy and the re-run of Initialize after a purchase can look the same config up
	/// again.
	/// </summary>
	private string gemCfgId;
	/// <summary>
	/// Chooses which end time UpdateTimer reads: tribute when true, freeplay otherwise.
	/// </summary>
	private bool isTributeTimer;

	public void Initialize(string gemCfgId_){
		gemCfgId = gemCfgId_;
		GiftShopGemCfg gemCfg = GiftShopGemCfgDB.Inst.GetGemCfgById(gemCfgId);
		// An unknown id, or a reward id with no items, returns early and leaves the row's texts
		// and icon as they are in the prefab.
		if (gemCfg == null){
			return;
		}
		List<RewardItem> rewards = RewardCfgDB.Inst.GetRewards(gemCfg.rewardId);
		if (rewards == null || rewards.Count == 0){
			return;
		}
		// Only the first reward item decides how the row is shown.
		RewardItem reward = rewards[0];
		if (reward.rewardType == RewardType.FREEPLAY_TIMER || reward.rewardType == RewardType.TRIBUTE_TIMER){
			string timerId = reward.rewardSubtype;
			TimerCfg timerCfg = TimerCfgDB.Inst.GetTimerCfgById(timerId);
			isTributeTimer = reward.rewardType == RewardType.TRIBUTE_TIMER;
			if (timerCfg != null){
				// A timer duration of 30, for example, shows as "30min".
				amount.text = timerCfg.duration.ToString() + "min";
			}
			
			// grey out on cooldown or can purchase always
			bool isReady = reward.rewardType == RewardType.FREEPLAY_TIMER ? 
				TimerSyncData.Inst.IsTimerExpired(TimerSyncData.Inst.freeplayEndTime.Data) : 
				(reward.rewardType == RewardType.TRIBUTE_TIMER ? 
					TimerSyncData.Inst.IsTimerExpired(TimerSyncData.Inst.tributeEndTime.Data) : false);
			// While the matching timer is still running, the row is greyed out and cannot be
			// bought; the countdown coroutine re-enables it once the end time has passed.
			overlay.gameObject.SetActive(!isReady);
			button.interactable = isReady;
			if (!isReady){
				UpdateMgr.Inst.StartSequence(UpdateTimer(), SequenceType.Normal);
			}
		} else {
			// N0 adds group separators and drops decimals, so 12000 shows as 12,000 in an English
			// culture.
			amount.text = gemCfg.amount.ToString("N0");
		}
		costTxt.text = gemCfg.cost.ToString("N0");
		if (!string.IsNullOrEmpty(gemCfg.title)){
			titleTxt.text = Text.Inst.TranslateIfContains(gemCfg.title);
		} else {
			// Without a configured title, the reward id is passed through translation instead.
			titleTxt.text = Text.Inst.TranslateIfContains(gemCfg.rewardId);
		}
		
		SetIcon(gemCfg);
	}
	
	/// <summary>
	/// Uses the downloaded sprite when one arrives. It falls back to the bundled sprite for iconId
	/// when the download yields null or there is no URL; the callback may set the sprite after
	/// Initialize has returned.
	/// </summary>
	private void SetIcon(GiftShopGemCfg gemCfg){
		if (!string.IsNullOrEmpty(gemCfg.iconUrl)){
			UrlToUIImage downloader = icon.GetComponent<UrlToUIImage>();
			downloader.GetSprite(gemCfg.iconUrl, (Sprite sprite) => {
				if (sprite == null){
					icon.sprite = GiftShopIconData.Inst.GetSpriteById(gemCfg.iconId);
				} else {
					icon.sprite = sprite;
				}
			});
		} else {
			icon.sprite = GiftShopIconData.Inst.GetSpriteById(gemCfg.iconId);
		}
	}

	public void OnClickBuy(){
		GiftShopGemCfg gemCfg = GiftShopGemCfgDB.Inst.GetGemCfgById(gemCfgId);
		int cost = gemCfg.cost;
		int gemCount = StoreInventory.Inst.gemCount.Data;
		// Gems are deducted before the reward is claimed, e.g. 500 gems at cost 300 leave 200.
		// With fewer gems than the cost, nothing changes and an alert is shown.
		if (gemCount >= cost){
			StoreInventory.Inst.ApplyGemDelta(-cost);
			string rewardId = gemCfg.rewardId;
			List<RewardItem> rewards = RewardClaimCenter.ClaimReward(rewardId, "giftshop_exchange", gemCfg.id);
			
			bool isGiftbox = false;
			foreach (RewardItem reward in rewards){
				if (reward.rewardType == RewardType.FREEPLAY_TIMER){
					string timerId = reward.rewardSubtype;
					// Each timer reward uses up one stored timer of that id and starts it, writing
					// a new end time into the shared field that Initialize and UpdateTimer read.
					StoreInventory.Inst.ApplyFreeplayTimerDelta(timerId, -1);
					TimerSyncData.Inst.ActivateTimer(timerId, TimerSyncData.Inst.freeplayEndTime);
				} else if (reward.rewardType == RewardType.TRIBUTE_TIMER){
					string timerId = reward.rewardSubtype;
					StoreInventory.Inst.ApplyTributeTimerDelta(timerId, -1);
					TimerSyncData.Inst.ActivateTimer(timerId, TimerSyncData.Inst.tributeEndTime);
				} else if (reward.rewardType == RewardType.CHEST){
					isGiftbox = true;
					// A chest reward is opened in a coroutine that shows its own reward popup, so
					// the plain "You got" alert is skipped for it.
					UpdateMgr.Inst.StartSequence(GiveAwayGiftboxRewards(reward.rewardSubtype), SequenceType.Normal);
				}
			}
			
			if (!isGiftbox){
				GenericDialog.Inst.Alert("", "You got " + gemCfg.title, "OK");
			}
			// Running Initialize again greys the row out if a timer was just started.
			Initialize(gemCfgId);
		} else {
			GenericDialog.Inst.Alert("", "Insufficient gems", "OK");
		}
	}
	
	private IEnumerator GiveAwayGiftboxRewards(string giftboxId){
		GiftBoxCfg giftbox = TripeaksGlobals.Inst.giftBoxDBCfg.GetGiftBoxById(giftboxId);
		if (giftbox == null){
			yield break;
		}
		
		// Coins are read before the gift box rewards are applied, so the popup can animate from
		// the old balance.
		long prevCoins = PlayerData.GetCoins();
		// pause coin anim so the prevCoins val is right in the reward popup
		PlayerData.GetPlayerData().PauseCoinAnim();
		
		// Claim the rewards into the inventory
		List<RewardShowCfg> rewardCfgList = GiftBoxRewardData.Inst.ApplyRewards(giftboxId);
		
		// Update the storeInv model
		StoreInventory.Inst.ApplyGiftBoxDelta(giftboxId, -1);
		
		// Load and show the giftbox reward popup
		GiftBoxRewardManager.LoadAndCall((GiftBoxRewardManager inst) => {
 			if (inst){
				GiftBoxRewardManager.ShowCfg showCfg = new GiftBoxRewardManager.ShowCfg();
				showCfg.isBringbackInbox = false;
				inst.InitializedAndShow(prevCoins, rewardCfgList, giftbox.giftboxType, showCfg_: showCfg);
			}
		});
		
		// The coin counter resumes only after two seconds, giving the popup time to load and show
		// with the paused value.
		yield return new WaitForSeconds(2);
		// re-sync the coin anim from the reward popup into the coin counter
		PlayerData.GetPlayerData().ResumeCoinAnim();
	}
	
	private IEnumerator UpdateTimer(){
		while (this){ // Stop when self is destroyed
			string endTimeStr = isTributeTimer ? TimerSyncData.Inst.tributeEndTime.Data : TimerSyncData.Inst.freeplayEndTime.Data;
            // if no endTime save yet in DB (restarting the app), return
            if (String.IsNullOrEmpty(endTimeStr)){
                overlay.gameObject.SetActive(false);
				button.interactable = true;
                yield break;
            }
            // The stored end time string is parsed as a UTC time.
            DateTime endTimerDateTime = TimeUtils.GetDateTimeFromString(
				endTimeStr,
                TimeUtils.DefaultTimeZone.UTC,
                TimeUtils.DefaultTime.Min);
            TimeSpan diff = endTimerDateTime - CurrentTime.Now().ToLocalTime();
            if (diff.TotalSeconds > 0){
				// Over a day, the remaining time is rounded up to whole days, e.g. 30 hours gives
				// "2 days ". Within a day but over an hour it shows h:mm:ss, such as 2:05:03;
				// otherwise only mm:ss, such as 45:07.
				if (diff.TotalHours > 24) {
					timeLeft.text = ((int)Math.Ceiling(diff.TotalDays)) + " days ";
				} else if (diff.TotalMinutes > 60){
					timeLeft.text = string.Format ("{0:0}:{1:00}:{2:00}", diff.Hours, diff.Minutes, diff.Seconds);
				} else {
					timeLeft.text = string.Format ("{1:00}:{2:00}", diff.Hours, diff.Minutes, diff.Seconds);
				}
            } else {
                // if timer has expired, return
                overlay.gameObject.SetActive(false);
				button.interactable = true;
                yield break;
            }
            // Yields once per loop, so the label is refreshed on later updates until the timer
            // ends or the row is destroyed.
            yield return 1f;
		}
	}
}
