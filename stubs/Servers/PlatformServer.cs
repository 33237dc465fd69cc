// Stands in for the Raltero platform's proxy server (what ProxyClient and ProxyClientPlus post to), on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MiniJSON;

public static partial class PlatformServer
{
    // The secret key the requests are signed with, shared with the client through the environment.
    public const string SecretKeySetting = "RALTERO_PROXY_SECRET_KEY";

    // The seconds after its start that the server is down (it drops every request), from the environment.
    public const string DownSetting = "PLATFORM_SERVER_DOWN";

    public const int InvalidRequest = 400;
    public const int InvalidSession = 401;
    public const int InvalidSignature = 403;
    public const int UnknownMethod = 404;
    public const int InvalidCredentials = 410;
    public const int UsernameTaken = 411;
    public const int InsufficientFunds = 412;
    public const int NotFound = 413;
    public const int ReceiptNotVerified = 414;

    class User
    {
        public long Id;
        public string Username;
        public string Password;
        public string Email;
        public string Context;
        public long Balance;
        public string LastLogin;
        public Dictionary<string, object> CloudData = new Dictionary<string, object>();
        public Dictionary<string, object> RestData = new Dictionary<string, object>();
    }

    class ProxyException : Exception
    {
        public ProxyException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }

    static readonly object sync = new object();
    static HttpListener listener;
    static Dictionary<string, User> users;
    static Dictionary<string, User> sessions;
    static Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> posted;
    static List<Dictionary<string, object>> tokenOffers;
    static long nextUserId;
    static RSA key;
    static byte[] certificate;
    static DateTime downUntil;

    // The platform certificate (DER) whose public key the client encrypts passwords with; the server holds its private key.
    public static byte[] Certificate
    {
        get
        {
            lock (sync)
            {
                if (certificate == null)
                {
                    key = RSA.Create(2048);
                    var request = new CertificateRequest("CN=Raltero Platform Stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    using (var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10)))
                    {
                        certificate = cert.Export(X509ContentType.Cert);
                    }
                }
                return certificate;
            }
        }
    }

    // Starts the server on a free loopback port and returns its base URL.
    public static string Start()
    {
        Stop();
        lock (sync)
        {
            users = new Dictionary<string, User>(StringComparer.InvariantCultureIgnoreCase);
            sessions = new Dictionary<string, User>();
            posted = new Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>();
            tokenOffers = new List<Dictionary<string, object>>();
            nextUserId = 1000;
            downUntil = DateTime.UtcNow.AddSeconds(Convert.ToDouble(Environment.GetEnvironmentVariable(DownSetting) ?? "0", System.Globalization.CultureInfo.InvariantCulture));
        }
        string url;
        listener = LoopbackListener.Start("PlatformServer", Answer, out url);
        return url;
    }

    public static void Stop()
    {
        if (listener != null)
        {
            listener.Close();
            listener = null;
        }
    }

    // Adds a token bundle (product_id, purchase_amount, paid_tokens, free_tokens, total_tokens, display_description ...)
    // to the offers; the offers start empty.
    public static void AddTokenOffer(Dictionary<string, object> bundle)
    {
        lock (sync)
        {
            tokenOffers.Add(bundle);
        }
    }

    // What was posted to a method by a user (the request's parameters, in order); empty if nothing.
    public static IList<Dictionary<string, object>> Posted(string method, string username)
    {
        lock (sync)
        {
            Dictionary<string, List<Dictionary<string, object>>> byUser;
            List<Dictionary<string, object>> list;
            if (posted != null && posted.TryGetValue(method, out byUser) && byUser.TryGetValue(username ?? string.Empty, out list))
            {
                return list.ToArray();
            }
            return new Dictionary<string, object>[0];
        }
    }

    static void Answer(HttpListenerContext context)
    {
        if (DateTime.UtcNow < downUntil)
        {
            context.Response.Abort();
            return;
        }
        if (context.Request.HttpMethod == "GET")
        {
            Serve(context);
            return;
        }
        string body;
        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }
        var response = new Dictionary<string, object>();
        string method = null;
        string username = null;
        try
        {
            response["result"] = Handle(ParseForm(body), ref method, ref username);
        }
        catch (ProxyException e)
        {
            response["error"] = e.Message;
            response["errorCode"] = e.Code;
        }
        catch (Exception e)
        {
            response["error"] = "Invalid request: " + e.Message;
            response["errorCode"] = InvalidRequest;
        }
        Console.WriteLine("PlatformServer: {0} {1} -> {2}", method ?? "-", username ?? "-", response.ContainsKey("errorCode") ? response["errorCode"] + " " + response["error"] : "ok");
        byte[] data = Encoding.UTF8.GetBytes(Json.Serialize(response));
        try
        {
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
        catch (Exception)
        {
        }
    }

    static Dictionary<string, string> ParseForm(string body)
    {
        var form = new Dictionary<string, string>();
        foreach (var pair in body.Split('&'))
        {
            if (pair.Length == 0)
            {
                continue;
            }
            int eq = pair.IndexOf('=');
            string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            form[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
        return form;
    }

    static object Handle(Dictionary<string, string> form, ref string method, ref string username)
    {
        string ralteroJson;
        if (!form.TryGetValue("raltero_request", out ralteroJson))
        {
            throw new ProxyException(InvalidRequest, "Missing raltero_request");
        }
        var request = Json.Deserialize(ralteroJson) as Dictionary<string, object>;
        if (request == null || !(request.ContainsKey("method") && request.ContainsKey("timestamp")))
        {
            throw new ProxyException(InvalidRequest, "Malformed raltero_request");
        }
        method = request["method"] as string;
        string sessionId = request.ContainsKey("session_id") ? request["session_id"] as string : null;
        string gameJson;
        form.TryGetValue("game_request", out gameJson);
        string signature;
        form.TryGetValue("signature", out signature);
        if (!string.Equals(signature, Sign(gameJson, ralteroJson, sessionId, request["timestamp"]), StringComparison.OrdinalIgnoreCase))
        {
            throw new ProxyException(InvalidSignature, "Invalid signature");
        }

        string context = request.ContainsKey("context") ? request["context"] as string : null;
        var parameters = (request.ContainsKey("params") ? request["params"] as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
        username = GetString(parameters, "username");
        lock (sync)
        {
            User user = null;
            if (sessionId != null && !sessions.TryGetValue(sessionId, out user))
            {
                throw new ProxyException(InvalidSession, "Invalid or expired session");
            }
            if (user != null)
            {
                username = user.Username;
            }
            Keep(method, username, parameters);
            return Dispatch(method, context, user, parameters);
        }
    }

    // The signature the client computes: MD5 of the posted requests and the auth string (secret key, session id,
    // timestamp), signed with HMAC-SHA256 keyed by the auth string.
    static string Sign(string gameJson, string ralteroJson, string sessionId, object timestamp)
    {
        var input = new StringBuilder();
        if (gameJson != null)
        {
            input.AppendFormat("game_request={0}&", gameJson);
        }
        input.AppendFormat("raltero_request={0}&", ralteroJson);
        string auth = (Environment.GetEnvironmentVariable(SecretKeySetting) ?? string.Empty) + sessionId + timestamp;
        string md5 = Hex(MD5.HashData(Encoding.UTF8.GetBytes(input.ToString() + auth)));
        using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(auth)))
        {
            return Hex(hmac.ComputeHash(Encoding.UTF8.GetBytes(md5)));
        }
    }

    static string Hex(byte[] bytes)
    {
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    static void Keep(string method, string username, Dictionary<string, object> parameters)
    {
        Dictionary<string, List<Dictionary<string, object>>> byUser;
        if (!posted.TryGetValue(method, out byUser))
        {
            posted[method] = byUser = new Dictionary<string, List<Dictionary<string, object>>>();
        }
        List<Dictionary<string, object>> list;
        if (!byUser.TryGetValue(username ?? string.Empty, out list))
        {
            byUser[username ?? string.Empty] = list = new List<Dictionary<string, object>>();
        }
        list.Add(parameters);
    }

    static object Dispatch(string method, string context, User user, Dictionary<string, object> parameters)
    {
        switch (method)
        {
            case "accountRegister":
                return Register(context, parameters);
            case "accountLogin":
                return Login(context, parameters);
            case "accountUpgradeWithRegister":
                return UpgradeWithRegister(Required(user), context, parameters);
            case "accountUpgradeWithLogin":
                Required(user);
                return Login(context, parameters);
            case "accountLogout":
                Required(user);
                foreach (var entry in new List<KeyValuePair<string, User>>(sessions))
                {
                    if (entry.Value == user)
                    {
                        sessions.Remove(entry.Key);
                    }
                }
                return Ack();
            case "forgotPassword":
                string email = GetString(parameters, "email");
                foreach (var known in users.Values)
                {
                    if (string.Equals(known.Email, email, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return Ack();
                    }
                }
                throw new ProxyException(NotFound, "No account with that email");
            case "getTokenBalance":
                return Balance(Required(user));
            case "adjustTokenBalance":
                Required(user);
                long adjustment = Convert.ToInt64(parameters["adjustment"]);
                if (user.Balance + adjustment < 0)
                {
                    throw new ProxyException(InsufficientFunds, "Insufficient funds");
                }
                user.Balance += adjustment;
                return Balance(user);
            case "getPromoStatus":
                Required(user);
                return new Dictionary<string, object> { { "header_msg", string.Empty }, { "oodles_balance", 0L }, { "promotions", new List<object>() } };
            case "getTokenOffers":
                Required(user);
                return new Dictionary<string, object> { { "tokenOffers", new List<object>(tokenOffers) } };
            case "getNewsfeed":
                return new Dictionary<string, object> { { "newsfeed", new List<object>() } };
            case "getConfiguration":
                return Configuration();
            case "getCohorts":
                return Cohorts();
            case "getAnnouncements":
                Required(user);
                return new Dictionary<string, object> { { "announcements", new List<object>() } };
            case "getLayoutContent":
                return new Dictionary<string, object> { { "content", new Dictionary<string, object>() } };
            case "getProduct":
                Required(user);
                string productId = GetString(parameters, "product_id");
                foreach (var offer in tokenOffers)
                {
                    if (GetString(offer, "product_id") == productId)
                    {
                        return new Dictionary<string, object> { { "product", offer }, { "product_type", "TokenBundle" } };
                    }
                }
                throw new ProxyException(NotFound, "Unknown product " + productId);
            case "purchaseTokens":
                Required(user);
                throw new ProxyException(ReceiptNotVerified, "Purchase receipt could not be verified");
            case "syncCloudData":
                return SyncCloudData(Required(user), parameters);
            case "RestPassThrough":
                return RestPassThrough(Required(user), parameters);
            case "reportAnalyticEvent":
                return ReportAnalytic(user != null ? user.Username : null, parameters);
            case "notifyError":
            case "notifyEvent":
            case "notifyDownload":
            case "notifyFirstLaunch":
            case "notifyPurchase":
            case "notifyRegister":
            case "notifyResume":
                return Ack();
            default:
                throw new ProxyException(UnknownMethod, "Unknown method " + method);
        }
    }

    static User Required(User user)
    {
        if (user == null)
        {
            throw new ProxyException(InvalidSession, "A session is required");
        }
        return user;
    }

    static Dictionary<string, object> Register(string context, Dictionary<string, object> parameters)
    {
        string username = GetString(parameters, "username");
        string password = GetString(parameters, "password");
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            throw new ProxyException(InvalidRequest, "Username and password are required");
        }
        if (users.ContainsKey(username))
        {
            throw new ProxyException(UsernameTaken, "Username is already taken");
        }
        var user = new User { Id = nextUserId++, Username = username, Password = Decrypt(password), Email = GetString(parameters, "email"), Context = context ?? "raltero" };
        users[username] = user;
        return CreateSession(user);
    }

    static Dictionary<string, object> Login(string context, Dictionary<string, object> parameters)
    {
        string username = GetString(parameters, "username");
        User user;
        if (username == null || !users.TryGetValue(username, out user))
        {
            if (GetString(parameters, "auto_create") != "1")
            {
                throw new ProxyException(InvalidCredentials, "Invalid username or password");
            }
            return Register(context, parameters);
        }
        if (GetString(parameters, "password") == null || user.Password != Decrypt(GetString(parameters, "password")))
        {
            throw new ProxyException(InvalidCredentials, "Invalid username or password");
        }
        return CreateSession(user);
    }

    static Dictionary<string, object> UpgradeWithRegister(User user, string context, Dictionary<string, object> parameters)
    {
        string username = GetString(parameters, "username");
        if (string.IsNullOrEmpty(username) || GetString(parameters, "password") == null)
        {
            throw new ProxyException(InvalidRequest, "Username and password are required");
        }
        if (GetString(parameters, "old_password") == null || user.Password != Decrypt(GetString(parameters, "old_password")))
        {
            throw new ProxyException(InvalidCredentials, "Invalid password");
        }
        if (users.ContainsKey(username) && users[username] != user)
        {
            throw new ProxyException(UsernameTaken, "Username is already taken");
        }
        users.Remove(user.Username);
        user.Username = username;
        user.Password = Decrypt(GetString(parameters, "password"));
        user.Email = GetString(parameters, "email");
        user.Context = context ?? "raltero";
        users[username] = user;
        return CreateSession(user);
    }

    static Dictionary<string, object> CreateSession(User user)
    {
        string sessionId = Guid.NewGuid().ToString("N");
        sessions[sessionId] = user;
        var userData = new Dictionary<string, object>
        {
            { "username", user.Username },
            { "email", user.Email },
            { "token_balance", user.Balance }
        };
        if (user.LastLogin != null)
        {
            userData["last_login_date"] = user.LastLogin;
        }
        user.LastLogin = DateTime.UtcNow.ToString("o");
        return new Dictionary<string, object>
        {
            { "user", userData },
            { "session", new Dictionary<string, object> { { "id", sessionId }, { "user_id", user.Id } } },
            { "cohorts", Data("cohorts") },
            { "userContext", user.Context }
        };
    }

    static Dictionary<string, object> Balance(User user)
    {
        return new Dictionary<string, object> { { "balance", user.Balance } };
    }

    static Dictionary<string, object> Ack()
    {
        return new Dictionary<string, object> { { "ack", 1L } };
    }

    static Dictionary<string, object> SyncCloudData(User user, Dictionary<string, object> parameters)
    {
        string key = GetString(parameters, "key");
        if (GetString(parameters, "action") == "PUT")
        {
            user.CloudData[key] = GetString(parameters, "payload");
        }
        object payload;
        user.CloudData.TryGetValue(key, out payload);
        return new Dictionary<string, object> { { "responsepayload", payload ?? string.Empty } };
    }

    static Dictionary<string, object> RestPassThrough(User user, Dictionary<string, object> parameters)
    {
        string url = GetString(parameters, "restmethodurl");
        switch (GetString(parameters, "action"))
        {
            case "PUT":
                var putParams = parameters["postparams"] as Dictionary<string, object>;
                user.RestData[url] = putParams != null ? putParams["putpayload"] : null;
                break;
            case "POST":
                user.RestData[url] = parameters["postparams"];
                break;
            case "DELETE":
                user.RestData.Remove(url);
                break;
        }
        object stored;
        user.RestData.TryGetValue(url, out stored);
        return new Dictionary<string, object> { { "restresponse", stored } };
    }

    // The password as the user typed it, from its encrypted form.
    static string Decrypt(string encrypted)
    {
        try
        {
            if (Certificate != null)
            {
                return Encoding.UTF8.GetString(key.Decrypt(Convert.FromBase64String(encrypted), RSAEncryptionPadding.Pkcs1));
            }
        }
        catch (Exception)
        {
        }
        throw new ProxyException(InvalidCredentials, "Password could not be decrypted");
    }

    static string GetString(Dictionary<string, object> parameters, string key)
    {
        object value;
        return parameters.TryGetValue(key, out value) && value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : null;
    }
}
