namespace Raltero.Api
{
    using System;

    using UnityEngine;

    /// <summary>
    /// The MonoBehaviour that handles communication from the native application to the RALTERO API through notifications.
    /// </summary>
    public class RalteroApplicationBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Event handler for application state changes.
        /// </summary>
        private EventHandler<ApplicationStateEventArgs> applicationStateChangedListeners;
        
        /// <summary>
        /// Occurs when the application state has changed.
        /// </summary>
        public event EventHandler<ApplicationStateEventArgs> ApplicationStateChanged
        {
          add { this.applicationStateChangedListeners += value; }
          remove { this.applicationStateChangedListeners -= value; }
        }

        /// <summary>
        /// The application pause event method that gets invoked when the application enters a paused state (goes to background), or when it resumes.
        /// </summary>
        /// <param name="isPaused">
        /// Whether or not the application is paused.
        /// </param>
        private void OnApplicationPause(bool isPaused)
        {
            // The application state changed, we need to let our subscribers know that they should toggle their stream mode accordingly
            if (this.applicationStateChangedListeners != null)
            {
                var param = new object[] { this, new ApplicationStateEventArgs(isPaused ? ApplicationState.Background : ApplicationState.Active) };

                // Marshall the listener list under a lock on the list, note if below we iterate the list
                // and not the copy of it, removing one will throw an exception.
                Delegate[] invocationList = null;
                lock (this.applicationStateChangedListeners)
                {
                    invocationList = this.applicationStateChangedListeners.GetInvocationList();
                }

                foreach (var del in invocationList)
                {
                    try
                    {
                        del.DynamicInvoke(param);
                    }
                    catch (Exception e)
                    {
                        RalteroApplication.LogWarning("Event Listener Exception: " + e.ToString());
                    }
                }
            }

            // Call either Pause Analytic or Resume Analytic depending on if the game is paused
            if (isPaused)
            {
                RalteroApplication.Instance.SendAnalyticsEvent(new PauseAnalytic(PauseResumeReason.User));
            }
            else
            {
                RalteroApplication.Instance.SendAnalyticsEvent(new ResumeAnalytic(PauseResumeReason.User));
            }
        }
        
        /// <summary>
        /// Allows us to handle the hardware back key.
        /// </summary>
        private void Update()
        {
            // Handle back key on android
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                RalteroApplication.Instance.SendHardwareBackEvent();
            }
        }

        /// <summary>
        /// Occurs when the application terminates.
        /// 
        /// On some android devices, the only way to exit the game is to use the hardware 
        /// back key.
        /// When the back key is pressed we call Application.Quit(). We suspect this method
        /// allows us to catch that and do 'cleanup' we typically would do on the application exit.
        /// We cannot know for certain if this method is consistent between devices, but it appeareas to be.
        /// </summary>
        private void OnApplicationQuit()
        {
            if (RalteroApplication.Instance != null)
            {
                RalteroApplication.Instance.ApplicationExit();
            }
        }
    }
}
