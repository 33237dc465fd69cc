/*
 * Holds per-level anchor transforms and behaviour flags for the map character, which
 * TriPeaksPoiAnimController reads through the static Inst (the first instance to wake).
 */
using Ixviro.V1_0;
using UnityEngine;

public class TriPeaksPoiLevelSettings : Dispatcher
{
	public static TriPeaksPoiLevelSettings Inst;

	public Transform poiPos;

	public Transform poiPosJumpAcross;

	public Transform poiPosRunAround;

	public Transform poiPosIdle;

	public Transform poiRunPos;

	public Transform poiPosReady;

	public Transform poiPosJumpVert;

	public bool startInIdle;

	public bool allowRun = true;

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
}
