/*
 * Decides whether a playfield card can be cleared onto the waste pile, carries out the clear with
 * its streak, scoring, undo and hazard effects, and pays out tokens. CheckCardClearable is the
 * hub. With doClear false it is the test that AnyMovesLeft and NotifyMissedCards run over the
 * playable cards. With doClear true it updates streaks, awards tokens through WinTokens (or
 * WinTokensLogicOnly when simulating) and moves cards through ClearCardFromPF, which uncovers
 * cards via FlipOpenCoveredCards and FlipOpenHazardCard. Hazard clears put their payout in a
 * callback that runs after the waste pile drop sequence, or at once for power-up clears. The
 * logicOnly flag applies the same rules without animation, sound or UI. BoosterCheck applies a
 * chosen power-up to hazards already on the board and to the stock or playfield cards.
 */
using UnityEngine;
using Ixviro.V1_0;
using Delegates;

public partial class TriPeaks : Dispatcher
{
    /// <summary>
    /// Returns true as soon as one playable card passes the clear test with doClear false, so
    /// nothing is changed. An empty playable list gives false. logicOnly is passed through so the
    /// multi-lock check runs in its simulation form.
    /// </summary>
    private bool AnyMovesLeft(bool logicOnly = false)
    {
        foreach (Card curCard in myPlayablePFCards)
        {
            if (CheckCardClearable(curCard, false, logicOnly))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Plays the invalid-move animation on every playable card that could have been cleared onto
    /// the current waste top. It uses the same non-clearing test as AnyMovesLeft.
    /// </summary>
    private void NotifyMissedCards()
    {
        foreach (Card curCard in myPlayablePFCards)
        {
            if (CheckCardClearable(curCard, false))
            {
                curCard.PlayInvalid();
            }
        }
    }

    /// <summary>
    /// Pays a percentage of entryCostForCoinCalc and carries the fractional remainder into the next
    /// payout through leftoverFractionalTokens. Example: entry cost 250 at 3% gives 7.5, so 7 is
    /// paid and 0.5 is carried; the next 3% gives 7.5 + 0.5 = 8.0, so 8 is paid and 0 is carried.
    /// </summary>
    public long WinTokens(float percentOfBet, Vector3 position, string text = null)
    {
        float exactWon = entryCostForCoinCalc * percentOfBet / 100.0f + leftoverFractionalTokens;
        // Any positive amount under one token is rounded up to 1 so a small win still pays
        // something. The carried value then goes negative: cost 10 at 5% gives 0.5, pays 1 and
        // carries -0.5, so an identical next call gives 0.0 and pays nothing.
        long won = exactWon > 0.0f && exactWon < 1.0f ? 1 : (long)exactWon;
        leftoverFractionalTokens = exactWon - won;
        return WinTokensInt(won, position, text, percentOfBet);
    }

    /// <summary>
    /// Pays an exact token count, with coin particles, rising text and the player's coin change.
    /// When no percentage is given, one is derived for the effects only. Example: 50 tokens with an
    /// entry cost of 200 gives 25%. With an entry cost of 0 the percentage falls back to 1. A zero
    /// or negative count shows nothing and changes no coins, but it is still returned.
    /// </summary>
    public long WinTokensInt(long tokensWon, Vector3 position, string text = null, float percentOfBet = -1, bool flush = false)
    {
        if (percentOfBet < 0f)
        {
            if (entryCostForCoinCalc > 0)
            {
                percentOfBet = (tokensWon * 1.0f / entryCostForCoinCalc) * 100f;
            }
            else
            {
                percentOfBet = 1f;
            }
        }

        if (tokensWon > 0)
        {
            // The percentage picks the particle effect and the count is narrowed to int. Scale
            // follows the z scale of uiRoot.
            TripeaksGlobals.Inst.tokenFXTable.InstantiateParticleSystem(percentOfBet, (int)tokensWon, position, uiRoot.localScale.z);
            RisingText(tokensWon, position, text, percentOfBet);
            PlayerData.GetPlayerData().NO_ANALYTIC_ChangeCoins(tokensWon, flush, true, true);
        }

        return tokensWon;
    }

    /// <summary>
    /// Same payout as WinTokensInt, except the effect percentage is fixed at 100 and the particles
    /// can be parented under the given transform. The rising text uses 1%, which keeps its duration
    /// near the short end.
    /// </summary>
    public long WinTokensIntHierarchy(long tokensWon, Vector3 position, string text = null, bool flush = false, Transform parent = null)
    {
        if (tokensWon > 0)
        {
            TripeaksGlobals.Inst.tokenFXTable.InstantiateParticleSystem(100, (int)tokensWon, position, uiRoot.localScale.z, -1, parent);
            RisingText(tokensWon, position, text, 1.0f);
            PlayerData.GetPlayerData().NO_ANALYTIC_ChangeCoins(tokensWon, flush, true, true);
        }

        return tokensWon;
    }

    /// <summary>
    /// Shows a floating text label only when text is non-empty. The text is used as a format string
    /// with tokensWon as argument {0}. The label is parented under cardsRoot so it moves with the
    /// cards.
    /// </summary>
    public void RisingText(long tokensWon, Vector3 position, string text = null, float percentOfBet = -1f)
    {
        if (!string.IsNullOrEmpty(text))
        {
            RisingTextFX killFX = SceneHelper.Duplicate(TripeaksGlobals.Inst.risingTextPrefab);
            string format = string.Format(text, tokensWon);
            // The duration is percentOfBet rescaled between 1.5 and 2.5, so bigger wins float
            // longer.
            killFX.duration = MathUtil.RescaleClamped(percentOfBet, 0f, 100f, 1.5f, 2.5f);
            // A pending override replaces the duration once. Distance is scaled by the same ratio
            // to keep the speed, so a 2-second label overridden to 1 second travels half as far.
            // The override is then reset to -1 so later labels use the normal duration.
            if (textDurationOverride > 0.0f)
            {
                killFX.distance *= textDurationOverride / killFX.duration;
                killFX.duration = textDurationOverride;
                textDurationOverride = -1.0f;
            }
            // Every label travels half of the distance set so far, whether or not an override was
            // applied.
            killFX.distance *= 0.5f;
            killFX.textField.text = format;
            // The local scale is saved before reparenting and restored afterwards, so the label
            // keeps its prefab scale under cardsRoot. The world position is set first, and it is
            // the position that the parent change keeps.
            Vector3 localScale = killFX.root.localScale;
            killFX.root.position = position;
            killFX.root.parent = cardsRoot;
            killFX.root.localScale = localScale;

            // clamp to +/- 2 in local x again due to occasional precision issues with parenting to cardsRoot
            var localPosition = killFX.root.localPosition;
            if (localPosition.x < -2f || localPosition.x > 2f)
            {
                localPosition.x = MathUtil.Clamp(localPosition.x, -2.0f, 2.0f);
                killFX.root.localPosition = localPosition;
            }
        }
    }

    /// <summary>
    /// Simulation version of WinTokens. It shares leftoverFractionalTokens but truncates without
    /// the minimum of one token, and it adds to simCoins instead of the player's coins. Example:
    /// 0.6 pays 0 and carries 0.6.
    /// </summary>
    private long WinTokensLogicOnly(float percentOfBet)
    {
        float exactWon = entryCostForCoinCalc * percentOfBet / 100.0f + leftoverFractionalTokens;
        long won = (long)exactWon;
        leftoverFractionalTokens = exactWon - won;

        simCoins += won;

        return won;
    }

    /// <summary>
    /// Two face values fit when they are one apart, or twelve apart for the wrap between the ends
    /// of the range. A face value of 0 on either side fits anything. Example: 5 and 6 fit, 1 and 13
    /// fit through the wrap, 5 and 7 do not.
    /// </summary>
    private bool CardValuesCompatible(int wasteFaceValue, int cardFaceValue)
    {
        int cardDiff = wasteFaceValue - cardFaceValue;
        return cardDiff == 1 || cardDiff == -1 ||
            cardDiff == 12 || cardDiff == -12 ||    // Ace|2 cards circular wrap
            wasteFaceValue == 0 || cardFaceValue == 0;
    }

    /// <summary>
    /// Tests whether the card can go onto the top waste card and, when doClear is true, performs
    /// the clear. It returns true when the card passes the test. In clearing mode it can still
    /// return false for shark pairs without a partner and for multi-lock cards. The waste pile must
    /// hold at least one card, because index 0 is read as the top. powerUpClear lets any card pass.
    /// </summary>
    private bool CheckCardClearable(Card card, bool doClear = true, bool logicOnly = false, bool powerUpClear = false)
    {
        Card topWastePileCard = myWastePileCards[0];
        // The lock indexes this clear would open are collected first, because a non-empty list is
        // one of the ways to pass. The same list is used again later in the multi-lock callback. A
        // wild or golden tiki top is passed in so it can open locks.
        FastList<int> multiLockList = GetUnlockableMultiLockSingleIndexes(card,
            topWastePileCard.cardType == Card.CardType.Wild || topWastePileCard.cardType == Card.CardType.TikiGolden,
            logicOnly,
            powerUpClear);

        // Only these three hazard types join normal cards in the plain face-value rule. The other
        // hazards need their own special conditions below.
        bool hazardCanBeCleared = (card.cardType == Card.CardType.HazardDynamite || card.cardType == Card.CardType.HazardTrap || card.cardType == Card.CardType.HazardBigWave);

        bool valuesCompatible = CardValuesCompatible((int)topWastePileCard.faceValue, (int)card.faceValue);

        // Only clear if the values match (wrapping if you're at an end node) or a special card rule allows it.
        if ((valuesCompatible && (card.cardType == Card.CardType.Normal || hazardCanBeCleared)) ||
            (card.cardType == Card.CardType.HazardSharkBait && IsThereSharkInPlayfield()) ||
            (card.cardType == Card.CardType.HazardShark && IsThereSharkBaitInPlayfield()) ||
            (topWastePileCard.cardType == Card.CardType.TikiRed && (card.suit == Card.Suit.Diamond || card.suit == Card.Suit.Heart)) ||
            (topWastePileCard.cardType == Card.CardType.TikiBlack && (card.suit == Card.Suit.Spade || card.suit == Card.Suit.Club)) ||
            (topWastePileCard.cardType == Card.CardType.TikiGolden && card.cardType != Card.CardType.HazardShark && card.cardType != Card.CardType.HazardSharkBait) ||
            (topWastePileCard.cardType == Card.CardType.Wild && card.cardType == Card.CardType.HazardIce) ||  // if wild and clearing ice, just treat it like a normal card
            multiLockList.Count > 0 ||
            (card.cardType == Card.CardType.HazardCrystal && !card.hazardCrystal.IsCrystalHazardUnlocked(topWastePileCard.suit)) ||
            powerUpClear)
        {
            if (doClear)
            {
                // YOU CLEARED A CARD!!! YEAH!!! do something exciting here...

                float bonus = GetScoringTable().GetStreakBonus(currentCardStreak, logicOnly);
                GoalClearCardNumberData.ReportProgress(card);
                GoalClearSuitData.ReportProgress(card);
                GoalSpecialEventData.ReportProgress(GoalSpecialEventData.ProgressType.CLEAR_SUIT, card);

                bool isBonusCard = false;

                // A bonus card adds the table's bonus-card amount to the percentage. The
                // celebration and the isBonusCard flag that picks the bonus label happen only
                // outside simulation.
                if (card.IsBonusCard())
                {
                    bonus += GetScoringTable().BonusCardBonus;
                    if (!logicOnly)
                    {
                        isBonusCard = true;
                        Jukebox.Inst.PlaySFX("SFX_cardBonus");
                        TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["bonus_card_event"], "SFX_audienceApplause");
                    }
                }

                // Shark bait and shark clear together. A sequence is started for the pair using
                // the first partner found among the playable cards. If no partner is playable, the
                // method returns false before any streak change, although goal progress has
                // already been reported.
                if (card.cardType == Card.CardType.HazardSharkBait)
                {
                    bool foundShark = false;
                    // Clear the shark at the same time, there can't be more than 1 shark though
                    for (int i = 0; i < myPlayablePFCards.Count; ++i)
                    {
                        if (myPlayablePFCards[i].cardType == Card.CardType.HazardShark)
                        {
                            foundShark = true;
                            UpdateMgr.Inst.StartSequence(null, DoSharkHazardClear(myPlayablePFCards[i], card, logicOnly));
                            break;
                        }
                    }
                    if (!foundShark)
                    {
                        return false;
                    }
                }
                else if (card.cardType == Card.CardType.HazardShark)
                {
                    bool foundBait = false;
                    // Clear the shark bait at the same time, there can't be more than 1 shark bait though
                    for (int i = 0; i < myPlayablePFCards.Count; ++i)
                    {
                        if (myPlayablePFCards[i].cardType == Card.CardType.HazardSharkBait)
                        {
                            foundBait = true;
                            UpdateMgr.Inst.StartSequence(null, DoSharkHazardClear(card, myPlayablePFCards[i], logicOnly));
                            break;
                        }
                    }
                    if (!foundBait)
                    {
                        return false;
                    }
                }
                else if (card.cardType == Card.CardType.HazardBigWave)
                {
                    card.hazardCleared = true;
                }
                else if (card.cardType == Card.CardType.HazardMultiLock)
                {
                    if (logicOnly)
                    {
                        return false;
                    }
                    else if (multiLockList.Count == 0)
                    {
                        return false;
                    }
                }

                // Outside simulation a successful clear resets the invalid-move count and the
                // assist timer, and it remembers the card.
                if (!logicOnly)
                {
                    TriPeaksTutorial.Inst.waitForActionPFCard = false;
                    invalidMovesCount = 0;
                    assistTimer = 0f;
                    lastCardClearedClicked = card;
                }

                // The SunShine power-up makes each clear count twice toward both the scoring
                // streak and the meter streak. bestCardStreak keeps the highest scoring streak
                // reached.
                currentCardStreak += (IsPowerUpActive(PowerUp.PowerUpType.SunShine) == false) ? 1 : 2;
                meterCardStreak += (IsPowerUpActive(PowerUp.PowerUpType.SunShine) == false) ? 1 : 2;
                bestCardStreak = MathUtil.Max(bestCardStreak, currentCardStreak);

                // These values are needed after the card has actually faded off and been destroyed
                bool valueBonusShown = false;
                // These locals are captured by the hazard callbacks below, so they must be set
                // before any callback runs. In simulation they stay null and zero.
                string pendingWinTokensText = null;
                Vector3 pendingWinTokensPos = Vector3.zero;
                UndoInfo newUndoInfo = null;

                if (!logicOnly)
                {
                    string format;
                    // The label format is chosen in order: bonus card first, then a streak of 5 or
                    // more, then the plain amount. {0:n0} shows the token count with group
                    // separators.
                    if (isBonusCard)
                    {
                        format = Text.Inst["bonus_card"] + "\n[[tok]] {0:n0} !!";
                    }
                    else if (currentCardStreak >= 5)
                    {
                        format = string.Format(Text.Inst["streak_card"], currentCardStreak) + "\n[[tok]]{0:n0} !!";
                    }
                    else
                    {
                        format = "[[tok]]{0:n0} !!";
                    }
                    Jukebox.Inst.PlaySFX("card_flick_02", UnityEngine.Random.Range(0.85f, 1.15f));

                    // The label is placed at the card's position but moved to the smallest z among
                    // the playable cards. It is then lifted by an offset scaled to the UI, so it
                    // draws in front of the playfield.
                    Vector3 position = card.root.position;
                    foreach (Card playfieldCard in myPlayablePFCards)
                    {
                        position.z = MathUtil.Min(position.z, playfieldCard.root.position.z);
                    }
                    valueBonusShown = true;
                    pendingWinTokensText = format;
                    pendingWinTokensPos = position + new Vector3(0f, 0.5f, -0.1f) * uiRoot.localScale.z;

                    //has Undo
                    if (card.cardType == Card.CardType.Normal && !(myWastePileCards[0].cardType == Card.CardType.Wild) && !powerUpClear)
                    {
                        newUndoInfo = new UndoInfo();
                        myUndoInfos.Add(newUndoInfo);
                        newUndoInfo.undoType = UndoInfo.UndoType.PlayField;
                        newUndoInfo.undoCard = card;
                        // The undo entry stores both streaks minus one, which are the values to
                        // restore if the clear is undone.
                        newUndoInfo.undoCardStreak = currentCardStreak - 1;
                        newUndoInfo.undoCardStreakMeter = meterCardStreak - 1;

                        // Benefit stuff
                        if (!IsTutorialLevels(false))
                        {
                            // Outside tutorial levels the undo price is shown. When a discount
                            // benefit applies, both the current price and the price with benefits
                            // are shown, labelled with one minus percVal rounded to a whole
                            // percent.
                            BenefitEffect undoBenefitDiscount = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_UNDO_COST);
                            if (undoBenefitDiscount != null)
                            {
                                long currentPrice = GetCurrentUndoPrice(false);
                                long benPrice = GetCurrentUndoPrice(true);
                                float benefitMult = 1 - undoBenefitDiscount.percVal;

                                string benefitText = string.Format("{0}% off", Mathf.RoundToInt(benefitMult * 100));

                                HudBottomController.Inst.undoGrp.undoCostUI.SetupPrice(SmartMoney.AbbreviatePrice(currentPrice), SmartMoney.AbbreviatePrice(benPrice), benefitText);
                            }
                            else
                            {
                                HudBottomController.Inst.undoGrp.undoCostUI.SetupPrice(SmartMoney.AbbreviatePrice(GetCurrentUndoPrice(true)), null, null);
                            }

                            TriPeaksWildUI.Inst.ShowUndoUI();
                        }
                    }
                    else
                    {
                        myUndoInfos.Clear();
                        if (!logicOnly)
                        {
                            TriPeaksWildUI.Inst.HideUndoUI();
                        }
                    }

                    // Play the vfx and sfx for clearing the card.  getting an increment and maybe unlocking a flower
                    ScoringTable.Flower[] flowers = GetScoringTable().flowers;
                    // The collectible is marked unlocked once the meter streak reaches the streak
                    // count of the last entry in the flower table. It is set only once.
                    if (meterCardStreak >= flowers[flowers.Length - 1].streakCount && currentCollectibleUnlocked == false)
                    {
                        currentCollectibleUnlocked = true;
                    }

                    // Pitch rises by 1/64 for each card in the streak from a base of 0.85. Above a
                    // streak of 25 (about 1.2406) it is fixed at 1.25. Example: a streak of 10
                    // gives 1.00625 and a streak of 26 gives 1.25.
                    float pitch = 0.85f + currentCardStreak * 0.015625f;
                    if (pitch > 0.85f + 0.015625f * 25)
                    {
                        pitch = 1.25f;
                    }

                    Jukebox.Inst.PlaySFX("SFX_streakIncrement", pitch);
                }
                else
                {
                    //standard logic mode, let's calculate points
                    streakBonus += WinTokensLogicOnly(bonus);
                }

                // equivalent to the func for running the object down the coroutine (the trap hazard needs to keep card in waste pile though)
                if (card.cardType == Card.CardType.Normal)
                {
                    // A normal card goes straight to the waste pile. With the AddTime power-up
                    // active, each normal clear also adds 2 to currentResultsTime.
                    ClearCardFromPF(card, logicOnly);

                    if (IsPowerUpActive(PowerUp.PowerUpType.AddTime))
                    {
                        currentResultsTime += 2f;
                    }
                }
                else if (card.cardType == Card.CardType.HazardTrap)
                {
                    // A trap vanish is played only for power-up clears. Otherwise the drop
                    // sequence below handles the visuals.
                    if (!logicOnly)
                    {
                        if (powerUpClear)
                        {
                            card.PlayTrapVanish();
                        }
                    }

                    // Special case where trap clear on normal card means the card is cleared also after trap reveal
                    bool clearTrapWithGoldenTiki = !powerUpClear && myWastePileCards[0].cardType == Card.CardType.TikiGolden;

                    // Input is blocked until the callback runs. The callback turns the trap into a
                    // normal card and pays the streak bonus. The card also leaves the playfield
                    // only when a golden tiki cleared it, so a trap cleared by a normal match
                    // stays in place as a normal card.
                    checkInput = false;
                    Action onTrapHitWaste = () =>
                    {
                        checkInput = true;
                        if (clearTrapWithGoldenTiki)
                        {
                            ClearCardFromPF(card, logicOnly);
                        }

                        card.cardType = Card.CardType.Normal;

                        if (!logicOnly)
                        {
                            streakBonus += WinTokens(bonus, pendingWinTokensPos, pendingWinTokensText);
                        }
                    };

                    // pending wildcard will show token win text
                    valueBonusShown = false;

                    // The callback is normally run by the drop sequence for the waste pile card. A
                    // power-up clear has no drop, so it runs the callback immediately.
                    if (!powerUpClear)
                    {
                        Card.PlayDropTopWasteAnimResults playResults = new Card.PlayDropTopWasteAnimResults();
                        UpdateMgr.Inst.StartSequence(null, DoGetRidOfWastePileCard(logicOnly, card, playResults, onTrapHitWaste));
                    }
                    else
                    {
                        onTrapHitWaste();
                    }
                }
                else if (card.cardType == Card.CardType.HazardDynamite)
                {
                    // The dynamite's countdown sequence, stored when it was revealed, is stopped
                    // so it cannot finish after the card is cleared.
                    if (!logicOnly)
                    {
                        UpdateMgr.Inst.StopSequence(card.dynamiteCoro);
                        card.dynamiteCoro = null;
                    }
                    checkInput = false;

                    // The dynamite does not go to the waste pile. The callback removes it from
                    // both playfield lists, opens the cards it covered and resets its hazard
                    // state. Outside simulation it then pays and checks for the end of the game.
                    Action onDynamiteHitWaste = () =>
                    {
                        checkInput = true;
                        if (!logicOnly)
                        {
                            card.animPlayer.isPaused = false;
                            card.PlayGameEndAnim(false);
                        }

                        // Open up any cards covered by this card
                        FlipOpenCoveredCards(card, logicOnly);

                        // Convert the cleared card back into a normal card
                        card.SetHazardCard(false, Card.CardType.HazardDynamite);
                        myPlayablePFCards.Remove(card);
                        myPFCards.Remove(card);

                        if (!logicOnly)
                        {
                            streakBonus += WinTokens(bonus, pendingWinTokensPos, pendingWinTokensText);

                            // if this is true the game is won without wild card purchase
                            if (IsGameOver(true))
                            {
                                // not showing upsell
                                showBuyWildCard = false;

                                // Hide wild card btn
                                TriPeaksWildUI.Inst.Hide();

                                // Winning a level
                                TriPeaksHUD.Inst.HideEndGameButton();
                                EndGame();
                            }
                            else if (ShouldShowEndGameButton())
                            {
                                UpdateMgr.Inst.StartSequence(DoShowEndGameButton(0.5f));
                            }
                        }
                    };

                    // pending wildcard will show token win text
                    valueBonusShown = false;

                    if (!powerUpClear)
                    {
                        Card.PlayDropTopWasteAnimResults playResults = new Card.PlayDropTopWasteAnimResults();
                        UpdateMgr.Inst.StartSequence(null, DoGetRidOfWastePileCard(logicOnly, card, playResults, onDynamiteHitWaste));
                    }
                    else
                    {
                        onDynamiteHitWaste();
                    }
                }
                else if (card.cardType == Card.CardType.HazardBigWave)
                {
                    // The big wave card is marked cleared at once. Once the drop finishes, the
                    // callback moves it to the waste pile, resets its special animation and pays.
                    // It also checks for the end of the game in the same way as the dynamite.
                    card.hazardCleared = true;
                    checkInput = false;
                    Action onWaveHitWaste = () =>
                    {
                        checkInput = true;

                        // Still clear card, it gets into the waste pile though
                        ClearCardFromPF(card, logicOnly);
                        if (!logicOnly)
                        {
                            Jukebox.Inst.PlaySFX("SFX_bigwave_clear");

                            // Convert the cleared card back into a normal card
                            card.ResetSpecialCardAnim();

                            streakBonus += WinTokens(bonus, pendingWinTokensPos, pendingWinTokensText);

                            // if this is true the game is won without wild card purchase
                            if (IsGameOver(true))
                            {
                                // not showing upsell
                                showBuyWildCard = false;

                                // Hide wild card btn
                                TriPeaksWildUI.Inst.Hide();

                                // Winning a level
                                TriPeaksHUD.Inst.HideEndGameButton();
                                EndGame();
                            }
                            else if (ShouldShowEndGameButton())
                            {
                                UpdateMgr.Inst.StartSequence(DoShowEndGameButton(0.5f));
                            }
                        }
                    };

                    // pending wildcard will show token win text
                    valueBonusShown = false;
                    if (!powerUpClear)
                    {
                        Card.PlayDropTopWasteAnimResults results = new Card.PlayDropTopWasteAnimResults();
                        UpdateMgr.Inst.StartSequence(null, DoGetRidOfWastePileCard(logicOnly, card, results, onWaveHitWaste));
                    }
                    else
                    {
                        onWaveHitWaste();
                    }
                }
                else if (card.cardType == Card.CardType.HazardIce)
                {
                    // Ice cleared by a power-up, a golden tiki or a wild leaves the playfield. A
                    // normal match only melts it into a normal card that stays in place.
                    bool clearWithoutFire = powerUpClear || myWastePileCards[0].cardType == Card.CardType.TikiGolden
                                            || myWastePileCards[0].cardType == Card.CardType.Wild;

                    if (!logicOnly)
                    {
                        if (clearWithoutFire)
                        {
                            card.PlayIceVanish();
                        }
                    }

                    checkInput = false;
                    Action onIceHitWaste = () =>
                    {
                        checkInput = true;
                        if (clearWithoutFire)
                        {
                            ClearCardFromPF(card, logicOnly);
                        }

                        card.cardType = Card.CardType.Normal;

                        if (!logicOnly)
                        {
                            streakBonus += WinTokens(bonus, pendingWinTokensPos, pendingWinTokensText);
                        }
                    };

                    // pending wildcard will show token win text
                    valueBonusShown = false;

                    if (!powerUpClear)
                    {
                        Card.PlayDropTopWasteAnimResults playResults = new Card.PlayDropTopWasteAnimResults();
                        UpdateMgr.Inst.StartSequence(null, DoGetRidOfWastePileCard(logicOnly, card, playResults, onIceHitWaste));
                    }
                    else
                    {
                        onIceHitWaste();
                    }
                }
                else if (card.cardType == Card.CardType.HazardMultiLock)
                {
                    checkInput = false;
                    // The top waste card's color is read now, before the sequence runs, so the
                    // lock animations use the color of the card that made this clear.
                    Card.ColorType topWasteColor = myWastePileCards[0].GetCardColorType();
                    Action onMultiLockHitWaste = () =>
                    {
                        // List can theoretically change, but probably won't
                        int multiLockedListCount = multiLockList.Count;

                        // Check logically to see if locks should be open and streak increased
                        if (card.hazardMultiLock.multiLockList != null && multiLockedListCount > 0 &&
                            multiLockedListCount <= card.hazardMultiLock.multiLockList.Length)
                        {
                            for (int i = 0; i < multiLockedListCount; i++)
                            {
                                HazardMultiLock.MultiLockSingle currentMultiLockSingle = card.hazardMultiLock.multiLockList[multiLockList[i]];
                                currentMultiLockSingle.locked = false;
                            }
                        }

                        // Clear logically if not logic only
                        if (!logicOnly)
                        {
                            for (int i = 0; i < multiLockedListCount; i++)
                            {
                                //Play the lock throw animation when opening the lock
                                card.PlayClearMultiLockSingle(multiLockList[i], topWasteColor);
                            }
                            // The full unlock effect plays only when this clear opened the card's
                            // last lock. Tokens are paid for every partial clear.
                            if (card.hazardMultiLock.IsMultiLockUnlocked())
                            {
                                card.hazardMultiLock.PlayClearMultiLockComplete();
                            }

                            streakBonus += WinTokens(bonus, pendingWinTokensPos, pendingWinTokensText);
                        }
                    };

                    // Play animation to clear lock over time
                    valueBonusShown = false;
                    if (!powerUpClear)
                    {
                        Card.PlayDropTopWasteAnimResults results = new Card.PlayDropTopWasteAnimResults();
                        UpdateMgr.Inst.StartSequence(null, DoGetRidOfWastePileCard(logicOnly, card, results, onMultiLockHitWaste));
                    }
                    else
                    {
                        onMultiLockHitWaste();
                    }
                }
                else if (card.cardType == Card.CardType.HazardCrystal)
                {
                    // A power-up, golden tiki or wild top opens every crystal lock at once. Any
                    // other clear opens only the lock for the top waste card's suit.
                    bool clearWithPowerUp = powerUpClear || myWastePileCards[0].cardType == Card.CardType.TikiGolden
                                        || myWastePileCards[0].cardType == Card.CardType.Wild;

                    checkInput = false;

                    // Created here for lamda capture reasons on closure
                    Action onCrystalHitWaste = () =>
                    {
                        //Play crystal clear animation here
                        if (clearWithPowerUp)
                        {
                            card.hazardCrystal.UnlockAllLocksLogicOnly();
                        }
                        else
                        {
                            card.PlayClearCrystalSingle(topWastePileCard.suit, logicOnly);
                        }

                        //Clear the crystal if it can be cleared and remove it from gameplay PFCards
                        if (card.hazardCrystal != null && card.hazardCrystal.IsCrystalHazardUnlocked(Card.Suit.None))
                        {
                            myPlayablePFCards.Remove(card);
                            myPFCards.Remove(card);
                            // Open up any cards covered by this card
                            FlipOpenCoveredCards(card, logicOnly);

                            if (!logicOnly)
                            {
                                card.PlayCrystalVanish();
                            }


                            HazardCrystal.CrystalHazardReward.CrystalRewardType rewardType = card.hazardCrystal.crystalHazardSetting.rewardSettings.rewardType;
                            // The reward type decides the payout. WildCard adds one wild to the
                            // inventory and pays the streak bonus. Every other type pays the
                            // crystal's own percentage of the entry cost.
                            switch (rewardType)
                            {
                                default:
                                    streakBonus += WinTokens(card.hazardCrystal.crystalHazardSetting.rewardSettings.percentageOfEntryCost,
                                        pendingWinTokensPos, "Crystal Bonus!\n[[tok]] {0:n0} !!");
                                    TriPeaksHugeWin.Inst.showHugeWin("Crystal Bonus!", "SFX_powerUpGeneral");
                                    break;
                                case HazardCrystal.CrystalHazardReward.CrystalRewardType.WildCard:
                                    StoreInventory.Inst.ApplyWildDelta(1);
                                    RisingText(0, pendingWinTokensPos, "Wild Card!");
                                    streakBonus += WinTokens(bonus, pendingWinTokensPos, pendingWinTokensText);
                                    TriPeaksHugeWin.Inst.showHugeWin("Wild Card!", "SFX_powerUpGeneral");
                                    break;
                            }
                        }
                        else
                        {
                            streakBonus += WinTokens(bonus, pendingWinTokensPos, pendingWinTokensText);
                        }
                        if (!logicOnly && IsGameOver(true))
                        {
                            EndGame();
                        }
                    };

                    valueBonusShown = false;
                    if (!powerUpClear)
                    {
                        Card.PlayDropTopWasteAnimResults results = new Card.PlayDropTopWasteAnimResults();
                        UpdateMgr.Inst.StartSequence(null, DoGetRidOfWastePileCard(logicOnly, card, results, onCrystalHitWaste));
                    }
                    else
                    {
                        onCrystalHitWaste();
                    }
                }

                // Only clears that did not put their payout in a callback reach this: normal cards
                // and shark pairs, outside simulation. The amount won is stored on the new undo
                // entry, when there is one.
                if (valueBonusShown)
                {
                    valueBonusShown = false;
                    long won = WinTokens(bonus, pendingWinTokensPos, pendingWinTokensText);
                    streakBonus += won;
                    if (newUndoInfo != null)
                    {
                        newUndoInfo.undoTokensAdded = won;
                    }
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves a card from the playfield onto the waste pile and opens what it covered. Outside
    /// simulation it animates the move and fills in the newest undo entry.
    /// </summary>
    private void ClearCardFromPF(Card card, bool logicOnly = false)
    {
        if (!logicOnly)
        {
            float difference = myPlayField.wastePilePosition.x - card.root.localPosition.x;
            card.PlayPeakToWasteAnim(difference);

            // The newest undo entry gets the card's offset to the waste pile, its local position
            // and rotation, and the cards it covered. These are the data needed to put the card
            // back.
            if (myUndoInfos.Count > 0)
            {
                myUndoInfos[myUndoInfos.Count - 1].undoXDiff = difference;
                myUndoInfos[myUndoInfos.Count - 1].undoCardLocalPosition = card.transform.localPosition;
                myUndoInfos[myUndoInfos.Count - 1].undoCardLocalRotationZ = card.transform.localRotation.eulerAngles.z;

                for (int i = 0; i < card.coversCards.Count; ++i)
                {
                    myUndoInfos[myUndoInfos.Count - 1].undoCoversCards.Add(card.coversCards[i]);
                }
            }

            moveCardCoro = UpdateMgr.Inst.StartSequence(null, DoMoveCard(card, myPlayField.wastePilePosition, 3.0f, -0.75f, 1.5f, 0f, true));

            // The top card is read before the insert below, so a golden tiki that was the top card
            // vanishes when it is covered.
            if (myWastePileCards[0].cardType == Card.CardType.TikiGolden)
            {
                myWastePileCards[0].PlayTikiGoldenVanish();
            }
        }

        // Index 0 is the top of the waste pile, which CheckCardClearable reads. The card must be
        // in the waste pile before the covered cards are opened, because the hazard reveals can
        // clear the undo list and start sequences.
        myWastePileCards.Insert(0, card);
        SortWastePile(logicOnly);
        myPlayablePFCards.Remove(card);
        myPFCards.Remove(card);
        // Open up any cards covered by this card
        FlipOpenCoveredCards(card, logicOnly);

        // When this clear ends the game outside simulation, the end game button is scheduled
        // instead of ending the game directly.
        if (!logicOnly && IsGameOver(true) && !simulating)
        {
            UpdateMgr.Inst.StartSequence(DoShowEndGameButton(0.5f));
        }
    }

    /// <summary>
    /// Removes the cleared card from each covered card's list of covering cards. A covered card
    /// whose list becomes empty is flipped face up, gets its hazard setup and joins the playable
    /// list. Cards still covered by others stay hidden.
    /// </summary>
    private void FlipOpenCoveredCards(Card card, bool logicOnly = false)
    {
        int coversCardCount = card.coversCards.Count;
        for (int i = 0; i < coversCardCount; i++)
        {
            Card coveredCard = card.coversCards[i];
            coveredCard.coveredByCards.Remove(card);
            // If there are no more cards covering the uncovered card, it becomes the new covered card
            if (coveredCard.coveredByCards.Count == 0)
            {
                if (!logicOnly)
                {
                    coveredCard.FlipToFaceUp();
                }
                FlipOpenHazardCard(coveredCard, logicOnly);
                myPlayablePFCards.Add(coveredCard);
            }
        }

        // While a tribute session is active, the club perk manager is told about every card
        // cleared through here.
        ClubPerkTributeManager m = ClubPerkTributeManager.Inst;
        if (m != null &&
            m.tributeSessionActive)
        {
            m.BottomCardCleared(card);
        }
    }

    /// <summary>
    /// Runs the reveal of a newly uncovered hazard card: its display animation, clearing the undo
    /// list, and either its threat sequence or the power-up that counters it. Normal cards fall
    /// through without effect. checkPowerUp false skips the counter power-ups.
    /// </summary>
    private void FlipOpenHazardCard(Card card, bool logicOnly = false, bool checkPowerUp = true)
    {
        // dont do anything on logic only other than hazard setting we need to do after shark card clear
        if (logicOnly && card.cardType != Card.CardType.HazardBigWave &&
            card.cardType != Card.CardType.HazardMultiLock)
        {
            return;
        }

        if (card.cardType == Card.CardType.HazardDynamite)
        {
            if (!logicOnly)
            {
                card.PlayDynamiteDisplay();
            }

            if (checkPowerUp && IsPowerUpActive(PowerUp.PowerUpType.DynamiteDiffuser))
            {
                UpdateMgr.Inst.StartSequence(null, DoDynamiteDefuser(card, logicOnly));
            }
            else
            {
                // The ignition sequence is stored on the card so that clearing the dynamite can
                // stop it.
                card.dynamiteCoro = UpdateMgr.Inst.StartSequence(null, DoIgniteDynamite(card, logicOnly));
            }
        }
        else if (card.cardType == Card.CardType.HazardTrap)
        {
            if (!logicOnly)
            {
                // Revealing any of these hazards clears the undo list and hides the undo UI, so an
                // undo cannot reach back past a hazard reveal.
                card.PlayTrapDisplay();
                myUndoInfos.Clear();
                TriPeaksWildUI.Inst.HideUndoUI();
            }

            if (checkPowerUp && IsPowerUpActive(PowerUp.PowerUpType.TouristMap))
            {
                UpdateMgr.Inst.StartSequence(null, DoTouristMap(card, logicOnly));
            }
        }
        else if (card.cardType == Card.CardType.HazardShark)
        {
            if (!logicOnly)
            {
                card.PlaySharkDisplay();
                myUndoInfos.Clear();
                TriPeaksWildUI.Inst.HideUndoUI();
            }

            if (checkPowerUp && IsPowerUpActive(PowerUp.PowerUpType.Hook))
            {
                UpdateMgr.Inst.StartSequence(null, DoHook(card, logicOnly));
            }
        }
        else if (card.cardType == Card.CardType.HazardSharkBait)
        {
            if (!logicOnly)
            {
                card.PlaySharkBaitDisplay();
                myUndoInfos.Clear();
                TriPeaksWildUI.Inst.HideUndoUI();
            }

            if (checkPowerUp && IsPowerUpActive(PowerUp.PowerUpType.Hook))
            {
                UpdateMgr.Inst.StartSequence(null, DoHook(card, logicOnly));
            }
        }
        else if (card.cardType == Card.CardType.HazardBigWave)
        {
            if (!logicOnly)
            {
                card.PlayBigWaveDisplay();
                myUndoInfos.Clear();
                TriPeaksWildUI.Inst.HideUndoUI();
            }

            if (checkPowerUp && IsPowerUpActive(PowerUp.PowerUpType.WaveBreaker))
            {
                UpdateMgr.Inst.StartSequence(null, DoWaveBreaker(card, logicOnly));
            }
            else
            {
                UpdateMgr.Inst.StartSequence(null, DoBigWave(card, logicOnly));
            }
        }
        else if (card.cardType == Card.CardType.HazardIce)
        {
            if (!logicOnly)
            {
                card.PlayIceDisplay();
                myUndoInfos.Clear();
                TriPeaksWildUI.Inst.HideUndoUI();
            }

            //ice hazard card
            if (checkPowerUp && IsPowerUpActive(PowerUp.PowerUpType.ASongOfIceAndFire))
            {
                UpdateMgr.Inst.StartSequence(null, DoASongOfIceAndFire(card, logicOnly));
            }
        }
        else if (card.cardType == Card.CardType.HazardMultiLock)
        {
            if (!logicOnly)
            {
                card.PlayMultiLockDisplay();
                myUndoInfos.Clear();
                TriPeaksWildUI.Inst.HideUndoUI();
            }
        }
        else if (card.cardType == Card.CardType.HazardCrystal)
        {
            if (!logicOnly)
            {
                card.PlayCrystalDisplay();
                myUndoInfos.Clear();
                TriPeaksWildUI.Inst.HideUndoUI();
            }
        }
    }

    /// <summary>
    /// Applies a power-up chosen during play. Hazard counters run for every matching hazard already
    /// among the playable cards. The other power-ups act on the time, the streak, or the stock and
    /// playfield cards.
    /// </summary>
    public void BoosterCheck(PowerUp btn, bool logicOnly = false)
    {
        // Remove any powerups you know might just sit on the playfield
        foreach (Card card in myPlayablePFCards)
        {
            if (card.cardType == Card.CardType.HazardBigWave)
            {
                //If we rebooted the level with bigwave on the board, use waveBreaker
                if (btn.type == PowerUp.PowerUpType.WaveBreaker)
                {
                    UpdateMgr.Inst.StartSequence(null, DoWaveBreaker(card, logicOnly));
                }
            }

            if (card.cardType == Card.CardType.HazardSharkBait || card.cardType == Card.CardType.HazardShark)
            {
                //If we rebooted the level with shark on the board, use sharkRepellent
                if (btn.type == PowerUp.PowerUpType.Hook)
                {
                    UpdateMgr.Inst.StartSequence(null, DoHook(card, logicOnly));
                }
            }

            if (card.cardType == Card.CardType.HazardTrap)
            {
                //If we rebooted the level with trap on the board, use touristMap
                if (btn.type == PowerUp.PowerUpType.TouristMap)
                {
                    UpdateMgr.Inst.StartSequence(null, DoTouristMap(card, logicOnly));
                }
            }

            if (card.cardType == Card.CardType.HazardDynamite)
            {
                //If we rebooted the level with dynamite on the board, use dynamiteDefuser
                if (btn.type == PowerUp.PowerUpType.DynamiteDiffuser)
                {
                    UpdateMgr.Inst.StartSequence(null, DoDynamiteDefuser(card, logicOnly));
                }
            }

            if (card.cardType == Card.CardType.HazardIce)
            {
                if (btn.type == PowerUp.PowerUpType.ASongOfIceAndFire)
                {
                    UpdateMgr.Inst.StartSequence(null, DoASongOfIceAndFire(card, logicOnly));
                }
            }
        }

        if (btn.type == PowerUp.PowerUpType.MoreTime)
        {
            UpdateMgr.Inst.StartSequence(GiveMoreTime());
        }

        // SunShine clears its purchase recovery and its bit in the purchased flags. The event is
        // reported only when the flag was still set. The visible streak doubler marker is turned
        // on, and the doubling happens in CheckCardClearable.
        if (btn.type == PowerUp.PowerUpType.SunShine)
        {
            checkInput = false;
            PurchaseRecovery.ClearPowerUp(PowerUp.PowerUpType.SunShine);
            if (IsPowerUpPurchased(PowerUp.PowerUpType.SunShine))
            {
                savedData.powerUpPurchased &= ~PowerUp.PowerUpType.SunShine;
                TripeaksAnalyticsV2.SendLevelEvent("SunShine", 0);
            }
            TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["streak_doubler_event"], "SFX_powerUpGeneral");
            streakDoublerText.SetActive(true);
            checkInput = true;
        }
        if (btn.type == PowerUp.PowerUpType.MagicEye)
        {
            checkInput = false;
            // Magic eye runs as a real-time sequence. Input is turned off and back on around the
            // call without waiting for the sequence to finish.
            UpdateMgr.Inst.StartSequence(null, DoMagicEye(true), SequenceType.RealTime);
            checkInput = true;
        }
        if (btn.type == PowerUp.PowerUpType.PeekABoo)
        {
            // used on the stock dealt: not again at the next level's deal
            PurchaseRecovery.ClearPowerUp(PowerUp.PowerUpType.PeekABoo);
            savedData.powerUpPurchased &= ~PowerUp.PowerUpType.PeekABoo;
            TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["peekaboo_event"], "SFX_powerUpGeneral");
            // the stock's cards now in sight get their faces from the waste pile, as FlipNextStockCard gives the next ones
            for (int i = Mathf.Max(myStockCards.Count - 10, 0); i < myStockCards.Count && myWastePileCards.Count > 1; ++i)
            {
                Card card = myStockCards[i];
                int wasteIndex = Random.Range(1, myWastePileCards.Count); // never select the top card which we need
                // The search steps forward past non-normal waste cards. It stops at the last waste
                // card even if that card is not normal.
                while (wasteIndex < myWastePileCards.Count - 1 && myWastePileCards[wasteIndex].cardType != Card.CardType.Normal)
                    wasteIndex++;
                // Only stock cards that have no suit yet, and are normal or bonus, take the chosen
                // waste card's suit and face value. They are then reinitialised.
                if (card.suit == Card.Suit.None && (card.cardType == Card.CardType.Normal || card.cardType == Card.CardType.NormalBonus))
                {
                    card.suit = myWastePileCards[wasteIndex].suit;
                    card.faceValue = myWastePileCards[wasteIndex].faceValue;
                    card.Init();
                }
            }
            // Every stock card plays the face-up intro, including those beyond the 10 given faces.
            for (int i = 0; i < myStockCards.Count; ++i)
            {
                myStockCards[i].PlayFaceUpIntro();
            }
        }
        if (btn.type == PowerUp.PowerUpType.ShowNTell)
        {
            // Like SunShine, ShowNTell clears its recovery and purchase flag, reporting only when
            // the flag was set. It then turns every playfield card face up, covered or not.
            PurchaseRecovery.ClearPowerUp(PowerUp.PowerUpType.ShowNTell);
            if (IsPowerUpPurchased(PowerUp.PowerUpType.ShowNTell))
            {
                savedData.powerUpPurchased &= ~PowerUp.PowerUpType.ShowNTell;
                TripeaksAnalyticsV2.SendLevelEvent("ShowNTell", 0);
            }
            TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["show_tell_event"], "SFX_powerUpGeneral");
            for (int i = 0; i < myPFCards.Count; ++i)
            {
                myPFCards[i].PlayFaceUpIntro();
            }
        }
    }
}
