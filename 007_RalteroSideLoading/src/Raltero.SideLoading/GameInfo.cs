namespace Raltero.SideLoading
{
    using Raltero.Api;
    using Raltero.Utils;
    
    /// <summary>
    /// Describes pairing of Raltero Model objects and the Loader associated with the respective game.
    /// Game titles should be turned into categories of game info at runtime to flesh out web and disk interaction.
    /// </summary>
    public class GameInfo
    {
        /// <summary>
        /// Initialize game info description 
        /// </summary>
        /// <param name="ralteroGame">Desribes a single game</param>
        /// <param name="dependencyHelper">Object used to resolve dependencies in game</param>
        public GameInfo(RalteroGame ralteroGame, IDependencyHelper dependencyHelper)
        {
            Validation.CheckNotNull(ralteroGame, "ralteroGame");
            Validation.CheckNotNull(dependencyHelper, "dependencyHelper");

            this.RalteroGame = ralteroGame;
            this.DependencyHelper = dependencyHelper;

            this.RalteroGame.State = GameState.NotInstalled;
        }

        /// <summary>
        /// Gets gameDescription
        /// </summary>
        public RalteroGame RalteroGame { get; private set; }

        /// <summary>
        /// Gets game id
        /// </summary>
        public string GameId
        {
            get
            {
                return this.RalteroGame.GameId;
            }
        }

        /// <summary>
        /// Gets percentage of progression finalizing this game
        /// </summary>
        public float PercentComplete
        {
            get
            {
                if (this.DownloadSet == null)
                {
                    return 1f;
                }

                return this.DownloadSet.PercentComplete;
            }
        }

        /// <summary>
        /// Gets the download set created for this game (not neccessarily created yet)
        /// </summary>
        protected internal DownloadSet DownloadSet { get; set; }

        /// <summary>
        /// Gets dependency helper to register with download tracker at runtime
        /// </summary>
        protected internal IDependencyHelper DependencyHelper { get; set; }
    }
}
