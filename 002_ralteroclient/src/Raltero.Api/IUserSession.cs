using System;
using System.Collections.Generic;

namespace Raltero.Api
{
    public interface IUserSession
    {
        /// <summary>
        /// User information, as well as gdpr visibility information.
        /// </summary>
        Dictionary<string, object> User { get; }

        /// <summary>
        /// Audience cohorts the user belongs to.
        /// </summary>
        Dictionary<string, object> Cohorts { get; }

        /// <summary>
        /// Session information.
        /// </summary>
        Dictionary<string, object> Session { get; }

        /// <summary>
        /// String specifying current user context.
        /// </summary>
        string UserContext { get; }

        /// <summary>
        /// Proxy context, used to determine payment type.
        /// </summary>
        ProxyContextType UserProxyContext { get; }

        /// <summary>
        /// The players unique session ID
        /// </summary>
        string SessionId { get; }

        string Username { get; }

        DateTime? LastLogin { get; }

        string Firstname { get; }

        string Lastname { get; }

        string PhotoUrl { get; }

        string ThumbnailUrl { get; }

        string Email { get; }

        long OfflinePlayTimeout { get; }

        string TokenSaleUrl { get; }

        /// <summary>
        /// User is eligible for the spinner minigame.
        /// </summary>
        bool SpinnerEligible { get; }

        /// <summary>
        /// Rank index of the next available spinner prize.
        /// </summary>
        int SpinnerNext { get; }

        /// <summary>
        /// An array of spinner prize amounts.
        /// </summary>
        long[] SpinnerData { get; }

        /// <summary>
        /// Token balance of the user.
        /// </summary>
        long TokenBalance { get; }

        /// <summary>
        /// Token balance multiplier.
        /// </summary>
        long OoodlesBalance { get; }

        LoginProviderType LoginProvider { get; set; }

        DateTime LastRequestTime { get; set; }

        string LoginMethod { get; set; }
		
        string Password { get; set; }

        IExternalUserData ExternalUserData { get; set; }

        string UserFeedbackUrl { get; }

        bool ShowAds { get; }
    }
}
