/*
 * Fetches cohort data for the guest player and registers it as a cohort service, on start and
 * again each time the application resumes. GetCohort hands DoGetCohort to UpdateMgr, and that
 * coroutine waits for the application instance, proxy client, configuration service and config
 * download. It then requests cohorts and retries until GetCohortHandler stores a result. The
 * coroutine and handler share cohortsResult and isFailed, which IsReady reads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Raltero.Utils;
using Raltero.Core.Services;

public class CohortMgr : MonoBehaviour
{
	// Static singleton instance
	public static CohortMgr Inst;

    public bool isDownloading = false;

    #region Property
    //--------------------------------------------------------------------
    private bool isInitialized = false;
	private bool isFailed = false;

    private Raltero.Utils.AsyncCallResult cohortsResult = null;
    
    #endregion

    #region System
    //--------------------------------------------------------------------
    public bool IsReady()
    {
        // True once the handler has recorded any result, including one carrying an exception, or
        // once the fetch gave up.
        return (cohortsResult != null || isFailed == true);
    }

    void Awake()
    {
        // The first instance becomes the singleton; any later one destroys its whole GameObject.
        if(Inst == null) {
            Inst = this;
        }
        else {
            Debug.LogError("Duplicated CohortMgr");
            Destroy(gameObject);
        }   
    }
    
    // Use this for initialization
	void Start ()
    {
        cohortsResult = null;
        GetCohort();
        isInitialized = true;
	}

    void OnApplicationPause(bool pause)
    {
        // Resume events before Start has run are ignored, so the first fetch comes only from
        // Start.
        if(isInitialized == false) {
            return;
        }
        
        if(pause == false) {
            GetCohort();
        }
    }
    
	void GetCohortHandler(AsyncCallResult result)
	{
        if(result.HasResult)
        {
            var cohorts = result.GetResult<Dictionary<string, object>>();
            
            // Dont want any callbacks even if cohorts count change
            var gameEnv = Ixviro.V1_1.GameEnvironment.Inst;
            // Change callbacks for the cohorts key are switched off while the service is added,
            // and the finally block turns them back on even if AddService throws.
            if(!!gameEnv)
                gameEnv.DisableChangeCallbacks(gameEnv.cohortsKey);
            try
            {
                Raltero.Api.RalteroApplication.Instance.AddService(typeof(Raltero.Api.IRalteroCohortsService),
                                                           new RalteroCohortsService(
                                                               cohorts,
                                                               RalteroCohortsService.cohortType.VIRARITY
                                                           )
                );
            }
            finally
            {
                if(!!gameEnv)
                    gameEnv.ReenableChangeCallbacks(gameEnv.cohortsKey);
            }
        }
		
		// Stored whether or not it holds a result; DoGetCohort polls this field and checks
		// HasException on it.
		cohortsResult = result;
	}
    
    public void GetCohort()
    {
        UpdateMgr.InstGuaranteed.StartSequence(gameObject, DoGetCohort(), SequenceType.RealTime, true, false);
    }

    bool isDoGetCohort = false;
    IEnumerator DoGetCohort()
    {
        // Guards against overlapping runs, so a second call made while one is running ends at
        // once. Every exit path has to clear this flag or later fetches never start.
        if(isDoGetCohort) { yield break; }
        isDoGetCohort = true;

        isFailed = false;

        while(Raltero.Api.RalteroApplication.Instance == null) {
            yield return null;
        }

        var guestUserName = GuestUtil.GetGuestUsername();

        while(Raltero.Api.RalteroApplication.Instance.GetService<Raltero.Api.IProxyClient>() == null) {
            yield return null;
        }

        while(!Raltero.Api.RalteroApplication.Instance.HasService(typeof(Raltero.Api.IRalteroConfiguration))) {
            yield return null;
        }

        {
            var startTime = DateTime.Now;
            while(StartupUI.isDownloadingConfig)
			{
                yield return null;

                var diff = (DateTime.Now - startTime);
                // Gives up after 180 seconds of waiting for the config download, clearing the run
                // guard first.
                if(diff.TotalSeconds > 180d) {
                    isDoGetCohort = false;
                    yield break;
                }
            }
        }

        isDownloading = true;

        // With no guest user name no request is made; if no earlier result exists, isFailed is set
        // below.
        if(!string.IsNullOrEmpty(guestUserName))
		{
            int MAX_RETRY = 4;
			try {
				Raltero.Api.RalteroApplication.Instance.GetService<Raltero.Api.IProxyClient>().GetCohorts(guestUserName, GetCohortHandler);
			}
			catch {
			}
            for(int i=0; i<MAX_RETRY; i++)
			{
                var startTime = DateTime.Now;
                bool timeOut = false;
                while(cohortsResult == null)
				{
                    yield return 0.2f;

                    var diff = (DateTime.Now - startTime);
                    // The wait grows with each attempt: 20, 40, 60 and 80 seconds for attempts 0
                    // to 3.
                    if(diff.TotalSeconds > (20 * (i+1))) {
                        Debug.LogError("kenji Timeout");
                        timeOut = true;
                        break;
                    }
                }

                // A missing result, an exception result or a timeout counts as failure. The stored
                // result is cleared so the next wait starts empty, and the last attempt stops
                // without another request.
                if(cohortsResult == null || cohortsResult.HasException || timeOut)
				{
                    cohortsResult = null;
                    if(i == MAX_RETRY-1){
                        Debug.LogError("kenji Failed to get cohort for a guest player. Gave up...");
                        break;
                    }
                    Debug.LogError("kenji Failed to get cohort for a guest player. Retry...");

                    yield return 1.5f;
                    try {
				        Raltero.Api.RalteroApplication.Instance.GetService<Raltero.Api.IProxyClient>().GetCohorts(guestUserName, GetCohortHandler);
                    }
			        catch {}
                }
                else{
                    break;
                }
            }
		}

        if(cohortsResult == null) {
            isFailed = true;
        }

        isDownloading = false;
        isDoGetCohort = false;
    }
	#endregion
}
