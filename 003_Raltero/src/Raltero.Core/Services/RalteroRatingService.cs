using Raltero.Api;
using Raltero.Core.Services;
using Raltero.Utils;
using Raltero.Utils.Collections;
using Raltero.Utils.Events;
using System;

namespace Raltero.Core.Services
{

    /// <summary>
    /// Class hosts every functionality for the native Rating dialogue that we use in the app.
    /// It has several parameters that determine settings and behavior of it: 
    /// 
    /// *When should rate dialogue be shown*: You can use RateAfterLogins to show it after certain logins or
    /// RateAfterDaysRemind and RateAfterDaysNoThanks to show it after certain days
    /// 
    /// *What text to show user*: You can customize text the button and message and also title
    /// </summary>
    public class RalteroRatingService : IRalteroRatingService
    {
        private const string PROP_LAST_REMIND = "RALTERORatingReminderRequestDate";
        private const string PROP_LAST_PROMPT = "RALTEROStoredPromptRequestDateAfterCancelPressed";
        private const string PROP_PROMPT_REQUEST = "RALTERORatingPromptRequestDate";
        private const string PROP_LOGIN_COUNT = "UserLoginCount";
        private const string PROP_FLAG_DISPLAYED_PREFIX = "HasDisplayedRateTheAppAfterRequiredLogins_AppVersion_";
        private const string PROP_FLAG_HAS_RATED_PREFIX = "UserHasRatedTheAppVersion_";
        private const string PROP_FLAG_CANCELLED_PREFIX = "HasCancelledRateTheAppVersion_";

        private string _appId;

        private string _appName;

        /// <summary>
        /// Constructor for Rating system.
        /// </summary>
        public RalteroRatingService()
        {
            _appId = string.Empty;
            this._appName = string.Empty;
            Message = string.Format("If so, please rate it.\nWe appreciate your support!"); 
            MessageTitle = string.Format("Like This App?");
            CancelText = "No Thanks";
            RateText = string.Format("Rate It!");
            RateLaterText = "Remind me later";
           
            RateAfterDaysRemind = 1;
            RateAfterDaysNoThanks = 15;

            RateAfterLogins = 1;
            
            PrefabName = "Casino_RateDialogue_Tablet";
            RalteroApplication.Instance.UserService.UserActivated += HandleUserActivated;
        }

        public string appId
        {
            set { _appId = value; }
        }

        public string appName
        {
            set { _appName = value; }
        }

        public string CancelText { get; set; }

        public string Message { get; set; }

        public string MessageTitle { get; set; }

        /** Name of prefab that will be loaded from Resources folder to show message (RalteroMessageDialogue prefab object much have this name)*/
        public string PrefabName { get; set; }

        public string RateText { get; set; }
        public string RateLaterText { get; set; }

        /// <summary>
        /// Get or set how many days before showing user a reminder to rate the app if they have asked to be reminded later.
        /// </summary>
        public long RateAfterDaysRemind { get; set; }

        /// <summary>
        /// Number of Logins app (current user)  performed before user gets asked to rate it. Set to -1 to ignore it
        /// </summary>
        public long RateAfterLogins { get; set; }

        /// <summary>
        /// Get or set how long to wait before showing user a reminder to rate the app if they have cancelled before
        /// </summary>
        public long RateAfterDaysNoThanks { get; set; }

        /// <summary>
        /// Use small minutes to represente remindDays and NoThanksDays constant as days (for testing purpose)
        /// </summary>
        public bool useMinutesToRepresentDays { get; set; }

        /// <summary>
        /// Sets up the reminder and login thresholds and stores default values for missing user properties.
        /// </summary>
        /// <param name="defaultDaysUntilReminding">Number of days before a reminder is shown after the user asked to be reminded later.</param>
        /// <param name="defaultRateAfterLoginsApp">Number of log in app must be performed before the user is asked to review the app. Set to -1 to ignore it</param>
        /// <param name="daysBeforeRemindIfUserCancel">Set the amount of days before user gets reminded/asked to rate app after they have pressed cancel/no thanks .</param>
        public void initialize(int defaultDaysUntilReminding, int defaultRateAfterLoginsApp, int daysBeforeRemindIfUserCancel)
        {
            //Cap the values so that huge numbers are not used
            if (defaultDaysUntilReminding > 500)
            {
                defaultDaysUntilReminding = 500;
            }

            if (defaultRateAfterLoginsApp > 500)
            {
                defaultRateAfterLoginsApp = 500;
            }

            if (daysBeforeRemindIfUserCancel > 500)
            {
                daysBeforeRemindIfUserCancel = 500;
            }


            RateAfterDaysRemind = defaultDaysUntilReminding;
            RateAfterLogins = defaultRateAfterLoginsApp;
            RateAfterDaysNoThanks = daysBeforeRemindIfUserCancel;

            //Reset userproperties if not found
            DateTime minimumtime = DateTime.MaxValue.Subtract(TimeSpan.FromDays(1000));
            if (!RalteroApplication.Instance.UserSettings.HasUserProperty(PROP_LAST_REMIND))
                RalteroApplication.Instance.UserSettings.SetUserProperty(PROP_LAST_REMIND, minimumtime);
            if (!RalteroApplication.Instance.UserSettings.HasUserProperty(PROP_LAST_PROMPT))
                RalteroApplication.Instance.UserSettings.SetUserProperty(PROP_LAST_PROMPT, minimumtime);
           
            if (!RalteroApplication.Instance.UserSettings.HasUserProperty(PROP_LOGIN_COUNT))
                RalteroApplication.Instance.UserSettings.SetUserProperty(PROP_LOGIN_COUNT, (long)1);
        }

        /// <summary>
        /// Determines whether [is current user prompt allowed].Has been a while since last remind
        /// </summary>
        /// <returns>true if ok to promt, false otherwise.</returns>
        private bool canPromptCurrentUserAfterCancelPressed()
        {
            var lastRemindDate = getStoredPromptRequestDateAfterCancelPressed();
            var allowedPromptDate = lastRemindDate.AddDays(RateAfterDaysNoThanks);

            if (useMinutesToRepresentDays)
            {
                allowedPromptDate = lastRemindDate.AddMinutes(RateAfterDaysNoThanks);
            }

            return (DateTime.Now >= allowedPromptDate) && (!(RateAfterDaysNoThanks == -1));
        }

        private bool canRemindCurrentUser()
        {
            var lastRemindDate = getStoredReminderRequestDate();
            var allowedRemindDate = lastRemindDate.AddDays(RateAfterDaysRemind);

            if (useMinutesToRepresentDays)
            {
                allowedRemindDate = lastRemindDate.AddMinutes(RateAfterDaysRemind);
            }
            return (DateTime.Now >= allowedRemindDate) && (!(RateAfterDaysRemind == -1));
        }

        private DateTime getStoredReminderRequestDate()
        {
            DateTime minimumTime = DateTime.MaxValue.Subtract(TimeSpan.FromDays(1000));
            return RalteroApplication.Instance.UserSettings.GetPropertyAsDateTime(PROP_LAST_REMIND, minimumTime);
        }

        private DateTime getStoredPromptRequestDateAfterCancelPressed()
        {
            DateTime minimumTime = DateTime.MaxValue.Subtract(TimeSpan.FromDays(1000));
            return RalteroApplication.Instance.UserSettings.GetPropertyAsDateTime(PROP_LAST_PROMPT,
                minimumTime);
        }

        private long getLoginsForCurrentUser()
        {
            return RalteroApplication.Instance.UserSettings.GetPropertyAsInt64(PROP_LOGIN_COUNT, 1);
        }

        #region Reminder handling
        /// <summary>
        /// Handle click on this rating system (after clicking yes,no thanks,or remind buttons)
        /// </summary>
        private void handleDialogue(AsyncCallResult<RalteroDialogue.DialogueResult> result)
        {
            if (result.HasResult)
            {
                if ((RalteroDialogue.DialogueResult)result == RalteroDialogue.DialogueResult.OPTION1)
                {
                    //Rate It!
                    RalteroApplication.Instance.SendAnalyticsEvent(new AppRatingAnalytic(AppRatingAction.RATED));
                    openRatingPage();
                }
                else
                    if ((RalteroDialogue.DialogueResult)result == RalteroDialogue.DialogueResult.OPTION2)
                {
                    //Remind me later
                    RalteroApplication.Instance.SendAnalyticsEvent(new AppRatingAnalytic(AppRatingAction.REMINDLATER));
                    saveReminderRequestDate();
                }
                else
                {
                    //No Thanks
                    RalteroApplication.Instance.SendAnalyticsEvent(new AppRatingAnalytic(AppRatingAction.NORATES));
                    savePromptRequestDateAfterCancelPressed();
                }
                RalteroApplication.Instance.UserSettings.SetUserProperty(PROP_FLAG_DISPLAYED_PREFIX + RalteroApplication.Instance.ApplicationInfo.AppVersion, true);
            }
            else // We didn't receive the popup result.
            {
                RalteroApplication.Instance.GetRequiredService<IMessageService>().ShowError("RALTERO Rating Error",result.Exception);
                RalteroApplication.LogError("RALTERORatingSystem.HandleLogin.error: " + result.Exception);
            }
        }

        /// <summary>
        /// Increment the number of login  for current user by 1
        /// </summary>
        private void incrementLoginCount()
        {
            var lastLoginCount = this.getLoginsForCurrentUser();
            var newLoginCount = lastLoginCount + 1;

            RalteroApplication.Instance.UserSettings.SetUserProperty(PROP_LOGIN_COUNT, newLoginCount);
        }

        /// <summary>
        /// Open Application rating page
        /// </summary>
        private void openRatingPage()
        {
            RalteroApplication.Instance.UserSettings.SetUserProperty(PROP_FLAG_HAS_RATED_PREFIX + RalteroApplication.Instance.ApplicationInfo.AppVersion, true);
            RalteroApplication.Instance.PlatformProvider.PlatformStore.OpenRatingPage();
        }

        public void resetConditions()
        {
            DateTime minimumtime = DateTime.MaxValue.Subtract(TimeSpan.FromDays(1000));
            RalteroApplication.Instance.UserSettings.SetUserProperty(PROP_LAST_REMIND, minimumtime);
            RalteroApplication.Instance.UserSettings.SetUserProperty(PROP_LAST_PROMPT, minimumtime);

            RalteroApplication.Instance.UserSettings.RemoveUserProperty(PROP_FLAG_CANCELLED_PREFIX + RalteroApplication.Instance.ApplicationInfo.AppVersion);
            RalteroApplication.Instance.UserSettings.RemoveUserProperty(PROP_FLAG_HAS_RATED_PREFIX + RalteroApplication.Instance.ApplicationInfo.AppVersion);
        }

        public string getDatesForNextAlertAsString()
        {
            //Get all debug information as string
            var loginCount = RalteroApplication.Instance.UserSettings.GetPropertyAsInt64(PROP_LOGIN_COUNT, 1);
            var lastRemindDate = RalteroApplication.Instance.UserSettings.GetPropertyAsDateTime(PROP_LAST_REMIND,
                DateTime.MaxValue.Subtract(TimeSpan.FromDays(1000)));

            var lastPromptDate = RalteroApplication.Instance.UserSettings.GetPropertyAsDateTime(PROP_LAST_PROMPT,
                DateTime.MaxValue.Subtract(TimeSpan.FromDays(1000)));

           var displayed = RalteroApplication.Instance.UserSettings.GetPropertyAsBoolean(PROP_FLAG_DISPLAYED_PREFIX + RalteroApplication.Instance.ApplicationInfo.AppVersion, false);
          
            //calculate times
            TimeSpan daysSinceRemindRequst = TimeSpan.MinValue;
            DateTime allowRemindDate = DateTime.MinValue;

             //calculate dates
            try
            {
                daysSinceRemindRequst = DateTime.Now.Subtract(lastRemindDate);

                allowRemindDate = lastRemindDate.AddDays(RateAfterDaysRemind);

                 if (useMinutesToRepresentDays)
                {
                    allowRemindDate = lastRemindDate.AddMinutes(RateAfterDaysRemind);
                 }
             }
             catch (Exception ex)
             {
                RalteroApplication.LogError("Store reminder request date", ex);
             }

            TimeSpan daysSincePromptRequst = TimeSpan.MinValue;
            DateTime allowPromptDate = DateTime.MinValue;

            var Userhasrated = RalteroApplication.Instance.UserSettings.GetPropertyAsBoolean(PROP_FLAG_HAS_RATED_PREFIX + RalteroApplication.Instance.ApplicationInfo.AppVersion, false);

            try
            {
                daysSincePromptRequst = DateTime.Now.Subtract(lastPromptDate);

                allowPromptDate = lastPromptDate.AddDays(RateAfterDaysNoThanks);

                if (useMinutesToRepresentDays)
                {
                    allowPromptDate = lastPromptDate.AddMinutes(RateAfterDaysNoThanks);
                }
            }
            catch (Exception ex)
            {
                RalteroApplication.LogError("Get request date no thanks", ex);
            }

            var dateData = "... ";
            try
            {
                dateData = "Time since remind request: " + daysSinceRemindRequst + " remind allowed: " + allowRemindDate+"\nTime since prompt request: " +
                    daysSincePromptRequst + " prompt allowed: " + allowPromptDate + " Logins: " + loginCount + " Logins to rate allow: " + RateAfterLogins + 
                    " \ncanRemindCurrentUser: " + canRemindCurrentUser()+" \ncanPromptCurrentUserAfterCancelPressed: " + canPromptCurrentUserAfterCancelPressed() +
                    " \nuserHasRatedTheAppVersion: " + Userhasrated + " \n Has displayed after required logins: " + displayed; 
            }
            catch (Exception ex)
            {
                dateData = "Error getting debug string: " + ex;
            }

            return dateData;
        }

        /// <summary>
        /// Determines whether [is rating condictions have been met].
        /// </summary>
        /// <returns>True if so, false otherwise.</returns>
        private bool ratingConditionsHaveBeenMet()
        {
            var hasBeenRated = RalteroApplication.Instance.UserSettings.GetPropertyAsBoolean(PROP_FLAG_HAS_RATED_PREFIX + RalteroApplication.Instance.ApplicationInfo.AppVersion, false);
            var alreadyDisplayedBefore = RalteroApplication.Instance.UserSettings.GetPropertyAsBoolean(PROP_FLAG_DISPLAYED_PREFIX + RalteroApplication.Instance.ApplicationInfo.AppVersion, false);
            var alreadyCancelledBefore = RalteroApplication.Instance.UserSettings.GetPropertyAsBoolean(PROP_FLAG_CANCELLED_PREFIX + RalteroApplication.Instance.ApplicationInfo.AppVersion, false);
        
            if (hasBeenRated)
                return false;

            if (getLoginsForCurrentUser() > RateAfterLogins && RateAfterLogins != -1 && !alreadyDisplayedBefore)
            {
                return true;
            }

            //last time we set a remind/"Later" Request, did the time threshold pass?
            if (canRemindCurrentUser())
            {
                if (alreadyDisplayedBefore)
                    return true;
            }

            //But last we didn't just request Later..
            if (canPromptCurrentUserAfterCancelPressed())
            {
                if (alreadyDisplayedBefore && !alreadyCancelledBefore)
                {
                    RalteroApplication.Instance.UserSettings.SetUserProperty(PROP_FLAG_CANCELLED_PREFIX + RalteroApplication.Instance.ApplicationInfo.AppVersion, true);
                    return true;
                }
            }
            return false;
        }

        public void ShowRatingAlert()
        {
            resetConditions();
            savePromptRequestDate();//Since we are not asking to remind us later we want to make sure to reset the  remind flags
            RalteroDialogue.Instance.Launch(MessageTitle, Message,
          RateText, CancelText,
            PrefabName, handleDialogue);
        }

        public void ShowRatingAlert(string prefab)
        {
            PrefabName = prefab;
            ShowRatingAlert();
        }

        public bool ShowRatingDialogIfConditionsHaveBeenMet()
        {
            if (this.ratingConditionsHaveBeenMet())
            {
                ShowRatingAlert();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shows the configured customized rating alert,
        /// Not using the native dialogue because title, message, cancelButtontitle and okbutton title are configurable
        /// </summary>
        public bool ShowRatingDialogIfConditionsHaveBeenMet(string prefab)
        {
            PrefabName = prefab;
            return ShowRatingDialogIfConditionsHaveBeenMet();
        }


        /// <summary>
        /// Store the reminder request date value to memory
        /// </summary>
        private void saveReminderRequestDate()
        {
            RalteroApplication.Instance.UserSettings.SetUserProperty(PROP_LAST_REMIND, DateTime.Now);
        }

        /// <summary>
        /// Store the prompt  request date value to memory
        /// </summary>
        private void savePromptRequestDate()
        {
            RalteroApplication.Instance.UserSettings.SetUserProperty(PROP_PROMPT_REQUEST, DateTime.Now);
        }

        /// <summary>
        /// Store the prompt request date after cancel was pressed  value to memory
        /// </summary>
        private void savePromptRequestDateAfterCancelPressed()
        {
            RalteroApplication.Instance.UserSettings.SetUserProperty(PROP_LAST_PROMPT, DateTime.Now);
        }
        #endregion

        #region Event Notifications
        /// <summary>
        /// Handles the User activated event of the UserService control.
        /// </summary>
        private void HandleUserActivated(object sender, ValueChangedEventArgs<IUser> e)
        {
            incrementLoginCount();
        }
        #endregion
    }
}
