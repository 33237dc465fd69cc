using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The player's level records (TriPeaks.SavedData): main-track levels and each bonus track's own levels, kept on the
    // device; records from before versions were stored counted each play twice and are halved on load.
    public class LevelRecordTests
    {
        [Fact]
        public void LevelRecordsOfEachTrackAreKeptAndOldPlayCountsHalved()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            var saved = new TriPeaks.SavedData { gamesPlayed = 7, powerUpPurchased = PowerUp.PowerUpType.Hook };
            TriPeaks.LevelStatusData main = saved.GetOrCreateLevelStatus(TriPeaks.MAIN_TRACK_ID, "4", "ignored");
            main.completed = main.streaked = true;
            main.timesPlayed = 6;
            TriPeaks.LevelStatusData bonus = saved.GetOrCreateLevelStatus(PlayfieldDataDB.EXPERT_TRACK_ID, "ignored", "4");
            bonus.speeded = true;
            Assert.Same(main, saved.GetOrCreateLevelStatus("4"));
            Assert.Same(bonus, saved.GetOrCreateLevelStatus(PlayfieldDataDB.EXPERT_TRACK_ID, "4", "4"));
            Assert.Null(saved.GetExistingLevelStatus(PlayfieldDataDB.TIKISEAS_TRACK_ID, 4));

            GamePrefs.Save(saved, true);
            TriPeaks.SavedData loaded = null;
            GamePrefs.Load(ref loaded);

            Assert.NotSame(saved, loaded);
            Assert.Equal(7, loaded.gamesPlayed);
            Assert.Equal(PowerUp.PowerUpType.Hook, loaded.powerUpPurchased);
            Assert.Equal(2, loaded.GetExistingLevelStatus(TriPeaks.MAIN_TRACK_ID, 4).starCount);
            Assert.Equal(6, loaded.GetExistingLevelStatus(4).timesPlayed);
            Assert.Equal(1, loaded.GetExistingLevelStatus(PlayfieldDataDB.EXPERT_TRACK_ID, "4").starCount);
            Assert.Null(loaded.GetExistingBonusLevelTrack(PlayfieldDataDB.TIKISEAS_TRACK_ID));

            File.WriteAllText(Path.Combine(Application.persistentDataPath, "GamePrefs", TriPeaks.KEY + ".json"),
                "{\"data\":{\"gamesPlayed\":3,\"levelData\":[{\"levelID\":\"1\",\"completed\":true,\"timesPlayed\":6}]}}");
            GamePrefs.Load(ref loaded);
            Assert.Equal(3, loaded.gamesPlayed);
            Assert.Equal(3, loaded.GetExistingLevelStatus("1").timesPlayed);
            Assert.True(loaded.GetExistingLevelStatus(1).completed);
        }
    }
}
