/*
 * Keeps the bottom HUD's visibility as flags flipped by real-time sequences started through
 * UpdateMgr, with show and hide each waiting out the other's in-progress flag so they never
 * overlap. It also shows or hides the end-game button group on HudBottomController after a
 * quarter-second delay, and on Start hands the streak meter and in-game boosters over to TriPeaks.
 * The first instance to wake becomes Inst and clears it when destroyed.
 */
using System.Collections;
using UnityEngine;

public class TriPeaksHUD : ReloadableMonoBehaviour
{
	public static TriPeaksHUD Inst;

	public GameObject   newStreakMeter;
	public GameObject	streakcap;
	public Anim2dPlayer	newStreakAnimPlayer;
	
	//Visibility
	/////////////////////////////////////
	
	[System.NonSerialized]private bool mVisible;
    [System.NonSerialized]private bool mShowing;
    private bool mHiding;

    private void Start()
    {
        SetInGameBoosters();
    }

    void Awake()
	{
		// Only the first instance is stored; later instances leave Inst pointing at the earlier
		// one.
		if (Inst == null) Inst = this;
	}

    void OnDestroy()
    {
        if (Inst == this)
            Inst = null;
    } 
	
	//Shows bottom HUD with animation
	public CoroutineHandle Show()
	{
        return UpdateMgr.Inst.StartSequence(null, DoShow(), SequenceType.RealTime, true);
	}
	
	//Hides the bottom HUD with animation
	public CoroutineHandle Hide()
	{
        return UpdateMgr.Inst.StartSequence(null, DoHide(), SequenceType.RealTime, true);
	}

    public CoroutineHandle ShowEndGameButton()
    {
        return UpdateMgr.Inst.StartSequence(null, DoShowEndGameButton(), SequenceType.RealTime, true);
    }

    public CoroutineHandle HideEndGameButton()
    {
        return UpdateMgr.Inst.StartSequence(null, DoHideEndGameButton(), SequenceType.RealTime, true);
    }
    
    IEnumerator DoShowEndGameButton()
    {
        // Already showing, so the delayed show is skipped entirely.
        if (HudBottomController.Inst.IsShowing)
        {
            yield break;
        }
        yield return WaitTimer.Wait(.25f);

        HudBottomController.Inst.ShowGameOverGroup();
        
    }

    IEnumerator DoHideEndGameButton()
    {

        yield return WaitTimer.Wait(.25f);

        // Checked after the delay, so the state at the end of the wait decides whether to hide.
        if (!HudBottomController.Inst.IsShowing)
        {
            //the player could have continued
            yield break;
        }

        HudBottomController.Inst.HideGameOverGroup();
    }
    
	
	public IEnumerator DoShow()
	{
        // A hide still running must finish first; then a HUD that is already visible ends the
        // sequence without changes.
        while (mHiding)
        {
            yield return null;
        }

        if (mVisible) yield break;

        mVisible = true;
        mShowing = true;
        // mShowing stays true across this one-frame yield, so a DoHide started meanwhile waits
        // until the show completes.
        yield return null;
        mShowing = false;
	}

    public void ImmediateHide()
    {
        // Only mVisible is cleared and no in-progress flag is touched, so a later DoShow runs in
        // full again.
        mVisible = false;
    }
	
    public IEnumerator DoHide() {
        while (mShowing)
        {
            yield return null;
        }

        if (!mVisible) yield break;

        mHiding = true;
        mVisible = false;

        yield return null;

        mHiding = false; 
    }
    
    //this function is called from UIEvents SetInGameBoosters after HUD state change animation has ended
    public void SetInGameBoosters()
    {
		
        newStreakMeter.SetActive(true);
		TriPeaks.Inst.streakAnimPlayer = newStreakAnimPlayer;
		// Outside a running game neither the streak meter nor the boosters are started, though the
		// meter object is still activated.
		if(TriPeaks.Inst.IsPlayingGame)
		{
			TriPeaks.Inst.StartStreakMeter();
		}
        if (TriPeaks.Inst.IsPlayingGame)
        {
			if(!TriPeaks.Inst.IsTutorialLevels())
			{
				//don't show powerups for tutorials.
				
            	TriPeaks.Inst.ShowInGameBoosters();
			}
        }
    }
}
