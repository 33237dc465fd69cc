/*
 * Runs a platform-native provider login and brings its answer back into the engine. Create
 * attaches this component to a new, uniquely named GameObject, and Unity's Start then begins a
 * coroutine that sends the login request to the platform along with that name. One of the public
 * OnProviderLoginResponse methods later records a status and response text. The coroutine polls
 * every 0.1 seconds until a response exists, reports the outcome through the client handler or the
 * login service, and then destroys its GameObject.
 */
using System;
using MiniJSON;
using Raltero.Api;
using Raltero.Network;
using Raltero.Utils;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace Raltero.Core.Services {
    /// <summary>
    /// Provides a mechanism for delegating logins to providers after the caller returns to the engine.
    /// </summary>
    internal class LoginResponder : MonoBehaviour {
        /// <summary>
        /// Shared counter to make unique names for this object.  
        /// </summary>
        private static int RequestId;

        private enum LoginStatus {
            Success,
            Cancelled,
            Failed
        }

        private LoginProviderType Provider {
            get;
            set;
        }

        private AsyncResultHandler ClientHandler {
            get;
            set;
        }

        private LoginStatus Status {
            get;
            set;
        }
        
        private string Response {
            get;
            set;
        }

        /// <summary>
        /// Called on initialization.
        /// </summary>
        void Start() {
            StartCoroutine(LoginWithProvider());
        }

        public static LoginResponder Create(LoginProviderType provider, AsyncResultHandler clientHandler) {
            Validation.CheckNotNull(clientHandler, "clientHandler");

            GameObject gameObject = new GameObject();
            // The counter is incremented before use, so the first object is named
            // "LoginResponder1", the next "LoginResponder2", and so on.
            gameObject.name = (typeof (LoginResponder)).Name + (++RequestId);
            LoginResponder responder = gameObject.AddComponent<LoginResponder>();
            responder.Provider = provider;
            responder.ClientHandler = clientHandler;
            return responder;
        }

        private IEnumerator LoginWithProvider() {
            INativeInterface nativeInterface = RalteroApplication.Instance.PlatformProvider;
            // The provider is sent as its lowercased enum name, together with this object's unique
            // name.
            nativeInterface.LoginWithProvider(Provider.ToString().ToLower(), gameObject.name);

            // The wait ends only when Response is non-null, so a callback that passes null leaves
            // the coroutine waiting.
            while (Response == null) {
                yield return new WaitForSeconds(0.1f);
            }

            switch (Status) {
                case LoginStatus.Success:
                    Dictionary<string, object> dict = Json.Deserialize(Response) as Dictionary<string, object>;

                    IExternalUserData externalUserData = new GigyaUserData(Provider, dict);
                    // On success the user data goes to the login service, and that service
                    // delivers the final result to ClientHandler.
                    RalteroApplication.Instance.GetRequiredService<ILoginService>().LoginExternal(
                        externalUserData, ClientHandler);
                    break;
                
                case LoginStatus.Cancelled:
                    ClientHandler(new AsyncCallResult(new LoginCancelledException()));
                    break;

                default:
                    // These defaults survive any parse or lookup failure. A plain "timeout"
                    // response gives code -1 and message "timeout". If only errorMessage is
                    // missing, the parsed code is kept and the message stays the raw text.
                    long errorCode = -1;
                    string errorMessage = Response;

                    try {
                        Dictionary<string, object> data = Json.Deserialize(Response) as Dictionary<string, object>;
                        errorCode = (long) data["errorCode"];
                        errorMessage = data["errorMessage"] as string;
                    } catch (Exception) {
                        // Catch exceptions that could originate from the JSON deserializing operation
                    }

                    // The long code is narrowed to int for the exception.
                    ClientHandler(new AsyncCallResult(new ProxyClientException((int) errorCode, errorMessage)));
                    break;
            }

            // The object is destroyed half a second after the handler has been called.
            Destroy(gameObject, 0.5f);
        }

        public void OnProviderLoginResponseSuccess(string response) {
            // Status is set before Response, so the polling loop never sees a response without its
            // status.
            Status = LoginStatus.Success;
            Response = response;
        }

        public void OnProviderLoginResponseCancelled(string response) {
            Status = LoginStatus.Cancelled;
            Response = response;
        }

        public void OnProviderLoginResponseFailed(string response) {
            Status = LoginStatus.Failed;
            Response = response;
        }
    }
}
