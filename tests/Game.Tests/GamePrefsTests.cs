using System;
using System.Collections.Generic;
using System.IO;
using Raltero.Utils.Weak;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GamePrefsTests
    {
        public GamePrefsTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
        }

        string FileOf(string key)
        {
            return Path.Combine(Application.persistentDataPath, "GamePrefs", key + ".json");
        }

        [Fact]
        public void PlayerAnalyticsAreKeptUntilFlushedAndReadBack()
        {
            PlayerAnalytics analytics = null;
            GamePrefs.Load(ref analytics);                  // nothing stored: a fresh one
            Assert.Equal(0, analytics.updateCount);
            analytics.Update();
            analytics.Update();

            GamePrefs.Save(analytics);
            Assert.False(File.Exists(FileOf("TriPeaksPlayerAnalyticsV1")));
            PlayerAnalytics pending = null;
            GamePrefs.Load(ref pending);                    // a save not yet flushed is what a load reads
            GamePrefs.FlushAll();
            PlayerAnalytics stored = null;
            GamePrefs.Load(ref stored);

            Assert.Equal(2, pending.updateCount);
            Assert.True(File.Exists(FileOf("TriPeaksPlayerAnalyticsV1")));
            Assert.Equal(2, stored.updateCount);
            Assert.Equal(analytics.firstUpdateTicks, stored.firstUpdateTicks);
            Assert.Equal(analytics.lastUpdateTicks, stored.lastUpdateTicks);
            Assert.NotSame(analytics, stored);
        }

        abstract class Entry : IStorable
        {
            public abstract object Clone();
        }

        class Level : Entry, IStorableCallbackReceiver
        {
            [WeaklyStored]
            public string levelID;
            public int timesPlayed;
            public Version loadedFrom;
            public bool refuseSave;

            public void PostLoad(Version version) { loadedFrom = version; }
            public bool PreSave() { return !refuseSave; }
            public override object Clone() { return MemberwiseClone(); }
        }

        class Track : IStorable, IStorableRoot
        {
            public int trackId;
            public Entry[] levels = new Entry[0];
            [SerializeField]
            private Dictionary<string, int> counts = new Dictionary<string, int>();
            public int hidden;
            [NonSerialized]
            public int notStored;

            public Dictionary<string, int> Counts { get { return counts; } }
            void IStorableRoot.GetInfo(out string key) { key = "Track/1"; }
            public object Clone()
            {
                var clone = (Track)MemberwiseClone();
                clone.levels = GamePrefs.CloneStorableArray(levels);
                return clone;
            }
        }

        [Fact]
        public void StoredFieldsCallbacksAndVersionsFollowTheRules()
        {
            var track = new Track { trackId = 3, notStored = 9, levels = new Entry[] { new Level { levelID = "t3l1", timesPlayed = 4 }, null } };
            track.Counts["stars"] = 2;

            GamePrefs.Save(track, true);
            Track loaded = null;
            GamePrefs.Load(ref loaded);

            var level = (Level)loaded.levels[0];
            Assert.True(File.Exists(FileOf("Track_1")));     // the key, made a file name
            Assert.Equal(3, loaded.trackId);
            Assert.Equal("t3l1", level.levelID);             // the array's entries keep their own type
            Assert.Equal(4, level.timesPlayed);
            Assert.Null(loaded.levels[1]);
            Assert.Equal(2, loaded.Counts["stars"]);         // a private [SerializeField] field is stored
            Assert.Equal(0, loaded.notStored);
            Assert.True(level.loadedFrom > GamePrefs.legacyVersion);

            ((Level)track.levels[0]).refuseSave = true;      // an entry that refuses keeps the last save
            track.trackId = 4;
            GamePrefs.Save(track, true);
            GamePrefs.Load(ref loaded);
            Assert.Equal(3, loaded.trackId);

            Track copy = (Track)track.Clone();
            Assert.NotSame(track.levels[0], copy.levels[0]);
        }

        [Fact]
        public void OldOrDamagedDataLoadsAsFarAsItCan()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileOf("Track_1")));

            // written before versions were stored, with a weakly stored field of another type
            File.WriteAllText(FileOf("Track_1"), "{\"data\":{\"trackId\":5,\"levels\":[{\"$type\":\"" + typeof(Level).AssemblyQualifiedName
                + "\",\"levelID\":{\"old\":1},\"timesPlayed\":8}]}}");
            Track old = null;
            GamePrefs.Load(ref old);

            Assert.Equal(5, old.trackId);
            Assert.Null(((Level)old.levels[0]).levelID);
            Assert.Equal(8, ((Level)old.levels[0]).timesPlayed);
            Assert.Equal(GamePrefs.legacyVersion, ((Level)old.levels[0]).loadedFrom);

            // a field that is not weakly stored cannot be read: the whole record starts anew
            File.WriteAllText(FileOf("Track_1"), "{\"version\":\"2.0\",\"data\":{\"trackId\":\"five\"}}");
            Track damaged = old;
            GamePrefs.Load(ref damaged);

            Assert.NotSame(old, damaged);
            Assert.Equal(0, damaged.trackId);
            Assert.Empty(damaged.levels);
        }
    }
}
