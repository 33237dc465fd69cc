/*
 * Launches games listed in the manifest received from the sideloading service and tracks the
 * active game through its activation states. LaunchGame either starts a download and throws, or
 * loads the game's scene directly or inside a wrapper scene. The scene callbacks then move the
 * state to Starting, and SetActiveGameState lets the caller advance to Activating and Closing.
 * Each applied state change may update the application state, publishes play or exit analytics,
 * and raises GameStateChanged; ActiveGameChanged fires when the game itself changes. Quality
 * settings from a game's extension are applied at launch and restored by ClearActiveGame.
 */
using System;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Core.Extensions;
using Raltero.Utils;
using Raltero.Utils.Events;
using Raltero.Utils.Services;
using UnityEngine;

namespace Raltero.Core.Services
{
    public class GameService: IGameService, IServiceExtender
    {
        private const string DefaultGameWrapperScene = "GameWrapper";
        /// <summary>
        /// Evaluates to 1.5 and is passed as the delay to LoadSceneAdditive when the game scene is
        /// added on top of the wrapper.
        /// </summary>
        private const float DefaultAdditiveDelay = 1500.0f/1000.0f;
        private EventHandler<GameStateEventArgs> gameStateChangedListeners;
        private EventHandler<ActiveGameEventArgs> activeGameChangedListeners;
        private IGameDescriptor activeGame;
        private GameActivationState activeGameState;
        private IRalteroManifest<IGameDescriptor> ralteroManifest;
        private string gameWrapperScene = DefaultGameWrapperScene;
        private float additiveDelay = DefaultAdditiveDelay;

        private string GameWrapperScene
        {
            get{ return this.gameWrapperScene; }
        }

        private float AdditiveDelay
        {
            get{ return this.additiveDelay; }
        }
        
        public void LaunchGame(IGameDescriptor gameDescriptor, bool isAdditive)
        {
            // A null descriptor, or one disabled for this device, throws GameMaintenanceException,
            // carrying the descriptor's disabled message when it provides one.
            if (gameDescriptor == null || !gameDescriptor.IsRalteroEnabled(RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo))
            {
                var message = gameDescriptor == null ? null : gameDescriptor.RalteroDisabledMessage(RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo);
                if (message != null)
                {
                    throw new GameMaintenanceException(message);
                }
                throw new GameMaintenanceException();
            }
            // Only the Cached state loads the game. Latest and Unavailable start a download and
            // then throw DownloadingAssetsException, and any other state throws the same exception
            // without starting anything, so callers see that exception whenever the game cannot
            // start now.
            if (gameDescriptor.State == GameState.Latest)
            {
                StartDownload(gameDescriptor);
                throw new DownloadingAssetsException();
            }
            else if (gameDescriptor.State == GameState.Cached)
            {
                StartGame(gameDescriptor, isAdditive);
            }
            else if (gameDescriptor.State == GameState.Unavailable)
            {
                StartDownload(gameDescriptor);
                throw new DownloadingAssetsException();
            }
            else 
            {
                throw new DownloadingAssetsException();
            }
        }

        public void LaunchGame(string gameId, bool isAdditive)
        {
            // The manifest is set only by OnManifestUpdated, so until the sideloading service
            // first reports one, this overload throws GameMaintenanceException.
            if (this.ralteroManifest == null)
            {
                throw new GameMaintenanceException();
            }

            this.LaunchGame(this.ralteroManifest[gameId], isAdditive);
        }

        public event EventHandler<GameStateEventArgs> GameStateChanged
        {
            add{ this.gameStateChangedListeners += value; }
            remove{ this.gameStateChangedListeners -= value; }
        }

        public event EventHandler<ActiveGameEventArgs> ActiveGameChanged
        {
            add{ this.activeGameChangedListeners += value; }
            remove{ this.activeGameChangedListeners -= value; }
        }

        /// <summary>
        /// Returns null while no manifest has arrived; in that case Games returns an empty list.
        /// </summary>
        public IGameDescriptor this[string gameId] { get { return this.ralteroManifest == null ? null : this.ralteroManifest[gameId]; } }

        public IEnumerable<IGameDescriptor> Games
        {
            get { return this.ralteroManifest == null ? new List<IGameDescriptor>() : this.ralteroManifest.Games; }
        }

        public string ActiveMetricPath
        {
            get { return ActiveGame == null ? null : ActiveGame.GameMetricPath; }
        }

        public IGameDescriptor ActiveGame
        {
            get { return this.activeGame; }
            // Assigning the same game does nothing. When a game is replaced, the state is set to
            // NotLoaded before the field changes, so the exit analytic in SendGameStateChanged
            // still reads the old game's id. The new game then enters Loading, and
            // ActiveGameChanged fires last.
            private set 
            {
                if (this.activeGame == value)
                {
                    return;
                }

                if (this.activeGame != null)
                {
                    this.ActiveGameState = GameActivationState.NotLoaded;
                }

                this.activeGame = value;

                if (this.activeGame != null)
                {
                    this.ActiveGameState = GameActivationState.Loading;
                }

                this.SendActiveGameChanged(this.activeGame);
            }
        }
        
        public void SetActiveGameState(GameActivationState gameState)
        {
            // Only Activating and Closing may be requested from outside; the other states are
            // driven internally.
            if (gameState != GameActivationState.Activating && gameState != GameActivationState.Closing)
            {
                throw new ArgumentException("Illegal value specified", "gameState");
            }

            // Activating is accepted from Starting, or from Loading by first passing through
            // Starting so that listeners see both steps; any other current state throws.
            if (gameState == GameActivationState.Activating && this.ActiveGameState != GameActivationState.Starting)
            {
                if (this.ActiveGameState != GameActivationState.Loading)
                {
                    throw new InvalidOperationException("Invalid state change");
                }
                
                this.ActiveGameState = GameActivationState.Starting;
            }

            // Closing is accepted only while Activating.
            if (gameState == GameActivationState.Closing && this.ActiveGameState != GameActivationState.Activating)
            {
                throw new InvalidOperationException("Invalid state change");
            }
            
            this.ActiveGameState = gameState;
        }

        /// <summary>
        /// Subscribes to the sideloading service through the dependency callback, which hooks
        /// ManifestUpdated when the service is added and unhooks it when it is removed. If no such
        /// service is registered, a default one is created and registered.
        /// </summary>
        public void OnStart(IServiceDiscovery serviceProvider)
        {
            RalteroApplication.Instance.AddDependency<ISideloadingService>(this.TrackSideloadingService);

            if (!RalteroApplication.Instance.HasService(typeof(ISideloadingService)))
            {
                RalteroApplication.Instance.AddService<ISideloadingService>(new SideloadingService(null));
            }
        }

        public void OnStop(IServiceDiscovery serviceProvider)
        {
            RalteroApplication.Instance.RemoveDependency<ISideloadingService>(this.TrackSideloadingService);
        }

        /// <summary>
        /// Clearing goes through the ActiveGame setter, so the state and change events fire. The
        /// quality settings saved by StartGame are then handed back to SetQualityState once and
        /// forgotten.
        /// </summary>
        public void ClearActiveGame(bool clearQualitySettings = true)
        {
            this.ActiveGame = null;

            if (clearQualitySettings && SaveState != null)
            {
                var qualitySettingsService = RalteroApplication.Instance.GetService<IQualitySettingsService>();
                if (qualitySettingsService != null)
                {
                    qualitySettingsService.SetQualityState(SaveState);
                    SaveState = null;
                }
            }
        }

        public GameActivationState ActiveGameState
        {
            get { return this.activeGameState; }
            set
            {
                // Setting the current state again is ignored, and so is moving to a lower enum
                // value. Loading is the exception: it is always applied and always announced
                // again.
                if (this.activeGameState == value && value != GameActivationState.Loading)
                {
                    return;
                }
                if (this.activeGameState > value && value != GameActivationState.Loading)
                {
                    return;
                }

                this.activeGameState = value;
                this.SendGameStateChanged(this.ActiveGame, this.activeGameState);
            }
        }

        private QualitySettingsState SaveState { get; set; }

        private void SendActiveGameChanged(IGameDescriptor activeGame)
        {
            if (this.activeGameChangedListeners != null)
            {
                this.activeGameChangedListeners.FireEvent(this, new ActiveGameEventArgs(activeGame));
            }
        }

        private void SendGameStateChanged(IGameDescriptor gameDescriptor, GameActivationState gameState)
        {
            // Loading marks the application as loading and Closing returns it to ready; other
            // states leave the application state alone.
            switch (gameState)
            {
                case GameActivationState.Loading:
                    RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Loading;
                break;
                case GameActivationState.Closing:
                    RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Ready;
                break;
            }

            //fire appropriate events
            var analyticsService = RalteroApplication.Instance.AnalyticsService;
            if (analyticsService != null)
            {
                // Loading publishes a play event and NotLoaded an exit event, both using the
                // active game's id.
                switch (gameState)
                {
                    case GameActivationState.Loading:
                    {
                        analyticsService.Publish(new PlayGameAnalytic(this.activeGame.GameId));
                    }
                        break;
                    case GameActivationState.NotLoaded:
                    {
                        analyticsService.Publish(new ExitGameAnalytic(this.activeGame.GameId));
                    }
                        break;
                }

            }

            if (this.gameStateChangedListeners != null)
            {
                this.gameStateChangedListeners.FireEvent(this, new GameStateEventArgs(gameDescriptor, gameState));
            }
        }

        /// <summary>
        /// Called with isAdded true or false as the service is registered or removed, so manifest
        /// updates stop arriving once the service goes away.
        /// </summary>
        private void TrackSideloadingService(ISideloadingService sideloadingService, bool isAdded)
        {
            if (isAdded)
            {
                sideloadingService.ManifestUpdated += this.OnManifestUpdated;
            }
            else
            {
                sideloadingService.ManifestUpdated -= this.OnManifestUpdated;
            }
        }

        private void OnManifestUpdated(object sender, ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>> eventArgs)
        {
            this.ralteroManifest = eventArgs.Value;
        }

        /// <summary>
        /// A download starts only when the sideloading service reports that the game needs an
        /// update.
        /// </summary>
        private void StartDownload(IGameDescriptor gameDescriptor)
        {
            var sideloadingService = RalteroApplication.Instance.GetRequiredService<ISideloadingService>();

            if (sideloadingService.RequiresUpdate(gameDescriptor, true))
            {
                sideloadingService.Start(gameDescriptor);
            }
        }

        private void StartGame(IGameDescriptor gameDescriptor, bool isAdditive)
        {
            // A second launch while a game is active is ignored, leaving the first game and its
            // quality settings untouched.
            if (this.ActiveGame != null)
            {
                return;
            }

            this.ActiveGame = gameDescriptor;

            // The return value of SetQualityState is kept in SaveState and handed back to it by
            // ClearActiveGame. A failure reading or applying the extension is logged and the
            // launch continues.
            if (gameDescriptor.HasExtension("QualitySettings"))
            {
                var qualitySettings = RalteroApplication.Instance.GetService<IQualitySettingsService>();
                if (qualitySettings != null)
                {
                    try
                    {
                        var qualitySettingsExtension = gameDescriptor.GetExtension<QualitySettingsExtension>("QualitySettings");
                        var gameQualitySettingsState = qualitySettingsExtension.SelectQualitySettings(RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo);
                        SaveState = qualitySettings.SetQualityState(gameQualitySettingsState);
                    }
                    catch (Exception ex)
                    {
                        RalteroApplication.LogError("GameService: Attempting to access/apply QualitySettings Extension", ex);
                    }
                }
            }

            // If an additive game launch is requested, load the game wrapper first then the game 
            //
            if (isAdditive)
            {
                this.StartGameWithWrapper(gameDescriptor);
            }
            else
            {
                // Subscribing before LoadScene ensures the game scene's activation is not missed;
                // the handler unsubscribes itself, so it runs once.
                RalteroApplication.Instance.SceneManager.SceneActivated += this.HandleSceneActivated;
                RalteroApplication.Instance.SceneManager.LoadScene(gameDescriptor.PrimaryScene);
            }
        }

        private void HandleSceneActivated(object sender, ValueChangedEventArgs<string> e)
        {
            RalteroApplication.Instance.SceneManager.SceneActivated -= this.HandleSceneActivated;
            this.ActiveGameState = GameActivationState.Starting;
        }

        /// <summary>
        /// Additive launch has two stages: load the wrapper scene, then in HandleWrapperActivated
        /// load the game scene additively after AdditiveDelay, and move to Starting when SceneAdded
        /// fires.
        /// </summary>
        private void StartGameWithWrapper(IGameDescriptor gameDescriptor)
        {
            var sceneManager = RalteroApplication.Instance.SceneManager;
            sceneManager.SceneActivated += this.HandleWrapperActivated;
            sceneManager.LoadScene(this.GameWrapperScene);
        }

        private void HandleWrapperActivated(object sender, ValueChangedEventArgs<string> e)
        {
            RalteroApplication.Instance.SceneManager.SceneActivated -= this.HandleWrapperActivated;
            RalteroApplication.Instance.SceneManager.SceneAdded += this.HandleSceneAdded;
            // Reads ActiveGame, which StartGame set before loading the wrapper.
            RalteroApplication.Instance.SceneManager.LoadSceneAdditive(this.ActiveGame.PrimaryScene, this.AdditiveDelay);
        }

        private void HandleSceneAdded(object sender, ValueChangedEventArgs<string> e)
        {
            RalteroApplication.Instance.SceneManager.SceneAdded -= this.HandleSceneAdded;
            this.ActiveGameState = GameActivationState.Starting;
        }

        /// <summary>
        /// With no id it uses the active game; with an id it looks the game up in the manifest. It
        /// returns null when no game is found or no manifest has arrived.
        /// </summary>
        private PropertiesExtension GetPropertiesExtension(string gameID=null)
        {
            var gameDescriptor = this.ActiveGame;
            if (gameID != null)
            {
                gameDescriptor = this.ralteroManifest != null ? this.ralteroManifest[gameID] : null;
            }
            if (gameDescriptor == null)
            {
                return null;
            }
            return gameDescriptor.GetExtension<PropertiesExtension>("Properties");
        }

        /// <summary>
        /// Each of these accessors returns null or the given default when GetPropertiesExtension
        /// returns null, and otherwise delegates to the extension.
        /// </summary>
        public Dictionary<string, string> GetProperties(string game_id = null)
        {
            var propExt = this.GetPropertiesExtension(game_id);
            return propExt == null ? null : propExt.PropertiesDictionary;
        }

        public string GetProperty(string key, string game_id = null)
        {
            var propExt = this.GetPropertiesExtension(game_id);
            return propExt == null ? null : propExt.GetProperty(key);
        }

        public bool GetPropertyAsBoolean(string key, bool default_value, string game_id = null)
        {
            var propExt = this.GetPropertiesExtension(game_id);
            return propExt == null ? default_value : propExt.GetPropertyAsBoolean(key, default_value);
        }

        public Int32 GetPropertyAsInt32(string key, Int32 default_value, string game_id = null)
        {
            var propExt = this.GetPropertiesExtension(game_id);
            return propExt == null ? default_value : propExt.GetPropertyAsInt32(key, default_value);
        }

        public Int64 GetPropertyAsInt64(string key, Int64 default_value, string game_id = null)
        {
            var propExt = this.GetPropertiesExtension(game_id);
            return propExt == null ? default_value : propExt.GetPropertyAsInt64(key, default_value);
        }

        public float GetPropertyAsFloat(string key, float default_value, string game_id = null)
        {
            var propExt = this.GetPropertiesExtension(game_id);
            return propExt == null ? default_value : propExt.GetPropertyAsFloat(key, default_value);
        }

        public double GetPropertyAsDouble(string key, double default_value, string game_id = null)
        {
            var propExt = this.GetPropertiesExtension(game_id);
            return propExt == null ? default_value : propExt.GetPropertyAsDouble(key, default_value);
        }

        public DateTime GetPropertyAsDateTime(string key, DateTime default_value, string game_id = null)
        {
            var propExt = this.GetPropertiesExtension(game_id);
            return propExt == null ? default_value : propExt.GetPropertyAsDateTime(key, default_value);
        }
    }
}
