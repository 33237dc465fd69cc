/*
 * Drives a briefcase widget whose show and hide events fire only once saved data marks the
 * levelToShow level completed. Showing also needs the pre-game screen to be absent or hidden, this
 * briefcase not already in its show state, and no other listed briefcase showing. It then turns
 * FakeButton on and EuInput off, and hiding reverses both. Unlocking raises onUnlock and runs a
 * sequence that briefly shows a tutorial arrow.
 */
using UnityEngine;
using System.Collections;
using Ixviro.V1_0;
using EventStates = Ixviro.V1_1.EventStates;

public class Briefcase : Dispatcher
{
	[HideInInspector]
	public const string EXPERT_LEVELS_LOCKED_TITLE = "expert_levels_locked_title";

	public int trackId = 0;

	public EventStates briefcaseEventStates;
	public EventStates[] otherBriefcaseStates;

	public int levelToShow = 0;
	public Anim2dPlayer hudAnim2dPlayer;

	public GameObject FakeButton;
	public euInput EuInput;

	public event Callback onUnlock;
	public event Callback onTurnOffEUInput;
	public event Callback onTurnOnEUInput;
	public event Callback onShowBriefcase;
	public event Callback onHideBriefcase;

	public void ShowBriefcase(Dispatcher sender)
	{
		if (null != onShowBriefcase && ShouldToggleBriefcase())
		{

			if ((null == TriPeaksPreGame.Inst) ||
				(null != TriPeaksPreGame.Inst && false == TriPeaksPreGame.Inst.IsShowing()))
			{
				if (null == briefcaseEventStates || briefcaseEventStates.currentState != "show")
				{
					if (!IsAnyOtherBriefcaseShowing())
					{
						onShowBriefcase(this);
						if (null != FakeButton)
						{
							FakeButton.SetActive(true);
						}
						if (null != EuInput)
						{
							EuInput.enabled = false;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Acts only when onTurnOffEUInput has a subscriber, and never raises that event itself.
	/// </summary>
	public void TurnOffEuInput(Dispatcher sender)
	{
		if(null != onTurnOffEUInput)
		{
			if (null != EuInput)
			{
				EuInput.enabled = false;
			}
		}
	}

	public void TurnOnEuInput(Dispatcher sender)
	{
		if(null != onTurnOnEUInput)
		{
			if (null != EuInput)
			{
				EuInput.enabled = true;
			}
		}
	}

	public void HideBriefcase(Dispatcher sender)
	{
		// Click pass-through is set on every call, even when the guard below blocks the hide.
		GetComponent<euView>().MakeClickPassThrough();
		if (null != onHideBriefcase && ShouldToggleBriefcase())
		{
			// Skips when the HUD animation last played its hide state, so a repeated hide does not
			// raise the event again.
			if (null == hudAnim2dPlayer || hudAnim2dPlayer.LastAnimStateName != "hide")
			{
				onHideBriefcase(this);
				if (null != FakeButton)
				{
					FakeButton.SetActive(false);
				}
				if (null != EuInput)
				{
					EuInput.enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Raises onShowBriefcase without the completion and other-briefcase checks that ShowBriefcase
	/// makes.
	/// </summary>
	public void ShowIfActive(Dispatcher sender)
	{
		if (gameObject.activeSelf && null != onShowBriefcase)
		{
			onShowBriefcase(this);
		}
	}

	public void HideIfActive(Dispatcher sender)
	{
		if (gameObject.activeSelf && null != onHideBriefcase)
		{
			onHideBriefcase(this);
		}
	}

	private bool ShouldToggleBriefcase()
	{
		// A level with no saved status counts as not completed, so the briefcase does not toggle.
		var bonusStatus = TriPeaks.savedData.GetExistingLevelStatus(this.levelToShow);
		if (null == bonusStatus)
		{
			return false;
		}
		return bonusStatus.completed;
	}

	private bool IsAnyOtherBriefcaseShowing()
	{
		if (null == otherBriefcaseStates)
		{
			return false;
		}
		foreach (var otherBriefcase in otherBriefcaseStates)
		{
			if (otherBriefcase != null && otherBriefcase.currentState == "show")
			{
				return true;
			}
		}
		return false;
	}

	public void OnClickBriefcase(Dispatcher sender)
	{
		NewUICompatibilityHelper.Inst.OnClickBriefcase(trackId);
		if (null != EuInput)
		{
			EuInput.enabled = true;
		}
	}

	public void OnUnlock(Dispatcher sender = null)
	{
		if (null != onUnlock)
		{
			onUnlock(this);
		}

		// Runs the arrow coroutine with a 3f duration and an offset of 2.5 units down the local Y
		// axis.
		UpdateMgr.Inst.StartSequence(null, DoShowArrowBriefly(3f, new Vector3(0f, -2.5f, 0f)),
			SequenceType.Normal, true);
	}

	private IEnumerator DoShowArrowBriefly(float duration, Vector3 offset)
	{
		if (false == TriPeaksTutorial.Inst)
		{
			yield break;
		}

		TriPeaksTutorial.Inst.ShowArbitraryArrowLocalPos(transform, offset);

		yield return duration;

		// Checks the tutorial again after the wait, because it may be gone by then.
		if (false == TriPeaksTutorial.Inst)
		{
			yield break;
		}
		
		TriPeaksTutorial.Inst.HideArrow();
	}
}
