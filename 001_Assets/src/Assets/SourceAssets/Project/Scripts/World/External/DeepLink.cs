/*
 * Reads the Android launch intent on start and whenever the app resumes, and turns a VIEW link's
 * cid query value into a forced campaign trigger. The campaign id is taken from the URL query. A
 * sequence then waits for the network sync before asking DIPSCfg to trigger that campaign with the
 * DEEPLINK type, bypassing the global cooldown.
 */
using System.Collections;
using UnityEngine;


public class DeepLink : MonoBehaviour
{
    public static DeepLink Inst;	

    private static bool isEnabled = true;

    void Start()
    {
        CheckDeepLinkUrl();
    }

    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            CheckDeepLinkUrl();
        }
    }

    void Awake()
    {
        Inst = this;
    }

    void OnDestroy()
    {
        Inst = null;
    }

    void CheckDeepLinkUrl()
    {
        if (!isEnabled)
        {
            return;
        }

        CheckIntentUrl();
    }

    /// <summary>
    /// Prefers a static lastIntent field on the app's main activity class. Falls back to the
    /// current activity's getIntent when that field is missing or unreadable.
    /// </summary>
    void CheckIntentUrl()
    {
        var activity = new AndroidJavaClass("com.CFM.ELAN.MainActivity");
        AndroidJavaObject intent = null;
        
        if (activity != null)
        {
            try
            {
                intent = activity.GetStatic<AndroidJavaObject>("lastIntent");
            }
            catch
            {
            }
        }

        if (intent == null)
        {
            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            intent = currentActivity.Call<AndroidJavaObject>("getIntent");
        }

        if (intent == null)
        {
            return;
        }
            
        var action = intent.Call<string>("getAction");
        if (action == "android.intent.action.VIEW")
        {
            var data = intent.Call<AndroidJavaObject>("getData");
            var url = data.Call<string>("toString");
            ProcessUrl(url);
        }
    }

    /// <summary>
    /// The value runs from just after cid= to the next &amp;, else the next /, else the end.
    /// Example: in the query ?x=1&amp;cid=abc&amp;y=2, cid= is at 5, so the value starts at 9 and
    /// ends at the &amp; at 12, giving abc.
    /// </summary>
    void ProcessUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return;
        }

        var uri = new System.Uri(url);
        var uriQuery = uri.Query;
        int startIndex = uriQuery.IndexOf("cid=");
        if (startIndex == -1)
        {
            return;
        }

        startIndex = startIndex + 4;
        var endIndex = uriQuery.IndexOf("&", startIndex);
        
        if (endIndex == -1)
        {
            endIndex = uriQuery.IndexOf("/", startIndex);
        }

        if (endIndex == -1)
        {
            endIndex = uriQuery.Length;
        }

        var campaignId = uriQuery.Substring(startIndex, endIndex - startIndex);
        if (string.IsNullOrEmpty(campaignId))
        {
            return;
        }
        
        ProcessCampaignId(campaignId);
    }

    public void ProcessCampaignId(string campaignId)
    {
        UpdateMgr.Inst.StartSequence(DoProcessCampaign(campaignId));
    }
    
    /// <summary>
    /// Waits for the network sync, which GetActiveCampaign also requires, before triggering.
    /// </summary>
    IEnumerator DoProcessCampaign(string campaignId)
    {
        while (!GAENetworkUtil.Inst.IsSynced)
        {
            yield return 1f;
        }
        
        // Passing the campaign id limits the trigger to that campaign, and ignoreGlobalCooldown
        // lets it fire right after another activation.
        DIPSCfg.Inst.Trigger(DIPSTriggerType.DEEPLINK, string.Empty, campaignId, true);
    }
}
