/*
 * Models the game's islands: each IslandInfo covers a range of level numbers on one track and
 * works out from saved level progress whether that range is enabled, unlocked, in progress or
 * purchasable, the level to resume at, and its star counts. Map tracks read per-level status by
 * track and level number, while other tracks read a per-track BonusLevelTrack record. Sector
 * configs from IslandSectorCfgDB can shorten an island, capping the last playable level below
 * endLevelNum. The single IslandManager component holds the islandInfos array and answers lookups
 * by track, island ID or level number, and it also starts the new-world loading sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IslandManager : MonoBehaviour
{
	/// <summary>
	/// Per-island settings set in the inspector; every status property is computed from saved data
	/// on each read, so nothing is cached here.
	/// </summary>
	[System.Serializable]
	public class IslandInfo
	{
		[System.Serializable]
		public class IslandSectorInfo
		{
			public int sectorId = 1;
			public int sectorEndLevelNum = 15;
		}

		public string islandName;
		public int trackID;
		public int islandID;
		public int startLevelNum;
		public int endLevelNum;
		public int newWorldMapScrollRectX;
		public int endCutSceneIndex;
		public bool comingSoon; // the island is unlocked but not in progress

		/// <summary>
		/// Tracks that are not map tracks are always enabled. A map-track island is enabled when
		/// the island config lists its ID for the track, or when its first level has already been
		/// started, so an island the player has entered stays enabled even if the config drops it.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				// is progression based track: main or bonus
				if (!PlayfieldDataDB.IsMapTrack(trackID))
				{
					return true;
				}

				int[] enabledIslandIDs = TripeaksGlobals.Inst.islandCfg.GetEnabledIslandIDs(this.trackID);
				foreach (int enabledIslandID in enabledIslandIDs)
				{
					if (enabledIslandID == this.islandID)
					{
						return true;
					}
				}
				TriPeaks.LevelStatusData levelStatus = TriPeaks.savedData.GetExistingLevelStatus(this.trackID, this.startLevelNum);
				if (levelStatus != null && levelStatus.timesStarted > 0)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Locked islands are never in progress. On a map track the island stays in progress until
		/// every level from startLevelNum to endLevelNum has a completed status, and a missing
		/// status counts as unfinished; islands on other tracks stay in progress once unlocked.
		/// </summary>
		public bool IsInProgress
		{
			get
			{
				if (!IsUnlocked)
				{
					return false;
				}

				if (PlayfieldDataDB.IsMapTrack(this.trackID))
				{
					for (int i = this.startLevelNum; i <= this.endLevelNum; i++)
					{
						TriPeaks.LevelStatusData levelStatus = TriPeaks.savedData.GetExistingLevelStatus(this.trackID, i);
						if (levelStatus == null)
						{
							return true;
						}
						if (!levelStatus.completed)
						{
							return true;
						}
					}
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Returns -1 for a locked island. On a map track this is the first level with no status or
		/// an unfinished one, capped by the sector config: with levels 16–30, 16–20 completed and
		/// LastAvailableLevelNum 18, it returns 18; with every level done it returns endLevelNum.
		/// </summary>
		public int CurrentLevelNum
		{
			get
			{
				if (!IsUnlocked)
				{
					return -1;
				}

				if (PlayfieldDataDB.IsMapTrack(this.trackID))
				{
					for (int i = this.startLevelNum; i <= this.endLevelNum; i++)
					{
						TriPeaks.LevelStatusData levelStatus = TriPeaks.savedData.GetExistingLevelStatus(this.trackID, i);
						if (levelStatus == null || (levelStatus != null && !levelStatus.completed))
						{
							//should cap the result to MaxAdvanceableLevel(LastAvailableLevel)
							IslandSectorCfg currIslandSectorCfg = IslandSectorCfgDB.Inst.GetCfg(this.trackID, this.islandID);
							if (currIslandSectorCfg != null)
							{
								if (currIslandSectorCfg.trackId == this.trackID)
								{
									if (i > currIslandSectorCfg.LastAvailableLevelNum())
									{
										// only need to cap the returned level number.
										return currIslandSectorCfg.LastAvailableLevelNum();
									}
								}
							}
							return i;
						}
					}
					return this.endLevelNum;
				}
				else
				{
					// Other tracks with no saved record start at level 1; otherwise the result is
					// the first unfinished entry in levelDatas, parsed from its string ID.
					BonusLevelTrack levelTrack = TriPeaks.savedData.GetExistingBonusLevelTrack(this.trackID);
					if (levelTrack == null)
					{
						return 1;
					}
					foreach (TriPeaks.LevelStatusData levelData in levelTrack.levelDatas)
					{
						if (!levelData.completed)
						{
							int level = 0;
							try
							{
								// TryParse leaves level at 0 when the ID is not a number.
								int.TryParse(levelData.levelID, out level);
							}
							catch (System.FormatException err)
							{
								TPL.Error("parsing level id \"" + levelData.levelID + "\" to int", err);
							}
							return level;
						}
					}
					// Reached only when every saved entry is completed.
					TPL.Error("unknown error happens here!");
					return -1;
				}
			}
		}

		/// <summary>
		/// Example: endLevelNum 60, totalSectorCount 4, lastEnabledSectorId 2 and sectorLevelCount
		/// 15 leave (4 - 2) * 15 = 30 disabled levels, so this returns 30. Without a sector config
		/// the raw endLevelNum is used.
		/// </summary>
		public int EndLevelNum
		{
			// count back from end.
			get
			{
				IslandSectorCfg islandSectorCfg = IslandSectorCfgDB.Inst.GetCfg(this.trackID, this.islandID);
				if (islandSectorCfg != null)
				{
					int disabledCount = (islandSectorCfg.totalSectorCount - islandSectorCfg.lastEnabledSectorId) * islandSectorCfg.sectorLevelCount;
					return this.endLevelNum - disabledCount;
				}
				return this.endLevelNum;
			}
		}

		/// <summary>
		/// An island must be enabled first. On a map track, an island starting at level 1 is
		/// unlocked, and any other island needs the level just before its start completed. A
		/// comingSoon island also needs its own first level completed, so one that is only
		/// reachable stays locked. Other tracks defer to the track's own unlock state.
		/// </summary>
		public bool IsUnlocked
		{
			get
			{
				if (!IsEnabled)
				{
					return false;
				}

				if (PlayfieldDataDB.IsMapTrack(this.trackID))
				{
					if (startLevelNum == 1)
					{
						return true;
					}
					TriPeaks.LevelStatusData lastLevel = TriPeaks.savedData.GetExistingLevelStatus(this.trackID, this.startLevelNum - 1);
					if (lastLevel != null && lastLevel.completed)
					{
						if (!comingSoon)
						{
							return true;
						}
						// if comingSoon == true, we check if the first level is completed
						TriPeaks.LevelStatusData firstLevel = TriPeaks.savedData.GetExistingLevelStatus(this.trackID, this.startLevelNum);
						return firstLevel != null && firstLevel.completed;
					}
					return false;
				}

				return TripeaksGlobals.Inst.playfieldDataDB.GetTrack(trackID).IsUnlocked();
			}
		}

		/// <summary>
		/// On a map track this is true once the island's first level has been started at least
		/// once; islands starting at level 1 and islands on other tracks count as shown.
		/// </summary>
		public bool IsUnlockedAnimationShowed
		{
			get
			{
	            if (!IsEnabled)
	            {
	                return false;
	            }

				if (PlayfieldDataDB.IsMapTrack(this.trackID))
				{
					if (startLevelNum == 1)
					{
						return true;
					}
					TriPeaks.LevelStatusData startLevelData = TriPeaks.savedData.GetExistingLevelStatus(this.trackID, this.startLevelNum);
					if (startLevelData != null && startLevelData.timesStarted > 0)
					{
						return true;
					}
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Only locked main-track islands after island 1 can be bought, and only when the island
		/// just before them is already unlocked.
		/// </summary>
		public bool CanBePurchased
		{
			get
			{
				if (IsUnlocked)
				{
					return false;
				}
				if (trackID != PlayfieldDataDB.MAIN_TRACK_ID)
				{
					return false;
				}
				if (islandID == 1)
				{
					return false;
				}
				IslandInfo previousIsland = IslandManager.Inst.GetIslandInfo(trackID, islandID - 1);
				return previousIsland.IsUnlocked;
			}
		}

		/// <summary>
		/// Each level can add up to three stars: completed, streaked and speeded. An island of 15
		/// levels therefore tops out at 45, and levels with no saved status add nothing.
		/// </summary>
		public int GoldStarCount
		{
			get
			{
				int count = 0;

				if (PlayfieldDataDB.IsMapTrack(this.trackID))
				{
					for (int i = this.startLevelNum; i <= this.endLevelNum; i++)
					{
						TriPeaks.LevelStatusData levelStatus = TriPeaks.savedData.GetExistingLevelStatus(this.trackID, i);
						if (levelStatus == null)
						{
							continue;
						}
						if (levelStatus.completed)
						{
							count++;
						}
						if (levelStatus.streaked)
						{
							count++;
						}
						if (levelStatus.speeded)
						{
							count++;
						}
					}
				}
				else
				{
					BonusLevelTrack levelTrack = TriPeaks.savedData.GetExistingBonusLevelTrack(this.trackID);
					if (levelTrack != null)
					{
						for (int i = this.startLevelNum; i <= this.endLevelNum; i++)
						{
							TriPeaks.LevelStatusData levelData = levelTrack.GetExistLevelData(i);
							if (levelData == null)
							{
								continue;
							}
							if (levelData.completed)
							{
								count++;
							}
							if (levelData.streaked)
							{
								count++;
							}
							if (levelData.speeded)
							{
								count++;
							}
						}
					}
				}
				return count;
			}
		}

		/// <summary>
		/// Counts stars from the current leaderboard event using the same three flags per level;
		/// the count is 0 when there is no event data.
		/// </summary>
		public int RedStarCount
		{
			get
			{
				int count = 0;

				// red stars: event
				LeaderboardEventPlayerData redPlayerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
				bool isInEvent = false;
				if (redPlayerData != null)
				{
					LeaderboardEventStaticData redDataStatic = redPlayerData.GetEventData();
					isInEvent = redDataStatic != null;
				}

				if (isInEvent)
				{
					for (int i = this.startLevelNum; i <= this.endLevelNum; i++)
					{
						LeaderboardEventPlayerData.RedStarLevel redLevelData = redPlayerData.GetRedStarLevel(this.trackID, i);
						if (redLevelData != null)
						{
							if (redLevelData.completion)
							{
								count++;
							}
							if (redLevelData.streak)
							{
								count++;
							}
							if (redLevelData.time)
							{
								count++;
							}
						}
					}
				}

				return count;
			}
		}


		// check whether the player can go to the level. (whether previous level is solved)
		public bool IsLevelUnlocked(int levelNum_)
		{
			// Levels outside the island are never reachable, and level 1 always is.
			if (!IsLevelInIsland(levelNum_))
			{
				return false;
			}

			if (levelNum_ == 1)
			{
				return true;
			}
			
			TriPeaks.LevelStatusData lastLevelStatus = null;
			// The main track looks status up by level number alone, while other tracks use their
			// BonusLevelTrack record and count as locked when that record is missing.
			if (this.trackID == PlayfieldDataDB.MAIN_TRACK_ID)
			{
				lastLevelStatus = TriPeaks.savedData.GetExistingLevelStatus(Mathf.Max(1, levelNum_ - 1));
			}
			else
			{
				BonusLevelTrack levelTrack = TriPeaks.savedData.GetExistingBonusLevelTrack(this.trackID);
				if (levelTrack == null)
				{
					return false;
				}
				lastLevelStatus = levelTrack.GetExistLevelData(Mathf.Max(1, levelNum_ - 1));
			}

			// the level must not be beyond LastAvailableLevelNum
			IslandSectorCfg islandSectorCfg = IslandSectorCfgDB.Inst.GetCfg(this.trackID, this.islandID);
			// The cap is checked only while an island controller with a sector controller is
			// current, so it has no effect outside the island screen.
			if (IslandController.CurrentController != null)
			{
				if (IslandController.CurrentController.islandSectorCtrl != null)
				{
					if (islandSectorCfg != null)
					{
						if (islandSectorCfg.trackId == this.trackID)
						{
							if (levelNum_ > islandSectorCfg.LastAvailableLevelNum())
							{
								//if level number is greater than LastAvailableLevelNum, return false.
								return false;
							}
						}
					}
				}
			}

			// Otherwise the previous level must be completed.
			return lastLevelStatus != null && lastLevelStatus.completed;
		}

	    public bool IsLevelUnlockAnimationPlayed(int levelNum_)
		{
			TriPeaks.LevelStatusData levelStatus = null;
			// Level 1 on the main track always counts as played; other levels read
			// unlockedAnimationPlayed from the level's saved status and are false when it is
			// missing.
			if (this.trackID == PlayfieldDataDB.MAIN_TRACK_ID)
			{
				// hardcoded, always play unlock animation for the first level
				if (levelNum_ == 1)
				{
					return true;
				}
				levelStatus = TriPeaks.savedData.GetExistingLevelStatus(levelNum_);
			}
			else
			{
				BonusLevelTrack levelTrack = TriPeaks.savedData.GetExistingBonusLevelTrack(this.trackID);
				if (levelTrack == null)
				{
					return false;
				}
				levelStatus = levelTrack.GetExistLevelData(levelNum_);
			}
			return levelStatus != null && levelStatus.unlockedAnimationPlayed;
		}


		// check whether the level in the island.
		public bool IsLevelInIsland(int levelNum_)
		{
			// Both ends of the range are inclusive.
			return levelNum_ >= this.startLevelNum && levelNum_ <= this.endLevelNum;
		}
	}

	/// <summary>
	/// First instance to wake becomes Inst; later ones only log a warning and keep running, and
	/// OnDestroy clears Inst only when the destroyed object is the one registered.
	/// </summary>
	public static IslandManager Inst;

	public IslandInfo[] islandInfos;

	// for display friends in the IslandController popups
	public Dictionary<int, List<string>> friendsByLevel;
	public int myFacebookLevel;

	void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
		}
		else
		{
			TPL.Warn("There is already an instance of Island Manager!");
		}
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	/// <summary>
	/// Linear scan returning the first island matching both IDs, or null.
	/// </summary>
	public IslandInfo GetIslandInfo(int trackID_, int islandID_)
	{
		foreach (IslandInfo info in islandInfos)
		{
			if (info.trackID == trackID_ && info.islandID == islandID_)
			{
				return info;
			}
		}
		return null;
	}

	/// <summary>
	/// First pass keeps the last enabled, in-progress island on the track in array order, skipping
	/// comingSoon islands whose current level has not moved past their first level.
	/// </summary>
	public IslandInfo GetLatestIslandInfo(int trackID_)
	{
		IslandInfo ret = null;
		foreach (IslandInfo info in islandInfos)
		{
			if (info.IsEnabled && info.trackID == trackID_ && info.IsInProgress)
			{
				if (info.comingSoon)
				{
					if (info.CurrentLevelNum <= info.startLevelNum)
					{
						continue;
					}
				}
				ret = info;
			}
		}
		if (ret == null)
		{
			// Fallback: the first island on the track is taken, then any enabled, non-comingSoon
			// island on the same track with a larger endLevelNum replaces it.
			foreach (IslandInfo info in islandInfos)
			{
				if (ret == null || (info.IsEnabled && info.endLevelNum > ret.endLevelNum && !info.comingSoon))
				{
					if (info.trackID == trackID_)
					{
						ret = info;
					}
				}
			}
		}
		if (ret == null)
		{
			// Last fallback picks the enabled, non-comingSoon island of the track with the
			// smallest islandID.
			IslandInfo latestEnabled = null;
			foreach (IslandManager.IslandInfo info in this.islandInfos)
			{
				if (info != null && info.trackID == trackID_ && info.IsEnabled && !info.comingSoon)
				{
					if (latestEnabled == null)
					{
						latestEnabled = info;
					}
					else if (latestEnabled != null && info.islandID < latestEnabled.islandID)
					{
						latestEnabled = info;
					}
				}
			}
			ret = latestEnabled;
		}
		return ret;
	}

	// priority = main > bonus
	public IslandInfo GetLatestIslandInfo(PlayerModel playerModel)
	{
		if (playerModel == null)
		{
			return null;
		}

		// The main, sky and sea track IDs are passed to GetHighestTrack in that order of priority.
		PlayerModelLevelTrack[] levelDatas = playerModel.levelData;
		PlayerModelLevelTrack[] array = levelDatas;
		List<int> priorityTrackID = new List<int>();
		PlayerModelLevelTrack latestLevelTrack;
		priorityTrackID.Add(PlayfieldDataDB.MAIN_TRACK_ID);
		priorityTrackID.Add(PlayfieldDataDB.TIKISKIES_TRACK_ID);
		priorityTrackID.Add(PlayfieldDataDB.TIKISEAS_TRACK_ID);
		latestLevelTrack =  PlayerData.GetHighestTrack(array, priorityTrackID);
		// With no track found, the lookup falls back to level 1 on track 0.
		int levelNum = 1;
		int trackID = 0;
		if (latestLevelTrack != null)
		{
			levelNum = PlayerData.GetLongestLevel(latestLevelTrack);
			trackID = latestLevelTrack.trackId;
		}
		IslandManager islandMgrInst = IslandManager.Inst;
		if (islandMgrInst != null)
		{
			// The lookup goes through IslandManager.Inst rather than this instance, and the island
			// containing the level is returned even when it is locked.
			IslandInfo islandInfo = islandMgrInst.GetIslandInfoThroughLevelNum(trackID, levelNum);
			return islandInfo;
		}
		return null;
	}

	/// <summary>
	/// Uses the same selection as the second fallback in GetLatestIslandInfo and returns the raw
	/// endLevelNum, not the sector-capped EndLevelNum.
	/// </summary>
	public int LastAvailableLevelNum(int trackID_)
	{
		IslandInfo ret = null;
		foreach (IslandInfo info in islandInfos)
		{
			if (info.trackID == trackID_ && (ret == null || (info.IsEnabled && info.endLevelNum > ret.endLevelNum && !info.comingSoon)))
			{
				ret = info;
			}
		}
		return ret.endLevelNum;
	}

	/// <summary>
	/// With returnLockedIsland true, this returns the island whose range holds the level. With
	/// false, a matching island that is not comingSoon is swapped for the track's latest island,
	/// while a comingSoon match is skipped and the scan continues.
	/// </summary>
	public IslandInfo GetIslandInfoThroughLevelNum(int trackID_, int levelNum_, bool returnLockedIsland = true)
	{
		foreach (IslandInfo info in islandInfos)
		{
			if (info.trackID == trackID_)
			{
				if (info.IsLevelInIsland(levelNum_))
				{
					if (returnLockedIsland)
					{
						return info;
					}
					else
					{
						if (!info.comingSoon)
						{
							return GetLatestIslandInfo(info.trackID);
						}
					}
				}
			}
		}
		return null;
	}

	public int LatestTrackID
	{
		get
		{
			// World 3 is checked before world 2, so the later world wins when both flags are set.
			FlagInventory inventory = FlagInventory.Inst;
			if (inventory.World3Unlock)
			{
				return PlayfieldDataDB.TIKISEAS_TRACK_ID;
			}
			if (inventory.World2Unlock)
			{
				return PlayfieldDataDB.TIKISKIES_TRACK_ID;
			}
			return PlayfieldDataDB.MAIN_TRACK_ID;
		}		
	}

	public void OpenNewWorld()
	{
		UpdateMgr.Inst.StartSequence(DoOpenNewWorld());
	}

	/// <summary>
	/// Waits until LoadingClouds exists before starting it, handing it the handle of a six-second
	/// wait sequence that is started first.
	/// </summary>
	private IEnumerator DoOpenNewWorld()
	{
		CoroutineHandle coro = UpdateMgr.Inst.StartSequence(WaitSpecial());
		while (!LoadingClouds.Inst)
		{
			yield return null;
		}
		LoadingClouds.Inst.StartLoading(false, coro);
	}

	private IEnumerator WaitSpecial()
	{
		yield return new WaitForSeconds(6);
	}
}
