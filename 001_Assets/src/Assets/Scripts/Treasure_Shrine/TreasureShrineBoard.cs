/*
 * Runs an animated info board that rotates through header and body text pairs and can switch to a
 * win display. DisplayBoard plays the show animation, waits until the animator reaches its idle
 * state, then starts a coroutine that steps through the upperText/lowerText lists every
 * CYCLE_DELAY; HideBoard stops it. RefreshText rebuilds the two lists, so InitBoard must run first
 * for the jackpot lines to carry its text. A previous-winner pair may be appended later by a
 * network callback. DoShowWinInfo replaces the rotating lines with the reward's text.
 */
using System.Collections;
using System.Collections.Generic;
using Raltero;
using Raltero.Api;
using UnityEngine;
using UnityEngine.UI;

public class TreasureShrineBoard : MonoBehaviour
{
	public Animator boardAnimator;
	public GameObject boardText;
	public UnityEngine.UI.Text boardUpperText;
	public UnityEngine.UI.Text boardLowerText;
	public UnityEngine.UI.Text winningsText;
	public TokenFlyOver tokenFly;
	
	/// <summary>
	/// Pause between text pairs, yielded from DoCycleText after each pair is drawn.
	/// </summary>
	float CYCLE_DELAY = 5.0f;
	float WIN_INFO_DURATION = 7.0f;
	int NUM_CYCLING_TEXT = 3;
	bool cycleText = false;
	
	/// <summary>
	/// Parallel lists: entry i of upperText is the header for entry i of lowerText, so every add
	/// goes to both.
	/// </summary>
	List<string> upperText = new List<string>();
	List<string> lowerText = new List<string>();
	int textCycleIndex = 0;
	
	string winUpperText = null;
	string winLowerText = null;
	string jackpotRewardText = null;
	
	/// <summary>
	/// Kept so HideBoard can stop the rotation started by CycleText.
	/// </summary>
	CoroutineHandle textCycleCoro;

	public void DisplayBoard()
	{
		UpdateMgr.Inst.StartSequence(gameObject, DoDisplayBoard());
	}
	
	public IEnumerator DoDisplayBoard()
	{
		boardText.SetActive(false);
		RefreshText();
		boardAnimator.Play("winnerBoard_show");
		Jukebox.Inst.PlaySFX("sfx_tShrine_info_board", 1.0f);
		// The null check ends the wait if the animator is destroyed during the show animation.
		while ( boardAnimator &&
			boardAnimator.GetCurrentAnimatorStateInfo(0).IsName("winnerBoard_idle") == false )
		{
			yield return null;
		}
		boardText.SetActive(true);
		CycleText();
	}
	
	public void HideBoard()
	{
		UpdateMgr.Inst.StopSequence(textCycleCoro);
		cycleText = false;
		boardText.SetActive(false);
		boardAnimator.Play("winnerBoard_hide");
		Jukebox.Inst.PlaySFX("sfx_tShrine_info_board", 1.0f);
	}
	
	public void InitBoard(string jackpotText)
	{
		// Stored for RefreshText, which shows it as the jackpot line and under the previous
		// winner's name.
		jackpotRewardText = jackpotText;
	}
	
	public void RefreshText()
	{
		upperText.Clear();
		lowerText.Clear();
		// Resetting the index makes the how-to-play pair show first.
		textCycleIndex = 0;
		
		upperText.Add(Text.Inst.TranslateIfContains("ts_how_to_play_top"));
		lowerText.Add(Text.Inst.TranslateIfContains("ts_how_to_play_bottom"));

		upperText.Add(Text.Inst.TranslateIfContains("ts_jackpot_bucket"));
		lowerText.Add(Text.Inst.TranslateIfContains("ts_jackpot_bucket_info"));

		upperText.Add(Text.Inst.TranslateIfContains("ts_todays_jackpot"));
		lowerText.Add(jackpotRewardText);

		upperText.Add(Text.Inst.TranslateIfContains("ts_free_medallions"));
		lowerText.Add(Text.Inst.TranslateIfContains("ts_free_medallions_info"));

		winUpperText = Text.Inst.TranslateIfContains("ts_youve_won");
		winLowerText = string.Empty;
		
		// The winner pair is added only when this reply arrives, which can be after rotation has
		// started. The `!this` checks skip the add if the board was destroyed in the meantime.
		TreasureShrineNetwork.Inst.GetLastWinner(delegate(TreasureShrineWinnerModel winnerModel, GAENetworkError error)
		{
			if (!this) return;
			if (error == null && winnerModel != null)
			{	
				string playerName = winnerModel.GetPlayerName();
				// With no name in the model, a second async lookup by fbId and playerId supplies
				// it before the pair is added.
				if (string.IsNullOrEmpty(playerName))
				{
					string fbId = winnerModel.GetFbId();
					string playerId = winnerModel.playerUUID;
					string picId = winnerModel.GetPicId();
					ProfilePageData.Inst.GetPlayerName(delegate(string name_)
					{
						if (!this) return;
						upperText.Add(Text.Inst.TranslateIfContains("ts_previous_winner"));
						lowerText.Add(name_ + "\n" + jackpotRewardText);
					}, fbId, playerId);
				}
				else
				{

					upperText.Add(Text.Inst.TranslateIfContains("ts_previous_winner"));
					lowerText.Add(playerName + "\n" + jackpotRewardText);
				}
			}
		});
		
	}
	
	public void CycleText()
	{
		cycleText = true;
		textCycleCoro = UpdateMgr.Inst.StartSequence(gameObject, DoCycleText());
	}

	IEnumerator DoCycleText()
	{		
		
		boardText.SetActive(true);
		boardLowerText.gameObject.SetActive(true);
		winningsText.gameObject.SetActive(false);
		while (cycleText)
		{
			// RefreshText adds four pairs before rotation starts, so index 0 exists.
			boardUpperText.text = upperText[textCycleIndex];
			InlinePicText.DrawLocalizedText(boardLowerText, lowerText[textCycleIndex]);
			
			++textCycleIndex;
			
			// Compared against the current Count, so a winner pair appended mid-rotation joins in.
			// With five pairs the index runs 0,1,2,3,4,0.
			if (textCycleIndex >= upperText.Count)
			{
				textCycleIndex = 0;
			}
			
			yield return CYCLE_DELAY;
		}
	}
	
	public void ClearBoard()
	{
		// The coroutine is not stopped here; its loop ends the next time it checks the cleared
		// flag.
		cycleText = false;
		boardText.SetActive(false);
	}
	
	/// <summary>
	/// Shows the win view, using the header RefreshText prepared and the reward's display text.
	/// Coin rewards fly tokens to the coin meter. Any other reward plays the jackpot and applause
	/// sounds.
	/// </summary>
	public IEnumerator DoShowWinInfo(RewardItem rItem, Transform coinMeter, UnityEngine.UI.Text coinText)
	{		
		boardText.SetActive(true);
		boardUpperText.text = winUpperText;
		boardLowerText.gameObject.SetActive(false);
		winningsText.gameObject.SetActive(true);
		winningsText.text = rItem.DisplayText();
		if (rItem.rewardType == RewardType.COIN)
		{
			tokenFly.Fly(coinMeter, coinText, true);
		}
		else
		{
			Jukebox.Inst.PlaySFX("sfx_tShrine_win_jackpot", 1.0f);
			Jukebox.Inst.PlaySFX("SFX_audienceApplause", 1.0f);
			Jukebox.Inst.PlaySFX("sfx_tShrine_mini_tiki_awe", 1.0f);
		}

		yield return WIN_INFO_DURATION;
		Jukebox.Inst.PlaySFX("sfx_tShrine_end_game", 1.0f);
	}
}
