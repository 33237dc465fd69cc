/*
 * Floats a label upward and fades it out, then destroys the component. Each frame, the position
 * and the text alpha move toward 120 units up and 0 by a growing fraction.
 */
using UnityEngine;
using System.Collections;

public class VIPRisingText : MonoBehaviour
{
	[System.NonSerialized]
	public TextField textField;
	[System.NonSerialized]
	public Transform root;
	
	private float duration = 3.5f;
	private float distance = 120;

	void Awake()
	{
		root = transform;
		textField = GetComponent<TextField> ();
	}

	public void PlayRisingAnim() {
		gameObject.SetActive (true);
		UpdateMgr.InstGuaranteed.StartSequence(null, RisingTextSeq(), SequenceType.RealTime, true, false);
	}

	public IEnumerator RisingTextSeq() {
		Vector3 target = new Vector3 (0, distance, 0);
		transform.localPosition = Vector3.zero;
		// The timer advances at twice delta time, so the 3.5-second duration lasts about 1.75
		// seconds.
		for(float timer=0; timer<duration; timer+=Time.deltaTime*2f) {
			if (!this) {
				yield break;
			}

			float progress = timer / duration;
			transform.localPosition = Vector3.Lerp(transform.localPosition, target, progress);
			textField.modColor.a = Mathf.Lerp(textField.modColor.a, 0, progress);
			yield return null;
		}

		if (!this) {
			yield break;
		}

		transform.localPosition = target;
		textField.modColor.a = 0;

		DestroyImmediate (this, true);
	}

	
}
