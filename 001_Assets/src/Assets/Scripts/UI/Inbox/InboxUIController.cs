/*
 * Runs the inbox panel, loaded on demand through PrefabInstance.UseType and kept as a single
 * instance whose canvas renders with the main camera. When showing starts it sets the news button
 * from config and refreshes the counts. When showing finishes it selects the first tab whose count
 * text is not "0", checking rewards, then messages, then news, and updates the inbox. Closing
 * hides the panel, refreshes the counts and retries the HUD button. Once hidden, the item pool is
 * cleared.
 */
using System.Collections;
using Delegates;
using Ixviro.V1_1;
using UnityEngine;
using UnityEngine.SceneManagement;


[CanUnloadPrefabInstance]
public class InboxUIController : UIBaseController
{
  public BetterButton rewardBtn;
  public BetterButton msgBtn;
  public BetterButton newsBtn;
  public static InboxUIController Inst;

    void Awake()
    {
        if(Inst != null)
        {
            Debug.LogError("Multiple instance of InboxUIController ...");
            GameObject.Destroy(this.gameObject);
            return;
        }
        Inst = this;

        this.GetComponent<Canvas>().worldCamera = Camera.main;
    }

  public static void LoadAndCall(Delegates.Action<InboxUIController> action, bool callOnFailure = false, bool activityIndicator = true)
  {
    PrefabInstance.UseType<InboxUIController>(() => Inst, delegate () {
      action(Inst);
    }, callOnFailure, activityIndicator);
  }
  
  /// <summary>
  /// Always passes true as callOnFailure to UseType, then uses its own callOnFailure to decide
  /// whether action runs without an instance. It yields the action's result, or null if the action
  /// did not run.
  /// </summary>
  public static IEnumerator DoLoadAndCall(ActionWithReturn<CoroutineHandle, InboxUIController> action, bool callOnFailure = false, bool activityIndicator = true)
  {
    bool loaded = false;
    object result = null;
    PrefabInstance.UseType<InboxUIController>(() => Inst, delegate ()
    {
      loaded = true;
      if (Inst || callOnFailure)
      {
        result = action.Invoke(Inst);
      }
    }, true, activityIndicator);

    while (!loaded)
      yield return null;

    yield return result;
  }

  protected override void OnDidStartShow()
  {
    base.OnDidStartShow();
    newsBtn.gameObject.SetActive(TripeaksGlobals.Inst.inboxCfg.isAllowNews);
    // Update Msg Count
    UpdateMgr.Inst.StartSequence(InboxHudButtonUIController.Inst.UpdateInboxMsgCount(delegate () { }, 100));
  }

  protected override void OnDidFinishShow()
  {
    base.OnDidFinishShow();
    // Select First Non-zero Tab
    if (InboxManager.Inst.rewardsTab.itemCountText.text != "0")
    {
      rewardBtn.onClickStarted();
    }
    else if (InboxManager.Inst.msgTab.itemCountText.text != "0")
    {
      msgBtn.onClickStarted();
    }else if (TripeaksGlobals.Inst.inboxCfg.isAllowNews && InboxManager.Inst.newsTab.itemCountText.text != "0")
    {
      newsBtn.onClickStarted();
    }
    // Update Inbox
    InboxManager.Inst.UpdateInbox(25);
  }

  public void OnCloseButtonClick(bool forceQuit = true)
  {
    // Only a call with forceQuit false waits for the active tab's ReadyToRespond; the default
    // closes at once.
    if(!forceQuit && !InboxManager.Inst.activeTab.ReadyToRespond())
    {
      return;
    }
    Hide();
    UpdateMgr.Inst.StartSequence(InboxHudButtonUIController.Inst.UpdateInboxMsgCount(delegate () {
      InboxHudButtonUIController.Inst.TryShow();
    }, 100));
  }

  protected override void OnDidFinishHide()
  {
    base.OnDidFinishHide();
    InboxManager.Inst.ClearPool();
  }
  
  public bool IsShowing()
  {
    return panel.activeInHierarchy;
  }

}
