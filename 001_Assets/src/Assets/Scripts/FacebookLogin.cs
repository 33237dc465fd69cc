/*
 * Runs Facebook login in three steps. It initialises the SDK once, logs in with the permissions in
 * facebookLoginScope unless a session exists, then loads the /me profile into the static me field.
 * Callers get SUCCESS, ERROR or CANCEL through the callback, and onFacebookLogin fires only after
 * a fresh profile fetch succeeds.
 */
using System;
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;

public static class FacebookLogin {
    public static List<string> facebookLoginScope = new List<string>() { "public_profile", "email", "user_friends" };
    public static event Action onFacebookLogin;
    static bool init = false;
    public static FacebookAPI.FbGetMeResult me;

    public static void LoginWithFacebook(Action<FacebookLoginResult> callback) {
        if (init) {
            _Login(callback);
        } else {
            FB.Init(() => {
                // If init was already set by another pending call, this completion is ignored,
                // including its callback.
                if (init == false) {
                    init = true;
                    _Login(callback);
                }
            });
        }
    }

    static void _Login(Action<FacebookLoginResult> callback) {
		if (FB.IsLoggedIn) {
            _GetMe(callback);
            return;
        }
        FB.LogInWithReadPermissions(facebookLoginScope, (ILoginResult result) => {
			if (FB.IsLoggedIn) {
				TripeaksAnalyticsV2.SentFtueEvent("facebook_sdk_login");
				_GetMe(callback);
			}
			else if (result.Error != null) {
				Debug.LogError("Facebook.login error: " + result.Error);
				callback(FacebookLoginResult.ERROR);
			} 
			else {
				callback(FacebookLoginResult.CANCEL);
			}
        });
    }

    static void _GetMe(Action<FacebookLoginResult> callback) {
        // Refetches when nothing is cached, when the cached id differs from the current token's
        // user id (for example after switching accounts), or when firstName is missing. Otherwise
        // it reports SUCCESS at once without firing onFacebookLogin.
        if (me == null || FacebookAPI.SafeUserId != me.id || me.firstName == null) {
            FacebookAPI.Me((meResult) => {
                if (meResult.HasError()) {
                    Debug.LogError("Facebook.me error: " + meResult.error);
                    callback(FacebookLoginResult.ERROR);
                } else {
                    me = meResult;
                    callback(FacebookLoginResult.SUCCESS);
                    if (onFacebookLogin != null) {
                        onFacebookLogin();
                    }
                }
            });
        } else {
            callback(FacebookLoginResult.SUCCESS);
        }
    }
}
