using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Game.Tests
{
    // The Raltero menu's and the store's jobs, played through the start's scene as a player types them.
    public class SceneMenuTests
    {
        const string Menu = "RalteroMenuUIControllerInstance/RalteroMenuUIController(Clone)/panel/";

        [Fact]
        public void TheMenuTogglesSoundOpensFeedbackAndCloses()
        {
            using (var player = new PlayerSession())
            {
                player.Do("wait 4");
                player.Do("tap RalteroHud/ralteroButton");
                Assert.Contains(Menu + "soundOnGO \"Sound On\"", PlayerSession.Line(player.Do("look"), "soundOnGO"));
                player.Do("tap soundBtn");
                PlayerSession.Line(player.Do("look"), Menu + "soundOffGO \"Sound Off\"");
                PlayerSession.Line(player.Do("tap feedbackBtn"), "Application.OpenURL: http://games.example/feedback");
                player.Do("tap closeBtn");
                Assert.False(PlayerSession.Has(player.Do("look"), Menu));
            }
        }

        [Fact]
        public void FacebookLoginEndsCancelledAndTheButtonStaysLogin()
        {
            using (var player = new PlayerSession())
            {
                player.Do("wait 4");
                player.Do("tap RalteroHud/ralteroButton");
                player.Do("tap fbBtn");
                player.Do("wait 1");
                player.Do("tap RalteroHud/ralteroButton");
                PlayerSession.Line(player.Do("look"), Menu + "fbTextUI \"LOGIN\"");
            }
        }

        [Fact]
        public void TheStoreEndsAtPurchasingNotAvailable()
        {
            using (var player = new PlayerSession())
            {
                player.Do("wait 4");
                player.Do("tap RalteroHud/buyButton");
                PlayerSession.Line(player.Do("look"), "titleTextUI \"Purchasing Not Available\"");
            }
        }

        [Fact]
        public void TheVipScreenShowsLevelAndBenefitsAndAPassPurchaseIsUnavailable()
        {
            using (var player = new PlayerSession())
            {
                player.Do("wait 4");
                player.Do("tap RalteroHud/vipHudButton");
                player.Do("wait 2");
                List<string> look = player.Do("look");
                PlayerSession.Line(look, "currLevelVIPBadge/Badge/badgeText \"VIP 1\"");
                PlayerSession.Line(look, "currLevelBasicBenefitsObj/VIPMainBenefitItem(Clone)/benefitText \"500 free coins every day\"");
                PlayerSession.Line(look, "ptsNextLevelText \"100\"");
                player.Do("tap timerButton");
                player.Do("wait 6");
                look = player.Do("look");
                PlayerSession.Line(look, "durationTitleText \"1-Day VIP Pass\"");
                PlayerSession.Line(look, "durationTitleText \"3-Day VIP Pass\"");
                // the level's first pass is bought in the store, where the billing stand-in says no
                player.Do("tap VIPActivationUIControllerInstance/VIPActivationUIController(Clone)/panel/activationController/scrollContentObj/VIPActivationItem(Clone)/useButton");
                PlayerSession.Line(player.Do("look"), "titleTextUI \"Purchase Unavailable\"");
                // opened again once the start's price request is over, it asks the store for the price and lists the passes at its answer
                player.Do("tap GenericDialog/panel/btnOKObj");
                player.Do("tap VIPActivationUIControllerInstance/VIPActivationUIController(Clone)/panel/exitBtn");
                player.Do("wait 4");
                List<string> asked = player.Do("tap timerButton");
                asked.AddRange(player.Do("wait 6"));
                PlayerSession.Line(asked, "getProduct");
                PlayerSession.Line(player.Do("look"), "durationTitleText \"3-Day VIP Pass\"");
            }
        }

        [Fact]
        public void ANameIsRefusedEmptyOrRudeAndSavedOnTheServerWhenGood()
        {
            string folder;
            using (var player = new PlayerSession())
            {
                player.Do("wait 4");
                player.Do("tap RalteroHud/ralteroButton");
                foreach (string refused in new[] { "", "bastard" })
                {
                    player.Do("type nameInputField " + refused);
                    PlayerSession.Line(player.Do("look"), "messageTextUI \"That name can't be used. Please choose another one.\"");
                    player.Do("tap btnOKObj");
                }
                player.Do("type nameInputField Alice");
                PlayerSession.Line(player.Do("look"), "messageTextUI \"Your first name change is free. Change your name?\"");
                player.Do("tap btnNoObj");
                player.Do("wait 1");
                PlayerSession.Line(player.Do("look"), Menu + "nameInputField \"Alice\"");
                Assert.Contains("\"playerName\":\"Alice\"", File.ReadAllText(Path.Combine(player.Folder, "PlayerData", "GameServer.json")));
                // the server counted the change: the next one costs
                player.Do("type nameInputField Bob");
                PlayerSession.Line(player.Do("look"), "messageTextUI \"Changing your name again costs coins. Change your name? [[tok]] 500\"");
                player.Do("tap btnNoObj");
                player.Do("wait 1");
                PlayerSession.Line(player.Do("look"), "RalteroHud/tokenBalanceText \"12,000\"");
                folder = player.Folder;
            }
            // the paid change reached the server: the next start shows it
            using (var player = new PlayerSession(folder))
            {
                player.Do("wait 4");
                player.Do("tap RalteroHud/ralteroButton");
                PlayerSession.Line(player.Do("look"), Menu + "nameInputField \"Bob\"");
            }
        }

        [Fact]
        public void APortraitOfTheCollectionIsChosenOnceItsGoalIsMet()
        {
            using (var player = new PlayerSession())
            {
                LeaveLevelOne(player);
                player.Do("tap closeBtn");
                // the first game played from the map meets the first portrait's goal
                player.OpenLevel("IslandControllerInstance/IslandController(Clone)/islandPanel/Level_1/Node");
                player.Do("tap playBtn");
                player.Do("wait 2");
                player.Do("tap RalteroHud/ralteroButton");
                player.Do("tap portraitBtn");
                player.Do("wait 2");
                List<string> look = player.Do("look");
                PlayerSession.Line(look, "collectedNumber \"1/3 Collected\"");
                PlayerSession.Line(look, "portraitTitle \"First Game\"");
                player.Do("tap setPortraitBtn");
                player.Do("wait 1");
                Assert.Contains("\"picId\":\"portrait_first_game\"", File.ReadAllText(Path.Combine(player.Folder, "PlayerData", "GameServer.json")));
            }
        }

        [Fact]
        public void ALostLevelOffersThreeOffersAndTheStarterPackAndNeitherCanBeBought()
        {
            using (var player = new PlayerSession())
            {
                List<string> look = LeaveLevelOne(player);
                PlayerSession.Line(look, "panelV2/title \"Special Offers\"");
                PlayerSession.Line(look, "panelV2/offer2/priceUIText \"$4.99\"");
                PlayerSession.Line(player.Do("tap offer1"), "getProduct");
                player.Do("tap closeBtn");
                player.Do("tap starterPackButton");
                PlayerSession.Line(player.Do("look"), "starterPackPanel/coinsTextUI \"50,000\"");
                player.Do("tap purchaseBtn");
                PlayerSession.Line(player.Do("look"), "titleTextUI \"Purchasing Not Available\"");
            }
        }

        // Home in level 1 and Yes to the forfeit question, then Exit on the results: the map, its dialogs (the daily bonus, Poi's, …) answered.
        static List<string> LeaveLevelOne(PlayerSession player)
        {
            player.Do("wait 4");
            player.Do("tap RalteroHud/ralteroButton");
            player.Do("tap exitBtn");
            PlayerSession.Line(player.Do("look"), "messageTextUI \"Leave this level? It will count as a loss.\"");
            player.Do("tap btnYesObj");
            player.Do("wait 7");
            player.Do("tap TriPeaksResultsInstance/TriPeaksResults(Clone)/panel/exitBtn");
            player.Do("wait 3");
            return player.AnswerDialogs();
        }
    }
}
