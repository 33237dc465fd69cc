/*
 * Runs login steps started from UI events as coroutines on UpdateMgr; each first waits until
 * LoginMain reports a connection, then either starts the Facebook login or performs a guest login
 * with retries. The guest path takes the login lock, installs a fresh LoginService on each attempt
 * and polls with a growing delay until a user service and an active user exist, HandleGuestLogin
 * has run, or the result handler has been collected. HandleGuestLogin turns the returned session
 * into the active user and registers the account, Raltero, store and boost services.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using Ixviro.V1_1;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Network;
using Raltero.Core.Services;
using Ixviro.V1_0;
using Raltero.Metrics;

/// ... Also should probably be called LoginSequence
public class PreLoginEventHandler : MonoBehaviour
{
  /// <summary>
  /// Set in Awake and cleared in OnDestroy.
  /// </summary>
  public static PreLoginEventHandler Inst;

  bool successfullyConnected = false;

  void Awake()
  {
    Inst = this;
  }

  void OnDestroy()
  {
    Inst = null;
  }

  bool handleGuestLoginGotCalled = false;

  /// <summary>
  /// If the game is able to connect to the server, we're
  /// successfully connected
  /// </summary>
  System.Collections.IEnumerator DoTryWaitForRalteroConnection()
  {
    // Checks once per frame and exits only when LoginMain exists and reports the connection; there
    // is no timeout.
    while(true)
    {
      successfullyConnected = LoginMain.Inst && LoginMain.Inst.connectedToRALTERO;
      if(successfullyConnected)
        break;

      yield return null;
    }
  }

  /// <summary>
  /// Event handler when user presses "Connect" 
  /// </summary>
  public void OnLoginOrRegister(Dispatcher sender)
  {
    UpdateMgr.InstGuaranteed.StartSequence(DoOnLoginOrRegister());
  }

  private System.Collections.IEnumerator DoOnLoginOrRegister()
  {
    yield return UpdateMgr.Inst.StartSequence(DoTryWaitForRalteroConnection());

    if(!successfullyConnected)
    {
      yield break;
    }
    
    CDKFacebookLogin.LoginWithFacebook();
  }

  public void OnGuestMode(Dispatcher sender)
  {
    UpdateMgr.InstGuaranteed.StartSequence(DoOnGuestMode());
  }

  private System.Collections.IEnumerator DoOnGuestMode()
  {
    yield return LoginMain.AcquireLoginLock();

    yield return UpdateMgr.Inst.StartSequence(DoTryWaitForRalteroConnection());

    if(!successfullyConnected)
    {
      yield break;
    }

    // Already logged in as guest, do nothing
    if(RalteroApplication.Instance.ActiveUser != null && RalteroApplication.Instance.ActiveUser.IsGuest)
    {
      yield break;
    }

    if (!RalteroApplication.Instance.PlatformProvider.GuestModeEnabled)
    {
      RalteroApplication.Instance.PlatformProvider.GuestModeEnabled = true;
    }

    float delayBetweenAttempts = 1.5f;
    while(true)
    {
      RalteroApplication.Instance.AddService(typeof (ILoginService), new LoginService());
      var loginService = RalteroApplication.Instance.GetRequiredService<ILoginService>();

      // handler will live as long as the login callback lives... its not trivial to control 
      var handler = new AsyncResultHandler(HandleGuestLogin);
      // Reset before each attempt; HandleGuestLogin sets it, which ends the wait loop below.
      handleGuestLoginGotCalled = false;
      loginService.LoginGuestUser(handler);
      RalteroApplication.Instance.PlatformProvider.StopActivity();

      // Only a weak reference is kept, so once the login call drops the handler and it is
      // collected, IsAlive turns false and the wait ends without a result.
      var handlerRef = new WeakReference(handler);
      handler = null;

      while (
          (!RalteroApplication.Instance.HasService(typeof(IUserService)) || RalteroApplication.Instance.ActiveUser == null) &&
          !handleGuestLoginGotCalled && handlerRef.IsAlive)
      {
        yield return delayBetweenAttempts;

        // 1.5 -> 2.0 -> 2.5 -> ... -> 7.0 -> 7.5 -> 7.5
        delayBetweenAttempts += 0.5F;
        if (delayBetweenAttempts > 7.5f)
          delayBetweenAttempts = 7.5f;
      }
      
      // Success is judged by the user service and active user existing, not by HandleGuestLogin
      // having run; if it ran but failed, the outer loop retries with a new LoginService.
      if(RalteroApplication.Instance.HasService(typeof(IUserService)) && RalteroApplication.Instance.ActiveUser != null)
      {
        yield break;
      }

      // Wait for the next frame and try again...
      yield return null;
      TPL.Warn("Retrying CDK guest login...");
    }
  }

  void HandleGuestLogin(AsyncCallResult loginResult)
  {
    handleGuestLoginGotCalled = true;
    // Runs on every callback, successful or not, before the result is read.
    RalteroCrittercismService.RegisterCrittercism();
    try
    {
      // A ProxyClientException thrown anywhere in this block falls through to guest registration
      // when configuration allows it, with LoginMain.HandleLogin receiving that result.
      var payload = loginResult.GetResult<IUserSession>();

      var userService = RalteroApplication.Instance.GetRequiredService<IUserService>();

      userService.ActiveUser = userService.CreateUser(payload);

      RalteroApplication.Instance.AddService(typeof(IAccountServices), new GuestAccountServices());
      RalteroApplication.Instance.AddService(
        typeof(IRalteroService), new Raltero.Core.Services.RalteroService());

      RalteroApplication.Instance.AddService(
        typeof(IStoreService), new Raltero.Core.Services.StoreService(payload));

      if (CoinsPurchaseUI.Inst)
        CoinsPurchaseUI.Inst.RestartCoinPurchaseUI();

      // if boosts not supported, this will do nothing.  We need to call this to initialize boosts
      IBoostPurchaseService boostService = new Raltero.Core.Services.BoostPurchaseService();
      boostService.PurchaseHelper = new BoostPurchaseHelper();
      RalteroApplication.Instance.AddService(typeof (IBoostPurchaseService), boostService);
    }
    catch (ProxyClientException)
    {
      if (RalteroApplication.Instance.RalteroConfiguration.AllowGuestModeRegistration)
      {
        var accountServices = RalteroApplication.Instance.GetRequiredService<IAccountServices>();
        accountServices.RegisterGuestUser(new AsyncResultHandler(LoginMain.HandleLogin));
      }
      else
      {
        UnityEngine.Debug.LogWarning("guest login failed and guest mode registeration not allowed");
      }
    }
  }

	public static long GetUniqueMacAddress()
	{
		long macAddr;
		do
		{
			var buf = new byte[8];
			var random = new RNGCryptoServiceProvider();
			random.GetBytes(buf);
			// Keeps the low 48 bits of 8 random bytes and redraws while the value is below
			// 0x100000000000, so the result always has a nonzero bit among the top four of its 48.
			macAddr = BitConverter.ToInt64(buf, 0) & 0xFFFFFFFFFFFF;
		} while(macAddr < 0x100000000000);

		return macAddr;
	}
}
