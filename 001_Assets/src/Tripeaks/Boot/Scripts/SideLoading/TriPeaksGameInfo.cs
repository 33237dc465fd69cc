/*
 * Ties a game record to its dependency helper and an optional download set; the constructor
 * requires both arguments and resets the game's state to Idle.
 */
using Raltero.Api;
using Raltero.SideLoading;
using Raltero.Utils.Net;
using Raltero.Utils;

namespace Raltero.SideLoading
{
	public class TriPeaksGameInfo
	{
        public TriPeaksGameInfo(RalteroGame ralteroGame, IDependencyHelper dependencyHelper)
		{
			Validation.CheckNotNull(ralteroGame, "ralteroGame");
			Validation.CheckNotNull(dependencyHelper, "dependencyHelper");

			this.RalteroGame = ralteroGame;
			this.DependencyHelper = dependencyHelper;

			this.RalteroGame.State = GameState.Idle;
		}

		public RalteroGame RalteroGame
		{
			get;
			private set;
		}

		
		public string GameId
		{
			get
			{
				return this.RalteroGame.GameId;
			}
		}

		public float PercentComplete
		{
			get
			{
				// With no download set assigned, progress reads as finished (1).
				return (this.DownloadSet == null ? 1f : this.DownloadSet.PercentComplete);
			}
		}

		protected internal TriPeaksDownloadSet DownloadSet
		{
			get;
			set;
		}

		protected internal IDependencyHelper DependencyHelper
		{
			get;
			set;
		}

	}
}
