using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Rewards by id from the reward config (a base item, a quantity of one, a collection, a weighted pick) and
    // benefit rewards (coins by count and percent, boosters drawn by weight), each claimed into the player's coins and inventory.
    public class RewardClaimTests
    {
        const string Rewards = @"{
            ""rewardBases"": [ { ""id"": ""coin"", ""rewardType"": ""COIN"" }, { ""id"": ""wild"", ""rewardType"": ""WILD"" },
                               { ""id"": ""peek"", ""rewardType"": ""BOOSTER"", ""rewardSubtype"": ""PeekABoo"" } ],
            ""rewardQuantities"": [ { ""id"": ""coins250"", ""childId"": ""coin"", ""min"": 250, ""max"": 250, ""consolidate"": true },
                                    { ""id"": ""wilds2"", ""childId"": ""wild"", ""min"": 2, ""max"": 2 } ],
            ""rewardCollections"": [ { ""id"": ""pack"", ""childIds"": [ ""coins250"", ""wilds2"", ""lucky"" ] } ],
            ""rewardRandoms"": [ { ""id"": ""lucky"", ""randomItems"": [ { ""weight"": 0, ""childId"": ""coin"" }, { ""weight"": 5, ""childId"": ""peek"" } ] } ] }";

        public RewardClaimTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
        }

        private static string GameResources([CallerFilePath] string thisFile = null)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "001_Assets", "Resources"));
        }

        [Fact]
        public void ARewardIdGrantsEachItemItStandsFor_ABenefitRewardGrantsItsCountTimesItsPercent()
        {
            string resources = GameResources();
            Resources.Folders.Add(resources);
            var globals = new GameObject("TripeaksGlobals");
            var hud = new GameObject("RalteroHud");               // the coin balance the claims show
            hud.SetActive(false);
            RalteroHud bar = hud.AddComponent<RalteroHud>();
            bar.panel = hud;
            bar.tokenBalanceText = hud.AddComponent<UnityEngine.UI.Text>();
            hud.SetActive(true);
            if (UpdateMgr.Inst == null)
                hud.AddComponent<UpdateMgr>();
            var game = new GameObject("TriPeaks", typeof(TriPeaks));  // the game, whose level the coin analytics name
            var bottom = new GameObject("HudBottom");                 // and its wild button, which shows the wild count
            bottom.SetActive(false);
            InGameWildButtonController wildButton = bottom.AddComponent<InGameWildButtonController>();
            bottom.AddComponent<HudBottomController>().wildGrp = wildButton;
            wildButton.saleBannerObj = new GameObject("sale");
            wildButton.priceObj = new GameObject("price");
            wildButton.counterObj = new GameObject("counter");
            wildButton.wildCountTextUI = wildButton.counterObj.AddComponent<UnityEngine.UI.Text>();
            foreach (GameObject part in new[] { wildButton.saleBannerObj, wildButton.priceObj, wildButton.counterObj })
                part.transform.SetParent(bottom.transform);
            bottom.SetActive(true);
            var cfg = ScriptableObject.CreateInstance<RewardCfgDB>();
            try
            {
                globals.AddComponent<TripeaksGlobals>().rewardCfg = cfg;
                JsonUtility.FromJsonOverwrite(Rewards, cfg);
                PlayerData.ClearCache();
                StoreInventory inventory = StoreInventory.Inst;
                long coins = PlayerData.GetCoins();
                int wilds = inventory.wildCount.Data;
                int peeks = inventory.GetBoosterCount("PeekABoo");

                var items = RewardClaimCenter.ClaimReward("pack", "inbox", "msg1");
                Assert.Equal(new[] { RewardType.COIN, RewardType.WILD, RewardType.WILD, RewardType.BOOSTER }, items.Select(i => i.rewardType));
                Assert.Equal(coins + 250, PlayerData.GetCoins());
                Assert.Equal(wilds + 2, inventory.wildCount.Data);
                Assert.Equal((wilds + 2).ToString(), wildButton.wildCountTextUI.text);
                Assert.Equal(peeks + 1, inventory.GetBoosterCount("PeekABoo"));
                Assert.Empty(RewardClaimCenter.ClaimReward("no_such_reward", "inbox", "msg2"));

                // the VIP and the club's daily coins combine: counts add up, percents add their parts over 100 %
                var vip = new BenefitEffect { benefitId = "vip", benefitType = BenefitType.DAILY_COIN_VIP, isVIPBenefit = true, vipCountVal = 500, vipPercVal = 1.5f };
                var club = new BenefitEffect { benefitId = "club", benefitType = BenefitType.DAILY_COIN_VIP, isClubBenefit = true, perkCountVal = 100, perkPercVal = 1.2f };
                BenefitEffect both = BenefitManager.Inst.CombineBenefitsWithSameType(new[] { vip, club });
                Assert.Equal(600, both.countVal);
                Assert.Equal(1.7f, both.percVal, 3);
                coins = PlayerData.GetCoins();
                RewardClaimCenter.ClaimReward(both, "daily", "inbox");
                Assert.Equal(coins + 1020, PlayerData.GetCoins());

                // a random booster benefit draws a gift box card by weight for each booster it gives
                var cards = ScriptableObject.CreateInstance<GiftBoxDBCfg>();
                globals.GetComponent<TripeaksGlobals>().giftBoxDBCfg = cards;
                JsonUtility.FromJsonOverwrite(@"{ ""cards"": [ { ""cardId"": ""never"", ""weight"": 0, ""itemIds"": [ ""PeekABoo"" ] },
                    { ""cardId"": ""hook"", ""weight"": 3, ""itemIds"": [ ""Hook"" ] } ] }", cards);
                int hooks = inventory.GetBoosterCount("Hook");
                var random = new BenefitEffect { benefitId = "club", benefitType = BenefitType.RANDOM_BOOSTER, isClubBenefit = true, perkCountVal = 2, strVal = "never, hook" };
                GiftboxItemCfg[] given = RewardClaimCenter.ClaimReward(random, "daily", "inbox");
                Assert.Equal(new[] { PowerUp.PowerUpType.Hook, PowerUp.PowerUpType.Hook }, given.Select(g => g.powerupType));
                Assert.Equal(hooks + 2, inventory.GetBoosterCount("Hook"));
                Assert.Equal(peeks + 1, inventory.GetBoosterCount("PeekABoo"));
                UnityEngine.Object.DestroyImmediate(cards);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(cfg);
                PlayerLoop.RunFrames(30, 0.05f);
                UnityEngine.Object.DestroyImmediate(bottom);
                UnityEngine.Object.DestroyImmediate(game);
                UnityEngine.Object.DestroyImmediate(hud);
                UnityEngine.Object.DestroyImmediate(globals);
                Resources.Folders.Remove(resources);
            }
        }
    }
}
