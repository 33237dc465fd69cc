using System.Collections.Generic;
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
                player.Do("wait 2");
                look = player.Do("look");
                PlayerSession.Line(look, "durationTitleText \"1-Day VIP Pass\"");
                PlayerSession.Line(look, "durationTitleText \"3-Day VIP Pass\"");
                // the level's first pass is bought in the store, where the billing stand-in says no
                player.Do("tap VIPActivationUIControllerInstance/VIPActivationUIController(Clone)/panel/activationController/scrollContentObj/VIPActivationItem(Clone)/useButton");
                PlayerSession.Line(player.Do("look"), "titleTextUI \"Purchase Unavailable\"");
            }
        }
    }
}
