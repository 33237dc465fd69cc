/*
 * Snaps a horizontal ScrollRect to one of the normalized positions in anchors after each drag.
 * When a drag ends, it reads the current reference object's horizontal screen fraction. Left of
 * leftThreshold it moves one index right, right of rightThreshold one index left, otherwise back
 * to the current anchor. The snap runs as an easing coroutine that is stopped whenever a new snap
 * or a drag begins. curIndex starts at 1, which IsCentered reports as the centre page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VIPMainScrollViewController : MonoBehaviour, IEndDragHandler {

	public ScrollRect scrollRect;
	public Transform[] refObjs;
	public Canvas canvas;

	public float leftThreshold = 0.3f;
	public float rightThreshold = 0.6f;
	public float snapSpeed = 2f;
	public float snapStep = 1f;
	public float[] anchors;
	private int curIndex = 1;



	private CoroutineHandle snap;

	private static VIPMainScrollViewController Inst;
	void Awake() {
		if (Inst == null){
			Inst = this;
		} else {
			Destroy(this);
		}
	}

	void OnDestroy() {
		if (Inst == this) {
			Inst = null;
		}
	}

	public void OnEndDrag(PointerEventData data) {
		// refObjs and anchors are both indexed by curIndex, so they must line up entry for entry.
		Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, refObjs[curIndex].position);
		float pos = Mathf.Abs((screenPosition.x/canvas.worldCamera.pixelWidth));
		// With the default thresholds, a reference object at 0.2 of the screen width advances to
		// the next anchor, and one at 0.7 goes back one.
		if ( pos < leftThreshold && curIndex < anchors.Length - 1) {
			SnapTo(anchors[++curIndex]);
		}
		else if(pos > rightThreshold && curIndex > 0) {
			SnapTo(anchors[--curIndex]);
		} else {
			SnapTo(anchors[curIndex]);
		}
	}
	
	public void OnBeginDrag(PointerEventData data) {
		UpdateMgr.Inst.StopSequence (snap, true);
	}
	
	private void SnapTo(float targetPos) {
		UpdateMgr.Inst.StopSequence (snap, true);
		snap = UpdateMgr.Inst.StartSequence(gameObject, DoSnapTo(targetPos));
	}
	
	/// <summary>
	/// Each frame stepsCount grows by snapStep before step grows by 1/stepsCount/snapSpeed, so the
	/// motion slows down. With the defaults the increments are 0.25, then about 0.167, then 0.125.
	/// The loop stops once step is within 0.01 of 1, and the exact target is then set.
	/// </summary>
	private IEnumerator DoSnapTo(float targetPos) {
		float startPos = scrollRect.horizontalNormalizedPosition;
		float step = 0;
		float stepsCount = 1;
		while ( Mathf.Abs((step-1)) > 0.01f ) {
			stepsCount += snapStep;
			float curPos = Mathf.Lerp(startPos, targetPos, step);
			scrollRect.horizontalNormalizedPosition = curPos;			

			step += 1f/stepsCount/snapSpeed;
			yield return null;
		}
		scrollRect.horizontalNormalizedPosition = targetPos;
	}

	private void SetRectOffset(float pos) {
		scrollRect.horizontalNormalizedPosition = pos;
	}

	public static bool IsCentered() {
		if (Inst == null) {
			return false;
		}

		return Inst.curIndex == 1 ? true : false;
	}
}
