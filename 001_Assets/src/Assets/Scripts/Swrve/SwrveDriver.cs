/*
 * Connects the Swrve SDK to the game. A singleton component configures and starts the SDK after
 * the network sync has finished, then pushes user properties built from cohorts, remote
 * configuration, installed cross-promo games and local progress, and resends them each time the
 * app resumes. Other code fires events through NamedEvent or asks SwrveCampaign for the message
 * tied to an event. Three nested listeners are assigned before Init: the message listener stores
 * the shown message in a static field, the button listener reads that field to attribute clicks,
 * and the push listener logs notifications and passes campaign ids from opened pushes to DeepLink.
 */
using System.Collections;
using System.Collections.Generic;
using Swrve;
using Swrve.Messaging;
using UnityEngine;
using UnityEngine.EventSystems;
using ExtensionMethods;

using Raltero.Api;
using Raltero.Utils;

/// <summary>
/// Class to intialize Swrve server SDK configuration, add/populate player properties and fire events.
/// </summary>
public class SwrveDriver : MonoBehaviour
{
    /// <summary>
    /// Event names passed to SwrveCampaign to look up cross-promo messages for the more-games,
    /// island and world-map views.
    /// </summary>
    public const string MoreGamesSwrveEvent = "MoreGamesXPromoSwrveEvent";
    public const string IslandViewSwrveEvent = "IslandXPromoSwrveEvent";
    public const string WorldMapViewSwrveEvent = "WorldMapXPromoSwrveEvent";

    /// <summary>
    /// PlayerPrefs key whose value 1 records that the user creation date has already been sent; the
    /// same string is also used as the analytics event name.
    /// </summary>
    private const string PREFS_USER_CREATION_DATE_SET = "user_creation_date_set";

    /// <summary>
    /// The single live driver, set in Awake and cleared in OnDestroy; static callers such as
    /// SwrveCampaign return null while it is null.
    /// </summary>
    public static SwrveDriver Inst;

    /// <summary>
    /// Set in the inspector: appId and apiKey go to Init, and the sender id and title go to the
    /// push configuration. SWRVE_TOGGLE false turns off initialization, property updates, events
    /// and campaign lookups.
    /// </summary>
    public int appId;
    public string apiKey;
    public string GOOGLE_SENDER_ID;
    public string PUSH_TITLE;
    public bool enableSwrvePush;
    public bool SWRVE_TOGGLE = true;

    private SwrveComponent swrve;

    /// <summary>
    /// Polls each step until the DeepLink singleton exists, then hands it the campaign id, so an id
    /// from a push that opens the app before DeepLink is created is not lost.
    /// </summary>
    static IEnumerator DoProcessCampaignId(string campaignId)
    {
        while (DeepLink.Inst == null)
        {
            yield return 1f;
        }
        DeepLink.Inst.ProcessCampaignId(campaignId);
    }

    void Awake()
    {
        if (Inst == null)
        {
            Inst = this;
        }
        else
        {
            // A second driver removes only this component, not its GameObject, and the first
            // driver stays as Inst.
            Destroy(this);
        }
    }

    void OnDestroy()
    {
        // Clears Inst only when this is the registered instance, so a destroyed duplicate does not
        // null out the live one.
        if (Inst == this)
        {
            Inst = null;
        }
    }

    void Start()
    {
        // Initialization runs as an UpdateMgr sequence on this GameObject because it has to wait
        // for the network sync.
        UpdateMgr.Inst.StartSequence(gameObject, DoSwrveInitialization(), SequenceType.Normal, true, false);
    }

    private IEnumerator DoSwrveInitialization()
    {
        if (!SWRVE_TOGGLE)
            yield break;

        swrve = SwrveComponent.Instance;

        // Configuration is applied only when the SDK component exists and has not been
        // initialised, so a running session is left alone.
        if (swrve != null && !swrve.SDK.Initialised)
        {
            swrve.Config.AppVersion = TriPeaksRalteroApp.GetAppVersion().ToString();

            // Waits for the sync so that the player data read next carries the user id.
            while (!GAENetworkUtil.Inst.IsSynced)
            {
                yield return 1f;
            }
            string uniqueUserId = PlayerData.GetPlayerData().userId;
            // An empty id leaves Config.UserId as the SDK already had it.
            if (!string.IsNullOrEmpty(uniqueUserId))
                swrve.Config.UserId = uniqueUserId;
            swrve.Config.PushNotificationEnabled = enableSwrvePush;
            swrve.Config.AppStore = "google";
            swrve.Config.GCMSenderId = GOOGLE_SENDER_ID;
            swrve.Config.GCMPushNotificationTitle = PUSH_TITLE;

            // The listeners are assigned before Init, so they are already in place for the session
            // that Init starts.
            swrve.SDK.GlobalCustomButtonListener = new CustomButtonListener();
            swrve.SDK.GlobalMessageListener = new CustomMessageListener();
            swrve.SDK.PushNotificationListener = new CustomPushNotificationListener();

            swrve.Init(appId, apiKey);
            // Properties are pushed right after Init, but UpdateSwrveUserProps sends nothing
            // unless the SDK reports Initialised.
            UpdateSwrveUserProps();
        }
    }

    void OnApplicationPause(bool pause)
    {
        // pause false means the app has returned to the foreground, so the properties are resent
        // on every resume.
        if (!pause)
        {
            UpdateSwrveUserProps();
        }
    }

    /// <summary>
    /// Sends four groups of user properties, each as its own UserUpdate call. The cohort and
    /// feature groups run as UpdateMgr sequences because they may wait for their services; the
    /// cross-promo and custom groups are sent at once.
    /// </summary>
    private void UpdateSwrveUserProps()
    {
        if (!SWRVE_TOGGLE || !SwrveComponent.Instance.SDK.Initialised)
            return;

        UpdateMgr.InstGuaranteed.StartSequence(gameObject, SetCohortUserProperties(), SequenceType.Normal, true, false);
        UpdateMgr.InstGuaranteed.StartSequence(gameObject, SetUserFeatureProps(), SequenceType.Normal, true, false);
        SetCrossPromoInstalledGameUserProps();
        SetCustomSwrveUserProps();
    }

    /// <summary>
    /// Waits for CohortMgr to report ready when it exists, then sends the cohorts dictionary.
    /// Nothing is sent without the application instance, the service or its data.
    /// </summary>
    private IEnumerator SetCohortUserProperties()
    {
        if (CohortMgr.Inst != null)
        {
            while (!CohortMgr.Inst.IsReady())
            {
                yield return null;
            }
        }

        IRalteroCohortsService cohortService = null;
        if (RalteroApplication.Instance != null)
        {
            cohortService = RalteroApplication.Instance.GetService<IRalteroCohortsService>();
        }
        if (cohortService != null && cohortService.CohortsDictionary != null)
        {
            ParseCohortData(cohortService.CohortsDictionary);
        }
    }

    /// <summary>
    /// Sends every remote configuration entry as a user property with its value converted by
    /// ToString; for example, an entry "dailyBonus" -&gt; true becomes "dailyBonus" = "True".
    /// </summary>
    private IEnumerator SetUserFeatureProps()
    {
        IRalteroConfiguration configService = null;
        if (RalteroApplication.Instance != null)
        {
            configService = RalteroApplication.Instance.GetService<IRalteroConfiguration>();
            // Polls each step until the service is registered; this loop runs only when the
            // application instance exists.
            while (configService == null)
            {
                configService = RalteroApplication.Instance.GetService<IRalteroConfiguration>();
                yield return null;
            }
        }

        Dictionary<string, object> result = null;
        if (configService != null)
            result = configService.ConfigurationData;
        // A null or empty configuration sends no update.
        if (result != null && result.Count > 0)
        {
            Dictionary<string, string> featureDic = new Dictionary<string, string>();

            foreach (KeyValuePair<string, object> config in result)
            {
                featureDic.Add(config.Key, config.Value.ToString());
            }

            SwrveComponent.Instance.SDK.UserUpdate(featureDic);
        }
    }

    /// <summary>
    /// Turns the cohorts dictionary into string properties keyed by segment type. Each value must
    /// be a dictionary with a non-null "value", so "spender" -&gt; {"value": "high"} becomes
    /// "spender" = "high". Entries that are not dictionaries, or whose "value" comes back null, are
    /// skipped. The update is sent even when no entry qualifies.
    /// </summary>
    private void ParseCohortData(Dictionary<string, object> result)
    {
        IEnumerator<KeyValuePair<string, object>> itr = result.GetEnumerator();
        var cohortDic = new Dictionary<string, string>();
        while (itr.MoveNext())
        {
            var segmentType = itr.Current.Key;

            if (!(itr.Current.Value is Dictionary<string, object>) )
            {
                continue;
            }

            Dictionary<string, object> var = itr.Current.Value as Dictionary<string, object>;
            string val = var.GetValueAs<string>("value");
            if (val == null)
            {
                continue;
            }
            // add the property to result
            cohortDic.Add(segmentType, val);
        }
        SwrveComponent.Instance.SDK.UserUpdate(cohortDic);
    }

    /// <summary>
    /// For each cross-promo app with a non-blank game id, reports whether it is installed as
    /// "GameInstalled" plus the id; for example, id "7" gives "GameInstalled7" = "true" or "false".
    /// An id seen twice keeps its first result, and nothing is sent when no app qualifies.
    /// </summary>
    void SetCrossPromoInstalledGameUserProps()
    {
        if (InstallationDetectDb.Inst != null)
        {
            InstallationDetectDb DB = InstallationDetectDb.Inst;
            var installsDic = new Dictionary<string, string>();
            foreach (InstallationDetectAppInfo IDinfo in DB.appInfos)
            {
                string gameId = IDinfo.gameId;
                // we will only send swrve data for games that were setup to work with swrve
                if (!string.IsNullOrEmpty(gameId.Trim())) 
                {
                    // The game is reported as not installed when the cross-promo manager is
                    // missing.
                    bool isGameInstalled = CrossPromoSwrveMgr.Inst != null ? CrossPromoSwrveMgr.Inst.CheckAppInstallationForSwrve(gameId) : false;
                    string gameUserProp = "GameInstalled" + gameId;
                    if (!installsDic.ContainsKey(gameUserProp))
                    {
                        installsDic.Add(gameUserProp, isGameInstalled ? "true" : "false");
                    }
                }
            }

            if (installsDic.Count > 0)
            {
                SwrveComponent.Instance.SDK.UserUpdate(installsDic);
            }
        }
    }

    /// <summary>
    /// Sends the unlocked main-track level and, on the first pass that has a creation date, the
    /// user creation date, after SegmentDB evaluates all segment types.
    /// </summary>
    private void SetCustomSwrveUserProps()
    {
        var swrveUserProps = new Dictionary<string, string>();

        // Main Track level completed
        if (TriPeaks.Inst != null)
        {
            int MTunlockedLevel = TriPeaks.Inst.GetUnlockedLevel(TriPeaks.MAIN_TRACK_ID);
            swrveUserProps.Add("MainTrackUnlockedLevel", MTunlockedLevel.ToString());
        }

        PlayerData userData = PlayerData.GetPlayerData();
        
        if(userData != null && !string.IsNullOrEmpty(userData.created))
        {
            // GetInt gives 0 for a missing key, so the date goes out once. The flag is set before
            // sending and is never cleared here, so later calls leave the date out.
            if (PlayerPrefs.GetInt(PREFS_USER_CREATION_DATE_SET) == 0)
            {
                PlayerPrefs.SetInt(PREFS_USER_CREATION_DATE_SET, 1);
                TripeaksAnalyticsV2.SendUIEvent(TripeaksAnalyticsV2.cat.swrve, PREFS_USER_CREATION_DATE_SET, userData.created);
                swrveUserProps.Add("UserCreationDate", userData.created);
            }
        }

        SegmentDB.Inst.EvaluateAllSegmentTypes();
        SwrveComponent.Instance.SDK.UserUpdate(swrveUserProps);
    }

    /// <summary>
    /// The event is dropped without notice when Swrve is toggled off or not yet initialised.
    /// </summary>
    public void NamedEvent(string name, Dictionary<string, string> payload = null)
    {
        if (!SWRVE_TOGGLE || !SwrveComponent.Instance.SDK.Initialised)
            return;

        SwrveComponent.Instance.SDK.NamedEvent(name, payload);
    }

    /// <summary>
    /// Returns the message for an event, or null when there is no driver, Swrve is off or
    /// uninitialised, or no message matches. The event is fired only when a message was found and
    /// fireEvent is true, so callers can check for a campaign without reporting the event.
    /// </summary>
    public static SwrveMessage SwrveCampaign(string eventName, bool fireEvent)
    {
        SwrveDriver swrveDriver = Inst;
        if (swrveDriver == null)
            return null;

        if (!swrveDriver.SWRVE_TOGGLE)
            return null;

        if (!SwrveComponent.Instance.SDK.Initialised)
            return null;

        SwrveMessage message = SwrveComponent.Instance.SDK.GetMessageForEvent(eventName);

        if (message == null)
            return null;

        if (fireEvent)
            swrveDriver.NamedEvent(eventName);

        return message;
    }

    //*****************  HELPER METHOD *************************//

    /// <summary>
    /// throw alert message on error hit.
    /// </summary>
    /// <param name="errorMsg"> error message to throw for internal logging. </param>
    /// <param name="alertTitle"> alert dialog box title</param>
    /// <param name="alertMsg"> alert dialog box message</param>
    public static void ThrowSwrveErrorAlert(string errorMsg, string alertTitle, string alertMsg)
    {
        // Logs the error and shows a dialog; despite the method's name, no exception is raised.
        TPL.Error(errorMsg, TPL.Topic.SWRVE_XPROMO);
        GenericDialog.Inst.Alert(alertTitle, alertMsg);
    }

    /// <summary>
    /// custom message listener class for all message campaigns.
    /// </summary>
    public class CustomMessageListener : ISwrveMessageListener
    {

        /// <summary>
        /// The event system that is disabled while a message is on screen, kept so it can be
        /// re-enabled on dismiss. It is captured at construction and refreshed in OnShow.
        /// </summary>
        EventSystem currentEventSystem;
        /// <summary>
        /// Static so the button listener can attribute a click to the message shown last; dismiss
        /// does not clear it.
        /// </summary>
        public static SwrveMessageFormat lastShowingFormat;
        public CustomMessageListener()
        {
            currentEventSystem = EventSystem.current;
        }

        /// <summary>
        /// Triggered when a message is shown to an user.
        /// </summary>
        public void OnShow(SwrveMessageFormat format)
        {
            if (format != null)
            {
                lastShowingFormat = format;
                TripeaksAnalyticsV2.SendUIEvent(TripeaksAnalyticsV2.cat.swrve_iam, TripeaksAnalyticsV2.ViewName.SHOW, format.Message.Name, format.Message.Id.ToString());
            }
            
            // Disabling the current event system stops the game UI from taking input beneath the
            // message.
            if (EventSystem.current != null)
            {
                currentEventSystem = EventSystem.current;
                EventSystem.current.enabled = false;
            }

            if (RalteroApplication.Instance != null && RalteroApplication.Instance.PlatformProvider != null)
                RalteroApplication.Instance.PlatformProvider.StartActivity();
        }

        /// <summary>
        /// Triggered when a message is shown to an user.
        /// </summary>
        public void OnShowing(SwrveMessageFormat format)
        {
        }

        /// <summary>
        /// Triggered when a message is dismissed from the screen.
        /// </summary>
        public void OnDismiss(SwrveMessageFormat format)
        {
            if (format != null)
            {
                TripeaksAnalyticsV2.SendUIEvent(TripeaksAnalyticsV2.cat.swrve_iam, TripeaksAnalyticsV2.ViewName.DISMISS, format.Message.Name, format.Message.Id.ToString());
            }
            
            // Restores the saved event system as current and re-enables it.
            if (currentEventSystem != null)
            {
                EventSystem.current = currentEventSystem;
                EventSystem.current.enabled = true;
            }

            if (RalteroApplication.Instance != null)
                RalteroApplication.Instance.PlatformProvider.StopActivity();
        }
    }

    /// <summary>
    /// Custom button listener class for all message campaigns. 
    /// </summary>
    private class CustomButtonListener : ISwrveCustomButtonListener
    {
        /// <summary>
        /// Constructor to initialize Swrve global custom button listener. 
        /// </summary>
        public CustomButtonListener()
        {
        }

        /// <summary>
        /// Method to handle custom buttons custom json action.
        /// <param> json containing information passed to this button. </param>
        /// </summary>
        public void OnAction(string json)
        {
            // Click analytics use the format stored by the last OnShow, and nothing is logged
            // before any message has been shown.
            if (CustomMessageListener.lastShowingFormat != null)
            {
                TripeaksAnalyticsV2.SendUIEvent(TripeaksAnalyticsV2.cat.swrve_iam, TripeaksAnalyticsV2.ViewName.ONCLICK, CustomMessageListener.lastShowingFormat.Message.Name, CustomMessageListener.lastShowingFormat.Message.Id.ToString());
            }
            
            // Non-null JSON goes to the cross-promo manager and is dropped if that manager is
            // missing; null JSON shows a localized error alert.
            if (json != null)
            {
                // handle cross promo json here.
                if (CrossPromoSwrveMgr.Inst != null)
                    CrossPromoSwrveMgr.Inst.ProcessCrossPromoButtonClick(json);
            }
            else
            {
                ThrowSwrveErrorAlert("  swrve custom json string is null ", Text.Inst["swrve_error_1_title"], Text.Inst["swrve_error_1_message"]);
            }
        }
    }

    /// <summary>
    /// Swrve Push notification class
    /// </summary>
    public class CustomPushNotificationListener : ISwrvePushNotificationListener
    {
        public CustomPushNotificationListener()
        {
        }

        /// <summary>
        /// Logs the push with its "cid" campaign id and "text" message. Missing keys leave empty
        /// strings, and a non-string value becomes null through the as cast.
        /// </summary>
        public void OnNotificationReceived(Dictionary<string, object> notificationJson)
        {
            
            if (notificationJson == null)
                return;
            
            string campaignId = string.Empty;
            if (notificationJson.ContainsKey("cid"))
            {
                campaignId = notificationJson["cid"] as string;
            }
            
            string alertMsg = string.Empty;
            if (notificationJson.ContainsKey("text"))
            {
                alertMsg = notificationJson["text"] as string;
            }
            
            TripeaksAnalyticsV2.SendUIEvent(TripeaksAnalyticsV2.cat.push_notification, TripeaksAnalyticsV2.ViewName.RECEIVED, alertMsg, campaignId);
        }
    
        public void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson)
        {

            if (notificationJson == null)
                return;

            string campaignId = string.Empty;
            if (notificationJson.ContainsKey("cid"))
            {
                campaignId = notificationJson["cid"] as string;
            }

            string alertMsg = string.Empty;
            if (notificationJson.ContainsKey("text"))
            {
                alertMsg = notificationJson["text"] as string;
            }
            
            TripeaksAnalyticsV2.SendUIEvent(TripeaksAnalyticsV2.cat.push_notification, TripeaksAnalyticsV2.ViewName.OPENED, alertMsg, campaignId);

            // A non-empty campaign id goes to DoProcessCampaignId, which waits for DeepLink to
            // exist.
            if (!string.IsNullOrEmpty(campaignId))
            {
                UpdateMgr.Inst.StartSequence(DoProcessCampaignId(campaignId));
            }
        }
    }
}
