/*
 * Plays the cloud transition. StartLoading closes the clouds, waits 0.75 s and for the optional
 * coroutine, then holds while waiting is true before opening them. IsCloudClosing clears when that
 * hold starts, and IsAnimating clears 0.75 s after the open begins. The first instance to wake
 * becomes Inst.
 */
using UnityEngine;
using System.Collections;

public class LoadingClouds : MonoBehaviour
{
	public static LoadingClouds Inst; //PrefabSpawner.spawnedFrom.loadingCloudPrefab
	
	public Animator loadingCloudsAnim;
	public bool waiting;
    private bool cloudClosing;
    private bool animating;

    public bool IsAnimating
    {
        get
        {
            return animating;
        }
    }

    public bool IsCloudClosing
    {
        get
        {
            return cloudClosing;
        }
    }

	void Awake() {
		if(Inst==null)
			Inst = this;
		
		// Renders the canvas with the main camera; if either is missing, only a warning is logged.
		if(GetComponent<Canvas>()!=null && Camera.main!=null)
			GetComponent<Canvas>().worldCamera = Camera.main;
		else
			TPL.Warn("LoadingClouds.Inst.Awake(): GetComponent<Canvas>() = ," + GetComponent<Canvas>() + ", Camera.main = " + Camera.main);
	}
	
	void OnDestroy() {
		if(Inst==this)
			Inst = null;
	}
	
	/// <summary>
	/// Each call starts its own sequence, and all of them share the same flags.
	/// </summary>
	public void StartLoading(bool wait = false, CoroutineHandle coro = null) {
        animating = true;
        cloudClosing = true;
        waiting = wait;
        UpdateMgr.Inst.StartSequence(DoStartLoading(coro));
    }

    IEnumerator DoStartLoading(CoroutineHandle coro = null) {
        if(loadingCloudsAnim)
            loadingCloudsAnim.Play("loadingClouds_close");
        yield return new WaitForSeconds(0.75f);
        if(coro != null) {
            while(!coro.IsDone) { yield return null; }  // wait until last track load prior to <see cref="EnsureTrackLoaded"/> finish
        }
        cloudClosing = false;        
        // Callers set waiting to false to let the clouds open; it is checked once per frame.
        while (waiting){
			yield return null;
		}
		
		EndLoading();
	}
	
	private void EndLoading() {
        UpdateMgr.Inst.StartSequence(DoEndLoading());
	}

    IEnumerator DoEndLoading() {
        if(loadingCloudsAnim)
            loadingCloudsAnim.Play("loadingClouds_open");

        yield return WaitTimer.Wait(0.75f);        

        animating = false;
    }
}
