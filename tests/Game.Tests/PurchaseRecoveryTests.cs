using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Bought power-ups, wilds and red-star boosters not yet used when the game stopped (PurchaseRecovery): read back on the
    // next start, each handed out once; a power-up counts as bought if recovered or in the saved data.
    public class PurchaseRecoveryTests
    {
        [Fact]
        public void RecoveredPurchasesAreReadOnStartAndHandedOutOnce()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            PlayerPrefs.SetInt("PurchaseRecovery_KEY", (int)(PowerUp.PowerUpType.MoreTime | PowerUp.PowerUpType.SunShine));
            PlayerPrefs.SetInt("PurchaseRecoveryWILD_KEY", 2);
            PurchaseRecovery.RecoverRsb();
            PurchaseRecovery.rsb = 0;
            GameObject root = new GameObject("PurchaseRecovery");
            TriPeaks.SavedData before = TriPeaks.savedData;
            try
            {
                PurchaseRecovery.Inst = null;
                root.AddComponent<PurchaseRecovery>();
                TriPeaks game = root.AddComponent<TriPeaks>();
                TriPeaks.savedData = new TriPeaks.SavedData { powerUpPurchased = PowerUp.PowerUpType.Hook };

                Assert.True(game.IsPowerUpPurchased(PowerUp.PowerUpType.MoreTime));
                Assert.True(game.IsPowerUpPurchased(PowerUp.PowerUpType.Hook));
                Assert.False(game.IsPowerUpPurchased(PowerUp.PowerUpType.MagicEye));

                PurchaseRecovery.ClearPowerUp(PowerUp.PowerUpType.MoreTime);
                Assert.False(game.IsPowerUpPurchased(PowerUp.PowerUpType.MoreTime));
                Assert.Equal((int)PowerUp.PowerUpType.SunShine, PlayerPrefs.GetInt("PurchaseRecovery_KEY"));

                Assert.Equal(2, PurchaseRecovery.CheckAndClearWild());
                Assert.Equal(0, PurchaseRecovery.CheckAndClearWild());
                Assert.True(PurchaseRecovery.CheckAndClearRsb());
                Assert.False(PurchaseRecovery.CheckAndClearRsb());
                Assert.Equal(0, PlayerPrefs.GetInt("PurchaseRecoveryRSB_KEY"));
            }
            finally
            {
                PurchaseRecovery.Inst = null;
                PurchaseRecovery.powerup = PowerUp.PowerUpType.None;
                TriPeaks.savedData = before;
                UnityEngine.Object.DestroyImmediate(root);
            }
        }
    }
}
