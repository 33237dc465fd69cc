/*
 * Turns game actions, warnings, errors and exceptions into analytic events and sends them through
 * the application's analytics service. Each public Send method builds a dictionary of event
 * fields, usually adding the current screen, level track, level number and level session id, and
 * passes it to SendAnalyticEvent. SendAnalyticEvent adds user and counter fields, mirrors the
 * event to SwrveDriver when present, records daily tracking flags, and sends the event or buffers
 * it until the application instance exists. RegisterLogAnalytics hooks HandleLog into logging so
 * that non-plain log entries become "logs" UI events. StaticCleanup resets the per-run FTUE timing
 * and the cached proxy client.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

// Public UNITY API to facilitate the logging/sending of analytic events
// of all kinds.
// 
// Example of a call to send an analytic event:
//   TripeaksAnalyticsV2.SendUIEvent("banner_daily_offer","hide");
//
public static class TripeaksAnalyticsV2 
{
    // GUIDs used to group together all events for a particular level or restart of a level.
    static private string levelSessionId;
    /// <summary>
    /// Created lazily by the first SendAnalyticEvent call; StaticCleanup does not clear it, so it
    /// lasts for the life of the process.
    /// </summary>
    static private string clientSessionId;
    static private int restartSequenceNum = 0;
    /// <summary>
    /// Events built while no application instance exists; null until the first such event, capped
    /// at 128 entries, and flushed then set back to null on the next send once the instance
    /// appears.
    /// </summary>
    static private List<Raltero.Api.AnalyticEvent> unsentEvents;

    /// <summary>
    /// Each entry is matched as a substring of the log message with string.Contains, so the match
    /// is case-sensitive and can fall anywhere in the message.
    /// </summary>
    static string[] ignores = new string[]{
        // this message is innocuous and drowns out the useful errors
        "DontDestroyOnLoad only work for root"
    };

    // ui_name categories and ui_event_data views of the marketing (Swrve, push) events
    public static class cat
    {
        /// <summary>
        /// ui_name category strings for marketing events, kept as constants so callers and reports
        /// use the same spelling.
        /// </summary>
        public const string push_notification = "push_notification";
        public const string swrve = "swrve";
        public const string swrve_iam = "swrve_iam";
    }

    public static class ViewName
    {
        /// <summary>
        /// ui_event_data view strings that pair with the categories in cat.
        /// </summary>
        public const string SHOW = "show";
        public const string DISMISS = "dismiss";
        public const string ONCLICK = "onclick";
        public const string OPENED = "opened";
        public const string RECEIVED = "received";
    }

    /// <summary>
    /// Fetched lazily by HandleLog the first time the application instance is present, and reset by
    /// StaticCleanup so the next log fetches it again.
    /// </summary>
    static Raltero.Api.IProxyClientPlus proxyClient = null;

    static bool registeredLogCallback = false;
    //   TripeaksAnalyticsV2.RegisterLogAnalytics();
    public static void RegisterLogAnalytics()
    {
        // Registering twice would add HandleLog twice, and every warning or error would then be
        // sent twice.
        if (registeredLogCallback)
        {
            return;
        }
        registeredLogCallback = true;
        // have to use a separate method or the callback will never unregister
        LogCallbacks.Add(new Application.LogCallback(HandleLog));
    }

    static bool ShouldIgnore(string msg)
    {
      // Returns at the first ignore entry found in the message; an empty ignore list lets every
      // message through.
      for (int i = 0; i < ignores.Length; ++i )
      {
          if (msg.Contains(ignores[i]))
          {
              return true;
          }
      }
      return false;
    }

    // Capture warning, errors, and exceptions to save the analytics
    //  but filter out known error/exceptions which drown out the useful errors.
    static void HandleLog(string message, string stackTrace, LogType type)
    {
        // don't auto-send crittercism breadcrumbs if disabled
        if(CrittercismLiveops.Inst.disableAnalyticsLogs)
        {
            // Each early return below drops the entry silently: nothing is queued for later.
            return;
        }

        // Auto-filter out plain logs as a way to limit the number of debug logs shipped out.
        if(type == UnityEngine.LogType.Log)
        {
            // Warnings, errors, asserts and exceptions get past this check, and type.ToString()
            // later records which of them it was.
            return;
        }

        // don't ship logs if proxy queue is too full
        if(proxyClient == null && Raltero.Api.RalteroApplication.Instance != null)
        {
            proxyClient = Raltero.Api.RalteroApplication.Instance.GetService<Raltero.Api.IProxyClientPlus>();
        }
        if(proxyClient != null)
        {
            int currentQueueCount = proxyClient.GetCurrentAnalyticsQueueCount();
            int maxQueueCount = proxyClient.GetMaxAnalyticsQueueCount();
            // Float division, so with 30 queued out of 100 the fill is 0.3. If the maximum is 0
            // and the queue is not empty, the result is infinity and the log is dropped; if both
            // counts are 0, the result is NaN, the comparison fails and the log is sent.
            float fillPercent = (float)currentQueueCount / maxQueueCount;
            if(fillPercent >= CrittercismLiveops.Inst.queueFillPercentToStopSendingAnalyticsLogs)
            {
                return;
            }
        }
        
        if (! ShouldIgnore(message))
        {
            // Positional nulls fill ui_event_data3, ui_event_data4 and attr36 through attr48,
            // which places stackTrace in attr56 of the long SendUIEvent overload.
            SendUIEvent("logs", message, type.ToString(), null, null, 0, 0, null, null, null, null, null, null,  null, null, null, null, null, null, null, stackTrace);
        }
    }

    static readonly Raltero.Api.AnalyticEventType FTUE_FUNNEL_EVENT_TYPE = new Raltero.Api.AnalyticEventType("ftue_funnel");
    /// <summary>
    /// MinValue marks that no FTUE step has been timed yet, so the next step reports zero seconds.
    /// </summary>
    static DateTime ftueStepTime = DateTime.MinValue;
    static TimeSpan cumulativeStepTime = TimeSpan.Zero;
    //   TripeaksAnalyticsV2.SentFtueEvent( "happening", i );
    public static void SentFtueEvent(string funnel,int step = 0)
    {
        Dictionary<string,object> eventData = new Dictionary<string, object>();
        eventData.Add("steps", step);
        DateTime now = DateTime.UtcNow;
        // With calls at 0 s, 5 s and 12 s, attr36 becomes 0, 5 and 7, and attr37 becomes 0, 5 and
        // 12. The timer is shared across all funnels, not kept per funnel.
        TimeSpan stepTime = ftueStepTime == DateTime.MinValue ? TimeSpan.Zero : (now - ftueStepTime);
        ftueStepTime = now;
        cumulativeStepTime = cumulativeStepTime + stepTime;
        eventData.Add("attr36", stepTime.TotalSeconds.ToString());
        eventData.Add("attr37", cumulativeStepTime.TotalSeconds.ToString());
        // Pass in a realtime seconds from application to figure out client->server drift over a session
        eventData.Add("attr38", Time.realtimeSinceStartup);

        // The funnel name becomes the event verb and step goes in "steps"; a step left at its
        // default is sent as 0.
        SendAnalyticEvent(FTUE_FUNNEL_EVENT_TYPE, funnel, eventData);
    }


/// LEVEL_EVENTS
    // Instead of breaking this specialized tracking out into its own analytics system
    //    piggy-back on the existing game event tracking and levelSessionId creation/clearing mechanism
    static readonly Raltero.Api.AnalyticEventType LEVEL_EVENT_TYPE = new Raltero.Api.AnalyticEventType("level_event");
    //   TripeaksAnalyticsV2.SendLevelEvent( "start_1_21", Board.game.num_cards_start, 2, 23 );
    // NOTE: Not all Events will pass in a level number and a level set; for those cases, we should use default values filled in from these functions
    public static void SendLevelEvent(string action, int levelData = 0, int levelTrack = -1, int levelNumber = -1)
    {
        Dictionary<string,object> eventData = new Dictionary<string, object>();
        eventData.Add("level_data", levelData);    
        // -1 means "use the current one": the static track id and the level the game reports as
        // current take its place.
        if(levelTrack == -1)
        {
            levelTrack = TriPeaks.trackId;
        }
        eventData.Add("level_track", levelTrack);
        if(levelNumber == -1)
        {
            levelNumber = TriPeaks.Inst.GetCurrentLevelId();
        }
        eventData.Add("level_number", levelNumber);    
        // Null until SetLevelNewLevelSessionId has been called, and reused until it is called
        // again.
        eventData.Add("level_session_id", levelSessionId);

        SendAnalyticEvent(LEVEL_EVENT_TYPE, action, eventData);
    }


    static readonly Raltero.Api.AnalyticEventType TOKEN_ADJUST_EVENT_TYPE = new Raltero.Api.AnalyticEventType("token_adjust");
    // Sends an event for tracking when tokens are given, gained, or spent.
    public static void SendTokenAdjustEvent(string action, long diff, string customLevelSessionId = "", string value_varchar3 = "", string benefitId = "", int benefitAmt = 0)
    {
        // Always reports track 0 and the highest unlocked level of track 0, and uses the caller's
        // session id (empty by default) instead of the shared levelSessionId.
        SendTokenAdjustEventHelper(action, diff, 0, TriPeaks.Inst.GetUnlockedLevel(0), customLevelSessionId, value_varchar3, benefitId, benefitAmt);
    }

    /// <summary>
    /// Sends an event for tracking when tokens are given, gained, or spent for the level track/number given. Use level track/number that's relevant for your code and not for the level you're currently on.
    /// </summary>
    /// <param name="diff">+ve for coins earned, -ve for coins spent</param>
    public static void SendTokenAdjustEventForLevel(string action, long diff, int levelTrack = -1, int levelNumber = -1, string value_varchar3 = "", string benefitId = "", int benefitAmt = 0)
    {
        // The -1 defaults mean the same as in SendLevelEvent; the shared levelSessionId is
        // attached rather than a caller-supplied one.
        if(levelTrack == -1)
        {
            levelTrack = TriPeaks.trackId;
        }
        if(levelNumber == -1)
        {
            levelNumber = TriPeaks.Inst.GetCurrentLevelId();
        }
        SendTokenAdjustEventHelper(action, diff, levelTrack, levelNumber, levelSessionId, value_varchar3, benefitId, benefitAmt);
    }

	private static void SendTokenAdjustEventHelper(string action, long diff, int levelTrack, int levelNumber, string lvlSessionId, string value_varchar3, string benefitId = "", int benefitAmt = 0)
    {
        // A zero change sends nothing and adds no leaderboard contribution.
        if (diff == 0)
        {
            return;
        }
        Dictionary<string,object> eventData = new Dictionary<string, object>();
        eventData.Add("location", GetCurrentScreen());
        eventData.Add("level_track", levelTrack);
        eventData.Add("level_number", levelNumber);
        eventData.Add("diff", diff);
        eventData.Add("level_session_id", lvlSessionId);
        eventData.Add("value_varchar3", value_varchar3);
        eventData.Add("attr36", benefitAmt);
        eventData.Add("attr37", benefitId);

        // value_varchar3 is passed on as val2, so daily tracking configuration can match on it as
        // well as on the action.
        SendAnalyticEvent(TOKEN_ADJUST_EVENT_TYPE, action, eventData, null, value_varchar3);

		// record contribution to leaderboard event
		LeaderboardEventPlayerData led = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
        if (led != null)
        {
			LeaderboardEventPlayerData.TokenEventType type;
			try
			{
				// Enum.Parse is case-sensitive and throws on names it does not know, so an action
				// that matches no TokenEventType member is still recorded, as unknown, with a
				// warning.
				type = (LeaderboardEventPlayerData.TokenEventType) Enum.Parse(typeof(LeaderboardEventPlayerData.TokenEventType), action);
			}
			catch(Exception e )
			{
				TPL.Warn(String.Format("cannot parse {0} {1} as TokenEvent", action, diff), TPL.Topic.ANALYTICS, false, e);
				type = LeaderboardEventPlayerData.TokenEventType.unknown;
			}
			led.AddTokenEvent(diff, type, levelTrack, levelNumber);
        }
	}

    public static void SetLevelNewLevelSessionId()
    {
        // Every later level, purchase, cards-left, UI and inventory event carries this id until
        // the next call, which groups them under one play of a level.
        levelSessionId = Guid.NewGuid().ToString();
    }

/// Facebook
    static readonly Raltero.Api.AnalyticEventType FACEBOOK_EVENT_TYPE = new Raltero.Api.AnalyticEventType("facebook_events");
    public static void SendFacebookEvent(string action, string senderFbId, string receiverFbId, string fbApprequestId)
    {
        Dictionary<string,object> eventData = new Dictionary<string, object>();
        eventData.Add("fb_sender_id", senderFbId);
        eventData.Add("fb_receiver_id", receiverFbId);
        eventData.Add("fb_apprequest_id", fbApprequestId);

        // Track 0 is fixed here; the level number is one less than the highest unlocked level of
        // track 0.
        eventData.Add("level_track", 0);    
        eventData.Add("level_number", TriPeaks.Inst.GetUnlockedLevel(0)-1);    
        
        SendAnalyticEvent(FACEBOOK_EVENT_TYPE, action, eventData);
    }

/// Cross-Promotion
    static readonly Raltero.Api.AnalyticEventType XPROMO_EVENT_TYPE = new Raltero.Api.AnalyticEventType("xpromo_events");    
    public static void SendXpromoEvent(string action, string targetApp)
    {
        Dictionary<string,object> eventData = new Dictionary<string, object>();
        eventData.Add("target_app", targetApp);

        // Same fixed track and level rule as the Facebook event.
        eventData.Add("level_track", 0);    
        eventData.Add("level_number", TriPeaks.Inst.GetUnlockedLevel(0)-1);    
        
        SendAnalyticEvent(XPROMO_EVENT_TYPE, action, eventData);
    }


/// PURCHASE
    static readonly Raltero.Api.AnalyticEventType PURCHASE_EVENT_TYPE = new Raltero.Api.AnalyticEventType("purchase");    
    // @param:sourceId - where at did this purchase come from - how deep we are in the game's UI flow.
    public static void SendPurchaseEvent(string item, string productId, int count, string transactionId, string sourceType = null, string sourceId = null)
    {
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("product_id", productId);
        eventData.Add("count", count);
        string screen = GetCurrentScreen();
        eventData.Add("location", screen);    
        eventData.Add("level_track", TriPeaks.trackId);    
        eventData.Add("level_number", TriPeaks.Inst.GetCurrentLevelId());
        eventData.Add("level_session_id", levelSessionId);
        eventData.Add("transaction_id", transactionId);        
        // attr36 and attr37 are added only when given, so a null or empty source leaves those keys
        // out of the event instead of sending empty values.
        if (!string.IsNullOrEmpty(sourceType))
        {
            eventData.Add("attr36", sourceType);
        }
        if (!string.IsNullOrEmpty(sourceId))
        {
            eventData.Add("attr37", sourceId);
        }
        
        // item is the verb and productId is val2 for the daily tracking lookup.
        SendAnalyticEvent(PURCHASE_EVENT_TYPE, item, eventData, productId);
    }

/// CARDS_LEFT
    static readonly Raltero.Api.AnalyticEventType CARDS_LEFT_EVENT_TYPE = new Raltero.Api.AnalyticEventType("cards_left");
    public static void SendCardsLeftEvent(string when, int moreCardsCount, int count)
    {
        Dictionary<string,object> eventData = new Dictionary<string, object>();
        eventData.Add("when", when);
        eventData.Add("more_cards_count", moreCardsCount);
        eventData.Add("count", count);
        eventData.Add("level_track", TriPeaks.trackId);    
        eventData.Add("level_number", TriPeaks.Inst.GetCurrentLevelId());
        eventData.Add("level_session_id", levelSessionId);

        // when is both a field and the verb, so the same value can be grouped either way.
        SendAnalyticEvent(CARDS_LEFT_EVENT_TYPE, when, eventData);
    }

/// UI
    // UI Events may be sent automatically, due to clicking a button with Analytics enabled, or manually like so:
    //    TripeaksAnalyticsV2.SendUIEvent("banner_daily_offer","hide");
    static readonly Raltero.Api.AnalyticEventType UI_EVENT_TYPE = new Raltero.Api.AnalyticEventType("ui_events");
    public static void SendBenefitUIEventAnalytics(BenefitType benefitType, int baseAmnt = 0)
    {
        // Nothing is sent when no benefit of this type applies.
        BenefitEffect[] effects = BenefitManager.Inst.CheckBenefitsList(benefitType);
        if(effects != null && effects.Length > 0)
            SendBenefitUIEventAnalytics(effects, baseAmnt);
    }

    private static void SendBenefitUIEventAnalytics(BenefitEffect[] effects, int baseAmnt = 0)
    {
        // The int is widened to float so that percentage effects below are computed without
        // integer truncation.
        SendBenefitUIEventAnalytics(effects, (float)baseAmnt);
    }

    private static void SendBenefitUIEventAnalytics(BenefitEffect[] effects, float baseAmnt)
    {
        // One effect can send two events, one for its VIP part and one for its club part, when
        // both flags are set.
        for (int i = 0; i < effects.Length; ++i)
        {
            string category = BenefitTypeHelper.GetCategory(effects[i].benefitType);
            if (effects[i].isVIPBenefit)
            {
                int intCountVal = 0;
                // A positive percentage value is taken as a multiplier, and only the extra amount
                // it adds is reported. For example, a base of 200 with vipPercVal 1.25 gives
                // RoundToInt(200 × 0.25) = 50. The count value is used only when there is no
                // positive percentage, and may be negative.
                if (effects[i].vipPercVal > 0 && effects[i].vipCountVal > 0)
                {
                    //% increase AND % boost case, compute the effect of the multiplier 
                    intCountVal = Mathf.RoundToInt(baseAmnt * (effects[i].vipPercVal - 1));
                }
                else if (effects[i].vipPercVal > 0)
                {
                    //% case, compute the effect of the multiplier
                    intCountVal = Mathf.RoundToInt(baseAmnt * (effects[i].vipPercVal - 1));
                }
                else if (effects[i].vipCountVal != 0)
                {
                    //Count case, pass on the + or - modifier
                    intCountVal = effects[i].vipCountVal;
                }

                // The benefit type name, benefit id, source ("vip"), category and computed amount
                // become ui_event_data through ui_event_num1.
                SendUIEvent("benefits", effects[i].benefitType.ToString(), effects[i].benefitId, "vip", category, intCountVal);
            }
            if (effects[i].isClubBenefit)
            {
                int intCountVal = 0;
                // Same rules as the VIP branch, using the perk values instead.
                if (effects[i].perkPercVal > 0 && effects[i].perkCountVal > 0)
                {
                    //% increase AND % boost case, compute the effect of the multiplier 
                    intCountVal = Mathf.RoundToInt(baseAmnt * (effects[i].perkPercVal - 1));
                }
                else if (effects[i].perkPercVal > 0)
                {
                    //% case, compute the effect of the multiplier
                    intCountVal = Mathf.RoundToInt(baseAmnt * (effects[i].perkPercVal - 1));
                }
                else if (effects[i].perkCountVal != 0)
                {
                    //Count case, pass on the + or - modifier
                    intCountVal = effects[i].perkCountVal;
                }

                // "perks" marks the club source, so a report can separate it from the VIP events
                // above.
                SendUIEvent("benefits", effects[i].benefitType.ToString(), effects[i].benefitId, "perks", category, intCountVal);
            }
        }
    }

    public static void SendUIEvent(string ui_name,string ui_event_data)
    {
        // Each short overload fills the missing text fields with empty strings and the numbers
        // with 0, one parameter at a time, until the call reaches the overload that builds the
        // event.
        SendUIEvent(ui_name, ui_event_data, string.Empty, string.Empty, string.Empty);
    }
    public static void SendUIEvent(string ui_name,string ui_event_data,string ui_event_data2)
    {
        SendUIEvent(ui_name, ui_event_data, ui_event_data2, string.Empty, string.Empty);
    }
    public static void SendUIEvent(string ui_name,string ui_event_data,string ui_event_data2,string ui_event_data3)
    {
        SendUIEvent(ui_name, ui_event_data, ui_event_data2, ui_event_data3, string.Empty);
    }
    public static void SendUIEvent(string ui_name,string ui_event_data,string ui_event_data2,string ui_event_data3,string ui_event_data4)
    {
        SendUIEvent(ui_name, ui_event_data, ui_event_data2, ui_event_data3, ui_event_data4, 0);
    }
    public static void SendUIEvent(string ui_name,string ui_event_data,string ui_event_data2,string ui_event_data3,string ui_event_data4,int ui_int_data1)
    {
        SendUIEvent(ui_name, ui_event_data, ui_event_data2, ui_event_data3, ui_event_data4, ui_int_data1, 0);
    }
    /// <summary>
    /// Exact parameter matching picks this overload from the chain above; the named attr36 argument
    /// then routes the call to the long attribute overload.
    /// </summary>
    public static void SendUIEvent(string screenId, string elementId, string elementText, string elementValue = "", string elementStage = "", int progressCurrent = 0, int progressTotal = 0)
    {
        SendUIEvent(screenId, elementId, elementText, elementValue, elementStage, progressCurrent, progressTotal, attr36: null);
    }
    // A UI event of a feature's session (campaign, state, the level it is at) with up to ten key-value pairs of its own.
    public static void SendUIEvent(string ui_name, string ui_event_data, string sessionId, string campaign, string state, int currentTrack, int currentLevel, string type,
                                   string k1, string v1, string k2, string v2, string k3, string v3, string k4, string v4, string k5, string v5,
                                   string k6, string v6, string k7, string v7, string k8, string v8, string k9, string v9, string k10, string v10)
    {
        // Fixed fields are written with Add before the custom pairs are applied.
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("ui_event_data", ui_event_data);
        eventData.Add("session_id", sessionId);
        eventData.Add("campaign", campaign);
        eventData.Add("state", state);
        eventData.Add("type", type);
        eventData.Add("location", GetCurrentScreen());
        eventData.Add("level_track", currentTrack);
        eventData.Add("level_number", currentLevel);
        eventData.Add("level_session_id", levelSessionId);
        // Keys sit at even indexes and their values directly after them.
        string[] pairs = { k1, v1, k2, v2, k3, v3, k4, v4, k5, v5, k6, v6, k7, v7, k8, v8, k9, v9, k10, v10 };
        for (int i = 0; i < pairs.Length; i += 2)
        {
            // Pairs with a null or empty key are skipped. The indexer overwrites, so a key such as
            // "state" replaces the fixed field. A key that SendAnalyticEvent adds later, such as
            // "tuid", would make that Add throw.
            if (!string.IsNullOrEmpty(pairs[i])) { eventData[pairs[i]] = pairs[i + 1]; }
        }

        // Session id, campaign and state are passed as val3 to val5 so daily tracking
        // configuration can match on them.
        SendAnalyticEvent( UI_EVENT_TYPE, ui_name, eventData, ui_event_data, sessionId, campaign, state );
    }
    public static void SendUIEvent(string ui_name, string ui_event_data, string ui_event_data2, string ui_event_data3,
                                   string ui_event_data4, int ui_int_data1, int ui_int_data2, 
                                   string attr36 = null, string attr37 = null, string attr38 = null, string attr39 = null, string attr40 = null,
                                   string attr41 = null, string attr42 = null, string attr43 = null, string attr44 = null, string attr45 = null,
                                   string attr46 = null, string attr47 = null, string attr48 = null, string attr56 = null, string attr57 = null,
                                   string attr58 = null, string attr59 = null, string attr60 = null)
    {
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("ui_event_data", ui_event_data);
        eventData.Add("ui_event_data2", ui_event_data2);
        eventData.Add("ui_event_data3", ui_event_data3);
        eventData.Add("ui_event_data4", ui_event_data4);
        eventData.Add("ui_event_num1", ui_int_data1);
        eventData.Add("ui_event_num2", ui_int_data2);
        eventData.Add("location",GetCurrentScreen());
        eventData.Add("level_track",TriPeaks.trackId);
        // Only this overload guards against a missing TriPeaks instance, reporting level -1; the
        // track id is read statically either way.
        eventData.Add("level_number", TriPeaks.Inst == null ? -1 : TriPeaks.Inst.GetCurrentLevelId());
        eventData.Add("level_session_id",levelSessionId);
        // Each attribute is added only when it is non-empty, so the event holds only the attribute
        // keys the caller actually set.
        if(!string.IsNullOrEmpty(attr36)) { eventData.Add("attr36", attr36); }
        if(!string.IsNullOrEmpty(attr37)) { eventData.Add("attr37", attr37); }
        if(!string.IsNullOrEmpty(attr38)) { eventData.Add("attr38", attr38); }
        if(!string.IsNullOrEmpty(attr39)) { eventData.Add("attr39", attr39); }
        if(!string.IsNullOrEmpty(attr40)) { eventData.Add("attr40", attr40); }
        if(!string.IsNullOrEmpty(attr41)) { eventData.Add("attr41", attr41); }
        if(!string.IsNullOrEmpty(attr42)) { eventData.Add("attr42", attr42); }
        if(!string.IsNullOrEmpty(attr43)) { eventData.Add("attr43", attr43); }
        if(!string.IsNullOrEmpty(attr44)) { eventData.Add("attr44", attr44); }
        if(!string.IsNullOrEmpty(attr45)) { eventData.Add("attr45", attr45); }
        if(!string.IsNullOrEmpty(attr46)) { eventData.Add("attr46", attr46); }
        if(!string.IsNullOrEmpty(attr47)) { eventData.Add("attr47", attr47); }
        if(!string.IsNullOrEmpty(attr48)) { eventData.Add("attr48", attr48); }
        if(!string.IsNullOrEmpty(attr56)) { eventData.Add("attr56", attr56); }
        if(!string.IsNullOrEmpty(attr57)) { eventData.Add("attr57", attr57); }
        if(!string.IsNullOrEmpty(attr58)) { eventData.Add("attr58", attr58); }
        if(!string.IsNullOrEmpty(attr59)) { eventData.Add("attr59", attr59); }
        if(!string.IsNullOrEmpty(attr60)) { eventData.Add("attr60", attr60); }

        // The four text fields become val2 to val5 for the daily tracking lookup.
        SendAnalyticEvent( UI_EVENT_TYPE, ui_name, eventData, ui_event_data, ui_event_data2, ui_event_data3, ui_event_data4 );
    }

/// DIPS
    static readonly Raltero.Api.AnalyticEventType DIPS_EVENT_TYPE = new Raltero.Api.AnalyticEventType("dips");
    public static void SendDIPSEvent(string verb, string campaignId, string campaignGroup, string goal, string campaignInstanceId,
            string value_varchar5 = null, string value_varchar6 = null, int value_int = 0, int value_int2 = 0)
    {
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("level_track", TriPeaks.trackId);
        eventData.Add("level_number", TriPeaks.Inst.GetCurrentLevelId());
        eventData.Add("campaign_instance_id", campaignInstanceId);
        eventData.Add("location",GetCurrentScreen());           
        eventData.Add("campaign_name",campaignId);
        eventData.Add("campaign_group",campaignGroup);
        eventData.Add("goal",goal);
        eventData.Add("value_varchar5",value_varchar5);
        eventData.Add("value_varchar6", value_varchar6);    
        eventData.Add("value_int", value_int);
        eventData.Add("value_int2", value_int2);

        // campaignGroup and campaignId become val2 and val3, so daily tracking can match a whole
        // group or a single campaign.
        SendAnalyticEvent(DIPS_EVENT_TYPE, verb, eventData, campaignGroup, campaignId);
    }

/// INVENTORY
    static readonly Raltero.Api.AnalyticEventType INVENTORY_TYPE = new Raltero.Api.AnalyticEventType("inventory");
    public static void SendInventoryEvent(string item_, int diff_, string source_, string poiSessionId_, int currentCount, string sourceId = null, string itemId = null)
    {
        Dictionary<string,object> eventData = new Dictionary<string, object>();    
        eventData.Add("diff", diff_);
        eventData.Add("source", source_);
        eventData.Add("location",GetCurrentScreen());
        eventData.Add("level_track",TriPeaks.trackId);
        eventData.Add("level_number", TriPeaks.Inst.GetCurrentLevelId());
        eventData.Add("level_session_id",levelSessionId);
        eventData.Add("poi_session_id", poiSessionId_);
        // The count after the change is stored as a string, unlike the number in diff.
        eventData.Add("attr36", currentCount.ToString());

        if (!string.IsNullOrEmpty(sourceId))
        {
            eventData.Add("attr37", sourceId);
        }

        if (!string.IsNullOrEmpty(itemId))
        {
            eventData.Add("attr38", itemId);
        }

        // The verb's sub-value is "gain" for positive changes and "use" for negative ones; a zero
        // change is still sent, with null as val2.
        string val2 = null;
        if(diff_ > 0)
        {
            val2 = "gain";
        }
        else if(diff_ < 0)
        {
            val2 = "use";
        }
        SendAnalyticEvent(INVENTORY_TYPE, item_, eventData, val2);
    }


    static string GetCurrentScreen()
    {
        TriPeaks tPeaks = TriPeaks.Inst;
        TriPeaksActiveGameInfo activeGameInfo = TriPeaksActiveGameInfo.Inst;
        // Both singletons must test true, otherwise the screen is "unknown".
        if(tPeaks && activeGameInfo)
        {
            // The checks are ordered: a pregame panel that is showing wins over a game that is
            // starting or playing, and both win over results and the map.
            if ((TriPeaksPreGame.Inst != null) && TriPeaksPreGame.Inst.IsShowing())
            {
                return "pregame";
            }
            else if(activeGameInfo.IsGameStarting || tPeaks.IsPlayingGame)
            {
                return "in_game";
            }
            else if(tPeaks.IsResultsShowing())
            {
                return "results";
            }
            else if(tPeaks.IsMapShowing())
            {
                // An active island controller takes priority over the world map, producing
                // something like "island_2_5". If that controller has no island info, the result
                // falls through to "unknown" and the world map is not checked.
                if(IslandController.CurrentController != null)
                {
                    IslandManager.IslandInfo info = IslandController.CurrentController.IslandInfo;

                    if(info != null)
                    {
                        return "island_" + info.trackID + "_" + info.islandID;
                    }
                }
                else
                {
                    WorldMapController wmc = WorldMapSwitch.Inst.GetActiveWorldMapController();
                    if(wmc)
                    {
                        // Gives "map_" followed by the world type of the active world map
                        // controller.
                        return "map_" + wmc.worldType;
                    }
                }
            }
        }

        return "unknown";
    }
    
    public static void StaticCleanup()
    {
        // Leaves levelSessionId, clientSessionId, unsentEvents and the event counters as they are.
        restartSequenceNum++;
        ftueStepTime = DateTime.MinValue;
        cumulativeStepTime = TimeSpan.Zero;
        // Forces HandleLog to fetch the proxy client again from the current application instance.
        proxyClient = null;
    }

    /// <summary>
    /// Changes the caller's dictionary in place. Because the fields below are added with Add, a
    /// dictionary that already holds one of these keys makes the call throw before anything is
    /// sent.
    /// </summary>
    static void SendAnalyticEvent(Raltero.Api.AnalyticEventType eventType, string action, Dictionary<string,object> eventData,
                                  string val2 = null, string val3 = null, string val4 = null, string val5 = null)
    {
        if(clientSessionId == null)
        {
            clientSessionId = System.Guid.NewGuid().ToString(); // Per-session (e.g. not stored in PlayerPrefs)
        }

        PlayerData pd = PlayerData.GetPlayerData();
        string userId = "unknown";
        if(pd != null && !string.IsNullOrEmpty(pd.userId))
        {
            userId = pd.userId;
        }
        eventData.Add("tuid", userId);

        // Add all of the additional related per-event data.
        eventData.Add("device_event_num", GetDeviceEventNum());
        eventData.Add("account_event_num", GetAccountEventNum());
        eventData.Add("token_balance", PlayerData.GetCoins());

        // add club id
        string clubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();
        if (!string.IsNullOrEmpty(clubId))
        {
            // attr55, attr53 and attr54 are added only when a club id or the store inventory is
            // available.
            eventData.Add("attr55", clubId);
        }

        // add inventory event ticket count and wilds count
        StoreInventory inventoryInst = StoreInventory.Inst;
        if (inventoryInst != null)
        {
            eventData.Add("attr53", inventoryInst.wildCount.Data);
            eventData.Add("attr54", inventoryInst.entryTicketCount.Data);
        }           

        if(SwrveDriver.Inst != null)
        {
            // Convert values to strings for Swrve
            Dictionary<string, string> stringVals = null;
            if(eventData != null)
            {
                stringVals = new Dictionary<string, string>();

                // Null values are left out, since they cannot be turned into strings; every other
                // value is sent as its ToString() text.
                foreach(KeyValuePair<string, object> item in eventData)
                {
                    object value = item.Value;
                    if(value != null)
                    {
                        stringVals.Add(item.Key, value.ToString());
                    }
                }
            }
            // The event name joins the event type's Name and the action with ".".
            SwrveDriver.Inst.NamedEvent(eventType.Name + "." + action, stringVals); 
        }

        // Append any related daily analytics tracking info here.  Based on if any keys/values exist in this analytic event.
        if(DailyAnalyticsTrackerDB.Inst != null)
        {
            // The lookup uses the event type, action and the up to four val values; the flags are
            // recorded only when the matching config has non-empty keys.
            DailyAnalyticsCfg cfgData = DailyAnalyticsTrackerDB.Inst.GetDailyAnalyticsCfg(eventType.Name, action, val2, val3, val4, val5);
            if(cfgData != null && !string.IsNullOrEmpty(cfgData.keys))
            {
                FlagInventory.Inst.RecordDailyAnalytics(cfgData.keys, cfgData.flushImmediate);
            }
        }

        Raltero.Api.AnalyticEvent analyticsEvent = new Raltero.Api.AnalyticEvent(Raltero.Api.AnalyticEventClass.Game, eventType,
                                                                          new Raltero.Api.AnalyticEventVerb(action), eventData);

        if (Raltero.Api.RalteroApplication.Instance != null)
        {
            // Buffered events are sent first and in their original order, so events are delivered
            // in the order they were created.
            if (unsentEvents != null)
            {
                int num = unsentEvents.Count;
                for (int i = 0; i < num; i++)
                {
                    Raltero.Api.RalteroApplication.Instance.SendAnalyticsEvent(unsentEvents[i]);
                }
                unsentEvents = null;
            }
            Raltero.Api.RalteroApplication.Instance.SendAnalyticsEvent(analyticsEvent);
        }
        else
        {
            if (unsentEvents == null)
            {
                unsentEvents = new List<Raltero.Api.AnalyticEvent>();
            }
            // Once 128 events are waiting, newer ones are dropped and not kept for later.
            if (unsentEvents.Count < 128)
            {
                unsentEvents.Add(analyticsEvent);
            }
        }
    }


    static readonly string deviceEventNumPPKey = "tripeaks_device_analytics_event_num";
    static int deviceEventNum = -1;
    static int GetDeviceEventNum()
    {
        // -1 means not loaded yet, so the stored value is read once per run; the first event on a
        // new device gets 1.
        if (deviceEventNum == -1)
        {
            deviceEventNum = PlayerPrefs.GetInt(deviceEventNumPPKey, 0);
        }
        ++deviceEventNum;
        // The new count is written back after every increment so the sequence continues from the
        // stored value on the next run.
        PlayerPrefs.SetInt(deviceEventNumPPKey, deviceEventNum);
        return deviceEventNum;
    }

    static bool leaveCrittercismBreadcrumbs = false;

    static int GetAccountEventNum()
    {
        // The account counter is kept by AnalyticsNamespace; this only asks it for the next
        // number.
        return AnalyticsNamespace.Inst.GetNextEventNum();
    }
}
