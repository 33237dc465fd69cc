using System;
using System.IO;
using UnityEngine;
using Xunit;
using State = GiftShopManager.FreeItemState;

namespace Game.Tests
{
    // The club's free gift in the gift shop (GiftShopManager): started, unlocked by enough members' clicks within the
    // unlock window, then claimable or failed until the cool-down ends, when it can start again.
    public class ClubFreeGiftTests
    {
        static string At(double hours)
        {
            return DateTime.UtcNow.AddHours(hours).ToString("yyyy-MM-dd HH:mm:ss") + " UTC";
        }

        static ClubFreeGiftModel Gift(double startHours, double endHours, params string[] clicked)
        {
            return new ClubFreeGiftModel { startDate = At(startHours), endDate = At(endHours), clickedUserIds = clicked };
        }

        [Fact]
        public void TheGiftGoesFromStartToUnlockToClaimOrFailedAndBackAfterTheCooldown()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            PlayerData.ClearCache();
            PlayerData.GetPlayerData().userId = "me";
            GameObject root = new GameObject("TripeaksGlobals");
            try
            {
                GiftShopDBCfg shop = root.AddComponent<TripeaksGlobals>().giftShopCfg = ScriptableObject.CreateInstance<GiftShopDBCfg>();
                shop.GIFTSHOP_FEATURE_ON = true;
                shop.giftshops = new[] { new GiftShopCfg { unlockClickNeeded = 3, unlockDuration = 12, unlockCoolDown = 12 } };
                ClubsCachedDataCenter.Inst.MyClubId = "mine";
                ClubsCachedDataCenter.Inst.AddOrUpdateClub(new ClubModel { clubId = "mine" });
                GiftShopManager gifts = GiftShopManager.Inst;

                Assert.Equal(State.READY_TO_START, gifts.CheckAndChangeState(null));
                Assert.Equal(State.READY_TO_START, gifts.CheckAndChangeState(new ClubFreeGiftModel { clickedUserIds = new string[0] }));

                // in the unlock window: counting down to its end
                Assert.Equal(State.READY_TO_UNLOCK, gifts.CheckAndChangeState(Gift(-1, 11, "ann", "bob")));
                Assert.InRange(gifts.GetCountDownTimer().TotalHours, 10.9, 11);
                Assert.Equal(State.UNLOCK_CLICKED, gifts.CheckAndChangeState(Gift(-1, 11, "ann", "me")));
                // enough clicks: claimable until the cool-down after the window ends
                Assert.Equal(State.READY_TO_CLAIM, gifts.CheckAndChangeState(Gift(-1, 11, "ann", "bob", "me")));
                Assert.InRange(gifts.GetCountDownTimer().TotalHours, 22.9, 23);

                // the window is over: claimable with enough clicks, failed without, until the cool-down ends
                Assert.Equal(State.READY_TO_CLAIM, gifts.CheckAndChangeState(Gift(-13, -1, "ann", "bob", "me")));
                Assert.Equal(State.FAILED_TO_UNLOCK, gifts.CheckAndChangeState(Gift(-13, -1, "ann", "me")));
                Assert.InRange(gifts.GetCountDownTimer().TotalHours, 10.9, 11);
                Assert.Equal(State.READY_TO_START, gifts.CheckAndChangeState(Gift(-25, -13, "ann", "me")));
                Assert.Equal(TimeSpan.Zero, gifts.GetCountDownTimer());
            }
            finally
            {
                ClubsCachedDataCenter.Inst.ResetCache();
                UnityEngine.Object.DestroyImmediate(root);
            }
        }
    }
}
