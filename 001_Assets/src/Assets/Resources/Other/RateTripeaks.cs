/*
 * Decides when to ask the player for an app rating and runs the resulting chain of dialogs,
 * keeping its prompt history in PlayerPrefs as JSON. RateApp checks the level, a rated flag, a
 * prompt cap and an hour gap, records the prompt through SavedData and Save, then starts
 * ShowRateAppPrompt as a sequence. The coroutine asks whether the player is having fun and
 * branches into a rating or a feedback confirm; a yes to either calls MarkAsRated, which stops all
 * later prompts. SavedData is loaded once and cached, so every change goes to the one object that
 * Save serializes.
 */
using UnityEngine;
using System;
using System.Collections;
using LitJson;

public class RateTripeaks : MonoBehaviour 
{
    /// <summary>
    /// Button labels for every confirm in the prompt chain; Start may replace them before any
    /// prompt runs.
    /// </summary>
    string TEXT_YES = "Yes";
    string TEXT_NO = "No";

    public string rateAppUrlAmazon;
    public string rateAppUrlAndroid;
    public string rateAppUrlIOS;
    /// <summary>
    /// Limits read by RateApp: the minimum level, the maximum number of prompts, and the hour gap
    /// that must be strictly exceeded between prompts.
    /// </summary>
    public int levelThreshold;
    public int numPrompts;
    public int numHoursBetweenPrompts;

    public bool enableRateApp;

    public string havingFunConfirmTitle;
    public string havingFunConfirmMsg;

    public string rateAppConfirmTitle;
    public string rateAppConfirmMsg;

    public string feedbackConfirmTitle;
    public string feedbackConfirmMsg;

    /// <summary>
    /// Cached persisted state; null until SavedData is first read.
    /// </summary>
    private RateTripeaksSavedData savedData;

    public static readonly string RATE_APP_SAVED_DATA_PP_KEY = "TRIPEAKS_RATE_APP_SAVED_DATA";

    void Start()
    {
        // When Text.Inst exists the labels become the identifiers "yes_up" and "no_up" instead of
        // literal words; without it the defaults above remain.
        if (Text.Inst != null)
        {
            TEXT_YES = "yes_up";
            TEXT_NO = "no_up";
        }
    }

    public RateTripeaksSavedData SavedData
    {
        get {
            // Loads only once from PlayerPrefs; a missing or empty entry starts fresh with zero
            // prompts, lastPrompTime 0 and ratedApp false.
            if (savedData == null)
            {
                string txt = PlayerPrefs.GetString(RATE_APP_SAVED_DATA_PP_KEY);
                if (string.IsNullOrEmpty(txt))
                {
                    savedData = new RateTripeaksSavedData();
                }
                else 
                {
                    savedData = JsonMapper.ToObject<RateTripeaksSavedData>(txt);
                }
            }
            return savedData;
        }
    }

    public void Save()
    {
        // Only data already loaded through SavedData can be written; if it was never read, nothing
        // is persisted.
        if (savedData == null)
        {
            Debug.LogWarning("RateTripeaks.Save cannot save null data");
            return;
        }
        string json = JsonMapper.ToJson(savedData);
        PlayerPrefs.SetString(RATE_APP_SAVED_DATA_PP_KEY, json);
        PlayerPrefs.Save();
    }

    public CoroutineHandle RateApp(int level)
    {
        // Each early exit returns null instead of a handle.
        if (level < levelThreshold) return null;
        // This local shadows the field but refers to the same cached object, so the edits below
        // are what Save writes.
        RateTripeaksSavedData savedData = SavedData;
        if (savedData.ratedApp) return null;
        // The local numPrompts is the stored count; this.numPrompts is the configured cap.
        int numPrompts = savedData.numPrompts;
        int lastPrompTime = savedData.lastPrompTime;

        // Hours are counted from the tick value of CurrentTime.Now() and truncated to a whole int.
        TimeSpan ts = new TimeSpan(CurrentTime.Now().Ticks);
        int currentTimeInHrs = (int)(ts.TotalHours);

        // Example: cap 3, gap 24, stored count 1, last prompt at hour 1000; at hour 1025 the
        // difference 25 exceeds 24 and the prompt shows, but at hour 1024 it does not.
        if (numPrompts < this.numPrompts && (currentTimeInHrs - lastPrompTime) > this.numHoursBetweenPrompts)
        {
            // The count and time are saved before the dialog appears, so the prompt counts even if
            // the player never answers.
            savedData.numPrompts += 1;
            savedData.lastPrompTime = currentTimeInHrs;
            Save();
            return UpdateMgr.Inst.StartSequence(ShowRateAppPrompt());
        }

        return null;
    }

    IEnumerator ShowRateAppPrompt()
    {
        // Set only by the second-level confirm callbacks; the loop below keeps the sequence alive
        // until one of them runs.
        bool isDone = false;
        TripeaksAnalyticsV2.SendUIEvent("app_review", "have_fun", "ask");  
        GenericDialog.Inst.Confirm(havingFunConfirmTitle, havingFunConfirmMsg, TEXT_YES, TEXT_NO, 
            delegate(bool havingFun) 
            {
                TripeaksAnalyticsV2.SendUIEvent("app_review", "have_fun", havingFun == false ? "no" : "yes");  
                if (havingFun)
                {
                    TripeaksAnalyticsV2.SendUIEvent("app_review", "rate_app", "ask");  
                    GenericDialog.Inst.Confirm(rateAppConfirmTitle, rateAppConfirmMsg, TEXT_YES, TEXT_NO, 
                        delegate(bool rateApp)
                        {
                            TripeaksAnalyticsV2.SendUIEvent("app_review", "rate_app", rateApp == false ? "no" : "yes");
                            if (rateApp)
                            {
                                // Only the Android URL is read here; an empty URL still marks the
                                // app as rated but opens nothing.
                                string url = rateAppUrlAndroid;
                                // The flag is set and saved before OpenURL, so it is persisted
                                // even if the player leaves the app.
                                MarkAsRated();
                                if (!string.IsNullOrEmpty(url))
                                {
                                    Application.OpenURL(url); 
                                }
                            }
                            isDone = true;
                        });
                }
                else 
                {
                    TripeaksAnalyticsV2.SendUIEvent("app_review", "give_feedback", "ask"); 
                    GenericDialog.Inst.Confirm(feedbackConfirmTitle, feedbackConfirmMsg, TEXT_YES, TEXT_NO, 
                        delegate(bool feedback) {
                            TripeaksAnalyticsV2.SendUIEvent("app_review", "give_feedback", feedback == false ? "no" : "yes");  
                            if (feedback)
                            {
                                // Agreeing to give feedback also marks the app as rated, which
                                // ends future prompts.
                                MarkAsRated();
                                TriPeaksWufooFeedback.ShowFeedback();
                            }
                            isDone = true;
                        }, true);
                }
            });
        // Yields one frame at a time until a final answer is given.
        while (!isDone)
        {
            yield return null;
        }
    }

    void MarkAsRated()
    {
        RateTripeaksSavedData savedData = SavedData;
        savedData.ratedApp = true;
        Save();
    }
}

/// <summary>
/// Serialized by Save with field names as JSON keys, so renaming a field stops stored values from
/// loading into it; lastPrompTime uses the same whole hours that RateApp computes.
/// </summary>
public class RateTripeaksSavedData
{
    public int numPrompts;
    public bool ratedApp;
    public int lastPrompTime;

}
