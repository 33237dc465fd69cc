/*
 * Loads Unity scenes by name and announces each stage to subscribers of its own events and, when
 * an IEventService is available, under string event names. LoadScene sends deactivating for the
 * current scene and activating for the new one at once. It then runs a coroutine that loads the
 * level, unloads unused assets, records ActiveScene and sends activated. LoadSceneAdditive
 * optionally waits, loads the scene additively and sends SceneAdded without changing ActiveScene.
 * Both coroutines run under the "sceneManager" coroutine manager that OnStart registers and OnStop
 * removes.
 */
using System;
using System.Collections;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Events;
using Raltero.Utils.Services;
using UnityEngine;
using ValueChangedEventArgs = Raltero.Utils.Events.ValueChangedEventArgs<string>;
using EventHelpers = Raltero.Utils.Events.EventHelpers;


namespace Raltero.Core.Services
{
    public class SceneManager : ISceneManager, IServiceExtender
    {
        /// <summary>
        /// Event-service names published by the Send methods below, one for each of the four C#
        /// events.
        /// </summary>
        public const string SceneDeactivatingEvent = "SceneDeactivating";
        public const string SceneActivatingEvent = "SceneActivating";
        public const string SceneActivatedEvent = "SceneActivated";
        public const string SceneAddedEvent = "SceneAdded";

        /// <summary>
        /// Scene names passed to the Unity loader; LoadLogin and LoadAutoLogout use the first and
        /// third.
        /// </summary>
        public const string LoginScene = "Login";
        public const string DashboardScene = "dashboard";
        public const string AutoLogoutScene = "AutoLogoutScene";
        
        /// <summary>
        /// Backing delegates for the custom event accessors; each is null until a handler is added.
        /// </summary>
        private EventHandler<ValueChangedEventArgs> deactivatingListeners; 
        private EventHandler<ValueChangedEventArgs> activatingListeners; 
        private EventHandler<ValueChangedEventArgs> activatedListeners; 
        private EventHandler<ValueChangedEventArgs> sceneAddedListeners; 

        public event EventHandler<ValueChangedEventArgs> SceneDeactivating        
        {
            add { deactivatingListeners += value; }
            remove { deactivatingListeners -= value; }
        }

        public event EventHandler<ValueChangedEventArgs> SceneActivating        
        {
            add { activatingListeners += value; }
            remove { activatingListeners -= value; }
        }

        public event EventHandler<ValueChangedEventArgs> SceneActivated        
        {
            add { activatedListeners += value; }
            remove { activatedListeners -= value; }
        }

        public event EventHandler<ValueChangedEventArgs> SceneAdded        
        {
            add { sceneAddedListeners += value; }
            remove { sceneAddedListeners -= value; }
        }

        /// <summary>
        /// ActiveScene still names the old scene here because it is only updated when the load
        /// coroutine finishes. For example, calling LoadScene("A") and then LoadScene("B") before A
        /// finishes sends deactivating twice for the scene that was active before A.
        /// </summary>
        public void LoadScene(string sceneName) 
        {
            Validation.CheckString(sceneName, "sceneName");

            if (ActiveScene != null)
            {
                 SendDeactivating(ActiveScene);
            }

			// Activating fires before loading starts, so listeners learn of the new scene while
			// the old one is still loaded.
			SendActivating(sceneName);

            ICoroutineService manager = RalteroApplication.Instance.GetService<ICoroutineService>();
            // Runs under the "sceneManager" manager that OnStart adds; the scene name is part of
            // the coroutine's label.
            manager.StartCoroutine("sceneManager", string.Format("LoadLevelAsynch - {0}", sceneName), LoadLevelAsync(sceneName));
        }

        public void LoadSceneAdditive(string sceneName) 
        {
            LoadSceneAdditive(sceneName, 0.0f);
        }

        /// <summary>
        /// afterDelay is in seconds, and even the zero delay used by the overload above still
        /// yields once to WaitForSeconds before loading begins. No deactivating or activating
        /// events are sent for additive loads.
        /// </summary>
        public void LoadSceneAdditive(string sceneName, float afterDelay) 
        {
            Validation.CheckString(sceneName, "sceneName");

            ICoroutineService manager = RalteroApplication.Instance.GetService<ICoroutineService>();
            manager.StartCoroutine("sceneManager", string.Format("LoadLevelAdditiveAsynch - {0}", sceneName), LoadLevelAdditiveAsync(sceneName, afterDelay));
        }

        /// <summary>
        /// Set only by LoadLevelAsync after its load and asset unload finish, so it is null until
        /// the first LoadScene completes, and additive loads never change it.
        /// </summary>
        public string ActiveScene
        {
            get;
            private set;
        }

        public void LoadLogin()
        {
            LoadScene(LoginScene);
        }

        public void LoadAutoLogout()
        {
            LoadScene(AutoLogoutScene);
        }

        /// <summary>
        /// Registers the coroutine manager name that both load methods start their coroutines
        /// under.
        /// </summary>
        public void OnStart(IServiceDiscovery serviceProvider)
        {
            ICoroutineService manager = RalteroApplication.Instance.GetService<ICoroutineService>();
            manager.AddManager("sceneManager");
        }

        public void OnStop(IServiceDiscovery serviceProvider)
        {
            ICoroutineService manager = RalteroApplication.Instance.GetService<ICoroutineService>();
            manager.RemoveManager("sceneManager");
        }

        /// <summary>
        /// Each Send method builds a ValueChangedEventArgs holding the scene name and fires the
        /// local delegates if any are attached. It then publishes to the event service if one is
        /// registered, so local subscribers hear first.
        /// </summary>
        private void SendDeactivating(string sceneName)
        {
            EventArgs args = new ValueChangedEventArgs(sceneName);

            if (deactivatingListeners != null)
            {
                EventHelpers.FireEvent(deactivatingListeners,
                                       this,
                                       args);
            }

            // Publish through the event service
            IEventService eventService = RalteroApplication.Instance.GetService<IEventService>();
            if (eventService != null)
            {
                eventService.Publish(SceneDeactivatingEvent, args);
            }
        }

		private void SendActivating(string sceneName)
		{
			EventArgs args = new ValueChangedEventArgs(sceneName);
			
			if (activatingListeners != null)
			{
				EventHelpers.FireEvent(activatingListeners,
				                       this,
				                       args);
			}
			
			// Publish through the event service
			IEventService eventService = RalteroApplication.Instance.GetService<IEventService>();
			if (eventService != null)
			{
				eventService.Publish(SceneActivatingEvent, args);
			}
		}
		
		/// <summary>
		/// Local listeners get a freshly built args object while the event service gets args, so
		/// the two audiences receive separate instances carrying the same scene name.
		/// </summary>
		private void SendActivated(string sceneName)
		{
			EventArgs args = new ValueChangedEventArgs(sceneName);
			
			if (activatedListeners != null)
			{
				EventHelpers.FireEvent(activatedListeners, 
				                       this,
				                       new ValueChangedEventArgs(sceneName));
			}
			
			// Publish through the event service
			IEventService eventService = RalteroApplication.Instance.GetService<IEventService>();
			if (eventService != null)
			{
				eventService.Publish(SceneActivatedEvent, args);
			}
		}

		private void SendSceneAdded(string sceneName)
		{
			EventArgs args = new ValueChangedEventArgs(sceneName);
			
			if (sceneAddedListeners != null)
			{
				EventHelpers.FireEvent(sceneAddedListeners, 
				                       this,
				                       new ValueChangedEventArgs(sceneName));
			}
			
			// Publish through the event service
			IEventService eventService = RalteroApplication.Instance.GetService<IEventService>();
			if (eventService != null)
			{
				eventService.Publish(SceneAddedEvent, args);
			}
		}

        private IEnumerator LoadLevelAsync(string sceneName)
        {
            // The activity indicator stays alive for the whole load and unload and is disposed
            // after SendActivated returns.
            using (var activityIndicator = new ActivityIndicator())
            {
                AsyncOperation asyncOp = Application.LoadLevelAsync(sceneName);
                yield return asyncOp;

                // Unused assets are released before ActiveScene is set, so the activated event
                // fires only after both operations complete.
                asyncOp = Resources.UnloadUnusedAssets();
                yield return asyncOp;

                // The assignment runs first, so handlers of the activated event already see the
                // new ActiveScene.
                SendActivated(ActiveScene = sceneName); 
            }
        }

        private IEnumerator LoadLevelAdditiveAsync(string sceneName, float afterDelay)
        {
			yield return new WaitForSeconds(afterDelay);

            AsyncOperation asyncOp = Application.LoadLevelAdditiveAsync(sceneName);
            yield return asyncOp;
            
            // Waits one extra frame after the additive load completes before unloading unused
            // assets.
            yield return null;
            
            asyncOp = Resources.UnloadUnusedAssets();
            yield return asyncOp;
            
            // Only SceneAdded fires for additive loads; deactivating, activating and activated are
            // not sent.
            SendSceneAdded(sceneName);
        }
    }
}
