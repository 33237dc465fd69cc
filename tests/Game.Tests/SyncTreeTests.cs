using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    // The server-synced data tree below a namespace: a class of synced fields, a synced dictionary, synced counts and flags.
    public class SyncTreeTests
    {
        class Watcher : ISyncDataValueObserver
        {
            public int changes;

            public void SyncDataLocalValueChanged()
            {
                changes++;
            }
        }

        static Dictionary<string, object> Json(string json)
        {
            return (Dictionary<string, object>)MiniJSON.Json.Deserialize(json);
        }

        [Fact]
        public void AClassPostsOnlyItsChangedFields_TakesTheServersWrappedCopy_AndRepostsWhatAnOldCopyMissed()
        {
            Watcher watcher = new Watcher();
            GoalTypeSyncData goal = new GoalTypeSyncData();
            goal.VObserver = watcher;
            Assert.False(goal.IsDirty);
            goal.Initialize("GoalClearSuitData");
            Assert.True(watcher.changes > 0);
            Assert.True(goal.IsDirty);

            // a clone is a copy down to each field
            GoalTypeSyncData copy = (GoalTypeSyncData)((IStorable)goal).Clone();
            copy.failCount.ApplyDelta(3);
            Assert.Equal(0, goal.failCount.Data);

            // the post holds each changed field by name, a count as its change; once posted, the change waits for the server
            var post = (Dictionary<string, object>)goal.ToPostJsonFormat(true, true).data;
            Assert.Equal(new[] { "baseDifficultyLevel", "goalType", "lastActivateTime" }, post.Keys.OrderBy(k => k));
            var level = (Dictionary<string, object>)post["baseDifficultyLevel"];
            Assert.Equal("SyncIntData", level[SyncBaseData.TYPE_MARK]);
            Assert.Equal(1, ((Dictionary<string, object>)level[SyncBaseData.VALUE_MARK])[SyncBaseData.REAL_VALUE_MARK]);
            Assert.True(goal.baseDifficultyLevel.NeedSyncBeforePost);
            Assert.Equal(1, goal.baseDifficultyLevel.Data);

            // the server's copy comes wrapped in _v_/data; unknown names are passed over, a missing field is made
            goal.failCount = null;
            Assert.True(goal.SyncServerData(Json(
                "{\"_v_\": {\"data\": {" +
                "\"baseDifficultyLevel\": {\"_t_\": \"SyncIntData\", \"_v_\": {\"data\": 1}}," +
                "\"goalType\": {\"_t_\": \"SyncPrimitiveData\", \"_v_\": {\"data\": \"GoalClearSuitData\"}}," +
                "\"failCount\": {\"_t_\": \"SyncIntData\", \"_v_\": {\"data\": 2}}," +
                "\"retired\": {\"_t_\": \"SyncIntData\", \"_v_\": {\"data\": 9}}}}}")));
            Assert.False(goal.baseDifficultyLevel.NeedSyncBeforePost);
            Assert.Equal(1, goal.baseDifficultyLevel.Data);
            Assert.False(goal.goalType.IsDirty);
            Assert.Equal(2, goal.failCount.Data);
            Assert.False(goal.SyncServerData(5L));

            // a copy older than the last post: what was sent is pending again, to be posted again
            goal.failCount.ApplyDelta(1);
            goal.ToPostJsonFormat(true, true);
            Assert.False(goal.failCount.IsDirty);
            goal.SyncServerData(Json("{\"failCount\": {\"_t_\": \"SyncIntData\", \"_v_\": {\"data\": 2}}}"), true);
            Assert.True(goal.failCount.IsDirty);
            Assert.Equal(3, goal.failCount.Data);

            // a count keeps to its range: a change past it is clamped and refused
            Assert.False(goal.failCount.ApplyDelta(-5));
            Assert.Equal(0, goal.failCount.Data);
            goal.failCount.max = 4;
            Assert.False(goal.failCount.ApplyDelta(10));
            Assert.Equal(4, goal.failCount.Data);
            var bounded = (Dictionary<string, object>)((Dictionary<string, object>)goal.failCount.ToPostJsonFormat().data)[SyncBaseData.VALUE_MARK];
            Assert.Equal(4, bounded["max"]);
        }

        [Fact]
        public void ADictPostsNewEntriesWhole_TakesNewOnesFromTheServerByType_AndAFlagOnceOnStaysOn()
        {
            Watcher watcher = new Watcher();
            SyncDictData dict = new SyncDictData();
            dict.VObserver = watcher;
            SyncBoolData seen = new SyncBoolData();
            dict.Add("seen", seen);
            Assert.Equal(1, watcher.changes);

            seen.Enabled = true;
            seen.Enabled = false;
            Assert.True(seen.Enabled);
            Assert.Equal(2, watcher.changes);

            var post = (Dictionary<string, object>)dict.ToPostJsonFormat(false, true).data;
            var seenPost = (Dictionary<string, object>)post["seen"];
            Assert.Equal("SyncBoolData", seenPost[SyncBaseData.TYPE_MARK]);
            Assert.Equal(true, ((Dictionary<string, object>)seenPost[SyncBaseData.VALUE_MARK])[SyncBaseData.REAL_VALUE_MARK]);

            Assert.True(dict.SyncServerData(Json(
                "{\"seen\": {\"_t_\": \"SyncBoolData\", \"_v_\": {\"data\": true}}," +
                "\"stars\": {\"_t_\": \"SyncIntData\", \"_v_\": {\"data\": 7}}," +
                "\"broken\": {\"_v_\": {\"data\": 1}}}")));
            Assert.Equal(new[] { "seen", "stars" }, dict.Keys.OrderBy(k => k));
            Assert.Equal(7, ((SyncIntData)dict["stars"]).Data);
            Assert.False(dict.IsDirty);
            Assert.False(dict.ToPostJsonFormat(false, true).hasData);

            // the server saying off does not turn a flag off: it is posted again; a flag still off takes the server's on
            dict.SyncServerData(Json("{\"seen\": {\"_t_\": \"SyncBoolData\", \"_v_\": {\"data\": false}}}"));
            Assert.True(seen.Enabled);
            Assert.True(dict.IsDirty);
            SyncBoolData other = new SyncBoolData();
            Assert.True(other.SyncServerData(Json("{\"_t_\": \"SyncBoolData\", \"_v_\": {\"data\": true}}")));
            Assert.True(other.Enabled);
            Assert.False(other.IsDirty);
        }
    }
}
