/*
 * Shows a customer-support inbox message and grants the rewards it carries. Initialize reads the
 * title, the message and one count per reward key from the message data, turning each nonzero
 * count into a RewardShowCfg in rewardCfgList, plus any giftbox or VIP pass from the config
 * databases with a positive count. Accepting sends the OK through InboxGenericMessage. When that
 * succeeds, CollectRewards applies each entry to inventory, coins or VIP state, the rewards popup
 * is shown if any were listed, and the entry is removed from the inbox. Coin animation is paused
 * while rewards are applied and resumed after the popup sequence.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Raltero;
using Raltero.Metrics;

public class InboxCSMsgUIController : InboxMessageBaseUIController
{
	public UnityEngine.UI.Text btnText;
	public Sprite helpIcon;

	/// <summary>
	/// Filled only by AddToGiftboxItemList during Initialize. It drives the button label, what
	/// CollectRewards applies and what the popup shows.
	/// </summary>
	private List<RewardShowCfg> rewardCfgList = new List<RewardShowCfg>();

	public override void Initialize(InboxMessageModel msgModel, InboxListItemUIController uiController_)
	{
		base.Initialize(msgModel, uiController_);
		// Without a model or its data the entry keeps only the base setup: no rewards are listed
		// and the button label is not set.
		if (msgModel == null || msgModel.data == null)
		{
			return;
		}
		msg = new InboxGenericMessage(msgModel);
		title.text = InboxMessageModel.GetCSMsgData(msgModel, "title") as string;
		text.text = InboxMessageModel.GetCSMsgData(msgModel, "message") as string;

		// Convert.ToInt32 turns a null value into 0, which AddToGiftboxItemList then skips.
		int rewardBGCoins = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, "Coins"));
		AddToGiftboxItemList(rewardBGCoins, null, PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins);
		int rewardBGWild = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, "Wild"));
		AddToGiftboxItemList(rewardBGWild, null, PoisTreasureCard.PoisTreasureCardReward.RewardType.Wild);
		int rewardBGRedStar = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, "RedStarBooster"));
		AddToGiftboxItemList(rewardBGRedStar, null, PoisTreasureCard.PoisTreasureCardReward.RewardType.RedStarBooster);
		int rewardBGFreeplay = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, "Freeplay"));
		AddToGiftboxItemList(rewardBGFreeplay, null, PoisTreasureCard.PoisTreasureCardReward.RewardType.Freeplay);
		int rewardAloha = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, "Aloha"));
		AddToGiftboxItemList(rewardAloha, null, PoisTreasureCard.PoisTreasureCardReward.RewardType.Aloha);

		int rewardPUShowNTell = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, "ShowNTell"));
		// Level boosters share one reward type and are told apart by the PowerUpType argument,
		// which CollectRewards turns into the booster name.
		AddToGiftboxItemList(rewardPUShowNTell, null, PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster, PowerUp.PowerUpType.ShowNTell);
		int rewardPUMoreTime = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, "MoreTime"));
		AddToGiftboxItemList(rewardPUMoreTime, null, PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster, PowerUp.PowerUpType.MoreTime);
		int rewardPUMagicEye = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, "MagicEye"));
		AddToGiftboxItemList(rewardPUMagicEye, null, PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster, PowerUp.PowerUpType.MagicEye);
		int rewardPUSunShine = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, "SunShine"));
		AddToGiftboxItemList(rewardPUSunShine, null, PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster, PowerUp.PowerUpType.SunShine);
		int rewardPUTouristMap = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, "TouristMap"));
		AddToGiftboxItemList(rewardPUTouristMap, null, PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster, PowerUp.PowerUpType.TouristMap);
		int rewardPUHook = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, "Hook"));
		AddToGiftboxItemList(rewardPUHook, null, PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster, PowerUp.PowerUpType.Hook);
		int rewardPUDynamiteDiffuser = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, "DynamiteDiffuser"));
		AddToGiftboxItemList(rewardPUDynamiteDiffuser, null, PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster, PowerUp.PowerUpType.DynamiteDiffuser);
		int rewardPUWaveBreaker = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, "WaveBreaker"));
		AddToGiftboxItemList(rewardPUWaveBreaker, null, PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster, PowerUp.PowerUpType.WaveBreaker);
		int rewardPUIceAndFire = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, "ASongOfIceAndFire"));
		AddToGiftboxItemList(rewardPUIceAndFire, null, PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster, PowerUp.PowerUpType.ASongOfIceAndFire);
		int rewardVolcanoCards = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, "VolcanoCard"));
		AddToGiftboxItemList(rewardVolcanoCards, null, PoisTreasureCard.PoisTreasureCardReward.RewardType.VolcanoCard);

		// Giftboxes and VIP passes are keyed by their config IDs and, unlike the fixed keys above,
		// only positive counts are kept.
		foreach (var giftboxItem in GiftBoxDBCfg.Inst.giftboxes)
		{
			string giftBoxId = giftboxItem.giftboxId;
			int rewardVal = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, giftBoxId));
			if (rewardVal > 0)
			{
				AddToGiftboxItemList(rewardVal, giftBoxId, PoisTreasureCard.PoisTreasureCardReward.RewardType.Giftbox);
			}
		}
			
		foreach(var vipTicketItem in VIPLevelupCfgDB.Inst.vipPasses)
		{
			string vipTicketId = vipTicketItem.ticketId;
			int rewardVal = System.Convert.ToInt32(InboxMessageModel.GetCSMsgData(msgModel, vipTicketId));
			if(rewardVal > 0)
			{
				AddToGiftboxItemList(rewardVal, vipTicketId, PoisTreasureCard.PoisTreasureCardReward.RewardType.Luau);
			}
		}

		if (rewardCfgList.Count > 0)
		{
			btnText.text = Text.Inst.TranslateIfContains(InboxText.BTN_COLLECT);
		}
		else
		{
			btnText.text = Text.Inst.TranslateIfContains("ok");
		}

		image.sprite = helpIcon;
	}

	/// <summary>
	/// Adds an entry for any nonzero count, negative ones included. The count is used as both
	/// minimum and maximum amount and itemId fills both ID arguments; CollectRewards later reads
	/// only amountMin.
	/// </summary>
	private void AddToGiftboxItemList(int countVal, string itemId, PoisTreasureCard.PoisTreasureCardReward.RewardType rewardType, PowerUp.PowerUpType powerupType = PowerUp.PowerUpType.None)
	{
		if (countVal != 0)
		{
			GiftboxItemCfg rewardCfg = new GiftboxItemCfg(itemId, rewardType, powerupType, itemId, countVal, countVal);
						
			RewardShowCfg rwdShowCfg = new RewardShowCfg(rewardCfg, countVal);
			rewardCfgList.Add(rwdShowCfg);
		}
	}

	public override void OnClickAccept()
	{
		InitializeClickActivity();
		// A fresh message object is built from msgModel for this click.
		InboxGenericMessage msg = new InboxGenericMessage(msgModel);
		msg.OnClickOK(error => 
		{	
			// If the list item was destroyed before the reply arrived, rewards are still applied
			// and the coin animation resumed, but no popup or removal happens. This branch does
			// not look at error.
			if (!this)
			{
				CollectRewards();
				PlayerData.GetPlayerData().ResumeCoinAnim();
				return;
			}

			MarkClickActivityFinished();
			if (error == null)
			{
				// The balance is read before collecting so the popup can animate from the old coin
				// count.
				long prevCoins = PlayerData.GetCoins();
				CollectRewards();
				if(rewardCfgList.Count > 0)
				{ 
					UpdateMgr.Inst.StartSequence(DoLoadAndShowSequence(prevCoins));
				}

				RemoveListItem(); 
				// The manager's list holds this controller's parent object, so that is what is
				// taken out.
				InboxMessagesManager.Inst.itemObjList.Remove(transform.parent.gameObject);
			}
			else
			{
				GenericDialog.Inst.Alert(error.code, error.message);
			}

			// The button is made interactable after either outcome, so a failed OK can be tried
			// again.
			okBtn.interactable = true;
		});

		UpdateMgr.Inst.StartSequence(gameObject, StartAndStopActivityIndicator());
	}

	/// <summary>
	/// Applies each listed reward using amountMin cast to int under the "CS msg" source, then
	/// flushes inventory and coins once at the end. Coin animation is paused first and left paused
	/// for the caller to resume.
	/// </summary>
	private void CollectRewards()
	{
		PlayerData.GetPlayerData().PauseCoinAnim();
		foreach (RewardShowCfg showItem in rewardCfgList)
		{
			GiftboxItemCfg giftboxItem = showItem.item;
			switch (giftboxItem.rewardType)
			{
			case PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster:
				PowerUp.PowerUpType powerUpType = giftboxItem.powerupType;
				StoreInventory.Inst.ApplyBoosterDelta(powerUpType.ToString(), (int)giftboxItem.amountMin, "CS msg");
				break;
			case PoisTreasureCard.PoisTreasureCardReward.RewardType.Freeplay:
				StoreInventory.Inst.ApplyEntryTicketDelta((int)giftboxItem.amountMin, "CS msg");
				break;
			case PoisTreasureCard.PoisTreasureCardReward.RewardType.RedStarBooster:
				StoreInventory.Inst.ApplyRsbDelta((int)giftboxItem.amountMin, "CS msg");
				break;
			case PoisTreasureCard.PoisTreasureCardReward.RewardType.Wild:
				StoreInventory.Inst.ApplyWildDelta((int)giftboxItem.amountMin, "CS msg");
				break;
			case PoisTreasureCard.PoisTreasureCardReward.RewardType.Luau:
				// VIP time grows by the pass duration times the count, so a pass of duration 3600
				// given twice adds 7200. An ID not found in VIPLevelupCfgDB is skipped.
				long passDurationVal = giftboxItem.amountMin;
				VIPPasses vipItem = VIPLevelupCfgDB.Inst.GetVIPPassById(giftboxItem.itemId);
				if(vipItem != null)
				{
					VIPManager.UpgradeVIPRemainingTime(vipItem.duration*passDurationVal);
				}
				break;
			case PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins:
				PlayerData.GetPlayerData().ChangeCoins((int)giftboxItem.amountMin, new PlayerData.TokenAdjustInfo("CS msg", string.Empty, "CS msg"));
				break;							
			case PoisTreasureCard.PoisTreasureCardReward.RewardType.Aloha:
				VIPManager.UpgradeVIPPoints((int)giftboxItem.amountMin, "CS msg");
				break;
			case PoisTreasureCard.PoisTreasureCardReward.RewardType.Giftbox:
				StoreInventory.Inst.ApplyGiftBoxDelta(giftboxItem.itemId, (int)giftboxItem.amountMin, "CS msg");
				break;
			case PoisTreasureCard.PoisTreasureCardReward.RewardType.VolcanoCard:
				StoreInventory.Inst.ApplyVolcanoDelta((int)giftboxItem.amountMin, "CS msg");
				break;
			}
		}
		StoreInventory.Inst.Flush();
		PlayerData.FlushCoins();
	}

	/// <summary>
	/// Loads the gift box reward popup and shows the listed rewards starting from prevCoins. It
	/// waits until that callback has run, then waits two more seconds before resuming the coin
	/// animation.
	/// </summary>
	private IEnumerator DoLoadAndShowSequence(long prevCoins)
	{
		bool isShowOngoing = true;
		GiftBoxRewardManager.LoadAndCall(delegate(GiftBoxRewardManager inst)
		{
			inst.InitializedAndShow(prevCoins, rewardCfgList, GiftBoxType.giftbox_free, null);
			isShowOngoing = false;
		}, false, true);
		while (isShowOngoing)
		{
			yield return null;
		}
		yield return new WaitForSeconds(2f);
		PlayerData.GetPlayerData().ResumeCoinAnim();
			
	}
}
