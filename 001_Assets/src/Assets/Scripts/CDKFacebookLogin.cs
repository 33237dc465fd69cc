using System;
using System.Collections;
using System.Collections.Generic;

using Facebook.Unity;

using Raltero.Api;

using MiniJSON;
using Raltero.Network;

using Ixviro.V1_0;
using Ixviro.V1_1;
using Raltero.Metrics;

public static class CDKFacebookLogin
{
  public const string lastFbTokenId = "LastFBToken";
  public static bool isUpgrading = false;

  public static FacebookLoginResult lastLoginResult = FacebookLoginResult.FRESH_SLATE;

  private static CoroutineHandle loginFailureCoro;
  private static bool handleLoginGotCalled;

  public static void LoginWithFacebook(Action<bool> callback = null)
  {
    var lastToken = CDKFacebookLogin.GetAccessTokenEvenIfExpired();
    string previousFacebookId = lastToken != null ? lastToken.UserId : null;

    lastLoginResult = FacebookLoginResult.FRESH_SLATE;
    var onGotResult = new Delegates.Action<FacebookLoginResult>((result) => {
      if (result == FacebookLoginResult.SUCCESS && AccessToken.CurrentAccessToken != null)
      {
        var str = CDKFacebookLogin.GetCurrentAccessTokenAsString();
        if (str != PermanentStorage.Get(CDKFacebookLogin.lastFbTokenId))
        {
          PermanentStorage.Store(CDKFacebookLogin.lastFbTokenId, str);
        }
      }

      OnFacebookLogin(result, previousFacebookId);

      if (callback != null)
        callback(result == FacebookLoginResult.SUCCESS);

      lastLoginResult = result;
    });

    FacebookLogin.LoginWithFacebook((result) => onGotResult(result));
  }

  static Dictionary<string, object> GetTokenDictionary(string json)
  {
    if (IsNullJson(json))
      return null;
    else
      return MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
  }

  static Dictionary<string, object> GetTokenDictionary()
  {
    return GetTokenDictionary(PermanentStorage.Get(lastFbTokenId));
  }

  static AccessToken DictionaryToAccessToken(Dictionary<string, object> tokenDict)
  {
    AccessToken token = null;
    try {
      token = Utilities.ParseAccessTokenFromResult(tokenDict);
    }
    catch (Exception e) {
      UnityEngine.Debug.LogException(e);
      token = null;
    }

    return token;
  }

  /// <summary>
  /// Only returns an access token if it exists and is not expired
  /// </summary>
  public static AccessToken GetUnexpiredAccessToken()
  {
    var token = AccessToken.CurrentAccessToken;
    if (IsUnexpired(token))
      return token;
    
    Dictionary<string, object> tokenDict = GetTokenDictionary();
    if (tokenDict != null)
    {
      token = DictionaryToAccessToken(tokenDict);
      if (IsUnexpired(token))
        return token;
    }

    return null;
  }

  /// <summary>
  /// Returns the access token.  Could return an access token that has expired.
  /// </summary>
  public static AccessToken GetAccessTokenEvenIfExpired()
  {

    var token = AccessToken.CurrentAccessToken;
    if (token != null)
      return token;

    Dictionary<string, object> tokenDict = GetTokenDictionary();
    if (tokenDict != null)
    {
      token = DictionaryToAccessToken(tokenDict);
      if (token != null)
        return token;
    }

    return null;
  }
  
  /// <summary>
  /// Clears the stored access token. If it is already cleared, this will do nothing.
  /// </summary>
  public static void WipeAccessToken()
  {
    string storedToken = PermanentStorage.Get(lastFbTokenId);

    if (storedToken != "null")
    {
      PermanentStorage.Store(lastFbTokenId, "null");
    }
    return;
  }

  static bool IsNullJson(string json)
  {
    return (json == null) || (json.Length == 0) || json.Equals("null", StringComparison.Ordinal);
  }

  /// <summary>
  /// Returns true if we can assume there is an access token
  /// even if it has expired right now.
  /// </summary>
  public static bool HasEverHadAccessTokenOrGuestAutoLogin()
  {
    return !string.IsNullOrEmpty(PermanentStorage.Get(lastFbTokenId));
  }

  static bool IsUnexpired(AccessToken token)
  {
    if (token == null)
      return false;

    var time = token.ExpirationTime;

    if (time == DateTime.MaxValue)
    {
      return false;
    }
    else
    {
      return time > DateTime.UtcNow;
    }
  }

  static string GetCurrentAccessTokenAsString()
  {
    return MiniJSON.Json.Serialize(GetCurrentAccessTokenAsDictionary());
  }

  static Dictionary<string, object> GetCurrentAccessTokenAsDictionary()
  {
    return GetAccessTokenAsDictionary(AccessToken.CurrentAccessToken);
  }

  static Dictionary<string, object> GetAccessTokenAsDictionary(AccessToken accessToken)
  {
    if (accessToken == null)
      return null;

    Dictionary<string, object> tokenDict = new Dictionary<string, object>(5);
    tokenDict.Add(LoginResult.UserIdKey, accessToken.UserId);
    tokenDict.Add(LoginResult.AccessTokenKey, accessToken.TokenString);
    tokenDict.Add(
      LoginResult.ExpirationTimestampKey,
      Constants.IsWeb ?
        (object)accessToken.ExpirationTime.Ticks :
        (accessToken.ExpirationTime - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds.ToString());

    tokenDict.Add(
      LoginResult.PermissionsKey,
      Utilities.ToCommaSeparateList(accessToken.Permissions));


    if (accessToken.LastRefresh.HasValue)
    {
      tokenDict.Add(
              "last_refresh", // AccessToken.LastRefreshKey comes from facebook not userauthc :(
              (accessToken.LastRefresh.Value - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds.ToString());
    }

    return tokenDict;
  }

  static IEnumerator DoShowFacebookLoginFailureDialog()
  {
    if (loginFailureCoro == null || loginFailureCoro.IsDone)
    {
      loginFailureCoro = GenericDialog.Inst.Alert(
        "ERROR", 
        "Facebook Login Failed",
        "OK",
        null,
        DialogType.ALERT);
      if (loginFailureCoro != null)
      {
        CoroutineHelper.RegisterCleanup(() => { loginFailureCoro = null; } );
        while (!loginFailureCoro.IsDone)
        {
          if (lastLoginResult == FacebookLoginResult.SUCCESS)
          {
            // We must be connected, close the dialog
            GenericDialog.Inst.HideSpecificDialog(loginFailureCoro);
            break;
          }

          yield return null;
        }
      }
    }      
  }

  static void OnFacebookLogin(FacebookLoginResult result, string previousFacebookId)
  {
    var isLoggedIn = RalteroApplication.Instance.ActiveUser != null;

    if (isLoggedIn && result != FacebookLoginResult.SUCCESS)
    {
      // There is a weird crash case if one logs in to CDK as a guest and stays there for a while.
      // Then, when you login with Facebook, if you cancel, result is FACEBOOK_LOGGED_OUT,
      // and if you accept, result is SUCCESS.  But IsFacebookLoggedIn() is still false,
      // which no longer actually matches the state of FB.  I think
      // the proper thing to do is not do anything here if it's cancelled or logged out, as you'll
      // just end up with the same non-facebook-account you had.
      // result should never be STALE_TOKEN (which should turn into a refresh).
      // result should never be ERROR (we turn that into a dialog).
      if (result == FacebookLoginResult.ERROR)
      {
        UpdateMgr.Inst.StartSequence(DoShowFacebookLoginFailureDialog());
      }
      return;
    }

    if (isLoggedIn)
    {
      if (RalteroApplication.Instance.ActiveUser.IsGuest)
      {
        // Why is this flag set when login moves to FB from Guest?
        // Probably because when you login as guest, it disables all TPLs
        // which then get reenabled from disable==true when you login with FB
        TriPeaks.disableRestartFromUserDeactivate = true;
        RalteroApplication.Instance.AddService(typeof(ILoginService), new Raltero.Core.Services.GuestLoginService());
        LoginToCDK();
        GAENetworkUtil.Inst.Sync();
        return;
      }
    }

    // If we were previously logged in as CDK Guest and are upgrading, this
    // triggers the facebook flow to (potentially) switch over to the FB account.
    // The OnUpgradeGuestLogin(0 will be called by the client upon success to
    // put us back into the same flow as upgrading from guest.  The reason for
    // separating the two out is so that we can have a race condition to not
    // explicitly call GAE Login n number of times if GAE Login does actually succeed.
    if(!isLoggedIn)
    {
      var guestSettings = RalteroApplication.Instance.RalteroSettings;
      if (guestSettings != null)
      {
        var lastLogin = guestSettings.LastLogin;
        if (lastLogin != null && lastLogin.LoginType == LoginProviderType.SOCIAL_GUEST)
        {
          isUpgrading = true;
          PreLoginEventHandler.Inst.OnGuestMode(null);
          return;
        }
      }
    }

    // When switching accounts, either from facebook to guest or facebook to facebook, do not sync.
    // Doing so will cause previously unsynced items to be sync'd to the wrong account.
    bool switchingAccounts = (string.IsNullOrEmpty(previousFacebookId) || (previousFacebookId != FacebookAPI.SafeUserId));

    // this should result in login to CDK, stuff will continue from there...
    RalteroApplication.Instance.AddService(typeof(ILoginService), new Raltero.Core.Services.LoginService());
    LoginToCDK();

    // do a sync to get inventory
    //     which adds/subs coins, unlocks archives, unlocks levels, prone to races from itemsChangedEvent excessively fire all the time (from single events too).
    //     that's barely ok for now before launch because playerprefs are only written to the db on level complete.
    //     opening box twice before you complete a game doesn't do anything bad.
    //     after the level completes, properly switching accounts will wipe the DB so you'll get the old inventory.
    //     before level completes, the playerprefs overwrites inventory if you shut down game and make account change.
    //     Probably not everything allowed under this RUBE GOLDBERG architecture.
    if (!switchingAccounts && !GAENetworkUtil.Inst.SyncInProgress)
    {
        GAENetworkUtil.Inst.Sync();
    }
  }

  static void LoginToCDK()
  {

    CoroutineHelper.StartCoroutine(DoLoginToCDK());
  }

  static IEnumerator DoLoginToCDK()
  {
    // This is a LoginMain coroutine.  We should make sure there is not
    // another processing that is done at the same time.  This will
    // also work for the login timeout, which can sometimes take 30+
    // seconds.  If you opened the app, it's conencted and async, then
    // logged in with FB *that* quickly, if that process had taken long,
    // you would be hosed and never get logged in to CDK.
    yield return LoginMain.AcquireLoginLock();

    // If the user is already fb + already logged in, then just skip
    // out, there is nothing we need to do here.
    if(RalteroApplication.Instance.ActiveUser != null &&
      !RalteroApplication.Instance.ActiveUser.IsGuest)
    {
      // This should rarely happen.  The only reason we should call this is
      // because we need to upgrade the email or names
      // If we've changed the upgrade ID
      if (GetAccessTokenEvenIfExpired() != null &&
          RalteroApplication.Instance.ActiveUser.UserID == GetAccessTokenEvenIfExpired().UserId &&
          RalteroApplication.Instance.ActiveUserSession != null &&
          (FacebookLogin.me == null ||
          ((RalteroApplication.Instance.ActiveUserSession.Firstname == FacebookLogin.me.firstName || string.IsNullOrEmpty(FacebookLogin.me.firstName)) &&
          (RalteroApplication.Instance.ActiveUserSession.Lastname == FacebookLogin.me.lastName || string.IsNullOrEmpty(FacebookLogin.me.lastName)) && 
          (RalteroApplication.Instance.ActiveUserSession.Email == FacebookLogin.me.email || string.IsNullOrEmpty(FacebookLogin.me.email)))))
      {
        yield break;
      }
      else
      {
        // If the user is already logged in, must log out.
        // The proper flow is to login, wait for the callback
        // to see if account is found, then login if we need to.
        // there is no safety mechanism to know if we're already
        // logged in for a given login, we assume we need to do it.
        TriPeaks.disableRestartFromUserDeactivate = true;
        RalteroApplication.Instance.UserService.Logout();
        TriPeaks.disableRestartFromUserDeactivate = false;
      }
    }

    // The increment we add to the time delay each iteration of the retry loop
    float delayBetweenAttempts = 1.5F;
    while(true)
    {
		  var token = GetAccessTokenEvenIfExpired();

      var fbResult = FacebookLogin.me;
      if(fbResult == null)
      {
        if (token == null)
        {
          TPL.Error("can't login to CDK because FB userId isn't known.");
          yield break;
        }
        fbResult = new FacebookAPI.FbGetMeResult{id = token.UserId};
        FacebookLogin.me = fbResult;
      }

      var RalteroRequest = new Dictionary<string, object>();
      var facebookSession = new Dictionary<string, object>();
      facebookSession.Add("UID", fbResult.id);
      if (fbResult.email != null)
          facebookSession.Add("email", fbResult.email);
      if (fbResult.firstName != null)
        facebookSession.Add("firstName", fbResult.firstName);
      if (fbResult.lastName != null)
          facebookSession.Add("lastName", fbResult.lastName);
      facebookSession.Add("loginProvider", "facebook");
      facebookSession.Add("userBirthday", string.Empty);
      facebookSession.Add("accessToken", token == null ? null : token.TokenString);
      facebookSession.Add("expirationTime", 0);
      RalteroRequest.Add("facebookSession", facebookSession);
      var facebookUserData = new Raltero.Core.Services.FacebookUserData(RalteroRequest);

      var loginManager = RalteroApplication.Instance.GetRequiredService<ILoginService>();
      var handler = new Raltero.Utils.AsyncResultHandler(HandleLogin);
      handleLoginGotCalled = false;
      loginManager.LoginExternal(facebookUserData, ProxyContextType.FACEBOOK, handler);
      RalteroApplication.Instance.PlatformProvider.StopActivity();

      WeakReference handlerRef = new WeakReference(handler);
      handler = null;

      while (
          (!RalteroApplication.Instance.HasService(typeof(IUserService)) || RalteroApplication.Instance.ActiveUser == null) &&
          !handleLoginGotCalled && handlerRef.IsAlive)
      {
        yield return delayBetweenAttempts;

        // 1.5 -> 2.0 -> 2.5 -> ... -> 7.0 -> 7.5 -> 7.5
        delayBetweenAttempts += 0.5F;
        if (delayBetweenAttempts > 7.5f)
          delayBetweenAttempts = 7.5f;
      }
      
      if(RalteroApplication.Instance.HasService(typeof(IUserService)) && RalteroApplication.Instance.ActiveUser != null)
      {
        yield break;
      }

      // Wait for the next frame and try again...
      yield return null;
      TPL.Warn("Retrying CDK facebook login...");
    }
  }

  static void HandleLogin(Raltero.Utils.AsyncCallResult result)
  {
     handleLoginGotCalled = true;

     RalteroCrittercismService.RegisterCrittercism();

    try
    {
      var payload = result.GetResult<UserSession>();

      var userService = RalteroApplication.Instance.GetRequiredService<IUserService>();
      userService.ActiveUser = userService.CreateUser(payload);
      
      if (!RalteroApplication.Instance.HasService(typeof(IRalteroService)))
        RalteroApplication.Instance.AddService(typeof(IRalteroService), new Raltero.Core.Services.RalteroService());

      RalteroApplication.Instance.AddService(
          typeof(IStoreService), new Raltero.Core.Services.StoreService(payload));

      if (CoinsPurchaseUI.Inst)
        CoinsPurchaseUI.Inst.RestartCoinPurchaseUI();

      if (!RalteroApplication.Instance.HasService(typeof(IBoostPurchaseService)))
      {
        // if boosts not supported, this will do nothing.  We need to call this to initialize boosts
        IBoostPurchaseService boostService = new Raltero.Core.Services.BoostPurchaseService();
        boostService.PurchaseHelper = new BoostPurchaseHelper();
        RalteroApplication.Instance.AddService(typeof (IBoostPurchaseService), boostService);
      }

      if (!RalteroApplication.Instance.HasService(typeof(IRalteroAnnouncementService)))
      {
        IRalteroAnnouncementService announcementService = new Raltero.Core.Services.RalteroAnnouncementService();
        RalteroApplication.Instance.AddService(typeof(IRalteroAnnouncementService), announcementService);
      }

      // make sure
      RalteroApplication.Instance.PlatformProvider.GuestModeEnabled = false;
    }
    catch (Exception)
    {
      // try again later
    }
    finally
    {
      if(RalteroApplication.Instance.HasService(typeof (IUserService)) &&
         RalteroApplication.Instance.ActiveUser != null)
      {

        // Don't remember why we set this here.  Possibly restarted TPLs here from a login
        // from guest
        TriPeaks.disableRestartFromUserDeactivate = false;
      
        // If we already got a user, remove this ILoginService
        RalteroApplication.Instance.Remove(typeof (ILoginService));
      }
    }
  }

  public static void OnUpgradeGuestLogin()
  {
    isUpgrading = false;

    // Why is this flag set when login moves to FB from Guest?
    // Probably because when you login as guest, it disables all TPLs
    // which then get reenabled from disable==true when you login with FB
    TriPeaks.disableRestartFromUserDeactivate = true;
    RalteroApplication.Instance.AddService(typeof(ILoginService), new Raltero.Core.Services.GuestLoginService());
    LoginToCDK();
    GAENetworkUtil.Inst.Sync();
  }
}
