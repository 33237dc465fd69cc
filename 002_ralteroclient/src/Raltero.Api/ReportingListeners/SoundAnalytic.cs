using Raltero.Utils;

namespace Raltero.Api
{
    /// <summary>
    /// This class builds an Application/sound event with a payload indicating if
    /// the user has turned the sound on or off via the options dialog.
    /// It is sortable via <see cref="AnalyticEvent.IsEventType(AnalyticEventType)"/> with <see cref="ApplicationEventTypes.Sound"/>.
    /// </summary>
    public class SoundAnalytic : AnalyticEvent
    {
        /// <summary>
        /// Initiate a SoundAnalytic event
        /// </summary>
        /// <param name="isEnabled">Is sound on or off</param>
        protected SoundAnalytic(bool isEnabled)
            : base(AnalyticEventClass.Application, ApplicationEventTypes.Sound, isEnabled ? AnalyticEventVerb.On : AnalyticEventVerb.Off)
        {
            var gameService = RalteroApplication.Instance.GameService;

            string origin = "Dashboard/UserProfile";
            if (gameService != null && gameService.ActiveGame != null)
            {
                origin = gameService.ActiveGame.GameId;
            }

            Origin = origin;
        }

        /// <summary>
        /// Initiate a Sound On analytic
        /// </summary>
        /// <returns></returns>
        public static SoundAnalytic SoundOn()
        {
            return new SoundAnalytic(true);
        }

        /// <summary>
        /// Initiate a Sound Of analytic
        /// </summary>
        /// <returns></returns>
        public static SoundAnalytic SoundOff()
        {
            return new SoundAnalytic(false);
        }

        /// <summary>
        /// get the origin of the event
        /// </summary>
        public string Origin
        {
            get { return GetData<string>("origin", "Dashboard/UserProfile"); }
            private set { this["origin"] = (string)value; }
        }
    }
}
