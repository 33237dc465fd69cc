using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The daily quests (GoalSyncNamespace): a quest slot gets a quest of the type waiting longest at the difficulty the player
    // has earned; a completed quest makes the next one harder; past the day's cap none comes until the next day.
    public class DailyQuestTests : IDisposable
    {
        public DailyQuestTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable(GAENetwork.ServerUrlSetting, GameServer.Start());
            PlayerData.ClearCache();
            PlayerData.GetPlayerData().userId = "quester";
        }

        public void Dispose()
        {
            GameServer.Stop();
        }

        static T Quest<T>(string id, int difficulty) where T : GoalTimedData, new()
        {
            return new T { id = id, difficulty = difficulty, target = 1, rewardId = "coins", maxCompletions = -1, slotCompatible = true,
                           minTrack = -1, minIsland = -1, minLevel = -1, reqTrack = -1, reqIsland = -1, reqLevel = -1 };
        }

        static void StartDayAgo(GoalSyncNamespace quests, int days)
        {
            // a quest day begins at the reset hour
            DateTime day = DateTime.Now.AddHours(-GoalDataDB.Inst.RESET_HOURS_PAST_MIDNIGHT).AddDays(-days);
            quests.lastActivateYear.Data = day.Year;
            quests.lastActivateMonth.Data = day.Month;
            quests.lastActivateDay.Data = day.Day;
        }

        [Fact]
        public void SlotQuestsAlternateTypesGetHarderStopAtTheDailyCapAndComeBackTheNextDay()
        {
            GameObject root = new GameObject("TripeaksGlobals");
            TriPeaks.SavedData before = TriPeaks.savedData;
            try
            {
                TripeaksGlobals globals = root.AddComponent<TripeaksGlobals>();
                globals.collectionDb = ScriptableObject.CreateInstance<CollectionDataDB>();
                globals.leaderboardEventsDB = ScriptableObject.CreateInstance<LeaderboardEventStaticDB>();
                globals.playfieldDataDB = ScriptableObject.CreateInstance<PlayfieldDataDB>();
                root.AddComponent<TriPeaks>();
                GoalDataDB db = globals.goalDb = ScriptableObject.CreateInstance<GoalDataDB>();
                db.DAILY_QUESTS_ENABLED = true;
                db.featureLevelRequirement = 3;
                db.questSlotIds = new[] { "quest_test_slot" };
                db.DEFAULT_SLOT_ID = "quest_test_slot";
                db.dailyGoalCapPerSlot = 2;
                db.maxDifficultyDelta = 1;
                db.winGamesGoals = new[] { Quest<GoalWinGamesData>("win-easy", 1), Quest<GoalWinGamesData>("win-hard", 2) };
                db.playGamesGoals = new[] { Quest<GoalPlayGamesData>("play-easy", 1), Quest<GoalPlayGamesData>("play-hard", 2) };
                db.specialEventGoals = new GoalSpecialEventData[0];
                db.rewardsArray = new[] { new GoalRewardData { id = "coins", coins = 100, coinPercent = 100 } };
                IslandManager islands = root.AddComponent<IslandManager>();
                islands.islandInfos = new[] { new IslandManager.IslandInfo { trackID = 0, islandID = 1, startLevelNum = 1, endLevelNum = 10 } };
                globals.islandCfg = ScriptableObject.CreateInstance<IslandCfg>();
                globals.islandCfg.enabledIslands = new[] { new IslandCfg.EnabledIsland { trackID = 0, islandIDs = new[] { 1 } } };
                globals.islandSectorCfgDB = ScriptableObject.CreateInstance<IslandSectorCfgDB>();
                globals.islandSectorCfgDB.islandSectorCfgs = new IslandSectorCfg[0];
                TriPeaks.savedData = new TriPeaks.SavedData();
                TriPeaks.savedData.GetOrCreateLevelStatus("1").completed = true;
                TriPeaks.savedData.GetOrCreateLevelStatus("2").completed = true;

                GoalSyncNamespace quests = GoalSyncNamespace.Inst;
                GoalSlotSyncData slot = quests.GetSlotData("quest_test_slot");
                StartDayAgo(quests, 2);

                // below the level the feature opens at, no quest is given
                quests.DailyGoalCheck();
                Assert.Null(slot.CurrentGoalId);

                TriPeaks.savedData.GetOrCreateLevelStatus("3").completed = true;
                quests.DailyGoalCheck();
                GoalSyncBaseData first = quests.GetGoalForId(slot.CurrentGoalId);
                Assert.EndsWith("-easy", first.Id);
                Assert.True(first.IsActive());

                // completing it: the next quest is of the other type (the first is still open) and one step harder
                GoalWinGamesData.ReportProgress();
                GoalPlayGamesData.ReportProgress();
                Assert.True(first.IsComplete());
                GoalSyncBaseData second = quests.GetNewGoal(first.Id, true);
                Assert.EndsWith("-hard", second.Id);
                Assert.NotEqual(first.GetType(), second.GetType());
                Assert.Equal(second.Id, slot.CurrentGoalId);
                long coins = PlayerData.GetCoins();
                quests.CollectRewardForId(first.Id);
                Assert.Equal(coins + 100, PlayerData.GetCoins());
                Assert.False(first.IsActive());
                Assert.Equal(1, first.numTimesCompleted.Data);

                // the slot's daily cap is reached: no quest until the next day
                GoalWinGamesData.ReportProgress();
                GoalPlayGamesData.ReportProgress();
                Assert.Null(quests.GetNewGoal(second.Id, true));
                Assert.Null(slot.CurrentGoalId);
                quests.CollectRewardForId(second.Id);
                quests.DailyGoalCheck();
                Assert.Null(slot.CurrentGoalId);

                StartDayAgo(quests, 1);
                quests.DailyGoalCheck();
                Assert.NotNull(slot.CurrentGoalId);
                Assert.Equal(0, slot.dailyGoalsCompleted.Data);
                Assert.Equal(DateTime.Now.Day, quests.lastActivateDay.Data);
            }
            finally
            {
                // the rewards' coins were posted to the player server: its answers are taken while this player and game are here,
                // not in the next test (where they would find another user id and clear that test's player)
                CoreRig.RunUntil(() => !(bool)typeof(PlayerNetwork).GetField("inProgress", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PlayerNetwork.Inst));
                TriPeaks.savedData = before;
                UnityEngine.Object.DestroyImmediate(root);
            }
        }
    }
}
