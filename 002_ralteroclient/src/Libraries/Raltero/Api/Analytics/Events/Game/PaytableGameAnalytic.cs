namespace Raltero.Api
{
    /// <summary>
    /// Analytic for tracking when the paytable has been opened or closed
    /// </summary>
    public class PaytableGameAnalytic : GameAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PaytableGameAnalytic"/> class.
        /// </summary>
        /// <param name="gameId">The game id</param>
        /// <param name="opened">Whether the paytable has been opened or closed</param>
        public PaytableGameAnalytic(string gameId, bool opened)
            : base(gameId, GameEventTypes.Paytable, opened ? AnalyticEventVerb.Open : AnalyticEventVerb.Close)
        {
        }
    }
}
