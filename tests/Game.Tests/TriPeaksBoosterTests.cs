using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A booster button before a level: it uses one booster the player owns, only while the booster bar is ready.
    public class TriPeaksBoosterTests
    {
        public TriPeaksBoosterTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void ABoosterOwnedIsUsedUpAndTurnedOn_NotWhileTheBarIsBusy()
        {
            var globals = new GameObject("TripeaksGlobals");
            globals.AddComponent<TripeaksGlobals>().collectionDb = ScriptableObject.CreateInstance<CollectionDataDB>();
            var dialogGo = new GameObject("TriPeaksUpsellPowerDialog");
            var buttonGo = new GameObject("PowerUp");
            try
            {
                TriPeaksUpsellPowerDialog dialog = dialogGo.AddComponent<TriPeaksUpsellPowerDialog>();
                dialog.upsellPowersEventstates = dialogGo.AddComponent<Ixviro.V1_1.EventStates>();
                PowerUp button = buttonGo.AddComponent<PowerUp>();
                button.type = PowerUp.PowerUpType.PeekABoo;
                button.counterBadgeGO = new GameObject("badge");
                button.counterBadgeGO.transform.SetParent(buttonGo.transform);
                int turnedOn = 0;
                button.onPowerUpPurchased += () => turnedOn++;
                string name = PowerUp.PowerUpType.PeekABoo.ToString();
                StoreInventory.Inst.ApplyBoosterDelta(name, 2 - StoreInventory.Inst.GetBoosterCount(name));

                dialog.upsellPowersEventstates.currentState = "hiding";
                button.OnClickPowerUpButton(null);
                Assert.False(button.powerUpActive);
                Assert.Equal(2, StoreInventory.Inst.GetBoosterCount(name));

                dialog.upsellPowersEventstates.currentState = "ready";
                button.OnClickPowerUpButton(null);
                Assert.True(button.powerUpActive);
                Assert.Equal(1, turnedOn);
                Assert.Equal(1, StoreInventory.Inst.GetBoosterCount(name));
                Assert.True(button.counterBadgeGO.activeSelf);            // one left to show

                button.OnClickPowerUpButton(null);                         // already on: not used twice
                Assert.Equal(1, StoreInventory.Inst.GetBoosterCount(name));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(buttonGo);
                UnityEngine.Object.DestroyImmediate(dialogGo);
                UnityEngine.Object.DestroyImmediate(globals);
            }
        }
    }
}
