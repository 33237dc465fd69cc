/*
 * Starts the rewarded-video and interstitial ad agent once its prerequisites are ready, then
 * pauses and resumes it along with the app. Awake registers the first instance as the static Inst.
 * The Start coroutine polls until the platform application, its user service, network sync and the
 * app key are all available, then calls InitializeSupersonic once. Of the inspector fields, this
 * class itself reads only appKey and interstitialOn during setup and logs the rest.
 * OnApplicationPause acts only after a successful initialization.
 */
using UnityEngine;
using System;
using System.Collections;

public class SupersonicManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; later instances leave it pointing at the first one.
    /// </summary>
    public static SupersonicManager Inst;
    private bool isSupersonicInitialized = false;

    public string appKey;
    public bool adLoopOn;
    public int adLoopRewardAmount;
    public int adPopRewardAmount;
    public bool dailyInboxAdOn;
    public int dailyAdRewardAmount;
    public bool interstitialOn;
    public bool adRecoveryOn = true;
    public bool internetReachabilityCheck;

    void Awake()
    {
        if (Inst == null)
        {
            Inst = this;
        }
    }

    private void Destroy()
    {
        if (Inst != null)
        {
            Inst = null;
        }
    }

    /// <summary>
    /// Each wait yields a float, which Unity treats like null, so polling happens once per frame
    /// rather than once per second.
    /// </summary>
    IEnumerator Start()
    {
        InfoLog("Start - Called");

        // Wait for RalteroApplication.Instance
        while (Raltero.Api.RalteroApplication.Instance == null)
            yield return 1f;

        Raltero.Api.RalteroApplication raltero = Raltero.Api.RalteroApplication.Instance;

        DebugLog("Start - Has RalteroApplication.Instance");

        // Wait for RalteroApplication.GetService<IUserService>()
        while (raltero.GetService<Raltero.Api.IUserService>() == null)
            yield return 1f;

        DebugLog("Start - Has IUserService");

        // Wait for GANetworkUtil.IsSynced
        while (!GAENetworkUtil.Inst.IsSynced)
            yield return 1f;

        DebugLog("Start - GANetworkUtil IsSynced");

        // Wait for app key to load
        while (string.IsNullOrEmpty(GetAppKey()))
        {
            yield return 1f;
        }

        DebugLog("Start - Has App Key");
        DebugLog(ToString());

        // Reached only after every wait has passed. If the user id turns out blank here,
        // initialization is skipped and nothing in this coroutine tries again.
        InitializeSupersonic();
    }

    public string GetAppKey()
    {
        return appKey;
    }

    public string GetUserId()
    {
        return PlayerData.GetPlayerData().userId;
    }

    /// <summary>
    /// Queries the agent twice, once for the log line and once for the return value.
    /// </summary>
    public string GetAdId()
    {
        DebugLog("GetAdId called");

        DebugLog("Supersonic.Agent.getAdvertiserId: {0}", Supersonic.Agent.getAdvertiserId());
        return Supersonic.Agent.getAdvertiserId();
    }

    public void ValidateSupersonicIntegration()
    {
        DebugLog("ValidateSupersonicIntegration called");
        Supersonic.Agent.validateIntegration();
    }

    /// <summary>
    /// Agent.start runs before the id checks, so it runs even when the user id or app key is blank;
    /// only the video and interstitial setups need both values. The initialized flag is set only
    /// after those calls, and it also gates pause handling.
    /// </summary>
    private void InitializeSupersonic()
    {
        InfoLog("InitializeSupersonic called");

        if (!isSupersonicInitialized)
        {
            InfoLog("Initializing Supersonic started");

            if (Supersonic.Agent != null)
            {
                string appKey = GetAppKey();
                string uniqueUserId = GetUserId();
                Supersonic.Agent.start();

                if (!string.IsNullOrEmpty(uniqueUserId.Trim()) && !string.IsNullOrEmpty(appKey.Trim()))
                {
                    string user_app = string.Format("for userId: {0}, appKey: {1}", uniqueUserId, appKey);

                    DebugLog("Initializing Supersonic RewardVideo: {0}", user_app);
                    Supersonic.Agent.initRewardedVideo(appKey, uniqueUserId);
                    InfoLog("Initialization of Supersonic RewardVideo complete");

                    // Interstitials are set up only when the inspector flag is on, while rewarded
                    // video always is.
                    if (interstitialOn)
                    {
                        DebugLog("Initializing Supersonic Interstitial: {0}", user_app);

                        Supersonic.Agent.initInterstitial(appKey, uniqueUserId);

                        InfoLog("Initialization of Supersonic Interstitial complete");
                    }
                    else
                    {
                        InfoLog("Initializing Supersonic Interstitial skipped, not on for user");
                    }

                    isSupersonicInitialized = true;
                }
                else
                {
                    // Both reasons are logged when both values are blank.
                    if (string.IsNullOrEmpty(uniqueUserId.Trim()))
                    {
                        InfoLog("Supersonic RewarVideo and Interstitial were not Initialized due to null unique user id");
                    }

                    if (string.IsNullOrEmpty(appKey.Trim()))
                    {
                        InfoLog("Supersonic RewarVideo and Interstitial were not Initialized due to null appKey");
                    }
                }
            }
            else
            {
                InfoLog("Initializing Supersonic skipped, Supersonic.Agent null");
            }
        }
        else
        {
            InfoLog("Supersonic already initialized, skipping");
        }

        InfoLog("InitializeSupersonic finished");
    }

    /// <summary>
    /// Does nothing before initialization. On resume it also unmutes audio, re-enables the reward
    /// video buttons and clears the interstitial loop flag before resuming the agent.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (isSupersonicInitialized)
        {
            if (isPaused)
            {
                // Agent errors are logged rather than thrown, so the pause callback still
                // completes.
                try
                {
                    if (Supersonic.Agent != null)
                    {
                        Supersonic.Agent.onPause();

                        InfoLog("Supersonic Agent Paused");
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog("exception caught on supersonic pause on background", ex);
                }
            }
            else
            {
                if (Jukebox.Inst != null)
                {
                    Jukebox.Inst.GlobalMute(false);
                }

                if (SSRewardVideoMgr.Inst != null)
                {
                    SSRewardVideoMgr.Inst.ToggleAllButtons(true);
                }

                // Reset interstilial loop flag when returning from background
                if (SSInterstitialMgr.Inst.interstitialLoopOn)
                {
                    SSInterstitialMgr.Inst.interstitialLoopOn = false;
                }

                if (Supersonic.Agent != null)
                {
                    try
                    {
                        if (Supersonic.Agent != null)
                        {
                            Supersonic.Agent.onResume();

                            InfoLog("Supersonic Agent Resumed from pause");
                        }
                    }
                    catch (Exception Ex)
                    {
                        ErrorLog("exception caught on supersonic resume after background", Ex);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Being private and declared new, it hides object.ToString only for calls inside this class,
    /// such as the config log in Start; other callers still get the inherited method.
    /// </summary>
    new private string ToString()
    {
        return string.Format("SupersonicManager config: appKey:{0}, adLoopOn:{1}, adLoopRewardAmount:{2}, adPopRewardAmount:{3}, dailyInboxAdOn:{4}, dailyAdRewardAmount:{5}, interstitialOn:{6}, adRecoveryOn:{7}, internetReachabilityCheck:{8}",
        appKey,
        adLoopOn.ToString(),
        adLoopRewardAmount.ToString(),
        adPopRewardAmount.ToString(),
        dailyInboxAdOn.ToString(),
        dailyAdRewardAmount.ToString(),
        interstitialOn.ToString(),
        adRecoveryOn.ToString(),
        internetReachabilityCheck.ToString()
        );
    }

    public void DebugLog(string msg, params string[] formatter)
    {
    }

    /// <summary>
    /// Messages go to the shared ad logger under the tag SSRewardVideoMgr, the same tag ErrorLog
    /// uses.
    /// </summary>
    public void InfoLog(string msg, params string[] formatter)
    {
        AdLogger.Inst.InfoLog("SSRewardVideoMgr", msg, formatter);
    }

    /// <summary>
    /// ex defaults to null, so call sites pass the exception second and any format arguments after
    /// it.
    /// </summary>
    public void ErrorLog(string msg, Exception ex = null, params string[] formatter)
    {
        AdLogger.Inst.ErrorLog("SSRewardVideoMgr", msg, ex, formatter);
    }
}
