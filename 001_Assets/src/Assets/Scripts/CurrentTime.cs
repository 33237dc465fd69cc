/*
 * Keeps an offset between a server clock and the local RealTime clock so that Now can return
 * server-based UTC time. Sync starts DownloadData through UpdateMgr. Before the first download the
 * offset comes from the device clock, and a successful request replaces it with the server time
 * minus RealTime.TimeNow. Without an instance, Now falls back to device UTC time and warns a
 * limited number of times.
 */
using UnityEngine;
using System;
using System.Collections;

/**
 * Provides the current time, synchronized with a remote server.
 */
public class CurrentTime : MonoBehaviour {
    const int nowInstFailMaxWarnCount = 30;

    /// <summary>
    /// Seconds to add to RealTime.TimeNow to get seconds since the Unix epoch.
    /// </summary>
    double timeDiffInSec;

    public static CurrentTime Inst;

    public string devUrl = "https://leaderboard-dev.example/rest/currenttime";
    public string prodUrl = "https://leaderboard.example/rest/currenttime";

    public string url {
        get { return prodUrl; }
    }

    // Used for translating server time into meaningful dates.
    readonly DateTime epoch = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);
    
    private float timeOut = 15f;
    private bool isFirstTime = true;

    public bool syncInProgress = false;
    private bool isSynched = false;
    private bool everStartedSync = false;

    /// <summary>
    /// Static so the warning limits hold across instances: the Sync error is logged once and the
    /// Now warning at most 30 times.
    /// </summary>
    private static bool warnedSyncInstFail = false;
    private static int warnedNowInstFail = 0;

    void Awake() {
        Inst = this;
    }

    void OnDestroy() {
        if(Inst == this) {
            Inst = null;
        }
    }
    
    #region Interface
    void Start() {
        Sync(0f);
    }

    /// <summary>
    /// Returns the accurate date and time from the backend.
    /// </summary>
    /// <returns>A <c>DateTime</c> object that represents the current date and
    /// time.</returns>
    public static DateTime Now() {
        if(Inst) {
            return Inst.GetNow();
        }
        else {
            if(warnedNowInstFail < nowInstFailMaxWarnCount) {
                ++warnedNowInstFail;
                TPL.Warn("CurrentTime doesn't exist! using device time...");
            }
            return DateTime.UtcNow;
        }
    }

    public static bool IsSynched()
    {
        return !!Inst && Inst.isSynched;
    }
    #endregion

    #region Service
    DateTime GetNow() {
        // Example: with TimeNow at 100 and an offset of 1,700,000,000 seconds, the result is
        // 1,700,000,100 seconds after the epoch, in UTC.
        DateTime now = epoch.AddSeconds(RealTime.TimeNow + timeDiffInSec);
        return now;
    }
    
    public static void Sync(float delay = 0.0f)
    {
        if(!Inst) {
            Inst = (CurrentTime)FindObjectOfType(typeof(CurrentTime));
        }

        if(Inst) {
            UpdateMgr.InstGuaranteed.StartSequence(null, Inst.DownloadData(delay), SequenceType.RealTime, true, false);
        }
        else if(!warnedSyncInstFail) {
            warnedSyncInstFail = true;
            TPL.Error("CurrentTime.Sync failed because no CurrentTime object exists");
        }
    }
    
    /** Gets the current second in ticks. */
    public static long CurrentSecond {
        get {
            // The tick count of Now divided by ticks per second, giving whole seconds counted from
            // DateTime's zero point.
            return Now().Ticks/TimeSpan.TicksPerSecond;
        }
    }

    public CoroutineHandle WaitForSync()
    {
        return UpdateMgr.Inst.StartSequence(null, DoWaitForSync());
    }

    private IEnumerator DoWaitForSync()
    {
        // Finishes only after some sync has started and none is in progress, so a caller waiting
        // before the first Sync keeps waiting.
        while(syncInProgress || everStartedSync == false) { yield return null; }
    }
    
    private IEnumerator DownloadData(float delay) {
        // A call made while a sync runs is dropped rather than queued.
        if(syncInProgress) { yield break; }

        if(isFirstTime)
        {
            // Seeds the offset from the device clock so Now is usable before the server answers.
            var localTime = (DateTime.UtcNow-epoch).TotalSeconds;
            timeDiffInSec = localTime - RealTime.TimeNow;
        }

        if(delay > 0.0f) {
            yield return delay;
        }

        isSynched = false;
        syncInProgress = true;
        everStartedSync = true;

        // Runs once, with break as an early exit on any failure, which leaves the previous offset
        // in place.
        for(int i=0; i<1; ++i) {
            long timestamp = DateTime.Now.Ticks;
            WWW www = null;
            try
            {
                // The current tick count is appended as the query so each request URL differs.
                www = new WWW(url + "?" + timestamp);
            }
            catch{ break; }

            if(www == null) { break; }

            bool isTimedOut = false;
            float startTime = Time.time;
            while(!www.isDone && www.error == null) {
                yield return null;
                var diff = (Time.time - startTime);
                // Times out after 15 seconds measured by Time.time, which follows the game's time
                // scale.
                if(diff > timeOut) {
                    isTimedOut = true;
                    break;
                }
            }

            if(isTimedOut){ break; }

            if(www.error != null) { break; }

            string json = www.text;

            // The parsed server time, in seconds since the epoch, becomes the new basis for the
            // offset.
            double serverTime = Signature.LegacyVerify<double>(json, 0.0, "signature", "time");
            timeDiffInSec = serverTime - RealTime.TimeNow;

            isSynched = true;
        }

        if(!isSynched && Application.internetReachability != NetworkReachability.NotReachable) {
            isSynched = true;
        }

        isFirstTime = false;
        syncInProgress = false;
    }
    #endregion
}
