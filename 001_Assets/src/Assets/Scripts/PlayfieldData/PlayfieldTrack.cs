using System;
using UnityEngine;

public enum PlayfieldUnlockType
{
	LEVEL,
	STAR_COUNT
}

[Serializable]
public class PlayfieldTrack
{
	public int trackId;
	public PlayfieldUnlockType unlockType;
	// the main track level to complete, or the gold stars to collect
	public int unlockValue;
	public PlayfieldData[] playfieldDatas = new PlayfieldData[0];

	private const string LEVELS_SEEN_KEY = "PlayfieldTrackLevelsSeen_";

	public int NumAvailableLevels
	{
		get { return playfieldDatas == null ? 0 : playfieldDatas.Length; }
	}

	public bool IsUnlocked()
	{
		if (unlockType == PlayfieldUnlockType.STAR_COUNT)
		{
			return PlayerInfoUtil.GetGoldStarCount() >= unlockValue;
		}
		if (unlockValue <= 0)
		{
			return true;
		}
		if (TriPeaks.savedData == null)
		{
			GamePrefs.Load(ref TriPeaks.savedData);
		}
		TriPeaks.LevelStatusData lsd = TriPeaks.savedData.GetExistingLevelStatus(unlockValue);
		return lsd != null && lsd.completed;
	}

	public string GetLockedReason()
	{
		if (unlockType == PlayfieldUnlockType.STAR_COUNT)
		{
			return string.Format(Text.Inst["bonus_levels_locked_stars"], unlockValue);
		}
		return string.Format(Text.Inst["bonus_levels_locked_level"], unlockValue);
	}

	public void BonusOpened()
	{
		TripeaksAnalyticsV2.SendUIEvent("bonus_track", "open", trackId.ToString());
	}

	public CoroutineHandle ShowUnlockedMessage()
	{
		return GenericDialog.Inst.Alert(Text.Inst["bonus_levels_unlocked_title"], Text.Inst["bonus_levels_unlocked_msg"]);
	}

	// tells the player once when the track has got levels since the last time it was shown
	public void ShowMoreLevelsAvailableMessage()
	{
		int seen = PlayerPrefs.GetInt(LEVELS_SEEN_KEY + trackId, 0);
		if (seen != 0 && seen < NumAvailableLevels)
		{
			GenericDialog.Inst.Alert(Text.Inst["bonus_levels_more_title"], string.Format(Text.Inst["bonus_levels_more_msg"], NumAvailableLevels - seen));
		}
		if (seen != NumAvailableLevels)
		{
			PlayerPrefs.SetInt(LEVELS_SEEN_KEY + trackId, NumAvailableLevels);
		}
	}
}
