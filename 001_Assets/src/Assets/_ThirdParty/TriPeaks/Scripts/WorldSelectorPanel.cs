using UnityEngine;
using Ixviro.V1_1;
using UnityEngine.UI;

/// <summary>
/// controls view of world panel in world selector
/// </summary>
public class WorldSelectorPanel : MonoBehaviour
{
	public int trackId;
	public UnityEngine.UI.Text starCountUI;
	public UnityEngine.UI.Text redStarCountUI;
	public GameObject vipIcon;
	
	/// <summary>
	/// animator for "new unlock" content of the panel
	/// </summary>
	public Animator lockAnimator;

	/// <summary>
	/// All objects that are hidden when the world is unlocked
	/// </summary>
	public GameObject[] lockGOs;

	/// <summary>
	/// to track when state is changing to unlocked
	/// </summary>
	private bool lockState;
	
	#region public methods

	/// <summary>
	/// Update all the text and anything else from current player state 
	/// </summary>
	public void Refresh()
	{
		// using the purchase config as a way to set which worlds are enabled for testing
		TriPeaksWorldPurchaseConfig purchaseConfig = TriPeaksWorldPurchaseConfigDB.Inst.GetWorldPurchaseConfigByTrack(trackId);
		if(purchaseConfig != null && gameObject != null)
		{
			gameObject.SetActive(purchaseConfig.worldEnabled);
		}

		int total = GetNumLevelsByTrack(trackId) * 3;

		if (starCountUI != null)
		{
			starCountUI.text = string.Format("{0}/{1}", GetTotalStarCountByTrack(trackId), total);
		}

		if (redStarCountUI != null)
		{
			redStarCountUI.text = string.Format("{0}/{1}", GetTotalRedStarCountByTrack(trackId), total);
		}

		// check to see if this has been unlocked since the last time this panel was refreshed
		if (IsTrackUnlocked(trackId))
		{
			Unlock(false);
		}
	}
	
	/// <summary>
	/// Check if the track has been unlocked.
	/// Can open a dialog asking them if they want to unlock if not.
	/// </summary>
	private bool IsTrackUnlocked(int trackId = 4, bool isShowPrompt = false) {
		// first check vip benefit
		var vipBenefits = BenefitManager.Inst.CheckBenefitsList(BenefitType.NEW_WORLD_ACCESS);
		if (vipBenefits != null)
		{
			foreach (var t in vipBenefits)
			{
				if (t.countVal == trackId)
				{
					if (vipIcon)
					{
						vipIcon.SetActive(true);
					}
					return true;
				}
			}
			
			if (vipIcon)
			{
				vipIcon.SetActive(false);
			}
		}
		
		// fall back to old unlock benefit
		if (trackId == PlayfieldDataDB.MAIN_TRACK_ID)
		{
			return true;
		}

		if (trackId == PlayfieldDataDB.TIKISKIES_TRACK_ID) {
			if (PlayerInfoUtil.IsTikiSkiesUnlocked()) {
				return true;
			}

			if (isShowPrompt) {
				TriPeaksWorldPurchaseDialog.LoadAndCall(inst => inst.OpenUnlockNowPanel(trackId));
			}

		} 
		else if (trackId == PlayfieldDataDB.TIKISEAS_TRACK_ID) {
			if (PlayerInfoUtil.IsTikiSeasUnlocked()) {
				return true;
			}

			if (isShowPrompt) {
				TriPeaksWorldPurchaseDialog.LoadAndCall(inst => inst.OpenUnlockNowPanel(trackId));
			}
		}

		return false;
	}
	
	/// <summary>
	/// Called when the panel button is clicked, will try and transition into the world selected
	/// </summary>
	public void OnButtonClick()
	{
		// Check to see if the world is locked, can send the player to the purchase window if it is
		if (IsTrackUnlocked(trackId, true))
		{
			WorldMapSwitch.Inst.LoadWorldMap(WorldMapController.TrackIDToWorldType(trackId));
			TripeaksAnalyticsV2.SendUIEvent("world_selector", "play", WorldMapController.TrackIDToWorldType(trackId).ToString());
			
			// transitioned to another world
			TripeaksAnalyticsV2.SendBenefitUIEventAnalytics(BenefitType.NEW_WORLD_ACCESS, 0);
			
			IslandBackButtonController.Inst.WaitHide();
			WorldSelectorController.Inst.WaitHide();
		}
	}
	
	
	
	
	/// <summary>
	/// "unlock" the world, playing animations to get everything into position, etc
	/// </summary>
	public void Unlock(bool animate = true)
	{
		if (lockAnimator != null)
		{
			if (animate)
			{
				lockAnimator.Play("lock_unlocked");
			}
			else
			{
				lockAnimator.gameObject.SetActive(false);
			}
		}

		if (lockGOs != null && lockGOs.Length > 0)
		{
			for (int i = 0; i < lockGOs.Length; i++)
			{
				if (lockGOs[i] != null)
				{
					lockGOs[i].SetActive(false);
				}
			}
		}
	}
	
	public int GetTotalStarCountByTrack(int trackId)
	{
		int totalStarCount = 0;
		int numLevelsInTrack = GetNumLevelsByTrack(trackId);
		if (numLevelsInTrack > 0)
		{
			for (int i = 1; i <= numLevelsInTrack; i++)
			{
				TriPeaks.LevelStatusData levelStatus = TriPeaks.savedData.GetOrCreateLevelStatus(trackId, i.ToString(), i.ToString());
				totalStarCount += (levelStatus.completed) ? 1 : 0;
				totalStarCount += (levelStatus.speeded) ? 1 : 0;
				totalStarCount += (levelStatus.streaked) ? 1 : 0;
			}
		}
		return totalStarCount;
	}

	/// <summary>
	/// get total number of red stars a user has in a given track/world
	/// </summary>
	public int GetTotalRedStarCountByTrack(int trackId)
	{
		int totalStarCount = 0;
		int numLevelsInTrack = GetNumLevelsByTrack(trackId);
		LeaderboardEventPlayerData currentEventData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
		
		if(currentEventData != null && numLevelsInTrack > 0)
		{
				for(int i = 1; i <= numLevelsInTrack; i++)
				{
					LeaderboardEventPlayerData.RedStarLevel currentLevel = currentEventData.GetRedStarLevel(trackId, i);
					
					if(currentLevel != null)
					{
						totalStarCount += (currentLevel.completion) ? 1 : 0;
						totalStarCount += (currentLevel.time) ? 1 : 0;
						totalStarCount += (currentLevel.streak) ? 1 : 0;
					}
				}
			}
		return totalStarCount;
	}
	
	// returns the number of levels in the given track
	public int GetNumLevelsByTrack(int trackId)
	{
		// this may or may not refer to single/multi player star count, but it's just used for comparing to the count, which is correct
		if (trackId == 0)
		{
			return TripeaksGlobals.Inst.playfieldDataDB.playfieldDataDB.Length;
		}
		
		PlayfieldTrack track = TripeaksGlobals.Inst.playfieldDataDB.GetTrack(trackId);
		return track != null ? 
			TripeaksGlobals.Inst.playfieldDataDB.GetTrack(trackId).playfieldDatas.Length - IslandSectorCfgDB.Inst.GetNumLockedLevelsByTrack(trackId)
			: 0;
	}
	
	#endregion // public methods

}
