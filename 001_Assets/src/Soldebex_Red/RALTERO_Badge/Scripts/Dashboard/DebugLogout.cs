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
            RalteroApplication.Instance.UserService.UserDeactivated += HandeUserDeactivated;
        }
    }
    void OnDisable()
    {
        if (RalteroApplication.Instance != null)
        {
            RalteroApplication.Instance.UserService.UserDeactivated -= HandeUserDeactivated;
        }
    }
    #endregion

    #region Methods

    void HandeUserDeactivated(object sender, ValueChangedEventArgs<IUser> e)
    {
        LoginMain.LoadLoginScene(null, null);
    }
    #endregion
}
