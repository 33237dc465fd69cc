/*
 * Implements IDependencyHelper with no behaviour: every callback ignores its arguments, the
 * manifest path query answers null, and the pause-state event keeps no subscribers. A caller can
 * therefore hold a helper without null checks when it has no use for sideloading notifications.
 */
namespace Raltero.SideLoading
{
    using System;
    using Raltero.Api;
    using Raltero.Utils.Events;

    /// <summary>
    /// Useful default for the IDependencyHelper for new projects, or ones where sideloading isn't a major concern.
    /// </summary>
    public class NullDependencyHelper : IDependencyHelper
    {
        public NullDependencyHelper()
        {
        }

        public event EventHandler<ValueChangedEventArgs<bool>> GameDownloadPauseStateUpdated
        {
            // Subscriptions are discarded, so GameDownloadPauseStateUpdated is never raised by
            // this type, and removing a handler that was never stored does nothing.
            add { }
            remove { }
        }

        public string GetDefaultManifestPath()
        {
            return null;
        }

        public void OnAddToCache(string filePath)
        {
        }

        public void OnManifestUpdated(IRalteroManifest<IGameDescriptor> ralteroManifest)
        {
        }

        public void OnError(string message, Exception ex)
        {
        }

        public void OnMessage(string message)
        {
        }

        public void OnMessage(string formatString, params object[] args)
        {
        }

        public void OnStateChange(IGameDescriptor gameDescriptor, GameState gameState)
        {
        }

        public void OnDownloadUpdate(IGameDescriptor gameDescriptor, float percentComplete)
        {
        }

        public void OnDownloadStats(IDownloadStats downloadStats)
        {
        }
    }
}
