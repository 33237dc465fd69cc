/*
 * Holds the card art settings for suits, face values, card graphics and multi-lock cards, plus two
 * particle prefabs, and looks entries up on request. Card lookups use a dictionary built on the
 * first GetCardData call by pairing suit and face value entries of the same color type. Graphic
 * lookups scan their array, and multi-lock lookups index their arrays at fixed offsets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CardGlobals : ScriptableObject
{
    public SuitData[] suitData;
    public FaceValueData[] faceValueData;
    public CardGraphicData[] cardGraphicData;

    public SuitData[] multiLockSuitData;
    public FaceValueData[] multiLockFaceValueData;

    public Transform sparkleParticlePrefab;
    public Transform sprinklerParticlePrefab;

    [Serializable]
    public class CardData
    {
        public SuitData suitData;
        public FaceValueData faceValueData;
    }

    [Serializable]
    public class SuitData
    {
        public Card.Suit suit;
        public Card.ColorType colorType;

        public Texture texture;

        /// <summary>
        /// Lowercased color type and suit, joined by a dot in that order.
        /// </summary>
        internal string KeyName { get { return (colorType + "." + suit).ToLower(); } }
    }

    [Serializable]
    public class FaceValueData
    {
        public Card.FaceValue faceValue;
        public Card.ColorType colorType;

        public Texture texture;
        internal string KeyName { get { return (colorType + "." + faceValue).ToLower(); } }
    }

    [Serializable]
    public class CardGraphicData
    {
        public Card.CardGraphic cardGraphic;
        public Material material;
        public Material opaqueMaterial;
        internal string KeyName { get { return cardGraphic.ToString().ToLower(); } }
    }

    /// <summary>
    /// Both cache fields are NonSerialized, so Unity does not save them with the asset. The
    /// dictionary is built only once, so later edits to suitData or faceValueData are not picked
    /// up.
    /// </summary>
    [NonSerialized] bool cached = false;
    [NonSerialized] Dictionary<KeyValuePair<Card.Suit, Card.FaceValue>, CardData> cardDataCache;
    public CardData GetCardData(Card.Suit suit, Card.FaceValue faceValue)
    {
        if (!cached)
        {
            Cache();
        }
        CardData ret;
        // Returns null when no suit entry and face value entry with matching color types exist for
        // this pair.
        cardDataCache.TryGetValue(new KeyValuePair<Card.Suit, Card.FaceValue>(suit, faceValue), out ret);
        return ret;
    }

    public CardGraphicData GetCardGraphicData(Card.CardGraphic cardGraphic)
    {
        CardGraphicData ret = null;
        // Linear scan where the first entry with this graphic wins; null is returned when none
        // matches.
        foreach (var i in cardGraphicData)
        {
            if (i.cardGraphic == cardGraphic)
            {
                ret = i;
                break;
            }
        }

        return ret;
    }

    [NonSerialized] bool multiLockCached = false;
    [NonSerialized] Dictionary<KeyValuePair<Card.Suit, Card.FaceValue>, CardData> multiLockCardDataCache;

    public SuitData GetMultiLockCardSuitData(Card.Suit suit, bool color = false)
    {
        // Treats the suit's numeric value as 1-based: value 2 gives index 1 when color is true and
        // index 5 otherwise, so four colored entries come ahead of the plain ones.
        if (color) { return multiLockSuitData[(int)suit - 1]; }

        return multiLockSuitData[(int)suit + 4 - 1];
    }
    
    public FaceValueData GetMultiLockCardFaceValueData(Card.FaceValue faceValue, Card.ColorType colorType = Card.ColorType.None)
    {
        switch (colorType)
        {
            case Card.ColorType.Red:                return multiLockFaceValueData[(int)faceValue - 1];
            case Card.ColorType.Black:              return multiLockFaceValueData[(int)faceValue + 13 - 1];
            case Card.ColorType.None:
                return multiLockFaceValueData[(int)faceValue + 26 - 1];
        }
        return multiLockFaceValueData[(int)faceValue + 26 - 1];
    }

    void Cache()
    {
        cached = true;
        cardDataCache = new Dictionary<KeyValuePair<Card.Suit, Card.FaceValue>, CardData>();
        foreach (var suit in suitData)
        {
            foreach(var faceValue in faceValueData)
            {
                // Only same-colored entries pair up; when two pairs share a suit and face value,
                // the later one overwrites the earlier.
                if(suit.colorType == faceValue.colorType)
                {
                    cardDataCache[new KeyValuePair<Card.Suit, Card.FaceValue>(suit.suit, faceValue.faceValue)] = new CardData { suitData = suit, faceValueData = faceValue };
                }
            }
        }
    }
}
