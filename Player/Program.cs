// The start: plays the Unity player's part (paths, server stand-ins, the first scene, the loop at a fixed step,
// the player's screen and touch as typed commands) and lets the game's own code do the rest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static partial class Program
{
    const float FrameTime = 1f / 30f;

    // The scene's objects that each feature's part of the scene (Player/Scene.*.cs) hangs its own on.
    static GameObject s_Prefabs;
    static TriPeaks s_Game;
    static HudBottomController s_HudBottom;

    public static int Main(string[] args)
    {
        string dataFolder = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData");
        Application.SetDataFolder(dataFolder);
        Resources.Folders.Add(Path.Combine(AppContext.BaseDirectory, "Resources"));
        string platformUrl = PlatformServer.Start();
        Environment.SetEnvironmentVariable(Raltero.Network.ClientContext.ProxyServerUrlSetting, platformUrl);
        Environment.SetEnvironmentVariable(Raltero.Network.ClientContext.SecretKeySetting, "player");
        Raltero.Utils.CryptoUtility.Certificate = X509CertificateLoader.LoadCertificate(PlatformServer.Certificate);
        Debug.Log("Player: platform server stand-in at " + platformUrl);
        string gameUrl = GameServer.Start(Path.Combine(dataFolder, "GameServer.json"));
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
                case "back":
                    Input.PressKey(KeyCode.Escape);
                    Wait(0.5f);
                    break;
                case "pause":
                case "resume":
                    PlayerLoop.Pause(words[0] == "pause");
                    Wait(0.5f);
                    break;
                case "type":
                    string[] field = arg.Split(new[] { ' ' }, 2);
                    TypeInto(field[0], field.Length > 1 ? field[1] : string.Empty);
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
                    Console.WriteLine("commands: look, tap <object>, type <object> <text>, back, pause, resume, wait <seconds>, quit");
                    break;
            }
        }
        Quit();
        return 0;
    }

    // The first scene of the build: its objects with the game's components, as the scene file holds them.
    // Each object is built inactive, its serialized fields set, then activated, so that Awake sees them.
    static void LoadFirstScene()
    {
        // The container hands the game its platform services before the scene, with the game in this scene
        // (no hub level to load after login) and its assets shipped with the player (no CDN).
        UnityEditorUtils.SetupRalteroAPIServices();
        Raltero.Api.RalteroApplication raltero = Raltero.Api.RalteroApplication.Instance;
        LoadPlatformServices();
        raltero.AddService(typeof(Raltero.Api.IGameService), new SameLevelGameService());
        raltero.AddService(typeof(IHubLevelDescriptorService), new HubLevel(SceneManager.GetActiveScene().name));
        var services = new List<string>();
        foreach (Type service in raltero.Services)
            services.Add(service.Name);
        Debug.Log("Player: services registered: " + string.Join(", ", services));

        GameObject camera = Create("Main Camera", null, typeof(Camera));
        camera.tag = "MainCamera";
        Activate(camera);
        Activate(Create("UpdateMgr", null, typeof(UpdateMgr)));
        Activate(Create("Text", null, typeof(Text)));
        GameObject prefabs = s_Prefabs = Create("Prefabs", null);
        GameObject globals = Create("TripeaksGlobals", null, typeof(TripeaksGlobals));
        globals.GetComponent<TripeaksGlobals>().risingTextPrefab = Create("RisingText", prefabs.transform, typeof(RisingTextFX), typeof(TextField)).GetComponent<RisingTextFX>();
        Activate(globals.GetComponent<TripeaksGlobals>().risingTextPrefab.gameObject);
        Activate(globals);
        Activate(Create("euInput", null, typeof(euInput)));
        Activate(Create("DialogueController", null, typeof(ContainerScripts.DialogueController)));

        Activate(Create("InputMgr", null, typeof(InputMgr)));
        Activate(Create("SeasonalController", null, typeof(SeasonalController)));
        Activate(Create("FlareMgr", null, typeof(FlareMgr)));

        // The deck's card prefab (its renderers as blank parts), kept under an inactive holder.
        Card card = Create("Card", prefabs.transform, typeof(Card)).GetComponent<Card>();
        Activate(Create("Anim", card.transform, typeof(Anim2dPlayer)));
        Activate(Create("CardMovement", card.transform));
        Activate(Create("numbers", card.numberRendererGO.transform, typeof(MeshRenderer)));
        Activate(Create("suits", card.suitRendererGO.transform, typeof(MeshRenderer)));
        card.cardFronts = Blanks(10);
        card.cardBacks = Blanks(3);
        Activate(card.gameObject);

        GameObject game = Create("TriPeaks", null, typeof(TriPeaks), typeof(TriPeaksActiveGameInfo), typeof(TriPeaksLoadPlayfield), typeof(TriPeaksDeco), typeof(TriPeaksCutSceneLoader));
        TriPeaks triPeaks = s_Game = game.GetComponent<TriPeaks>();
        triPeaks.cardPrefab = card;
        triPeaks.irisPrefab = Create("Iris", prefabs.transform, typeof(Iris)).GetComponent<Iris>();
        Activate(triPeaks.irisPrefab.gameObject);
        triPeaks.hudEventStates = Create("HudStates", game.transform, typeof(Ixviro.V1_1.EventStates)).GetComponent<Ixviro.V1_1.EventStates>();
        Activate(triPeaks.hudEventStates.gameObject);
        triPeaks.tikiGuy = Create("TikiGuy", game.transform, 1, typeof(Rig)).GetComponent<Rig>();
        Activate(triPeaks.tikiGuy.gameObject);
        triPeaks.starTimerUI = Create("StarTimer", game.transform, typeof(StarTimerUI)).GetComponent<StarTimerUI>();
        Activate(triPeaks.starTimerUI.gameObject);
        // its other parts, each with its own (the player's leaderboard entry, which opens the profile page; the rate prompt; the rank view …)
        Wire(triPeaks, 2);
        triPeaks.playerInfo.gameObject.AddComponent<ProfilePageHelper>();
        Activate(game);
        Activate(Create("Cards", null, typeof(CachedCards)));
        GameObject hudObject = Create("HUD", null, typeof(TriPeaksHUD), typeof(TriPeaksRalteroButtons), typeof(TriPeaksWildUI), typeof(TriPeaksTutorial));
        // the streak meter: its animation with the three bars, beside the bar it scales
        TriPeaksHUD hudTop = hudObject.GetComponent<TriPeaksHUD>();
        GameObject streakMeter = hudTop.newStreakMeter;
        Activate(Create("streakBar", streakMeter.transform));
        hudTop.newStreakAnimPlayer = Create("StreakAnim", streakMeter.transform, typeof(Anim2dPlayer)).GetComponent<Anim2dPlayer>();
        GameObject back = Create("Back", hudTop.newStreakAnimPlayer.transform);
        for (int bar = 1; bar <= 3; bar++)
            Activate(Create("Bar" + bar, back.transform));
        Activate(back);
        Activate(hudTop.newStreakAnimPlayer.gameObject);
        Activate(hudObject);
        Activate(Create("Dialogs", null, 1, typeof(TriPeaksUpsellWildDialog), typeof(TriPeaksUpsellPowerDialog), typeof(TriPeaksHugeWin)));
        LoadRound();
        Activate(Create("PoiAnim", null, 1, typeof(TriPeaksPoiAnimController)));
        Activate(Create("TriPeaksAnalyticsHelper", null, typeof(TriPeaksAnalyticsHelper)));
        GameObject perkNumerals = Create("PerkNumeralData", null, typeof(PerkNumeralData));
        perkNumerals.GetComponent<PerkNumeralData>().icons = new[] { new PerkNumeralData.PerkNumIcon { id = "1" } };
        Activate(perkNumerals);
        Activate(Create("ShareAppHudButton", null, 1, typeof(ShareAppHudButtonUICtrl)));
        GenericDialog dialog = Create("GenericDialog", null, 1, typeof(GenericDialog)).GetComponent<GenericDialog>();
        OnClick(dialog.btnOKObj.AddComponent<UnityEngine.UI.Button>(), dialog, "OnClickOKButton");
        OnClick(dialog.btnYesObj.AddComponent<UnityEngine.UI.Button>(), dialog, "OnClickConfirmButton", true);
        OnClick(dialog.btnNoObj.AddComponent<UnityEngine.UI.Button>(), dialog, "OnClickConfirmButton", false);
        OnClick(dialog.btnNoExitObj.AddComponent<UnityEngine.UI.Button>(), dialog, "OnClickConfirmButton", false);
        foreach (GameObject button in new[] { dialog.btnOKObj, dialog.btnYesObj, dialog.btnNoObj, dialog.btnNoExitObj })
            button.AddComponent<RectTransform>();
        Activate(dialog.gameObject);
        Activate(Create("PopoutDialogMgr", null, typeof(PopoutDialogMgr), typeof(Ixviro.V1_1.UIEventModalStack)));
        Activate(Create("SupersonicManager", null, typeof(SupersonicManager)));
        Activate(Create("BlueJuiceFX", null, typeof(BlueJuiceFXController)));
        GameObject compatibility = Create("NewUICompatibilityHelper", null, typeof(NewUICompatibilityHelper));
        compatibility.GetComponent<NewUICompatibilityHelper>().hudES = triPeaks.hudEventStates;
        Activate(compatibility);
        TikiIslandController tiki = Create("TikiIsland", null, typeof(RectTransform), typeof(TikiIslandController)).GetComponent<TikiIslandController>();
        tiki.animationPlayer = Create("Tiki", tiki.transform, typeof(AnimationPlayer)).GetComponent<AnimationPlayer>();
        Activate(tiki.animationPlayer.gameObject);
        Activate(tiki.gameObject);
        Activate(Create("PoiIsland", null, 1, typeof(RectTransform), typeof(PoiIslandController)));

        // The screens the game instantiates on demand, each from its prefab.
        TriPeaksPreGame preGame = Prefab(prefabs, typeof(TriPeaksPreGame)).GetComponent<TriPeaksPreGame>();
        foreach (PowerUp slot in new[] { preGame.slot1PowerUpPrefab, preGame.slot2PowerUpPrefab, preGame.slot3PowerUpPrefab })
        {
            slot.icons = BlankSprites(Enum.GetValues(typeof(PowerUp.PowerUpType)).Length);
            OnClick(slot.gameObject.AddComponent<UnityEngine.UI.Button>(), slot, "OnClickPowerUpButton");
        }
        // its panel's animator: the Exit clip takes the panel off the screen
        UnityEngine.Object.DestroyImmediate(preGame.animator.gameObject);
        preGame.animator = preGame.panel.AddComponent<Animator>();
        preGame.animator.runtimeAnimatorController = new RuntimeAnimatorController { name = "PreGame" };
        preGame.animator.runtimeAnimatorController.deactivatingClips.Add("Exit", 0.5f);
        ScreenButton(preGame, "playBtn", "OnPlayButtonClick");
        ScreenButton(preGame, "closeBtn", "OnCloseButtonClick");
        OnClick(preGame.panel.transform.Find("closeBtn"), triPeaks.hudEventStates, "ChangeStateTo", "showingMap");
        Holder(preGame.gameObject);
        GameObject results = Prefab(prefabs, typeof(TriPeaksResults));
        TriPeaksResults resultsScreen = results.GetComponent<TriPeaksResults>();
        OnClick(resultsScreen.nextBtn, resultsScreen, "OnNextButtonClick");
        OnClick(resultsScreen.retryBtn, resultsScreen, "OnRetryButtonClick");
        OnClick(resultsScreen.exitBtn, resultsScreen, "OnCloseButtonClick");
        foreach (Ixviro.V1_1.BetterButton leave in new[] { resultsScreen.exitBtn, resultsScreen.retryBtn, resultsScreen.nextBtn })
            OnClick(leave, triPeaks.hudEventStates, "ChangeStateTo", "showingMap");
        Holder(results);

        LoadIslands();

        // Each feature's part of the scene.
        LoadIslandHud();
        LoadShrine();
        LoadMenu();
        LoadClubs();
        LoadWorld();
        LoadPlatform();
        HudStates(triPeaks.hudEventStates);

        GameObject login = Create("Login", null, typeof(LoginMain), typeof(PreLoginEventHandler), typeof(Ixviro.V1_1.OnStartEvent));
        LoginMain loginMain = login.GetComponent<LoginMain>();
        OnStart(login, loginMain, "CustomStart");
        loginMain.onLoginDone += triPeaks.StartAfterLogin;
        loginMain.onLoginDone += triPeaks.SetupMap;
        Activate(login);
    }

    // The HUD's states, as the game switches them (and the buttons that leave a level for the map): in game the
    // bottom bar shows, on the map the map's HUD (the treasure chest; the map's HUD buttons show and hide
    // themselves). The scene starts before either, showing the map's; the start enters one of them.
    static void HudStates(Ixviro.V1_1.EventStates states)
    {
        GameObject inGame = s_HudBottom.gameObject;
        GameObject map = GameObject.Find("TreasureChest");
        states.states = new[] { HudState("showingMap", map, inGame), HudState("showingInGame", inGame, map) };
        LeaderboardHudOnMap(states.states[0]);
        states.transitions = new Ixviro.V1_1.EventStates.Transition[0];
        states.conditionalActions = new Ixviro.V1_1.EventStates.ConditionalAction[0];
        states.currentState = "starting";
        inGame.SetActive(false);
    }

    static Ixviro.V1_1.EventStates.State HudState(string name, GameObject shown, GameObject hidden)
    {
        var onEnter = new Ixviro.V1_1.EventCallback();
        foreach (GameObject go in new[] { shown, hidden })
        {
            if (go == null)
                continue;
            onEnter.Add(new Ixviro.V1_1.SerializedCall
            {
                target = new Ixviro.V1_1.ObjectByPath { obj = go },
                methodName = "SetActive",
                args = new[] { new Ixviro.V1_1.SerializablePrimitive { type = Ixviro.V1_1.SerializablePrimitive.Type.Bool, boolValue = go == shown } },
            });
        }
        return new Ixviro.V1_1.EventStates.State { state = name, onEnter = onEnter };
    }

    // The level after login that the container names: this very scene.
    class HubLevel : IHubLevelDescriptorService
    {
        public HubLevel(string scene) { sceneAfterLogin = scene; }
        public string sceneAfterLogin { get; private set; }
    }

    static GameObject Create(string name, Transform parent, params Type[] components)
    {
        return Create(name, parent, 0, components);
    }

    static GameObject Create(string name, Transform parent, int depth, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null)
            go.transform.SetParent(parent, false);
        foreach (Type t in components)
            Wire(go.AddComponent(t), depth);
        return go;
    }

    // The scene's references of a component to its parts: each serialized field still empty that holds a
    // GameObject, a Transform or an engine component gets a blank child object of that name to point at;
    // with depth, so does a field holding one of the game's components (not a singleton), wired in turn; the base class's fields first.
    static void Wire(Component c, int depth)
    {
        var types = new List<Type>();
        for (Type t = c.GetType(); t != null && t.Assembly == typeof(TriPeaks).Assembly; t = t.BaseType)
            types.Insert(0, t);
        foreach (Type t in types)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || (UnityEngine.Object)(f.GetValue(c) as UnityEngine.Object) != null)
                    continue;
                Type ft = f.FieldType;
                if (ft == typeof(GameObject))
                {
                    GameObject part = Part(c, f.Name);
                    part.SetActive(false);
                    f.SetValue(c, part);
                }
                else if (ft == typeof(Material))
                    f.SetValue(c, new Material((Shader)null) { name = f.Name });
                else if (ft == typeof(Texture2D))
                    f.SetValue(c, new Texture2D(1, 1) { name = f.Name });
                else if (ft == typeof(Transform))
                    f.SetValue(c, Part(c, f.Name).transform);
                else if (ft == typeof(RectTransform))
                {
                    GameObject part = Part(c, f.Name);
                    f.SetValue(c, part.AddComponent<RectTransform>());
                }
                else if (typeof(Component).IsAssignableFrom(ft) && ft.Assembly != typeof(TriPeaks).Assembly && !ft.IsAbstract)
                {
                    Component part = Part(c, f.Name).AddComponent(ft);
                    Renderer renderer = part as Renderer;
                    if (renderer != null)
                        renderer.sharedMaterial = new Material((Shader)null) { name = f.Name };
                    f.SetValue(c, part);
                }
                else if (depth > 0 && typeof(MonoBehaviour).IsAssignableFrom(ft) && !ft.IsAbstract && ft.GetField("Inst", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) == null && ft.GetProperty("Inst", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) == null)
                {
                    Component part = Part(c, f.Name).AddComponent(ft);
                    Wire(part, depth - 1);
                    f.SetValue(c, part);
                }
            }
        }
        // a screen of the scene shows and hides its panel at once: the engine stand-in plays no animator clips
        var screen = c as Ixviro.V1_1.UIBaseController;
        if (screen != null && screen.showCfg != null)
            screen.showCfg.withAnimation = false;
    }

    static Sprite[] BlankSprites(int count)
    {
        var sprites = new Sprite[count];
        for (int i = 0; i < count; i++)
            sprites[i] = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        return sprites;
    }

    static Texture2D[] Blanks(int count)
    {
        var textures = new Texture2D[count];
        for (int i = 0; i < count; i++)
            textures[i] = new Texture2D(1, 1);
        return textures;
    }

    // A screen's parts stand under its panel, which it shows and hides.
    static GameObject Part(Component owner, string name)
    {
        var go = new GameObject(name);
        var screen = owner as Ixviro.V1_1.UIBaseController;
        go.transform.SetParent(screen != null && screen.panel != null ? screen.panel.transform : owner.transform, false);
        return go;
    }

    // A screen's prefab with these components (the first names it) and its parts, on a canvas, under the inactive holder.
    static GameObject Prefab(GameObject prefabs, params Type[] components)
    {
        GameObject prefab = Create(components[0].Name, prefabs.transform, 1, components);
        if (prefab.GetComponent<Canvas>() == null)
            prefab.AddComponent<Canvas>();
        return prefab;
    }

    // The prefab's PrefabInstance in the scene, which instantiates it on demand.
    static Ixviro.V1_1.PrefabInstance Holder(GameObject prefab)
    {
        Activate(prefab);
        GameObject holder = Create(prefab.name + "Instance", null, typeof(Ixviro.V1_1.PrefabInstance));
        var instance = holder.GetComponent<Ixviro.V1_1.PrefabInstance>();
        instance.prefab = prefab;
        instance.selfDestruct = Ixviro.V1_1.PrefabInstance.DestructionMode.KeepAround;
        Activate(holder);
        return instance;
    }

    static void Activate(GameObject go)
    {
        go.SetActive(true);
    }

    // The scene's OnStartEvent calls this method of the target at Start.
    static void OnStart(GameObject go, Component target, string method)
    {
        var call = new Ixviro.V1_1.SerializedCall
        {
            target = new Ixviro.V1_1.ObjectByPath { obj = target, componentName = target.GetType().Name },
            methodName = method,
            args = new Ixviro.V1_1.SerializablePrimitive[0],
        };
        go.GetComponent<Ixviro.V1_1.OnStartEvent>().onStart.Add(call);
    }

    // A button's On Click entry in a prefab: the method of a component there (with its argument, if any), which each copy of the prefab keeps.
    static void OnClick(Component button, Component target, string method, object argument = null)
    {
        OnClickCall call = button.gameObject.AddComponent<OnClickCall>();
        call.target = target;
        call.method = method;
        call.argument = argument as string;
        call.flag = argument as bool?;
        call.number = argument as int?;
    }

    // A button on a screen's panel whose On Click calls that method of the screen.
    static void ScreenButton(Ixviro.V1_1.UIBaseController screen, string name, string method)
    {
        GameObject button = Create(name, screen.panel.transform, typeof(UnityEngine.UI.Button));
        OnClick(button.GetComponent<UnityEngine.UI.Button>(), screen, method);
        Activate(button);
    }

    public class OnClickCall : MonoBehaviour
    {
        public Component target;
        public string method;
        public string argument;     // a string or a bool argument, as the On Click entry keeps it (each copy of a prefab too)
        public bool? flag;
        public int? number;

        void Awake()
        {
            GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => target.SendMessage(method, flag.HasValue ? (object)flag.Value : number.HasValue ? (object)number.Value : argument));
        }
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

    static readonly List<GameObject> s_Looked = new List<GameObject>();

    // Lists the active objects, numbered, with the texts their components show (a card: its face when face up).
    static void Look()
    {
        var lines = new List<KeyValuePair<string, GameObject>>();
        foreach (GameObject go in ActiveObjects())
        {
            string texts = string.Empty;
            foreach (Component c in go.GetComponents<Component>())
            {
                PropertyInfo text = c == null ? null : c.GetType().GetProperty("text", typeof(string));
                string value = text != null && text.CanRead ? text.GetValue(c, null) as string : null;
                if (!string.IsNullOrEmpty(value))
                    texts += " \"" + value.Replace("\n", " ") + "\"";
                Card card = c as Card;
                if (card != null)
                    texts += (card.FaceUp ? " [" + card.faceValue + " of " + card.suit + "]" : " [face down]") + " at " + card.transform.localPosition.ToString("F2");
            }
            // an object without texts shows when it is a root or can be tapped
            if (texts.Length > 0 || go.transform.parent == null || Tappable(go))
                lines.Add(new KeyValuePair<string, GameObject>(PathOf(go.transform) + texts, go));
        }
        lines.Sort((x, y) => string.CompareOrdinal(x.Key, y.Key));
        s_Looked.Clear();
        Console.WriteLine(lines.Count + " active objects:");
        foreach (KeyValuePair<string, GameObject> l in lines)
        {
            s_Looked.Add(l.Value);
            Console.WriteLine("  " + s_Looked.Count + " " + l.Key);
        }
    }

    // A touch on the named object (its number in the last look, its name or its path): its click handlers,
    // else its OnClick method, else a touch on the screen where the camera shows it (which euInput hands to the eu views there).
    static void Tap(string name)
    {
        GameObject target = Find(name);
        if (target == null)
            return;
        var touch = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(target, touch, ExecuteEvents.pointerDownHandler);
        if (ExecuteEvents.Execute(target, touch, ExecuteEvents.pointerClickHandler))
        {
        }
        else if (HasMethod(target, "OnClick"))
        {
            target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }
        else if (Camera.main != null)
        {
            Input.Press(Camera.main.WorldToScreenPoint(target.transform.position));
        }
        Console.WriteLine("tapped " + PathOf(target.transform));
    }

    // The named object (its number in the last look, its name or its path), active; null, said, if there is none.
    static GameObject Find(string name)
    {
        GameObject target = null;
        int number;
        if (int.TryParse(name, out number) && number >= 1 && number <= s_Looked.Count && s_Looked[number - 1] && s_Looked[number - 1].activeInHierarchy)
            target = s_Looked[number - 1];
        foreach (GameObject go in target == null ? ActiveObjects() : new GameObject[0])
        {
            if (go.name == name || PathOf(go.transform) == name)
            {
                target = go;
                break;
            }
        }
        if (target == null)
            Console.WriteLine("no active object named " + name);
        return target;
    }

    // Text typed into the named object's input field, ended with the keyboard's Done.
    static void TypeInto(string name, string text)
    {
        GameObject target = Find(name);
        if (target == null)
            return;
        var input = target.GetComponent<UnityEngine.UI.InputField>();
        if (input == null)
        {
            Console.WriteLine(name + " takes no text");
            return;
        }
        input.ActivateInputField();
        input.text = text;
        input.EndEdit();
        Console.WriteLine("typed \"" + text + "\" into " + PathOf(target.transform));
    }

    static bool Tappable(GameObject go)
    {
        var eu = go.GetComponent<Ixviro.V1_0.euView>();
        return go.GetComponent<IPointerClickHandler>() != null || HasMethod(go, "OnClick") || (eu != null && eu.clickBehavior == Ixviro.V1_0.euClickBehavior.Clickable);
    }

    static bool HasMethod(GameObject go, string method)
    {
        foreach (Component c in go.GetComponents<Component>())
            if (c != null && c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return true;
        return false;
    }
}
