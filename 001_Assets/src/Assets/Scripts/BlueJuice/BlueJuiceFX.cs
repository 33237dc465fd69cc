using System.Collections;

using UnityEngine;

///<summary>FX for blue juice</summary>
public class BlueJuiceFX : ReloadableMonoBehaviour
{
	/// <summary>
	/// the curvature/motion of the FX while it flies to it's destination
	/// </summary>
	public Vector3 peakDisplacement;

	/// <summary>
	/// the destination as an offset to the target
	/// </summary>
	public Vector3 targetOffset;

	/// <summary>
	/// the destination of the FX
	/// </summary>
	[System.NonSerialized]
	public Transform target;

	/// <summary>
	/// The starting position of the FX
	/// </summary>
	[System.NonSerialized]
	public Vector3 origPos;

	/// <summary>
	/// where the FX was last frame
	/// </summary>
	[System.NonSerialized]
	public Vector3 lastPos;

	/// <summary>
	/// my transform
	/// </summary>
	[System.NonSerialized]
	public Transform root;

	/// <summary>
	/// Interpolates the FX from one place to another
	/// </summary>
	public Interpolator interpolator = 
		new Interpolator(1.0f, Interpolator.SlopeType.Linear, Interpolator.SlopeType.Slow, 0.0f);

	private void Awake()
	{
		root = transform;
		gameObject.SetActive(false);
	}

	///<summary>Activate the FX.  Saves initial position and kicks off moving</summary>
	public void Activate()
	{
		gameObject.SetActive(true);
		origPos = root.position;
		lastPos = origPos;
		interpolator.t = 0.0f;
		interpolator.Init();
		foreach (var emitter in root.GetComponentsInChildren<ParticleSystem>(true))
		{
			emitter.Clear();
		}
		UpdatePosition();
	}

	private void UpdatePosition()
	{
		UpdateMgr.Inst.StartSequence(gameObject, DoUpdatePosition());
	}

	private IEnumerator DoUpdatePosition()
	{
		while (interpolator.t < 1.0f)
		{
			// Linear movement
			lastPos = interpolator.Advance(origPos, target ? target.position + targetOffset : lastPos);

			// Curved movement
			root.position = lastPos + peakDisplacement * Mathf.Sin(interpolator.t * Mathf.PI);
			yield return null;
		}
		gameObject.SetActive(false);
	}
}
