namespace Raltero.SideLoading
{
    using System;
    using Raltero.Api;
    using Raltero.Utils;
    using Raltero.Utils.Events;

    /// <summary>
    /// Provides the ability to hook into events happening during the dependency process.
    /// 
    /// This allows for support for error reporting, logging
    /// 
    /// This interface is more tied to the GameDownload Progress Interface
    /// </summary>
    public interface IDependencyHelper
    {
        /// <summary>
        /// Fires the event when the GameDownloadPause state is updated.  
        /// 
        /// This event is only fired when it changes.
        /// </summary>
        event EventHandler<ValueChangedEventArgs<bool>> GameDownloadPauseStateUpdated;

        /// <summary>
        /// Gets the default local manifest path.
        /// </summary>
        string GetDefaultManifestPath();

        /// <summary>
        /// Fires when the dependency is added to the cache
        /// </summary>
        void OnAddToCache(string filePath);

        /// <summary>
        /// Fires when the remote manifest loads successfully for verification
        /// </summary>
        void OnManifestUpdated(IRalteroManifest<IGameDescriptor> ralteroManifest);

        /// <summary>
        /// General error state notification.
        /// </summary>
        void OnError(string message, Exception ex);

        /// <summary>
        /// General logging support.
        /// </summary>
        void OnMessage(string message);

        /// <summary>
        /// General logging support.
        /// </summary>
        /// <param name="formatString">Same as String.Format format string</param>
        /// <param name="args">Format string arguments</param>
        void OnMessage(string formatString, params object[] args);

        /// <summary>
        /// Called when a game's state changes.
        /// </summary>
        void OnStateChange(IGameDescriptor gameDescriptor, GameState gameState);

        /// <summary>
        /// Called when a game update has finished.  This is an incremental update while downloading the game.
        /// </summary>
        void OnDownloadUpdate(IGameDescriptor gameDescriptor, float percentComplete);

        /// <summary>
        /// Handles Download stats for the game download.
        /// </summary>
        void OnDownloadStats(IDownloadStats downloadStats);
        
    }
}
