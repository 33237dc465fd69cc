using System;
using UnityEngine;

public class PlayfieldDataDB : ScriptableObject
{
	public const int MAIN_TRACK_ID = 0;
	public const int EXPERT_TRACK_ID = 1;
	public const int RALTERO_TRACK_ID = 2;
	public const int BASH_TRACK_ID = 3;
	public const int TIKISKIES_TRACK_ID = 4;
	public const int TIKISEAS_TRACK_ID = 5;
	public const int NUM_TRACKS = 6;

	[Serializable]
	public class SmartEntryCostConfig
	{
		// coins the player may hold before the entry cost grows
		public long smartEntryCostStartPoint;
		public float smartEntryCostTaxRate;
	}

	// the main track's levels, level n at n - 1
	public PlayfieldData[] playfieldDataDB = new PlayfieldData[0];
	public PlayfieldTrack[] bonusTracks = new PlayfieldTrack[0];
	public SmartEntryCostConfig smartEntryCostConfig = new SmartEntryCostConfig();

	public static int MAIN_TRACK_LEVEL_COUNT
	{
		get { return TripeaksGlobals.Inst.playfieldDataDB.GetTrackLevelCount(MAIN_TRACK_ID); }
	}

	public static int TIKISKIES_TRACK_LEVEL_COUNT
	{
		get { return TripeaksGlobals.Inst.playfieldDataDB.GetTrackLevelCount(TIKISKIES_TRACK_ID); }
	}

	public static bool IsMapTrack(int trackId)
	{
		return trackId == MAIN_TRACK_ID || trackId == TIKISKIES_TRACK_ID || trackId == TIKISEAS_TRACK_ID;
	}

	public PlayfieldTrack GetTrack(int trackId)
	{
		foreach (PlayfieldTrack track in bonusTracks)
		{
			if (track.trackId == trackId)
			{
				return track;
			}
		}
		return null;
	}

	public PlayfieldTrack GetTrackByUnlockLevel(int level)
	{
		foreach (PlayfieldTrack track in bonusTracks)
		{
			if (track.unlockType == PlayfieldUnlockType.LEVEL && track.unlockValue == level)
			{
				return track;
			}
		}
		return null;
	}

	public int GetTrackLevelCount(int trackId)
	{
		if (trackId == MAIN_TRACK_ID)
		{
			return playfieldDataDB.Length;
		}
		PlayfieldTrack track = GetTrack(trackId);
		return track == null ? 0 : track.NumAvailableLevels;
	}

	public SmartEntryCostConfig getRightSmartEntryCostConfig()
	{
		return smartEntryCostConfig;
	}
}
