/*
 * Wraps Facebook Graph API calls that read the current user's profile, read the user's app
 * requests and delete an object by id. Each call turns the raw IGraphResult into a small result
 * class and passes it to a callback. Every result derives from FbAPIBaseResult. Its error field
 * holds the Graph error string, or JSON_DESERIALIZATION_ERROR when the response dictionary is
 * missing or lacks the expected shape. App-request responses are parsed by nested static
 * Deserialize methods, from the list down to FbAppRequest and FbNameId. A null Graph result only
 * logs a warning and yields a result with no error and no data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

public static class FacebookAPI {

    public static readonly string APP_ID = "YOUR_FACEBOOK_APP_ID";

    /// <summary>
    /// Get current fb user id. return null if not available
    /// </summary>
    public static string SafeUserId {
        get {
            AccessToken token = AccessToken.CurrentAccessToken;
			return token != null ? token.UserId : null;
        }
    }


    /// <summary>
    /// Get current fb access token string. return null if not available
    /// </summary>
    public static string SafeTokenString {
        get {
            AccessToken token = AccessToken.CurrentAccessToken;
            return token != null ? token.TokenString : null;
        }
    }

    /// <summary>
    /// Error value set when the Graph response has no parsed dictionary or lacks the expected data.
    /// Comparing against it tells parse failures apart from Graph errors.
    /// </summary>
    public static readonly string JSON_DESERIALIZATION_ERROR = "JSON_DESERIALIZATION_ERROR";


    /// <summary>
    /// Fb /me endpoint.
    /// </summary>
    /// <param name="callback"></param>
    public static void Me(Action<FbGetMeResult> callback) {
        // Each field is copied only if its key appears in the response, so absent keys leave the
        // field null. name is requested but not copied into the result.
        FB.API("/me?fields=name,first_name,last_name,email", HttpMethod.GET, (IGraphResult r) => {
            FbGetMeResult result = new FbGetMeResult();
            if (r == null) {
                TPL.Warn("Failed to reteive result from Facebook.", TPL.Topic.FACEBOOK, true);
                callback(result);
                return;
            } else if (!string.IsNullOrEmpty(r.Error)) {
                result.error = r.Error;
                callback(result);
                return;
            }
            // ResultDictionary is null when the raw body could not be parsed. That case sets the
            // deserialization error and still calls back once.
            IDictionary<string, object> dic = r.ResultDictionary;
            if (dic == null) {
                Debug.LogError("FacebookMeResult could not be deserialized: " + r.RawResult);
                result.error = FacebookAPI.JSON_DESERIALIZATION_ERROR;
            } else {
                // A missing id is only logged, so a result can have no error and a null id.
                if (dic.ContainsKey("id")) {
                    result.id = dic["id"].ToString();
                } else {
                    Debug.LogWarning("facebook: could not get id from API.me request");
                }
                if (dic.ContainsKey("first_name")) {
                    result.firstName = dic["first_name"].ToString();
                }
                if (dic.ContainsKey("last_name")) {
                    result.lastName = dic["last_name"].ToString();
                }
                if (dic.ContainsKey("email")) {
                    result.email = dic["email"].ToString();
                }
            }
            callback(result);
        });
    }
    /// <summary>
    /// Fb /me/apprequests endpoint.
    /// </summary>
    /// <param name="callback"></param>
    public static void GetMeApprequests(Action<FbGetMeApprequestsResult> callback) {
        // Graph errors are passed through as the error string. Otherwise parsing is delegated to
        // FbGetMeApprequestsResult.Deserialize.
        FB.API("/me/apprequests", HttpMethod.GET, (IGraphResult r) => {
            if (r == null) {
                TPL.Warn("Failed to reteive result from Facebook.", TPL.Topic.FACEBOOK, true);
                callback(new FbGetMeApprequestsResult());
                return;
            } else if (!string.IsNullOrEmpty(r.Error)) {
                callback(new FbGetMeApprequestsResult { error = r.Error });
                return;
            }
            callback(FbGetMeApprequestsResult.Deserialize(r));
        });
    }

    public static void DeleteId(string id, Action<FbAPIBaseResult> callback) {
        // id is used as the whole Graph path for the DELETE call. The result carries only an error
        // string, which is empty on success.
        FB.API(id, HttpMethod.DELETE, (IGraphResult r) => {
            FbAPIBaseResult result = new FbAPIBaseResult();
            if (r == null) {
                TPL.Warn("Failed to reteive result from Facebook.", TPL.Topic.FACEBOOK, true);
            }
            else if (!string.IsNullOrEmpty(r.Error)) {
                result.error = r.Error;
            }
            callback(result);
        });
    }

    public class FbAPIBaseResult {
        public string error;
        /// <summary>
        /// Null and empty both count as no error.
        /// </summary>
        public bool HasError() { return !string.IsNullOrEmpty(error); }
    }

    public class FbGetMeResult : FbAPIBaseResult {
        public string id;
        public string email;
        public string firstName;
        public string lastName;
    }

    public class FbGetMeApprequestsResult : FbAPIBaseResult {
        public FbAppRequest[] data;

        /// <summary>
        /// Sets the deserialization error when the dictionary is null, has no data key, or data is
        /// not a List&lt;object&gt;. Otherwise it builds one array slot per list item, and an item
        /// that is not a Dictionary&lt;string, object&gt; becomes a null slot.
        /// </summary>
        public static FbGetMeApprequestsResult Deserialize(IGraphResult r) {
            FbGetMeApprequestsResult result = new FbGetMeApprequestsResult();
            IDictionary<string, object> dic = r.ResultDictionary;
            if (dic == null) {
                Debug.LogError("FbGetMeApprequestsResult could not be deserialized: " + r.RawResult);
                result.error = FacebookAPI.JSON_DESERIALIZATION_ERROR;
            } else if (dic.ContainsKey("data")) {
                List<object> list = dic["data"] as List<object>;
                if (list == null) {
                    result.error = FacebookAPI.JSON_DESERIALIZATION_ERROR;
                } else {
                    result.data = new FbAppRequest[list.Count];
                    for (int i = 0; i < list.Count; i++) {
                        Dictionary<string, object> dictionary = list[i] as Dictionary<string, object>;
                        result.data[i] = FbAppRequest.Deserialize(dictionary);
                    }
                }
            } else {
                result.error = FacebookAPI.JSON_DESERIALIZATION_ERROR;
            }
            return result;
        }
    }


    public class FbAppRequest {
        public string id;
        public FbNameId application;
        public FbNameId from;
        public FbNameId to;
        public string data;
        public string message;
        public DateTime createdTime;

        /// <summary>
        /// Returns null for a null dictionary. String fields use as, so non-string values become
        /// null. created_time is parsed with DateTime.Parse, which throws on text it cannot read,
        /// and it stays at the default DateTime when the key is absent.
        /// </summary>
        public static FbAppRequest Deserialize(Dictionary<string, object> ht) {
            if (ht == null) {
                return null;
            }
            FbAppRequest obj = new FbAppRequest();
            if (ht.ContainsKey("id")) {
                obj.id = ht["id"] as string;
            }
            if (ht.ContainsKey("application")) {
                obj.application = FbNameId.Deserialize(ht["application"] as Dictionary<string, object>);
            }
            if (ht.ContainsKey("from")) {
                obj.from = FbNameId.Deserialize(ht["from"] as Dictionary<string, object>);
            }
            if (ht.ContainsKey("to")) {
                obj.to = FbNameId.Deserialize(ht["to"] as Dictionary<string, object>);
            }
            if (ht.ContainsKey("data")) {
                obj.data = ht["data"] as string;
            }
            if (ht.ContainsKey("message")) {
                obj.message = ht["message"] as string;
            }
            if (ht.ContainsKey("created_time")) {
                obj.createdTime = DateTime.Parse(ht["created_time"].ToString());
            }
            return obj;
        }
    }

    public class FbNameId {
        public string id;
        public string name;

        /// <summary>
        /// Same rules as FbAppRequest.Deserialize: null in gives null out, and non-string id or
        /// name values become null.
        /// </summary>
        public static FbNameId Deserialize(Dictionary<string, object> ht) {
            if (ht == null) {
                return null;
            }
            FbNameId obj = new FbNameId();
            if (ht.ContainsKey("id")) {
                obj.id = ht["id"] as string;
            }
            if (ht.ContainsKey("name")) {
                obj.name = ht["name"] as string;
            }
            return obj;
        }
    }
}
