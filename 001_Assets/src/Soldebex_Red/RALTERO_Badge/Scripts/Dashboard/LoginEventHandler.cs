/*
 * Handles the login screen's show and close events and its provider buttons. On show, the banner
 * and upgrade labels are enabled only in upgrade mode, and the debug login panel only outside it.
 * On close, the banner and labels are disabled. For providers other than Facebook,
 * LoginWithProvider starts the platform activity and asks the required login service to log in,
 * with LoginMain.HandleLogin as the callback.
 */
using Raltero.Api;
using Raltero.Utils;

using UnityEngine;

public class LoginEventHandler : MonoBehaviour
{
    private void OnBeginShow()
    {
        // Panels are found by scene object name, and the null checks mean a renamed panel is
        // skipped without an error.
        GameObject banner = GameObject.Find("Banner Panel");
        
        if (banner != null)
            UnityUtils.EnableChildren(banner, LoginMain.IsUpgradeMode);

        var labels = GameObject.Find("Upgrade Labels");

        if (labels != null)
            UnityUtils.EnableChildren(labels, LoginMain.IsUpgradeMode);

        // The debug panel is set only on show; OnClose leaves it as it was.
        GameObject debugLogin = GameObject.Find("Debug Login Panel");
        if (debugLogin != null)
            UnityUtils.EnableChildren(debugLogin, !LoginMain.IsUpgradeMode);
    }

    private void OnClose()
    {
        GameObject banner = GameObject.Find("Banner Panel");
        
        if (banner != null)
            UnityUtils.EnableChildren(banner, false);

        var labels = GameObject.Find("Upgrade Labels");

        if (labels != null)
            UnityUtils.EnableChildren(labels, false);
    }

    /// <summary>
    /// Facebook only writes a log line here; every other provider goes through the login service.
    /// </summary>
    public void LoginWithProvider(LoginProviderType provider)
    {
        if(provider == LoginProviderType.Facebook) 
        {
            Debug.Log("LoginWithProvider(facebook)");
        } 
        else 
        {
            RalteroApplication.Instance.PlatformProvider.StartActivity();
            ILoginService loginService = RalteroApplication.Instance.GetRequiredService<ILoginService>();
            loginService.LoginWithProvider(provider, LoginMain.HandleLogin);
        }
    }

    public void ShowRalteroRegister()
    {
        Debug.Log("Show RALTERO Register");
        UILoginManager.Instance.ShowRalteroRegisterView();
    }
    
    public void ShowRalteroLogin()
    {
        Debug.Log("Show RALTERO Login");
        UILoginManager.Instance.ShowRalteroLoginView();
    }

    public void LoginYahoo()
    {
        Debug.Log("Login Yahoo!");
        this.LoginWithProvider(LoginProviderType.Yahoo);
    }

    public void LoginGoogle()
    {
        Debug.Log("Login Google");
        this.LoginWithProvider(LoginProviderType.Google);
    }
    
    public void LoginTwitter()
    {
        Debug.Log("Login Twitter");
        this.LoginWithProvider(LoginProviderType.Twitter);
    }
    
    public void LoginFacebook()
    {
        Debug.Log("Login Facebook");
        this.LoginWithProvider(LoginProviderType.Facebook);
    }
}
