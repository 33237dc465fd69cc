/*
 * Plays the map's animated character. Each play method moves the shared poiRoot to an anchor
 * transform taken from TriPeaksPoiLevelSettings, then switches PoiEventStates to a named state,
 * and most also play the bark sound. When no settings instance exists, the state still changes but
 * the position does not. A flag limits the run animation to once until the run-around animation
 * clears it.
 */
using Ixviro.V1_0;
using EventStates = Ixviro.V1_1.EventStates;
using UnityEngine;

public class TriPeaksPoiAnimController : Dispatcher
{
	/// <summary>
	/// Holds the first instance that wakes. Later instances leave it unchanged, and it is cleared
	/// only when that first instance is destroyed.
	/// </summary>
	public static TriPeaksPoiAnimController Inst;

	public EventStates PoiEventStates;

	public Transform poiRoot;

	/// <summary>
	/// Blocks playPoiRun from repeating. It is cleared by Start and by playPoiRunAround.
	/// </summary>
	private bool alreadyRan;

	protected override void Awake()
	{
		base.Awake();
		if (Inst == null)
		{
			Inst = this;
		}
	}

	private void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	public void Start()
	{
		alreadyRan = false;
		// When no settings instance exists, nothing is positioned or started here.
		if ((bool)TriPeaksPoiLevelSettings.Inst)
		{
			if (TriPeaksPoiLevelSettings.Inst.startInIdle)
			{
				playPoiIdle();
			}
			else
			{
				SetPosition(TriPeaksPoiLevelSettings.Inst.poiPos);
			}
		}
	}

	public void Ready(Dispatcher sender = null)
	{
		if ((bool)TriPeaksPoiLevelSettings.Inst)
		{
			SetPosition(TriPeaksPoiLevelSettings.Inst.poiPos);
		}
		SetState("ready");
	}

	public void playPoiIdle(Dispatcher sender = null)
	{
		if ((bool)TriPeaksPoiLevelSettings.Inst)
		{
			SetPosition(TriPeaksPoiLevelSettings.Inst.poiPosIdle);
		}
		SetState("idle_event");
	}

	public void playPoiRun(Dispatcher sender = null)
	{
		// Run is refused only when settings exist and forbid it. Without settings, the run goes
		// ahead.
		if ((bool)TriPeaksPoiLevelSettings.Inst && !TriPeaksPoiLevelSettings.Inst.allowRun)
		{
			return;
		}
		if (!alreadyRan)
		{
			if ((bool)TriPeaksPoiLevelSettings.Inst)
			{
				SetPosition(TriPeaksPoiLevelSettings.Inst.poiRunPos);
			}
			SetState("run_event");
			Jukebox.Inst.PlaySFX("SFX_dogBarkSlow");
			alreadyRan = true;
		}
	}

	public void playPoiJumpVert(Dispatcher sender = null)
	{
		if ((bool)TriPeaksPoiLevelSettings.Inst)
		{
			SetPosition(TriPeaksPoiLevelSettings.Inst.poiPosJumpVert);
		}
		SetState("jumpvert_event");
		Jukebox.Inst.PlaySFX("SFX_dogBarkSlow");
	}

	public void playPoiRunReady(Dispatcher sender = null)
	{
		if ((bool)TriPeaksPoiLevelSettings.Inst)
		{
			SetPosition(TriPeaksPoiLevelSettings.Inst.poiRunPos);
		}
		SetState("run_ready");
	}

	public void playPoiRunRtoL(Dispatcher sender = null)
	{
		if ((bool)TriPeaksPoiLevelSettings.Inst)
		{
			SetPosition(TriPeaksPoiLevelSettings.Inst.poiPos);
		}
		SetState("runRtoL");
		Jukebox.Inst.PlaySFX("SFX_dogBarkSlow");
	}

	public void playPoiJumpAcrossScreen(Dispatcher sender = null)
	{
		if ((bool)TriPeaksPoiLevelSettings.Inst)
		{
			SetPosition(TriPeaksPoiLevelSettings.Inst.poiPosJumpAcross);
		}
		SetState("jumpacross_event");
		Jukebox.Inst.PlaySFX("SFX_dogBarkSlow");
	}

	public void playPoiJump(Dispatcher sender = null)
	{
		if ((bool)TriPeaksPoiLevelSettings.Inst)
		{
			SetPosition(TriPeaksPoiLevelSettings.Inst.poiPos);
		}
		SetState("jump_event");
		Jukebox.Inst.PlaySFX("SFX_dogBarkSlow");
	}

	public void playPoiRunAround(Dispatcher sender = null)
	{
		if ((bool)TriPeaksPoiLevelSettings.Inst)
		{
			SetPosition(TriPeaksPoiLevelSettings.Inst.poiPosRunAround);
		}
		SetState("runaround_event");
		// Clearing the flag here lets the next playPoiRun play again.
		alreadyRan = false;
	}

	public void playPoiCelebration(Dispatcher sender = null)
	{
		if ((bool)TriPeaksPoiLevelSettings.Inst)
		{
			SetPosition(TriPeaksPoiLevelSettings.Inst.poiPos);
		}
		SetState("celebration_event");
		Jukebox.Inst.PlaySFX("SFX_dogBarkSlow");
	}

	private void SetPosition(Transform t)
	{
		if ((bool)poiRoot && (bool)t)
		{
			poiRoot.position = t.position;
		}
	}

	/// <summary>
	/// Every request passes through "ready" before the target state, even when the target is the
	/// current state.
	/// </summary>
	private void SetState(string stateName)
	{
		PoiEventStates.ChangeStateTo("ready");
		PoiEventStates.ChangeStateTo(stateName);
	}
}
