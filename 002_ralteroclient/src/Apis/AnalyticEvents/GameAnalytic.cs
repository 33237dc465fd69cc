/*
 * Base for game analytics. It fixes the class to Game and stores the game id under the "gameId"
 * key after CheckString.
 */
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Api
{
    public class GameAnalytic : AnalyticEvent
    {
        public GameAnalytic(string gameId, AnalyticEventType eventType, AnalyticEventVerb eventVerb)
            : base(AnalyticEventClass.Game, eventType, eventVerb)
        {
            // The base constructor has already run when this check is reached.
            gameId.CheckString("gameId");
            GameId = gameId;
        }

        public string GameId
        {
            get { return this.GetData<string>("gameId", null); }
            private set { this["gameId"] = value; }
        }
    }
}
