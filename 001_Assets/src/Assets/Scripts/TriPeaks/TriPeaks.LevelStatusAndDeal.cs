/*
 * Looks up saved level status and deals cards for the game. The two lookups fetch or create the
 * status record for the current level or the one before, keyed by track and level numbers turned
 * into strings. Tutorial dealing rebuilds the deck so scripted cards come first and the rest keep
 * their order. Normal dealing runs DoDeal as an update-manager sequence.
 */
using Ixviro.V1_0;
using UnityEngine;

/// <summary>
/// Game manager handling level status lookup and card dealing.
/// </summary>
public partial class TriPeaks : Dispatcher
{
    public LevelStatusData GetCurrentLSD()
    {
        return TriPeaks.savedData.GetOrCreateLevelStatus(TriPeaks.trackId,
                                                     TriPeaks.currentLevelText.ToString(),
                                                     TriPeaks.bonusLevelId.ToString());
    }

    public LevelStatusData GetPrevLSD()
    {
        // Both numbers drop by one, so level 5 with bonus 2 looks up "4" and "1".
        return TriPeaks.savedData.GetOrCreateLevelStatus(TriPeaks.trackId,
                                                                 (TriPeaks.currentLevelText - 1).ToString(),
                                                                 (TriPeaks.bonusLevelId - 1).ToString());
    }

    private void DealTutorialDeck(CachedCards deck, TriPeaksTutorial.TutorialDeckInfo[] tutorialDeck)
    {
        // Only the first numCards tutorial entries are used; extra entries are ignored.
        int numDeckCards = MathUtil.Min(tutorialDeck.Length, numCards);
        Card[] updatedDeck = new Card[numCards];
        foreach (var card in deck.cards) {
            // Marks record which cards are placed so the fill pass skips them.
            card.mark = false;
        }
    
        // first shuffle around specific cards
        // note that we must track what we've set so far so cards don't conflict
        for (int i = 0; i < numDeckCards; ++i) {
            TriPeaksTutorial.TutorialDeckInfo info = tutorialDeck[i];
            Card foundCard = null;
            for (int j = 0; j < numCards; ++j) {
                Card card = deck.cards[j];
                // The scan has no break, so the last matching card is chosen.
                if (card.faceValue == info.faceValue && card.suit == info.suit) {
                    foundCard = card;
                }
            }
            // With no match, slot i stays null until the fill pass.
            if (foundCard) {
                updatedDeck[i] = foundCard;
                foundCard.mark = true;
            }
        }
        
        // now go back and fill in all the ignored spots
        for (int i = 0; i < numCards; ++i) {
            if (updatedDeck[i] == null) {
                // Fills each empty slot with the first unmarked card in the old deck order.
                foreach (var card in deck.cards) {
                    if (!card.mark) {
                        updatedDeck[i] = card;
                        card.mark = true;
                        break;
                    }
                }
            }
        }
        deck.cards = updatedDeck;
        
        if (SceneryChanger.Inst != null)
          SceneryChanger.Inst.ReapplyScene();
    }

    public CoroutineHandle DealWithNormalDeck(PlayfieldData playfieldData)
    {
        return Deal(myDeckOfCards, playfieldData);
    }
    
    public CoroutineHandle Deal(CachedCards deck, PlayfieldData playfieldData, bool logicOnly = false)
    {
        // logicOnly is passed on to DoDeal unchanged.
        return UpdateMgr.Inst.StartSequence(DoDeal(deck, playfieldData, logicOnly), SequenceType.Normal, true);
    }
}
