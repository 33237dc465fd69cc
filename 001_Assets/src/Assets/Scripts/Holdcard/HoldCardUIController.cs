/*
 * Drives the hold-card button that sits on the hold pile: Start hides it, Show moves it under the
 * game's card root at the pile position and enables it, and a click asks the game to hold a card.
 */
using UnityEngine;
using System.Collections;
using Ixviro.V1_1;

public class HoldCardUIController : MonoBehaviour
{
	public BetterButton btn;
	public Animator animator;
	public ParticleSystem ps;

	private CoroutineHandle holdCardCoro;

	// Use this for initialization
	void Start()
	{
		Hide();
	}
	
	public bool IsShowing()
	{
		return (btn && btn.gameObject && btn.gameObject.activeSelf);
	}

	public void Show(Vector3 holdPilePos)
	{
		if (gameObject)
		{
			// Reparenting first makes the local position, rotation and scale set below relative to
			// the card root.
			transform.SetParent(TriPeaks.Inst.cardsRoot);
			
			transform.localPosition = holdPilePos;
			transform.localRotation = Quaternion.identity;
			transform.localScale = new Vector3(2.8f, 2.8f, 1f);
		}
		if (btn)
		{
			btn.interactable = true;
		}

		if (animator)
		{
			animator.Play("holdCard_show");
		}
		
		BenefitEffect benefit = BenefitManager.Inst.CheckTotalBenefits(BenefitType.HOLD_CARD);
		TripeaksAnalyticsV2.SendUIEvent("hold_card", "show", benefit == null ? string.Empty : benefit.benefitId);
	}

	public void Hide()
	{
		if (btn)
		{
			btn.interactable = false;
		}

		if (animator)
		{
			animator.Play("holdCard_hide");
		}
	}

	public void PlayFX()
	{
		UpdateMgr.Inst.StartSequence(gameObject, DoPlayFX());
	}
	
	IEnumerator DoPlayFX()
	{
		if (ps != null)
		{
			yield return WaitTimer.Wait(0.5f);
			ps.Play();
			Jukebox.Inst.PlaySFX("SFX_cardPlace");
		}
		
		yield return null;
	}

	public void OnButtonClicked()
	{
		HoldCard();
	}

	private void HoldCard()
	{
		Jukebox.Inst.PlaySFX("SFX_cardPlace");
		// The sound plays even when the click is then ignored, and a hold routine that is still
		// running blocks a second hold.
		if (holdCardCoro != null	
			&& !holdCardCoro.IsDone)
		{
			return;
		}
		
		var tri = TriPeaks.Inst;
		if (tri == null)
		{
			return;
		}
		
		// A hold only starts while a game is running, input is accepted and the game is not
		// paused.
		if (tri.IsPlayingGame && tri.isCheckInput() && !tri.IsGamePaused)
		{
			holdCardCoro = TriPeaks.Inst.HoldCard();
			TripeaksAnalyticsV2.SendLevelEvent("hold_card", 0, -1, -1);
		}
	}
}
