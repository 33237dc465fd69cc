/*
 * Event arguments that carry the game descriptor given at construction as the read-only ActiveGame
 * property.
 */
using System;

namespace Raltero.Api
{
    public class ActiveGameEventArgs : EventArgs
    {
        public ActiveGameEventArgs(IGameDescriptor gameDescriptor)
        {
            ActiveGame = gameDescriptor;
        }

        public IGameDescriptor ActiveGame { get; private set; }
    }
}
