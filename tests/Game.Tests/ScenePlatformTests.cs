using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;
using Xunit;

namespace Game.Tests
{
    // The platform under the game, through the start's scene: configuration and analytics, server time, cohorts and
    // segments, sideloading, saved data read back, and a resume past the session timeout.
    public class ScenePlatformTests
    {
        [Fact]
        public void AFreshStartHasThePlatformsConfigurationTimeCohortsSegmentsAndAssetsAndTheNextStartItsCache()
        {
            string folder;
            using (var player = new PlayerSession())
            {
                folder = player.Folder;
                player.Do("wait 8");
                List<string> log = player.Log;
                Assert.True(log.IndexOf(PlayerSession.Line(log, "PlatformServer: getConfiguration - -> ok")) < log.IndexOf(PlayerSession.Line(log, "PlatformServer: accountLogin")));
                PlayerSession.Line(log, "Game/ftue_funnel/logged_in");
                PlayerSession.Line(log, "GameServer: GET rest/currenttime -> 200");
                PlayerSession.Line(log, "PlatformServer: getCohorts guest_");
                Assert.Contains("\"ui_event_data2\":\"engagement\",\"ui_event_data3\":\"active\"", PlayerSession.Line(log, "Game/ui_events/lifecycle_segment"));
                PlayerSession.Line(log, "PlatformServer: GET cdn/Standalone/assets/levels.json -> 200");
                Assert.False(PlayerSession.Has(log, "DESCRIPTOR IS NULL"));
            }
            using (var player = new PlayerSession(folder))
            {
                player.Do("wait 6");
                PlayerSession.Line(player.Log, "PlatformServer: GET cdn/Standalone/Standalone_Manifest_android_1.0.0.xml -> 200");
                Assert.False(PlayerSession.Has(player.Log, "assets/levels.json"));
            }
        }

        [Fact]
        public void AReinstalledDeviceGetsItsSavedDataBack()
        {
            string folder;
            using (var player = new PlayerSession())
            {
                folder = player.Folder;
                player.Do("wait 5");
            }
            // the server keeps the player's flags (the start's day count and first day, its VIP time, a new portrait's and a tutorial's flag); the reinstall keeps only the device's ids
            string data = Path.Combine(folder, "PlayerData");
            var server = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(Path.Combine(data, "GameServer.json")));
            string uuid = (string)((Dictionary<string, object>)((List<object>)server["players"])[0])["uuid"];
            var kept = (Dictionary<string, object>)((Dictionary<string, object>)server["syncData"])[uuid];
            var keptFlags = (Dictionary<string, object>)((Dictionary<string, object>)kept["FlagInventory"])["jsonData"];
            keptFlags["inboxTutorialDone"] = Json.Deserialize("{\"_t_\": \"SyncBoolData\", \"_v_\": {\"data\": true}}");
            string day = ((Dictionary<string, object>)keptFlags["flags"]).Keys.Single();
            ((Dictionary<string, object>)keptFlags["flags"])["key_new_portrait"] = Json.Deserialize("{\"_t_\": \"SyncPrimitiveData`1[System.Boolean]\", \"_v_\": {\"data\": true}}");
            string vipTimestamp = (string)((Dictionary<string, object>)((Dictionary<string, object>)kept["VIPSyncNamespace"])["jsonData"])["vipTimestamp"];
            File.WriteAllText(Path.Combine(data, "GameServer.json"), Json.Serialize(server));
            var prefs = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), Json.Serialize(prefs.Where(p => p.Key.StartsWith("PermanentStorage.") || p.Key.StartsWith("NativePlugin.")).ToDictionary(p => p.Key, p => p.Value)));
            foreach (string dir in Directory.GetDirectories(data))
            {
                Directory.Delete(dir, true);
            }

            using (var player = new PlayerSession(folder))
            {
                player.Do("wait 8");
                PlayerSession.Line(player.Log, "GameServer: GET syncdata/v1 -> 200");
            }
            var flags = (Dictionary<string, object>)((Dictionary<string, object>)Json.Deserialize(File.ReadAllText(Path.Combine(data, "GamePrefs", "FlagInventory.json"))))["data"];
            Assert.Equal(true, ((Dictionary<string, object>)flags["inboxTutorialDone"])["enabled"]);
            Assert.Contains("\"key_new_portrait\":{\"state\":4,\"data\":{\"$type\":\"SyncPrimitiveData`1[[System.Boolean, System.Private.CoreLib]], Game\",\"data\":true", Json.Serialize(flags["flags"]));
            Assert.Contains("\"data\":\"" + day + "\"", Json.Serialize(flags["firstDay"]));
            Assert.Contains("\"vipTimestamp\":{\"data\":\"" + vipTimestamp + "\"", File.ReadAllText(Path.Combine(data, "GamePrefs", "VIPSyncNamespace.json")));
            // the day's count holds both starts' logins
            Assert.Contains("\"" + day + "\":{\"_t_\":\"SyncDictData\",\"_v_\":{\"data\":{\"logged_in\":{\"_t_\":\"SyncIntData\",\"_v_\":{\"data\":2}}", File.ReadAllText(Path.Combine(data, "GameServer.json")));
        }

        [Fact]
        public void AResumePastTheSessionTimeoutLogsOutAndRestartsTheGameAsAGuest()
        {
            using (var player = new PlayerSession())
            {
                player.Do("wait 6");
                player.Do("pause");
                player.Do("wait 16");
                List<string> resumed = player.Do("resume");
                resumed.AddRange(player.Do("wait 8"));
                Assert.True(resumed.IndexOf(PlayerSession.Line(resumed, "PlatformServer: accountLogout guest_")) < resumed.IndexOf(PlayerSession.Line(resumed, "PlatformServer: accountLogin guest_")));
                Assert.False(PlayerSession.Has(resumed, "EXCEPTION"));
                Assert.Contains(player.Do("look"), line => line.Contains("Card(Clone) [") && !line.Contains("face down"));
            }
        }

        [Fact]
        public void AStartWithThePlatformServerDownAndAPlayerErrorRetriesBothAndGoesOn()
        {
            string device = PlayerSession.WonDevice();
            Environment.SetEnvironmentVariable(PlatformServer.DownSetting, "8");
            Environment.SetEnvironmentVariable(GameServer.PlayerErrorsSetting, "1");
            var player = new PlayerSession(device);
            Environment.SetEnvironmentVariable(PlatformServer.DownSetting, null);
            Environment.SetEnvironmentVariable(GameServer.PlayerErrorsSetting, null);
            using (player)
            {
                player.Do("wait 20");
                Assert.True(player.Log.IndexOf(PlayerSession.Line(player.Log, "Retrying CDK guest login...")) < player.Log.IndexOf(PlayerSession.Line(player.Log, "PlatformServer: accountLogin guest_")));
                PlayerSession.Line(player.Do("look"), "\"Could not reach the server.");
                List<string> retried = player.Do("tap GenericDialog/panel/btnNoObj");
                retried.AddRange(player.Do("wait 5"));
                PlayerSession.Line(retried, "GameServer: GET player/v2 -> 200");
                List<string> look = player.Do("look");
                Assert.False(PlayerSession.Has(look, "\"Could not reach the server."));
                PlayerSession.Line(look, "IslandController(Clone)/islandPanel/Level_1/Node");
            }
        }
    }
}
