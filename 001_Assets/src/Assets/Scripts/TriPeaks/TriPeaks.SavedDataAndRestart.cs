/*
 * Defines the saved progress records for TriPeaks and a set of game-flow routines: per-level
 * status grouped under a main track and bonus tracks, stock-bonus and star-timer sequences, pause
 * handling, error dialogs and a full application restart. SavedData is the storage root, and its
 * lookup methods send a track id either to the main levelData array or to a BonusLevelTrack,
 * creating entries on demand with ArrayHelper.Add. The animated routines are enumerators started
 * through UpdateMgr, and they share fields such as isGamePaused, checkInput and currentResultsTime
 * with the rest of the TriPeaks partial class. Error dialogs are gated by errorDialogState, and
 * confirming a restart calls RestartApp, which may log the user out and then clear singletons,
 * static caches and UpdateMgr before loading the scene at build index 0. A separate persistent
 * analytics helper is created lazily and loads its own counters through GamePrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using UnityEngine;
using UnityEngine.SceneManagement;

using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Weak;
using Ixviro.V1_0;
using Ixviro.V1_1;


public partial class TriPeaks
: Ixviro.V1_0.Dispatcher
{
    #region data

    /////////////////////
    #region class-UndoInfo<i>
    public class UndoInfo
    {
        public UndoInfo()
        {
        }

        public enum UndoType
        {
            PlayField,
            Stock,
            Wild,
        }

        public UndoType undoType;

        public Card undoCard;
        public Vector3 undoCardLocalPosition = Vector3.zero;
        public float undoCardLocalRotationZ;
        public int undoCardStreak;
        public int undoCardStreakMeter;

        public long undoTokensAdded;
        public FastList<Card> undoCoversCards = new FastList<Card>(64);
        public float undoXDiff;
    }
    #endregion

    private enum TutorialArrowType
    {
        PlayablePFCards,
        StockCards,
        WildCard,
        PlusSign,
        Deal,
        Undo,
        TopCards,
        PlayablePFCardsNoArrow,
    }

    //////////////////
    #region class-LevelStatusData<i>
    public class LevelStatusData : IStorable, IStorableCallbackReceiver
    {
        [WeaklyStored]
        public string levelID;
        public bool unlockedAnimationPlayed = false;
        public bool completed = false;
        public bool speeded = false;
        public bool streaked = false;
        public int timesPlayed = 0;
        public int timesFailed = 0;
        public int timesStarted = 0;

        public LevelStatusData() { }

        /// <summary>
        /// Runs after loading. Records saved by a version at or below GamePrefs.legacyVersion have
        /// timesPlayed halved with integer division, so 10 becomes 5 and 7 becomes 3. Newer records
        /// are left as loaded.
        /// </summary>
        void IStorableCallbackReceiver.PostLoad(Version version)
        {
            if (version <= GamePrefs.legacyVersion)
            {
                timesPlayed /= 2;
            }
        }

        /// <summary>
        /// Always returns true and changes nothing before saving.
        /// </summary>
        bool IStorableCallbackReceiver.PreSave() 
        {
            return true; 
        }

        /// <summary>
        /// Copies each field one by one into a new record. All fields are value types or strings,
        /// so the clone shares no mutable state with the source.
        /// </summary>
        public object Clone()
        {
            LevelStatusData clone = new LevelStatusData();
            clone.levelID = levelID;
            clone.unlockedAnimationPlayed = unlockedAnimationPlayed;
            clone.completed = completed;
            clone.speeded = speeded;
            clone.streaked = streaked;
            clone.timesPlayed = timesPlayed;
            clone.timesFailed = timesFailed;
            clone.timesStarted = timesStarted;
            return clone;
        }

        /// <summary>
        /// Counts one star each for completed, speeded and streaked, so the result is 0 to 3. For
        /// example, completed and streaked but not speeded gives 2.
        /// </summary>
        public int starCount
        {
            get
            {
                return (completed ? 1 : 0) +
                        (speeded ? 1 : 0) +
                       (streaked ? 1 : 0);
            }
        }
    }
    #endregion
    //////////////

    /////////////////
    #region class-SavedData<i>
    public class SavedData : IStorable, IStorableRoot
    {
        /// <summary>
        /// Treated as bit flags: IsPowerUpPurchased tests it with a bitwise AND, so several
        /// power-up types can be recorded at once.
        /// </summary>
        public PowerUp.PowerUpType powerUpPurchased;

        public int gamesPlayed = 0;
        public int lastCompletedTrackId = 0;
        /// <summary>
        /// Starts as an empty array rather than null so the lookups can iterate it.
        /// GetOrCreateLevelStatus appends new entries.
        /// </summary>
        public LevelStatusData[] levelData = new LevelStatusData[0];
        public int lastCompletedLevelId = 1; // in array index space (i.e. starting from 1)
        /// <summary>
        /// Holds one entry per bonus track id, appended on demand by GetOrCreateBonusLevelTrack.
        /// </summary>
        public BonusLevelTrack[] bonusLevelTracks = new BonusLevelTrack[0];

        /// <summary>
        /// Supplies TriPeaks.KEY as the storage key under which this root object is saved and
        /// loaded.
        /// </summary>
        void IStorableRoot.GetInfo(out string key)
        {
            key = TriPeaks.KEY;
        }

        public object Clone()
        {
            // MemberwiseClone copies the scalar fields but leaves both arrays referring to the
            // original's arrays. Both are therefore replaced with the results of
            // GamePrefs.CloneStorableArray.
            SavedData clone = (SavedData)MemberwiseClone();
            clone.levelData = GamePrefs.CloneStorableArray(levelData);
            clone.bonusLevelTracks = GamePrefs.CloneStorableArray(bonusLevelTracks);
            return clone;
        }

        /// <summary>
        /// Read-only lookup. MAIN_TRACK_ID goes to the main levelData array and any other id goes
        /// to that bonus track's data. Returns null when the bonus track has no record, and no
        /// track is created here.
        /// </summary>
        public LevelStatusData GetExistingLevelStatus(int trackId, int levelId)
        {
            if (trackId == MAIN_TRACK_ID)
            {
                return GetExistingLevelStatus(levelId);
            }
            else
            {
                BonusLevelTrack trackData = GetExistingBonusLevelTrack(trackId);
                if (trackData == null)
                {
                    return null;
                }
                else
                {
                    return trackData.GetExistLevelData(levelId);
                }
            }
        }

        /// <summary>
        /// Uses the same routing as the int overload but takes a string level id, so the main-track
        /// branch compares the id directly instead of converting it.
        /// </summary>
        public LevelStatusData GetExistingLevelStatus(int trackId, string levelId)
        {
            if (trackId == MAIN_TRACK_ID)
            {
                return GetExistingLevelStatus(levelId);
            }
            else
            {
                BonusLevelTrack trackData = GetExistingBonusLevelTrack(trackId);
                if (trackData == null)
                {
                    return null;
                }
                else
                {
                    return trackData.GetExistLevelData(levelId);
                }
            }
        }

        /// <summary>
        /// Takes two ids because the tracks are keyed separately: mainLevelId is used only for
        /// MAIN_TRACK_ID and bonusLevelId only for other tracks. On a bonus track, both the track
        /// and the level record are created and appended if missing, so the returned record is
        /// never null.
        /// </summary>
        public LevelStatusData GetOrCreateLevelStatus(int trackId, string mainLevelId, string bonusLevelId)
        {
            if (trackId == MAIN_TRACK_ID)
            {
                return GetOrCreateLevelStatus(mainLevelId);
            }
            else
            {
                BonusLevelTrack trackData = GetOrCreateBonusLevelTrack(trackId);

                // The first matching record is returned, so a duplicate id later in the array is
                // never reached.
                foreach (LevelStatusData l in trackData.levelDatas)
                {
                    if (l.levelID == bonusLevelId)
                    {
                        return l;
                    }
                }

                var levelStatus = new LevelStatusData();
                levelStatus.levelID = bonusLevelId;
                ArrayHelper.Add(ref trackData.levelDatas, levelStatus);

                return levelStatus;
            }
        }

        /// <summary>
        /// Searches levelData for a record with this id and appends a new one when none matches. If
        /// levelData is null, an error is logged and the code still goes on to create and append a
        /// record.
        /// </summary>
        public LevelStatusData GetOrCreateLevelStatus(string levelID)
        {
            if (levelData != null)
            {
                foreach (LevelStatusData l in levelData)
                {
                    // Null slots in the array are skipped.
                    if (l != null && l.levelID == levelID) return l;
                }
            }
            else
            {
                TPL.Error("levelData is null! input levelID is: " + levelID, TPL.Topic.NONE);
            }

            var levelStatus = new LevelStatusData();
            levelStatus.levelID = levelID;
            ArrayHelper.Add(ref levelData, levelStatus);

            return levelStatus;
        }

        /// <summary>
        /// Level ids are stored as strings, so the number is converted before comparing. Level 7
        /// matches a record whose levelID is "7", and would not match "07".
        /// </summary>
        public LevelStatusData GetExistingLevelStatus(int levelID)
        {
            string levelIDString = levelID.ToString();
            foreach (LevelStatusData l in levelData)
            {
                if (l.levelID == levelIDString) 
                    return l;
            }
            return null;
        }

        public LevelStatusData GetExistingLevelStatus(string levelID)
        {
            foreach (LevelStatusData l in levelData)
            {
                if (l.levelID == levelID)
                    return l;
            }
            return null;
        }


        /// <summary>
        /// Returns the first track with this id, or null. No track is created.
        /// </summary>
        public BonusLevelTrack GetExistingBonusLevelTrack(int trackId)
        {
            foreach (var t in bonusLevelTracks)
            {
                if (t.trackId == trackId)
                    return t;
            }
            return null;
        }

        /// <summary>
        /// Reuses an existing track with this id, or else appends a new BonusLevelTrack with only
        /// trackId set. Repeated calls for one id therefore return the same object.
        /// </summary>
        public BonusLevelTrack GetOrCreateBonusLevelTrack(int trackId)
        {
            foreach (var t in bonusLevelTracks)
            {
                if (t.trackId == trackId)
                    return t;
            }

            var track = new BonusLevelTrack();
            track.trackId = trackId;
            ArrayHelper.Add(ref bonusLevelTracks, track);
            return track;
        }
    }
    #endregion

    #endregion
}

/////////////////////////
#region class-TriPeaksActiveGameInfo<i>
public class TriPeaksActiveGameInfo : MonoBehaviour
{
    public enum TriPeaksGameType
    {
        Normal
    }

    /// <summary>
    /// Set by the first Awake. Later copies remove themselves.
    /// </summary>
    public static TriPeaksActiveGameInfo Inst;
    
    public bool IsGameStarting
    {
        get { return isGameStarting; }
        set { isGameStarting = value; } 
    }

    public TriPeaksGameType ActiveGameType
    {
        get { return activeGameType; }
        set { activeGameType = value; }
    }

    //current status to reduce double playing
    private bool isGameStarting = false;
    private TriPeaksGameType activeGameType = TriPeaksGameType.Normal;

    /// <summary>
    /// Keeps the first instance as Inst. A duplicate destroys only this component, leaving the rest
    /// of its GameObject in place, and logs an error.
    /// </summary>
    private void Awake()
    {
        if ( Inst == null )
            Inst = this;
        else
        {
            Destroy(this);
            Debug.LogError("Duplicated TriPeaksActiveGameInfo");
        }
    }

    /// <summary>
    /// Clears Inst only when it still refers to this instance, so a destroyed duplicate cannot
    /// reset another object's registration.
    /// </summary>
    private void onDestroy()
    {
        if (Inst == this)
            Inst = null;
    }
}
#endregion
/////////////////////////////////////////

public partial class TriPeaks {

    //////////////////////
    #region class-LogicFlow<i>
    private void GetPlayableCardsList(FastList<Card> cards)
    {
        // The caller owns and reuses the list. It is cleared first and refilled with only the
        // playable cards that pass CheckCardClearable, so an empty result means no card can be
        // cleared right now.
        cards.Clear();
        foreach (Card card in myPlayablePFCards)
        {
            if (CheckCardClearable(card)) cards.Add(card);
        }
    }

    /// <summary>
    /// Flips the given cards in order. It yields 0.6 before the first flip and 0.05 after each
    /// card; these values go to the sequence runner that drives the enumerator. Cards of the five
    /// listed hazard types also go through FlipOpenHazardCard with the same logicOnly flag, while
    /// other types, including dynamite, are only flipped.
    /// </summary>
    System.Collections.IEnumerator FlipOpenPlayableCards(bool logicOnly, FastList<Card> myCardsToFlip)
    {
        yield return 0.6f;
        if (myCardsToFlip.Count > 0)
        {
            foreach (Card card in myCardsToFlip)
            {
                card.Flip();
                // Check if the card is a Hazard Card
                if (card.cardType == Card.CardType.HazardShark ||
                    card.cardType == Card.CardType.HazardSharkBait ||
                    card.cardType == Card.CardType.HazardBigWave ||
                    card.cardType == Card.CardType.HazardMultiLock ||
                    card.cardType == Card.CardType.HazardCrystal)
                {
                    FlipOpenHazardCard(card, logicOnly);
                }

                yield return 0.05f;
            }
        }
    }

    /// <summary>
    /// Runs the stock-bonus enumerator as an UpdateMgr sequence bound to this gameObject and
    /// returns its handle to the caller.
    /// </summary>
    public CoroutineHandle CalculateAndClearMyStockCards(bool wonGame, bool logicOnly = false)
    {
        return UpdateMgr.Inst.StartSequence(gameObject, DoCalculateAndClearMyStockCards(wonGame, logicOnly));
    }

    System.Collections.IEnumerator DoCalculateAndClearMyStockCards(bool wonGame, bool logicOnly = false)
    {
        // Sets the per-card wait in seconds from the stock size, using an input range of 1 to 28
        // and an output range of 1 down to 1/16. A large leftover stock is counted faster than a
        // small one.
        float perSurplusDelay = MathUtil.RescaleClamped(myStockCards.Count, 1f, 28f, 1f, 1f / 16);
        
        // Each counted card is moved to this offset from the stock pile and hidden.
        Vector3 tempPos = myPlayField.stockPilePosition + new Vector3(-5.0f, 5.0f, 0);
        // Starting at Count when the game was lost makes the loop run zero times, so surplus is
        // only awarded on a win. On a win with 5 cards left, indices 0 to 4 are each scored.
        int start = wonGame ? 0 : myStockCards.Count;
        for (int i = start; i < myStockCards.Count; ++i)
        {
            Card card = myStockCards[i];
            
            // The card's index in the surplus is passed to the scoring table, so the bonus depends
            // on its position.
            float bonus = GetScoringTable().GetStockBonus(i, logicOnly);

            if (!logicOnly)
            {
                // Floating text stays up for 2.5 times the per-card delay on every card except the
                // last, which gets a fixed 1.5 seconds.
                if (i + 1 < myStockCards.Count)
                {
                    textDurationOverride = perSurplusDelay * 2.5f;
                }
                else
                {
                    textDurationOverride = 1.5f;
                }

                // Awards the tokens with floating text just above the card, offset by the UI
                // root's z scale. The label comes from the localized "surplus" text numbered from
                // 1, and the returned token count is added to stockBonus.
                long stockBonusInTokens = WinTokens(bonus, card.root.position + new Vector3(0, 0.5f, -0.2f) * uiRoot.localScale.z,
                                                   String.Format( Text.Inst[ "surplus" ], i + 1) + "\n[[tok]]{0:n0} !!");
                stockBonus += stockBonusInTokens;

				// Plays an extra sound on the ninth surplus card (index 8) only.
				if (i + 1 == 9)
					Jukebox.Inst.PlaySFX("SFX_dogBarkSlow", 1);

                card.root.localPosition = tempPos;
                card.SetVisible(false);

                // Pitch rises by 1/64 per card, starting from 0.8375. Index 0 gives 0.8375 and
                // index 10 gives 0.99375; from index 11 the value passes 0.99375 and is set to
                // 1.0.
                float pitch = 0.8375f + i * 0.015625f;
                if (pitch > 0.99375f)
                    pitch = 1.0f;
                Jukebox.Inst.PlaySFX("SFX_stockBonus", pitch);

                // Waits frame by frame until the accumulated deltaTime reaches perSurplusDelay, so
                // the pause follows real frame time.
                for (float t = 0.0f; t < perSurplusDelay; t += Time.deltaTime)
                    yield return null;
            }
            else
            {
                // Logic-only mode adds the same bonus with no movement, sound or waiting, so the
                // whole loop finishes without yielding.
                stockBonus += WinTokensLogicOnly(bonus);
            }
        }
    }
    #endregion
    //////////////////////
    #region class-LevelStreakMeter<i>

    public void StartStreakMeter()
    {
        // Stops any meter sequence already running, so only one DoRunStreakMeter instance updates
        // the bars at a time.
        if (streakMeterCoro != null)
        {
			UpdateMgr.Inst.StopSequence(streakMeterCoro);
            streakMeterCoro = null;
        }

        // get the pieces of the meter
        if ( streakAnimPlayer )
        {
            Transform target = streakAnimPlayer.transform;

            // The streakBar transform is found as a sibling of the animation player, so the field
            // is not reassigned when the player has no parent.
            if ( target.parent )
            {
                streakMeterScalerRoot = target.parent.Find( "streakBar" );
            }

            // The three bar transforms are found by path under the player. Find returns null for a
            // path that does not exist.
            streakBar1Root = target.Find( "Back/Bar1" );
            streakBar2Root = target.Find( "Back/Bar2" );
            streakBar3Root = target.Find( "Back/Bar3" );

            streakAnimPlayer.Action( "Play_meterDisplay" );
        }

        // The new sequence starts even when streakAnimPlayer is missing. In that case the bar
        // fields keep whatever values they held before.
        streakMeterCoro = UpdateMgr.Inst.StartSequence(DoRunStreakMeter());
    }

    #endregion


    ///////////////
    #region class-InGameBoosters<i>

    #region ShowInGameBoosters
    public void ShowInGameBoosters()
    {
        BoosterHUD boosterHud = BoosterHUD.Inst;
        if (boosterHud != null)
        {
            boosterHud.Show();

            PlayfieldData data = GetCurrentPlayfieldData();
            if (data != null)
            {
                // Slot power-ups 1 to 3 map onto buttons 0 to 2. They are only assigned when at
                // least three buttons exist, and null buttons are skipped one by one.
                if (boosterHud.boosterButtons.Length >= 3)
                {
                    if (boosterHud.boosterButtons[0] != null)
                        boosterHud.boosterButtons[0].SetPowerUpType(data.slot1PowerUp);
                    if (boosterHud.boosterButtons[1] != null)
                        boosterHud.boosterButtons[1].SetPowerUpType(data.slot2PowerUp);
                    if (boosterHud.boosterButtons[2] != null)
                        boosterHud.boosterButtons[2].SetPowerUpType(data.slot3PowerUp);
                }

                // Callbacks are wired whenever playfield data exists, even if the button array was
                // too short for the slot assignment above.
                SetUpBoosterCallbacks();
            }
        }
    }
    #endregion

    #endregion
    //--------------------------------------------
    #region class-TimedGame<i>
    System.Collections.IEnumerator DoLevelStarTimer()
    {
        // Both start at -1 so the first comparison differs and the display is written on the first
        // frame.
        int oldTime = -1;
        int newTime = -1;
       

        // With the MoreTime power-up active, input is blocked while 30 seconds are added and the
        // display counts up to the new total.
        if (IsPowerUpActive(PowerUp.PowerUpType.MoreTime))
        {
            checkInput = false;

            // The pending recovery record is cleared. GiveMoreTime runs as its own sequence only
            // when the power-up was purchased, not merely when it is active.
            PurchaseRecovery.ClearPowerUp(PowerUp.PowerUpType.MoreTime);
            if (IsPowerUpPurchased(PowerUp.PowerUpType.MoreTime))
            {
                UpdateMgr.Inst.StartSequence(GiveMoreTime());
            }

            currentResultsTime += 30.0f;
            yield return WaitTimer.Wait(0.5f);

            // Computed after the wait from currentResultsTime, so the count-up covers exactly the
            // 30 added seconds. With 90 on the clock, it animates from 90 to 120 over about one
            // second of frames.
            float lerpStart = currentResultsTime - 30f;
            float lerpEnd = lerpStart + 30f;

            for (float t = 0.0f; t < 1.0f; t += Time.deltaTime)
            {
                newTime = (int)Mathf.Lerp(lerpStart, lerpEnd, t);
				// The timer text is only rewritten when the whole-second value changes.
				if ( newTime != oldTime )
				{
	                starTimerUI.SetTime( UIHelper.FormatTime( newTime ));
					oldTime = newTime;
				}
                yield return null;
            }
            newTime = (int)currentResultsTime;
			if ( newTime != oldTime )
			{
	            starTimerUI.SetTime( UIHelper.FormatTime( newTime ));
                oldTime = newTime;
            }
            checkInput = true;
            yield return WaitTimer.Wait(0.5f);
        }


        // Drops the fractional part of the remaining time so the countdown starts on a whole
        // second; for example, 59.7 becomes 59.
        oldTime = (int)currentResultsTime;
        currentResultsTime = oldTime;

        
        newTime = (int)currentResultsTime;
        yield return WaitTimer.Wait(0.5f);

        // Both ends hold the same truncated value here, so this second animation shows that value
        // for about one second.
        float lerpTimeStart = oldTime;
        float lerpTimeEnd = newTime;

        for (float t = 0.0f; t < 1.0f; t += Time.deltaTime)
        {
            newTime = (int)Mathf.Lerp(lerpTimeStart, lerpTimeEnd, t);
			if ( newTime != oldTime )
			{
	            starTimerUI.SetTime( UIHelper.FormatTime( newTime ));
				oldTime = newTime;
			}
            yield return null;
        }
        starTimerUI.SetTime(UIHelper.FormatTime((int)Mathf.Lerp(lerpTimeStart, lerpTimeEnd, 1.0f)));
        yield return WaitTimer.Wait(0.5f);

        
        oldTime = -1;
        // Counts down until the time reaches zero. While isGamePaused is set, no time is
        // subtracted but the loop still yields each frame. A small negative remainder is shown as
        // 0 because the int cast truncates toward zero.
        while (currentResultsTime > 0.0f)
        {
            if (!isGamePaused)
            {
                currentResultsTime -= Time.deltaTime;
                newTime = (int)currentResultsTime;
                if (newTime != oldTime)
                {
                    starTimerUI.SetTime(UIHelper.FormatTime(newTime));
                    oldTime = newTime;
                }
            }
            yield return null;
        }
    }
    #endregion
    ////////////////////
    #region class-Dispatcher Callbacks<i>
    public void StopTimers(Dispatcher sender = null)
    {
        ///pause dynamite animation as well
        
        if (isGamePaused)
            return;

        // The DoLevelStarTimer countdown reads this flag every frame and stops subtracting while
        // it is set. The early return above makes a second call do nothing.
        isGamePaused = true;

        if(myPlayablePFCards == null)
			return;
		
        foreach (Card card in myPlayablePFCards)
        {
            // Only dynamite hazards have their animation paused; other cards keep animating.
            if (card.cardType == Card.CardType.HazardDynamite)
            {
                card.animPlayer.isPaused = true;
            }
            
        }
    }

    /// <summary>
    /// Mirrors StopTimers. It returns early unless the game is paused, then clears the flag so the
    /// countdown resumes, and unpauses dynamite animations while skipping null cards.
    /// </summary>
    public void StartTimers(Dispatcher sender = null)
    {
        if (!isGamePaused)
            return;

        ///need to turn back on the dynamite animation
        isGamePaused = false;

        if (myPlayablePFCards == null)
            return;

        foreach (Card card in myPlayablePFCards)
        {
            if (card != null && card.cardType == Card.CardType.HazardDynamite)
            {
                card.animPlayer.isPaused = false;
            }
                
        }
    }

    public void OnDismissTokenStore(Dispatcher sender = null)
    {
        // Re-enables clicks on the more-cards group only when it is still showing after the token
        // store closes.
        if (HudBottomController.Inst.moreCardsGrp.IsShowing)
        {
            HudBottomController.Inst.moreCardsGrp.EnableClick();
        }
    }
    #endregion
    /////////////////
    #region class-ScoringTable<i>
	public long GetCompletionBonusBenefitDelta(long completionBonus)
    {
        // Returns only the extra amount that a completion-bonus multiplier adds, or 0 when no such
        // benefit exists. A bonus of 1000 with percVal 1.5 rounds to 1500, giving 500.
        var completionBonusBenefit = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_COMPLETION_BONUS);
        if (null != completionBonusBenefit)
        {
            float doubleCompletionBonus = completionBonus;
            long  modifiedCompletionBonus = Mathf.RoundToInt(doubleCompletionBonus * completionBonusBenefit.percVal);
            return modifiedCompletionBonus - completionBonus;
        }
        return 0;
    }

    /// <summary>
    /// Performs the same calculation for the streak bonus: 200 with percVal 2 gives 400 - 200 =
    /// 200.
    /// </summary>
    public long GetStreakBonusBenefit(long streakBonus)
    {
        var streakBonusBenefit = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_STREAK_BONUS);
        if (null != streakBonusBenefit)
        {
            float doubleStreakBonus = streakBonus;
            long modifiedStreakBonus = Mathf.RoundToInt(doubleStreakBonus * streakBonusBenefit.percVal);
            return modifiedStreakBonus - streakBonus;
        }
        return 0;
    }
    #endregion
    //////////////////
    #region class-LevelMenu-LevelStatus<i>
	
    /// <summary>Destroys the gameobjects the TriPeaks game creates, to start fresh</summary>
    public static void RestartApp()
    {
        // The socket-kick path is only considered when an instance exists, it has hooked the
        // user-deactivated event, and restarting from deactivation is not disabled.
        bool useSocketKick = Inst && Inst.hookedUserDeactivated && !disableRestartFromUserDeactivate;
        var ralteroApp = RalteroApplication.Instance;
        // With a user service and an active user, the user is logged out; otherwise useSocketKick
        // is forced off. When useSocketKick stays true, this method does not call
        // restartGameInternal itself.
        if (ralteroApp != null && ralteroApp.HasService(typeof(IUserService)) && ralteroApp.ActiveUser != null)
        {
            var userService = ralteroApp.UserService;
            userService.Logout();
        } // if no user, no auth necessary, just restart
        else
        {
            useSocketKick = false;
        }
        if (!useSocketKick)
            restartGameInternal();
    }

    private static void restartGameInternal()
    {
        // Sets the state to Running on each pass until it is no longer Paused, so teardown happens
        // in a running state.
        while (RalteroApplication.Instance != null && RalteroApplication.Instance.ApplicationState == RalteroApplicationState.Paused)
        {
            RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Running;
        }
        HardwareEventsUtils.Reset();
        TripeaksTextureUnloader.disableUnloading = true;

        // Removes the instance's user-service handlers when a TriPeaks instance exists.
        if (Inst) Inst.restartGameInternalTripeaks();

        GAENetworkUtil.Inst = null;

        PlayerNetwork.Inst = null;

        if (SyncDataNetwork.Inst != null)
            SyncDataNetwork.Inst.Reset();

        UnityEngine.Object.Destroy(GameObject.Find("TimerEventService - StoreService.LoadProducts"));

        GameObject.Find("shared").transform.parent = null;

        currentLevelText = 1; 
        
        myActivePowerUps = PowerUp.PowerUpType.None;

        Jukebox.Inst.PauseMusic(true);

        // Destroys UpdateMgr.Inst first, then every UpdateMgr found in the scene. When an
        // UpdateMgr is alone on its GameObject, the whole object is destroyed with it.
        DestroyComponent_AndGoIfAlone(UpdateMgr.Inst);
        foreach (UnityEngine.Object uo in UnityEngine.Object.FindObjectsOfType(typeof(UpdateMgr)))
        {
            UpdateMgr updateMgr = (UpdateMgr)uo;
            DestroyComponent_AndGoIfAlone(updateMgr);
        }

        // Clears the static state kept by each listed helper, and unloads LazyAsset and asset
        // bundle content before the reload.
        SyncDataNamespace.StaticCleanup();
        Lvl.Utils.Threading.JobManager.StaticCleanup();
        Ixviro.V1_1.GameEnvironment.StaticCleanup();
        Ixviro.V1_1.ReflectionUtil.StaticCleanup();
        Ixviro.V1_1.ObjectByPath.StaticCleanup();
        SceneHelper.StaticCleanup();
        DownloadProgressTracker.StaticCleanup();
        TripeaksIAPManager.StaticCleanUp();
        TripeaksAnalyticsV2.StaticCleanup();
        ShareAppHudButtonUICtrl.StaticCleanup();
        LazyAsset.UnloadAll();
        IxviroAssetBundleManager.UnloadAll();

        // A culling mask of 0 stops the main camera from drawing any layer during the frames left
        // before the scene switches.
        Camera c = Camera.main;
        if (c)
        {
            c.cullingMask = 0;
        }
        // Both static flags are set just before the scene at build index 0 is loaded, so code
        // running during and after the load can read them.
        justRestarted = true;
        intentionallyDestroyingGame = true;
        SceneManager.LoadScene(0);
    }

    private void restartGameInternalTripeaks()
    {
        // Setting Unavailable blocks every later ShowErrorRestartDialog call. The handlers are
        // removed so user deactivation and session timeout no longer reach this instance, and
        // clearing hookedUserDeactivated keeps RestartApp from choosing the socket-kick path.
        errorDialogState = ErrorDialogState.Unavailable;
        RalteroApplication.Instance.UserService.UserDeactivated -= HandleUserDeactivated;
        RalteroApplication.Instance.UserService.SessionTimeout -= HandleSessionTimeout;
        hookedUserDeactivated = false;
    }

    private static void DestroyComponent_AndGoIfAlone(Component c)
    {
        if (c)
        {
            GameObject go = c.gameObject;
            // GetComponents includes the Transform, so a count of 2 or less means this component
            // is the only other one and the whole GameObject is destroyed. Otherwise only the
            // component is destroyed.
            bool alone = go.GetComponents(typeof(Component)).Length <= 2;
            UnityEngine.Object.Destroy(alone ? (UnityEngine.Object)go : c);
        }
    }

    private enum ErrorDialogState
    {
        Available = 0,

        // only one error dialog. 
        Error = 1,

        // fatal dialog only has restart button
        Fatal = 2,

        // no dialogs, silently die
        Unavailable = 3, 
    }

    /// <summary>
    /// Logs debugMsg as a restart warning and shows the error dialog with the asset-download
    /// message. Passing an empty ignoreBtn makes the dialog fatal.
    /// </summary>
    public CoroutineHandle ShowAssetDownloadErrorRestartDialog(string ignoreBtn = "error_cancel", string debugMsg = "...")
    {
        TPL.Warn(debugMsg, TPL.Topic.RESTART);
        return ShowErrorRestartDialog("error_assetdownload_msg", ignoreBtn, "error_restart", "error");
    }

    public CoroutineHandle ShowErrorRestartDialog(
        string msg,
        string ignoreBtn = "error_ignore",
        string restartBtn = "error_restart",
        string title = "error")
    {
        // A missing ignore button means a fatal, restart-only dialog. Nothing replaces a fatal
        // dialog, and Unavailable suppresses every dialog. A second error cannot replace an open
        // error, but a fatal dialog can: Error followed by Fatal shows the fatal dialog, while
        // Fatal followed by Error returns null.
        var newState = (string.IsNullOrEmpty(ignoreBtn)) ? ErrorDialogState.Fatal : ErrorDialogState.Error;
        if (errorDialogState == ErrorDialogState.Fatal)
        {
            return null;
        }
        if (errorDialogState == ErrorDialogState.Error && newState == ErrorDialogState.Error)
        {
            return null;
        }
        if (errorDialogState == ErrorDialogState.Unavailable)
        {
            return null;
        }
        // The state is claimed before the dialog exists, so further calls are filtered while
        // waiting for GenericDialog.
        errorDialogState = newState;

        // only if genericdialog exists, else wait for it
        if (GenericDialog.Inst)
            return InternalShowErrorRestartDialog(newState, title, msg, restartBtn, ignoreBtn);
        else
            return UpdateMgr.InstGuaranteed.StartSequence(
                    DoShowErrorRestartDialogWhenGenericDialogExists(newState, title, msg, restartBtn, ignoreBtn));
    }

    IEnumerator DoShowErrorRestartDialogWhenGenericDialogExists(ErrorDialogState newState, string title, string msg, string restartBtn, string ignoreBtn)
    {
        // Polls once per frame until GenericDialog exists. The `this` check keeps a destroyed
        // TriPeaks from showing the dialog.
        while (!GenericDialog.Inst)
        {
            yield return null;
        }
        if (this)
        {
            yield return InternalShowErrorRestartDialog(newState, title, msg, restartBtn, ignoreBtn);
        }
    }

    /// <summary>
    /// Callers must be sure that GenericDialog exist already, because InternalShowErrorRestartDialog must not return null
    /// </summary>
    CoroutineHandle InternalShowErrorRestartDialog(ErrorDialogState newState, string title, string msg, string restartBtn, string ignoreBtn)
    {
        // The download tracker is shown with the dialog and hidden again in either callback before
        // the choice is acted on.
        DownloadProgressTracker.Show();

        if (newState == ErrorDialogState.Fatal)
        {
            // Fatal dialogs offer only the restart button, so their callback always restarts.
            return GenericDialog.Inst.Alert(title, msg, restartBtn, delegate
            {
                DownloadProgressTracker.Hide();
                RestartApp();
            });
        }
        else
        {
            return GenericDialog.Inst.Confirm(title, msg, restartBtn, ignoreBtn, delegate(bool yes)
            {
                DownloadProgressTracker.Hide();
                if (yes)
                {
                    RestartApp();
                }
                else
                {
                    // Declining sets the state back to Available so a later error can show a
                    // dialog. The `this` check covers an instance destroyed while the dialog was
                    // open.
                    if (this) errorDialogState = ErrorDialogState.Available;
                }
            });
        }

    }


    /////////////
    public void OnPregameScreenHide(Dispatcher sender)
    {
        // For tracks that are not map tracks, the view index is trackId minus 1, so trackId 3
        // makes bonusViews[2] clickable. Indexes at or beyond the array length are skipped.
        if (!PlayfieldDataDB.IsMapTrack(trackId))
        {
            int trackIndex = trackId - 1;
            if (trackIndex < bonusViews.Length)
            {
                euView view = bonusViews[trackIndex];
                view.MakeClickable(this);
            }
        }

        // Also hides the dialog controller if it is currently showing.
        if (PeleDialogUIController.Inst != null &&
            PeleDialogUIController.Inst.IsShowing())
        {
            PeleDialogUIController.Inst.Hide();          
        }
    }

    #endregion
    ////////////////////
    #region class-TryExpiredPromotions<i>

    void PeleDialogClickHandler(PerkFtueCfgDB.PerkFtueCfg cfg, object extraData = null)
    {
        // Passes LoadAndCall a callback that hides the controller and then calls FinishShow on it.
        PeleDialogUIController.LoadAndCall(
                delegate (PeleDialogUIController inst)
                {
                    inst.Hide();
                    inst.FinishShow();
                },
                false
            );
    }
    
    #endregion
    ////////////////////
    #region class-QuitGame<i>
    private void OnBackButton()
    {
        // Any exception from either branch is caught and dropped, so nothing propagates out of
        // this handler.
        try
        {
            // in game?
            if (isPlayingGame)
            {
                // During play, the back button quits through the TriPeaksRalteroButtons instance
                // if one exists.
                if(TriPeaksRalteroButtons.Inst != null)
                    TriPeaksRalteroButtons.Inst.QuitGame(null);
            }
            // main menu
            else
            {
                // quitDialogShowing stops a second quit dialog from stacking. It is cleared in the
                // callback whichever button is chosen, and Quit runs only when the player
                // confirms.
                if(quitDialogShowing)
                    return;

                quitDialogShowing = true;

                if (GenericDialog.Inst != null)
                {
                    GenericDialog.Inst.Confirm(string.Empty, "quit_msg", "quit_quit", "quit_cancel",
                    delegate (bool value)
                    {
                        quitDialogShowing = false;

                        if (value)
                        {
                            UpdateMgr.Inst.StartSequence(QuitGame.Quit());
                        }
                    });
                }
            }
        }
        catch (Exception) { }
    }

    #endregion


    ////////////////////
    #region class-PowerUp<i>

    public bool IsPowerUpActive(PowerUp.PowerUpType powerUpType)
    {
        // True only when every bit of powerUpType is set in myActivePowerUps, so a combined mask
        // needs all of its parts active.
        return (myActivePowerUps & powerUpType) == powerUpType;
    }

    public bool IsPowerUpPurchased(PowerUp.PowerUpType powerUpType)
    {
        // A pending PurchaseRecovery record counts as purchased before the saved flags are
        // checked. Either source with all the requested bits set returns true.
        if ((PurchaseRecovery.powerup&powerUpType) == powerUpType)
            return true;
        return (savedData.powerUpPurchased & powerUpType) == powerUpType;
    }

    #endregion


    #region class-Vessel<i>
    public void checkInputOn(Dispatcher sender = null)
    {
        checkInput = true;
    }

    public void checkInputOff(Dispatcher sender = null)
    {
        checkInput = false;
    }
    #endregion
}

#region class-TriPeaksAnalyticsHelper

public class TriPeaksAnalyticsHelper : ReloadableMonoBehaviour
{
    /// <summary>
    /// The explicit add and remove accessors forward to the private delegate declared further down,
    /// so subscribers are stored in onTokenBundlePurchaseSuccessful_backingField.
    /// </summary>
    public event Delegates.ActionWithReturn<int,int> onTokenBundlePurchaseSuccessful
    {
        add { onTokenBundlePurchaseSuccessful_backingField += value; }
        remove { onTokenBundlePurchaseSuccessful_backingField -= value; }
    }

    public string currentLevelText = string.Empty;
    public string recordBoostPurchaseProductID = string.Empty;

    public const string KEY = "TriPeaksAnalyticsHelperSavedData";

    /// <summary>
    /// Static, so the counters loaded by Initialize are shared across instances.
    /// </summary>
    public static TriPeaksAnalyticsHelper.SavedData savedData;

    [NonSerialized]
    public bool isReady;


    public string lastFindClubOption = string.Empty;

    public static readonly string RECOMMENDED = "recommnded";
    public static readonly string FRIENDS = "friends";
    public static readonly string SEARCH = "search";

    private static TriPeaksAnalyticsHelper sInst;
    /// <summary>
    /// Creates an immortalized GameObject with this component on first access. During application
    /// quit it returns null instead of creating a new object.
    /// </summary>
    public static TriPeaksAnalyticsHelper Inst
    {
        get
        {
            if (sInst == null)
            {
                if( UpdateMgr.isQuitting )
                {
                    return null;
                }
                var go = new GameObject("TriPeaksAnalyticsHelper");
                SceneHelper.Immortalize(go);
                // AddComponent runs Awake right away on the new active object, which already sets
                // sInst and calls Initialize. The assignment and Initialize here repeat that work,
                // and the isReady guard turns the second Initialize into a no-op.
                sInst = go.AddComponent<TriPeaksAnalyticsHelper>();
                sInst.Initialize();
            }
            return sInst;
        }
    }

    #region reload statics
    public static int levelInSessionCounter = 0;
    #endregion

    #region ctor/dtor
    /// <summary>
    /// A second instance destroys its whole GameObject, whereas TriPeaksActiveGameInfo removes only
    /// the component.
    /// </summary>
    void Awake()
    {
        if (sInst == null)
        {
            sInst = this;
            Initialize();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        if (sInst == this)
        {
            sInst = null;
        }
    }
    #endregion

    /// <summary>
    /// this happens in awake, but if necesary earlier, game can call
    /// </summary>
    public void Initialize()
    {
        // The isReady guard means the GamePrefs load runs once per instance, whether Awake or the
        // Inst getter gets here first.
        if (isReady) return;


        GamePrefs.Load( ref savedData );

        isReady = true;
    }

    private Delegates.ActionWithReturn<int,int> onTokenBundlePurchaseSuccessful_backingField;

    public class SavedData : IStorable, IStorableRoot
    {
        public int totalTimesVolcanoCardUsed;
        public int totalTimesWildCardUsed;
        public int totalTimesUndoUsed;
        public int totalTimesMoreStockCardsUsed;
        public long totalAmountTokensPurchased;
        public long totalAmountDollarsSpentInCents; // should only set by AddToTotalSpentInCents
        public int totalTimesFreeChestMainButtonClicked;
        public int totalTimesFreeTokensCollected;
        public int totalTimesFacebookMainButtonClicked;
        public int totalTimesFacebookAskHelpClicked;
        public int totalTimesFacebookHelpOthersClicked;
        public int totalTimesFacebookCollectTokens;
        public int totalTimesVideosWatched;
        public int totalTimesCrossPromoGoClicked;
        public int totalTimesCrossPromoNoClicked;
        
        void IStorableRoot.GetInfo( out string key )
        {
            key = TriPeaksAnalyticsHelper.KEY;
        }

        public object Clone()
        {
            // All fields are value types, so MemberwiseClone yields an independent copy.
            return MemberwiseClone();
        }

        /// <summary>
        /// Adds to the lifetime total and, when current leaderboard event data is available, to
        /// that event's spend as well. A 499-cent purchase raises both by 499.
        /// </summary>
        public void AddToTotalSpentInCents(int cents)
        {
            totalAmountDollarsSpentInCents += cents;
            var eventData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
            if (eventData != null)
            {
                eventData.eventSpent += cents;
            }
        }
    }
}

#endregion
