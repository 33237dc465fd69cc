namespace Raltero.Api
{
    /// <summary>
    /// This class is used to indicate that a new user has just registered with raltero.
    /// </summary>
    public class RegisterUserAnalytic : LoginUserAnalytic
    {
        /// <summary>
        /// Constructs a RegisterUserAnalytic AnalyticEvent.
        /// </summary>
        /// <param name="username">The username of the registered user</param>
        /// <param name="email">The email of the registered user</param>
        /// <param name="loginType">The login type of the registered user.</param>
        public RegisterUserAnalytic(string username, string email, LoginProviderType loginType) : 
            base(LoginEventTypes.Register, username, email, loginType) { }
    }
}
