namespace Raltero.Api
{
    /// <summary>
    /// This class is used to indicate that a new user has just registered with raltero and has upgrade a guest.
    /// </summary>
    public class RegisterWithUpgradeAnalytic : LoginUserAnalytic
    {
        /// <summary>
        /// Constructs a RegisterWithUpgradeAnalytic AnalyticEvent.
        /// </summary>
        /// <param name="username">The username of the registered user</param>
        /// <param name="email">The email of the registered user</param>
        /// <param name="guestUserName">The original guest user name</param>
        /// <param name="loginType">The login type of the registered user.</param>
        public RegisterWithUpgradeAnalytic(string username, string email, string guestUserName, LoginProviderType loginType) : 
            base(LoginEventTypes.Register, username, email, loginType) 
        {
            IsUpgrade = true;
            GuestUserName = guestUserName;
        }

    }
}
