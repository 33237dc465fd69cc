// The start: plays the Unity player's part (paths, server stand-ins, the first scene, the loop at a fixed step,
// the player's screen and touch as typed commands) and lets the game's own code do the rest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Program
{
    const float FrameTime = 1f / 30f;

    public static int Main(string[] args)
    {
        Application.SetDataFolder(Path.Combine(Directory.GetCurrentDirectory(), "PlayerData"));
        Resources.Folders.Add(Path.Combine(AppContext.BaseDirectory, "Resources"));
        string platformUrl = PlatformServer.Start();
        Environment.SetEnvironmentVariable(Raltero.Network.ClientContext.ProxyServerUrlSetting, platformUrl);
        Environment.SetEnvironmentVariable(Raltero.Network.ClientContext.SecretKeySetting, "player");
        Raltero.Utils.CryptoUtility.Certificate = X509CertificateLoader.LoadCertificate(PlatformServer.Certificate);
        Debug.Log("Player: platform server stand-in at " + platformUrl);
        string gameUrl = GameServer.Start();
        Environment.SetEnvironmentVariable(GAENetwork.ServerUrlSetting, gameUrl);
        Debug.Log("Player: game server stand-in at " + gameUrl);

        LoadFirstScene();
        Wait(1f);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
            switch (words[0])
            {
                case "look":
                    Look();
                    break;
                case "tap":
                    Tap(arg);
                    Wait(0.5f);
                    break;
                case "wait":
                    float seconds;
                    Wait(float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds) ? seconds : 1f);
                    break;
                case "quit":
                    Quit();
                    return 0;
                default:
                    Console.WriteLine("commands: look, tap <object>, wait <seconds>, quit");
                    break;
            }
        }
        Quit();
        return 0;
    }

    // The first scene: what the game does when it starts standalone.
    static void LoadFirstScene()
    {
        UnityEditorUtils.SetupRalteroAPIServices();
        var services = new List<string>();
        foreach (Type service in Raltero.Api.RalteroApplication.Instance.Services)
            services.Add(service.Name);
        Debug.Log("Player: services registered: " + string.Join(", ", services));
    }

    // Runs the frames of that many seconds, each taking its time as the player's do, so that answers from the network come in.
    static void Wait(float seconds)
    {
        int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
        for (int i = 0; i < frames; i++)
        {
            PlayerLoop.RunFrames(1, FrameTime);
            System.Threading.Thread.Sleep((int)(FrameTime * 1000));
        }
    }

    static void Quit()
    {
        PlayerLoop.Quit();
        PlatformServer.Stop();
        GameServer.Stop();
    }

    static GameObject[] ActiveObjects()
    {
        return UnityEngine.Object.FindObjectsOfType<GameObject>();
    }

    static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    // Lists the active objects with the texts their components show.
    static void Look()
    {
        var lines = new List<string>();
        foreach (GameObject go in ActiveObjects())
        {
            string texts = string.Empty;
            foreach (Component c in go.GetComponents<Component>())
            {
                PropertyInfo text = c == null ? null : c.GetType().GetProperty("text", typeof(string));
                string value = text != null && text.CanRead ? text.GetValue(c, null) as string : null;
                if (!string.IsNullOrEmpty(value))
                    texts += " \"" + value.Replace("\n", " ") + "\"";
            }
            lines.Add(PathOf(go.transform) + texts);
        }
        lines.Sort(StringComparer.Ordinal);
        Console.WriteLine(lines.Count + " active objects:");
        foreach (string l in lines)
            Console.WriteLine("  " + l);
    }

    // A touch on the named object (its name or its path): pointer down, then its click handlers, else its OnClick method.
    static void Tap(string name)
    {
        GameObject target = null;
        foreach (GameObject go in ActiveObjects())
        {
            if (go.name == name || PathOf(go.transform) == name)
            {
                target = go;
                break;
            }
        }
        if (target == null)
        {
            Console.WriteLine("no active object named " + name);
            return;
        }
        var touch = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(target, touch, ExecuteEvents.pointerDownHandler);
        if (!ExecuteEvents.Execute(target, touch, ExecuteEvents.pointerClickHandler))
        {
            target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }
        Console.WriteLine("tapped " + PathOf(target.transform));
    }
}
