/*
 * Event arguments that carry an ApplicationState value, fixed at construction and exposed
 * read-only.
 */
using System;

namespace Raltero.Api
{
    public class ApplicationStateEventArgs : EventArgs
    {
        public ApplicationStateEventArgs(ApplicationState gameState)
        {
            ApplicationState = gameState;
        }

        public ApplicationState ApplicationState { get; private set; }
    }
}
