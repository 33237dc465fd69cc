using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Raltero.Api;
using Raltero.Core.Services;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A wild card bought in the store and completed while no purchase waited for it (the game was closed, say):
    // the wild dialog hands it out once, records the transaction and consumes the purchase. Needs CoreTests.cs (CoreRig).
    public class WildPurchaseTests : IDisposable
    {
        readonly List<GameObject> made = new List<GameObject>();
        readonly string resources = GameResources();

        public WildPurchaseTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            CoreRig.StartServer();
            RalteroApplication.Instance.AddService(typeof(IRalteroService), new RalteroService());
            var session = CoreRig.Call(h => new LoginService().LoginGuestUser(h)).GetResult<IUserSession>();
            RalteroApplication.Instance.AddService(typeof(IStoreService), new StoreService(session));
            TripeaksIAPManager.StoreReady = true;
            Resources.Folders.Add(resources);
        }

        public void Dispose()
        {
            for (int i = made.Count - 1; i >= 0; i--)
                UnityEngine.Object.DestroyImmediate(made[i]);
            TripeaksIAPManager.StaticCleanUp();
            RalteroApplication.Instance.RemoveService<IStoreService>();
            RalteroApplication.Instance.RemoveService<IRalteroService>();
            PlatformServer.Stop();
            Resources.Folders.Remove(resources);
        }

        private static string GameResources([CallerFilePath] string thisFile = null)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "001_Assets", "Resources"));
        }

        private GameObject Make(string name, params Type[] components)
        {
            var go = new GameObject(name);
            made.Add(go);
            foreach (Type t in components)
                go.AddComponent(t);
            return go;
        }

        [Fact]
        public void ACompletedWildPurchaseIsHandedOutOnceAndConsumed()
        {
            // the scene: the config root, the game, its wild button (showing the wild count), the analytics keeper, the wild dialog
            Make("TripeaksGlobals", typeof(TripeaksGlobals));
            Make("TriPeaks", typeof(TriPeaks));
            GameObject bottom = Make("HudBottom");
            bottom.SetActive(false);
            InGameWildButtonController wildButton = bottom.AddComponent<InGameWildButtonController>();
            bottom.AddComponent<HudBottomController>().wildGrp = wildButton;
            wildButton.saleBannerObj = Make("sale");
            wildButton.priceObj = Make("price");
            wildButton.counterObj = Make("counter");
            wildButton.wildCountTextUI = wildButton.counterObj.AddComponent<UnityEngine.UI.Text>();
            bottom.SetActive(true);
            made.Add(TriPeaksAnalyticsHelper.Inst.gameObject);
            // VIP is on: the thank-you screen a purchase shows, as the scene holds it (a panel, shown without animation)
            Assert.NotNull(UpdateMgr.InstGuaranteed);
            GameObject thanksGo = Make("VIPPurchaseUI");
            thanksGo.SetActive(false);
            VIPPurchaseUIController thanks = thanksGo.AddComponent<VIPPurchaseUIController>();
            thanks.panel = new GameObject("panel", typeof(RectTransform), typeof(Animator));
            thanks.panel.transform.SetParent(thanksGo.transform, false);
            thanks.panel.SetActive(false);
            thanks.showCfg = new Ixviro.V1_1.UIBaseController.UIShowConfig { withAnimation = false, destroyAfterHide = false };
            VIPPurchaseUIController.Inst = null;
            thanksGo.SetActive(true);
            TriPeaksUpsellWildDialog dialog = Make("Dialogs", typeof(TriPeaksUpsellWildDialog)).GetComponent<TriPeaksUpsellWildDialog>();
            dialog.wildPrice = 99;
            int paid = 0;
            dialog.onWildPurchased += cents => paid += cents;
            int wilds = StoreInventory.Inst.wildCount.Data;
            string transaction = "W-" + Guid.NewGuid().ToString("N");
            IPlatformStore deviceStore = RalteroApplication.Instance.PlatformProvider.PlatformStore;

            deviceStore.CompletePurchase(new PaidPurchase { ProductId = "tripeaks_wild_1", TransactionId = transaction });
            Assert.Equal(wilds + 1, StoreInventory.Inst.wildCount.Data);
            Assert.Equal((wilds + 1).ToString(), wildButton.wildCountTextUI.text);
            Assert.Equal(99, paid);
            Assert.False(TripeaksIAPSyncNamespace.Inst.IsValidNewTransactionId(transaction));
            Assert.Empty(TripeaksIAPManager.GetPendingPurchases("wild"));
            PlayerLoop.RunFrames(3, 0.1f);
            Assert.True(thanks.IsShowing());

            // the store hands the same transaction over again: consumed, not paid out twice
            deviceStore.CompletePurchase(new PaidPurchase { ProductId = "tripeaks_wild_1", TransactionId = transaction });
            Assert.Equal(wilds + 1, StoreInventory.Inst.wildCount.Data);
            Assert.Equal(99, paid);
            Assert.Empty(TripeaksIAPManager.GetPendingPurchases("wild"));
        }
    }
}
