// The platform's part of the first scene: what the container hands the game (services, dialogs, sideloading) and its scene objects.
using System;
using Raltero.Api;
using UnityEngine;

public static partial class Program
{
    // The container's services, after the editor boot's and before the scene (once: a restart keeps them): the platform's
    // configuration as its server has it, the platform dialogs shown on screen, and the game's sideloading.
    static void LoadPlatformServices()
    {
        RalteroApplication raltero = RalteroApplication.Instance;
        if (raltero.GetService<IMessageService>() is Raltero.Core.Services.DialogMessageService)
            return;
        // the game's restart (TriPeaks.RestartApp) loads the first scene again: the player builds its objects anew
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene == UnityEngine.SceneManagement.SceneManager.GetSceneByBuildIndex(0))
                LoadFirstScene();
        };
        bool answered = false;
        raltero.GetRequiredService<IProxyClient>().GetConfiguration(result =>
        {
            answered = true;
            if (result.HasResult)
                raltero.AddService(result.GetResult<IRalteroConfiguration>());
        });
        for (int i = 0; i < 300 && !answered; i++)
            Wait(FrameTime);
        raltero.AddService(typeof(IMessageService), new Raltero.Core.Services.DialogMessageService());
        UnityEngine.SceneManagement.SceneManager.BuildScenes.Add(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // without the platform's configuration the container keeps the editor's sideloading, the game's assets shipped with the player (no CDN)
        if (raltero.RalteroConfiguration.CdnUrl == null)
        {
            raltero.RalteroConfiguration.CdnUrl = RalteroApplication.StreamingAssetsPath;
            return;
        }
        // the game's own sideloading from the platform's CDN, in place of the editor's dummy: the container has its manifest
        // before the game starts
        ISideloadingService sideloading = new Raltero.Core.Services.TriPeaksSideloadingService(null);
        raltero.AddService(typeof(ISideloadingService), sideloading);
        bool manifest = false;
        sideloading.ManifestUpdated += (sender, e) => manifest = true;
        for (int i = 0; i < 300 && !manifest; i++)
            Wait(FrameTime);
    }

    static void LoadPlatform()
    {
        // the game's time from the game server, signed with the server's key
        CurrentTime currentTime = Create("CurrentTime", null, typeof(CurrentTime)).GetComponent<CurrentTime>();
        currentTime.prodUrl = Environment.GetEnvironmentVariable(GAENetwork.ServerUrlSetting) + "rest/currenttime";
        typeof(Signature).GetField("PUBLIC_KEY", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, GameServer.TimeKey);
        Activate(currentTime.gameObject);
        Activate(Create("shared", null));
        Activate(Create("LiveOps", null, typeof(Ixviro.V1_1.LiveOps)));
        // the player's data saved on pause and synced again on resume
        PlayerDataCohortMgr playerDataMgr = Create("PlayerDataCohortMgr", null, typeof(PlayerDataCohortMgr)).GetComponent<PlayerDataCohortMgr>();
        playerDataMgr.status = PlayerDataCohortMgr.FULL_USE;
        Activate(playerDataMgr.gameObject);
        // the platform's dialogs (RalteroDialogue) among the scene's resources: its panel, and a dialog of each kind the
        // message service shows, whose buttons' On Click go to the dialog's DialogueController
        GameObject panel = Create("GameDialoguePanel", s_Prefabs.transform);
        panel.AddComponent<RalteroDialogue>();
        Activate(Create("_dialogPosition", panel.transform));
        Activate(Create("Camera - InGameDialogue", panel.transform, typeof(Camera)));
        Activate(panel);
        Resources.Assets["Dialogs/GameDialoguePanel"] = panel;
        foreach (string kind in new[] { "WarningDialog", "NotificationDialog", "ConfirmationDialog" })
        {
            var dialog = Create(kind, s_Prefabs.transform, typeof(ContainerScripts.DialogueController)).GetComponent<ContainerScripts.DialogueController>();
            OnClick(dialog.confirmButtonLabel.gameObject.AddComponent<UnityEngine.UI.Button>(), dialog, "confirm");
            if (kind == "ConfirmationDialog")
                OnClick(dialog.cancelButtonLabel.gameObject.AddComponent<UnityEngine.UI.Button>(), dialog, "cancel");
            else
                dialog.cancelButtonLabel.gameObject.SetActive(false);
            Activate(dialog.gameObject);
            Resources.Assets["Dialogs/" + kind] = dialog.gameObject;
        }
        // the player's cohorts from the platform, and the marketing SDK's driver that evaluates the player's segments
        Activate(Create("CohortMgr", null, typeof(CohortMgr)));
        Activate(Create("SwrveComponent", null, typeof(SwrveComponent)));
        Activate(Create("SwrveDriver", null, typeof(SwrveDriver)));
    }
}
