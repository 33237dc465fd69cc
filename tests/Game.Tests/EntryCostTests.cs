using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Ixviro.V1_1;
using Raltero.Api;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Starting a level: its entry cost is paid in coins, or with a free-play ticket, or not at all while the free-play
    // timer runs; a player short of coins is refused, told why, and the level is not started.
    public class EntryCostTests : IDisposable
    {
        readonly List<GameObject> made = new List<GameObject>();
        readonly List<string> errors = new List<string>();
        readonly string resources;
        readonly TriPeaks.SavedData oldSaved = TriPeaks.savedData;
        readonly TriPeaks game;
        readonly TriPeaksActiveGameInfo info;
        readonly long entry;
        CoroutineHandle loading;

        public EntryCostTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable(GAENetwork.ServerUrlSetting, GameServer.Start());
            PlayerData.ClearCache();
            resources = GameResources();
            Resources.Folders.Add(resources);
            Application.logMessageReceived += Logged;
            Assert.NotNull(UpdateMgr.InstGuaranteed);
            // the container's platform services, as the start registers them (the coins are posted with its balance)
            UnityEditorUtils.SetupRalteroAPIServices();
            RalteroApplication.Instance.AddService(typeof(ICoreApplication), new ContainerScripts.SimpleCoreApplication(100000L));
            Make("TripeaksGlobals", typeof(TripeaksGlobals));
            Make("Text", typeof(Text));
            Make("SeasonalController", typeof(SeasonalController));
            Make("WorldMapSwitch", typeof(WorldMapSwitch));
            Make("PopoutDialogMgr", typeof(PopoutDialogMgr), typeof(UIEventModalStack));
            // the scene's HUD buttons, hidden while a level is played
            Make("HudButtons", typeof(InboxHudButtonUIController), typeof(ClubHudButtonController), typeof(FreeCoinsHUDController),
                typeof(DCHudButtonUIController), typeof(ShareAppHudButtonUICtrl), typeof(IslandBackButtonController));
            GameObject hud = Held("RalteroHud");
            RalteroHud bar = hud.AddComponent<RalteroHud>();
            bar.panel = Child(hud, "panel");
            bar.tokenBalanceText = bar.panel.AddComponent<UnityEngine.UI.Text>();
            hud.SetActive(true);
            // the pre-game screen the player starts the level from
            GameObject pregame = Held("TriPeaksPreGame");
            pregame.AddComponent<Canvas>();
            pregame.AddComponent<TriPeaksPreGame>().freeplayTimer = Child(pregame, "freeplayTimer");
            pregame.SetActive(true);
            // the store a player short of coins is sent to (its panels are not in this scene) and the alert dialog
            CoinsPurchaseUI.Inst = Held("CoinsPurchaseUI").AddComponent<CoinsPurchaseUI>();
            MakeAlertDialog();

            TriPeaks.savedData = null;
            GamePrefs.Load(ref TriPeaks.savedData);
            TriPeaks.trackId = TriPeaks.MAIN_TRACK_ID;
            TriPeaks.currentLevelText = 1;
            GameObject go = Make("TriPeaks", typeof(TriPeaks), typeof(TriPeaksActiveGameInfo), typeof(TriPeaksLoadPlayfield), typeof(TriPeaksDeco));
            game = go.GetComponent<TriPeaks>();
            game.enabled = false;   // no table in this scene to run
            game.hudEventStates = go.AddComponent<Ixviro.V1_1.EventStates>();
            info = go.GetComponent<TriPeaksActiveGameInfo>();
            entry = TripeaksGlobals.Inst.playfieldDataDB.playfieldDataDB[0].entryCost;
        }

        public void Dispose()
        {
            // the level's start is cut off where its scenery loads: the scenery finishes, the back button is given back
            if (loading != null)
                UpdateMgr.Inst.StopSequence(loading, true);
            // an alert left open (a check failed before its OK) is closed: it holds the application modal
            if (GenericDialog.Inst != null && GenericDialog.Inst.IsShowing)
                GenericDialog.Inst.Hide();
            PlayerLoop.RunFrames(3, 0.1f);
            HardwareEventsUtils.ResumeBackBtn();
            Application.logMessageReceived -= Logged;
            CoinsPurchaseUI.Inst = null;
            TimerSyncData.Inst.freeplayEndTime.Data = string.Empty;
            StoreInventory.Inst.ApplyEntryTicketDelta(-StoreInventory.Inst.entryTicketCount.Data);
            for (int i = made.Count - 1; i >= 0; i--)
                if (made[i])
                    UnityEngine.Object.DestroyImmediate(made[i]);
            TriPeaks.savedData = oldSaved;
            Resources.Folders.Remove(resources);
            GameServer.Stop();
        }

        void Logged(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Exception)
                errors.Add(message + "\n" + stackTrace);
        }

        private static string GameResources([CallerFilePath] string thisFile = null)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "001_Assets", "Resources"));
        }

        GameObject Held(string name)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            made.Add(go);
            return go;
        }

        GameObject Make(string name, params Type[] components)
        {
            GameObject go = Held(name);
            foreach (Type t in components)
                go.AddComponent(t);
            go.SetActive(true);
            return go;
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // the generic dialog as the scene holds it: a panel with its texts and buttons, shown without animation
        void MakeAlertDialog()
        {
            GameObject go = Held("GenericDialog");
            go.AddComponent<Canvas>();
            GenericDialog dialog = go.AddComponent<GenericDialog>();
            dialog.panel = Child(go, "panel");
            dialog.panel.SetActive(false);
            dialog.panel.AddComponent<Animator>();
            dialog.showCfg = new UIBaseController.UIShowConfig { withAnimation = false, destroyAfterHide = false };
            dialog.titleTextUI = Child(dialog.panel, "title").AddComponent<UnityEngine.UI.Text>();
            dialog.messageTextUI = Child(dialog.panel, "message").AddComponent<UnityEngine.UI.Text>();
            dialog.btnTextUI = Child(dialog.panel, "ok text").AddComponent<UnityEngine.UI.Text>();
            dialog.btnYesTextUI = Child(dialog.panel, "yes text").AddComponent<UnityEngine.UI.Text>();
            dialog.btnNoTextUI = Child(dialog.panel, "no text").AddComponent<UnityEngine.UI.Text>();
            dialog.btnOKObj = Child(dialog.panel, "ok");
            dialog.btnYesObj = Child(dialog.panel, "yes");
            dialog.btnNoObj = Child(dialog.panel, "no");
            dialog.btnNoExitObj = Child(dialog.panel, "exit");
            dialog.titleWoodBlock = Child(dialog.panel, "wood");
            dialog.timerObj = Child(dialog.panel, "timer");
            dialog.imgUI = Child(dialog.panel, "img").AddComponent<UnityEngine.UI.Image>();
            GenericDialog.Inst = null;
            go.SetActive(true);
            Assert.Same(dialog, GenericDialog.Inst);
        }

        void SetCoins(long coins)
        {
            PlayerData.GetPlayerData().NO_ANALYTIC_ChangeCoins(coins - PlayerData.GetCoins(), false, false, false);
        }

        // the level is loaded up to where its scenery starts to load
        void Load()
        {
            loading = TriPeaksLoadPlayfield.Inst.LoadPlayfield();
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        [Fact]
        public void TheEntryCostIsPaidInCoins_AndTheLevelGoesOnToLoad()
        {
            SetCoins(entry + 30);
            Load();
            Assert.Equal(entry, game.EntryCost);
            Assert.Equal(entry, game.EntryCostForCoinCalc);
            Assert.Equal(30, PlayerData.GetCoins());
            Assert.True(info.IsGameStarting);
            Assert.False(loading.IsDone);
        }

        [Fact]
        public void ATicketPaysInsteadOfCoins_AndWhileFreePlayRunsNothingIsPaid()
        {
            SetCoins(5);
            StoreInventory.Inst.ApplyEntryTicketDelta(2 - StoreInventory.Inst.entryTicketCount.Data);
            GameObject ticketUI = Held("FreeTicket");
            ticketUI.AddComponent<Canvas>();
            FreeTicketUIController ticket = ticketUI.AddComponent<FreeTicketUIController>();
            ticket.panel = Child(ticketUI, "panel");
            Animator flip = ticket.panel.AddComponent<Animator>();
            ticketUI.SetActive(true);

            Load();
            Assert.Equal(1, StoreInventory.Inst.entryTicketCount.Data);
            Assert.Equal(5, PlayerData.GetCoins());
            Assert.True(flip.GetCurrentAnimatorStateInfo(0).IsName("perksFreePlay_flip"));
            Assert.True(info.IsGameStarting);

            UpdateMgr.Inst.StopSequence(loading, true);
            TimerSyncData.Inst.freeplayEndTime.Data = DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss") + " UTC";
            Load();
            Assert.Equal(1, StoreInventory.Inst.entryTicketCount.Data);
            Assert.Equal(5, PlayerData.GetCoins());
            Assert.Equal(entry, game.EntryCostForCoinCalc);
        }

        [Fact]
        public void APlayerShortOfCoinsIsRefused_ToldWhy_AndTheLevelIsNotStarted()
        {
            SetCoins(entry - 1);
            Load();
            PlayerLoop.RunFrames(8, 0.1f);
            Assert.True(errors.Count == 0, string.Join("\n", errors));
            Assert.True(loading.IsDone);
            Assert.False(info.IsGameStarting);
            Assert.Equal(entry - 1, PlayerData.GetCoins());

            // with no store to buy from, an alert says so; its OK closes it
            GenericDialog dialog = GenericDialog.Inst;
            Assert.True(dialog.IsShowing);
            Assert.Equal("Purchasing Not Available", dialog.titleTextUI.text);
            Assert.True(dialog.btnOKObj.activeSelf);
            dialog.OnClickOKButton();
            PlayerLoop.RunFrames(3, 0.1f);
            Assert.False(dialog.IsShowing);
            Assert.False(PopoutDialogMgr.Inst.HasDialogToShow);
        }
    }
}
