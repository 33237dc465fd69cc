using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A card's hazards: the multi-lock totem (suit and face locks, its reward) and the crystal that falls once every suit has hit it.
    public class CardHazardTests : IDisposable
    {
        readonly List<GameObject> made = new List<GameObject>();
        readonly CardGlobals cardGlobals;
        readonly TriPeaks game;

        public CardHazardTests()
        {
            // the lock symbols: suits (coloured, then plain) and faces (red, black, plain), each its own texture
            cardGlobals = ScriptableObject.CreateInstance<CardGlobals>();
            cardGlobals.multiLockSuitData = Enumerable.Range(0, 8).Select(i => new CardGlobals.SuitData { texture = new Texture2D(1, 1) { name = "suit" + i } }).ToArray();
            cardGlobals.multiLockFaceValueData = Enumerable.Range(0, 39).Select(i => new CardGlobals.FaceValueData { texture = new Texture2D(1, 1) { name = "face" + i } }).ToArray();
            GameObject globals = Make("TripeaksGlobals", null);
            globals.SetActive(false);
            globals.AddComponent<TripeaksGlobals>().cardGlobals = cardGlobals;
            globals.SetActive(true);
            GameObject game = Make("TriPeaks", null);
            this.game = game.AddComponent<TriPeaks>();
        }

        public void Dispose()
        {
            foreach (GameObject go in made)
            {
                if (go)
                {
                    UnityEngine.Object.DestroyImmediate(go);
                }
            }
        }

        GameObject Make(string name, GameObject parent)
        {
            GameObject go = new GameObject(name);
            if (parent != null)
                go.transform.SetParent(parent.transform, false);
            else
                made.Add(go);
            return go;
        }

        HazardMultiLock.MultiLockBlock Block(GameObject parent, string name)
        {
            MeshRenderer symbol = Make(name, parent).AddComponent<MeshRenderer>();
            symbol.sharedMaterial = new Material((Shader)null);
            return new HazardMultiLock.MultiLockBlock { go = symbol.gameObject, lockSymbolRenderer = symbol };
        }

        // the card prefab's parts: the front, the other hazards, the totem with its 1, 2 and 3 lock blocks, the crystal with its suit corners
        Card MakeCard(out HazardMultiLock multiLock, out HazardCrystal crystal)
        {
            GameObject go = Make("Card", null);
            go.SetActive(false);
            Card card = go.AddComponent<Card>();
            card.frontRenderer = Make("front", go).AddComponent<MeshRenderer>();
            card.hazardIceGO = Make("ice", go);
            card.hazardDynamiteGO = Make("dynamite", go);
            card.hazardTrapGO = Make("trap", go);

            card.hazardMultiLockGO = Make("multiLock", Make("holder", Make("hazards", go)));
            multiLock = card.hazardMultiLockGO.AddComponent<HazardMultiLock>();
            multiLock.hazardMultiLockGO = card.hazardMultiLockGO;
            multiLock.rewardTotemCoinGO = Make("coin", go);
            multiLock.rewardTotemWildGO = Make("wild", go);
            multiLock.hazardMultiLockOneBlock = Block(card.hazardMultiLockGO, "one");
            multiLock.hazardMultiLockTwoBlock = new[] { Block(card.hazardMultiLockGO, "two0"), Block(card.hazardMultiLockGO, "two1") };
            multiLock.hazardMultiLockThreeBlock = new[] { Block(card.hazardMultiLockGO, "three0"), Block(card.hazardMultiLockGO, "three1"), Block(card.hazardMultiLockGO, "three2") };

            card.hazardCrystalGO = Make("crystal", go);
            crystal = card.hazardCrystalGO.AddComponent<HazardCrystal>();
            crystal.crystalHazardSetting = new HazardCrystal.CrystalHazardSetting();
            crystal.spadeAnimator = Make("spade", go).AddComponent<Animator>();
            crystal.heartAnimator = Make("heart", go).AddComponent<Animator>();
            crystal.diamondAnimator = Make("diamond", go).AddComponent<Animator>();
            crystal.clubAnimator = Make("club", go).AddComponent<Animator>();
            go.SetActive(true);
            return card;
        }

        [Fact]
        public void AMultiLockCardGetsOneLockPerSettingOnDistinctSuits_AndOpensOnlyWhenAllAreOpen()
        {
            HazardMultiLock multiLock;
            HazardCrystal crystal;
            Card card = MakeCard(out multiLock, out crystal);
            multiLock.multiLockSetting = new HazardMultiLock.MultiLockSetting(3);
            multiLock.multiLockSetting.lockSettings = new[] { HazardMultiLock.MultiLockSingle.MultiLockSingleType.Suit, HazardMultiLock.MultiLockSingle.MultiLockSingleType.FaceValue, HazardMultiLock.MultiLockSingle.MultiLockSingleType.Suit };

            card.SetHazardCard(true, Card.CardType.HazardMultiLock);
            Assert.Equal(Card.CardType.HazardMultiLock, card.cardType);
            HazardMultiLock.MultiLockSingle[] locks = multiLock.multiLockList;
            Assert.Equal(3, locks.Length);
            Assert.Equal(3, locks.Select(l => l.suit).Distinct().Count());
            Assert.All(locks, l => Assert.True(l.locked && l.suit >= Card.Suit.Spade && l.suit <= Card.Suit.Diamond));
            Assert.Equal(Card.FaceValue.None, locks[0].faceValue);
            Assert.NotEqual(Card.FaceValue.None, locks[1].faceValue);
            // each block of the three shows its lock's symbol: a suit lock its plain suit, a face lock its plain face
            Assert.Same(multiLock.hazardMultiLockThreeBlock[0], locks[0].block);
            Assert.True(locks[0].block.go.activeSelf);
            Assert.Same(cardGlobals.multiLockSuitData[(int)locks[0].suit + 3].texture, locks[0].block.lockSymbolRenderer.material.mainTexture);
            Assert.Same(cardGlobals.multiLockFaceValueData[(int)locks[1].faceValue + 25].texture, locks[1].block.lockSymbolRenderer.material.mainTexture);
            Assert.False(card.hazardIceGO.activeSelf);

            locks[0].locked = false;
            locks[2].locked = false;
            Assert.False(multiLock.IsMultiLockUnlocked());
            locks[1].locked = false;
            Assert.True(multiLock.IsMultiLockUnlocked());

            // the tutorial's card: its one lock is the club ace, on the single block; the old blocks are put away
            multiLock.multiLockSetting = new HazardMultiLock.MultiLockSetting(1);
            multiLock.multiLockSetting.lockSettings[0] = HazardMultiLock.MultiLockSingle.MultiLockSingleType.FaceValue;
            card.SetHazardCard(true, Card.CardType.HazardMultiLock, false, true);
            HazardMultiLock.MultiLockSingle tutorialLock = Assert.Single(multiLock.multiLockList);
            Assert.Equal(Card.Suit.Club, tutorialLock.suit);
            Assert.Equal(Card.FaceValue.Ace, tutorialLock.faceValue);
            Assert.Same(multiLock.hazardMultiLockOneBlock, tutorialLock.block);
            Assert.False(multiLock.hazardMultiLockThreeBlock[0].go.activeSelf);
            Assert.False(multiLock.IsMultiLockUnlocked());

            // a card without settings gets one random lock that pays coins
            multiLock.multiLockSetting = new HazardMultiLock.MultiLockSetting(0);
            card.SetHazardCard(true, Card.CardType.HazardMultiLock);
            Assert.Single(multiLock.multiLockList);
            Assert.Equal(HazardMultiLock.MultiLockReward.MultiLockRewardType.PercentageOfEntryCost, multiLock.multiLockSetting.rewardSettings.GetLevelRewardType());
            Assert.True(multiLock.rewardTotemCoinGO.activeSelf);
        }

        [Fact]
        public void ARandomRewardIsDrawnOncePerDeal_AndTheTotemShowsIt()
        {
            HazardMultiLock multiLock;
            HazardCrystal crystal;
            Card card = MakeCard(out multiLock, out crystal);
            multiLock.multiLockSetting = new HazardMultiLock.MultiLockSetting(1, HazardMultiLock.MultiLockReward.MultiLockRewardType.RandomReward);
            HazardMultiLock.MultiLockReward reward = multiLock.multiLockSetting.rewardSettings;
            reward.randomRewardTypeChance = new[] { 0f, 100f };

            card.SetHazardCard(true, Card.CardType.HazardMultiLock);
            Assert.Equal(HazardMultiLock.MultiLockReward.MultiLockRewardType.WildCard, reward.GetLevelRewardType());
            Assert.True(multiLock.rewardTotemWildGO.activeSelf);
            Assert.False(multiLock.rewardTotemCoinGO.activeSelf);

            reward.randomRewardTypeChance = new[] { 100f, 0f };
            Assert.Equal(HazardMultiLock.MultiLockReward.MultiLockRewardType.WildCard, reward.GetLevelRewardType());
            card.SetHazardCard(true, Card.CardType.HazardMultiLock);
            Assert.Equal(HazardMultiLock.MultiLockReward.MultiLockRewardType.PercentageOfEntryCost, reward.GetLevelRewardType());
            Assert.True(multiLock.rewardTotemCoinGO.activeSelf);
        }

        // the locks the top waste card opens on a multi-lock card, by the table's own rule
        int[] Opened(Card multiLockCard, Card waste, bool wild = false, bool logicOnly = false)
        {
            typeof(TriPeaks).GetField("myWastePileCards", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, new FastList<Card> { waste });
            MethodInfo rule = typeof(TriPeaks).GetMethod("GetUnlockableMultiLockSingleIndexes", BindingFlags.Instance | BindingFlags.NonPublic);
            return ((FastList<int>)rule.Invoke(game, new object[] { multiLockCard, wild, logicOnly, false })).ToArray();
        }

        [Fact]
        public void AWasteCardOpensTheFaceLocksOfItsValueThenTheSuitLocksOfItsSuit_AWildOpensEvery()
        {
            HazardMultiLock multiLock;
            HazardCrystal crystal;
            Card card = MakeCard(out multiLock, out crystal);
            multiLock.multiLockSetting = new HazardMultiLock.MultiLockSetting(3);
            card.SetHazardCard(true, Card.CardType.HazardMultiLock);
            HazardMultiLock.MultiLockSingle[] locks = multiLock.multiLockList;
            locks[0].suit = Card.Suit.Heart;
            locks[0].faceValue = Card.FaceValue.None;
            locks[1].suit = Card.Suit.Spade;
            locks[1].faceValue = Card.FaceValue.Seven;
            locks[2].suit = Card.Suit.Club;
            locks[2].faceValue = Card.FaceValue.None;
            Card waste = MakeCard(out multiLock, out crystal);
            waste.faceValue = Card.FaceValue.Seven;
            waste.suit = Card.Suit.Heart;

            Assert.Equal(new[] { 1, 0 }, Opened(card, waste));
            Assert.Equal(new[] { 1, 0, 2 }, Opened(card, waste, true));
            Assert.Empty(Opened(card, waste, false, true));
            waste.suit = Card.Suit.Club;
            waste.faceValue = Card.FaceValue.Eight;
            Assert.Equal(new[] { 2 }, Opened(card, waste));
            locks[2].locked = false;
            Assert.Empty(Opened(card, waste));

            // once every lock is open, not even a wild opens anything more
            locks[0].locked = false;
            locks[1].locked = false;
            Assert.Empty(Opened(card, waste, true));
        }

        [Fact]
        public void ACrystalCardFallsOnlyOnceEachOfTheFourSuitsHasHitIt()
        {
            HazardMultiLock multiLock;
            HazardCrystal crystal;
            Card card = MakeCard(out multiLock, out crystal);
            multiLock.multiLockSetting = new HazardMultiLock.MultiLockSetting(2);
            card.SetHazardCard(true, Card.CardType.HazardMultiLock);

            // the same card dealt as a crystal: the totem is put away
            card.SetHazardCard(true, Card.CardType.HazardCrystal);
            Assert.Equal(Card.CardType.HazardCrystal, card.cardType);
            Assert.Null(multiLock.multiLockList);
            Assert.False(crystal.IsCrystalHazardUnlocked());

            foreach (Card.Suit suit in new[] { Card.Suit.Spade, Card.Suit.Heart, Card.Suit.Heart, Card.Suit.Diamond })
            {
                card.PlayClearCrystalSingle(suit);
            }
            Assert.True(crystal.IsCrystalHazardUnlocked(Card.Suit.Heart));
            Assert.False(crystal.IsCrystalHazardUnlocked(Card.Suit.Club));
            Assert.False(crystal.IsCrystalHazardUnlocked());
            card.PlayClearCrystalSingle(Card.Suit.Club);
            Assert.True(crystal.IsCrystalHazardUnlocked());

            // dealt again, every corner is empty again
            card.SetHazardCard(true, Card.CardType.HazardCrystal);
            Assert.False(crystal.IsCrystalHazardUnlocked(Card.Suit.Spade));
            crystal.UnlockAllLocksLogicOnly();
            Assert.True(crystal.IsCrystalHazardUnlocked());
        }
    }
}
