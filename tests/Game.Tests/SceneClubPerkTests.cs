using Xunit;

namespace Game.Tests
{
    // The club perks' event, played through the start's scene: a new club gets its perks from the server.
    public class SceneClubPerkTests : IClassFixture<ClubsDevice>
    {
        const string Create = "ClubCreateControllerInstance/ClubCreateController(Clone)/panel/";

        readonly ClubsDevice device;

        public SceneClubPerkTests(ClubsDevice device)
        {
            this.device = device;
        }

        [Fact]
        public void ANewClubGetsThePerksOfTheEventRunningNow()
        {
            using (var player = new PlayerSession(device.Copy()))
            {
                player.Do("wait 6");
                player.Do("tap btnYesObj");                 // "Clubs Unlocked!": GO
                player.Do("wait 1");
                while (PlayerSession.Has(player.Do("look"), "GenericDialog/panel/btnOKObj") || PlayerSession.Has(player.Do("look"), "GenericDialog/panel/btnNoObj"))
                    player.Do(PlayerSession.Has(player.Do("look"), "GenericDialog/panel/btnNoObj") ? "tap btnNoObj" : "tap btnOKObj");   // the map's other dialogs: not now
                player.Do("tap ClubEntryControllerInstance/ClubEntryController(Clone)/panel/createBtn");
                player.Do("type " + Create + "nameInputField Perk Club");
                player.Do("type " + Create + "mottoInputField Volcano time");
                player.Do("tap " + Create + "createBtn");
                player.Do("wait 3");
                Assert.Contains(player.Log, line => line.Contains("POST clubs/perks/get_or_create -> 200"));
                Assert.DoesNotContain(player.Log, line => line.Contains("EXCEPTION"));
            }
        }
    }
}
