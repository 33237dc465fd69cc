/*
 * Shows one level on an island map. Locked nodes are not interactive and hide their number, stars
 * and path dots; unlocked nodes show their number, gold stars from saved progress and red stars
 * from the current leaderboard event. The level number comes from the parent object's name, and
 * the node finds its IslandController up the hierarchy. The first time an unlocked level is shown,
 * a coroutine grows the path dots leading to it one by one, plays the unlock animation, then marks
 * the unlock as played in saved data, so later refreshes go straight to the idle state. Clicks
 * reach the controller only when no blocking UI is open and the level is unlocked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

#pragma warning disable 618

public class TikiLevelNode : MonoBehaviour {
    public Image nodeImg;
    public UnityEngine.UI.Text lvlNumTextUI;
    public GameObject goldStarGo;
    public GameObject goldCompletionStar;
    public GameObject goldTimeStar;
    public GameObject goldStreakStar;
    public Image[] goldenStars;
    public GameObject redStarGo;
    public GameObject redCompletionStar;
    public GameObject redTimeStar;
    public GameObject redStreakStar;
    public Image[] redStars;
    public GameObject userPortraitGO; // user profile image
	public Selectable btn;
	
	/// <summary>
	/// -1 marks a number not yet read from the parent's name, e.g. "Level_12" gives 12.
	/// </summary>
	private int m_LevelNum = -1; //From parent GO's name (Level_#)
	public int LevelNum {
		get {
			if (m_LevelNum == -1) {
                string parentGoName = gameObject.transform.parent.gameObject.name;
                m_LevelNum = ExtractLevelNumFrom(parentGoName);
            }
			return m_LevelNum;
		}
	}

    /// <summary>
    /// Turns the per-track level into one running number by adding the level counts of earlier
    /// tracks: TikiSkies adds the main count, TikiSeas adds main and TikiSkies. Friend pictures are
    /// keyed by this number.
    /// </summary>
    public int LevelNumForFacebookScore
    {
        get
        {
            IslandManager.IslandInfo islandInfo = IslandCtrl.IslandInfo;
            if (islandInfo.trackID == PlayfieldDataDB.TIKISEAS_TRACK_ID)
            {
                return LevelNum + PlayfieldDataDB.MAIN_TRACK_LEVEL_COUNT + PlayfieldDataDB.TIKISKIES_TRACK_LEVEL_COUNT;
            }
            else if (islandInfo.trackID == PlayfieldDataDB.TIKISKIES_TRACK_ID)
            {
                return LevelNum + PlayfieldDataDB.MAIN_TRACK_LEVEL_COUNT;
            }
            else
            {
                return LevelNum;
            }
        }
    }

	//------ Refs
    private IslandController m_islandCtrl;

    public IslandController IslandCtrl {
        get {
            if(m_islandCtrl != null) { return m_islandCtrl; }
            // Unity's overloaded comparison makes this false once the object is destroyed, so a
            // destroyed node returns null instead of calling GetComponentInParent.
            if(this != null) {
                m_islandCtrl = GetComponentInParent<IslandController>(); // this still works if disabled (because it's looking up from the parent (not child) hierarchy)
                return m_islandCtrl;
            } else return null;
        }
    }

    private Image[] m_PathDots;
    private Image[] PathDots {
        get {
            // The island's first level has no path leading to it. The path is looked for as
            // Path_<level> beside the parent object, then under the current controller's pathRoot;
            // it is cached only when found, so a miss is retried on the next access.
            if(m_PathDots == null && IslandCtrl.IslandInfo.startLevelNum != LevelNum) {
                Transform obj = (transform.parent.parent.FindChild("Path_" + LevelNum) != null) ? 
                    transform.parent.parent.FindChild("Path_" + LevelNum) :
                    IslandController.CurrentController.pathRoot.transform.FindChild("Path_" + LevelNum);
                if(obj != null) {
                    m_PathDots = obj.GetComponentsInChildren<Image>(true);
                    // Sorting by object name sets the order in which the dots appear.
                    Array.Sort(m_PathDots, SortPathDots);
                }else{
                    return null;
                }
            }
            return m_PathDots;
        }
    }

    /// <summary>
    /// Parses the text after the last underscore; if that text is not a number, TryParse leaves 0,
    /// not -1.
    /// </summary>
    public static int ExtractLevelNumFrom(string name) {
        int levelNum = -1;
        string[] parts = name.Split(new string[] {"_"}, StringSplitOptions.None);
        string numString = parts[parts.Length-1]; // get last sub string
        try {
            int.TryParse(numString, out levelNum);
        } catch ( FormatException ) { }
        return levelNum;
    }

    /// <summary>
    /// Start marks started so that each later OnEnable reruns it; the first OnEnable comes before
    /// Start and skips it. The controller and the level number are read again each time.
    /// </summary>
    void Start() {
        started = true;
        m_islandCtrl = GetComponentInParent<IslandController>(); // needs to be here for continuous script (not using preloading)
        if(m_islandCtrl == null) {
            Debug.LogError(" Tiki node has no controller! ");
        }

        string parentGoName = gameObject.transform.parent.gameObject.name;
        m_LevelNum = ExtractLevelNumFrom(parentGoName);
        
        Refresh();
    }

    /// <summary>
    /// Shared by all nodes: the delay between dots and the SmoothDamp time of each dot.
    /// </summary>
    public static float pathEffectAppearInterval = 0.075f;
    bool started;
    void OnEnable() {
        if(started) { Start(); }
    }

    /// <summary>
    /// Returns null when a blocking panel is open or the level is locked; otherwise returns the
    /// controller's handle for the click.
    /// </summary>
    public CoroutineHandle OnClick() {

		//can't play if results panel is showing
		if(NewUICompatibilityHelper.Inst.IsAnyBriefcaseOpen() || 
			(TriPeaksPreGame.Inst != null && TriPeaksPreGame.Inst.IsShowing()) ||
            (DCBaseUIController.Inst != null && DCBaseUIController.IsShowing) ||
            (ClubhouseUIV2Controller.Inst != null && ClubhouseUIV2Controller.Inst.IsShowing))
			return null;

        // Locked Or Unavailable
        if(!IslandCtrl.IslandInfo.IsLevelUnlocked(LevelNum)) {
            return null;
        }   
        return IslandCtrl.OnClickLevelNode(this);
    }

    public void OnTikiJumpFromMe() {
        GetComponent<Animator>().Play("LevelNode_idle");
    }

    public void OnTikiJumpOnMe() {        
        GetComponent<Animator>().Play("LevelNode_idleTiki");
    }

    public void Refresh() {
        if(IslandCtrl == null) { return; /* leaving island where logic was still waiting */ }
        IslandManager.IslandInfo info = IslandCtrl.IslandInfo;

        // Unlocked nodes accept taps on both the button and the image.
        if(info.IsLevelUnlocked(LevelNum)) {
            btn.interactable = true;
			nodeImg.raycastTarget = true;

			// Main track records are keyed by level number alone, and other tracks also by track
			// ID; the call creates the record when it is missing.
			TriPeaks.LevelStatusData statusData = TriPeaks.savedData.GetOrCreateLevelStatus(LevelNum.ToString());
			if (info.trackID == PlayfieldDataDB.MAIN_TRACK_ID)
				statusData = TriPeaks.savedData.GetOrCreateLevelStatus(LevelNum.ToString());
			else
				statusData = TriPeaks.savedData.GetOrCreateLevelStatus(info.trackID, string.Empty, LevelNum.ToString());

			// Once the unlock animation has been played, the final state is shown straight away;
			// otherwise the unlock coroutine shows it.
			if (IslandCtrl.IslandInfo.IsLevelUnlockAnimationPlayed(LevelNum)) {                
                if(PathDots != null) {
                    foreach( Image dot in PathDots){
                        dot.gameObject.SetActive(true);
                    }
                }

                lvlNumTextUI.text = LevelNum.ToString();
                RefreshGoldenStars();
                RefreshRedStars();


                // The node that TikiIslandController holds as current shows the idle-with-tiki
                // state.
                if(TikiIslandController.Inst.curLevelNode == this) {
                    // on me
                    OnTikiJumpOnMe();
                } else {
                    // from me
                    GetComponent<Animator>().Play("LevelNode_idle");
                }
            } else {
                PlayUnlockAnimation();
            }

        
        }else{
            btn.interactable = false;
			nodeImg.raycastTarget = false;

			if(PathDots != null) {
                foreach( Image dot in PathDots){
                    dot.gameObject.SetActive(false);
                }
            }

            // Locked nodes show no number and no stars.
            lvlNumTextUI.text = string.Empty;
            goldStarGo.SetActive(false);
            redStarGo.SetActive(false);
        }

        // Runs for locked and unlocked nodes alike.
        RefreshFBFriendPic();//FB
    }

    void OnDestroy() {
        // Stops any running unlock sequence when the node goes away.
        if(UpdateMgr.Inst) { // on game-quit this isn't necessary because already stopped because of the stopall on OnApplicationQuit
            UpdateMgr.Inst.StopSequence(unlockAnimationCoro);
        }
    }

    CoroutineHandle unlockAnimationCoro;
    public CoroutineHandle PlayUnlockAnimation() {
        unlockAnimationCoro = UpdateMgr.Inst.StartSequence(DoPlayUnlockAnimation());
        return unlockAnimationCoro;
    }
    IEnumerator DoPlayUnlockAnimation() {
            
        if(PathDots != null) {
            // Each dot gets a grow coroutine that is stopped after pathEffectAppearInterval, so
            // ten dots take about 0.75 s; the stop also ends that dot's growth.
            for (int dotLgh = PathDots.Length, i = 0; i < dotLgh; i++) { // counting up..
                if(PathDots[i] == null) { continue; } // tiki went somewhere else..
                CoroutineHandle dotAnimationCoro = UpdateMgr.Inst.StartSequence(DoPlayDotAnimation(PathDots[i].gameObject));                
                yield return new WaitForSeconds(pathEffectAppearInterval);
                UpdateMgr.Inst.StopSequence(dotAnimationCoro);                
            }
        }

        // The node may be destroyed during the dot waits.
        if(this == null) { yield break; }

        lvlNumTextUI.text = LevelNum.ToString();
        RefreshGoldenStars();

        Animator anim = GetComponent<Animator>();
        anim.Play("LevelNode_unlock");
        // Waits until the animator has entered LevelNode_unlock; with no Animator it moves on at
        // once.
        for (;;) {
            if(anim != null ) {
                AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);
                if(!stateInfo.IsName("LevelNode_unlock")) {
                    yield return null;
                    continue;
                }                   
            }
            break;
        }

        RefreshRedStars();

		// wait until red star get animations finished so that celebration popper won't interrupt the play
		while (anim != null && anim != null && anim.GetCurrentAnimatorStateInfo(0).IsName("LevelNode_unlock")) { 
			yield return null;
		}

		if (IslandCtrl == null)
			yield break;

		TriPeaks.LevelStatusData lsd = null;
		if (IslandCtrl.trackID == PlayfieldDataDB.MAIN_TRACK_ID)
			lsd = TriPeaks.savedData.GetOrCreateLevelStatus(LevelNum.ToString());
		else
			lsd = TriPeaks.savedData.GetOrCreateLevelStatus(IslandCtrl.trackID, string.Empty, LevelNum.ToString());
		// Marks the unlock and saves once, so later refreshes take the already-played branch.
		if (lsd != null && !lsd.unlockedAnimationPlayed) {
			lsd.unlockedAnimationPlayed = true;
			GamePrefs.Save<TriPeaks.SavedData>(TriPeaks.savedData);
		}
    }

    IEnumerator DoPlayDotAnimation(GameObject dotGO) {
        dotGO.SetActive(true);

        // The dot grows from zero to its current scale and stops within 0.01 on x, or when the dot
        // is destroyed.
        Vector3 targetScale = dotGO.transform.localScale;
        dotGO.transform.localScale = Vector3.zero;

        Vector3 vel = Vector3.zero;

        while( dotGO != null && Math.Abs(dotGO.transform.localScale.x-targetScale.x) > 0.01f ) {
            dotGO.transform.localScale = Vector3.SmoothDamp(dotGO.transform.localScale, targetScale, ref vel, pathEffectAppearInterval);
            yield return null;
        }
    }
	
	/// <summary>
	/// Reads only existing saved records and creates none. On bonus tracks a level is read only if
	/// the track's levelDatas has at least LevelNum entries.
	/// </summary>
	void RefreshGoldenStars() {
        if(IslandCtrl == null) { return; /* leaving island where logic was still waiting */ }

        TriPeaks.LevelStatusData lsd = null;
		if (IslandCtrl.trackID == PlayfieldDataDB.MAIN_TRACK_ID)
			lsd = TriPeaks.savedData.GetExistingLevelStatus(LevelNum);
		else {
			BonusLevelTrack levelTrack = TriPeaks.savedData.GetExistingBonusLevelTrack(IslandCtrl.trackID);
			if (levelTrack != null && levelTrack.levelDatas.Length >= LevelNum)
				lsd = levelTrack.GetExistLevelData(LevelNum);
		}
		if (lsd == null) {
			goldStarGo.SetActive(false);
			goldCompletionStar.SetActive(false);
			goldStreakStar.SetActive(false);
			goldTimeStar.SetActive(false);
		} else {
			goldStarGo.SetActive(true);
			// With a record present, each sub-star is only switched on here; a false flag leaves
			// that star as it was.
			if (lsd.completed)
				goldCompletionStar.SetActive(true);
			if (lsd.streaked)
				goldStreakStar.SetActive(true);			
			if (lsd.speeded)
				goldTimeStar.SetActive(true);
		}
	}
	
	void RefreshRedStars() {
        if(IslandCtrl == null) { return; /* leaving island where logic was still waiting */ }


		// Only the main, TikiSkies and TikiSeas tracks get red stars; on other tracks they are
		// left as they are.
		if (IslandCtrl.trackID == PlayfieldDataDB.MAIN_TRACK_ID || 
			IslandCtrl.trackID == PlayfieldDataDB.TIKISKIES_TRACK_ID ||
			IslandCtrl.trackID == PlayfieldDataDB.TIKISEAS_TRACK_ID) {
			TriPeaks.LevelStatusData lsd = null;
			if (IslandCtrl.trackID == PlayfieldDataDB.MAIN_TRACK_ID)
				lsd = TriPeaks.savedData.GetOrCreateLevelStatus(LevelNum.ToString());
			else
				lsd = TriPeaks.savedData.GetOrCreateLevelStatus(IslandCtrl.trackID, string.Empty, LevelNum.ToString());

			if (lsd == null) {
				redStarGo.SetActive(false);
				redStreakStar.SetActive(false);
				redTimeStar.SetActive(false);
				redCompletionStar.SetActive(false);
			} else {
				// Red stars show only while the current event player data has event data; each one
				// then follows the red star level flags for this track and level.
				LeaderboardEventPlayerData playerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
				bool shouldDisplay = false;
				if (playerData != null) {
					LeaderboardEventStaticData eventData = playerData.GetEventData();
					shouldDisplay = (eventData != null);
				}
				redStarGo.SetActive(shouldDisplay);					
				if (shouldDisplay) {
					LeaderboardEventPlayerData.RedStarLevel starLevel = playerData.GetRedStarLevel(IslandCtrl.trackID, LevelNum);
					if (starLevel != null) {
						if (starLevel.completion)
							redCompletionStar.SetActive(true);
						if (starLevel.streak)
							redStreakStar.SetActive(true);			
						if (starLevel.time)
							redTimeStar.SetActive(true);
					}
				}
			}
		}
	}

    /// <summary>
    /// Picks one friend at random among those recorded for this node's running level number and
    /// loads the picture; nodes without friends hide the portrait.
    /// </summary>
    private void RefreshFBFriendPic()
    {
        var friendsByLevel = IslandManager.Inst.friendsByLevel;
        if (friendsByLevel != null && friendsByLevel.ContainsKey(LevelNumForFacebookScore))
        {
            List<string> picIds = friendsByLevel[LevelNumForFacebookScore];
            int index = UnityEngine.Random.Range(0, picIds.Count);
            string picId = picIds[index];
            ProfilePageHelper.SetFriendPic(delegate(Sprite sprite, string pId) {
                // The picture may arrive after the node is destroyed.
                if (!this)
                    return;
                if (userPortraitGO && userPortraitGO.transform.childCount > 0)
                {
                    userPortraitGO.SetActive(true);
                    UserPortraitUIController portrait = userPortraitGO.transform.GetChild(0).GetComponent<UserPortraitUIController>();
                    if (portrait != null)
                    {
                        portrait.SetSprite(sprite, pId, false, true);
                    }
                }
            }, picId);
        }
        else
        {
            userPortraitGO.SetActive(false);
        }
    }

    /// <summary>
    /// Orders dots by string comparison of their names.
    /// </summary>
    private static int SortPathDots(Image img1, Image img2) {
         return (img1.gameObject.name.CompareTo(img2.gameObject.name));
    }

}
