/*
 * Shows or hides a badge when told whether notifications exist, marking its QuadNode dirty and
 * rebuilding its mesh when shown.
 */
using UnityEngine;
using Ixviro.V1_1;
using Ixviro.V1_0;
using Raltero;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Metrics;
using Raltero.Core.Services;
using Raltero.Core;

public class FacebookNotification : MonoBehaviour {
	public GameObject badge;
	// Use this for initialization
	void Start () {	
	}
	
	void OnCheckFacebookNotifications(bool show) {
		badge.SetActive(show);
		if (show) {
			badge.GetComponent<QuadNode>().dirty = true;
			badge.GetComponent<QuadRenderer>().UpdateMesh();
		}
	}
}
