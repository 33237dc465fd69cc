/*
 * Fetches announcements once at construction and shows them one at a time as dialogues, then
 * notifies registered callbacks when the sequence ends. PresentAnnouncements fills the prefab and
 * action maps and starts a coroutine. That coroutine waits for the fetch, dequeues the next item
 * into Announcement, downloads its image for a bounded time and shows it. A button press runs the
 * mapped action. Close shows the next queued item after half a second, and any other action ends
 * the sequence. The queue, the current Announcement, the texture result and the callback list are
 * shared state read and written by the coroutines and the callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Raltero.Utils;
using Raltero.Api;

using UnityEngine;

namespace Raltero.Core.Services
{
    /// <summary>
    /// RALTERO announcement service, used to display announcements to a player
    /// </summary>
    public class RalteroAnnouncementService : IRalteroAnnouncementService
    {
        private const string LaunchGameActionKey = "LaunchGame";
        private const string LaunchUrlActionKey = "LaunchUrl";
        private const string PurchaseProductActionKey = "PurchaseProduct";
        private const string NavigateInAppActionKey = "NavigateInApp";
        private const string AwardTokensActionKey = "AwardTokens";
        private const string CloseActionKey = "Close";

        private const string StandardPrefab = "Standard";
        private const string PickYourPromotionPrefab = "PickYourPromotion";

        /// <summary>
        /// Callbacks waiting for the announcement sequence to end; each is invoked once with a true
        /// result and then dropped. It stays null when the feature is off at construction, which is
        /// why every method that touches it checks the flag or null first.
        /// </summary>
        private List<AsyncResultHandler<bool>> CompletionHandler;

        /// <summary>
        /// Constructor
        /// </summary>
        public RalteroAnnouncementService()
        {
            // With the feature off nothing is fetched and both the queue and the callback list
            // stay null; the public methods then return early or answer at once.
            if (!RalteroApplication.Instance.RalteroConfiguration.AnnouncementsFeatureEnabled)
            {
                RalteroApplication.LogWarning("Announcement Feature not enabled upon constructor");
                return;
            }


            CompletionHandler = new List<AsyncResultHandler<bool>>();
            try
            {
                var proxy = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
                // The fetch completes through HandleAnnouncements; until then Announcements is
                // null, which ShowAnnouncements and RegisterAnnouncementsCompletionHandler treat
                // as still loading.
                proxy.GetAnnouncements(RalteroApplication.Instance.ActiveUser.UserSession, HandleAnnouncements);
            }
            catch (Exception e)
            {
                RalteroApplication.LogError(e);
                // If starting the fetch throws, an empty queue is set, so a later
                // ShowAnnouncements finds nothing and reports completion instead of polling
                // forever.
                Announcements = new Queue<IRalteroAnnouncement>();
            }
        }

        #region Properties
        /// <summary>
        /// Maps an announcement's PrefabName, either "Standard" or "PickYourPromotion", to the
        /// prefab names supplied by the factory.
        /// </summary>
        private Dictionary<string, string> PrefabNameMap
        {
            get;
            set;
        }

        /// <summary>
        /// Maps button action names to handlers; Close is handled by this class and the rest come
        /// from the action factory.
        /// </summary>
        private Dictionary<string, Action<Dictionary<string, object>>> ActionMap
        {
            get;
            set;
        }

        /// <summary>
        /// The announcement currently shown, read by AnnouncementSetup, HandleAnnouncementResult
        /// and the analytics in PerformAction.
        /// </summary>
        private IRalteroAnnouncement Announcement
        {
            get;
            set;
        }

        /// <summary>
        /// Remaining announcements; null until the fetch answers, and empty when the fetch failed.
        /// </summary>
        private Queue<IRalteroAnnouncement> Announcements
        {
            get;
            set;
        }
        /// <summary>
        /// Result of the current image download, set by HandleTextureDownload and cleared after
        /// each dialogue is shown.
        /// </summary>
        private AsyncCallResult<Texture2D> TextureDownloadResult
        {
            get;
            set;
        }
        #endregion

        #region IRalteroAnnouncementService implementation

        public void PresentAnnouncements(IRalteroAnnouncementPrefabFactory prefabFactory, IRalteroAnnouncementActionFactory actionFactory, AsyncResultHandler<bool> completionHandler)
        {
            Validation.CheckNotNull(prefabFactory, "prefabName");
            Validation.CheckNotNull(actionFactory, "actionFactory");

            if (!RalteroApplication.Instance.RalteroConfiguration.AnnouncementsFeatureEnabled)
            {
                RalteroApplication.LogWarning("Announcement Feature not enabled upon present announcements");
                return;
            }

            // Both maps are rebuilt on every call, so the latest factories apply to every
            // announcement shown afterwards.
            PrefabNameMap = new Dictionary<string, string> 
            { 
                { StandardPrefab, prefabFactory.Standard },
                { PickYourPromotionPrefab, prefabFactory.PickYourPromotion } 
            };

            ActionMap = new Dictionary<string, Action<Dictionary<string, object>>>
            {
                { CloseActionKey, CloseAction },
                { LaunchGameActionKey, actionFactory.LaunchGameAction },
                { LaunchUrlActionKey, actionFactory.LaunchUrlAction },
                { NavigateInAppActionKey, actionFactory.NavigateInAppAction },
                { PurchaseProductActionKey, actionFactory.PurchaseProductAction },
                { AwardTokensActionKey, actionFactory.AwardTokensAction }            
            };

            // This handler is called when the sequence ends, together with any handlers registered
            // earlier.
            CompletionHandler.Add(completionHandler);

            // Starts with no delay; the coroutine itself waits if the fetch has not answered yet.
            RalteroApplication.Instance.RalteroBehaviour.StartCoroutine(ShowAnnouncements(0));
        }

        public void RegisterAnnouncementsCompletionHandler(AsyncResultHandler<bool> completionHandler)
        {
            if (!RalteroApplication.Instance.RalteroConfiguration.AnnouncementsFeatureEnabled)
            {
                // With the feature off there is nothing to wait for, so the handler is answered at
                // once.
                completionHandler(AsyncCallResult<bool>.True);
                RalteroApplication.LogWarning("Announcement Feature not enabled upon present announcements");
                return;
            }
                        
            // Answer at once only when loading has finished (the queue is not null), the queue is
            // empty and nothing is on screen; otherwise the handler waits for
            // ReportAnnouncementsIsDone.
            if (Announcements != null && Announcements.Count == 0 && Announcement == null)
            {
                completionHandler(AsyncCallResult<bool>.True);
                return;
            }
                
            CompletionHandler.Add(completionHandler);
        }

        public void UnRegisterAnnouncementsCompletionHandler(AsyncResultHandler<bool> completionHandler)
        {
            // A handler that was never registered is ignored.
            if (CompletionHandler != null && CompletionHandler.Contains(completionHandler))
            {
                CompletionHandler.Remove(completionHandler);
            }
        }

        #endregion

        #region Announcement Loading

        private void HandleAnnouncements(AsyncCallResult result)
        {
            try
            {
                // Copies the fetched list into a queue in list order, so announcements are shown
                // in the order received.
                Announcements = new Queue<IRalteroAnnouncement>(result.GetResult<IList<IRalteroAnnouncement>>());
            }
            catch (Exception e)
            {
                RalteroApplication.LogError(e);

                // When reading the result throws, an empty queue is set and waiting handlers are
                // told at once; on success, completion is left to ShowAnnouncements when the queue
                // runs dry.
                Announcements = new Queue<IRalteroAnnouncement>();

                // no announcements lets report we're done.
                ReportAnnouncementsIsDone(true);
            }
        }

        /// <summary>
        /// Calls every waiting handler with true and empties the list. PerformAction passes false
        /// so that Announcement stays set for its click analytic; the other callers clear it.
        /// </summary>
        private void ReportAnnouncementsIsDone(bool clearAnnouncement = true)
        {
            if (CompletionHandler != null)
            {
                foreach (var completionHandlerCallback in CompletionHandler)
                {
                    completionHandlerCallback(AsyncCallResult<bool>.True);
                }

                CompletionHandler.Clear();

                if (clearAnnouncement)
                {
                    Announcement = null;
                }
            }
        }
        #endregion

        #region Announcement Display

        private IEnumerator ShowAnnouncements(float delay)
        {
            // Polls every half second until the fetch callback, or the constructor's failure path,
            // has set the queue.
            while(Announcements == null)
            {
                yield return new WaitForSeconds(0.5f);
            }

            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            // Each run shows one announcement; the next run is started by CloseAction. An empty
            // queue ends the sequence.
            if (Announcements != null && Announcements.Count > 0)
            {
                Announcement = Announcements.Dequeue();
                RalteroApplication.Instance.RalteroBehaviour.StartCoroutine(ShowAnnouncement(Announcement));
            }
            else if (CompletionHandler != null)
            {
                ReportAnnouncementsIsDone();
            }
        }

        private IEnumerator ShowAnnouncement(IRalteroAnnouncement announcement)
        {
            // An announcement is shown only when no game is running and a user is active;
            // otherwise the sequence ends at once and the dequeued item is not shown.
            if (RalteroApplication.Instance.GameService.ActiveGame == null && RalteroApplication.Instance.ActiveUser != null)
            {
                RalteroApplication.Instance.PlatformProvider.StartActivity();

                var downloadService = RalteroApplication.Instance.GetRequiredService<ITextureDownloadService>();
                downloadService.DownloadTexture(announcement.ImageUrl, announcement.Header.Text, HandleTextureDownload);

                var totalWaitTime = 0f;
                var incrementalWait = 0.5f;
                // Waits in half-second steps until the image arrives or the timeout's Seconds
                // value is reached; with a value of 3 it waits at most 6 times, about 3 seconds.
                // The dialogue is shown even if the download has not finished.
                while (TextureDownloadResult == null && totalWaitTime < RalteroApplication.Instance.RalteroConfiguration.OptionalDownloadTimeout.Seconds)
                {
                    totalWaitTime += incrementalWait;
                    yield return new WaitForSeconds(incrementalWait);
                }

                // PrefabName must be a key in PrefabNameMap; the Dictionary indexer throws
                // KeyNotFoundException for any other name.
                RalteroDialogue.ShowCustom(PrefabNameMap[announcement.PrefabName], AnnouncementSetup, HandleAnnouncementResult);

                var eventService = RalteroApplication.Instance.AnalyticsService;
                if (eventService != null)
                {
                    eventService.Publish(new AnnouncementImpressionAnalytic(announcement.Campaign, announcement.ViewUrl));
                }

                // Cleared so the next announcement's wait loop starts from null and waits for its
                // own download.
                TextureDownloadResult = null;
                RalteroApplication.Instance.PlatformProvider.StopActivity();
            }
            else
            {
                ReportAnnouncementsIsDone();
            }
        }

        private void HandleTextureDownload(AsyncCallResult<Texture2D> result)
        {
            TextureDownloadResult = result;
        }

        private void HandleAnnouncementResult(AsyncCallResult<RalteroDialogue.DialogueResult> result, GameObject sender)
        {
            // Primary and Secondary run that button's configured action, and Close runs the
            // internal close action with empty parameters. Any other result does nothing.
            if (result.Result == RalteroDialogue.DialogueResult.Primary)
            {
                PerformAction(Announcement.PrimaryButton.Action, Announcement.PrimaryButton.Params, sender);
            }
            else if (result.Result == RalteroDialogue.DialogueResult.Secondary)
            {
                PerformAction(Announcement.SecondaryButton.Action, Announcement.SecondaryButton.Params, sender);
            }
            else if (result.Result == RalteroDialogue.DialogueResult.Close)
            {
                PerformAction(CloseActionKey, new Dictionary<string, object>(), sender);
            }
        }

        private void AnnouncementSetup(GameObject gameObject)
        {
            Texture2D texture = null;
            // The texture stays null when the download timed out or failed, and the views are then
            // set up without it.
            if (TextureDownloadResult != null && TextureDownloadResult.HasResult)
            {
                texture = TextureDownloadResult.Result;
            }
            
           
            // Every component on the dialogue object that implements IRalteroAnnouncementView
            // receives the current announcement and texture.
            var components = gameObject.GetComponents (typeof(IRalteroAnnouncementView));
            foreach (var t in components) 
            {
                var t1 = t as IRalteroAnnouncementView;
                t1.Setup (Announcement, texture);
            }
        }

        /// <summary>
        /// Accounts for close action
        /// </summary>
        /// <param name="actionParams">Action parameters.</param>
        private void CloseAction(Dictionary<string, object> actionParams)
        {
            // Shows the next queued announcement after half a second; when none remain,
            // ShowAnnouncements reports the sequence done.
            RalteroApplication.Instance.RalteroBehaviour.StartCoroutine(ShowAnnouncements(.5f));
        }
        #endregion

        #region Action Methods

        /// <summary>
        /// Runs the mapped action, then reports completion for any action other than Close, keeping
        /// Announcement so the analytic below can read its campaign. An unknown action name is only
        /// logged, but an analytic is still published for it.
        /// </summary>
        private void PerformAction(string actionName, Dictionary<string, object> actionParams, GameObject sender)
        {
            if (ActionMap != null && ActionMap.ContainsKey(actionName))
            {
                var actionToPerform = ActionMap[actionName];
                actionToPerform(actionParams);

                // if its not a close action then no need to finalize the announcement
                if (actionName != CloseActionKey)
                {
                    ReportAnnouncementsIsDone(false);
                }                   
            }
            else
            {
                RalteroApplication.LogError(string.Format("Raltero Announcement action {0} not found", actionName));
            }

            var eventService = RalteroApplication.Instance.AnalyticsService;
            if (eventService != null)
            {
                // Close publishes a closed analytic and leaves Announcement for ShowAnnouncements
                // to replace or clear; every other action publishes a clicked analytic.
                if (actionName == CloseActionKey)
                {
                    eventService.Publish(new AnnouncementClosedAnalytic(Announcement.Campaign, sender.name, Announcement.ViewUrl));
                }
                else
                {
                    eventService.Publish(new AnnouncementClickedAnalytic(Announcement.Campaign, sender.name, Announcement.ViewUrl));

                    // set the announcement to null only if its not close
                    Announcement = null;
                }
            }
        }
        #endregion
    }
}
