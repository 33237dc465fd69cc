using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    // The club perks' event, played through the start's scene: a new club gets its perks from the server, the perk island shows them;
    // a member's daily club perks give gems, which the gift shop exchanges.
    public class SceneClubPerkTests : IClassFixture<ClubsDevice>
    {
        const string Create = "ClubCreateControllerInstance/ClubCreateController(Clone)/panel/";
        const string Main = "ClubMainScreenControllerInstance/ClubMainScreenController(Clone)/panel/";
        const string Island = "ClubPerkIslandUIControllerInstance/ClubPerkIslandUIController(Clone)/panel/";
        const string Shop = "GiftShopUIControllerInstance/GiftShopUIController(Clone)/panel/";

        readonly ClubsDevice device;

        public SceneClubPerkTests(ClubsDevice device)
        {
            this.device = device;
        }

        // From the map of the device's player (level 1 won): clubs unlocked, a new club.
        static void CreateClub(PlayerSession player, string name)
        {
            player.Do("wait 6");
            player.Do("tap btnYesObj");                 // "Clubs Unlocked!": GO
            player.Do("wait 1");
            player.AnswerDialogs();                     // no club to recommend yet, and the map's other dialogs
            player.Do("tap ClubEntryControllerInstance/ClubEntryController(Clone)/panel/createBtn");
            player.Do("type " + Create + "nameInputField " + name);
            player.Do("type " + Create + "mottoInputField Volcano time");
            player.Do("tap " + Create + "createBtn");
            player.Do("wait 3");
        }

        [Fact]
        public void ANewClubGetsThePerksOfTheEventRunningNow()
        {
            using (var player = new PlayerSession(device.Copy()))
            {
                CreateClub(player, "Perk Club");
                Assert.Contains(player.Log, line => line.Contains("POST clubs/perks/get_or_create -> 200"));
                player.Do("tap " + Main + "perkIslandButton");
                player.Do("wait 2");
                List<string> island = player.Do("look");
                PlayerSession.Line(island, "ClubPerkListItem(Clone)/description \"50% more free power-ups every day\"");
                PlayerSession.Line(island, "ClubPerkListItem(Clone)/description \"1 free wild card every day\"");
                Assert.Contains(player.Do("tap " + Island + "scrollViewRootNode/ClubPerkListItem(Clone)/helpButtonGO/helpButton"), line => line.Contains("POST clubs/perks/help_perk_id -> 200"));
                // the perk treasure: a chest for each perk; the first perk's chest tells what it holds
                player.Do("tap " + Island + "perkTreasureBtn");
                player.Do("wait 1");
                player.Do("tap TreasureRewardsOpenUIControllerInstance/TreasureRewardsOpenUIController(Clone)/panel/content/TreasureRewardListItemController(Clone)");
                player.Do("wait 1");
                List<string> chest = player.Do("look");
                PlayerSession.Line(chest, "TreasureRewardsOpenManager(Clone)/panel/titleTxt \"Wooden Chest\"");
                PlayerSession.Line(chest, "TreasureRewardsOpenManager(Clone)/panel/valueTxt \"1,000 - 2,000\"");
                Assert.DoesNotContain(player.Log, line => line.Contains("EXCEPTION"));
            }
        }

        [Fact]
        public void AMembersDailyClubPerksGiveGemsThatTheGiftShopExchangesForCoins()
        {
            using (var player = new PlayerSession(device.Copy()))
            {
                CreateClub(player, "Gem Club");
                player.Do("tap " + Main + "exitBtn");
                player.Do("wait 2");
                player.Do("tap InboxHudButton");
                player.Do("wait 2");
                Assert.Contains(player.Do("tap InboxUIControllerInstance/InboxUIController(Clone)/panel/rewardsTab/content/InboxListItem(Clone)/panel/dailyPerksRewardsUIController/okBtn"),
                    line => line.Contains("POST clubs/perks/daily_claim -> 200"));
                player.Do("wait 1");
                player.Do("tap InboxUIControllerInstance/InboxUIController(Clone)/panel/closeBtn");
                player.Do("tap ClubHudButton/panel/clubBtn");
                player.Do("wait 3");
                player.Do("tap " + Main + "giftshopIslandGO/giftshopIslandButton");
                player.Do("wait 1");
                PlayerSession.Line(player.Do("look"), Shop + "gemTotalAmount/TotalGem/totalTxt \"10\"");
                player.Do("tap " + Shop + "gemTab/content/GiftShopGemListItem(Clone)/button");   // 1,000 coins for 5 gems
                player.Do("wait 3");                        // the exchange synced, the gem total counts down
                List<string> got = player.Do("look");
                PlayerSession.Line(got, "\"You got 1,000 Coins\"");
                PlayerSession.Line(got, Shop + "gemTotalAmount/TotalGem/totalTxt \"5\"");
                player.Do("tap btnOKObj");
                player.Do("tap " + Shop + "gemTab/content/GiftShopGemListItem(Clone)/button");
                player.Do("wait 3");
                PlayerSession.Line(player.Do("look"), Shop + "gemTotalAmount/TotalGem/totalTxt \"0\"");
                player.Do("tap btnOKObj");
                player.Do("tap " + Shop + "gemTab/content/GiftShopGemListItem(Clone)/button");
                PlayerSession.Line(player.Do("look"), "\"Insufficient gems\"");
                Assert.DoesNotContain(player.Log, line => line.Contains("EXCEPTION"));
            }
        }
    }
}
