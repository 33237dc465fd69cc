/*
 * Grants rewards to the player and returns what was granted. The string overload expands a reward
 * id through RewardCfgDB and applies each item by type to coins, store inventory or VIP points,
 * flushing the inventory once at the end if any inventory delta was made. The BenefitEffect
 * overload applies one benefit, sends an analytics event per grant and returns GiftboxItemCfg
 * entries describing it. CheckPotentialReward builds the same kind of entries without granting
 * anything. PickCardByWeight serves the random-booster benefit by drawing one gift box card by
 * weight from a list of ids.
 */
using UnityEngine;
using System.Collections.Generic;

public static class RewardClaimCenter 
{
	/// <summary>
	/// sourceType and sourceId are passed to every grant; the returned list is the one from
	/// GetRewards, including items whose type no case below handles.
	/// </summary>
	public static List<RewardItem> ClaimReward(string rewardId, string sourceType, string sourceId)
	{
		List<RewardItem> rewards = RewardCfgDB.Inst.GetRewards(rewardId);
		if (rewards == null)
		{
			TPL.Warn("cannot find rewardId: " + rewardId);
			return null;
		}
		
		// Inventory deltas below are applied with the flush argument false, and this flag triggers
		// a single Flush afterwards, so many items cost one Flush call.
		bool inventoryChanged = false;
		foreach (RewardItem reward in rewards)
		{
			// Types without a case are skipped silently.
			switch (reward.rewardType)
			{
			case RewardType.COIN:
				// Coins go through PlayerData rather than StoreInventory, so they do not set
				// inventoryChanged.
				PlayerData.GetPlayerData().ChangeCoins(reward.amount, 
				                                       new PlayerData.TokenAdjustInfo(sourceType, "", sourceId),
				                                       true, true);
				break;
			case RewardType.BOOSTER:
				StoreInventory.Inst.ApplyBoosterDelta(reward.rewardSubtype, reward.amount, sourceType, false, string.Empty, sourceId);
				inventoryChanged = true;
				break;
			case RewardType.CHEST:
				StoreInventory.Inst.ApplyGiftBoxDelta(reward.rewardSubtype, reward.amount, sourceType, false, string.Empty, sourceId);
				inventoryChanged = true;
				break;
			case RewardType.ENTRY_TICKET:
				StoreInventory.Inst.ApplyEntryTicketDelta(reward.amount, sourceType, false, string.Empty, sourceId);
                inventoryChanged = true;
				break;
			case RewardType.WILD:
				StoreInventory.Inst.ApplyWildDelta(reward.amount, sourceType, false, string.Empty, sourceId);
                inventoryChanged = true;
			    break;
			case RewardType.RSB:
				StoreInventory.Inst.ApplyRsbDelta(reward.amount, sourceType, false, string.Empty, sourceId);
                inventoryChanged = true;
			    break;
			case RewardType.VIP_PTS:
				// VIP points also bypass StoreInventory and leave inventoryChanged unchanged.
				VIPManager.UpgradeVIPPoints(reward.amount, sourceType, sourceId);
				break;
            case RewardType.MEDALLION:
				StoreInventory.Inst.ApplyMedallionDelta(reward.amount, sourceType, false, string.Empty, sourceId);
                inventoryChanged = true;
                break;
            case RewardType.FREEPLAY_TIMER:
				StoreInventory.Inst.ApplyFreeplayTimerDelta(reward.rewardSubtype, reward.amount, sourceType, false, sourceId);
                inventoryChanged = true;
			    break;
			case RewardType.TRIBUTE_TIMER:
				StoreInventory.Inst.ApplyTributeTimerDelta(reward.rewardSubtype, reward.amount, sourceType, false, sourceId);
				inventoryChanged = true;
				break;
			case RewardType.GEM:
				StoreInventory.Inst.ApplyGemDelta(reward.amount, sourceType, false, string.Empty, sourceId);
				inventoryChanged = true;
				break;
			case RewardType.VOLCANO_CARD:
				StoreInventory.Inst.ApplyVolcanoDelta(reward.amount, sourceType, false, string.Empty, sourceId);
				inventoryChanged = true;
				break;
			}
		}

		// Skipped when only coins or VIP points were granted.
		if (inventoryChanged)
		{
			StoreInventory.Inst.Flush();
		}
		
		return rewards;
	}

	/// <summary>
	/// flush is forwarded to every grant call, so with the default true each grant flushes on its
	/// own; pass false to batch grants and flush later. Returns null for a benefit type with no
	/// case, and for RANDOM_BOOSTER with an empty id list.
	/// </summary>
	public static GiftboxItemCfg[] ClaimReward(BenefitEffect benefit, string action, string source, bool flush = true)
	{
		GiftboxItemCfg[] itemCfgs = null;
		switch (benefit.benefitType)
		{
		case BenefitType.DAILY_BOOSTER:
			StoreInventory.Inst.ApplyBoosterDelta(benefit.strVal, benefit.countVal, source, flush, string.Empty, benefit.benefitId);
			// Parsing ignores case; a name that matches no PowerUpType member makes Enum.Parse
			// throw after the booster delta above has already been applied.
			PowerUp.PowerUpType boosterType = (PowerUp.PowerUpType)System.Enum.Parse(typeof(PowerUp.PowerUpType), benefit.strVal, true);
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(null, PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster, boosterType, null, benefit.countVal, benefit.countVal)};
			TripeaksAnalyticsV2.SendUIEvent(action, "booster", boosterType.ToString(), source, benefit.benefitId, benefit.countVal);
			break;
		case BenefitType.DAILY_FREE_PLAYS:
			StoreInventory.Inst.ApplyEntryTicketDelta(benefit.countVal, source, flush, string.Empty, benefit.benefitId);
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(null, PoisTreasureCard.PoisTreasureCardReward.RewardType.Freeplay, PowerUp.PowerUpType.None, null, benefit.countVal, benefit.countVal) };
			TripeaksAnalyticsV2.SendUIEvent(action, "freeplay", null, source, benefit.benefitId, benefit.countVal);
			break;
		case BenefitType.DAILY_RSB:
			StoreInventory.Inst.ApplyRsbDelta(benefit.countVal, source, flush, string.Empty, benefit.benefitId);
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(null, PoisTreasureCard.PoisTreasureCardReward.RewardType.RedStarBooster, PowerUp.PowerUpType.None, null, benefit.countVal, benefit.countVal) };
			TripeaksAnalyticsV2.SendUIEvent(action, "redstarbooster", null, source, benefit.benefitId, benefit.countVal);
			break;
		case BenefitType.DAILY_WILD_CARD:
			StoreInventory.Inst.ApplyWildDelta(benefit.countVal, source, flush, string.Empty, benefit.benefitId);
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(null, PoisTreasureCard.PoisTreasureCardReward.RewardType.Wild, PowerUp.PowerUpType.None, null, benefit.countVal, benefit.countVal) };
			TripeaksAnalyticsV2.SendUIEvent(action, "wild", null, source, benefit.benefitId, benefit.countVal);
			break;
		case BenefitType.DAILY_GIFT_BOX:
			StoreInventory.Inst.ApplyGiftBoxDelta(benefit.strVal, benefit.countVal, source, flush, string.Empty, benefit.benefitId);
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.Giftbox, PowerUp.PowerUpType.None, benefit.strVal, benefit.countVal, benefit.countVal) };
			TripeaksAnalyticsV2.SendUIEvent(action, "giftbox", benefit.strVal, source, benefit.benefitId, benefit.countVal);
			break;
		case BenefitType.VIP_TIMER:
			StoreInventory.Inst.ApplyVIPPassDelta(benefit.strVal, benefit.countVal, source, flush, benefit.benefitId);
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.Luau, PowerUp.PowerUpType.None, benefit.strVal, benefit.countVal, benefit.countVal) };
			TripeaksAnalyticsV2.SendUIEvent(action, "vip_timer", benefit.strVal, source, benefit.benefitId, benefit.countVal);
			break;
		case BenefitType.DAILY_CLUB_COINS:
			// Here the adjust info is built from action and source.
			PlayerData.GetPlayerData().ChangeCoins(benefit.countVal,
			                                       new PlayerData.TokenAdjustInfo(action, "", source),
			                                       flush, true);
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins, PowerUp.PowerUpType.None, null, benefit.countVal, benefit.countVal) };
			TripeaksAnalyticsV2.SendUIEvent(action, "coins", benefit.strVal, source, benefit.benefitId, benefit.countVal);
			break;
		case BenefitType.DAILY_COIN_VIP:
			// Example: countVal 1000 and percVal 0.15 give 150 coins; the rounded value is both
			// granted and shown, while the analytics event below reports countVal.
			int vipCoins = (Mathf.RoundToInt(benefit.countVal * benefit.percVal));
			PlayerData.GetPlayerData().ChangeCoins(vipCoins,
			                                       new PlayerData.TokenAdjustInfo(action, "", source),
			                                       flush, true);
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins, PowerUp.PowerUpType.None, null, vipCoins, vipCoins) };
			TripeaksAnalyticsV2.SendUIEvent(action, "coins", benefit.strVal, source, benefit.benefitId, benefit.countVal);
			break;
		case BenefitType.DAILY_ALOHA_POINT:
			VIPManager.UpgradeVIPPoints(benefit.countVal, source, benefit.benefitId);
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.Aloha, PowerUp.PowerUpType.None, null, benefit.countVal, benefit.countVal) };
			TripeaksAnalyticsV2.SendUIEvent(action, "aloha", benefit.strVal, source, benefit.benefitId, benefit.countVal);
			break;
		case BenefitType.RANDOM_BOOSTER:
			// strVal holds comma-separated gift box card ids, and countVal is the number of
			// independent draws.
			string cardIds = benefit.strVal;
			if (string.IsNullOrEmpty(cardIds))
			{
				break;
			}

			List<GiftboxItemCfg> itemList = new List<GiftboxItemCfg>();
			// Example: countVal 2 with strVal "a, b" draws twice; if each draw picks a card whose
			// itemIds are X and Y, four boosters of amount 1 are granted and four items are
			// returned.
			for (int i = 0; i < benefit.countVal; i++)
			{
				string[] ids = cardIds.Split(new char[] { ',' });
				GiftboxCardCfg cardCfg = PickCardByWeight(ids);
				// A failed draw grants nothing for that round, so the result can hold fewer items
				// than countVal.
				if (cardCfg == null || cardCfg.itemIds == null)
				{
					continue;
				}

				foreach (string boosterIdStr in cardCfg.itemIds)
				{
					StoreInventory.Inst.ApplyBoosterDelta(boosterIdStr, 1, source, flush, string.Empty, benefit.benefitId);
					PowerUp.PowerUpType boosterId = (PowerUp.PowerUpType)System.Enum.Parse(typeof(PowerUp.PowerUpType), boosterIdStr, true);
					itemList.Add(new GiftboxItemCfg(null, PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster, boosterId, null, 1, 1));
					TripeaksAnalyticsV2.SendUIEvent(action, "booster", boosterId.ToString(), source, benefit.benefitId, 1);
				}
			}
			// If every draw failed, this gives an empty array, not null.
			itemCfgs = itemList.ToArray();
			break;
		case BenefitType.FREEPLAY_TIMER:
			StoreInventory.Inst.ApplyFreeplayTimerDelta(benefit.strVal, benefit.countVal, source, flush, benefit.benefitId);
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.FreeplayTimer, PowerUp.PowerUpType.None, benefit.strVal, benefit.countVal, benefit.countVal) };
			TripeaksAnalyticsV2.SendUIEvent(action, "freeplay_timer", benefit.strVal, source, benefit.benefitId, benefit.countVal);
			break;
		case BenefitType.TRIBUTE_TIMER:
			StoreInventory.Inst.ApplyTributeTimerDelta(benefit.strVal, benefit.countVal, source, flush, benefit.benefitId);
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.TRIBUTE_TIMER, PowerUp.PowerUpType.None, benefit.strVal, benefit.countVal, benefit.countVal) };
			TripeaksAnalyticsV2.SendUIEvent(action, "tribute_timer", benefit.strVal, source, benefit.benefitId, benefit.countVal);
			break;
		case BenefitType.GEM:
			StoreInventory.Inst.ApplyGemDelta(benefit.countVal, source, flush, benefit.benefitId, null);
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.GEM, PowerUp.PowerUpType.None, benefit.strVal, benefit.countVal, benefit.countVal) };
			TripeaksAnalyticsV2.SendUIEvent(action, "gem", benefit.strVal, source, benefit.benefitId, benefit.countVal);
			break;
		case BenefitType.VOLCANO_CARD:
			StoreInventory.Inst.ApplyVolcanoDelta(benefit.countVal, source, flush, benefit.benefitId, null);
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.VolcanoCard, PowerUp.PowerUpType.None, benefit.strVal, benefit.countVal, benefit.countVal) };
			TripeaksAnalyticsV2.SendUIEvent(action, "volcano_card", benefit.strVal, source, benefit.benefitId, benefit.countVal);
			break;
		}

		return itemCfgs;
	}

	/// <summary>
	/// Preview counterpart of the BenefitEffect ClaimReward: the same mapping to display items but
	/// with no grants, analytics or flush; returns null for types without a case.
	/// </summary>
	public static GiftboxItemCfg[] CheckPotentialReward(BenefitEffect benefit)
	{
		GiftboxItemCfg[] itemCfgs = null;
		switch (benefit.benefitType)
		{
		case BenefitType.DAILY_BOOSTER:
			// The booster name is still parsed, so an unknown name throws here too.
			PowerUp.PowerUpType boosterType = (PowerUp.PowerUpType)System.Enum.Parse(typeof(PowerUp.PowerUpType), benefit.strVal, true);
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(null, PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster, boosterType, null, benefit.countVal, benefit.countVal) };
			break;
		case BenefitType.DAILY_FREE_PLAYS:
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(null, PoisTreasureCard.PoisTreasureCardReward.RewardType.Freeplay, PowerUp.PowerUpType.None, null, benefit.countVal, benefit.countVal) };
			break;
		case BenefitType.DAILY_RSB:
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(null, PoisTreasureCard.PoisTreasureCardReward.RewardType.RedStarBooster, PowerUp.PowerUpType.None, null, benefit.countVal, benefit.countVal) };
			break;
		case BenefitType.DAILY_WILD_CARD:
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(null, PoisTreasureCard.PoisTreasureCardReward.RewardType.Wild, PowerUp.PowerUpType.None, null, benefit.countVal, benefit.countVal) };
			break;
		case BenefitType.DAILY_GIFT_BOX:
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.Giftbox, PowerUp.PowerUpType.None, benefit.strVal, benefit.countVal, benefit.countVal) };
			break;
		case BenefitType.VIP_TIMER:
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.Luau, PowerUp.PowerUpType.None, benefit.strVal, benefit.countVal, benefit.countVal) };
			break;
		case BenefitType.DAILY_CLUB_COINS:
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins, PowerUp.PowerUpType.None, null, benefit.countVal, benefit.countVal) };
			break;
		case BenefitType.DAILY_COIN_VIP:
			// Rounded exactly as in ClaimReward, so the preview amount matches the grant.
			int vipCoins = (Mathf.RoundToInt(benefit.countVal * benefit.percVal));
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins, PowerUp.PowerUpType.None, null, vipCoins, vipCoins) };
			break;
		case BenefitType.DAILY_ALOHA_POINT:
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.Aloha, PowerUp.PowerUpType.None, null, benefit.countVal, benefit.countVal) };
			break;
		case BenefitType.RANDOM_BOOSTER:
			// No draw is made; a single RandomBooster item stands for countVal draws.
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.RandomBooster, PowerUp.PowerUpType.None, null, benefit.countVal, benefit.countVal) };
			break;
		case BenefitType.FREEPLAY_TIMER:
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.FreeplayTimer, PowerUp.PowerUpType.None, null, benefit.countVal, benefit.countVal) };
			break;
		case BenefitType.GEM:
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.GEM, PowerUp.PowerUpType.None, null, benefit.countVal, benefit.countVal) };
			break;
		case BenefitType.TRIBUTE_TIMER:
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.TRIBUTE_TIMER, PowerUp.PowerUpType.None, null, benefit.countVal, benefit.countVal) };
			break;
		case BenefitType.VOLCANO_CARD:
			itemCfgs = new GiftboxItemCfg[] { new GiftboxItemCfg(benefit.strVal, PoisTreasureCard.PoisTreasureCardReward.RewardType.VolcanoCard, PowerUp.PowerUpType.None, null, benefit.countVal, benefit.countVal) };
			break;
		}

		return itemCfgs;
	}

	/// <summary>
	/// Picks one card with probability proportional to its weight among the listed ids. Returns
	/// null for a null or empty list, or when no listed card has positive weight.
	/// </summary>
	public static GiftboxCardCfg PickCardByWeight(string[] cardIds)
	{
		if (cardIds == null || cardIds.Length == 0)
		{
			return null;
		}
		
		GiftBoxDBCfg db = TripeaksGlobals.Inst.giftBoxDBCfg;
		// Kept the same length as cardIds; entries for empty or unknown ids stay null and are
		// skipped later.
		GiftboxCardCfg[] cardCfgs = new GiftboxCardCfg[cardIds.Length];
		int totalWeight = 0;

		for (int i = 0; i < cardIds.Length; i++)
		{
			// Ids are trimmed, so "a, b" resolves both cards.
			if (string.IsNullOrEmpty(cardIds[i])) continue;
			string cardId = cardIds[i].Trim();
			if (string.IsNullOrEmpty(cardId)) continue;
			GiftboxCardCfg cardCfg = db.GetCardById(cardId);
			if (cardCfg == null)
			{
				TPL.Warn("Cannot find card id: " + cardId);
				continue;
			}
			// Negative weights are left out of the total, and zero weights add nothing, so neither
			// kind can be picked.
			if (cardCfg.weight > 0)
			{
				totalWeight += cardCfg.weight;
			}
			cardCfgs[i] = cardCfg;
		}

		// Random.Range with ints excludes the upper bound, so rand runs from 0 to totalWeight - 1.
		int rand = Random.Range(0, totalWeight);
		GiftboxCardCfg selectedCard = null;
		if (cardCfgs == null)
		{
			return null;
		}
		// Example: weights 3, 5 and 2 give a total of 10; rand 6 fails the first card (6 < 3 is
		// false, so rand becomes 3) and picks the second (3 < 5).
		foreach (GiftboxCardCfg cardCfg in cardCfgs)
		{
			if (cardCfg == null) continue;
			if (cardCfg.weight < 0) continue;	// ignore cards with negative weight
			if (rand < cardCfg.weight)
			{
				// this card is picked
				selectedCard = cardCfg;
				break;
			}
			else
			{
				// move to the next card
				rand -= cardCfg.weight;
			}
		}
		return selectedCard;
	}
}
