using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The world map's islands: unlocked, in progress, current level and stars, worked out from the player's level records
    // (TriPeaks.savedData); the map opens where the player last played, kept per player.
    public class IslandProgressTests
    {
        static IslandManager.IslandInfo Island(int trackId, int islandId, int start, int end)
        {
            return new IslandManager.IslandInfo { trackID = trackId, islandID = islandId, startLevelNum = start, endLevelNum = end };
        }

        static void Record(int level, bool streaked = false, bool speeded = false)
        {
            TriPeaks.LevelStatusData status = TriPeaks.savedData.GetOrCreateLevelStatus(level.ToString());
            status.completed = true;
            status.streaked = streaked;
            status.speeded = speeded;
        }

        [Fact]
        public void IslandsFollowTheLevelRecordsAndTheMapOpensAtThePlayersLastLevel()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            PlayerData.ClearCache();
            PlayerData.GetPlayerData().userId = "islander";
            GameObject root = new GameObject("TripeaksGlobals");
            TriPeaks.SavedData before = TriPeaks.savedData;
            try
            {
                TripeaksGlobals globals = root.AddComponent<TripeaksGlobals>();
                globals.islandCfg = ScriptableObject.CreateInstance<IslandCfg>();
                globals.islandCfg.enabledIslands = new[] { new IslandCfg.EnabledIsland { trackID = 0, islandIDs = new[] { 1, 2 } } };
                globals.islandSectorCfgDB = ScriptableObject.CreateInstance<IslandSectorCfgDB>();
                IslandSectorCfg sectors = ScriptableObject.CreateInstance<IslandSectorCfg>();
                sectors.trackId = 0;
                sectors.islandId = 2;
                sectors.islandSectors = new[] { new IslandSectorCfg.IslandSector { sectorId = 1, lastAvailableLevelId = 5 } };
                globals.islandSectorCfgDB.islandSectorCfgs = new[] { sectors };
                IslandManager islands = root.AddComponent<IslandManager>();
                IslandManager.IslandInfo first = Island(0, 1, 1, 3), second = Island(0, 2, 4, 9), third = Island(0, 3, 10, 12);
                IslandManager.IslandInfo expert = Island(PlayfieldDataDB.EXPERT_TRACK_ID, 1, 1, 2);
                islands.islandInfos = new[] { first, second, third, expert };

                TriPeaks.savedData = new TriPeaks.SavedData();
                Record(1);
                Record(2, true, true);
                Record(3);
                Record(4);
                Record(5);
                TriPeaks.savedData.GetOrCreateLevelStatus(PlayfieldDataDB.EXPERT_TRACK_ID, "1", "1").completed = true;

                // a finished island is unlocked but no longer in progress; its stars are the levels' stars
                Assert.True(first.IsUnlocked);
                Assert.False(first.IsInProgress);
                Assert.Equal(5, first.GoldStarCount);
                // the island being played: its current level is the first one not completed, capped by the enabled sectors
                Assert.True(second.IsUnlocked && second.IsInProgress);
                Assert.Equal(5, second.CurrentLevelNum);
                Assert.True(second.IsLevelUnlocked(6));
                Assert.False(second.IsLevelUnlocked(7));
                // the next island is not enabled yet, so it can only be bought
                Assert.False(third.IsEnabled);
                Assert.False(third.IsUnlocked);
                Assert.Equal(-1, third.CurrentLevelNum);
                Assert.True(third.CanBePurchased);
                Assert.False(second.CanBePurchased);
                // a bonus track's island counts the stars of that track's records
                Assert.Equal(1, expert.GoldStarCount);

                Assert.Same(second, islands.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID));
                Assert.Same(third, islands.GetIslandInfoThroughLevelNum(0, 11));

                // the map opens at the player's last level; before any, where the latest world is being played
                WorldMapSwitch map = root.AddComponent<WorldMapSwitch>();
                Assert.Equal(PlayfieldDataDB.MAIN_TRACK_ID, map.LastPlayedTrack);
                Assert.Equal(5, map.LastPlayedLevel);
                map.LastPlayedLevel = 2;
                Assert.Equal(2, map.LastPlayedLevel);
                PlayerData.GetPlayerData().userId = "someone-else";
                Assert.Equal(5, map.LastPlayedLevel);
                FlagInventory.Inst.World2Unlock = true;
                Assert.Equal(PlayfieldDataDB.TIKISKIES_TRACK_ID, map.LastPlayedTrack);
            }
            finally
            {
                FlagInventory.Inst.World2Unlock = false;
                TriPeaks.savedData = before;
                UnityEngine.Object.DestroyImmediate(root);
            }
        }
    }
}
