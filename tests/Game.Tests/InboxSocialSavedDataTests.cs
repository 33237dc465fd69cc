using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class InboxSocialSavedDataTests
    {
        public InboxSocialSavedDataTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void ClubInboxMessageExpiresSevenDaysAfterItWasFirstSeen()
        {
            var seen = new InboxMessagesManager.InboxTimestampSavedData();

            Assert.True(seen.IsNewTimestamp("fresh"));
            Assert.False(seen.IsNewTimestamp("fresh"));
            Assert.False(seen.IsExpired("fresh"));

            seen.json_timestamp = Json.Serialize(new Dictionary<string, object>
            {
                { "week", CurrentTime.Now().AddHours(-InboxMessagesManager.hoursToExpire + 1).Ticks },
                { "old", CurrentTime.Now().AddHours(-InboxMessagesManager.hoursToExpire - 1).Ticks },
            });
            Assert.False(seen.IsExpired("week"));
            Assert.True(seen.IsExpired("old"));
        }

        [Fact]
        public void FriendGiftCollectsCountOnlyTheLastDay()
        {
            var saved = new SocialContent.SocialSavedData();
            saved.json_collects = Json.Serialize(new List<object> { CurrentTime.Now().AddHours(-25).Ticks });

            saved.MarkCollect();
            saved.MarkCollect();

            Assert.Equal(2, saved.CollectsToday());
            Assert.Equal(2, ((List<object>)Json.Deserialize(saved.json_collects)).Count);
        }
    }
}
