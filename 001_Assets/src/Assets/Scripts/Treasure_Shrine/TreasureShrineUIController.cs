/*
 * Shows and hides the shrine screen behind a loading-cloud transition and moves the main camera to
 * the machine. TryShow waits for LoadingClouds, closes the clouds, saves and hides the current
 * context, then shows the panel. The show hooks then move the camera, lower the near clip, open
 * the machine and register the back button. Hide is ignored while the machine is dropping.
 * Otherwise it closes the machine, restores the near clip, undoes the summed camera offset and
 * returns to the saved context.
 */
using UnityEngine;
using System.Collections;


public class TreasureShrineUIController : Ixviro.V1_1.UIBaseController
{
	public static TreasureShrineUIController Inst;
	
	/// <summary>
	/// Target camera position; translateVec accumulates each move toward it so DoHide can undo them
	/// with one opposite Translate.
	/// </summary>
	Vector3 tsCamPos = new Vector3(-7.909f, 1.916f, -25.296f);
	public TreasureShrineMachine tsMachine;
	public ContextSwitcher contextSwitch;
	
	/// <summary>
	/// Near clip before the shrine lowered it. It stays 0 if OnDidFinishShow never ran, and DoHide
	/// then uses 0.1.
	/// </summary>
	float cacheNearClip;
	Vector3 translateVec;
	
	public Canvas hudCanvas;

	void Awake()
	{
		if (Inst == null)
		{
			Inst =  this;
		}
		
		hudCanvas.worldCamera = Camera.main;
		hudCanvas.planeDistance = 3.5f;
		
		contextSwitch = new ContextSwitcher();
	}
	
	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}
	
	//============================
	// show/hide interface	
	//============================
		
	public bool	IsShowing()
	{
		return panel.activeInHierarchy;
	}
	
	public void TryShow()
	{
		// DoHide deactivates the panel itself, after the clouds have closed.
		showCfg.willDisableAfterHide = false;
		UpdateMgr.Inst.StartSequence(DoShow());
	}
	
	IEnumerator DoShow()
	{
		// wait for LoadingCloud Inst exist
		while ( !LoadingClouds.Inst )
		{
			yield return null;
		}
		
		LoadingClouds.Inst.StartLoading(true);
		while (LoadingClouds.Inst.IsCloudClosing)
		{
			yield return null;
		}
		
		// The context swap happens only after IsCloudClosing clears.
		contextSwitch.HideAndSaveContext();
		Show();
		LoadingClouds.Inst.waiting = false;
		while (LoadingClouds.Inst.IsAnimating)
		{
			yield return null;
		}
	}
	
	
	protected override void OnDidStartShow ()
	{
		base.OnDidStartShow();
		UpdateMgr.Inst.StartSequence(camCoro());
		tsMachine.InitMachine();
		UpdateMgr.Inst.StartSequence(tsMachine.gameObject, tsMachine.OpenMachine());
	}
	
	IEnumerator camCoro()
	{
		yield return 0.5f;
		
		// move camera to ts machine position
		translateVec = tsCamPos - Camera.main.transform.position;
		Camera.main.transform.Translate(translateVec);
		yield return null;
	}
	
	protected override void OnDidFinishShow ()
	{
		base.OnDidFinishShow();
		cacheNearClip = Camera.main.nearClipPlane;
		Camera.main.nearClipPlane = 0.1f;
		// set cam for drip setup
		Vector3 recentTo = tsCamPos - Camera.main.transform.position;
		Camera.main.transform.Translate(recentTo);			
		translateVec += recentTo;

		tsMachine.OnReadyToPlay();
		HardwareEventsUtils.RegisterBackBtnEvent("TreasureShrine", Hide);
		
	}

	public override void Hide ()
	{
		// While the machine is dropping, hiding is refused, including from the back button.
		if ( !tsMachine.isDropping )
		{
			HardwareEventsUtils.UnregisterBackBtnEvent("TreasureShrine", Hide);
			UpdateMgr.Inst.StartSequence(DoHide());
		}
	}
	
	protected override void OnDidFinishHide ()
	{
		base.OnDidFinishHide();
	}
	
	IEnumerator DoHide()
	{
		base.Hide();

		// The camera and context are restored only after the machine closes and the clouds cover
		// the screen.
		yield return UpdateMgr.Inst.StartSequence(tsMachine.gameObject, tsMachine.CloseMachine());
		
		while ( !LoadingClouds.Inst )
		{
			yield return null;
		}
		
		LoadingClouds.Inst.StartLoading(true);
		while (LoadingClouds.Inst.IsCloudClosing)
		{
			yield return null;
		}
		
		// camera return to game layout
		if ( cacheNearClip > 0 )
		{
			Camera.main.nearClipPlane = cacheNearClip;
		}
		else
		{
			Camera.main.nearClipPlane = 0.1f;
		}
		Camera.main.transform.Translate(-translateVec);

		contextSwitch.ReturnToContext();
		
		if (panel)
		{
			panel.SetActive(false);
		}
		LoadingClouds.Inst.waiting = false;
		
		while (LoadingClouds.Inst.IsAnimating)
		{
			yield return null;
		}
	}
}
