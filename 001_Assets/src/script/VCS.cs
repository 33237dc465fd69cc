/*
 * Runs a timed free-token chest. Start loads the saved data. Each frame, Update compares the next
 * collection time with the synced clock, switches the chest between open and close only on
 * changes, and draws a countdown or "TAP". While the clock is unsynced, it shows "Sorry" and
 * starts one resync sequence. Collecting awards a bonus scaled toward the next level's entry cost,
 * moves the next time forward by intervalInMins and schedules a local notification. SavedData also
 * counts collections per day; once vcsCap is reached, the next time moves to the next day.
 */
using Ixviro.V1_0;
using EventStates = Ixviro.V1_1.EventStates;
using System.Collections;
using System;
using UnityEngine;

public class VCS : MonoBehaviour 
{
	public const string SAVE_KEY = "VCS_SAVED_DATA";

	public TriPeaks tripeaksGame;
	public EventStates vcsChestEventState;
	public TextField vcsText;
	public TextField[] priceTexts;

	[NonSerialized]
	public SavedData savedData;
	/// <summary>
	/// Holds the state from the last check, so ChangeStateTo is called only when the chest actually
	/// switches between open and close.
	/// </summary>
	private bool closedInPreviousFrame;

	/// <summary>
	/// Minimum award per collection, before the top-up toward the next level's entry cost.
	/// </summary>
	public int vcsBonus = 1000; //amountToAward 
	/// <summary>
	/// Upper limit on the award after the top-up.
	/// </summary>
	public int vcsMaxBonus = 4500;
	/// <summary>
	/// Number of collections allowed per calendar day before the timer moves to the next day.
	/// </summary>
	public int vcsCap = 10;
	public int intervalInMins = 1;

	[NonSerialized]
	public static VCS Inst;

	private bool isUpdatingTime = false;

	void Awake()
	{
		// A duplicate logs an error but still replaces Inst.
		if (VCS.Inst != null)
		{
			Debug.LogError("multiple singleton");
		}
		VCS.Inst = this;
	}

	void OnDestroy()
	{
		if (VCS.Inst == this)
		{
			VCS.Inst = null;
		}
	}

	void Start()
	{
        GamePrefs.Load(ref savedData);

        // Sets the starting state so the first Update does not play an open or close transition
        // that is not needed.
        if (savedData.GetNextCollectionTime(vcsCap) - CurrentTime.Now() > TimeSpan.Zero)
        {
            closedInPreviousFrame = true;
        }
        else
        {
            closedInPreviousFrame = false;
        }
	}

	private IEnumerator UpdateTime()
	{
		// The flag stays set until this sequence finishes, so Update starts at most one resync at
		// a time.
		if (isUpdatingTime)
		{
			yield break;
		}

		isUpdatingTime = true;

		yield return 5f;

		CurrentTime.Sync();

		yield return 25f;

		isUpdatingTime = false;
	}

	void Update()
	{
		if (!CurrentTime.IsSynched())
		{
			vcsText.DrawLocalizedText("Sorry", false);
			if (!UpdateMgr.isQuitting && !isUpdatingTime)
			{
				UpdateMgr.InstGuaranteed.StartSequence(null, UpdateTime(), SequenceType.RealTime);
			}
			return;
		}


		// Nothing is drawn until the saved data and the scene references exist.
		if (savedData == null || vcsChestEventState == null || vcsText == null) return;
		TimeSpan waitTime = savedData.GetNextCollectionTime(vcsCap) - CurrentTime.Now();

		if (waitTime.TotalSeconds > 0)
		{
			if (!closedInPreviousFrame)
			{
				vcsChestEventState.ChangeStateTo("close");
			}

			closedInPreviousFrame = true;
			// Uses the Hours component. For example, 1h 5m 3s is shown as "1:05:03" and 4m 7s as
			// "4:07".
			if (waitTime.Hours > 0)
			{
				vcsText.DrawLocalizedText(string.Format("{0:0}:{1:00}:{2:00}", waitTime.Hours, waitTime.Minutes, waitTime.Seconds), false);//hh:mm:ss
			}
			else
			{
				vcsText.DrawLocalizedText(string.Format("{0:0}:{1:00}", waitTime.Minutes, waitTime.Seconds), false);//mm:ss
			}
		}
		else
		{
			if (closedInPreviousFrame)
			{
				vcsChestEventState.ChangeStateTo("open");
			}

			closedInPreviousFrame = false;
            // "TAP" is drawn only when the chest is not in the "hide" state.
            if (vcsChestEventState.currentState != "hide")
            {
                vcsText.DrawLocalizedText("TAP", false);
            }
		}
	}

	public void VCSCollect(Dispatcher sender)
	{
		vcsChestEventState.ChangeStateTo("close");
		Jukebox.Inst.PlaySFX("SFX_streakCongrats", 1f);
		// The bonus is computed before the timer reset, using the player's coin count before the
		// award.
		int bonus = GetActualVcsBonus();
        tripeaksGame.WinTokensInt(bonus, vcsText.Root.position, string.Empty, -1f, true);

        //Reset time		
		savedData.SetNextCollectionTime(CurrentTime.Now() + TimeSpan.FromMinutes(intervalInMins));
		GameObject obj = new GameObject("CoinNotification");
		
		LNotification notifier = obj.AddComponent<LNotification>();
		
		notifier.title = "Solitaire";
		// The notification delay is in seconds, matching the collection interval.
		notifier.delay = intervalInMins * 60;
		notifier.message = Text.Inst["localnotification_bonuscoins"];
		notifier.Send(null);

        TriPeaksAnalyticsHelper.savedData.totalTimesFreeTokensCollected += 1;
        TripeaksAnalyticsV2.SendTokenAdjustEvent("free_tokens", bonus);
	}

	public bool IsTokenReady()
	{
        if (!CurrentTime.IsSynched())
            return false;

        if (savedData == null)
            return false;

        TimeSpan waitTime = savedData.GetNextCollectionTime(vcsCap) - CurrentTime.Now();

        if (waitTime.TotalSeconds > 0)
            return false;
                    
        return true;
				
	}

    /// <summary>
    /// Finds the first level that is not completed, starting from index 1, or the last level if all
    /// are completed. It then tops the bonus up so the player can afford that level's entry cost.
    /// For example, with entryCost 5000, 2000 coins and vcsBonus 1000, the difference is 2000, so
    /// the bonus is 1000 + (20 + 1) * 100 = 3100, below the cap of 4500.
    /// </summary>
    private int GetActualVcsBonus()
    {
        //计算vcs的最大奖励
        PlayfieldData[] playfieldDataArray = TripeaksGlobals.Inst.playfieldDataDB.playfieldDataDB;
        TriPeaks.LevelStatusData pSavedData;

        PlayfieldData useLevel = null;
        for (int i = 1; i < playfieldDataArray.Length; i++)
        {
            useLevel = (PlayfieldData)playfieldDataArray.GetValue(i);
            pSavedData = TriPeaks.savedData.GetExistingLevelStatus(i);
            if (pSavedData == null || pSavedData.completed == false)
                break;
        }

        long playerTokens = PlayerData.GetCoins();
        long difference = useLevel.entryCost - (playerTokens + vcsBonus);
        long bonusToAdd = vcsBonus;        
        if (difference > 0)
        {
            // Rounds the shortfall up to the next 100 and always adds at least 100. For example, a
            // difference of 2050 adds 2100.
            bonusToAdd += ((difference / 100) + 1) * 100;
        }

        int actualBonus = Mathf.Min((int)bonusToAdd, vcsMaxBonus);
        return actualBonus;
    }

	public void checkVCSStatus(Dispatcher sender) {
        if (priceTexts != null)
        {
            for (int i = 0; i < priceTexts.Length; ++i)
            {
                // The bonus is recomputed for each price text.
                priceTexts[i].DrawLocalizedText(GetActualVcsBonus().ToString(), true);
            }
        }

        // While the clock is unsynced, the chest is forced closed and shows "Sorry".
        if (! CurrentTime.IsSynched()) {
			vcsChestEventState.ChangeStateTo("close");
			vcsText.DrawLocalizedText("Sorry", false);
			return;
		}

		if(savedData!=null) {
			TimeSpan waitTime = savedData.GetNextCollectionTime(vcsCap) - CurrentTime.Now();
			if (waitTime.TotalSeconds > 0){
				vcsChestEventState.ChangeStateTo("close");
			} else {
				vcsChestEventState.ChangeStateTo("open");
			}	
		}
	}

	public void VCSOpenedAnalytics(Dispatcher sender)
	{
		TripeaksAnalyticsV2.SendUIEvent("vcs" ,"vcs_clicked");
	}

	public class SavedData : IStorable, IStorableRoot
	{
		/// <summary>
		/// The next collection time, stored as seconds after a fixed epoch.
		/// </summary>
		public double nextCollectionTime;
        /// <summary>
        /// The day of the month on which countInADay was last reset.
        /// </summary>
        public int currentCapDay;
        public int countInADay;
			
		void IStorableRoot.GetInfo(out string key)
		{
			key = SAVE_KEY;
		}

		public DateTime GetNextCollectionTime(int cap) 
		{
            DateTime currDate = CurrentTime.Now();				
            int day = currDate.Day;
            // A new day resets the count and saves straight away.
            if (day != currentCapDay) {
                currentCapDay = day;
                countInADay = 0;
                GamePrefs.Save(this, immediate : true);
            }	

            // Below the cap, the stored time is used. At the cap, the next time is midnight at the
            // start of the next local day.
            if (countInADay < cap) {
                return new DateTime(2000, 1, 1) + TimeSpan.FromSeconds(nextCollectionTime);
            }
            DateTime tmrwNextCollectionTime = DateTime.Today.AddDays(1);
            return tmrwNextCollectionTime;
        }
            
		public void SetNextCollectionTime(DateTime next)
		{
			TimeSpan diff = next - new DateTime(2000, 1, 1);

			nextCollectionTime = diff.TotalSeconds;
            // Each collection counts toward the daily cap.
            countInADay++;
			GamePrefs.Save(this, immediate : true);
		}

		/// <summary>
		/// A shallow memberwise copy of the three fields.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}

}
