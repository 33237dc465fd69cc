using System;
using Raltero.Utils.Audit;

namespace Raltero.Api
{
    /// <summary>
    /// Analytic for tracking login events
    /// </summary>
    public class LoginWithUpgradeAnalytic : LoginUserAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginWithUpgradeAnalytic"/> class.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="email">The email.</param>
        /// <param name="guestUserName">The username for the guest account before the upgrade.</param>
        /// <param name="loginType">Type of the login.</param>
        public LoginWithUpgradeAnalytic(string username, string email, string guestUserName, LoginProviderType loginType)
            : base(LoginEventTypes.Login, username, email, loginType)
        {
            IsUpgrade = true;
            GuestUserName = guestUserName;
        }
    }
}
