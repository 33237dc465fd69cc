using System.Collections;

using UnityEngine;


///<summary>Manages blue juice FX</summary>
public class BlueJuiceFXController : MonoBehaviour
{
	/// <summary>
	/// Singleton
	/// </summary>
	public static BlueJuiceFXController Inst;

	/// <summary>
	/// FX prefab - instances are pooled and dispensed
	/// </summary>
	public BlueJuiceFX blueJuicePrefab;

	// pooled instances of blue juice fx
	private BlueJuiceFX[] blueJuices;

	///<summary>init singleton</summary>
	private void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
		}
		else
		{
			Debug.LogWarning("There is already an instance of " + typeof(BlueJuiceFXController) + "!");
		}
	}

	void OnDestroy()
	{
		if(Inst == this)
		{
			if(blueJuices != null)
			{
				foreach(BlueJuiceFX bj in blueJuices)
				{
					if(bj != null)
						Destroy(bj);
				}
			}

			Inst = null;
		}
	}
	
	///<summary>kick off pooling of FX in coroutine - five instances created</summary>
	public void InitPrefab()
	{
		UpdateMgr.Inst.StartSequence(gameObject, DoInitPrefab());
	}

	private IEnumerator DoInitPrefab()
	{
		if (blueJuicePrefab != null && blueJuices == null)
		{
			// init array of pooled instances
			// yield once before each instance created
			blueJuices = new BlueJuiceFX[5];
			for (var i = 0; i < blueJuices.Length; ++i)
			{
				yield return null;
				if (!blueJuices[i])
					blueJuices[i] = SceneHelper.Duplicate(blueJuicePrefab);
			}
		}
	}


	/// <summary>
	/// Launches every pooled FX from source toward target
	/// </summary>
	/// <param name="target">will track to </param>
	/// <param name="source">where the fx will be created</param>
	/// <param name="firstDuration">flight duration of the first fx</param>
	/// <param name="lastDuration">flight duration of the last fx</param>
	/// <param name="firstOffset">where the first fx is destined to end up</param>
	/// <param name="lastOffset">where the last fx is destined to end up</param>
	public void TriggerBlueJuice(Transform target, Transform source, float firstDuration, float lastDuration, Vector3 firstOffset, Vector3 lastOffset)
	{
		if (blueJuices == null || target == null || source == null)
			return;

		// move up to last duration and offset, using index as the 
		// interpolant.  item at index 0 has the first duration and offset
		// item at end of list has the last duration and offset
		for (int i = 0; i < blueJuices.Length; ++i)
		{
			// as long as last index matches last param... 
			float t = MathUtil.InverseLerp(0, blueJuices.Length - 1, i);
			BlueJuiceFX bj = blueJuices[i];
			if (bj == null)
				continue;
			bj.target = target;
			bj.root.position = source.position;
			bj.interpolator.duration = MathUtil.Lerp(firstDuration, lastDuration, t);
			bj.targetOffset = MathUtil.Lerp(firstOffset, lastOffset, t);
			bj.Activate();
		}
	}
}
