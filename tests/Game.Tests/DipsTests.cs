using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // DIPS campaigns (data-driven popups): which active campaigns a player is eligible for (schedule, coins, guest,
    // a custom condition in code), in priority order; a trigger shows the first, then its caps and the global cooldown hold it back.
    public class DipsTests
    {
        const string Campaigns = @"{ ""globalCooldownInSeconds"": 600,
            ""activeCampaignIds"": [ ""news"", ""rich"", ""old"", ""members"", ""flagged"", ""POPUP"" ],
            ""campaigns"": [
                { ""campaignId"": ""POPUP"", ""priority"": 3, ""triggers"": [ ""ON_LEVEL_COMPLETE"" ], ""popupType"": ""CUSTOM_CODE"",
                  ""popupId"": ""VIPManager.IsVIPAvailable()"", ""maxNumActivations"": 1, ""hideOnMaxImpressions"": true },
                { ""campaignId"": ""flagged"", ""priority"": 2, ""triggers"": [], ""customEligibilityCodeCheck"": ""VIPManager.IsVIPAvailable()"" },
                { ""campaignId"": ""news"", ""priority"": 1, ""triggers"": [] },
                { ""campaignId"": ""rich"", ""triggers"": [], ""minCoins"": 100000000 },
                { ""campaignId"": ""old"", ""triggers"": [], ""validTo"": ""2001-01-01 00:00:00"" },
                { ""campaignId"": ""members"", ""triggers"": [], ""excludeGuest"": true },
                { ""campaignId"": ""hidden"", ""triggers"": [] } ] }";

        public DipsTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void EligibleCampaignsComeInPriorityOrder_ATriggerShowsOneUntilItsCapAndWaitsOutTheGlobalCooldown()
        {
            var globals = new GameObject("TripeaksGlobals");
            var game = new GameObject("TriPeaks", typeof(TriPeaks));
            try
            {
                string popup = "popup-" + Guid.NewGuid().ToString("N");
                DIPSCfg cfg = globals.AddComponent<TripeaksGlobals>().dipsCfg = ScriptableObject.CreateInstance<DIPSCfg>();
                JsonUtility.FromJsonOverwrite(Campaigns.Replace("POPUP", popup), cfg);
                PlayerData.ClearCache();
                PlayerData.GetPlayerData().facebookId = null;                  // a guest
                VIPLevelupCfgDB vip = globals.GetComponent<TripeaksGlobals>().vipLevelUpCfg = ScriptableObject.CreateInstance<VIPLevelupCfgDB>();
                VIPSyncNamespace.Inst.ResetSyncData();                         // VIP only where it is on for all

                Assert.Equal(new[] { "news", popup }, cfg.GetEligibleCampaignsForInbox().Select(c => c.campaignId));
                vip.VIP_ON = true;
                Assert.Equal(new[] { "news", "flagged", popup }, cfg.GetEligibleCampaignsForInbox().Select(c => c.campaignId));

                Assert.Null((object)cfg.Trigger(DIPSTriggerType.ON_LEVEL_LOST, "", "", true));
                Assert.NotNull((object)cfg.Trigger(DIPSTriggerType.ON_LEVEL_COMPLETE, "", "", true));
                Assert.Equal(1, DIPSCampaignPlayerData.Inst.GetByCampaignId(popup).numActivations.Data);
                // shown once: the global cooldown holds every campaign back, and this one has had its one showing
                Assert.Null((object)cfg.Trigger(DIPSTriggerType.ON_LEVEL_COMPLETE));
                Assert.Null((object)cfg.Trigger(DIPSTriggerType.ON_LEVEL_COMPLETE, "", "", true));
                Assert.Equal(new[] { "news", "flagged" }, cfg.GetEligibleCampaignsForInbox().Select(c => c.campaignId));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(game);
                UnityEngine.Object.DestroyImmediate(globals.GetComponent<TripeaksGlobals>().vipLevelUpCfg);
                UnityEngine.Object.DestroyImmediate(globals);
            }
        }
    }
}
