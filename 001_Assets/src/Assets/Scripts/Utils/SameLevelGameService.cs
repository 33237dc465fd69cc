/*
 * Runs a game inside the current scene: it switches sets of scene objects on and off and drives
 * the game activation state, without loading a separate level. A game descriptor comes from the
 * manifest that the sideloading service publishes, which OnStart subscribes to. LaunchGame may
 * request a download, then starts the game through a coroutine. That coroutine sets ActiveGame and
 * flips the object lists. Each change to ActiveGameState passes through a forward-only setter,
 * which updates the application state, publishes analytics and raises GameStateChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Raltero.Api;
using Raltero.Utils.Services;
using Raltero.Utils.Events;
using Raltero.Core.Services;
using Raltero.SideLoading;
using Ixviro.V1_0;
using UnityEngine.SceneManagement;

public class SameLevelGameService : IGameService, IServiceExtender
{
    /// <summary>
    /// StartGameInternal switches these transforms' game objects on after it switches the
    /// deactivate list off, so a transform in both lists ends up active.
    /// </summary>
    public Transform[] objectsToActivate;
    public Transform[] objectsToDeactivate;

    /// <summary>
    /// Invoked with null once the objects have been switched, before the state reaches GameActive.
    /// </summary>
    public Dispatcher.Callback onLoginDone;

    private EventHandler<GameStateEventArgs> gameStateChangedListeners;

    public event EventHandler<GameStateEventArgs> GameStateChanged
    {
        add { this.gameStateChangedListeners += value; }
        remove { this.gameStateChangedListeners -= value; }
    }
    private EventHandler<ActiveGameEventArgs> activeGameChangedListeners;

    public event EventHandler<ActiveGameEventArgs> ActiveGameChanged
    {
        add { this.activeGameChangedListeners += value; }
        remove { this.activeGameChangedListeners -= value; }
    }

    /// <summary>
    /// Every non-null descriptor ends with StartGame scheduled on UpdateMgr. The descriptor's State
    /// only decides whether a download is requested first. A null descriptor starts a fallback game
    /// synchronously instead.
    /// </summary>
    public void LaunchGame(IGameDescriptor gameDescriptor, bool isAdditive)
    {
        if (gameDescriptor == null)
        {
            TPL.Error("DESCRIPTOR IS NULL! STARTING GAME WITH DEFAULT DESCRIPTOR.", TPL.Topic.NONE);
            // The fallback game uses the name of the currently active scene, so it runs in
            // whatever scene is open.
            ActiveGame = defaultGameOverride ?? new RalteroGame("raltero_tripeaks", "devgame_metric_path", true, true, "dev_game", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, "dev_game_ver1");
            StartGameInternal();
            return;
        }

        if (gameDescriptor.State == GameState.Unknown)
        {
            StartDownload(gameDescriptor);
        }
        // State is read again after a possible download request, so an Unknown descriptor whose
        // state has not changed falls through to the final else and is started anyway.
        if (gameDescriptor.State == GameState.FilesReady)
        {
            UpdateMgr.Inst.StartSequence(this.StartGame(gameDescriptor, isAdditive));
        }
        else if (gameDescriptor.State == GameState.DependencyNotMet)
        {
            TPL.Warn("one or more assets failed to download. re-trying...", TPL.Topic.STARTUP);
            StartDownload(gameDescriptor);
            UpdateMgr.Inst.StartSequence(this.StartGame(gameDescriptor, isAdditive));
        }
        else
        {
            UpdateMgr.Inst.StartSequence(this.StartGame(gameDescriptor, isAdditive));
        }
    }

    /// <summary>
    /// Throws GameMaintenanceException until OnManifestUpdated has stored a manifest.
    /// </summary>
    public void LaunchGame(string gameId, bool isAdditive)
    {
        if (ralteroManifest == null)
        {
            throw new GameMaintenanceException();
        }
        LaunchGame(ralteroManifest[gameId], isAdditive);
    }

    public string ActiveMetricPath
    {
        get
        {
            return ActiveGame.GameMetricPath;
        }
    }

    public IGameDescriptor this[string gameId]
    {
        get { return ralteroManifest == null ? null : ralteroManifest[gameId]; }
    }

    /// <summary>
    /// These property getters ignore the key and game id and return null or the supplied default
    /// value.
    /// </summary>
    public Dictionary<string, string> GetProperties(string game_id)
    {
        return null;
    }

    public string GetProperty(string key, string game_id)
    {
        return null;
    }

    public bool GetPropertyAsBoolean(string key, bool default_value, string game_id = null)
    {
        return default_value;
    }

    public int GetPropertyAsInt32(string key, int default_value, string game_id = null)
    {
        return default_value;
    }

    public long GetPropertyAsInt64(string key, long default_value, string game_id = null)
    {
        return default_value;
    }

    public float GetPropertyAsFloat(string key, float default_value, string game_id = null)
    {
        return default_value;
    }

    public double GetPropertyAsDouble(string key, double default_value, string game_id = null)
    {
        return default_value;
    }

    public DateTime GetPropertyAsDateTime(string key, DateTime default_value, string game_id = null)
    {
        return default_value;
    }

    /// <summary>
    /// Returns Unknown when no manifest has arrived yet or when the lookup yields null.
    /// </summary>
    public GameState GetState(string gameId)
    {
        var gameDescriptor = this[gameId];
        return gameDescriptor != null ? gameDescriptor.State : GameState.Unknown;
    }

    public IEnumerable<IGameDescriptor> Games
    {
        // An empty list stands in for a missing manifest, so callers can always enumerate the
        // result.
        get { return (ralteroManifest != null) ? ralteroManifest.Games : new List<IGameDescriptor>(); }
    }

    private IGameDescriptor activeGame;

    public IGameDescriptor ActiveGame
    {
        get { return activeGame; }
        // Replacing one game with another sends GameInactive while the field still holds the old
        // game, so the exit analytic carries the old id. GameLoading is sent after the new value
        // is stored. Setting null only sends GameInactive.
        private set
        {
            if (this.activeGame == value)
            {
                return;
            }
            if (this.activeGame != null)
            {
                this.ActiveGameState = GameActivationState.GameInactive;
            }
                
            this.activeGame = value;

            if (this.activeGame != null)
            {
                this.ActiveGameState = GameActivationState.GameLoading;
            }
        }
    }

	/// <summary>
	/// Accepts only GameTransitioning or GameActive. Calling it with GameTransitioning from
	/// GameLoading first steps through GameActiveUntransitioned. GameActive is allowed only from
	/// GameTransitioning. Any other path throws InvalidOperationException.
	/// </summary>
	public void SetActiveGameState(GameActivationState gameState)
    {
        if (gameState != GameActivationState.GameTransitioning &&
            gameState != GameActivationState.GameActive)
        {
            throw new ArgumentException("Illegal value specified", "gameState");
        }
        if (gameState == GameActivationState.GameTransitioning &&
            this.ActiveGameState != GameActivationState.GameActiveUntransitioned)
        {
            if (this.ActiveGameState == GameActivationState.GameLoading)
            {
                this.ActiveGameState = GameActivationState.GameActiveUntransitioned;
            }
            else
            {
                throw new InvalidOperationException("Invalid state change");
            }
        }
        if (gameState == GameActivationState.GameActive &&
            this.ActiveGameState != GameActivationState.GameTransitioning)
        {
            throw new InvalidOperationException("Invalid state change");
        }
        this.ActiveGameState = gameState;
    }
    

	public void OnStart(IServiceDiscovery serviceProvider)
    {
        try
        {
            var raltero = RalteroApplication.Instance;

            // The callback subscribes to ManifestUpdated when the sideloading service is added and
            // unsubscribes when it is removed.
            raltero.AddDependency<ISideloadingService>(TrackSideloadingService);

            // A default sideloading service is registered only if none exists, so a service
            // registered elsewhere is kept.
            if (!raltero.HasService(typeof(ISideloadingService)))
            {
                raltero.AddService(typeof(ISideloadingService), new TriPeaksSideloadingService(null));
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            if (RalteroApplication.Instance.IsSpinner)
            {
                ((INativeInterface)RalteroApplication.Instance.PlatformProvider).StopActivity();
            }
        }
    }

	public void OnStop(IServiceDiscovery serviceProvider)
    {
        var raltero = RalteroApplication.Instance;
        raltero.RemoveDependency<ISideloadingService>(TrackSideloadingService);
    }

    public void ClearActiveGame()
    {
        this.ActiveGame = null;
    }

    private GameActivationState activeGameState;

    public GameActivationState ActiveGameState
    {
        get { return this.activeGameState; }
        set
        {
            // The state is forward-only. A repeated value, or one that compares lower in the enum,
            // is dropped. GameLoading is the exception: it is always stored and announced again,
            // which is how a new game restarts the sequence.
            if (this.activeGameState == value && value != GameActivationState.GameLoading)
            {
                return;
            }
            if (this.activeGameState > value && value != GameActivationState.GameLoading)
            {
                return;
            }
            this.activeGameState = value;
            this.SendGameStateChanged(this.ActiveGame, this.activeGameState);
        }
    }

    /// <summary>
    /// Only GameLoading and GameActive change the application state. Analytics go out for
    /// GameLoading (play) and GameInactive (exit), both keyed on the activeGame field at the moment
    /// of the call.
    /// </summary>
    private void SendGameStateChanged(IGameDescriptor gameDescriptor, GameActivationState gameState)
    {
        switch (gameState)
        {
            case GameActivationState.GameLoading:
                RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Transitioning;
                break;
            case GameActivationState.GameActive:
                RalteroApplication.Instance.ApplicationState = RalteroApplicationState.CoreApplication;
                break;
        }

        var analytics = RalteroApplication.Instance.AnalyticsService;
        if (analytics != null)
        {
            switch (gameState)
            {
                case GameActivationState.GameLoading:
                    analytics.Publish(new PlayGameAnalytic(activeGame.GameId));
                    break;
                case GameActivationState.GameInactive:
                    analytics.Publish(new ExitGameAnalytic(activeGame.GameId));
                    break;
            }
        }

        if (this.gameStateChangedListeners != null)
        {
            EventHelpers.FireEvent(this.gameStateChangedListeners, this,
                new GameStateEventArgs(gameDescriptor, gameState));
        }
    }

    /// <summary>
    /// Called with isAdded true or false, so the handler is attached and detached in step with the
    /// service's presence.
    /// </summary>
    private void TrackSideloadingService(ISideloadingService sideloadingService, bool isAdded)
    {
        if (isAdded)
        {
            sideloadingService.ManifestUpdated += OnManifestUpdated;
        }
        else
        {
            sideloadingService.ManifestUpdated -= OnManifestUpdated;
        }
    }

    private void OnManifestUpdated(object sender, ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>> eventArgs)
    {

        // The stored manifest backs the indexer, Games, GetState and LaunchGame(string).
        ralteroManifest = eventArgs.Value;
    }

    private void StartDownload(IGameDescriptor gameDescriptor)
    {
        var sideloadingService = RalteroApplication.Instance.GetRequiredService<ISideloadingService>();
        // A download is started only when the service reports that the descriptor needs an update.
        if (sideloadingService.RequiresUpdate(gameDescriptor, true))
        {
            sideloadingService.Start(gameDescriptor);
        }
    }

    private IRalteroManifest<IGameDescriptor> ralteroManifest;

    /// <summary>
    /// This contains no waits. Everything runs on the coroutine's first step, and yield break just
    /// ends the enumerator.
    /// </summary>
    private IEnumerator StartGame(IGameDescriptor gameDescriptor, bool isAdditive)
    {
        this.ActiveGame = gameDescriptor;
        this.StartGameInternal();

        yield break;
    }


    internal void StartGameInternal()
    {
        try
        {
            // Null entries in either list are logged and skipped, so one missing reference does
            // not stop the other objects from switching.
            if (objectsToDeactivate != null)
            {
                foreach (var x in objectsToDeactivate)
                {
                    if (x != null)
                    {
                        x.gameObject.SetActive(false);
                    }
                    else
                    {
                        Debug.LogWarning("objectsToDeactivate has a null entry");
                    }
                }
            }
            if (objectsToActivate != null)
            {
                foreach (var x in objectsToActivate)
                {
                    if (x != null)
                    {
                        x.gameObject.SetActive(true);
                    }
                    else
                    {
                        Debug.LogWarning("objectsToActivate has a null entry");
                    }
                }
            }
            if (onLoginDone != null)
            {
                onLoginDone(null);
            }
        }
        catch
        {
        }

        // The two assignments walk the state forward through GameActiveUntransitioned to
        // GameActive. Because they use the property directly, they skip SetActiveGameState's
        // checks, and each raises its own state-change event.
        this.ActiveGameState = GameActivationState.GameActiveUntransitioned;
        this.ActiveGameState = GameActivationState.GameActive;
    }

    static RalteroGame defaultGameOverride;
}
