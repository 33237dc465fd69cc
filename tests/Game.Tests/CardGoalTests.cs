using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The quests about cleared cards: "clear N cards of a value" counts only cards of the value the quest drew,
    // "clear N cards of a suit" only plain cards of its suit; a quest done counts no more.
    public class CardGoalTests : IDisposable
    {
        readonly TriPeaks.SavedData oldSaved = TriPeaks.savedData;
        static readonly FieldInfo questsInst = typeof(GoalSyncNamespace).GetField("inst", BindingFlags.Static | BindingFlags.NonPublic);

        public CardGoalTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable(GAENetwork.ServerUrlSetting, GameServer.Start());
            PlayerData.ClearCache();
            questsInst.SetValue(null, null);   // the player's quests are read from this player's data
        }

        public void Dispose()
        {
            questsInst.SetValue(null, null);
            TriPeaks.savedData = oldSaved;
            GameServer.Stop();
        }

        static T Quest<T>(string id, int target) where T : GoalTimedData, new()
        {
            return new T { id = id, difficulty = 1, target = target, rewardId = "coins", maxCompletions = -1, slotCompatible = true,
                           minTrack = -1, minIsland = -1, minLevel = -1, reqTrack = -1, reqIsland = -1, reqLevel = -1 };
        }

        static Card Plain(GameObject root, Card.FaceValue face, Card.Suit suit, Card.CardType type = Card.CardType.Normal)
        {
            GameObject go = new GameObject("card");
            go.transform.SetParent(root.transform, false);
            Card card = go.AddComponent<Card>();
            card.faceValue = face;
            card.suit = suit;
            card.cardType = type;
            return card;
        }

        [Fact]
        public void ClearedCardsCountForTheValueAndTheSuitQuests_OnlyWhenTheyMatch()
        {
            GameObject root = new GameObject("TripeaksGlobals");
            try
            {
                TripeaksGlobals globals = root.AddComponent<TripeaksGlobals>();
                globals.collectionDb = ScriptableObject.CreateInstance<CollectionDataDB>();
                globals.leaderboardEventsDB = ScriptableObject.CreateInstance<LeaderboardEventStaticDB>();
                globals.playfieldDataDB = ScriptableObject.CreateInstance<PlayfieldDataDB>();
                root.AddComponent<TriPeaks>();
                // the map a quest's reward checks its levels on
                IslandManager islands = root.AddComponent<IslandManager>();
                islands.islandInfos = new[] { new IslandManager.IslandInfo { trackID = 0, islandID = 1, startLevelNum = 1, endLevelNum = 10 } };
                globals.islandCfg = ScriptableObject.CreateInstance<IslandCfg>();
                globals.islandCfg.enabledIslands = new[] { new IslandCfg.EnabledIsland { trackID = 0, islandIDs = new[] { 1 } } };
                globals.islandSectorCfgDB = ScriptableObject.CreateInstance<IslandSectorCfgDB>();
                globals.islandSectorCfgDB.islandSectorCfgs = new IslandSectorCfg[0];
                TriPeaks.savedData = new TriPeaks.SavedData();
                GoalDataDB db = globals.goalDb = ScriptableObject.CreateInstance<GoalDataDB>();
                GoalClearCardNumberData kings = Quest<GoalClearCardNumberData>("clear-kings", 2);
                kings.cardType = Card.CardType.NUMBER;
                kings.faceValues = new[] { Card.FaceValue.King };
                db.clearCardNumberGoals = new[] { kings };
                db.clearSuitGoals = new[] { Quest<GoalClearSuitData>("clear-suit", 5) };
                db.specialEventGoals = new GoalSpecialEventData[0];
                db.questSlotIds = new[] { "cards", "suits" };
                db.rewardsArray = new[] { new GoalRewardData { id = "coins", coins = 100, coinPercent = 100 } };

                GoalSyncNamespace quests = GoalSyncNamespace.Inst;
                GoalSyncBaseData kingQuest = quests.ActivateGoal(quests.GetSlotData("cards"), "clear-kings");
                GoalClearSuitSyncData suitQuest = (GoalClearSuitSyncData)quests.ActivateGoal(quests.GetSlotData("suits"), "clear-suit");
                Assert.Equal((int)Card.FaceValue.King, ((GoalClearCardNumberSyncData)kingQuest).faceValue.Data);
                Card.Suit suit = (Card.Suit)suitQuest.suit.Data;
                Card.Suit otherSuit = suit == Card.Suit.Spade ? Card.Suit.Heart : Card.Suit.Spade;

                foreach (Card card in new[]
                {
                    Plain(root, Card.FaceValue.King, suit),
                    Plain(root, Card.FaceValue.Queen, suit),
                    Plain(root, Card.FaceValue.King, otherSuit),
                    Plain(root, Card.FaceValue.Two, suit, Card.CardType.HazardIce),
                    Plain(root, Card.FaceValue.King, otherSuit),
                })
                {
                    GoalClearCardNumberData.ReportProgress(card);
                    GoalClearSuitData.ReportProgress(card);
                }
                Assert.Equal(2, kingQuest.Current);
                Assert.True(kingQuest.IsComplete());
                Assert.Equal(2, suitQuest.Current);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(root);
            }
        }
    }
}
