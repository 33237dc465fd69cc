/*
 * Sends the app back to the login scene whenever the user service reports that the user was
 * deactivated. It subscribes while this component is enabled and unsubscribes when it is disabled,
 * so no handler stays attached to a disabled or destroyed object.
 */
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Events;

using UnityEngine;

public class DebugLogout : MonoBehaviour
{
    #region Behaviors
    void OnEnable()
    {
        if (RalteroApplication.Instance != null)
        {
            RalteroApplication.Instance.UserService.UserDeactivated += HandleUserDeactivated;
        }
    }
    void OnDisable()
    {
        if (RalteroApplication.Instance != null)
        {
            RalteroApplication.Instance.UserService.UserDeactivated -= HandleUserDeactivated;
        }
    }
    #endregion

    #region Methods

    void HandleUserDeactivated(object sender, ValueChangedEventArgs<IUser> e)
    {
        LoginMain.LoadLoginScene(null, null);
    }
    #endregion
}
