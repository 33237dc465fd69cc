/*
 * Drives one island on the world map: it mirrors the island's state from IslandManager into
 * animators, star counters, friend portraits and the coming-soon art, and forwards clicks to the
 * active WorldMapController. Refresh runs on every enable and picks Unlock, Lock or neither, then
 * updates the counters and friend slots. The first unlock is a coroutine that plays the path, lock
 * banner and island animations strictly one after another, each waiting on DoPlayAnimation. Friend
 * portraits fill in later, through per-slot sequences that wait for the slot's portrait child to
 * exist before asking for the picture.
 */
using UnityEngine;
using System.Collections;
using System;
using Ixviro.V1_1;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class WorldMapIslandPanel : MonoBehaviour
{
	public int trackID;
	public int islandID;
	public Animator islandAnimator;
	public Animator lockBannerAnimator;	// first lock animator
	public Animator pathAnimator;
	public String islandOnClckedAnimName;
	public GameObject tikiBoardLocator;
	public GameObject tributeIconLocator;
	public GameObject starBoardGo;
	public GameObject redStarBoardGo;
	public UnityEngine.UI.Text goldStarTextUI;
	public UnityEngine.UI.Text redStarTextUI;
	public GameObject fbFriendBoard;
	public GameObject[] fbFriendsGos;
	public BetterButton islandButton;
	public GameObject comingSoonGO;
	public GameObject[] islandGOs;

	/// <summary>
	/// Cached lookup from IslandManager; the property fills it lazily because OnEnable, and so
	/// Refresh, runs before Start.
	/// </summary>
	private IslandManager.IslandInfo m_IslandInfo;
	public IslandManager.IslandInfo IslandInfo
	{
		get
		{
			// A null result is not cached as a miss, so every access retries the lookup until
			// IslandManager returns an island.
			if(m_IslandInfo == null)
			{
				m_IslandInfo = IslandManager.Inst.GetIslandInfo(trackID, islandID);
			}
			return m_IslandInfo;
		}
	}

	void Start()
	{
		// Re-reads the info on Start even if the property already cached it.
		m_IslandInfo = IslandManager.Inst.GetIslandInfo(trackID, islandID);
	}

	void OnEnable()
	{
		Refresh();
	}

	public CoroutineHandle OnClick()
	{
		// The click animation plays only on unlocked islands, but the controller is told of the
		// click either way.
		if(islandAnimator != null && IslandInfo.IsUnlocked)
		{
			islandAnimator.Play(islandOnClckedAnimName);
		}
		return WorldMapSwitch.Inst.GetActiveWorldMapController().OnIslandClick(trackID, islandID);
	}

	public CoroutineHandle UnlockForFirstTime()
	{
		return UpdateMgr.Inst.StartSequence(DoUnlockForFirstTime());
	}

	private IEnumerator DoUnlockForFirstTime()
	{
		// The handles are checked for null before yielding, so a sequence that UpdateMgr did not
		// start is skipped and the next animation plays at once.
		var pathCo = UpdateMgr.Inst.StartSequence(DoPlayAnimation(pathAnimator, "arrows_showUp", "Idle_showup"));
		if(pathCo != null)
		{
			yield return pathCo;
		}
		var lockCo = UpdateMgr.Inst.StartSequence(DoPlayAnimation(lockBannerAnimator, "lock_unlocked", "lock_unlockedidle"));
		if(lockCo != null)
		{
			yield return lockCo;
		}
		var islandCo = UpdateMgr.Inst.StartSequence(DoPlayAnimation(islandAnimator, "unlocked", "idle"));
		if(islandCo != null)
		{
			yield return islandCo;
		}
	}

	/// <summary>
	/// Plays animName_ unless the animator is already in it or in endAnimName_, then waits either
	/// until the end state is reached or, with no end state, until the animation state is left. An
	/// inactive or missing animator ends at once.
	/// </summary>
	private IEnumerator DoPlayAnimation(Animator animator_, string animName_, string endAnimName_ = null)
	{
		if(animator_ != null && animator_.gameObject.activeInHierarchy)
		{
			bool needPlay = false;
			if(endAnimName_ == null)
			{
				needPlay = !animator_.GetCurrentAnimatorStateInfo(0).IsName(animName_);
			}
			else
			{
				needPlay = !animator_.GetCurrentAnimatorStateInfo(0).IsName(animName_) &&
					!animator_.GetCurrentAnimatorStateInfo(0).IsName(endAnimName_);
			}
			if(needPlay)
			{
				animator_.Play(animName_);
				// Play takes effect on a later frame, so the state is polled until the animator
				// has actually entered animName_.
				while(!animator_.GetCurrentAnimatorStateInfo(0).IsName(animName_))
				{
					yield return null;
				}
			}
			if(endAnimName_ != null)
			{
				while(!animator_.GetCurrentAnimatorStateInfo(0).IsName(endAnimName_))
				{
					yield return null;
				}
			}
			else
			{
				// With no end state given, the clip counts as finished once the animator moves out
				// of animName_.
				while(animator_.GetCurrentAnimatorStateInfo(0).IsName(animName_))
				{
					yield return null;
				}
			}
		}
		else
		{
			yield break;
		}
	}

	public void Unlock()
	{
		if(islandAnimator != null && islandAnimator.gameObject.activeInHierarchy)
		{
			// Only an island still in "locked" is snapped to idle, so an island already playing
			// another state keeps it.
			if(islandAnimator.GetCurrentAnimatorStateInfo(0).IsName("locked"))
			{
				islandAnimator.Play("idle");
			}
		}
		if(lockBannerAnimator != null && lockBannerAnimator.gameObject.activeInHierarchy)
		{
			lockBannerAnimator.gameObject.SetActive(false);
		}
		if(pathAnimator != null && pathAnimator.gameObject.activeInHierarchy)
		{
			pathAnimator.Play("Idle_showup");
		}
		if(starBoardGo != null)
		{
			starBoardGo.SetActive(true);
		}
		// Clears the flag on the shared IslandInfo object, so every later reader sees the island
		// as no longer coming soon.
		if(IslandInfo.comingSoon)
        	{
            		IslandInfo.comingSoon = false;
        	}
	}

	public void Lock()
	{
		if(islandAnimator != null && islandAnimator.gameObject.activeInHierarchy)
		{
			if(!islandAnimator.GetCurrentAnimatorStateInfo(0).IsName("locked"))
			{
				islandAnimator.Play("locked");
			}
		}
		if(lockBannerAnimator != null && lockBannerAnimator.gameObject.activeInHierarchy)
		{
			lockBannerAnimator.gameObject.SetActive(true);
			lockBannerAnimator.Play("lock_lockedIdle");
		}
		if(pathAnimator != null && pathAnimator.gameObject.activeInHierarchy)
		{
			pathAnimator.Play("Idle");
		}
		if(starBoardGo != null)
		{
			starBoardGo.SetActive(false);
		}
	}

	public void MakeCanBePurchased()
	{
		if(islandAnimator != null && islandAnimator.gameObject.activeInHierarchy)
		{
			if(!islandAnimator.GetCurrentAnimatorStateInfo(0).IsName("locked"))
			{
				islandAnimator.SetTrigger("lock");
			}
		}
		// Unlike Lock, this reactivates a banner whose own object was turned off even when a
		// parent is inactive, and only replays "show" when the banner is visible and sitting in
		// its hidden state.
		if(lockBannerAnimator != null)
		{
			if(!lockBannerAnimator.gameObject.activeSelf)
			{
				lockBannerAnimator.gameObject.SetActive(true);
			}
			else if(lockBannerAnimator.gameObject.activeInHierarchy)
			{
				if(lockBannerAnimator.GetCurrentAnimatorStateInfo(0).IsName("islandUnlock_hide"))
				{
					lockBannerAnimator.SetTrigger("show");
				}
			}
		}
		if(starBoardGo != null)
		{
			starBoardGo.SetActive(false);
		}
	}

	public void Refresh()
	{
		// A destroyed Unity object still reachable from a delegate compares equal to null here.
		if(!this)
		{
			TPL.Warn("WorldMapIslandPanel.Refresh called on a null WorldMapIslandPanel!");
			return;
		}
		if(!IslandManager.Inst)
		{
			TPL.Warn("IslandManager == null! trackID = " + trackID + ", islandID = " + islandID);
			return;
		}

		var islandInfo = IslandInfo;
		if(islandInfo == null)
		{
			TPL.Warn("IslandInfo == null! trackID = " + trackID + ", islandID = " + islandID + ", IslandManager.Inst = " + IslandManager.Inst + ", IslandManager.Inst.GetIslandInfo(trackID, islandID) = " + ((IslandManager.Inst == null) ? "null" : IslandManager.Inst.GetIslandInfo(trackID, islandID).ToString()));
			return;
		}
		if(!islandInfo.IsEnabled)
		{
			// A disabled island is turned off even while on screen, and nothing else is refreshed.
			DisableWhenOffscreen.SetInactiveEvenIfOnscreen(gameObject);
			return;
		}
		else
		{
			DisableWhenOffscreen.SetActiveIfOnscreen(gameObject);
		}

		// Coming-soon islands keep their placeholder art and a disabled button; every other island
		// shows its island objects and becomes clickable.
		if(!islandInfo.comingSoon)
		{
            for (int i = 0; i < islandGOs.Length; i++)
            {
                if(islandGOs[i] != null)
                {
                    islandGOs[i].SetActive(true);
                }
            }

            if (comingSoonGO)
                comingSoonGO.SetActive(false);

            if (islandButton)
                islandButton.interactable = true;

			// update comingSoon island position
			RefreshComingSoonIsland();
		}

		// Early out if IDs for island refresh has been set for the current World Map
		if(WorldMapSwitch.Inst != null && WorldMapSwitch.Inst.GetActiveWorldMapController() != null)
		{
			WorldMapController.ShowConfig showCfg = WorldMapSwitch.Inst.GetActiveWorldMapController().curShowCfg;
			// Islands listed in the controller's show config skip the lock/unlock, star, friend
			// and tribute refresh; the activation and coming-soon handling above has already run.
			if(showCfg != null && IntArrayContains(showCfg.notRefreshIslandIDs, islandID))
			{
				return;
			}
		}

		if(islandInfo.IsUnlocked)
		{
			Unlock();
		}
		else
		{
			Lock();
		}

		RefreshStarCounters(islandInfo);
		RefreshFacebookFriends();

		var tributeMgr = ClubPerkTributeManager.Inst;
		if(tributeMgr != null && tributeMgr.ShouldShowTributes() && tributeMgr.TributeFromCurrentIsland(islandInfo))
		{
			var tributeMapUIController = ClubPerkTributeMapUIController.Inst;
			if(tributeMapUIController != null)
			{
				tributeMapUIController.Show(this);
			}
		}
	}

	/// <summary>
	/// The optional argument lets a caller pass info it already has; otherwise it is fetched from
	/// IslandManager.
	/// </summary>
	public void RefreshFacebookFriends(IslandManager.IslandInfo islandInfo = null)
	{
		if(islandInfo == null)
		{
			islandInfo = IslandManager.Inst.GetIslandInfo(trackID, islandID);
		}
		if(islandInfo == null)
		{
			return;
		}

		// Coming-soon islands and an empty friends map both hide the board and every slot and stop
		// there.
		if(islandInfo.comingSoon)
		{
			if(fbFriendBoard != null)
				fbFriendBoard.SetActive(false);

			for(int j = 0; j < fbFriendsGos.Length; j++)
			{
				GameObject aGo = fbFriendsGos[j];
				if(aGo == null)
					continue;
				aGo.SetActive(false);
			}

            return;
		}

		var fbFriendsMap = IslandManager.Inst.friendsByLevel;
		if(fbFriendsMap == null ||
			fbFriendsMap.Count == 0)
		{
			if(fbFriendBoard != null)
				fbFriendBoard.SetActive(false);

			for(int j = 0; j < fbFriendsGos.Length; j++)
			{
				GameObject aGo = fbFriendsGos[j];
				if(aGo == null)
                	continue;
            	aGo.SetActive(false);
			}

            return;
		}

		int startLevelNum = islandInfo.startLevelNum;
		int endLevelNum = islandInfo.endLevelNum;
		// friendsByLevel is keyed by a level number running across tracks, so island levels on
		// later tracks are shifted past the preceding tracks. For example, a Tiki Skies island
		// with start level 5 looks up key MAIN_TRACK_LEVEL_COUNT + 5.
		if(islandInfo.trackID == PlayfieldDataDB.TIKISKIES_TRACK_ID)
		{
			startLevelNum = PlayfieldDataDB.MAIN_TRACK_LEVEL_COUNT + islandInfo.startLevelNum;
			endLevelNum = PlayfieldDataDB.MAIN_TRACK_LEVEL_COUNT + islandInfo.endLevelNum;
		}
		else if(islandInfo.trackID == PlayfieldDataDB.TIKISEAS_TRACK_ID)
		{
			startLevelNum = PlayfieldDataDB.MAIN_TRACK_LEVEL_COUNT +
				PlayfieldDataDB.TIKISKIES_TRACK_LEVEL_COUNT + islandInfo.startLevelNum;
			endLevelNum = PlayfieldDataDB.MAIN_TRACK_LEVEL_COUNT +
				PlayfieldDataDB.TIKISKIES_TRACK_LEVEL_COUNT + islandInfo.endLevelNum;
		}

		var friendsInIsland = new List<string>();
		for(int i = startLevelNum; i <= endLevelNum; i++)
		{
			if(fbFriendsMap.ContainsKey(i))
			{
				friendsInIsland.AddRange(fbFriendsMap[i]);
			}
		}

		// All slots are cleared first, so slots left over from an earlier refresh do not keep
		// stale friends.
		for(int j = 0; j < fbFriendsGos.Length; j++)
		{
			var aGo = fbFriendsGos[j];
			if(aGo == null)
				continue;
			if(fbFriendBoard != null)
				fbFriendBoard.SetActive(false);

			aGo.SetActive(false);
		}

		if(friendsInIsland.Count > 0)
		{
			if(fbFriendBoard != null)
				fbFriendBoard.SetActive(true);

			AssignFriendsImgToUI(friendsInIsland);
		}
	}

	/// <summary>
	/// The slot may still be inactive or not yet hold its portrait child when this starts, so it
	/// polls frame by frame for both before looking up the helper.
	/// </summary>
	IEnumerator SetPortrait(string fbId, GameObject portraitGO)
	{
		while(portraitGO && !portraitGO.activeSelf)
		{
			yield return null;
		}
		while(portraitGO && portraitGO.transform.childCount == 0)
		{
			yield return null;
		}
		var friendOnMap = portraitGO.GetComponentInChildrenIncludingDisabled<ProfilePageHelper>();
		if(friendOnMap != null)
		{
			friendOnMap.fbId = fbId;
			ProfilePageHelper.SetFriendPic((sprite, picId) =>
			{
				// The picture callback can arrive after this panel is destroyed, so it returns
				// early in that case.
				if(!this)
				{
					return;
				}
				if(portraitGO && portraitGO.transform.childCount > 0)
				{
					UserPortraitUIController portraitCtrl = portraitGO.transform.GetChild(0).GetComponent<UserPortraitUIController>();
					if(portraitCtrl != null)
					{
						portraitCtrl.SetSprite(sprite, picId, false);
					}
					else
					{
						TPL.Warn("Missing portrait object for " + fbId);
					}
				}
			}, fbId);
		}
	}

	void AssignFriendsImgToUI(List<string> friendsInIsland)
	{
		if(friendsInIsland == null)
		{
			return;
		}

		if(fbFriendsGos == null)
		{
			return;
		}

		int fbFriendsGoCount = fbFriendsGos.Length;
		// With no more friends than slots, friend j goes into slot j in list order and extra slots
		// stay hidden.
		if(friendsInIsland.Count <= fbFriendsGoCount)
		{
			for(int j = 0; j < friendsInIsland.Count; j++)
			{
				if(fbFriendsGos[j] != null)
				{
					fbFriendsGos[j].SetActive(true);
					var fbId = friendsInIsland[j];
					UpdateMgr.Inst.StartSequence(gameObject, SetPortrait(fbId, fbFriendsGos[j]));
				}
			}
		}
		else
		{
			// With more friends than slots, entries are randomly swapped from the end of the list
			// backward, then the first slot-count entries are shown. For example, 7 friends and 3
			// slots shows friendsInIsland[0..2] after the swaps.
			int n = friendsInIsland.Count;
			while(n > 1)
			{
				n--;
				int k = UnityEngine.Random.Range(0, n-1);
				var value = friendsInIsland[k];
				friendsInIsland[k] = friendsInIsland[n];
				friendsInIsland[n] = value;
			}

			for(int j = 0; j < fbFriendsGoCount; j++)
			{
				if(fbFriendsGos[j] != null)
				{
				fbFriendsGos[j].SetActive(true);
				var fbId = friendsInIsland[j];
				UpdateMgr.Inst.StartSequence(gameObject, SetPortrait(fbId, fbFriendsGos[j]));
				}
			}
		}
	}

	void RefreshStarCounters(IslandManager.IslandInfo islandInfo)
	{
		var firstLevelNum = islandInfo.startLevelNum;
		var lastLevelNum = islandInfo.endLevelNum;
		int levelCountToSkip = 0;
		var sectorCfg = IslandSectorCfgDB.Inst.GetCfg(trackID, islandID);
		if(sectorCfg != null)
		{
			// Levels in sectors past the last enabled one are left out of the maximum. For
			// example, with levels 1..30, 3 sectors of 10 and last enabled sector 2, 10 levels are
			// skipped and the label reads "n/60", since (30 - 1 + 1 - 10) * 3 = 60.
			levelCountToSkip = (sectorCfg.totalSectorCount - sectorCfg.lastEnabledSectorId) * sectorCfg.sectorLevelCount;
		}

		if(goldStarTextUI != null)
		{
			var starCount = islandInfo.GoldStarCount;
			var p0 = starCount.ToString() +
				"/" + ((lastLevelNum - firstLevelNum + 1 - levelCountToSkip) * 3);
			goldStarTextUI.text = p0;
		}

		if(redStarBoardGo != null)
		{
			var currentPlayerEventData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
			bool show = false;
			if(currentPlayerEventData != null)
			{
				var currentEventStaticData = currentPlayerEventData.GetEventData();
				// The red star board shows only while the current leaderboard event has static
				// data.
				show = currentEventStaticData != null;
			}
			redStarBoardGo.SetActive(show);
		}

		// The red star text is set only on map tracks, and uses the same three-per-level maximum
		// as gold stars.
		if(redStarTextUI != null && PlayfieldDataDB.IsMapTrack(trackID))
		{
			var starCount = islandInfo.RedStarCount;
			var p0 = starCount.ToString() +
				"/" + ((lastLevelNum - firstLevelNum + 1 - levelCountToSkip) * 3);
			redStarTextUI.text = p0;
		}
	}

	void RefreshComingSoonIsland()
	{
		// A positive scroll width on this island widens the world's map content and marks the next
		// island as enabled.
		if(IslandInfo.newWorldMapScrollRectX > 0)
		{
			var nextIslandID = IslandInfo.islandID + 1;
			var islandCfg = TripeaksGlobals.Inst.islandCfg;
			
			islandCfg.SetWorldMapContentSize((int)WorldMapController.TrackIDToWorldType(IslandInfo.trackID), IslandInfo.newWorldMapScrollRectX);

			// The enabled-ID array is written in place at index nextIslandID - 1 when it is long
			// enough. For example, island 4 writes 5 into element 4 of an array with at least 5
			// entries.
			if(islandCfg.GetEnabledIslandIDs(IslandInfo.trackID).Length >= nextIslandID)
			{
				islandCfg.GetEnabledIslandIDs(IslandInfo.trackID)[nextIslandID - 1] = nextIslandID;
			}
		}
	}

	bool IntArrayContains(int[] array, int target)
	{
		if(array == null)
		{
			return false;
		}
		foreach(int element in array)
		{
			if(element == target)
			{
				return true;
			}
		}
		return false;
	}
}
