/*
 * Builds the chat HTTP calls under the "messages" path and sends each through Request, which hands
 * it to GAENetwork.NetworkRequestV2. PostMessage and UpdateLastRead send a body dictionary, while
 * GetMessages puts everything in the query string and sends no body. Request turns both transport
 * failures and error metadata inside a successful response into a GAENetworkError and passes
 * default(T) to the handler in those cases.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ChatNetwork
{
    private static ChatNetwork inst;

    public static ChatNetwork Inst {
        get { if (inst == null) {
                inst = new ChatNetwork();
            }
            return inst;
        }
        // The setter lets the shared instance be replaced.
        set { inst = value; }
    }

    static string CHAT_BASE_URL = "messages";

    public void PostMessage(string userId_, string facebookId_, string picId_, string username_, string conversationId_, string clientTmpMsgId, string message_, Delegates.Action<ChatMessageModel, GAENetworkError> handler)
    {
        string urlPath = CHAT_BASE_URL;
        Dictionary<string, object> body = new Dictionary<string, object>();
        body.Add("userId", userId_);
        body.Add("username", username_);
        body.Add("conversationId", conversationId_);
        body.Add("message", message_);
        body.Add("picId", picId_);
        body.Add("clientTmpMsgId", clientTmpMsgId);
        // facebookId is sent only when present; every other field is always added, even when null.
        if (facebookId_ != null)
        {
            body.Add("facebookId", facebookId_);
        }
        this.Request<ChatMessageModel>(urlPath, body, handler);
    }

    public void UpdateLastRead(string userId_, string conversationId_, string msgId_, Delegates.Action<PlayerLastReadMsgModel, GAENetworkError> handler) 
    {
        string urlPath = CHAT_BASE_URL + "/lastread";
        Dictionary<string, object> body = new Dictionary<string, object>();
        body.Add("userId", userId_);
        body.Add("msgId", msgId_);
        body.Add("conversationId", conversationId_);
        this.Request<PlayerLastReadMsgModel>(urlPath, body, handler);
    }

    public void GetMessages(string conversationId_, string userId_, Delegates.Action<ChatMessagesPagingModel, GAENetworkError> handler, 
                            string cursorStr = null, bool latestOnly = false, int limit = 25, string lastMsgId = null) {
        // string.Format writes a null cursorStr or lastMsgId as an empty value, and latestOnly
        // appears as True or False.
        string urlParameter = string.Format("messages?conversationId={0}&userId={1}&cursorStr={2}&limit={3}&latestOnly={4}&lastMsgId={5}", 
            conversationId_, userId_, cursorStr, limit, latestOnly.ToString(), lastMsgId);

        // This path is passed in Request's signature argument, not in the url.
        string relativePath = "/tripeaks/" + CHAT_BASE_URL;
        this.Request<ChatMessagesPagingModel>(urlParameter, null, handler, relativePath);
    }

    public void Request<T>(string url, Dictionary<string, object> body, Delegates.Action<T, GAENetworkError> handler = null, string signature = null) where T : GAEMetaDataModel
    {
        GAENetwork.Inst.NetworkRequestV2<T>(url, body, response => {
            if (!response.success)
            {
                // Transport failure: the error is reported before the handler runs and carries the
                // response text when there is one.
                GAENetworkError error = new GAENetworkError(response.error, response.response == null ? null : response.response.ToString());
                error.Report();

                if (handler != null) {
                    handler((T)default(T), error);
                }
            }
            else
            {
                T result = (T) response.response;

                // A successful transport can still hold a server-side error in its metadata;
                // TryCreateFromMetaInfo gives null when there is none.
                GAENetworkError gaeError = GAENetworkError.TryCreateFromMetaInfo(result);
                if (gaeError != null) {
                    if (handler != null) {
                        handler((T)default(T), gaeError);
                    }
                }
                else {
                    if (handler != null) {
                        handler(result, null);
                    }
                }
            }
        }, null, signature);
    }
}
