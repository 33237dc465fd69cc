using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The level layouts and the scoring table, read from the game's data files through TripeaksGlobals.
    public class PlayfieldDataTests
    {
        private static string GameResources([CallerFilePath] string thisFile = null)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "001_Assets", "Resources"));
        }

        [Fact]
        public void ALevelLayoutIsReadFromTheGameDataAndScoredByTheTable()
        {
            string folder = GameResources();
            Resources.Folders.Add(folder);
            GameObject globals = new GameObject("TripeaksGlobals");
            try
            {
                globals.AddComponent<TripeaksGlobals>();
                PlayfieldDataDB db = TripeaksGlobals.Inst.playfieldDataDB;

                PlayfieldData level1 = db.playfieldDataDB[0];
                Assert.Equal(3, db.GetTrackLevelCount(PlayfieldDataDB.MAIN_TRACK_ID));
                Assert.Equal(28, level1.cardData.Length);
                Assert.Equal(TriPeaksGetAways.NewGetAwayID.loc_TikiBeach, level1.newGetAwayID);
                // the bottom row starts open; every card covering another is listed by the card it covers
                Assert.Equal(10, level1.cardData.Count(c => c.coveredByCards.Count == 0));
                for (int i = 0; i < level1.cardData.Length; i++)
                    foreach (int by in level1.cardData[i].coveredByCards)
                        Assert.Contains(i, level1.cardData[by].coversCards);

                // the bonus tracks: found by id and by the main track level that unlocks them
                PlayfieldTrack expert = db.GetTrack(PlayfieldDataDB.EXPERT_TRACK_ID);
                Assert.Same(expert, db.GetTrackByUnlockLevel(2));
                Assert.Equal(1, db.GetTrackLevelCount(PlayfieldDataDB.EXPERT_TRACK_ID));
                Assert.Equal(0, db.GetTrackLevelCount(PlayfieldDataDB.TIKISEAS_TRACK_ID));
                Assert.True(PlayfieldDataDB.IsMapTrack(PlayfieldDataDB.TIKISKIES_TRACK_ID));
                Assert.False(PlayfieldDataDB.IsMapTrack(PlayfieldDataDB.EXPERT_TRACK_ID));

                // a level without a table of its own scores by the game's table: a longer streak earns more, up to the last step
                Assert.Null(level1.scoringTable);
                ScoringTable table = TripeaksGlobals.Inst.scoringTable;
                Assert.True(table.GetStreakBonus(4) > table.GetStreakBonus(0));
                Assert.Equal(table.streakBonuses.Last(), table.GetStreakBonus(52));
                Assert.Equal(10f, table.GetStockBonus(3));
                Assert.Equal(new[] { 5, 10, 15 }, table.flowers.Select(f => f.streakCount));

                // each undo in a level costs more than the last
                long firstUndo = PlayfieldData.GetRepeatableCost(level1.entryCost, level1.undoBaseMultiOfLevelCost, level1.undoAddMultiOfLevelCost, 0);
                long thirdUndo = PlayfieldData.GetRepeatableCost(level1.entryCost, level1.undoBaseMultiOfLevelCost, level1.undoAddMultiOfLevelCost, 2);
                Assert.Equal(20, firstUndo);
                Assert.Equal(40, thirdUndo);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(globals);
                Resources.Folders.Remove(folder);
            }
        }
    }
}
