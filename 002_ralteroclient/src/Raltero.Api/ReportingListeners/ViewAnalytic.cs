using System.Collections.Generic;
using Raltero.Utils;
using Raltero.Utils.Audit;

namespace Raltero.Api
{
    /// <summary>
    /// This class builds an Application/View event with a payload indicating which view was visited.
    /// It is sortable via <see cref="AnalyticEvent.IsEventType(AnalyticEventType)"/> with <see cref="ApplicationEventTypes.View"/> as the target class.
    /// It is sortable via <see cref="AnalyticEvent.IsEventVerb(AnalyticEventVerb)"/> with <see cref="AnalyticEventVerb.View"/> or <see cref="AnalyticEventVerb.Click"/> as the target verb.
    /// You can further filter by unique views via <see cref="View"/> given a <see cref="ViewEventId"/> type.
    /// </summary>
    public class ViewAnalytic : AnalyticEvent
    {
        public ViewAnalytic(ViewEventId view, AnalyticEventVerb verb)
            : this(view, verb, null) {
            }

        public ViewAnalytic(ViewEventId view, AnalyticEventVerb verb, Dictionary<string, object> eventData)
            : base(AnalyticEventClass.Application, ApplicationEventTypes.View, verb, eventData)
        {
            Validation.CheckNotNull(view, "view");
            View = view;
        }

        /// <summary>
        /// Gets the view being tracked.
        /// </summary>
        public ViewEventId View
        {
            get { return GetData<ViewEventId>("view", null); }
            private set { this["view"] = (ViewEventId)value; }
        }
    }

    /// <summary>
    /// This class provides values for commonly used application view identifiers.
    /// </summary>
    public class ViewEventId : NamedAuditItem
    {
        public ViewEventId(string eventType) : base(eventType) { }

        public static readonly ViewEventId Dashboard = new ViewEventId("Dashboard");
        public static readonly ViewEventId PlayView = new ViewEventId("PlayView");
        public static readonly ViewEventId TokenBundles = new ViewEventId("TokenBundles");
        public static readonly ViewEventId Promotions = new ViewEventId("Promotions");
        public static readonly ViewEventId Announcement = new ViewEventId("Announcement");
        public static readonly ViewEventId Options = new ViewEventId("Options");
        public static readonly ViewEventId Terms = new ViewEventId("Terms");
        public static readonly ViewEventId Privacy = new ViewEventId("Privacy");
        public static readonly ViewEventId AppRating = new ViewEventId("AppRating");
        public static readonly ViewEventId Profile = new ViewEventId("Profile");
        public static readonly ViewEventId Newsfeed = new ViewEventId("Newsfeed");
        public static readonly ViewEventId MarketingPanel = new ViewEventId("MarketingPanel");
        public static readonly ViewEventId MarketingPanelLink = new ViewEventId("MarketingPanelLink");
        public static readonly ViewEventId Help = new ViewEventId("Help");
        public static readonly ViewEventId BuyTokens = new ViewEventId("BuyTokens");
        public static readonly ViewEventId PayTable = new ViewEventId("PayTable");
        public static readonly ViewEventId GuestLogin = new ViewEventId("GuestLogin");
        public static readonly ViewEventId Login = new ViewEventId("Login");
        public static readonly ViewEventId FacebookLogin = new ViewEventId("FacebookLogin");
        public static readonly ViewEventId RalteroLogin = new ViewEventId("RalteroLogin");
        public static readonly ViewEventId YahooLogin = new ViewEventId("YahooLogin");
        public static readonly ViewEventId TwitterLogin = new ViewEventId("TwitterLogin");
        public static readonly ViewEventId GoogleLogin = new ViewEventId("GoogleLogin");
        public static readonly ViewEventId RalteroRegister = new ViewEventId("RalteroRegister");
        public static readonly ViewEventId SocialLink = new ViewEventId("SocialLink");
        public static readonly ViewEventId ContextLink = new ViewEventId("ContextLink");
        public static readonly ViewEventId ForgotPassword = new ViewEventId("ForgotPassword");
    }
}
