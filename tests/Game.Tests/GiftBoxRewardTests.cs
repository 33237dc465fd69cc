using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Reward = PoisTreasureCard.PoisTreasureCardReward.RewardType;

namespace Game.Tests
{
    // Opening a gift box from the inbox (GiftBoxRewardData.ApplyRewards): its always-included cards plus cards drawn by
    // weight, each item paid out (coins in whole hundreds, a default when that rounds to none) and listed for the reward screen.
    public class GiftBoxRewardTests : IDisposable
    {
        public GiftBoxRewardTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable(GAENetwork.ServerUrlSetting, GameServer.Start());
            PlayerData.ClearCache();
            PlayerData.GetPlayerData().userId = "opener";
        }

        public void Dispose()
        {
            GameServer.Stop();
        }

        static GiftboxItemCfg Item(string id, Reward type, long amount)
        {
            return new GiftboxItemCfg(id, type, PowerUp.PowerUpType.None, null, amount, amount);
        }

        [Fact]
        public void TheBoxPaysItsFixedCardsAndOneCardDrawnByWeight()
        {
            GameObject root = new GameObject("TripeaksGlobals");
            try
            {
                TripeaksGlobals globals = root.AddComponent<TripeaksGlobals>();
                globals.playfieldDataDB = ScriptableObject.CreateInstance<PlayfieldDataDB>();
                globals.leaderboardEventsDB = ScriptableObject.CreateInstance<LeaderboardEventStaticDB>();
                root.AddComponent<TriPeaks>();
                GiftBoxDBCfg db = globals.giftBoxDBCfg = ScriptableObject.CreateInstance<GiftBoxDBCfg>();
                db.giftboxes = new[] { new GiftBoxCfg { giftboxId = "chest", amountMin = 1, amountMax = 1, cardIds = new[] { "always", "never", "drawn" } } };
                db.cards = new[]
                {
                    new GiftboxCardCfg { cardId = "always", weight = -1, itemIds = new[] { "coins", "few-coins" } },
                    new GiftboxCardCfg { cardId = "never", weight = 0, itemIds = new[] { "many-rsb" } },
                    new GiftboxCardCfg { cardId = "drawn", weight = 5, itemIds = new[] { "rsb" } },
                };
                db.items = new[] { Item("coins", Reward.Coins, 1250), Item("few-coins", Reward.Coins, 50),
                                   Item("rsb", Reward.RedStarBooster, 3), Item("many-rsb", Reward.RedStarBooster, 100) };
                GiftBoxRewardData giftBoxes = root.AddComponent<GiftBoxRewardData>();
                long coins = PlayerData.GetCoins();
                int rsb = StoreInventory.Inst.GetRsbCount();

                var shown = giftBoxes.ApplyRewards("chest");

                Assert.Equal(new[] { "coins", "few-coins", "rsb" }, shown.Select(r => r.item.itemId));
                Assert.Equal(new[] { 1200, 1500, 3 }, shown.Select(r => r.amnt));
                Assert.Equal(coins + 2700, PlayerData.GetCoins());
                Assert.Equal(rsb + 3, StoreInventory.Inst.GetRsbCount());
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(root);
            }
        }
    }
}
