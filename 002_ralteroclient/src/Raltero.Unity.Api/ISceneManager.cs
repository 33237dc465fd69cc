/*
 * Loads scenes by name, either replacing them or additively with an optional float delay, loads
 * login or auto-logout scenes, and raises string-typed events as scenes deactivate, activate,
 * finish activating or are added.
 */
using System;
using Raltero.Utils.Events;

namespace Raltero.Api
{
    public interface ISceneManager
    {
        event EventHandler<ValueChangedEventArgs<string>> SceneDeactivating;
        event EventHandler<ValueChangedEventArgs<string>> SceneActivating;
        event EventHandler<ValueChangedEventArgs<string>> SceneActivated;
        event EventHandler<ValueChangedEventArgs<string>> SceneAdded;

        void LoadScene(string sceneName);
        void LoadSceneAdditive(string sceneName);
        void LoadSceneAdditive(string sceneName, float afterDelay);
        void LoadLogin();
        void LoadAutoLogout();

        string ActiveScene { get; }
        
    }
}
