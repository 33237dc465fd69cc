/*
 * Tracks a difficulty level for one goal type, raising it after successful quests and lowering it
 * after repeated weak failures. Values live in sync data fields. OnQuestFail counts failures only
 * when the slot's difficulty delta is below the decrease threshold. Once the count reaches the
 * fail threshold, it lowers the level and resets the count. OnQuestSuccess raises the level when
 * the delta exceeds the increase threshold. Each change is clamped and reported to analytics.
 */
using System;
using UnityEngine;

/////////////////////////////Base Object for Progress Tracking////////////////////////////////
public class  GoalTypeSyncData : SyncClassBaseData
{
    public SyncPrimitiveData<string> goalType   = new SyncPrimitiveData<string> ();
    public SyncIntData baseDifficultyLevel      = new SyncIntData();
    public SyncIntData failCount                = new SyncIntData();
    public SyncPrimitiveData <string> lastActivateTime = new SyncPrimitiveData<string>();

    public GoalTypeSyncData()
    {
    }

    public void Initialize(string typeName)
    {
        this.goalType.Data = typeName;
        // The int is written only through deltas, so subtracting its current value zeroes it and
        // adding 1 then sets it to exactly 1.
        this.baseDifficultyLevel.ApplyDelta(-this.baseDifficultyLevel.Data);
        this.baseDifficultyLevel.ApplyDelta(1);
        // A parameterless DateTime is DateTime.MinValue, so a fresh type starts with the earliest
        // possible activation time.
        this.lastActivateTime.Data = new DateTime().ToString();
    }

    public void OnQuestFail(GoalSlotSyncData slotData)
    {
        if (slotData.CurrentDifficultyDelta < GoalDataDB.Inst.difficultyDecreaseThreshold)
        {
            this.failCount.ApplyDelta(1);
        }

        if (this.failCount.Data >= GoalDataDB.Inst.failThreshold)
        {
            if (slotData.CurrentDifficultyDelta < GoalDataDB.Inst.difficultyDecreaseThreshold)
            {
                if (this.baseDifficultyLevel.Data > 1)
                {
                    this.baseDifficultyLevel.ApplyDelta(-1);
                    this.ClampDifficultyData();
                    TripeaksAnalyticsV2.SendUIEvent("quest", "difficulty_delta", this.goalType.Data, String.Empty, String.Empty, this.baseDifficultyLevel.Data, -1);
                    GoalSyncNamespace.Inst.SendTypeDifficultyStateAnalytics();
                }
                // The count resets even when the level is already 1, so each further decrease
                // needs another full run of qualifying failures.
                this.failCount.ApplyDelta(-this.failCount.Data); // keep the difficulty decreasing cumulative or wrap-around
            }
        }
    }

    public void OnQuestSuccess(GoalSlotSyncData slotData)
    {
        if (slotData.CurrentDifficultyDelta > GoalDataDB.Inst.difficultyIncreaseThreshold)
        {
            this.baseDifficultyLevel.ApplyDelta(1);
            this.ClampDifficultyData();
            TripeaksAnalyticsV2.SendUIEvent("quest", "difficulty_delta", this.goalType.Data, String.Empty, String.Empty, this.baseDifficultyLevel.Data, 1);
            GoalSyncNamespace.Inst.SendTypeDifficultyStateAnalytics();
        }
    }

    private void ClampDifficultyData()
    {
        // The stored goal type string is resolved to a Type to look up that type's maximum
        // difficulty.
        int maxDifficulty = GoalDataDB.Inst.GetMaxDifficultyForType(System.Type.GetType(this.goalType.Data));
        int maxDifficultyDelta = GoalDataDB.Inst.maxDifficultyDelta;
        // The upper bound leaves headroom for the slot delta; for example, max 10 and delta 3
        // clamp the level to 1..7.
        int newDifficultyLevel = Mathf.Clamp(this.baseDifficultyLevel.Data, 1, maxDifficulty - maxDifficultyDelta);
        if (this.baseDifficultyLevel.Data != newDifficultyLevel)
        {
            this.baseDifficultyLevel.ApplyDelta(-this.baseDifficultyLevel.Data);
            this.baseDifficultyLevel.ApplyDelta(newDifficultyLevel);
        }
    }

    public int BaseDifficultyLevel
    {
        get
        {
            // Reading the level clamps it first, so the getter may rewrite the stored value.
            this.ClampDifficultyData();
            return this.baseDifficultyLevel.Data;
        }
    }

    public DateTime LastActivation
    {
        get
        {
            if (this.lastActivateTime.Data == null)
            {
                // A missing time string is replaced with the DateTime.MinValue string before
                // parsing.
                this.lastActivateTime.Data = new DateTime().ToString();
            }
            return TimeUtils.GetDateTimeFromString(lastActivateTime.Data, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
        }
    }
}
