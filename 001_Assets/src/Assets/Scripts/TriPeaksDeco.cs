using UnityEngine;
using UnityEngine.SceneManagement;
using Ixviro.V1_1;
using System.Collections;

public class TriPeaksDeco : MonoBehaviour {
	public static TriPeaksDeco Inst;

	Transform decoAll = null;

	string loadedDecoSceneName = null;

	[System.NonSerialized]
	public bool requestSyncLoad = false;

	bool hideRequested = false;

	CoroutineHandle activeLoading = null;

	CoroutineHandle pendingLoad = null;
	string pendingSceneName;
	bool pendingAsync;
	bool pendingHide;

	void Awake ()
	{
		if (Inst == null) {
			Inst = this;
		} else {
			Debug.LogWarning ("There is already an instance of TriPeaksDeco!");
		}
	}
	
	void OnDestroy ()
	{
		if (Inst == this) {
			Inst = null;
		}
	}

	public string GetLoadedDecoScene ()
	{
		return loadedDecoSceneName;
	}

	public void FirstTimeStart ()
	{
		if (loadedDecoSceneName == null || loadedDecoSceneName.Length == 0) {
			GameObject decoAll = GameObject.Find ("Deco_all");
			if (decoAll == null) {
				decoAll = GameObject.Find ("SceneryChanger");
			}
			if (decoAll == null) {
				decoAll = GameObject.Find ("poiSettings");
			}
			if (decoAll != null) {
				loadedDecoSceneName = decoAll.scene.name;
			}
		}
	}

	public CoroutineHandle LoadDecoScene (string sceneName, bool show)
	{
		var asyncLoad = !requestSyncLoad;
		requestSyncLoad = false;

		var hide = !show;

		if (sceneName == loadedDecoSceneName) {
			if (hide) {
				HideDeco (false);
			} else {
				ShowDeco ();
			}
			return activeLoading;
		}
		if (sceneName == null || sceneName.Length == 0) {
			return null;
		}
		if (activeLoading != null) {
			// if another deco scene is already loading, wait for it to finish before loading this one (just overwriting the active deco would cause bugs)
			hideRequested = true;
			pendingSceneName = sceneName;
			pendingAsync = asyncLoad;
			pendingHide = hide;
			if (pendingLoad == null) {
				pendingLoad = CoroutineHelper.StartCoroutine (DoLoadDecoSceneAfterCurrentLoad (), CoroutineOptions.Default);
				CoroutineHelper.RunAfter (pendingLoad, () => {
					pendingLoad = null;
				});
			}
			return pendingLoad;
		}
		if (loadedDecoSceneName != null) {
			SceneManager.UnloadScene (loadedDecoSceneName);
		}

		loadedDecoSceneName = sceneName;
		AsyncOperation loadSceneOp = null;
		if (asyncLoad) {
			loadSceneOp = SceneManager.LoadSceneAsync (sceneName, LoadSceneMode.Additive);
		} else {
			SceneManager.LoadScene (sceneName, LoadSceneMode.Additive);
		}
		hideRequested = hide;
		activeLoading = CoroutineHelper.StartCoroutine (DoWaitForDecoLoad (loadSceneOp, sceneName), CoroutineOptions.Default);
		CoroutineHelper.RunAfter (activeLoading, () => {
			activeLoading = null;
		});
		return activeLoading;
	}

	IEnumerator DoLoadDecoSceneAfterCurrentLoad ()
	{
		yield return activeLoading;

		pendingLoad = null;
		requestSyncLoad = !pendingAsync;
		yield return LoadDecoScene (pendingSceneName, !pendingHide);
	}

	IEnumerator DoWaitForDecoLoad (AsyncOperation loadSceneOp, string sceneName)
	{
		bool hideProgressBar = false;
		CoroutineHelper.RegisterCleanup (() => {
			if (hideProgressBar) {
				DownloadProgressTracker.Hide ();
				hideProgressBar = false;
			}
		});
		yield return loadSceneOp; // wait until scene is loaded
		var decoScene = SceneManager.GetSceneByName (sceneName);
		bool hid = false;
		if (decoScene.isLoaded) {
			// nested PrefabInstance won't properly display loading progress, so gather them all up in a list first
			FastList<PrefabInstance> pis = new FastList<PrefabInstance> (64);
			foreach (var go in decoScene.GetRootGameObjects ()) {
				var pi = go.GetComponent<PrefabInstance> ();
				if (pi && pi.activeAsyncLoad != null) {
					pis.Add (pi);
				}
			}
			if (hideRequested) {
				// hide as soon as async loading is disabled, otherwise we overwrite a deco scene that may have been requested while this one was loading
				foreach (var pi in pis) {
					if (pi) {
						pi.pauseInstantiate = true;
					}
				}
				FindDecoAll ();
				HideDeco (true);
				hid = true;
				// don't resume loading until another deco scene is requested
				while (hideRequested && pendingLoad == null) {
					yield return null;
				}
				if (!hideRequested) {
					foreach (var pi in pis) {
						if (pi) {
							pi.pauseInstantiate = false;
						}
					}
				}
			}
			if (!hideRequested) {
				DownloadProgressTracker.Show ();
				hideProgressBar = true;
				foreach (var pi in pis) {
					if (pi) {
						yield return pi.activeAsyncLoad;
					}
				}
				DownloadProgressTracker.Hide ();
				hideProgressBar = false;
			}
		}
		if (!hid || !decoAll) {
			FindDecoAll ();
		}
		activeLoading = null;
		if (hideRequested) {
			HideDeco (false);
		} else if (hid) {
			ShowDeco ();
		}
	}

	public void FindDecoAll ()
	{
		var decoAllGo = GameObject.Find ("Deco_all");
		if (decoAllGo) {
			decoAll = decoAllGo.transform;
		} else {
			decoAll = null;
		}
	}

	public void HideDeco (bool evenIfLoading = false)
	{
		if (activeLoading != null && !evenIfLoading) {
			// wait to hide until we can be sure we're hiding the proper scene
			hideRequested = true;
			return;
		}
		if (!decoAll) {
			return;
		}
		decoAll.gameObject.SetActive (false);
	}
	
	public void ShowDeco ()
	{
		if (activeLoading != null) {
			// don't show TriPeaksDeco while another scene is loading
			hideRequested = false;
			return;
		}
		if (!decoAll) {
			return;
		}
		decoAll.gameObject.SetActive (true);
	}
}
