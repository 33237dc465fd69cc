/*
 * Holds the card objects for each card kind, sizes those arrays to the counts TriPeaks declares,
 * and puts a shared back texture on the card materials. On wake it claims Inst, becomes the
 * TriPeaks deck if none is set, and applies any seasonal card back.
 */
using System;
using UnityEngine;

public class CachedCards : MonoBehaviour
{
	public Card[] cards;
	public Card[] wildCards;
	public Card[] hazardCards;
	public Card[] tikiCards;
	public Card[] extraCards;
	public Card[] volcanoCards;


	public static CachedCards Inst = null;

	void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
		}

		if (TriPeaks.Inst && TriPeaks.Inst.myDeckOfCards == null)
		{
			TriPeaks.Inst.myDeckOfCards = this;
		}

		if (SeasonalController.Inst && SeasonalController.Inst.seasonalCardBack)
		{
			SetCardBackTexture(SeasonalController.Inst.seasonalCardBack);
		}
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	public void InitCardArrays()
	{
		InitCardArray(ref cards, TriPeaks.numCards);
		InitCardArray(ref wildCards, TriPeaks.numWildCards);
		InitCardArray(ref hazardCards, TriPeaks.numHazardCards);
		InitCardArray(ref tikiCards, TriPeaks.numTikiCards);
		InitCardArray(ref extraCards, TriPeaks.numExtraCards);
		InitCardArray(ref volcanoCards, TriPeaks.numVolcanoCards);
	}

	/// <summary>
	/// A null array gets numCards empty slots. A shorter array is grown with its entries copied to
	/// the front, so 3 entries and numCards 5 give 3 kept and 2 null slots. An equal or longer
	/// array is left as is.
	/// </summary>
	private void InitCardArray(ref Card[] cards, int numCards)
	{
		if (cards == null)
		{
			cards = new Card[numCards];
			return;
		}
		if (cards.Length < numCards)
		{
			var newCards = cards;
			cards = new Card[numCards];
			Array.Copy(newCards, cards, newCards.Length);
		}
	}

	public void SetCardBackTexture(Texture2D tex)
	{
		if (cards == null)
		{
			return;
		}
		// The texture goes on sharedMaterial, so every renderer that uses that material shows it.
		var index = Shader.PropertyToID("_MainTex");

		// normal cards back texture
		foreach (var card in this.cards)
		{
			// Bonus cards in the main array keep their own back.
			if (!card.IsBonusCard())
			{
				card.backRenderer.sharedMaterial.SetTexture(index, tex);
			}
		}

		foreach (Card card in this.hazardCards)
		{
			card.backRenderer.sharedMaterial.SetTexture(index, tex);
		}

		foreach (Card card in this.tikiCards)
		{
			card.backRenderer.sharedMaterial.SetTexture(index, tex);
		}

		foreach (Card card in this.extraCards)
		{
			card.backRenderer.sharedMaterial.SetTexture(index, tex);
		}

		foreach (Card card in this.volcanoCards)
		{
			card.backRenderer.sharedMaterial.SetTexture(index, tex);
		}
	}
}
