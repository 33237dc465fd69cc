/*
 * Base stored state for one spawned goal, linked to its static definition in GoalDataDB through
 * id. Initialize resets progress and assigns a new guid, display id and reward type. AddProgress
 * and ResetProgress change current and usually flush GoalSyncNamespace. CollectReward grants the
 * reward, marks the goal rewarded and inactive, and flushes. Most getters look the static data up
 * again on each call and fall back to defaults when it is missing.
 */
using System;

public abstract class GoalSyncBaseData : SyncClassBaseData, IComparable
{
	/// <summary>
	/// Key into GoalDataDB; every lookup of target, reward and activity goes through it.
	/// </summary>
	public SyncPrimitiveData<string> id = new SyncPrimitiveData<string>();

	/// <summary>
	/// Identifier for each spawn; Initialize replaces it, and GetGuid creates one when it is empty.
	/// </summary>
	public SyncPrimitiveData<string> guid = new SyncPrimitiveData<string>();

	public SyncIntData current = new SyncIntData();

	public SyncPrimitiveData<bool> isRewarded = new SyncPrimitiveData<bool>();

	public SyncPrimitiveData<int> displayId = new SyncPrimitiveData<int>();

	public SyncIntData numTimesCompleted = new SyncIntData();

	/// <summary>
	/// Reward type taken at spawn from the reward data, or -1 when the goal had none.
	/// </summary>
	public SyncPrimitiveData<int> rewardType = new SyncPrimitiveData<int>();

	public SyncPrimitiveData<bool> isActive = new SyncPrimitiveData<bool>(false);

	public string Id
	{
		get
		{
			return id.Data;
		}
	}

	public int Current
	{
		get
		{
			return current.Data;
		}
	}

	public int Target
	{
		get
		{
			GoalBaseData goalData = GetGoalData();
			return (goalData != null) ? goalData.target : 0;
		}
	}

	public GoalRewardData.RewardType RewardType
	{
		get
		{
			GoalBaseData goalData = GetGoalData();
			if (goalData != null)
			{
				GoalRewardData rewardData = goalData.GetRewardData();
				if (rewardData != null)
				{
					// A stored 0 with a reward of zero coins is resolved from the reward data and
					// not from the stored value.
					if (rewardType.Data == 0 && rewardData.coins == 0)
					{
						return (GoalRewardData.RewardType)rewardData.GetRewardType();
					}
					return (GoalRewardData.RewardType)rewardType.Data;
				}
			}
			// Missing goal or reward data falls back to coins.
			TPL.Warn("GOAL OR REWARD DATA NOT FOUND");
			return GoalRewardData.RewardType.COINS;
		}
	}

	protected GoalSyncBaseData()
	{
	}

	public abstract Type GetStaticDataType();

	public int CompareTo(object obj)
	{
		GoalSyncBaseData goalSyncBaseData = obj as GoalSyncBaseData;
		// Goals are ordered by how complete they are: 3 of 10 (0.3) sorts before 5 of 10 (0.5).
		float num = (float)Current / (float)Target;
		float value = (float)goalSyncBaseData.Current / (float)goalSyncBaseData.Target;
		return num.CompareTo(value);
	}

	public virtual void Initialize(GoalBaseData goalData)
	{
		id.Data = goalData.id;
		current.ApplyDelta(-current.Data);
		isRewarded.Data = false;
		displayId.Data = GoalSyncNamespace.Inst.GetRandomDisplayId();
		isActive.Data = true;
		GoalRewardData goalRewardData = goalData.GetRewardData();
		rewardType.Data = ((goalRewardData != null) ? goalRewardData.GetRewardType() : (-1));
		GoalSlotSyncData slotFromGoalId = GoalSyncNamespace.Inst.GetSlotFromGoalId(id.Data);
		GoalTypeSyncData typeDataFromGoalType = GoalSyncNamespace.Inst.GetTypeDataFromGoalType(goalData.GetType());
		if (slotFromGoalId != null && typeDataFromGoalType != null)
		{
			// The detailed spawn event needs both the goal's slot and its type data; otherwise
			// only the id and a fresh guid are sent.
			TripeaksAnalyticsV2.SendUIEvent("quest", "spawn", id.Data, GetGuid(true), GetStaticDataType().ToString(), typeDataFromGoalType.BaseDifficultyLevel, slotFromGoalId.CurrentDifficultyDelta, slotFromGoalId.Id, slotFromGoalId.dailyGoalsCompleted.Data.ToString(), GoalSyncNamespace.Inst.dailySlotGoalsCompleted.Data.ToString());
		}
		else
		{
			TripeaksAnalyticsV2.SendUIEvent("quest", "spawn", id.Data, GetGuid(true));
		}
	}

	public string GetGuid(bool forceClear = false)
	{
		// With forceClear a new guid is always made, which Initialize uses so that each spawn gets
		// its own.
		if (string.IsNullOrEmpty(guid.Data) || forceClear)
		{
			guid.Data = Guid.NewGuid().ToString();
		}
		return guid.Data;
	}

	public virtual void AddProgress(int progressDelta, bool flush = true)
	{
		// The flag is raised on every call, even for a zero or negative delta.
		DCProgressUIManager.Inst.challengeProgressMade = true;
		current.ApplyDelta(progressDelta);
		GoalBaseData goalData = GetGoalData();
		if (goalData != null)
		{
			TripeaksAnalyticsV2.SendUIEvent("quest", "progress", id.Data, GetGuid(), string.Empty, current.Data, goalData.target);
		}
		// Passing false skips GoalSyncNamespace.Flush, as special-event progress does.
		if (flush)
		{
			GoalSyncNamespace.Inst.Flush();
		}
	}

	public void ResetProgress()
	{
		current.ApplyDelta(-current.Data);
		GoalSyncNamespace.Inst.Flush();
	}

	public GoalBaseData GetGoalData()
	{
		GoalDataDB inst = GoalDataDB.Inst;
		// Returns null when there is no GoalDataDB instance; otherwise the lookup result is passed
		// through.
		return (!inst) ? null : inst.GetGoalById(id.Data);
	}

	public bool IsComplete()
	{
		GoalBaseData goalData = GetGoalData();
		if (goalData == null)
		{
			return false;
		}
		return current.Data >= goalData.target;
	}

	public virtual void Deactivate()
	{
		isActive.Data = false;
		TripeaksAnalyticsV2.SendUIEvent("quest", "expired", id.Data, GetGuid());
		GoalSlotSyncData slotFromGoalId = GoalSyncNamespace.Inst.GetSlotFromGoalId(id.Data);
		if (slotFromGoalId != null)
		{
			// The slot is found by this goal's id and its assigned goal is cleared; if no slot is
			// found, this step is skipped.
			slotFromGoalId.CurrentGoalId = null;
		}
	}

	public virtual bool IsActive()
	{
		GoalBaseData goalData = GetGoalData();
		// A goal whose static data is gone counts as inactive, whatever the stored flag says.
		if (goalData == null)
		{
			return false;
		}
		return isActive.Data;
	}

	public bool CollectReward()
	{
		GoalBaseData goalData = GetGoalData();
		// Returns false before any change when the goal or reward data is missing, so nothing is
		// granted or marked.
		if (goalData == null)
		{
			TPL.Error("could not find goal data: " + id.Data);
			return false;
		}
		GoalRewardData goalRewardById = GoalDataDB.Inst.GetGoalRewardById(goalData.rewardId);
		if (goalRewardById == null)
		{
			TPL.Error("could not find reward id: " + goalData.rewardId);
			return false;
		}
		// Same rule as the RewardType property: a stored 0 with a reward of zero coins uses the
		// reward data's own type.
		GoalRewardData.RewardType type = (rewardType.Data == 0 && goalRewardById.coins == 0) ? (GoalRewardData.RewardType)goalRewardById.GetRewardType() : (GoalRewardData.RewardType)rewardType.Data;
		switch (type)
		{
		case GoalRewardData.RewardType.COINS:
			PlayerData.GetPlayerData().ChangeCoins(goalRewardById.coins, new PlayerData.TokenAdjustInfo(AnalyticsConstants.Inventory.SOURCE_QUESTS, string.Empty, id.Data), true, true, true);
			break;
		case GoalRewardData.RewardType.WILD:
			StoreInventory.Inst.ApplyWildDelta(goalRewardById.wilds, AnalyticsConstants.Inventory.SOURCE_QUESTS, true, GetGuid(), id.Data);
			break;
		case GoalRewardData.RewardType.RSB:
			StoreInventory.Inst.ApplyRsbDelta(goalRewardById.rsb, AnalyticsConstants.Inventory.SOURCE_QUESTS, true, GetGuid(), id.Data);
			break;
		case GoalRewardData.RewardType.FREEPLAY:
			StoreInventory.Inst.ApplyEntryTicketDelta(goalRewardById.freePlays, AnalyticsConstants.Inventory.SOURCE_QUESTS, true, GetGuid(), id.Data);
			break;
		case GoalRewardData.RewardType.DEFUSER:
		case GoalRewardData.RewardType.DEFROSTER:
		case GoalRewardData.RewardType.HOOK:
		case GoalRewardData.RewardType.MAGIC_EYE:
		case GoalRewardData.RewardType.MORE_TIME:
		case GoalRewardData.RewardType.SHOW_N_TELL:
		case GoalRewardData.RewardType.STREAK_DOUBLER:
		case GoalRewardData.RewardType.TRAP_TORCH:
		case GoalRewardData.RewardType.WAVE_BREAKER:
			// Every booster reward type takes this one path; the booster kind and amount come from
			// the reward data by type.
			StoreInventory.Inst.ApplyBoosterDelta(goalRewardById.GetBoosterType(type), goalRewardById.GetBoosterAmount(type));
			break;
		case GoalRewardData.RewardType.PORTRAIT:
		{
			// Portrait rewards add one unit to the collection sync entry for this goal id, if one
			// is returned.
			CollectionGoalSyncData orCreateSyncData = CollectionSyncNamespace.Inst.GetOrCreateSyncData(Id, false);
			if (orCreateSyncData != null)
			{
				orCreateSyncData.AddProgress(1);
			}
			break;
		}
		default:
			TPL.Warn("Unknown reward type encountered. " + type + " = " + goalData.rewardId);
			break;
		}
		// Even an unknown reward type still marks the goal rewarded and inactive and counts one
		// more completion.
		isActive.Data = false;
		isRewarded.Data = true;
		numTimesCompleted.ApplyDelta(1);
		PCBasicProgressSyncData.ReportProgress(PCGoalTaskType.COMPLETE_DAILY_QUEST);
		TripeaksAnalyticsV2.SendUIEvent("quest", "reward_collected", id.Data, GetGuid(), goalRewardById.id, numTimesCompleted.Data);
		GoalSyncNamespace.Inst.Flush();
		return true;
	}

	public virtual string GetDebugName()
	{
		return id.Data;
	}

	public virtual void DebugUpdateStatus()
	{
	}
}
