namespace Raltero.Api
{
    /// <summary>
    /// Analytic for play time
    /// </summary>
    public class PlayTimeGameAnalytic : GameAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlayTimeGameAnalytic"/> class.
        /// </summary>
        public PlayTimeGameAnalytic(string gameId, float timeInMinutes)
            : base(gameId, GameEventTypes.PlayTime, AnalyticEventVerb.Start)
        {
            TimeInMinutes = timeInMinutes;
        }

        /// <summary>
        /// Gets the time in minutes.
        /// </summary>
        public float TimeInMinutes { get { return GetData("timeInMinutes", 0.0f); } private set { this["timeInMinutes"] = value; } }
    }
}
