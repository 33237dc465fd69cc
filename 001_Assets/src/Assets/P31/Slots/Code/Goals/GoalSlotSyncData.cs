/*
 * Per-slot quest state: the slot id, the goal now assigned, a daily count of completions and a
 * difficulty offset. The offset rises by one per successful quest and is kept between GoalDataDB's
 * min and max. A daily reset sets the offset back to the minimum and zeroes the counters. The
 * default slot is always active; other slots are active only while a matching QUEST_SLOT benefit
 * exists.
 */
using UnityEngine;

public class GoalSlotSyncData : SyncClassBaseData
{
	public SyncPrimitiveData<string> slotId = new SyncPrimitiveData<string>();

	public SyncIntData lossCount = new SyncIntData();

	public SyncPrimitiveData<string> currentGoalId = new SyncPrimitiveData<string>();

	public SyncIntData dailyGoalsCompleted = new SyncIntData();

	public SyncIntData currentDifficultyDelta = new SyncIntData();

	public string CurrentGoalId
	{
		get
		{
			return currentGoalId.Data;
		}
		set
		{
			currentGoalId.Data = value;
		}
	}

	public int CurrentDifficultyDelta
	{
		get
		{
			// Reading the offset also clamps it, so a changed min or max takes effect on the next
			// read.
			ClampDifficultyDeltaData();
			return currentDifficultyDelta.Data;
		}
	}

	public string Id
	{
		get
		{
			return slotId.Data;
		}
	}

	public void Initialize(string slotId)
	{
		this.slotId.Data = slotId;
	}

	public void DoDailyReset()
	{
		// Each counter is zeroed by applying its own negation as a delta.
		lossCount.ApplyDelta(-lossCount.Data);
		currentDifficultyDelta.ApplyDelta(-currentDifficultyDelta.Data);
		currentDifficultyDelta.ApplyDelta(GoalDataDB.Inst.minDifficultyDelta);
		ClampDifficultyDeltaData();
		dailyGoalsCompleted.ApplyDelta(-dailyGoalsCompleted.Data);
	}

	public void OnQuestFail()
	{
		// Failure frees the slot without touching the difficulty or the daily count.
		currentGoalId.Data = null;
	}

	public void OnQuestSuccess()
	{
		currentDifficultyDelta.ApplyDelta(1);
		ClampDifficultyDeltaData();
		dailyGoalsCompleted.ApplyDelta(1);
		currentGoalId.Data = null;
	}

	private void ClampDifficultyDeltaData()
	{
		// Example: with min 0 and max 3, a stored 4 is cleared with -4 and then set with +3.
		int num = Mathf.Clamp(currentDifficultyDelta.Data, GoalDataDB.Inst.minDifficultyDelta, GoalDataDB.Inst.maxDifficultyDelta);
		if (currentDifficultyDelta.Data != num)
		{
			currentDifficultyDelta.ApplyDelta(-currentDifficultyDelta.Data);
			currentDifficultyDelta.ApplyDelta(num);
		}
	}

	public bool IsActive()
	{
		if (slotId.Data == GoalDataDB.Inst.DEFAULT_SLOT_ID)
		{
			return true;
		}
		BenefitEffect[] array = BenefitManager.Inst.CheckBenefitsList(BenefitType.QUEST_SLOT);
		if (array != null)
		{
			BenefitEffect[] array2 = array;
			foreach (BenefitEffect benefitEffect in array2)
			{
				// Null effects are skipped; the slot is active if any benefit's string value
				// equals its id.
				if (benefitEffect != null && benefitEffect.strVal == slotId.Data)
				{
					return true;
				}
			}
		}
		return false;
	}
}
