/*
 * Sells access to a world track. Opening fetches a price, either a store product or a token
 * amount, fills the texts and turns on the matching track's objects. A buy click either deducts
 * coins or starts a platform purchase and waits until ProcessPendingPurchase flips a shared flag.
 * ProcessPendingPurchase also handles purchases recovered outside a buy. wConfig, set on open, is
 * read by every later step. Input is blocked on show and restored on hide.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;
using Raltero;
using Raltero.Api;
using Raltero.Utils;
using Ixviro.V1_1;
using System.Collections.Generic;

public class TriPeaksWorldPurchaseDialog : MonoBehaviour, IPopoutDialogController
{
  /// <summary>
  /// A mutable holder that lets coroutines report success back, since iterator methods cannot have
  /// out parameters.
  /// </summary>
  public class Result
  {
    public bool success;
  }

  [Serializable]
  public class WorldPurchaseDialogInfo
  {
    public int trackId = 4;
    public string showAnimKey = "unlockNow_show";
    public GameObject[] GOs;
    /// <summary>
    /// Entries that are null or destroyed are skipped through Unity's bool conversion.
    /// </summary>
    public void EnableGOs(bool enable)
    {
      if (GOs != null)
      {
        for (int i = 0; i < GOs.Length; i++)
        {
          GameObject go = GOs[i];
          if (go)
          {
            go.SetActive(enable);
          }
        }
      }
    }
  }

  /// <summary>
  /// Raised with the parsed price in cents after a valid purchase is processed.
  /// </summary>
  public event Delegates.ActionWithReturn<int, int> onWorldPurchased;

  public WorldPurchaseDialogInfo[] worldPurchaseDialogInfos;

  public static TriPeaksWorldPurchaseDialog Inst;

  //for WorldUnlock backup UI
  public Animator UnlockNowPanelAnim;
  public UnityEngine.UI.Text worldTitle;
  public UnityEngine.UI.Text worldUnlockConditionProgressMsg;
  public UnityEngine.UI.Text worldUnlockOr;
  public UnityEngine.UI.Text worldUnlockNowAndReceiveMsg;
  public UnityEngine.UI.Text worldPriceText;
  public UnityEngine.UI.Text worldCoinBonusText;
  public UnityEngine.UI.Text worldCoinBonusPercentText;

  /// <summary>
  /// Sent as the cents value to AddTransaction, separately from worldPrice, which is parsed for the
  /// event.
  /// </summary>
  public int cents;
  /// <summary>
  /// Overwritten by DoUpdatePrice with the store price text or a token string;
  /// ProcessPendingPurchase later parses it into cents.
  /// </summary>
  public string worldPrice = "$4.99";
  public string worldProductId = "world2";
  public int worldTokenSmartPrice = 0;

  public bool useTokenPrice = false;
  /// <summary>
  /// Only changes the analytics label sent on show, "prompted" versus "user".
  /// </summary>
  public bool checkOutW2 = false;

  /// <summary>
  /// Blocks reopening and keeps the open sequence's loop alive; CloseWorldPurchaseDialog or a price
  /// failure clears it.
  /// </summary>
  private bool isShowing = false;

  public Texture2D boostConfirmTexture;

  static public void LoadAndCall(Delegates.Action<TriPeaksWorldPurchaseDialog> action, bool callOnFailure = false, bool activityIndicator = true)
  {
    PrefabInstance.UseType<TriPeaksWorldPurchaseDialog>(() => (bool)Inst, () => action(Inst), callOnFailure, activityIndicator);
  }

  void Awake()
  {
    // Only the first instance subscribes ProcessPendingPurchase, so pending purchases are handled
    // by a single handler.
    if (Inst == null)
    {
      Inst = this;
      TripeaksIAPManager.onShouldHandlePendingPurchases += ProcessPendingPurchase;
    }
    else
    {
      TPL.Error("Duplicated inst of TriPeaksWorldPurchaseDialog", TPL.Topic.NONE, new Exception("Duplicated inst of TriPeaksWorldPurchaseDialog"));
    }
  }

  void OnDestroy()
  {
    if (Inst == this)
    {
      Inst = null;
      TripeaksIAPManager.onShouldHandlePendingPurchases -= ProcessPendingPurchase;
    }
  }

  public bool IsShowing { get { return isShowing; } }

  public CoroutineHandle OpenUnlockNowPanel(int trackId = 4)
  {
    if (isShowing)
    {
      TPL.Warn("do not show TriPeaksWorldPurchaseDialog bc it's already showing", topic: TPL.Topic.WORLD_PURCHASE);
      return null;
    }

    // Input is blocked before the dialog sequence starts, so it stays blocked while the price
    // loads.
    isShowing = true;
    OnEnterShow();

    return PopoutDialogMgr.Inst.StartDialog(DoOpenUnlockNowPanel(trackId), SequenceType.Normal, true, DialogType.DIALOG, this);
  }
  /// <summary>
  /// Kept after closing so that ProcessPendingPurchase can still match and reward a recovered
  /// purchase.
  /// </summary>
  TriPeaksWorldPurchaseConfig wConfig;
  IEnumerator DoOpenUnlockNowPanel(int trackId = 4)
  {
    wConfig = TriPeaksWorldPurchaseConfigDB.Inst.GetWorldPurchaseConfigByTrack(trackId);
    if (wConfig != null)
    {
      TripeaksAnalyticsV2.SendUIEvent(wConfig.worldPurchaseAnalyticKey + "_purchase", "show", checkOutW2 ? "prompted" : "user");

      TriPeaksWorldPurchaseDialog.Result getPriceResult = new TriPeaksWorldPurchaseDialog.Result();
      // The activity indicator covers only the price lookup and is disposed once it finishes.
      Raltero.Core.ActivityIndicator indicator = new Raltero.Core.ActivityIndicator();
      yield return UpdateMgr.Inst.StartSequence(DoUpdatePrice(getPriceResult));
      indicator.Dispose();
      // A failed lookup or an empty price text alerts the user, resets isShowing and restores
      // input before the panel is shown.
      if (!getPriceResult.success || string.IsNullOrEmpty(worldPrice))
      {
        GenericDialog.Inst.Alert("error", "purchase_unavailable_msg", "OK");
        TripeaksAnalyticsV2.SendUIEvent(wConfig.worldPurchaseAnalyticKey + "_purchase", "getprice_failed");
        isShowing = false;
        OnEnterHide();
        yield break;
      }

      worldPriceText.text = worldPrice;
      worldTitle.text = wConfig.worldTitle;
      worldUnlockConditionProgressMsg.text = Text.Inst.TranslateIfContains(wConfig.worldUnlockConditionProgressMsg);
      worldUnlockOr.text = Text.Inst.TranslateIfContains("world_2_unlock_or");
      worldUnlockNowAndReceiveMsg.text = Text.Inst.TranslateIfContains("world_unlock_now_and_receive_msg");

      // Only entries whose trackId matches get their objects enabled and their show animation
      // played; all others are disabled.
      if (worldPurchaseDialogInfos != null)
      {
        for (int i = 0; i < worldPurchaseDialogInfos.Length; i++)
        {
          WorldPurchaseDialogInfo info = worldPurchaseDialogInfos[i];
          if (info != null)
          {
            if (info.trackId == trackId)
            {
              info.EnableGOs(true);
              if (UnlockNowPanelAnim != null)
              {
                UnlockNowPanelAnim.Play(info.showAnimKey);
              }
            }
            else
            {
              info.EnableGOs(false);
            }
          }
        }
      }

      // The dialog sequence lasts as long as this loop, which re-applies the title every 0.1 s
      // until a close clears isShowing.
      while (isShowing)
      {
        worldTitle.text = wConfig.worldTitle;

        yield return WaitTimer.Wait(0.1f);
      }
    }

  }

  public void HideDialog()
  {
    CloseWorldPurchaseDialog();
  }

  public void CloseWorldPurchaseDialog()
  {
    isShowing = false;
    UnlockNowPanelAnim.Play("unlockNow_hide");
    OnEnterHide();
  }

  IEnumerator DoUpdatePrice(TriPeaksWorldPurchaseDialog.Result getPriceResult)
  {
    if (wConfig != null)
    {
      // The "n0" format groups thousands without decimals, so 19500 shows as "19,500" under an
      // English culture.
      worldCoinBonusText.text = string.Format("{0:n0}", wConfig.worldPurchaseBonusCoinAmount);
      worldCoinBonusPercentText.text = "BONUS";
      
      if (!wConfig.useTokenPrice)
      {
        // Each of the three waits below has its own 10 s real-time budget, and timer is reset
        // between them.
        float timer = 0;
        float timeOut = 10;
        // get the price
        Log("Attempt to retrieve IStoreService");
        IStoreService store = RalteroApplication.Instance.GetService<IStoreService>();
        while (store == null && timer < timeOut)
        {
          yield return null;
          store = RalteroApplication.Instance.GetService<IStoreService>();
          timer += RealTime.DeltaTime;
        }
        if (timer > timeOut)
        {
          Log("Timed out wating to retrieve IStoreService", 1, true);
          getPriceResult.success = false;
          yield break;
        }
        IRalteroProduct product = null;
        bool isDone = false;
        string productId = TriPeaksRalteroApp.GetBoostPrefixId() + wConfig.worldProductId;
        timer = 0;

        Log("Waiting for TripeaksIAPManager.CanGetProduct...");
        while (!TripeaksIAPManager.CanGetProduct && timer < timeOut)
        {
          timer += RealTime.DeltaTime;
          yield return null;
        }

        Log(string.Format("Attempt to use IStoreService to update price for product ID: {0}", productId), 0, true);
        // The product is requested even when the CanGetProduct wait timed out.
        TripeaksIAPManager.GetProduct(store, productId, (AsyncCallResult<IRalteroProduct> result) =>
        {
          isDone = true;
          if (result.HasResult)
          {
            product = result.Result;
          }
        });
        if (timer > timeOut)
        {
          Log("Timed out waiting for TripeaksIAPManager.CanGetProduct...", 1, true);
        }
        timer = 0;
        while(!isDone && timer < timeOut)
        {
          timer += RealTime.DeltaTime;
          yield return null;
        }

        // A null product covers both a callback that never arrived within the timeout and a
        // callback without a result.
        if (product == null)
        {
          getPriceResult.success = false;
          Log(string.Format("No price found matching product ID: {0}", productId), 2, true);
          yield break;
        }

        // Without a platform product, worldPrice keeps its previous text but the lookup still
        // counts as a success.
        var platformProduct = product.PlatformProduct;
        if (platformProduct != null)
        {
          worldPrice = PriceHelper.GetPriceTextFromProduct(platformProduct);
          Log(string.Format("Price found for product ID: {0}, price: {1}", productId, worldPrice), 0, true);
        }
        
        getPriceResult.success = true;
      }
      else
      {
        // Token prices are shown as the token marker followed by the abbreviated amount.
        worldPrice = "[[tok]]" + SmartMoney.AbbreviatePrice(wConfig.worldTokenPrice);
        getPriceResult.success = true;
      }
    }
  }

  public void BuyWorldClicked()
  {
    UpdateMgr.Inst.StartSequence(DoBuyWorldClicked());
  }

  public IEnumerator DoBuyWorldClicked()
  {
    if (wConfig != null)
    {
      TriPeaksWorldPurchaseDialog.Result result = new TriPeaksWorldPurchaseDialog.Result();
      yield return UpdateMgr.Inst.StartSequence(DoBuyWorld(result));
      // On success, the world is unlocked and coins are awarded before the dialog closes; the
      // payment trigger and the enter dialog follow 0.5 s later.
      if (result.success)
      {
        UnlockWorld(wConfig.trackId);
        AwardBonusCoins(wConfig);
        CloseWorldPurchaseDialog();
        yield return WaitTimer.Wait(0.5f);
        // The ScriptableObject bool check guards against a config that was destroyed during the
        // wait.
        if (wConfig)
        {
          DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_SUCCESS, wConfig.worldPurhcaseDipsTriggerValue);
          TriPeaksWorldUnlockEnterDialog.LoadAndCall((inst) => inst.ShowWorldUnlockEnterDialog(wConfig, false));
        }
      }
      else
      {
        if (wConfig)
        {
          DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_CANCEL, wConfig.worldPurhcaseDipsTriggerValue);
        }
      }
    }
  }

  /// <summary>
  /// These fields link DoBuyWorld to ProcessPendingPurchase: the flag marks a buy in flight, and
  /// pendingResult receives its success.
  /// </summary>
  bool waitingForPurchaseCompleteEvent = false;
  /// <summary>
  /// Measured against Time.time, so this 30 s limit follows scaled game time.
  /// </summary>
  float buyTimeout = 30;
  float buyStartTime;
  bool checkInputEnabled;
  TriPeaksWorldPurchaseDialog.Result pendingResult;
  public IEnumerator DoBuyWorld(TriPeaksWorldPurchaseDialog.Result result)
  {
    result.success = false;
    if (wConfig != null)
    {
      if (wConfig.useTokenPrice)
      {
        // Token purchases finish at once: if UserCanWager allows the cost, the coins are deducted
        // here and no input blocking or platform purchase is involved.
        long tCost = wConfig.worldTokenPrice;

        if (!TriPeaks.Inst.UserCanWager(tCost, wConfig.worldPurchaseAnalyticKey))
        {
          yield break; // fail
        }

        PlayerData.GetPlayerData().NO_ANALYTIC_ChangeCoins(-tCost);
        result.success = true;
        yield break; // success
      }

      euInput.ignoreAllInputs = true;

      TripeaksAnalyticsV2.SendUIEvent(wConfig.worldPurchaseAnalyticKey + "_purchase", "buy_clicked");

      if (!RalteroApplication.Instance.BoostPurchasingAvailable || !IsIAPAvailable.Inst.isIAPAvailable)
      {
        yield return WaitTimer.Wait(0.2f);
        yield return UpdateMgr.Inst.StartSequence(null, TriPeaks.ShowNoIAP(), SequenceType.RealTime, true, false);
        yield break; // fail / cancel
      }

      yield return WaitTimer.Wait(0.2f);

      string productIdNoPrefix = wConfig.worldProductId;
      string productId = TriPeaksRalteroApp.GetBoostPrefixId() + productIdNoPrefix;

      // The prefixed id goes to PurchaseRecovery, while PurchaseBoost receives the unprefixed id.
      PurchaseRecovery.ignoreCallback = productId;

      Log(string.Format("Initiating Boost purchase with product ID: {0}", productId), 0, true);
      // The flag is set before the purchase starts, so a pending-purchase event arriving during
      // the call is treated as this buy.
      waitingForPurchaseCompleteEvent = true;
      pendingResult = result;
      RalteroApplication.Instance.PurchaseBoost(productIdNoPrefix, "World Purchase", boostConfirmTexture, (AsyncCallResult<bool> res) =>
      {
        if ((bool)res)
        {
          // do nothing (success)
        }
        else
        {
          // do nothin (failure)
        }
      });

      buyStartTime = Time.time;
      // Success comes only from ProcessPendingPurchase clearing the flag; the purchase callback
      // leaves result untouched, and a timeout leaves success false.
      while (waitingForPurchaseCompleteEvent)
      {
        if (Time.time - buyStartTime > buyTimeout)
        {
          waitingForPurchaseCompleteEvent = false;
          yield break;
        }
        yield return null;
      }

      euInput.ignoreAllInputs = false;
    }
  }

  public void OnEnterShow()
  {
    // Remembers whether check-input was on, so that OnEnterHide turns it back on only in that
    // case.
    checkInputEnabled = TriPeaks.Inst.isCheckInput();
    RalteroApplication.Instance.ApplicationState = RalteroApplicationState.NoInput;
    TriPeaks.Inst.checkInputOff();
  }

  public void OnEnterHide()
  {
    RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Active;
    if (checkInputEnabled)
    {
      TriPeaks.Inst.checkInputOn();
    }
  }

  /// <summary>
  /// Invoked by the IAP manager's event. It does nothing until a panel has set wConfig and looks up
  /// pending purchases by the unprefixed product id.
  /// </summary>
  void ProcessPendingPurchase()
  {
    if (wConfig != null)
    {
      List<IPlatformPurchase> pendingPurchases = TripeaksIAPManager.GetPendingPurchases(wConfig.worldProductId);
      if (pendingPurchases == null || pendingPurchases.Count == 0)
      {
        return;
      }

      foreach (var purchase in pendingPurchases)
      {
        // Transactions that are not valid and new are consumed when they have an id, but they
        // grant nothing.
        if (!TripeaksIAPSyncNamespace.Inst.IsValidNewTransactionId(purchase.TransactionId))
        {
          if (!string.IsNullOrEmpty(purchase.TransactionId))
          {
            TripeaksIAPManager.ConsumePurchase(purchase);
          }
        }
        else
        {
          // During an active buy, only pendingResult is marked, and DoBuyWorldClicked does the
          // unlocking and rewards; otherwise the purchase is recovered and rewarded here.
          if (waitingForPurchaseCompleteEvent)
          {
            waitingForPurchaseCompleteEvent = false;
            pendingResult.success = true;
          }
          else
          {
            TPL.IAPInfo(purchase.ProductId, "purchase_recovered", string.Empty, purchase.TransactionId);
            UnlockWorld(wConfig.trackId);
            AwardBonusCoins(wConfig);
            CloseWorldPurchaseDialog();

            if (wConfig)
            {
              TriPeaksWorldUnlockEnterDialog.LoadAndCall((inst) => inst.ShowWorldUnlockEnterDialog(wConfig, false));
            }
          }

          TripeaksAnalyticsV2.SendPurchaseEvent(wConfig.worldPurchaseAnalyticKey, purchase.ProductId, 1, purchase.TransactionId, null, null);
          // The cents come from the current worldPrice text, so they reflect whatever
          // DoUpdatePrice last wrote.
          int valueInCents = PriceHelper.GetPriceInCentsFromText(worldPrice);
          TriPeaksAnalyticsHelper.savedData.AddToTotalSpentInCents(valueInCents);
          if (onWorldPurchased != null)
          {
            onWorldPurchased(valueInCents);
          }

          int alohaPoints = 0;

          // Aloha points are recorded with the transaction only while VIP is available; otherwise
          // zero is sent.
          if (VIPManager.IsVIPAvailable())
          {
            alohaPoints = wConfig.alohaPoints;
          }

          TripeaksIAPSyncNamespace.Inst.AddTransaction(purchase.TransactionId, purchase.ProductId, cents, wConfig.worldPurchaseBonusCoinAmount, 0,
            null, null, null, alohaPoints);

          TripeaksIAPManager.ConsumePurchase(purchase);

          // The full alohaPoints value is passed, but ShowPurchaseConfirmation does nothing unless
          // VIP is available.
          ShowPurchaseConfirmation(1, wConfig.alohaPoints, purchase.ProductId);
        }
      }
    }
  }

  void AwardBonusCoins(TriPeaksWorldPurchaseConfig wCfg)
  {
    if (wCfg != null)
    {
      // With the default config, this grants 19500 coins, tagged with the analytics key plus
      // "_unlock".
      long amt = wCfg.worldPurchaseBonusCoinAmount;
      PlayerData.GetPlayerData().ChangeCoins(amt, new PlayerData.TokenAdjustInfo(wCfg.worldPurchaseAnalyticKey + "_unlock", string.Empty));
    }
  }

  void UnlockWorld(int trackId)
  {
    // Only the two known world tracks set a flag; any other trackId changes nothing.
    if (trackId == PlayfieldDataDB.TIKISKIES_TRACK_ID)
    {
      FlagInventory.Inst.World2Unlock = true;
    }
    else if (trackId == PlayfieldDataDB.TIKISEAS_TRACK_ID)
    {
      FlagInventory.Inst.World3Unlock = true;
    }
  }

  bool IsWorldUnlocked(int trackId)
  {
    // Returns true only for those two tracks when their flag is set.
    if (trackId == PlayfieldDataDB.TIKISKIES_TRACK_ID && FlagInventory.Inst.World2Unlock)
    {
      return true;
    }
    else if (trackId == PlayfieldDataDB.TIKISEAS_TRACK_ID && FlagInventory.Inst.World3Unlock)
    {
      return true;
    }
    else
    {
      return false;
    }
  }

  public void GoToWorldSelector()
  {
    UpdateMgr.Inst.StartSequence(gameObject, DoGoToWorldSelector());
  }

  IEnumerator DoGoToWorldSelector()
  {
    bool hideProgress = false;
    // The cleanup hides the progress tracker only once it has been shown, including when the
    // sequence ends early.
    CoroutineHelper.RegisterCleanup(() =>
    {
      if (hideProgress)
      {
        DownloadProgressTracker.Hide();
      }
    });
    DownloadProgressTracker.Show();
    hideProgress = true;

    while (!LoadingClouds.Inst)
    {
      yield return null;
    }

    LoadingClouds.Inst.StartLoading(true, null);

    // The world selector loads only after the clouds have finished closing over the island.
    while (LoadingClouds.Inst.IsCloudClosing)
    {
      yield return null;
    }

    bool finishedLoading = false;
    // With callOnFailure true, finishedLoading is set even without an instance, so the wait below
    // ends either way.
    WorldSelectorController.LoadAndCall((inst) =>
    {
      if (inst)
      {
        inst.CacheFromIsland();
        inst.WaitShow();
      }
      finishedLoading = true;
    }, true);

    NewUICompatibilityHelper.Inst.HideUIElements();
    IslandController.CurrentController.ExitToWorldMap(true);

    while (!finishedLoading)
    {
      yield return null;
    }

    // Releasing the clouds' wait lets them open; the sequence ends when they stop closing.
    LoadingClouds.Inst.waiting = false;
    while (LoadingClouds.Inst.IsCloudClosing)
    {
      yield return null;
    }
  }

  /// <summary>
  /// Returns the first entry for the track, or null if there is none.
  /// </summary>
  public WorldPurchaseDialogInfo GetWorldPurchaseDialogInfoByTrack(int trackId)
  {
    if (worldPurchaseDialogInfos != null)
    {
      for (int i = 0; i < worldPurchaseDialogInfos.Length; i++)
      {
        WorldPurchaseDialogInfo info = worldPurchaseDialogInfos[i];
        if (info != null && info.trackId == trackId)
        {
          return info;
        }
      }
    }
    return null;
  }

  public static void Log(string msg, int type = 0, bool breadcrumb = false)
  {
  }


  void ShowPurchaseConfirmation(int amnt, int alohaPoints, string source_id)
  {
    // With amnt 1 and 450 aloha points, VIP gains 450 points and the VIP panel shows 450 under the
    // current title text.
    if (amnt > 0 && VIPManager.IsVIPAvailable())
    {
      VIPManager.UpgradeVIPPoints(alohaPoints, "world purchase", source_id);

      VIPPurchaseUIController.LoadAndCall(
            (VIPPurchaseUIController Inst) =>
            {
              Inst.InitializeAndShow(0, 0, 0, worldTitle.text,
                  alohaPoints * amnt, null);
            }
        );
    }
  }
}
