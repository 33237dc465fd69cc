/*
 * Keeps the player's VIP state in synced fields: level, lifetime points, points earned toward the
 * current level, a progress flag, the expiration timestamp, and the last daily basic and premium
 * access times. Inst loads the namespace through GamePrefs on first access, hooks the
 * sync-complete event and runs PostDeserialization. The adders and progress setters change nothing
 * when VIPManager reports VIP unavailable; the reset methods skip that check. Integer fields
 * change only through ApplyDelta, so each reset applies the negative of the current value.
 */
using System;
using Ixviro.V1_1;
using Raltero.Api;

public class VIPSyncNamespace : SyncDataPlayerNamespace {

	public SyncPrimitiveData<string> dailyBasicVIPLastAccessTime = new SyncPrimitiveData<string>();

	public SyncPrimitiveData<string> dailyPremiumVIPLastAccessTime = new SyncPrimitiveData<string>();

	public SyncIntData level = new SyncIntData();

	public SyncIntData points = new SyncIntData();

	public SyncPrimitiveData<string> vipTimestamp = new SyncPrimitiveData<string>();

	public SyncIntData currlevelPtsEarned = new SyncIntData();
	public SyncBoolData isCurrProgressSet = new SyncBoolData();


	private static VIPSyncNamespace inst;

	public enum VIPBenefitTypes : int {

		BASIC,
		PREMIUM,
	}

	/// <summary>
	/// Loads lazily, and subscribes only when the load yields an instance; a null result is retried
	/// on the next access.
	/// </summary>
	public static VIPSyncNamespace Inst {
		get {
			if (inst == null) {
				GamePrefs.Load<VIPSyncNamespace> (ref inst);
				
				if(inst!=null){
					inst.onSyncServerDataComplete += inst.HandleonSyncServerDataComplete;
					
					inst.PostDeserialization();
				}
			}
			
			return inst;
		}
	}

	private void HandleonSyncServerDataComplete ()
	{
	}


	/// <summary>
	/// Returns DateTime.MinValue when no timestamp is stored; otherwise it parses the string as
	/// UTC.
	/// </summary>
	public DateTime GetVIPExpirationTime{
		get{
			string vipTimestampStr = vipTimestamp.Data;
			if(vipTimestampStr == null) return DateTime.MinValue;

			return TimeUtils.GetDateTimeFromString(vipTimestampStr, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);

		}
	}

	public void AddToLifetimeVIPPoints(int points, string source) {
		if (!VIPManager.IsVIPAvailable ())
			return;

		if (points <= 0)
			return;
		
		// this.points is the synced field, shadowed here by the points parameter; zero and
		// negative amounts are ignored above.
		this.points.ApplyDelta (points);
	}

	/// <summary>
	/// Replaces the stored timestamp instead of adding to it; a null or empty string is ignored.
	/// </summary>
	public void AddToExpirationTime(string datetime) {
		if (!VIPManager.IsVIPAvailable ())
			return;

		if (string.IsNullOrEmpty (datetime))
			return;

		vipTimestamp.Data = datetime;
	}
	
	public void AddToVIPLevel(int number) {
		if (!VIPManager.IsVIPAvailable ())
			return;

		if (number <= 0)
			return;

		// Rejects the whole increment when it would pass the configured level count: with 5
		// levels, level 4 plus 2 is dropped rather than capped at 5.
		if (number + GetVIPLevel () > VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS)
			return;
		
		level.ApplyDelta (number);
	}

	public void AddToCurrentLevelProgress(int pts) {
		if (!VIPManager.IsVIPAvailable ())
			return;

		// Unlike the other adders, pts may be zero or negative.
		currlevelPtsEarned.ApplyDelta (pts);
	}

	public void MarkCurrentProgressFlag(bool flag) {
		if (!VIPManager.IsVIPAvailable ())
			return;

		isCurrProgressSet.Enabled = flag;
	}

	public int GetLifeTimeVIPPoints() {
		return points.Data;
	}	

	public int GetCurrentLevelProgress() {
		return currlevelPtsEarned.Data;
	}

	public int GetVIPLevel() {
		return level.Data;
	}

	public bool IsCurrentProgressSet() {
		return isCurrProgressSet.Enabled;
	}

	public void ResetAndSetCurrentLevelPts(int pts) {
		if (!VIPManager.IsVIPAvailable ())
			return;

		// Brings the counter to 0 before adding pts: a value of 40 with pts 15 applies -40 then
		// +15, ending at 15.
		currlevelPtsEarned.ApplyDelta (-currlevelPtsEarned.Data);
		currlevelPtsEarned.ApplyDelta (pts);
	}

	public void ResetLevel() {
		level.ApplyDelta(-level.Data);
    }

	public void ResetPoints() {
		points.ApplyDelta(-points.Data);
    }

	public void ResetCurrentLevelProgFlag() {
		isCurrProgressSet._FORCE_CHANGE_VALUE(false);
	}

	/// <summary>
	/// Clears level, points, progress and timestamp; the progress flag and the daily access times
	/// are left unchanged.
	/// </summary>
	public void ResetSyncData() {
		level.ApplyDelta (-level.Data);
		points.ApplyDelta (-points.Data);
		currlevelPtsEarned.ApplyDelta (-currlevelPtsEarned.Data);
		vipTimestamp.Data = null;
    }

	public void MarkDailyVIPAccessTime(VIPBenefitTypes vipType) {
		DateTime dt = CurrentTime.Now();
		// Converted to Pacific time and stored as text through DateTime.ToString, whose format
		// follows the current culture.
		dt = TimeUtils.ConvertToPacificTime(dt, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
		switch (vipType) {
			case VIPBenefitTypes.BASIC:						
				dailyBasicVIPLastAccessTime.Data = dt.ToString ();
				break;
			case VIPBenefitTypes.PREMIUM:						
				dailyPremiumVIPLastAccessTime.Data = dt.ToString ();
				break;
		}
	}

	public string GetDailyVIPLastAccessTime(VIPBenefitTypes vipType) {
		switch (vipType) {
			case VIPBenefitTypes.BASIC:						
				return dailyBasicVIPLastAccessTime.Data;
			case VIPBenefitTypes.PREMIUM:						
				return dailyPremiumVIPLastAccessTime.Data;
		}
		// Any value outside the two enum members returns null.
		return null;
	}

}
