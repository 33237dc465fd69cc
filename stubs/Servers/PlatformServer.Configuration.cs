// Stands in for the Raltero platform's configuration, audience cohorts, analytics intake and CDN (a folder it serves), on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using MiniJSON;

public static partial class PlatformServer
{
    // The platform's settings for this game (the configuration every client gets, the cohorts every user is in), beside the server.
    public const string DataFile = "PlatformServer.Configuration.json";

    // The folder served under cdn/ (the game's sideloading manifest and assets), beside the server.
    public const string CdnFolder = "Cdn";

    static Dictionary<string, object> Data(string key)
    {
        string file = Path.Combine(AppContext.BaseDirectory, DataFile);
        var data = File.Exists(file) ? Json.Deserialize(File.ReadAllText(file)) as Dictionary<string, object> : null;
        return data != null && data.ContainsKey(key) ? (Dictionary<string, object>)data[key] : new Dictionary<string, object>();
    }

    static string BaseUrl
    {
        get
        {
            foreach (string prefix in listener.Prefixes)
            {
                return prefix;
            }
            return null;
        }
    }

    // The configuration, with the CDN at the folder this server serves.
    static Dictionary<string, object> Configuration()
    {
        var configuration = Data("configuration");
        configuration["cdn_url"] = BaseUrl + "cdn";
        return new Dictionary<string, object> { { "configuration", configuration } };
    }

    static Dictionary<string, object> Cohorts()
    {
        return new Dictionary<string, object> { { "cohorts", Data("cohorts") } };
    }

    // A game's analytic event: kept (Posted) and told, as the platform's event stream shows it.
    static Dictionary<string, object> ReportAnalytic(string username, Dictionary<string, object> parameters)
    {
        var data = parameters.ContainsKey("data") ? parameters["data"] as Dictionary<string, object> : null;
        Console.WriteLine("PlatformServer: analytic {0} {1}/{2}/{3}{4}", username ?? "-", GetString(parameters, "class"), GetString(parameters, "type"), GetString(parameters, "verb"),
            data != null && data.Count > 0 ? " " + Json.Serialize(data) : string.Empty);
        return Ack();
    }

    // A GET under cdn/: the served folder's file, else 404.
    static void Serve(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath.TrimStart('/');
        string file = path.StartsWith("cdn/") ? Path.Combine(AppContext.BaseDirectory, CdnFolder, WebUtility.UrlDecode(path.Substring(4))) : null;
        bool found = file != null && !file.Contains("..") && File.Exists(file);
        Console.WriteLine("PlatformServer: GET {0} -> {1}", path, found ? 200 : 404);
        try
        {
            context.Response.StatusCode = found ? 200 : 404;
            byte[] data = found ? File.ReadAllBytes(file) : new byte[0];
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
        catch (Exception)
        {
        }
    }
}
