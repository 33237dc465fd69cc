using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

// The game server's client: JSON requests to paths under the server's base address, answered into the caller's model.
public class GAENetwork
{
    // The game server's base address is a setting of the environment the game runs in.
    public const string ServerUrlSetting = "GAE_SERVER_URL";

    static readonly float[] DefaultTimeouts = new float[] { 30f };

    private static GAENetwork inst;
    public static GAENetwork Inst
    {
        get
        {
            if (inst == null)
            {
                inst = new GAENetwork();
            }

            return inst;
        }
    }

    // A GET when body is null, otherwise a POST of the body as JSON (a string body is JSON already).
    public CoroutineHandle NetworkRequest<T>(string url, object body, Delegates.Action<BaseNetworkResponse> handler, string signature = null)
    {
        return NetworkRequestV2<T>(url, body, handler, null, signature);
    }

    // As NetworkRequest; each entry of timeouts is one attempt with that many seconds to answer
    // (an attempt that times out or cannot reach the server is tried again with the next one).
    public CoroutineHandle NetworkRequestV2<T>(string url, object body, Delegates.Action<BaseNetworkResponse> handler, float[] timeouts, string signature)
    {
        return UpdateMgr.InstGuaranteed.StartSequence(DoRequest<T>(url, body, handler, timeouts ?? DefaultTimeouts, signature), SequenceType.RealTime);
    }

    private IEnumerator DoRequest<T>(string url, object body, Delegates.Action<BaseNetworkResponse> handler, float[] timeouts, string signature)
    {
        string fullUrl = GetUrl(url);
        byte[] postData = null;
        if (body != null)
        {
            postData = Encoding.UTF8.GetBytes(body as string ?? JsonConvert.SerializeObject(body));
        }
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Content-Type"] = "application/json";
        headers["Accept"] = "application/json";
        if (signature != null)
        {
            headers["signature"] = signature;
        }

        BaseNetworkResponse response = null;
        for (int attempt = 0; attempt < timeouts.Length && response == null; attempt++)
        {
            float startTime = Time.realtimeSinceStartup;
            using (WWW www = postData != null ? new WWW(fullUrl, postData, headers) : new WWW(fullUrl, null, headers))
            {
                while (!www.isDone && Time.realtimeSinceStartup - startTime < timeouts[attempt])
                {
                    yield return null;
                }

                if (!www.isDone)
                {
                    if (attempt == timeouts.Length - 1)
                    {
                        response = Failure(GAENetworkError.TIMEOUT_ERROR_CODE, null);
                    }
                }
                else if (www.error != null && www.bytes.Length == 0)
                {
                    if (attempt == timeouts.Length - 1)
                    {
                        response = Failure(GAENetworkError.NO_INTERNET, www.error);
                    }
                }
                else if (www.error != null)
                {
                    response = Failure(GetErrorCode(www.text), www.text);
                }
                else
                {
                    response = Decode<T>(www.text);
                }
            }
        }

        if (handler != null)
        {
            handler(response);
        }
    }

    private static string GetUrl(string url)
    {
        if (url.StartsWith("http://") || url.StartsWith("https://"))
        {
            return url;
        }
        string baseUrl = Environment.GetEnvironmentVariable(ServerUrlSetting) ?? string.Empty;
        return baseUrl.TrimEnd('/') + "/" + url.TrimStart('/');
    }

    private static BaseNetworkResponse Decode<T>(string text)
    {
        if (typeof(T) == typeof(string))
        {
            return new BaseNetworkResponse { success = true, response = text };
        }
        try
        {
            return new BaseNetworkResponse { success = true, response = JsonConvert.DeserializeObject<T>(text) };
        }
        catch (JsonException)
        {
            return Failure(GAENetworkError.UNKNOWN_ERROR_CODE, text);
        }
    }

    // The server's error code from a refused request's answer (its meta_info.status).
    private static string GetErrorCode(string text)
    {
        try
        {
            GAEMetaDataModel model = JsonConvert.DeserializeObject<GAEMetaDataModel>(text);
            if (model != null && model.meta_info != null && !string.IsNullOrEmpty(model.meta_info.status))
            {
                return model.meta_info.status;
            }
        }
        catch (JsonException)
        {
        }
        return GAENetworkError.UNKNOWN_ERROR_CODE;
    }

    private static BaseNetworkResponse Failure(string code, string text)
    {
        return new BaseNetworkResponse { success = false, error = code, response = text };
    }
}
