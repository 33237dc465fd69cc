/*
 * Handles cross-promotion offers that arrive as JSON from in-app message buttons, and grants coin
 * rewards for promoted games the player has since installed. A button click's JSON is parsed,
 * checked key by key and value by value, and recorded through CrossPromoRewardSync. It is then
 * routed by install and reward state either to the store link or to a confirm dialog. Separately,
 * ProcessSwrveCrossPromoRewards scans all stored records, totals the rewards for installed but
 * unrewarded games, and shows one alert whose OK handler marks them rewarded, flushes and credits
 * the coins. Each validation failure raises an error alert and stops processing.
 */
using System.Collections.Generic;
using Ixviro.V1_1;
using MiniJSON;
using System;

public class CrossPromoSwrveMgr
{
    private static CrossPromoSwrveMgr inst;
    /// <summary>
    /// Stops a second reward alert from stacking while one is open. It is set before the alert and
    /// cleared in the alert's OK handler, or when showing the alert fails.
    /// </summary>
    private bool isShowingReward = false;

    #region Properties
    /// <summary>
    /// Created on first access and never replaced.
    /// </summary>
    public static CrossPromoSwrveMgr Inst
    {
        get
        {
            if (null == inst)
            {
                inst = new CrossPromoSwrveMgr();
            }

            return inst;
        }
    }
    #endregion

    #region Swrve JSON Data Processing
    /// <summary>
    /// Method to be called when custom choice button is clicked
    /// </summary>
    public void ProcessCrossPromoButtonClick(string json)
    {
        // Null if the text doesn't parse to a JSON object, for example a JSON array or a plain
        // string.
        Dictionary<string, object> jsonDict = ParseJsonPromoData(json);
        // An empty object {} is rejected the same way as unparseable text.
        if (null == jsonDict || jsonDict.Count <= 0)
        {
            SwrveDriver.ThrowSwrveErrorAlert(" Could not create dictionary object from cross promo json ", Text.Inst["swrve_error_1_title"], Text.Inst["swrve_error_1_message"]);
        }
        else
        {
            ProcessCrossPromoOffer(jsonDict);
        }
    }

    /// <summary>
    /// Checks run in a fixed order, and the first failure raises one error alert and returns. Any
    /// exception thrown along the way, such as a null value under a required key, is caught and
    /// reported the same way.
    /// </summary>
    public void ProcessCrossPromoOffer(Dictionary<string, object> promoDataDict)
    {
        try
        {
            // When a key is missing, HasCorrectJsonKeys has already shown the alert, so nothing
            // more is done here.
            if (HasCorrectJsonKeys(promoDataDict))
            {
                string gameIdStr = promoDataDict["gameId"].ToString();

                // Trim makes whitespace-only ids such as "  " fail too.
                if (string.IsNullOrEmpty(gameIdStr.Trim()))
                {
                    SwrveDriver.ThrowSwrveErrorAlert("null game id string on swrve json dictionary data", Text.Inst["swrve_error_1_title"], Text.Inst["swrve_error_1_message"]);
                    return;
                }

                // The id must match an appInfos entry exactly (case-sensitive), so a game not in
                // the database never gets a stored record.
                if (!IsGameIdValid(gameIdStr))
                {
                    SwrveDriver.ThrowSwrveErrorAlert(" game id -> " + gameIdStr + " on swrve json does not exist on InstallationDetectDB ", Text.Inst["swrve_error_1_title"], Text.Inst["swrve_error_1_message"]);
                    return;
                }

                string rewardAmountStr = promoDataDict["rewardAmount"].ToString();
                string gameUrl = promoDataDict["gameUrl"].ToString();

                if (string.IsNullOrEmpty(rewardAmountStr.Trim()) || string.IsNullOrEmpty(gameUrl.Trim()))
                {
                    SwrveDriver.ThrowSwrveErrorAlert("Could not fetch rewardAmount and gameUrl from swrve json dictionary data", Text.Inst["swrve_error_1_title"], Text.Inst["swrve_error_1_message"]);
                    return;
                }

                int reward = 0;
                // Example: "1500" gives 1500, while "1,500" or "1500.0" fails TryParse and is
                // reported.
                if (!int.TryParse(rewardAmountStr, out reward))
                {
                    SwrveDriver.ThrowSwrveErrorAlert("Could not convert swrve json reward string to reward integer", Text.Inst["swrve_error_1_title"], Text.Inst["swrve_error_1_message"]);
                    return;
                }

                // Inst is null when no saved instance loads, and checking here keeps
                // UpdatePromoData from being called on null.
                if (CrossPromoRewardSync.Inst == null)
                {
                    SwrveDriver.ThrowSwrveErrorAlert("Could not find instance for cross promo reward sync", Text.Inst["swrve_error_1_title"], Text.Inst["swrve_error_1_message"]);
                    return;
                }

                // Send analytic to indicate intent to install
                TripeaksAnalyticsV2.SendUIEvent("swrve_iam", "action", gameIdStr, gameUrl, string.Empty, reward);

                // Stores the offered reward for this game, creating the record if needed, before
                // any install check, so a later reward scan can find it.
                CrossPromoPlayerData promoData = CrossPromoRewardSync.Inst.UpdatePromoData(gameIdStr, reward);

                if (promoData != null)
                {
                    ProcessGameInstallationCases(gameIdStr, promoData, gameUrl);
                }
                else
                {
                    SwrveDriver.ThrowSwrveErrorAlert("Could not create CrossPromoPlayerData", Text.Inst["swrve_error_1_title"], Text.Inst["swrve_error_1_message"]);
                }
            }
        }
        catch (Exception ex)
        {
            SwrveDriver.ThrowSwrveErrorAlert(" Caught exception while processing cross promo reward " + ex, Text.Inst["swrve_error_1_title"], Text.Inst["swrve_error_1_message"]);
        }
    }

    /// <summary>
    /// Reports install status as two named events, one naming the game id and one with the id slot
    /// left empty, plus an analytics event, then returns the status. An id missing from the
    /// database counts as not installed.
    /// </summary>
    public bool CheckAppInstallationForSwrve(string gameId)
    {
        bool isInstalled = InstallationDetectDb.Inst.IsInstalled(gameId);
        string installStatus = isInstalled ? "installed" : "not_installed";

        SwrveDriver.Inst.NamedEvent("GameInstalledEvent_" + gameId + "_" + installStatus, null);
        SwrveDriver.Inst.NamedEvent("GameInstalledEvent__" + installStatus, null);
        TripeaksAnalyticsV2.SendUIEvent("xpromo_swrve", "install_status", gameId, installStatus);

        return isInstalled;
    }

    /// <summary>
    /// Runs only when stored records exist. A record counts only if its id is non-blank, the
    /// database has a non-blank name for it, its reward is above zero, the game is installed, and
    /// it is not yet rewarded. Example: records A (300, installed, unrewarded), B (200, installed,
    /// rewarded) and C (500, not installed) give a totalReward of 300 and one listed name.
    /// </summary>
    public void ProcessSwrveCrossPromoRewards()
    {
        if (CrossPromoRewardSync.Inst != null && CrossPromoRewardSync.Inst.games != null && CrossPromoRewardSync.Inst.games.Count > 0)
        {
            int totalReward = 0;
            List<string> gamesInstalledButNotReward = new List<string>();
            Dictionary<string, CrossPromoPlayerData> installedGamesPromoData = new Dictionary<string, CrossPromoPlayerData>();

            SyncDictData d = CrossPromoRewardSync.Inst.games;

            foreach (string key in d.Keys)
            {
                string safeGameId = key as string;
                CrossPromoPlayerData promoData = (CrossPromoPlayerData)d[key] as CrossPromoPlayerData;
                var gameInfo = InstallationDetectDb.Inst.GetGameInfo(safeGameId);
                string gameName = gameInfo != null ? gameInfo.gameName : string.Empty;

                if (!string.IsNullOrEmpty(safeGameId.Trim()) && !string.IsNullOrEmpty(gameName.Trim()) && promoData != null && promoData.rewardCoins.Data > 0)
                {
                    // Each record that passes the filter also fires the install-status events as
                    // part of the scan.
                    bool isInstalled = CheckAppInstallationForSwrve(safeGameId);
                    bool isRewarded = promoData.IsRewarded();

                    if (isInstalled && !isRewarded)
                    {
                        totalReward += promoData.rewardCoins.Data;
                        gamesInstalledButNotReward.Add(gameName);

                        if (!installedGamesPromoData.ContainsKey(gameName))
                        {
                            installedGamesPromoData.Add(gameName, promoData);
                        }
                    }
                }
            }

            // While an earlier reward alert is still open, this scan's result is dropped. Nothing
            // is marked, so a later scan counts the same games again.
            if (totalReward > 0)
            {
                if (isShowingReward)
                {
                    // NOOP
                }
                else
                {
                    isShowingReward = true;

                    // Show pop-up to indicate reward
                    try
                    {
                        // The message gets the comma-joined game names and the total with
                        // thousands grouping, for example 12500 becomes "12,500", with the group
                        // separator taken from the current culture.
                        GenericDialog.Inst.Alert(Text.Inst["swrve_rewardCollect_1_title"],
                                                string.Format(Text.Inst["swrve_rewardCollect_1_message"], string.Join(",", gamesInstalledButNotReward.ToArray()), string.Format("{0:#,###}", totalReward)),
                                                "OK",
                                                delegate
                                                {
                                                    // Records are marked rewarded only when OK is
                                                    // pressed. They are flushed once after the loop, so
                                                    // all flags persist together, and the coins are
                                                    // credited last for the same total that was shown.
                                                    foreach (KeyValuePair<string, CrossPromoPlayerData> kvp in installedGamesPromoData)
                                                    {
                                                        kvp.Value.GiveReward();
                                                        TripeaksAnalyticsV2.SendUIEvent("xpromo_swrve", "reward_given", kvp.Value.gameId.Data, string.Empty, string.Empty, kvp.Value.GetReward());
                                                        TripeaksAnalyticsV2.SendTokenAdjustEvent("xpromo_swrve", kvp.Value.GetReward(), string.Empty, kvp.Value.gameId.Data, string.Empty, 0);
                                                    }

                                                    isShowingReward = false;

                                                    CrossPromoRewardSync.Inst.Flush();

                                                    Jukebox.Inst.PlaySFX("SFX_streakCongrats");
                                                    // The coin animation starts from the dialog button's
                                                    // position.
                                                    TriPeaks.Inst.WinTokensIntHierarchy(totalReward, GenericDialog.Inst.btnTextUI.transform.position, "", true);
                                                },
                                                DialogType.ALERT,
                                                null
                                                );
                    }
                    catch (Exception ex)
                    {
                        // Clearing the flag lets the next scan try again, since no record was
                        // marked.
                        TPL.Error("error on reward show: ", TPL.Topic.SWRVE_XPROMO, ex);

                        isShowingReward = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keys are checked in the order gameId, rewardAmount, gameUrl, and only the first missing one
    /// is reported. The later messages can include the id because it is already known to be
    /// present.
    /// </summary>
    private bool HasCorrectJsonKeys(Dictionary<string, object> promoDataDict)
    {
        if (!promoDataDict.ContainsKey("gameId"))
        {
            SwrveDriver.ThrowSwrveErrorAlert(" Key for game id is not correctly set on swrve dashboard json link -- Key should be set to 'gameId' ", Text.Inst["swrve_error_1_title"], Text.Inst["swrve_error_1_message"]);
            return false;
        }

        if (!promoDataDict.ContainsKey("rewardAmount"))
        {
            SwrveDriver.ThrowSwrveErrorAlert(" Key for reward amount is not correctly set on swrve dashboard json link for game -> " + promoDataDict["gameId"] + " -- Key should be set to 'rewardAmount' ", Text.Inst["swrve_error_1_title"], Text.Inst["swrve_error_1_message"]);
            return false;
        }

        if (!promoDataDict.ContainsKey("gameUrl"))
        {
            SwrveDriver.ThrowSwrveErrorAlert(" Key for game url is not correctly set on swrve dashboard json link for game -> " + promoDataDict["gameId"] + " -- Key should be set to 'gameUrl' ", Text.Inst["swrve_error_1_title"], Text.Inst["swrve_error_1_message"]);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Linear, case-sensitive match against the configured app list.
    /// </summary>
    private bool IsGameIdValid(string gameId)
    {
        foreach (InstallationDetectAppInfo info in InstallationDetectDb.Inst.appInfos)
        {
            if (info.gameId.Equals(gameId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// If the reward has not been given, the store link opens directly whether or not the game is
    /// installed. If it has, a confirm dialog reminds the player and opens the link only on
    /// confirm. A blank game name falls back to the id in the dialog text.
    /// </summary>
    private void ProcessGameInstallationCases(string gameid, CrossPromoPlayerData promoData, string gameUrl)
    {
        // Nothing happens when the installation database is unavailable.
        if (InstallationDetectDb.Inst != null)
        {
            bool isInstalled = CheckAppInstallationForSwrve(gameid);
            bool isRewarded = promoData.IsRewarded();
            string gameName = InstallationDetectDb.Inst.GetGameInfo(gameid).gameName;
            gameName = (string.IsNullOrEmpty(gameName.Trim()) ? gameid : gameName);

            string installStatus = isInstalled ? "installed" : "not_installed";
            TripeaksAnalyticsV2.SendUIEvent("xpromo_swrve", "install_status", gameid, installStatus);

            // Installed and not rewarded yet: open the store
            if (isInstalled && !isRewarded)
            {
                VisitAppStore(gameUrl);
            }
            // Not installed and not rewarded yet: open the store
            else if(!isInstalled && !isRewarded)
            {
                VisitAppStore(gameUrl);
            }
            // Installed and already rewarded: ask before opening the store
            else if (isInstalled && isRewarded == true)
            {
                GenericDialog.Inst.Confirm(Text.Inst["swrve_rewardGivenAlert_1_title"],
                                           string.Format(Text.Inst["swrve_rewardGivenAlert_1_message"], gameName),
                                           "GO",
                                           "NO",
                                           delegate (bool confirmed)
                                           {
                                               if (confirmed)
                                               {
                                                   VisitAppStore(gameUrl);
                                               }
                                           },
                                           true,
                                           DialogType.ALERT,
                                           null
                                           );
            }
            else if(!isInstalled)
            {
                if (isRewarded)
                {
                    GenericDialog.Inst.Confirm(Text.Inst["swrve_rewardGivenAlert_1_title"],
                                               string.Format(Text.Inst["swrve_rewardGivenAlert_1_message"], gameName),
                                               "GO",
                                               "NO",
                                               delegate (bool confirmed)
                                               {
                                                   if (confirmed)
                                                   {
                                                       VisitAppStore(gameUrl);
                                                   }
                                               },
                                               true,
                                               DialogType.ALERT,
                                               null
                                               );
                }
            }
        }
    }

    /// <summary>
    /// A {0} in the URL is replaced with the device's advertising id from platform info, so a link
    /// ending in id={0} gets the id filled in. An empty URL is never opened.
    /// </summary>
    private void VisitAppStore(string url)
    {
        if (url.Contains("{0}"))
        {
            string gaid = Raltero.Api.RalteroApplication.Instance.PlatformInfo.GetPlatformInfoAsString("googleAdId");
            url = string.Format(url, gaid);
        }

        if (url != string.Empty)
        {
            UnityEngine.Application.OpenURL(url);
        }
    }

    /// <summary>
    /// Returns null for any input that isn't a JSON object.
    /// </summary>
    private Dictionary<string, object> ParseJsonPromoData(string json)
    {
        return Json.Deserialize(json) as Dictionary<string, object>;
    }
    #endregion
}
