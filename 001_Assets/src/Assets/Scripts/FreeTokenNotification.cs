/*
 * Holds a badge object and a helper that activates it, marks its QuadNode dirty and rebuilds its
 * mesh through QuadRenderer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_1;
using Ixviro.V1_0;
using Raltero;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Metrics;
using Raltero.Core.Services;
using Raltero.Core;

public class FreeTokenNotification : MonoBehaviour {
	public GameObject badge;
	// Use this for initialization
	void Start () {	
	}
    
	public void CheckFreeToken(Dispatcher sender)
	{    
	}
	
	public void  CheckFreeTokenNoFacebookQuery(Dispatcher sender) 
	{
	}

	private IEnumerator DoCheckFreeToken(bool queryFacebook)
	{
        yield return null;
	}

	private void ShowBadge()
	{
        badge.SetActive(true);
		badge.GetComponent<QuadNode> ().dirty = true;
		badge.GetComponent<QuadRenderer> ().UpdateMesh ();
	}
}
