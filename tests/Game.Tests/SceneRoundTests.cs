using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    // The round's jobs, played through the start's scene as a player types them.
    public class SceneRoundTests
    {
        [Fact]
        public void ANewPlayerIsDealtLevelOne()
        {
            using (var player = new PlayerSession())
            {
                player.Do("wait 4");
                List<string> look = player.Do("look");
                Assert.Contains(look, line => line.Contains("CardsRoot/Card(Clone) [") && !line.Contains("face down"));
            }
        }
    }
}
