using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A level of the game through the TriPeaks partials, mostly in their logic mode (the mode the game simulates levels in):
    // the deal, the card clear rules, the stock, the hold card, the end of a level and its coins, the save on pause.
    public class TriPeaksPlayTests : IDisposable
    {
        readonly List<GameObject> made = new List<GameObject>();
        readonly string resources;
        readonly TriPeaks.SavedData oldSaved = TriPeaks.savedData;
        readonly TriPeaks game;
        readonly CachedCards deck;

        public TriPeaksPlayTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            resources = GameResources();
            Resources.Folders.Add(resources);
            if (UpdateMgr.Inst == null)
                Make("UpdateMgr", typeof(UpdateMgr));
            Make("TripeaksGlobals", typeof(TripeaksGlobals));
            // the scene's config assets this mode reads that have no data file
            TripeaksGlobals.Inst.globalDynamicBalancing = ScriptableObject.CreateInstance<DynamicBalancing>();
            TripeaksGlobals.Inst.volcanoCardCfg = ScriptableObject.CreateInstance<VolcanoCardCfg>();
            TripeaksGlobals.Inst.goalDb = ScriptableObject.CreateInstance<GoalDataDB>();
            TripeaksGlobals.Inst.goalDb.specialEventGoals = new GoalSpecialEventData[0];
            TripeaksGlobals.Inst.tokenFXTable = ScriptableObject.CreateInstance<BonusFXTable>();
            TripeaksGlobals.Inst.tokenFXTable.fxEntries = new BonusFXTable.FXEntry[0];
            GameObject hud = Make("RalteroHud");
            hud.SetActive(false);
            RalteroHud bar = hud.AddComponent<RalteroHud>();
            bar.panel = Make("panel");
            bar.tokenBalanceText = bar.panel.AddComponent<UnityEngine.UI.Text>();
            hud.SetActive(true);

            GameObject prefabs = Make("Prefabs");
            prefabs.SetActive(false);
            GameObject card = new GameObject("Card");
            card.transform.SetParent(prefabs.transform, false);
            card.AddComponent<Card>();

            TriPeaks.savedData = null;
            GamePrefs.Load(ref TriPeaks.savedData);
            TriPeaks.trackId = TriPeaks.MAIN_TRACK_ID;
            TriPeaks.currentLevelText = 1;
            game = Make("TriPeaks", typeof(TriPeaks)).GetComponent<TriPeaks>();
            game.cardPrefab = card.GetComponent<Card>();
            game.uiRoot = Make("uiRoot").transform;
            deck = Make("Cards", typeof(CachedCards)).GetComponent<CachedCards>();
            Drain((IEnumerator)Call("DoInitDeck", true));
        }

        public void Dispose()
        {
            foreach (Card[] cards in new[] { deck.cards, deck.wildCards, deck.hazardCards, deck.tikiCards, deck.extraCards, deck.volcanoCards })
                foreach (Card c in cards ?? new Card[0])
                    if (c)
                        UnityEngine.Object.DestroyImmediate(c.gameObject);
            for (int i = made.Count - 1; i >= 0; i--)
                if (made[i])
                    UnityEngine.Object.DestroyImmediate(made[i]);
            TriPeaks.savedData = oldSaved;
            HardwareEventsUtils.ResumeBackBtn();                        // a deal holds the back button until it is done
            Resources.Folders.Remove(resources);
        }

        private static string GameResources([CallerFilePath] string thisFile = null)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "001_Assets", "Resources"));
        }

        private GameObject Make(string name, params Type[] components)
        {
            var go = new GameObject(name);
            made.Add(go);
            foreach (Type t in components)
                go.AddComponent(t);
            return go;
        }

        private object Call(string name, params object[] args)
        {
            MethodInfo m = typeof(TriPeaks).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(x => x.Name == name && x.GetParameters().Length == args.Length);
            return m.Invoke(game, args);
        }

        private T Get<T>(string field)
        {
            return (T)typeof(TriPeaks).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(game);
        }

        private void Set(string field, object value)
        {
            typeof(TriPeaks).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(game, value);
        }

        private static void Drain(IEnumerator e)
        {
            while (e.MoveNext())
                if (e.Current is IEnumerator inner)
                    Drain(inner);
        }

        private FastList<Card> Playable { get { return Get<FastList<Card>>("myPlayablePFCards"); } }
        private FastList<Card> Field { get { return Get<FastList<Card>>("myPFCards"); } }
        private FastList<Card> Stock { get { return Get<FastList<Card>>("myStockCards"); } }
        private FastList<Card> Waste { get { return Get<FastList<Card>>("myWastePileCards"); } }

        private PlayfieldData DealLevel1()
        {
            PlayfieldData level = TripeaksGlobals.Inst.playfieldDataDB.playfieldDataDB[0];
            game.EntryCostForCoinCalc = level.entryCost;
            Drain((IEnumerator)Call("DoDeal", deck, level, true));
            return level;
        }

        private bool Clearable(Card card, Card.FaceValue wasteFace, Card.CardType wasteType = Card.CardType.Normal)
        {
            Waste[0].faceValue = wasteFace;
            Waste[0].cardType = wasteType;
            return (bool)Call("CheckCardClearable", card, false, true, false);
        }

        [Fact]
        public void ADealLaysTheLevelsCardsAsItsLayoutThenTheStockAndOneWasteCard()
        {
            Card[] order = deck.cards.Reverse().ToArray();
            Set("fixedShuffleOrderForNextDeal", order);
            PlayfieldData level = DealLevel1();

            Assert.Equal(level.cardData.Length, Field.Count);
            Assert.Equal(level.StockCardCount, Stock.Count);
            Assert.Single(Waste);
            Assert.Equal(52, Field.Concat(Stock).Concat(Waste).Distinct().Count());
            // the deck is dealt in the order asked for: the field first, then the stock from its far end, the waste last
            Assert.Equal(order.Take(level.cardData.Length), Field);
            Assert.Same(order[level.cardData.Length], Waste[0]);
            Assert.Same(order[51], Stock[0]);
            // the cards nothing covers are the playable ones, and each card knows the cards covering it
            Assert.Equal(Enumerable.Range(0, level.cardData.Length).Where(i => level.cardData[i].coveredByCards.Count == 0).Select(i => Field[i]), Playable);
            for (int i = 0; i < level.cardData.Length; i++)
                Assert.Equal(level.cardData[i].coveredByCards.Select(j => Field[j]), Field[i].coveredByCards);
        }

        [Fact]
        public void ACardClearsOneRankAboveOrBelowTheWasteTop_AceAndKingWrap_JokerAndTikisAsTheirRules()
        {
            DealLevel1();
            Card card = Playable[0];
            card.faceValue = Card.FaceValue.Ace;
            card.suit = Card.Suit.Spade;

            Assert.True(Clearable(card, Card.FaceValue.Two));
            Assert.True(Clearable(card, Card.FaceValue.King));      // the ranks wrap
            Assert.True(Clearable(card, Card.FaceValue.Joker));     // a joker matches any rank
            Assert.False(Clearable(card, Card.FaceValue.Ace));
            Assert.False(Clearable(card, Card.FaceValue.Three));
            card.faceValue = Card.FaceValue.King;
            Assert.True(Clearable(card, Card.FaceValue.Queen));
            Assert.True(Clearable(card, Card.FaceValue.Ace));
            Assert.False(Clearable(card, Card.FaceValue.Two));
            // a red tiki takes any heart or diamond, a black one any spade or club
            Assert.False(Clearable(card, Card.FaceValue.Five, Card.CardType.TikiRed));
            Assert.True(Clearable(card, Card.FaceValue.Five, Card.CardType.TikiBlack));
            card.suit = Card.Suit.Heart;
            Assert.True(Clearable(card, Card.FaceValue.Five, Card.CardType.TikiRed));
            Assert.False(Clearable(card, Card.FaceValue.Five, Card.CardType.TikiBlack));
            Assert.True(Clearable(card, Card.FaceValue.Five, Card.CardType.TikiGolden));
            // a covered card is not in play, so no move is left when the playable ones don't match
            foreach (Card c in Playable)
                c.faceValue = Card.FaceValue.Seven;
            Assert.False(Clearable(card, Card.FaceValue.Two));
            Assert.False((bool)Call("AnyMovesLeft", true));
            Waste[0].faceValue = Card.FaceValue.Six;
            Assert.True((bool)Call("AnyMovesLeft", true));
        }

        [Fact]
        public void ClearingRunsTheStreakPaysByTheScoringTableAndOpensCoveredCards_TheStockEndsTheStreak()
        {
            PlayfieldData level = DealLevel1();
            ScoringTable table = TripeaksGlobals.Inst.scoringTable;
            // two neighbours on the bottom row that together are all that cover one card of the row above
            int covered = Enumerable.Range(0, level.cardData.Length).First(i => level.cardData[i].coveredByCards.Count == 2
                && level.cardData[i].coveredByCards.All(j => level.cardData[j].coveredByCards.Count == 0));
            Card first = Field[level.cardData[covered].coveredByCards[0]];
            Card second = Field[level.cardData[covered].coveredByCards[1]];
            Card under = Field[covered];
            Waste[0].faceValue = Card.FaceValue.Five;
            first.faceValue = Card.FaceValue.Six;
            second.faceValue = Card.FaceValue.Seven;

            Assert.True((bool)Call("CheckCardClearable", first, true, true, false));
            Assert.Same(first, Waste[0]);
            Assert.DoesNotContain(first, Field);
            Assert.DoesNotContain(under, Playable);                 // still covered by the second
            Assert.True((bool)Call("CheckCardClearable", second, true, true, false));
            Assert.Contains(under, Playable);
            Assert.Equal(2, Get<int>("currentCardStreak"));
            // each card pays its streak step in percent of the entry cost
            long expected = (long)(level.entryCost * table.GetStreakBonus(0) / 100f) + (long)(level.entryCost * table.GetStreakBonus(1) / 100f);
            Assert.Equal(expected, Get<long>("streakBonus"));

            Card top = Stock[Stock.Count - 1];
            Call("FlipNextStockCard", true, false, false);
            Assert.Same(top, Waste[0]);
            Assert.Equal(level.StockCardCount - 1, Stock.Count);
            Assert.Equal(0, Get<int>("currentCardStreak"));
        }

        [Fact]
        public void TheGameIsOverWhenOnlyTotemsAreLeftOrNoMoveIs_TheStockCountsAsAMove()
        {
            DealLevel1();
            foreach (Card c in Playable)
                c.faceValue = Card.FaceValue.Seven;
            Waste[0].faceValue = Card.FaceValue.Two;
            Assert.False((bool)Call("IsGameOver", false, true));   // the stock is still a move
            Stock.Clear();
            Assert.True((bool)Call("IsGameOver", false, true));
            Assert.False((bool)Call("IsGameOver", true, true));    // only the field counts: cards are left on it
            Waste[0].faceValue = Card.FaceValue.Eight;
            Assert.False((bool)Call("IsGameOver", false, true));

            // totems (multi-lock cards) are optional: a field of only totems is won
            foreach (Card c in Field)
                c.cardType = Card.CardType.HazardMultiLock;
            Assert.Equal(Field.Count, (int)Call("OptionalCardCount"));
            Assert.True((bool)Call("IsGameOver", true, true));
            Assert.True(game.WonGame());
        }

        [Fact]
        public void AWonLevelPaysEachStockCardLeftAndTheCompletionBonus_ALostOneNeither()
        {
            PlayfieldData level = DealLevel1();
            ScoringTable table = TripeaksGlobals.Inst.scoringTable;
            int stockLeft = Stock.Count;

            Drain((IEnumerator)Call("DoGameEnded", true));        // cards still on the field: lost
            Assert.Equal(0, Get<long>("stockBonus"));
            Assert.Equal(0, Get<long>("completionBonus"));

            Field.Clear();
            Playable.Clear();
            Assert.True(game.WonGame());
            Drain((IEnumerator)Call("DoGameEnded", true));
            long perStock = (long)(level.entryCost * table.GetStockBonus(0) / 100f);
            Assert.Equal(perStock * stockLeft, Get<long>("stockBonus"));
            Assert.Equal((long)(level.entryCost * table.WinningBonus / 100f), Get<long>("completionBonus"));
        }
    
        [Fact]
        public void PausingTheAppWritesTheLevelRecordsToTheDevice()
        {
            DealLevel1();
            game.GetCurrentLSD().completed = true;
            game.gameObject.SendMessage("OnApplicationPause", true);
            made.Add(TriPeaksAnalyticsHelper.Inst.gameObject);

            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "GamePrefs", TriPeaks.KEY + ".json")));
            TriPeaks.SavedData stored = null;
            GamePrefs.Load(ref stored);
            Assert.NotSame(TriPeaks.savedData, stored);
            Assert.True(stored.GetExistingLevelStatus(1).completed);
        }

        [Fact]
        public void CoinsWonArePercentsOfTheEntryCost_AFractionUnderOneCoinPaysOneAndIsTakenBackFromTheNext()
        {
            PlayerData.ClearCache();
            long before = PlayerData.GetCoins();
            game.EntryCostForCoinCalc = 10;

            Assert.Equal(1, game.WinTokens(5f, Vector3.zero));      // half a coin: one now
            Assert.Equal(0, game.WinTokens(5f, Vector3.zero));      // the next half was paid already
            Assert.Equal(1, game.WinTokens(15f, Vector3.zero));     // one and a half: one, a half owed
            Assert.Equal(1, game.WinTokens(5f, Vector3.zero));
            Assert.Equal(before + 3, PlayerData.GetCoins());         // 30 % of 10
            PlayerLoop.RunFrames(30, 0.05f);
            Assert.Equal(string.Format("{0:n0}", before + 3), RalteroHud.Inst.tokenBalanceText.text);
        }

        [Fact]
        public void TheHoldCardTakesTheWasteTopThenSwapsWithIt_OnlyIslandsSetForItOfferIt()
        {
            DealLevel1();
            Card first = Waste[0];
            Card next = Stock[Stock.Count - 1];

            Assert.NotNull(game.HoldCard(true));
            Assert.Same(first, Get<Card>("myHoldCard"));
            Assert.Same(next, Waste[0]);                              // an empty waste takes the next stock card
            Assert.DoesNotContain(next, Stock);
            game.HoldCard(true);
            Assert.Same(next, Get<Card>("myHoldCard"));
            Assert.Same(first, Waste[0]);
            Assert.Single(Waste);

            var cfg = ScriptableObject.CreateInstance<HoldCardConfig>();
            cfg.holdCardIslandConfig = new[]
            {
                new HoldCardConfig.HoldCardIslandConfig { trackId = 0, islandId = 2, enabled = true },
                new HoldCardConfig.HoldCardIslandConfig { trackId = 0, islandId = 3, enabled = false },
            };
            Assert.False(cfg.IsHoldCardEnabled(0, 2));                 // the feature is off
            cfg.holdCardFeatureEnabled = true;
            Assert.True(cfg.IsHoldCardEnabled(0, 2));
            Assert.False(cfg.IsHoldCardEnabled(0, 3));
            Assert.False(cfg.IsHoldCardEnabled(1, 2));
            Assert.False(cfg.IsHoldCardEnabled(0, 4));
        }
    }
}
