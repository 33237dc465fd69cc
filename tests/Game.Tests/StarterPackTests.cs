using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The starter pack offer: not yet shown, counting down, expired, offered again.
    public class StarterPackTests
    {
        public StarterPackTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void TheOfferGoesFromNotShownToCountdownToExpiredToRetriggered()
        {
            var cfg = ScriptableObject.CreateInstance<StarterPackCfg>();
            StarterPackInventory inventory = StarterPackInventory.Inst;
            inventory.displayed.Enabled = false;
            inventory.retriggerd.Enabled = false;
            Assert.Equal(StarterPackCfg.Period.BeforeTrigger, cfg.CurrentPeriod);

            inventory.displayed.Enabled = true;
            inventory.endTimeString.Data = CurrentTime.Now().AddHours(1).ToString();
            Assert.Equal(StarterPackCfg.Period.Triggering, cfg.CurrentPeriod);

            inventory.endTimeString.Data = CurrentTime.Now().AddHours(-1).ToString();
            Assert.Equal(StarterPackCfg.Period.BeforeReTrigger, cfg.CurrentPeriod);

            inventory.retriggerd.Enabled = true;
            Assert.Equal(StarterPackCfg.Period.ReTriggering, cfg.CurrentPeriod);
        }
    }
}
