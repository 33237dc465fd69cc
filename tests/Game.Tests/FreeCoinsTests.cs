using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The free coins chest: each collection sets the time of the next; past the day's cap the next is tomorrow.
    public class FreeCoinsTests
    {
        public FreeCoinsTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void TheChestOpensAtTheSetTimeUntilTheDaysCapIsReachedThenTomorrow()
        {
            var data = new TreasureChestManager.SavedData();
            data.GetNextCollectionTime(3);
            DateTime next = new DateTime(2030, 1, 1, 12, 0, 0);

            data.SetNextCollectionTime(next);
            Assert.Equal(next, data.GetNextCollectionTime(3));

            data.SetNextCollectionTime(next);
            data.SetNextCollectionTime(next);
            Assert.Equal(DateTime.Today.AddDays(1), data.GetNextCollectionTime(3));
        }
    }
}
