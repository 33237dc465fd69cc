namespace Raltero.Api
{
    /// <summary>
    /// Analytic for tracking when play has started
    /// </summary>
    public class PlayGameAnalytic : GameAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlayGameAnalytic"/> class.
        /// </summary>
        /// <param name="gameId">The game id</param>
        public PlayGameAnalytic(string gameId)
            : base(gameId, GameEventTypes.Play, AnalyticEventVerb.Start)
        {
        }
    }
}
