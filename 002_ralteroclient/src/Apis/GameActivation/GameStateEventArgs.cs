/*
 * Event arguments that pair a game descriptor with its activation state, both fixed at
 * construction.
 */
using Raltero.Utils;
using System;

namespace Raltero.Api
{
    public class GameStateEventArgs : EventArgs
    {
        public GameStateEventArgs(IGameDescriptor gameDescriptor, GameActivationState gameState)
        {
            // The descriptor goes through CheckNotNull, unlike ActiveGameEventArgs, which stores
            // its descriptor without a check.
            gameDescriptor.CheckNotNull("gameDescriptor");
            GameDescriptor = gameDescriptor;
            GameState = gameState;
        }

        public IGameDescriptor GameDescriptor { get; private set; }
        public GameActivationState GameState { get; private set; }
    }
}
