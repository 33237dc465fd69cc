/*
 * Runs the tiki black and tiki fire card effects, sells extra stock cards and chooses which cards
 * fill them, and steps from the level results back to the club, island or world map. Most
 * sequences are coroutines started through UpdateMgr. Many take a logicOnly flag that changes the
 * card lists in the same way but skips waits, animations and input changes. The methods share the
 * card lists, the checkInput and dealing flags, myfiveMoreDealt and buyMoreCardsData.
 * OnExitResults runs cutscenes, dialogs and iris transitions in a fixed order, then hands off to
 * ShowMapPostResults to pick the destination screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_1;

public partial class TriPeaks : Ixviro.V1_0.Dispatcher
{
    /// <summary>
    /// Removes tiki black cards from the waste pile and clears every playable spade or club that is
    /// not a crystal hazard. With logicOnly it makes the same list changes without waiting,
    /// animating or touching input and undo state.
    /// </summary>
    IEnumerator DoTikiBlackShow(bool logicOnly = false)
    {
        // While animating, input is blocked and a 2 second pause is taken before any card changes.
        if (!logicOnly)
        {
            checkInput = false;
            yield return WaitTimer.Wait(2.0f);
        }

        //remove tiki black cards from wastepile and play animation to remove them from playfield
        foreach (Card c in myWastePileCards)
        {
            if (c.cardType == Card.CardType.TikiBlack)
            {
                myWastePileCards.Remove(c);
                if (!logicOnly)
                {
                    c.PlayDropTopWasteAnim(null);
                }
            }
        }
        // The waste pile is re-sorted once after the removals, and the coroutine yields a frame
        // when animating so the drop animations can start.
        SortWastePile(logicOnly);
        if (!logicOnly)
        {
            yield return null;
        }

        // The targets are copied into a separate list first because clearing cards goes through
        // CheckCardClearable, which can change myPlayablePFCards while the cards are processed.
        List<Card> cardsToClear = new List<Card>();
        foreach (Card c in myPlayablePFCards)
        {
            if (c.suit == Card.Suit.Spade || c.suit == Card.Suit.Club)
            {
                if (c.cardType != Card.CardType.HazardCrystal)
                {
                    cardsToClear.Add(c);
                }
            }
        }

        // The snapshot is walked from last to first, with a re-sort after each card and a 0.3
        // second gap between cards when animated.
        for (int i = cardsToClear.Count - 1; i >= 0; i--)
        {
            Card c = cardsToClear[i];
            CheckCardClearable(c, true, logicOnly, true);
            SortWastePile(logicOnly);
            if (!logicOnly)
            {
                yield return WaitTimer.Wait(0.3f);
            }
        }

        // End-of-effect checks run only for a real, animated play, never for logicOnly or
        // simulating runs. Clearing myUndoInfos means no earlier move can be undone across this
        // effect.
        if (!logicOnly && !simulating)
        {
            myUndoInfos.Clear();
            TriPeaksWildUI.Inst.HideUndoUI();

            // A finished game ends immediately and hides the wild and end-game UI. Otherwise an
            // empty stock brings up the end-game button after a 0.5 second delay.
            if (IsGameOver(true))
            {
                showBuyWildCard = false;
                TriPeaksWildUI.Inst.Hide();
                TriPeaksHUD.Inst.HideEndGameButton();
                EndGame(null);
            }
            else if (myStockCards.Count == 0)
            {
                UpdateMgr.Inst.StartSequence(DoShowEndGameButton(0.5f));
            }

            checkInput = true;
        }

    }

    /// <summary>
    /// Works like DoTikiBlackShow, but it removes tiki fire cards from the waste pile with a vanish
    /// animation and then thaws every playable ice hazard card.
    /// </summary>
    IEnumerator DoTikiFireShow(bool logicOnly = false)
    {
        if (!logicOnly)
        {
            checkInput = false;
            yield return WaitTimer.Wait(2.0f);
        }

        foreach (Card c in myWastePileCards)
        {
            if (c.cardType == Card.CardType.TikiFire)
            {
                myWastePileCards.Remove(c);
                if (!logicOnly)
                {
                    c.PlayFireCardVanish();
                    c.PlayDropTopWasteAnim(null);
                }
            }
        }
        SortWastePile(logicOnly);
        if (!logicOnly)
        {
            yield return null;
        }

        // The ice cards are collected into a separate list before the hazard is removed, so the
        // playable list is not walked while it changes.
        List<Card> cardsToThaw = new List<Card>();
        foreach (Card c in myPlayablePFCards)
        {
            if (c.cardType == Card.CardType.HazardIce)
            {
                cardsToThaw.Add(c);
            }
        }

        // When animating, PlayIceVanish handles the thaw. With logicOnly, SetHazardCard(false,
        // HazardIce, ...) turns the hazard off directly. When animated, a 0.1 second gap separates
        // the cards.
        for (int i = cardsToThaw.Count - 1; i >= 0; i--)
        {
            if (!logicOnly)
            {
                cardsToThaw[i].PlayIceVanish();
            }
            else
            {
                cardsToThaw[i].SetHazardCard(false, Card.CardType.HazardIce, logicOnly, false);
            }

            SortWastePile(logicOnly);
            if (!logicOnly)
            {
                yield return WaitTimer.Wait(0.1f);
            }
        }

        if (!logicOnly && !simulating)
        {
            myUndoInfos.Clear();
            TriPeaksWildUI.Inst.HideUndoUI();

            if (IsGameOver(true))
            {
                showBuyWildCard = false;
                TriPeaksWildUI.Inst.Hide();
                TriPeaksHUD.Inst.HideEndGameButton();
                EndGame(null);
            }
            else if (myStockCards.Count == 0)
            {
                UpdateMgr.Inst.StartSequence(DoShowEndGameButton(0.5f));
            }

            checkInput = true;
        }
    }

    /// <summary>
    /// Charges the current price and starts dealing the extra stock cards. If UserCanWager rejects
    /// the cost, it returns without sound, analytics, counters or charge.
    /// </summary>
    public void BuyMoreStockCards(Ixviro.V1_0.Dispatcher sender)
    {
        long cost = GetCurrentBuyMoreStocksPrice();
        if (UserCanWager(cost, "more_cards") == false)
        {
            return;
        }

        Jukebox.Inst.PlaySFX("SFX_powerUpGeneral");

        fiveMoreCardsClicked++;
        TripeaksAnalyticsV2.SendCardsLeftEvent("more_cards", fiveMoreCardsClicked, myPFCards.Count);
        wildUndoFiveMoreUsedThisLevel = true;
        TriPeaksAnalyticsHelper.savedData.totalTimesMoreStockCardsUsed++;
        TripeaksAnalyticsV2.SendLevelEvent("more_cards", 0, -1);
        // With the cost perk active, the call with false gives the price without the perk, and the
        // coin change records the saving as discountCost - cost. For example, 1000 before the perk
        // and 750 charged records 250.
        BenefitEffect effect = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_MORE_CARDS_COST);
        if (effect != null)
        {
            long discountCost = GetCurrentBuyMoreStocksPrice(false);

            PlayerData.GetPlayerData().ChangeCoins(-cost, new PlayerData.TokenAdjustForLevelInfo("more_cards", -1, -1, string.Empty, effect.benefitId, (int)(discountCost - cost)), false);
            TripeaksAnalyticsV2.SendBenefitUIEventAnalytics(BenefitType.MULT_MORE_CARDS_COST, (int)discountCost);
        }
        else
        {
            PlayerData.GetPlayerData().ChangeCoins(-cost, new PlayerData.TokenAdjustForLevelInfo("more_cards", -1, -1, string.Empty, string.Empty, 0), false);
        }
        currentGameMoreStockUsedCount++;
        HudBottomController.Inst.endGameGrp.DisableClick();
        TriPeaksHUD.Inst.HideEndGameButton();
        // The card count is the global count plus the playfield's adjustment, for example 5 + 2 =
        // 7 cards. The handle is kept in buyMoreStockCardsCoro.
        buyMoreStockCardsCoro = UpdateMgr.Inst.StartSequence(null, DoBuyMoreStockCards(false, numMoreCardsCountGlobal + GetCurrentPlayfieldData().moreStockCardsCountAdjustment));
    }

    /// <summary>
    /// Deals numMoreStockCount cards onto the stock. Each card is either a tiki card rolled from
    /// the active balancing tier or a card taken from the waste pile or the unused deck. dealing
    /// stays true for the whole sequence.
    /// </summary>
    IEnumerator DoBuyMoreStockCards(bool logicOnly = false, int numMoreStockCount = 5)
    {
        dealing = true;

        if (!logicOnly)
        {
            checkInput = false;
            myUndoInfos.Clear();
            TriPeaksWildUI.Inst.HideUndoUI();
        }

        DynamicBalancing globalBalancing = TripeaksGlobals.Inst.globalDynamicBalancing;
        DynamicBalancingTier tierToUse = null;

        // The tier kept is the last one in list order whose fails is at most buyCount. For
        // example, with tiers at fails 0, 2 and 4 in that order and buyCount 3, the tier at 2 is
        // used. If no tier matches or the list is null, only normal cards are dealt.
        if (globalBalancing.buyMoreCardTiers != null)
        {
            foreach (DynamicBalancingTier tier in globalBalancing.buyMoreCardTiers)
            {
                if (buyMoreCardsData.buyCount >= tier.fails)
                {
                    tierToUse = tier;
                }
            }
        }

        for (int i = 0; i < numMoreStockCount; i++)
        {
            bool sendingTiki = false;

            if (tierToUse != null)
            {
                FastList<Card.CardType> types = new FastList<Card.CardType>(5);

                // A tiki type qualifies when its count is below the max and a roll of 0 to 99 is
                // at most the chance, or when its count is below the min regardless of max. A
                // chance of 10 passes on 11 of 100 rolls, and a chance of 0 still passes on a roll
                // of 0.
                if (((buyMoreCardsData.blackCount < tierToUse.tikiBlackMax) && (Random.Range(0, 100) <= tierToUse.tikiBlackChance)) || (buyMoreCardsData.blackCount < tierToUse.tikiBlackMin))
                {
                    types.Add(Card.CardType.TikiBlack);
                }

                if (((buyMoreCardsData.redCount < tierToUse.tikiRedMax) && (Random.Range(0, 100) <= tierToUse.tikiRedChance)) || (buyMoreCardsData.redCount < tierToUse.tikiRedMin))
                {
                    types.Add(Card.CardType.TikiRed);
                }

                if (((buyMoreCardsData.goldenCount < tierToUse.tikiGoldenMax) && (Random.Range(0, 100) <= tierToUse.tikiGoldenChance)) || (buyMoreCardsData.goldenCount < tierToUse.tikiGoldenMin))
                {
                    types.Add(Card.CardType.TikiGolden);
                }

                if (((buyMoreCardsData.blossomCount < tierToUse.tikiBlossomMax) && (Random.Range(0, 100) <= tierToUse.tikiBlossomChance)) || (buyMoreCardsData.blossomCount < tierToUse.tikiBlossomMin))
                {
                    types.Add(Card.CardType.TikiBlossom);
                }

                if (((buyMoreCardsData.volcanoCount < tierToUse.tikiVolcanoMax) && (Random.Range(0, 100) <= tierToUse.tikiVolcanoChance)) || (buyMoreCardsData.volcanoCount < tierToUse.tikiVolcanoMin))
                {
                    types.Add(Card.CardType.TikiVolcano);
                }

                if (types.Count > 0)
                {
                    // One qualifying type is picked uniformly. The card itself comes from the
                    // pooled tikiCards array at tikiIndex. Once that array runs out, no tiki is
                    // sent and the slot falls back to a normal card.
                    Card.CardType type = types[Random.Range(0, types.Count)];

                    if (buyMoreCardsData.tikiIndex < myDeckOfCards.tikiCards.Length)
                    {
                        DynaB.Log("buy more cards: " + type);

                        Card newStockCard = myDeckOfCards.tikiCards[buyMoreCardsData.tikiIndex];
                        newStockCard.transform.localScale = Vector3.one;
                        newStockCard.SetTikiCard(true, type, false);
                        //added for tiki card
                        sendingTiki = true;

                        if (type == Card.CardType.TikiBlack)
                        {
                            buyMoreCardsData.blackCount++;
                        }
                        if (type == Card.CardType.TikiRed)
                        {
                            buyMoreCardsData.redCount++;
                        }
                        if (type == Card.CardType.TikiBlossom)
                        {
                            buyMoreCardsData.blossomCount++;
                        }
                        if (type == Card.CardType.TikiGolden)
                        {
                            buyMoreCardsData.goldenCount++;
                        }
                        if (type == Card.CardType.TikiVolcano)
                        {
                            buyMoreCardsData.volcanoCount++;
                        }

                        if (!logicOnly)
                        {
                            ShowForNewStockCard(newStockCard);
                        }

                        buyMoreCardsData.tikiIndex++;
                    }
                }
            }

            // This fallback also covers a tier where no type qualified, and the case with no tier
            // at all.
            if (!sendingTiki)
            {
                AddOneStockFromWaste(logicOnly);
            }

            if (!logicOnly)
            {
                yield return WaitTimer.Wait(0.1f);
            }
        }

        // Only animated runs reset the per-purchase tiki counts and advance buyCount. Because the
        // increment comes after Reset, this purchase still counts toward choosing a tier next
        // time, while logicOnly runs never do.
        if (!logicOnly)
        {
            checkInput = true;

            buyMoreCardsData.Reset();
            buyMoreCardsData.buyCount++;
        }

        dealing = false;

    }

    /// <summary>
    /// Finds the first deck card that is not on the playfield, stock or waste pile, is a normal
    /// card, is not the hold card, and has a face value not yet used by myfiveMoreDealt, then adds
    /// it to the stock. It returns false when no card qualifies.
    /// </summary>
    bool AddOneStockFromUnusedDeckCard(bool logicOnly)
    {
        Card newStockCard = null;

        for (int j = 0; j < myDeckOfCards.cards.Length; j++)
        {
            newStockCard = myDeckOfCards.cards[j];

            // The hold-card test reduces to the card not being myHoldCard, which is also true when
            // myHoldCard is null.
            if (newStockCard != null &&
                !myPFCards.Contains(newStockCard) &&
                !myStockCards.Contains(newStockCard) &&
                !myWastePileCards.Contains(newStockCard) &&
                !myfiveMoreDealt.Contains(newStockCard.faceValue) && (newStockCard.cardType == Card.CardType.Norm) &&
                 ((myHoldCard != null && myHoldCard != newStockCard) || (myHoldCard == null)))
            {
                break;
            }
            else if (j == myDeckOfCards.cards.Length - 1)
            {
                TPL.Warn("Ran out of valid plus five cards to use!");
                return false;
            }
        }

        if (newStockCard != null)
        {
            // The face value is recorded so later extra cards avoid repeating it until
            // AddOneStockFromWaste clears the list.
            myfiveMoreDealt.Add(newStockCard.faceValue);

            if (!logicOnly)
            {
                // In animated mode the card's root is re-parented under cardsRoot with unit scale
                // and no rotation before it is placed on the stock.
                Transform cardRoot = newStockCard.root;
                cardRoot.parent = cardsRoot;
                cardRoot.localScale = Vector3.one;
                cardRoot.localRotation = Quaternion.identity;

                ShowForNewStockCard(newStockCard);
            }

            // Any bonus state is removed so the card enters the stock as a plain card.
            if (newStockCard.IsBonusCard())
            {
                newStockCard.SetBonusCard(false, logicOnly);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Moves one waste pile card to the stock, preferring a normal card whose face value is not in
    /// myfiveMoreDealt. With fewer than 3 waste cards it draws from the unused deck instead.
    /// </summary>
    void AddOneStockFromWaste(bool logicOnly)
    {
        if (myWastePileCards.Count < 3)
        {
            AddOneStockFromUnusedDeckCard(logicOnly);
            return;
        }

        // The integer Range excludes the max, so the start index runs from 1 to Count-1 and index
        // 0 is never taken. With 5 waste cards the start is 1 to 4.
        int j = UnityEngine.Random.Range(1, myWastePileCards.Count);
        bool skiped = false;
        int stopJ = j;

        // After skiped is reset at the bottom, the condition stays true, so the loop ends only
        // through a break. It scans forward and wraps to 1, passing over cards that are not normal
        // or whose face value is already used.
        while ((myWastePileCards[j].cardType == Card.CardType.Norm) || !skiped)
        {
            for (int k = 0; k < myfiveMoreDealt.Count; k++)
            {
                if ((myWastePileCards[j].faceValue == myfiveMoreDealt[k]) && (myWastePileCards[j].cardType == Card.CardType.Norm))
                {
                    skiped = true;
                    break;
                }
            }
            if (skiped || myWastePileCards[j].cardType != Card.CardType.Norm)
            {
                if (j < myWastePileCards.Count - 1)
                {
                    j++;
                }
                else
                {
                    j = 1;
                }

                // A full lap back to the start index means no fresh card was found. If every face
                // value has been used and the card here is normal, the list is cleared and this
                // card is taken. Otherwise the unused deck is tried, and if that fails too, the
                // card at j is taken anyway.
                if (j == stopJ)
                {
                    if ((myfiveMoreDealt.Count >= numFaceValues) && (myWastePileCards[j].cardType == Card.CardType.Norm))
                    {
                        myfiveMoreDealt.Clear();
                    }
                    else if (AddOneStockFromUnusedDeckCard(logicOnly))
                    {
                        return;
                    }
                    break;
                }
            }
            else
            {
                break;
            }
            skiped = false;
        }
        if (!logicOnly)
        {
            ShowForNewStockCard(myWastePileCards[j]);
        }
        // The chosen card's face value is recorded and the card leaves the waste pile.
        // ShowForNewStockCard has already inserted it into myStockCards when animating.
        var stockCard = myWastePileCards[j];
        myfiveMoreDealt.Add(stockCard.faceValue);
        myWastePileCards.RemoveAt(j);

        if (stockCard.IsBonusCard())
        {
            stockCard.SetBonusCard(false, logicOnly);
        }
    }

    /// <summary>
    /// Places a card at the front of the stock and plays its intro. Index 0 of myStockCards is
    /// always the most recently added card.
    /// </summary>
    void ShowForNewStockCard(Card newStockCard)
    {
        if (myStockCards.Count == 0)
        {
            newStockCard.transform.localPosition = myPlayField.stockPilePosition;
        }
        else
        {
            float x, y, z;

            // Each new card is offset left from the current front card by stockStaggerX at the
            // current stock count, and its z is 0.025 greater. With 3 cards in stock,
            // stockStaggerX[3] is used, so the array must hold more entries than the largest stock
            // size.
            x = myStockCards[0].transform.localPosition.x - myPlayField.stockStaggerX[myStockCards.Count];
            y = myPlayField.stockPilePosition.y;
            z = myStockCards[0].transform.localPosition.z + 0.025f;

            newStockCard.transform.localPosition = new Vector3(x, y, z);
        }

        newStockCard.SetVisible(true);
        newStockCard.ColorTimeOfDay();
        myStockCards.Insert(0, newStockCard);

        // When the PeekABoo power-up is active, new stock cards enter face up instead of face
        // down.
        if (!IsPowerUpActive(PowerUp.PowerUpType.PeekABoo))
        {
            newStockCard.PlayFaceDownIntro();
        }
        else
        {
            newStockCard.PlayFaceUpIntro();
        }
    }

    /// <summary>
    /// Undo clicks stay disabled until the button sequence finishes. The button is shown only when
    /// not redealing and the stock is empty, and undo is re-enabled in every case.
    /// </summary>
    IEnumerator DoShowEndGameButton(float delay)
    {
        HudBottomController.Inst.undoGrp.DisableClick();
        if (!redealing && (myStockCards.Count == 0))
        {
            BenefitEffect benEffect = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_MORE_CARDS_COST);
            long moreStockCost = GetCurrentBuyMoreStocksPrice();
            if (benEffect != null)
            {
                long beforePerkPrice = GetCurrentBuyMoreStocksPrice(false);
                HudBottomController.Inst.moreCardsGrp.moreCardsCostUI.SetupPrice(SmartMoney.AbbreviatePrice(beforePerkPrice));
                // percVal is the price multiplier, so 0.75 shows as "25% off" next to the pre-perk
                // price.
                float percentage = 1 - benEffect.percVal;
                string effect = string.Format("{0}% off", Mathf.RoundToInt(percentage * 100));
                HudBottomController.Inst.moreCardsGrp.moreCardsCostUI.SetupPerkPrice(SmartMoney.AbbreviatePrice(moreStockCost), effect);
            }
            else
            {
                HudBottomController.Inst.moreCardsGrp.moreCardsCostUI.SetupPrice(SmartMoney.AbbreviatePrice(moreStockCost));
            }

            // The label shows the same count BuyMoreStockCards deals, for example "+7" for 5 plus
            // an adjustment of 2.
            HudBottomController.Inst.moreCardsGrp.moreStockNumCardsText.text = "+" + (numMoreCardsCountGlobal + GetCurrentPlayfieldData().moreStockCardsCountAdjustment);
            TriPeaksPoiAnimController.Inst.playPoiRun();
            yield return TriPeaksHUD.Inst.ShowEndGameButton();
            yield return WaitTimer.Wait(delay);
        }
        HudBottomController.Inst.undoGrp.EnableClick();
    }

    public void OnRetryButtonClicked(Ixviro.V1_0.Dispatcher sender = null)
    {
        // OnExitResults runs as a real-time sequence on this object.
        UpdateMgr.Inst.StartSequence(gameObject, OnExitResults(true), SequenceType.RealTime);
    }

    public void onResultsExitToMap(bool forNextTribute = false)
    {
        UpdateMgr.Inst.StartSequence(gameObject, OnExitResults(false, forNextTribute), SequenceType.RealTime);
    }

    /// <summary>
    /// Shows the level finish result.
    /// </summary>
    /// <returns>The results.</returns>
    /// <param name="show">If set to <c>true</c> show.</param>
    IEnumerator DoShowResults(bool show)
    {
        // Asking for the state already held does nothing. Only the show path has any effect.
        if (showResults == show)
        {
            yield break;
        }

        if (show)
        {
            showResults = true;
            bool failed = false;
            // The load callback flags failure when no instance comes back, so the wait below ends
            // either when TriPeaksResults.Inst appears or when loading fails.
            TriPeaksResults.LoadAndCall(delegate (TriPeaksResults inst)
            {
                if (inst)
                {
                    inst.Show();
                }
                else
                {
                    failed = true;
                }
            });

            while (TriPeaksResults.Inst == null && !failed)
            {
                yield return null;
            }
            
            if (TriPeaksResults.Inst)
            {
                // notify the final calculated value of different bonuses
                TriPeaksResults.Inst.NotifyResultsValue(completionBonus, stockBonus, streakBonus, timeBonus, streakStar, completionBonusBenefit, streakBonusBenefit);
            }
            else
            {
                show = false;
            }

            // The tiki character moves to the cheer or loss pose depending on showTikiCheer.
            if (showTikiCheer)
            {
                MoveTikiGuyResults(null);
            }
            else
            {
                MoveTikiGuyResultsLoss(null);
            }
        }
    }

    /// <summary>
    /// Hides the results, plays any pending cutscene, then shows the rate dialog, upsell trigger,
    /// progress UI, VIP level-up and interstitial, each waiting in turn. It then runs the iris-out
    /// and iris-in transition and shows the map or club.
    /// </summary>
    public IEnumerator OnExitResults(bool forRetry = false, bool findTribute = false)
    {
        showResults = false;
        if (TriPeaksResults.Inst)
        {
            TriPeaksResults.Inst.Hide();
        }

        yield return WaitTimer.Wait(0.25f);
        MoveTikiGuyBackResults(null);

        // At most one cutscene runs per exit. The end cutscene flag is checked first, and only the
        // branch taken clears its flag.
        if (doEndCutScene)
        {
            doEndCutScene = false;

            // A null handle means no cutscene started.
            CoroutineHandle endingCutsceneCoro = null;
            endingCutsceneCoro = UpdateMgr.Inst.StartSequence(gameObject, DoPlayEndingCutScene(endCutSceneIndex));

            if (endingCutsceneCoro != null)
            {
                TriPeaksCutSceneLoader.ToggleCutSceneObjects(false);

                yield return endingCutsceneCoro;

                cutSceneLoader.CleanUpCutscene();
            }
            else
            {
                // if no cutscene, need to enable the cutscene objects in order to fix the wipe when no cutscene
                TriPeaksCutSceneLoader.ToggleCutSceneObjects(true);
            }
        }
        else if (doMoreLevelCutScene)
        {
            doMoreLevelCutScene = false;

            CoroutineHandle moreLevelCutsceneCoro = null;
            moreLevelCutsceneCoro = UpdateMgr.Inst.StartSequence(gameObject, DoPlayMoreLevelCutScene());

            if (moreLevelCutsceneCoro != null)
            {
                TriPeaksCutSceneLoader.ToggleCutSceneObjects(false);

                yield return moreLevelCutsceneCoro;

                cutSceneLoader.CleanUpCutscene();
            }
            else
            {
                // if no cutscene, need to enable the cutscene objects in order to fix the wipe when no cutscene
                TriPeaksCutSceneLoader.ToggleCutSceneObjects(true);
            }
        }
        // Next is ignored on retry, and the flag is cleared so a later exit does not inherit it.
        bool forNext = nextButtonClicked && !forRetry;
        nextButtonClicked = false;


        // try to show the rate us dialog
        int currentLevelId = forNext ? GetCurrentLevelId() - 1 : GetCurrentLevelId();
        // When going to the next level, the id one below the current level is passed to the rate
        // dialog.
        if (wonLastGame && rateTripeaks != null)
        {
            CoroutineHandle rateAppHandle = rateTripeaks.RateApp(currentLevelId);
            // if rate us dialog is showing, will wait user to close it
            if (rateAppHandle != null)
            {
                yield return rateAppHandle;
            }
        }

        // After that, try to show the upsell dialog
        yield return DIPSCfg.Inst.Trigger(wonLastGame ? DIPSTriggerType.ON_LEVEL_COMPLETE : DIPSTriggerType.ON_LEVEL_LOST);

        if (DCProgressUIManager.Inst.TryShow(false, "results"))
        {
            // Waits while the progress UI is still loading or its controller is displaying.
            while (DCProgressUIManager.Inst.isLoadingInst || (DCProgressUIController.Inst != null && DCProgressUIController.Inst.isDisplaying))
            {
                yield return null;
            }
        }

        if (VIPManager.IsVIPAvailable())
        {
            VIPProgressionController controller = VIPProgressionController.Inst != null ? VIPProgressionController.Inst : null;

            if (controller != null && controller.canPlayLevelUpSequence && controller.levelUpInGame)
            {
                int fromLevel = controller.fromLevel;
                int toLevel = controller.toLevel;

                // The level-up sequence runs only with positive from and to levels. Its flags are
                // cleared afterwards so it does not replay.
                if (fromLevel > 0 && toLevel > 0)
                {
                    yield return controller.ProcessLevelUpSequence(fromLevel, toLevel);

                    controller.canPlayLevelUpSequence = false;
                    controller.levelUpInGame = false;
                }
            }
        }

        if (SSInterstitialMgr.Inst != null)
        {
            // error handling in SSInterstitialMgr.TriggerInterstitialIfAvailable
            yield return SSInterstitialMgr.Inst.TriggerInterstitialIfAvailable(forRetry ? "RetryClick" : "GameEnd");
        }

        Iris irisOut = Instantiate(irisPrefab);
        irisOut.type = IrisType.TransitionOut;
        irisOut.destroyOnComplete = false;

        // The cleanup delegate destroys the iris-out object if the sequence is torn down mid-wait.
        // On the normal path it is unregistered and called once the iris reports done.
        Delegates.Action destroyIrisOut = delegate
        {
            if (irisOut)
            {
                Destroy(irisOut.gameObject);
            }
        };
        CoroutineHelper.RegisterCleanup(destroyIrisOut);

        irisOut.destroyOnComplete = true;
        while (!irisOut.done)
        {
            yield return null;
        }


        CoroutineHelper.UnregisterCleanup(destroyIrisOut);
        destroyIrisOut();

        // The iris-in is created in a waiting state and released at once, before the map is shown.
        Iris irisIn = Instantiate(irisPrefab);
        irisIn.type = IrisType.TransitionIn;
        irisIn.wait = true;

        Delegates.Action startIrisIn = () =>
        {
            if (irisIn)
            {
                irisIn.wait = false;
            }
        };
        CoroutineHelper.RegisterCleanup(startIrisIn);

        CoroutineHelper.UnregisterCleanup(startIrisIn);
        startIrisIn();

        yield return ShowMapPostResults(forRetry, forNext, findTribute);

        // The leaderboard HUD is shown only after the destination screen's sequence returns.
        LeaderboardHudUINew.LoadAndCall(delegate(LeaderboardHudUINew inst) {
            inst.Show();
        }, false, false);
    }

    /// <summary>
    /// Non-map tracks use level id -1. A retry or next with a saved club context shows the club
    /// instead of the island or world map. Otherwise the current island controller decides between
    /// the island and world paths.
    /// </summary>
    IEnumerator ShowMapPostResults(bool retry, bool next, bool findTribute)
    {
        bool isMapTrack = PlayfieldDataDB.IsMapTrack(trackId);
        int levelId = GetCurrentLevelId();
        if (!isMapTrack)
        {
            levelId = -1;
        }
        bool showClub = false;
        if (retry || next)
        {
            if (ClubMainScreenController.HasPreContext)
            {
                ClubMainScreenController.ShowCfg cfg = new ClubMainScreenController.ShowCfg();
                cfg.needLoadingClouds = false;
                cfg.updateFromContext = false;
                ClubMainScreenController.LoadAndCall(delegate (ClubMainScreenController inst)
                {
                    inst.Show(cfg);
                });

                // HACK: we must be showing the club as unity navigation does not go into the club SetCurrent()
                showClub = true;
            }
        }
        if (!showClub)
        {
            if (IslandController.CurrentController != null)
            {
                yield return ShowIslandPostResults(retry, next, findTribute, levelId);
            }
            else
            {
                yield return ShowWorldPostResults(retry, next);
            }
        }
        yield return null;
    }

    /// <summary>
    /// For map tracks, the island comes from the current level number. For other tracks, the last
    /// loaded world map track is used, and the code waits for TikiBoardController with a download
    /// indicator, taking the island from its current panel or else the latest island on that track.
    /// </summary>
    IEnumerator ShowWorldPostResults(bool retry, bool next)
    {
        WorldMapController.ShowConfig showCfg = new WorldMapController.ShowConfig();
        showCfg.needCloudLoadingAnimation = false;
        if (PlayfieldDataDB.IsMapTrack(trackId))
        {
            showCfg.islandID = IslandManager.Inst.GetIslandInfoThroughLevelNum(trackId, GetCurrentLevelId()).islandID;
            showCfg.trackID = trackId;
        }
        else
        {
            showCfg.trackID = WorldMapSwitch.Inst.GetLastLoadedWorldMapTrackId();
            DownloadProgressTracker.Show();
            while (!TikiBoardController.Inst)
            {
                yield return null;
            }
            DownloadProgressTracker.Hide();
            WorldMapIslandPanel curTikiIslandPanel = TikiBoardController.Inst.curIslandPanel;
            if (curTikiIslandPanel != null)
            {
                showCfg.islandID = curTikiIslandPanel.islandID;
            }
            else
            {
                showCfg.islandID = IslandManager.Inst.GetLatestIslandInfo(showCfg.trackID).islandID;
            }
        }
        WorldMapController.WorldType worldType = WorldMapController.TrackIDToWorldType(showCfg.trackID);

        yield return CoroutineHelper.StartCoroutine(DoInstantiateWorldMapIfNeeded(worldType));
        WorldMapController worldMapController = WorldMapSwitch.Inst.GetWorldMapController(worldType);
        if (worldMapController)
        {
            yield return worldMapController.Show(showCfg);
        }

        if (retry || next)
        {
            bool loading = true;
            // loading clears even when the instance is null, so the wait cannot hang on a failed
            // load.
            TriPeaksPreGame.LoadAndCall(delegate (TriPeaksPreGame inst)
            {
                loading = false;

                if (inst)
                {
                    inst.UpdatePreGameScreen();
                    inst.Show();
                }
            });

            while (loading)
            {
                yield return null;
            }
        }
        else if(!PlayfieldDataDB.IsMapTrack(trackId))
        {
            ShowBonusTrack();
        }
    }

    /// <summary>
    /// Stays on the current island when the level is -1 or belongs to it. Otherwise it leaves for
    /// the world map and enters the level on its island.
    /// </summary>
    IEnumerator ShowIslandPostResults(bool retry, bool next, bool findTribute, int levelId)
    {
        if (levelId == -1 || IslandController.CurrentController.IslandInfo.IsLevelInIsland(levelId))
        {
            // same island
            IslandController.ShowConfig islandShowCfg = new IslandController.ShowConfig();
            islandShowCfg.levelNum = levelId;
            islandShowCfg.needToShowBackButton = !retry && !next;
            // A level whose unlock animation has not played is excluded from the refresh.
            if (levelId != -1 && !IslandController.CurrentController.IslandInfo.IsLevelUnlockAnimationPlayed(levelId))
            {
                islandShowCfg.notRefreshLevelNums = new int[] { levelId };
            }
            // Retry or next enters the level directly. For a level id of -1, the pregame screen is
            // loaded and the sequence waits for its callback.
            if (retry || next)
            {
                islandShowCfg.enterLevel = true;
                yield return ContextSwitch.PresentBaseUI<IslandController>(uiShowCfg: islandShowCfg);
                yield return 0.3f;
                if (levelId == -1)
                {
                    bool loading = true;
                    TriPeaksPreGame.LoadAndCall(delegate (TriPeaksPreGame inst)
                    {
                        loading = false;

                        if (inst)
                        {
                            inst.UpdatePreGameScreen();
                            inst.Show();
                        }
                    });
                    while (loading)
                    {
                        yield return null;
                    }
                }
            }
            else if (!findTribute)
            {
                // A plain exit presents the island without waiting. With findTribute set, nothing
                // is presented here.
                ContextSwitch.PresentBaseUI<IslandController>(uiShowCfg: islandShowCfg);
            }
        }
        else
        {
            // other islands
            IslandManager.IslandInfo nextIslandInfo = IslandManager.Inst.GetIslandInfoThroughLevelNum(trackId, levelId);
            WorldMapController.ShowConfig showCfg = new WorldMapController.ShowConfig();
            showCfg.trackID = trackId;
            showCfg.needCloudLoadingAnimation = false;
            showCfg.updateTikiBoardPos = false;
            // A newly unlocked island that has not shown its unlock animation becomes the target
            // and is excluded from refresh. Otherwise the map opens on the current island.
            if (!nextIslandInfo.IsUnlockedAnimationShowed)
            {
                showCfg.notRefreshIslandIDs = new int[] { nextIslandInfo.islandID };
                showCfg.islandID = nextIslandInfo.islandID;
            }
            else
            {
                showCfg.islandID = IslandController.CurrentController.IslandInfo.islandID;
            }
            IslandController.CurrentController.ExitToWorldMap();
            WorldMapController.WorldType worldType = WorldMapController.TrackIDToWorldType(showCfg.trackID);
            yield return CoroutineHelper.StartCoroutine(DoInstantiateWorldMapIfNeeded(worldType));
            WorldMapController worldMapController = WorldMapSwitch.Inst.GetWorldMapController(worldType);
            if (worldMapController)
            {
                yield return worldMapController.ShowAndEnterLevel(showCfg, levelId);
            }

            // wait for the tikis to jump to the island and play the animation
            yield return 2.3f;
        }
    }

    /// <summary>
    /// Waits until the world map controller for this type exists, or until the failure callback
    /// fires.
    /// </summary>
    static IEnumerator DoInstantiateWorldMapIfNeeded(WorldMapController.WorldType worldType)
    {
        bool failed = false;
        WorldMapSwitch.Inst.InstantiateWorldMapIfNeeded(worldType, delegate ()
        {
            failed = true;
        });

        while (WorldMapSwitch.Inst.GetWorldMapController(worldType) == null && !failed)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Refreshes the briefcase nodes and moves the briefcase event to "show". Only the expert track
    /// also enables its scroll view.
    /// </summary>
    public void ShowBonusTrack()
    {
        NewUICompatibilityHelper.Inst.UpdateBriefcaseNodes();
        if (currentBriefcaseEventStates)
        {
            currentBriefcaseEventStates.ChangeStateTo("show");
        }

        if (trackId == PlayfieldDataDB.EXPERT_TRACK_ID)
        {
            bonusScrollviewEvents.DoJunction("EnableScrollview");
        }
    }

    /// <summary>
    /// Shows an alert and yields each frame until OK is pressed.
    /// </summary>
    public static IEnumerator ShowNoIAP()
    {
        bool done = false;
        string message = "Purchasing is currently not available. Please check your internet connection and verify that you are signed into your Google account.";
        GenericDialog.Inst.Alert("Purchasing Not Available", message, "OK", delegate ()
        {
            done = true;
        });

        while (!done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Same wait-for-OK pattern as ShowNoIAP, with the not-enough-coins message.
    /// </summary>
    public static IEnumerator ShowNotEnoughToken()
    {
        bool done = false;
        GenericDialog.Inst.Alert("Purchasing Not Avaiable", "You don't have enough coins, and Purchasing is currently not available. Please reduce the betted coins or try again later.", "OK", () =>
        {
            done = true;
        });

        while (!done)
        {
            yield return null;
        }
    }

    public void StartBuyWild()
    {
        UpdateMgr.Inst.StartSequence(DoBuyWild());
    }

    /// <summary>
    /// buyWildInProgress drops repeated requests while a purchase runs. Timers are stopped for the
    /// whole purchase and restarted whether or not it succeeds.
    /// </summary>
    IEnumerator DoBuyWild()
    {
        if (buyWildInProgress)
        {
            yield break;
        }
        buyWildInProgress = true;

        StopTimers();

        bool purchaseSuccess = false;
        // A wild card already in inventory is used first. Only without one does the upsell dialog
        // run, and its Result object carries back whether the purchase succeeded.
        if (StoreInventory.Inst.wildCount.Data > 0)
        {
            // purchase by card
            StoreInventory.Inst.ApplyWildDelta(-1, AnalyticsConstants.Inventory.SOURCE_INGAME_USE);
            purchaseSuccess = true;
        }
        else
        {
            // purchase by dialog
            TriPeaksUpsellWildDialog.Result result = new TriPeaksUpsellWildDialog.Result();
            yield return UpdateMgr.Inst.StartSequence(TriPeaksUpsellWildDialog.Inst.BuyWild(result));
            purchaseSuccess = result.success;
        }
        if (purchaseSuccess)
        {
            // The next wild card is flipped only after any VIP purchase UI has closed.
            while (VIPPurchaseUIController.Inst)
            {
                yield return null;
            }

            FlipNextWildCard(false);
        }

        StartTimers();

        buyWildInProgress = false;

        yield return null;
    }

    public void StartBuyVolcano()
    {
        // Runs DoBuyVolcano as an UpdateMgr sequence.
        UpdateMgr.Inst.StartSequence(DoBuyVolcano());
    }
}
