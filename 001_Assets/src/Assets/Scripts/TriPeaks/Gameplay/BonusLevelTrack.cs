using Raltero.Utils.Weak;
using UnityEngine;

/// <summary>
/// This class represents the save data for a track.
/// The "Master" version of this data - i.e. the definition of the tracks in our game
/// can be found at TripeaksGlobals.Inst.playfieldDataDB
/// </summary>
public class BonusLevelTrack : IStorable
{
	// trackId identifies the track in the playfieldDataDB
	[WeaklyStored]
	public int trackId = 0;

	public TriPeaks.LevelStatusData[] levelDatas = new TriPeaks.LevelStatusData[0];

	public BonusLevelTrack()
	{
	}

	public PlayfieldTrack PFTrack
	{
		get
		{
			return TripeaksGlobals.Inst.playfieldDataDB.GetTrack(this.trackId);
		}
	}

	public TriPeaks.LevelStatusData GetExistLevelData(int levelId)
	{
		var levelIdString = levelId.ToString();
		foreach (var levelData in this.levelDatas)
		{
			if (levelData.levelID == levelIdString)
			{
				return levelData;
			}
		}
		return null;
	}

	public TriPeaks.LevelStatusData GetExistLevelData(string levelId)
	{
		foreach (var levelData in this.levelDatas)
		{
			if (levelData.levelID == levelId)
			{
				return levelData;
			}
		}
		return null;
	}

	public string GetLockedReason()
	{
		var track = PFTrack;
		if (track == null)
		{
			Debug.LogWarning("invalid trackId: " + this.trackId);
			return string.Empty;
		}
		return track.GetLockedReason();
	}

	public object Clone()
	{
		var newTrack = new BonusLevelTrack();
		newTrack.trackId = this.trackId;
		newTrack.levelDatas = GamePrefs.CloneStorableArray<TriPeaks.LevelStatusData>(this.levelDatas);
		return newTrack;
	}
}
