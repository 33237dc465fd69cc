using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The game's config root (TripeaksGlobals) and the config DBs it hands out, read from the game's data files.
    public class ConfigDataTests
    {
        private static string GameResources([CallerFilePath] string thisFile = null)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "001_Assets", "Resources"));
        }

        [Fact]
        public void TheConfigRootReadsItsDbsFromTheGameDataFilesAndLeavesTheOthersUnset()
        {
            string folder = GameResources();
            Resources.Folders.Add(folder);
            GameObject globals = new GameObject("TripeaksGlobals");
            try
            {
                globals.AddComponent<TripeaksGlobals>();

                BenefitCfg dailyCoins = BenefitsDBCfg.Inst.GetBenefitCfgById("vip_daily_coins");
                Assert.Equal(BenefitType.DAILY_COIN_VIP, dailyCoins.benefitType);
                Assert.Equal(500, dailyCoins.GetMultipliedAmount());
                Assert.Equal(3, BenefitsDBCfg.Inst.GetBenefitCfgById("perk_daily_boosters").GetMultipliedAmount());
                Assert.Null(BenefitsDBCfg.Inst.GetBenefitCfgById("no_such_benefit"));

                Assert.Null(TopClubRewardCfgDB.Inst);
            }
            finally
            {
                Object.DestroyImmediate(globals);
                Resources.Folders.Remove(folder);
            }
        }
    }
}
