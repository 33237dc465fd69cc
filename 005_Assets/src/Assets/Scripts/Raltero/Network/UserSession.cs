using System;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;


namespace Raltero.Network
{
    /// <summary>
    /// Internal implementation of the user session.
    /// </summary>
    public class UserSession : IUserSession
    {
        #region private members and constants

        private const string ResponseResultKey = "result";
        private const string ResponseUserContextKey = "userContext";
        private const string ResultUserKey = "user";
        private const string ResultSessionKey = "session";
        private const string ResultCohortsKey = "cohorts";

        private const string DefaultUserContext = "raltero";
        private const string SessionIdKey = "id";
        private const string UsernameKey = "username";
        private const string LastLoginKey = "last_login_date";
        private const string FirstnameKey = "firstname";
        private const string LastnameKey = "lastname";
        private const string PhotoUrlKey = "photoURL";
        private const string ThumbnailUrlKey = "thumbnailURL";
        private const string EmailKey = "email";
        private const string OfflinePlayTimeoutKey = "offline_play_allowed";

        private const string TokenSaleUrlKey = "tokenSaleUrl";
        private const string SpinnerEligibleKey = "spinner_eligible";
        private const string SpinnerNextKey = "spinner_next";
        private const string SpinnerDataKey = "spinner_data";
        private const string TokenBalanceKey = "token_balance";
        private const string OodlesBalanceKey = "oodles_balance";
        private const string BalanceKey = "balance";
        private const string UserFeedbackUrlKey = "user_feedback_url";
        private const string ShowAdsKey = "showAds";

        private Dictionary<string, object> userData;

        #endregion

        #region constructor

        /// <summary>Creates a new instance of UserSession based on the response from the underlying server.</summary>
        public UserSession(Dictionary<string, object> response)
        {
            Validation.CheckNotNull(response, "response");
            CreateFromResponse(response);
        }

        /// <summary>Initializes the UserSession information from the server response</summary>
        private void CreateFromResponse(Dictionary<string, object> response)
        {
            // get the result from the response
            Dictionary<string, object> result = response[ResponseResultKey] as Dictionary<string, object>;
            if (result == null)
            {
                throw new ArgumentException("Expecting result information in response");
            }

            // get the user metadata (user data, session, and cohort partition) which was returned by the server
            Dictionary<string, object> user = result[ResultUserKey] as Dictionary<string, object>;
            if (user == null)
            {
                throw new ArgumentException("Expecting user information in response");
            }
            Dictionary<string, object> session = result[ResultSessionKey] as Dictionary<string, object>;
            if (session == null)
            {
                throw new ArgumentException("Expecting session information in response");
            }
            Dictionary<string, object> cohorts = null;
            if (result.ContainsKey(ResultCohortsKey))
            {
                cohorts = result[ResultCohortsKey] as Dictionary<string, object>;
            }
            if (cohorts == null)
            {
                cohorts = new Dictionary<string, object>();
            }
            this.User = user;
            this.Session = session;
            this.Cohorts = cohorts;
            if (result.ContainsKey(ResponseUserContextKey))
            {
                this.UserContext = result[ResponseUserContextKey] as string;
            }
            else
            {
                this.UserContext = DefaultUserContext;
            }
            this.UserProxyContext = (ProxyContextType)Enum.Parse(typeof(ProxyContextType), this.UserContext, true);
        }
        #endregion

        private T GetUserValue<T>(string key, T defaultValue)
        {
            T value = defaultValue;
            if (this.User.ContainsKey(key))
            {
                value = (T)this.User[key];
            }
            return value;
        }

        /// <summary>Returns a property by key, converting it to a 64-bit integer.</summary>
        private Int64 GetPropertyAsInt64(string key, Int64 defaultValue)
        {
            Int64 value = defaultValue;
            object number;
            if (this.User.TryGetValue(key, out number))
            {
                value = Convert.ToInt64(number ?? 0L);
            }
            return value;
        }

        /// <summary>Returns a property by key, converting it to a 64-bit integer.</summary>
        private Int64 GetPropertyAsInt64(string key)
        {
            return GetPropertyAsInt64(key, 0);
        }

        /// <summary>Backing store for (typed local) storage.</summary>
        private Dictionary<string, object> UserData
        {
            get
            {
                if (this.userData == null)
                {
                    lock(this)
                    {
                        if (this.userData == null)
                        {
                            this.userData = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                        }
                    }
                }
                return this.userData;
            }
        }

        #region Public Properties

        /// <summary>Retrieves the dictionary for the user.</summary>
        public Dictionary<string, object> User { get; private set; }

        /// <summary>Retrieves the dictionary for the session.</summary>
        public Dictionary<string, object> Session { get; private set; }

        /// <summary>Retrieves the dictionary of the cohorts.</summary>
        public Dictionary<string, object> Cohorts { get; private set; }

        /// <summary>Returns the user context.</summary>
        public string UserContext { get; private set; }

        /// <summary>Returns the proxy context type.</summary>
        public ProxyContextType UserProxyContext { get; private set; }

        /// <summary>Retrieves the unique session id for the user session.</summary>
        public string SessionId
        {
            get
            {
                object id = null;
                if (this.Session.TryGetValue(SessionIdKey, out id))
                {
                    return id as string;
                }
                return id as string;
            }
        }

        /// <summary>Retrieves the username associated with the session</summary>
        public string Username
        {
            get { return this.User[UsernameKey] as string; }
        }

        /// <summary>Retrieves the last login</summary>
        public DateTime? LastLogin
        {
            get
            {
                string lastLogin = this.GetUserValue<string>(LastLoginKey, null);
                DateTime? value = null;
                DateTime lastLoginDateTime;
                if (lastLogin != null && DateTime.TryParse(lastLogin, out lastLoginDateTime))
                {
                    value = lastLoginDateTime;
                }
                return value;
            }
        }

        /// <summary>Retrieves the first name</summary>
        public string Firstname
        {
            get { return this.GetUserValue<string>(FirstnameKey, null); }
        }

        /// <summary>Retrieves the last name</summary>
        public string Lastname
        {
            get { return this.GetUserValue<string>(LastnameKey, null); }
        }

        /// <summary>Retrieves the profile photo URL</summary>
        public string PhotoUrl
        {
            get { return this.GetUserValue<string>(PhotoUrlKey, null); }
        }

        /// <summary>Retrieves the profile thumbnail URL</summary>
        public string ThumbnailUrl
        {
            get { return this.GetUserValue<string>(ThumbnailUrlKey, null); }
        }

        /// <summary>Retrieves the email/login</summary>
        public string Email
        {
            get { return this.GetUserValue<string>(EmailKey, null); }
        }

        /// <summary>Retrieves the timeout for offline play (in seconds)</summary>
        public Int64 OfflinePlayTimeout
        {
            get { return this.GetPropertyAsInt64(OfflinePlayTimeoutKey); }
        }

        /// <summary>The URL to retrieve the users own store.</summary>
        public string TokenSaleUrl
        {
            get { return this.GetUserValue<string>(TokenSaleUrlKey, null); }
        }

        /// <summary>Indicates whether the user is eligible to see the slot machine, etc.</summary>
        public bool SpinnerEligible
        {
            get
            {
                return (this.GetPropertyAsInt64(SpinnerEligibleKey) != 0);
            }
        }

        /// <summary>This indicates the area of the slot machine that the user has achieved.</summary>
        public int SpinnerNext
        {
            get
            {
                return (int)this.GetPropertyAsInt64(SpinnerNextKey);
            }
        }

        /// <summary>Allows the application to pass in additional SpinnerData in the response.  This is
        /// handled differently because it can possibly have multiple values (handled in an array).</summary>
        public Int64[] SpinnerData
        {
            get
            {
                Int64[] values = null;
                object number = this.GetUserValue<object>(SpinnerDataKey, null);
                if (number != null)
                {
                    if (number.GetType() == typeof(string))
                    {
                        string[] strNumbers = (number as string).Split(',');
                        if (strNumbers != null && strNumbers.Length > 0)
                        {
                            values = new Int64[strNumbers.Length];
                            for (int i = 0; i < strNumbers.Length; i++)
                            {
                                values[i] = Int64.Parse(strNumbers[i]);
                            }
                        }
                    }
                    else if (number.GetType() == typeof(Int64))
                    {
                        values = new Int64[] { (Int64)number };
                    }
                }
                return values;
            }
        }

        /// <summary>Retrieves the token balance associated with the current user.  Note that both
        /// the token_balance and original balance are returned.  Always use the token balance.</summary>
        public Int64 TokenBalance
        {
            get
            {
                if (this.User.ContainsKey(TokenBalanceKey))
                {
                    return this.GetPropertyAsInt64(TokenBalanceKey);
                }
                return this.GetPropertyAsInt64(BalanceKey);
            }
        }

        /// <summary>Indicating whether or not ads should be shown (or preloaded).</summary>
        public bool ShowAds
        {
            get
            {
                if (this.User.ContainsKey(ShowAdsKey))
                {
                    return this.GetPropertyAsInt64(ShowAdsKey) != 0L;
                }
                return false;
            }
        }

        /// <summary>Retrieves the Oodles balance associated with this user.</summary>
        public Int64 OoodlesBalance
        {
            get { return this.GetPropertyAsInt64(OodlesBalanceKey); }
        }

        #endregion

        #region Privately Managed User Defined Application Values

        /// <summary>The login provider for this session.</summary>
        public LoginProviderType LoginProvider
        {
            get
            {
                return (LoginProviderType)this.UserData["provider"];
            }
            set
            {
                this.UserData["provider"] = value;
            }
        }

        /// <summary>Time when last request was made.  This is used for pruning.</summary>
        public DateTime LastRequestTime
        {
            get
            {
                return (DateTime)this.UserData["lastRequest"];
            }
            set
            {
                this.UserData["lastRequest"] = value;
            }
        }

        /// <summary>The login method used to initiate the session.</summary>
        public string LoginMethod
        {
            get
            {
                object method;
                this.UserData.TryGetValue("method", out method);
                return method as string;
            }
            set
            {
                this.UserData["method"] = value;
            }
        }

        /// <summary>If logging in with an external login provider this contains the external
        /// user data.</summary>
        public IExternalUserData ExternalUserData
        {
            get
            {
                object data;
                this.UserData.TryGetValue("externalUserData", out data);
                return data as IExternalUserData;
            }
            set
            {
                this.UserData["externalUserData"] = value;
            }
        }

        /// <summary>The password needed for a request.</summary>
        public string Password
        {
            get
            {
                object method;
                this.UserData.TryGetValue("password", out method);
                return method as string;
            }
            set
            {
                this.UserData["password"] = value;
            }
        }

        /// <summary>URL for our developer's feedback URL</summary>
        public string UserFeedbackUrl
        {
            get
            {
                return this.GetUserValue<string>(UserFeedbackUrlKey, null);
            }
        }

        #endregion
    }
}
