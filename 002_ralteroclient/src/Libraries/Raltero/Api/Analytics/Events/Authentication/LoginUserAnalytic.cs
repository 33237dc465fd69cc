using System;
using Raltero.Utils.Audit;

namespace Raltero.Api
{
    /// <summary>
    /// Analytic for tracking login events
    /// </summary>
    public class LoginUserAnalytic : AnalyticEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginUserAnalytic"/> class.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="username">The username.</param>
        /// <param name="email">The email.</param>
        /// <param name="loginType">Type of the login.</param>
        protected LoginUserAnalytic(AnalyticEventType eventType, string username, string email, LoginProviderType loginType)
            : base(AnalyticEventClass.Login, eventType, AnalyticEventVerb.Complete)
        {
			Raltero.Utils.Validation.CheckString(username, "username");
            Username = username;
            Email = email;
            LoginType = loginType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginUserAnalytic"/> class.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="email">The email.</param>
        /// <param name="loginType">Type of the login.</param>
        public LoginUserAnalytic(string username, string email, LoginProviderType loginType)
            : this(LoginEventTypes.Login, username, email, loginType)
        {

        }

        /// <summary>
        /// Gets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        public string Username { get { return GetData("username", (string)null); } private set { this["username"] = value; } }

        /// <summary>
        /// Gets the email.
        /// </summary>
        public string Email { get { return GetData("email", (string)null); } private set { this["email"] = value; } }

        /// <summary>
        /// Gets a value indicating whether this login is for a guest account.
        /// </summary>
        public bool IsGuest
        {
            get
            {
                return LoginType == LoginProviderType.Guest;
            }
        }

        /// <summary>
        /// Gets a boolean value indicating if this login was an upgrade
        /// </summary>
        public bool IsUpgrade { get { return GetData("isUpgrade", false); } protected set { this["isUpgrade"] = value; } }

        /// <summary>
        /// Gets the user name for the guest account before the upgrade took place in the case that the login was an upgrade
        /// </summary>
        public string GuestUserName { get { return GetData("guestUserName", (string)null); } protected set { this["guestUserName"] = value; } }

        /// <summary>
        /// Gets the type of the login.
        /// </summary>
        public LoginProviderType LoginType { get { return (LoginProviderType)GetData("loginType", (object)LoginProviderType.Raltero); } private set { this["loginType"] = value; } }
    }
}
