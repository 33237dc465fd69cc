using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A sync data namespace of the game: kept on the device through GamePrefs, posted to the server and merged with its copy.
    public class SyncDataTests
    {
        public SyncDataTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void ASyncNamespaceIsStoredPostsOnlyItsChangesAndMergesTheServersCopy()
        {
            PlayerData.ClearCache();
            PlayerData.GetPlayerData().userId = "player-1";
            PermanentStorage.Store(SyncDataNamespace.VERSION_KEY_ID, "device-1");

            VIPSyncNamespace vip = null;
            GamePrefs.Load(ref vip);
            vip.PostDeserialization();
            vip.level.ApplyDelta(2);                         // a change saves the namespace
            vip.vipTimestamp.Data = "2026-12-31 00:00:00 UTC";
            GamePrefs.FlushAll();

            VIPSyncNamespace stored = null;
            GamePrefs.Load(ref stored);
            stored.PostDeserialization();
            Assert.NotSame(vip, stored);
            Assert.Equal(2, stored.GetVIPLevel());
            Assert.Equal(new DateTime(2026, 12, 31), stored.GetVIPExpirationTime);

            // only what changed is posted, under the player and a new version: a count once, a value until the server has it
            Dictionary<string, object> post = stored.GetPostData(true, true);
            var values = (Dictionary<string, object>)post["jsonData"];
            Assert.Equal("player-1", post["uuid"]);
            Assert.Equal(1, post["versionValue"]);
            Assert.Equal(new[] { "level", "vipTimestamp" }, values.Keys.OrderBy(k => k));
            Assert.True(stored.NeedSyncBeforePost);
            var again = (Dictionary<string, object>)stored.GetPostData(true, true)["jsonData"];
            Assert.Equal(new[] { "vipTimestamp" }, again.Keys);

            // the server's copy, as the sync network decodes it (numbers are long), settles both
            var serverData = (Dictionary<string, object>)MiniJSON.Json.Deserialize(
                "{\"level\": {\"_t_\": \"SyncIntData\", \"_v_\": {\"data\": 3}}, \"vipTimestamp\": \"2026-12-31 00:00:00 UTC\"}");
            stored.SyncServerData(new SyncServerNamespace { jsonData = serverData, versionValue = 2 });
            Assert.Equal(3, stored.GetVIPLevel());
            Assert.False(stored.NeedSyncBeforePost);
            Assert.Null(stored.GetPostData(true, true));
        }
    }
}
