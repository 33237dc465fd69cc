using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The player's segment: the value of the highest-priority segment whose condition (an event count, or an AND/OR of such) holds.
    public class SegmentTests
    {
        private static SegmentConditionCfg Counted(string id, string eventName, int minEvents)
        {
            return new SegmentConditionCfg
            {
                id = id, eventName = eventName, daysStart = 0, daysEnd = -1, minRecentDays = -1, maxRecentDays = -1,
                minNumOfDays = 0, maxNumOfDays = -1, minNumOfEvents = minEvents, maxNumOfEvents = -1,
                minDaysSinceFirst = -1, maxDaysSinceFirst = -1,
            };
        }

        [Fact]
        public void TheHighestPrioritySegmentWhoseConditionHoldsGivesTheValue()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            GameObject globals = new GameObject("TripeaksGlobals");
            try
            {
                TripeaksGlobals g = globals.AddComponent<TripeaksGlobals>();
                g.dailyAnalyticsTrackerDB = ScriptableObject.CreateInstance<DailyAnalyticsTrackerDB>();
                g.segmentConditionCfgDB = ScriptableObject.CreateInstance<SegmentConditionCfgDB>();
                g.segmentConditionCfgDB.segmentConditions = new[] { Counted("won", "seg_test_won", 2), Counted("paid", "seg_test_paid", 1) };
                g.segmentAggregationDB = ScriptableObject.CreateInstance<SegmentAggregationDB>();
                g.segmentAggregationDB.segmentAggregation = new[]
                {
                    new SegmentAggregation { id = "won_and_paid", operation = SegmentAggregationDB.SegmentConditionOperator.AND, conditionIdA = "won", conditionIdB = "paid" },
                    new SegmentAggregation { id = "loop", operation = SegmentAggregationDB.SegmentConditionOperator.AND, conditionIdA = "loop", conditionIdB = "won" },
                };
                g.segmentDB = ScriptableObject.CreateInstance<SegmentDB>();
                g.segmentDB.segments = new[]
                {
                    new Segment { segmentType = "spender", segmentValue = "silver", segmentAggregationId = "won", priority = 1 },
                    new Segment { segmentType = "spender", segmentValue = "gold", segmentAggregationId = "won_and_paid", priority = 2 },
                    new Segment { segmentType = "looped", segmentValue = "never", segmentAggregationId = "loop", priority = 1 },
                };

                FlagInventory.Inst.RecordDailyAnalytics("seg_test_won");
                Assert.Null(SegmentDB.Inst.GetSegmentValueByType("spender"));

                FlagInventory.Inst.RecordDailyAnalytics("seg_test_won");
                Assert.Equal("silver", SegmentDB.Inst.GetSegmentValueByType("spender"));

                FlagInventory.Inst.RecordDailyAnalytics("seg_test_paid");
                Assert.Equal("gold", SegmentDB.Inst.GetSegmentValueByType("SPENDER"));
                Assert.Equal("gold", FlagInventory.Inst.GetCachedSegmentValueByType("SPENDER"));

                // a condition that refers to itself is refused, not followed forever
                Assert.Null(SegmentDB.Inst.GetSegmentValueByType("looped"));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(globals);
            }
        }
    }
}
