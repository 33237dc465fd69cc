/*
 * Flattens a manifest of game titles into one game per title, picking each title's version through
 * a caller-supplied selector. Games are kept both in a dictionary keyed by GameId, ignoring case,
 * for lookup, and in a list that preserves title order for enumeration. Only the constructor fills
 * either of them.
 */
namespace Raltero.SideLoading
{
    using System;
    using System.Collections.Generic;
    using Raltero.Api;
    using Raltero.Utils;

    public class RalteroGamesManifest : IRalteroManifest<IGameDescriptor>
    {
        public RalteroGamesManifest(IRalteroManifest<IGameTitle> appManifest, Func<IGameTitle, string> gameVersionSelector)
        {
            Validation.CheckNotNull(appManifest, "appManifest");

            foreach (var title in appManifest.Games)
            {
                string preferredVersion = gameVersionSelector(title);
                // When the selector returns an id with no matching version, the version with id
                // "default" is used. If that is missing too, or the chosen version is not a
                // RalteroGame, AddGame receives null.
                if (title[preferredVersion] == null)
                {
                    // fallback to the default flavor if the selector can't decide.
                    preferredVersion = "default";
                }

                AddGame(title[preferredVersion] as RalteroGame);
            }
        }

        private Dictionary<string, IGameDescriptor> InternalGames
        {
            get
            {
                if (games == null)
                {
                    games = new Dictionary<string, IGameDescriptor>(StringComparer.InvariantCultureIgnoreCase);
                }

                return games;
            }
        }

        private IList<IGameDescriptor> InternalOrderedGames
        {
            get
            {
                if (orderedGames == null)
                {
                    orderedGames = new List<IGameDescriptor>();
                }

                return orderedGames;
            }
        }

        public IEnumerable<IGameDescriptor> Games
        {
            get
            {
                // Returns a copy, so callers cannot alter the stored order through the returned
                // list.
                return new List<IGameDescriptor>(InternalOrderedGames);
            }
        }

        public IGameDescriptor this[string gameId]
        {
            get
            {
                IGameDescriptor game;
                InternalGames.TryGetValue(gameId, out game);
                return game;
            }
        }

        private void AddGame(RalteroGame ralteroGame)
        {
            Validation.CheckNotNull(ralteroGame, "ralteroGame");

            // A second title yielding the same GameId, compared case-insensitively, makes
            // Dictionary.Add throw.
            InternalGames.Add(ralteroGame.GameId, ralteroGame);
            InternalOrderedGames.Add(ralteroGame);
        }

        private Dictionary<string, IGameDescriptor> games;
        private IList<IGameDescriptor> orderedGames;

    }
}
