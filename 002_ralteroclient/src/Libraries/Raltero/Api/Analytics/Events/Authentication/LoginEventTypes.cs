namespace Raltero.Api
{
    /// <summary>
    /// Standard Authentication event types for use with the analytic service
    /// </summary>
    public static class LoginEventTypes
    {
        /// <summary>
        /// Login analytic type
        /// </summary>
        public static readonly AnalyticEventType Login = new AnalyticEventType("Login");

        /// <summary>
        /// Logout analytic type
        /// </summary>
        public static readonly AnalyticEventType Logout = new AnalyticEventType("Logout");

        /// <summary>
        /// Register analytic type
        /// </summary>
        public static readonly AnalyticEventType Register = new AnalyticEventType("Register");
        
        /// <summary>
        /// Social Link analytic type
        /// </summary>
        public static readonly AnalyticEventType SocialLink = new AnalyticEventType("SocialLink");

        /// <summary>
        /// Context Link analytic type
        /// </summary>
        public static readonly AnalyticEventType ContextLink = new AnalyticEventType("ContextLink");

        /// <summary>
        /// Reset Password analytic type
        /// </summary>
        public static readonly AnalyticEventType ResetPassword = new AnalyticEventType("ResetPassword");
    }
}
