/*
 * Handles the scene's menu buttons: feedback, sound on and off, forfeiting the game, and buying
 * coins. Sound state is saved in PlayerPrefs under "mute", 0 for on and 1 for off. Forfeit runs as
 * one confirmation sequence at a time, which waits on a dialog callback and raises
 * onForfeitGameClicked only when the player confirms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_1;
using Ixviro.V1_0;
using UnityEngine;

/// <summary>
/// This class defines all the game management butttons on tripeaks scene.
/// </summary>
public class TriPeaksRalteroButtons: ReloadableMonoBehaviour {
	
	public static TriPeaksRalteroButtons Inst; 
	public bool soundOn = true;
    private CoroutineHandle forfeitGameCoro = null;

    public event Delegates.Action onForfeitGameClicked;

	void Awake(){
		if (Inst == null){
			Inst = this;
		}
	}
	
    void OnDestroy(){
		if (Inst == this)
        {
            Inst = null;
        }
    }
	
	void Start () {
        UpdateMgr.Inst.StartSequence(null, DoStart(), SequenceType.RealTime, true);
        // PlayerPrefs.GetInt returns 0 for a missing key, so sound starts on when nothing was
        // saved.
        soundOn = PlayerPrefs.GetInt("mute") == 0;
    }

    IEnumerator DoStart()
    {
        yield return null;
    }
	
	public void OnFeedbackClicked( Dispatcher sender = null)
    {
        TriPeaksWufooFeedback.ShowFeedback();
    }

    public void SoundOn(Dispatcher sender = null)
    {
        soundOn = true;
        Jukebox.Inst.SoundEnabled = true;
        // Music is tied to the sound setting, so both switch together.
        Jukebox.Inst.MusicEnabled = Jukebox.Inst.SoundEnabled;
        Jukebox.Inst.PlayLastAttemptedMusic();
        Jukebox.Inst.PauseMusic(false);
        PlayerPrefs.SetInt("mute", 0);
    }//SoundOn

    public void SoundOff(Dispatcher sender = null)
    {
        soundOn = false;
        Jukebox.Inst.SoundEnabled = false;
        Jukebox.Inst.MusicEnabled = Jukebox.Inst.SoundEnabled;
        Jukebox.Inst.PauseMusic(true);
        PlayerPrefs.SetInt("mute", 1);
    }//SoundOff
	
	public void QuitGame(Dispatcher sender = null){
        // The handle is null before the first click and done once the previous dialog has closed;
        // clicks while a dialog is open are ignored.
        if ((forfeitGameCoro == null) || forfeitGameCoro.IsDone)
        {
            forfeitGameCoro = UpdateMgr.Inst.StartSequence(null, DoQuitGame());
        }
    }

    private IEnumerator DoQuitGame()
    {


        bool confirmed = false;
        bool canceled = false;
        // A delegate to use for a confirmation dialog.
        string forfeitDes1 = Text.Inst["forfeit_question"];
        // The dialog's callback sets exactly one of the two flags, which the loop below polls once
        // per frame.
        Delegates.Action<bool> res = delegate(bool result)
        {
            if (result == true)
            {
                // Player confirmed.
                confirmed = true;
            }
            else
            {
                // Player decided not to.
                canceled = true;
            }
        };

        // Display the confirmation dialog.
        GenericDialog.Inst.Confirm(Text.Inst["forfeit_title"], forfeitDes1, Text.Inst["Yes"], Text.Inst["No"], res);

        while (confirmed == false && canceled == false)
        {
            // Wait until the player answers.
            yield return null;
        }

        // A cancel ends the sequence without raising the forfeit event.
        if (canceled == true) yield break;

        
        Debug.Log("====== QUIT GAME =====");
        // With no subscribers the event is null, so it is only invoked when something listens.
        if (this.onForfeitGameClicked != null)
        {
            this.onForfeitGameClicked();
        }
        
    }

    public void ShowBuyTokensDialog(Dispatcher sender)
    {
		CoinsPurchaseUI.Inst.Show(null, "raltero_menu");

    }
}
