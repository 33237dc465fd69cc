using Raltero.Utils.Audit;

namespace Raltero.Api
{
    /// <summary>
    /// Analytic for tracking when a minigame start situation has been activated
    /// </summary>
    public class MiniGameAnalytic : GameAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MiniGameAnalytic"/> class.
        /// </summary>
        /// <param name="gameId">The game name</param>
        /// <param name="miniGameId">The minigame id</param>
        public MiniGameAnalytic(string gameId, string miniGameId)
            : base(gameId, GameEventTypes.MiniGame, AnalyticEventVerb.Start)
        {
			Raltero.Utils.Validation.CheckString(miniGameId, "miniGameId");
            MiniGameId = miniGameId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MiniGameAnalytic"/> class.
        /// </summary>
        /// <param name="gameId">The game name</param>
        /// <param name="miniGameId">The minigame id</param>
        /// <param name="outcomeMultiplier">The outcome multiple that resulted from the minigame</param>
        public MiniGameAnalytic(string gameId, string miniGameId, float outcomeMultiplier)
            : base(gameId, GameEventTypes.MiniGame, AnalyticEventVerb.Complete)
        {
			Raltero.Utils.Validation.CheckString(miniGameId, "miniGameId");
            MiniGameId = miniGameId;
            OutcomeMultiplier = outcomeMultiplier;
        }
        
        /// <summary>
        /// Gets the minigame id.
        /// </summary>
        public string MiniGameId { get { return GetData("miniGameId", (string)null); } private set { this["miniGameId"] = value; } }

        /// <summary>
        /// Gets the multiplier outcome.
        /// </summary>
        public float OutcomeMultiplier { get { return GetData("outcomeMultiplier", 0.0f); } private set { this["outcomeMultiplier"] = value; } }
    }
}
