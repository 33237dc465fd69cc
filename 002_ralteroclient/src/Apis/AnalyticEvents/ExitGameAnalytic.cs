/*
 * Records leaving a game as a Play game event with verb End.
 */
using Raltero.Utils; using Raltero.Api;

namespace Raltero.Api
{
    public class ExitGameAnalytic : GameAnalytic
    {
        public ExitGameAnalytic(string gameId) : base(gameId, GameEventTypes.Play, AnalyticEventVerb.End)
        {
        }
    }
}
