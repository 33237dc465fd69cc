/*
 * Moves a penguin upward and destroys it, awarding tokens if it is clicked on the way. DoStart
 * lifts root from its start height minus the entering distance to its start height plus that
 * distance, then destroys the object. OnClicked stops that sequence, grants tokens at root's
 * position and runs a second rise before destroying the object.
 */
using UnityEngine;

using Ixviro.V1_1;

using System.Collections;

[DisallowMultipleComponent]
public class FloatingPenguin : MonoBehaviour
{
	public Transform root = null;

	public long tokens = 10;
	
	public float howLongToAscendEntering = 1.0f;
	public float howFarToAscendEntering = 2.0f;
	public float howLongToAscendExiting = 1.0f;
	public float howFarToAscendExiting = 2.0f;

	private CoroutineHandle enterCoro = null;

	void Awake()
	{
		if(root == null) root = this.gameObject.transform;
	}

	// Use this for initialization
	void Start ()
	{
		enterCoro = UpdateMgr.Inst.StartSequence(gameObject, DoStart());
	}

	IEnumerator DoStart()
	{
		// With the defaults, the root moves from y-2 to y+2 over one second.
		float currentY = root.position.y-howFarToAscendEntering;
		float targetY = root.position.y+howFarToAscendEntering;
		for(float t=0.0f; t<howLongToAscendEntering; t += Time.deltaTime)
		{
			root.SetPositionY(Mathf.Lerp(currentY, targetY, t/howLongToAscendEntering));
			yield return null;
		}
		root.SetPositionY(targetY);

		GameObject.Destroy(this.gameObject);
	}

	public void OnClicked()
	{
		// enterCoro is set to null here, so only the first click counts.
		if(root != null && enterCoro != null)
		{
			UpdateMgr.Inst.StopSequence(enterCoro, true);
			enterCoro = null;
			UpdateMgr.Inst.StartSequence(gameObject, DoOnClicked());
		}
	}

	IEnumerator DoOnClicked()
	{
		TriPeaks.Inst.WinTokensInt(tokens, root.position);

		float currentY = root.position.y;
		float targetY = currentY+howFarToAscendExiting;
		for(float t=0.0f; t<howLongToAscendExiting; t += Time.deltaTime)
		{
			root.SetPositionY(Mathf.Lerp(currentY, targetY, t/howLongToAscendExiting));
			yield return null;
		}
		root.SetPositionY(targetY);

		GameObject.Destroy(this.gameObject);
	}
}
