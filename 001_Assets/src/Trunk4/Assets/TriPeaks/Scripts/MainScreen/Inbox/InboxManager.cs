/*
 * Runs the inbox screen's three tabs and creates the list items they show. A single instance
 * registers itself in Awake. Each tab click sends an analytics event, stops the update sequences
 * stored for the other two tabs, records the new active tab and starts that tab's UpdateInbox
 * sequence through UpdateMgr. List items are instantiated inactive under a scene-root pool object;
 * callers move them into a tab list and later destroy them with RemoveInboxListItem.
 */
using UnityEngine;

public class InboxManager : MonoBehaviour
{
    public GameObject inboxListItemPrefab;
    public InboxTabManager msgTab;
    public InboxTabManager rewardsTab;
    public InboxTabManager newsTab;
    
    /// <summary>
    /// Stays null until a tab is clicked; the property below then falls back to rewardsTab, so
    /// rewards is the default tab.
    /// </summary>
    private InboxTabManager activeTab_;
    public InboxTabManager activeTab
    {
        get
        {
            if (activeTab_ == null)
            {
                activeTab_ = rewardsTab;
            }
            return activeTab_;
        }
    }

    // object pool for list item
    Transform inboxListItemPool;
    public static InboxManager Inst;

    private void Awake()
    {
        // A second instance logs an error and destroys its own GameObject, returning before it
        // creates a pool.
        if (Inst != null)
        {
            TPL.Error("Multiple instance of InboxManager ...", TPL.Topic.NONE);
            Destroy(gameObject);
            return;
        }
        Inst = this;  

        if (inboxListItemPool == null)
        {
            // The pool is a new empty GameObject at the scene root, not a child of this manager.
            inboxListItemPool = new GameObject().transform;
            inboxListItemPool.name = "InboxListItemPool";
        }
    }

    public void UpdateInbox(int limit = 25)
    {
        // Uses the tab the property resolves, so with no tab clicked yet this updates rewardsTab.
        UpdateMgr.Inst.StartSequence(activeTab.gameObject, activeTab.UpdateInbox(limit: limit));
    }

    public void SetParentAndTransform(GameObject msgGO, Transform parent)
    {
        // SetParent keeps the world transform by default, so the local values are reset afterwards
        // to put the item at the parent's origin with unit scale and no rotation.
        msgGO.transform.SetParent(parent);
        msgGO.transform.localScale = Vector3.one;
        msgGO.transform.localRotation = Quaternion.identity;
        msgGO.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// This function creates a list item in the InboxListPool
    /// Call RemoveInboxListItem to remove list item
    /// </summary>
    /// <param name="listItem"></param>
    /// <returns></returns>
    public GameObject GetInboxListItem(GameObject listItem = null)
    {
        // Returns null when no prefab is assigned, and callers must handle that.
        if (!inboxListItemPrefab)
            return null;

        GameObject listItem_ = Instantiate(inboxListItemPrefab) as GameObject;
        
        listItem_.transform.SetParent(inboxListItemPool);

        listItem_.GetComponent<InboxListItemUIController>().Reset();

        // we need to attach the list item into active table list first
        // then make it actived by calling setActive(true)
        listItem_.SetActive(false);

        return listItem_;
    }

    public void OnClickNewsTab(bool forceRefresh = false)
    {
        // Clicking the tab that is already active does nothing: no analytics event and no refresh.
        if (activeTab_ == newsTab) return;
        TripeaksAnalyticsV2.SendUIEvent("inbox", "tab_click", "newsTab");

        DoOnClickNewsTab(forceRefresh);
    }

    private void DoOnClickNewsTab(bool forceRefresh = false)
    {
        // Only the other two tabs' stored sequences are stopped; a second click on the active tab
        // never reaches this method because of the guard in OnClickNewsTab.
        UpdateMgr.Inst.StopSequence(updateReward, true);
        UpdateMgr.Inst.StopSequence(updateMsg, true);

        activeTab_ = newsTab;
        // forceRefresh goes in as UpdateInbox's first argument, and the returned handle is kept so
        // a click on another tab can stop it.
        updateNews = UpdateMgr.Inst.StartSequence(newsTab.gameObject, newsTab.UpdateInbox(forceRefresh));
    }

    public void OnClickMsgTab(bool forceRefresh = false)
    {
        if(activeTab_ == msgTab) return;
        TripeaksAnalyticsV2.SendUIEvent("inbox", "tab_click", "msgTab");
        
        DoOnClickMsgTab(forceRefresh);
    }

    private void DoOnClickMsgTab(bool forceRefresh = false)
    {
        UpdateMgr.Inst.StopSequence(updateReward, true);
        UpdateMgr.Inst.StopSequence(updateNews, true);

        activeTab_ = msgTab;
        updateMsg = UpdateMgr.Inst.StartSequence(msgTab.gameObject, msgTab.UpdateInbox(forceRefresh));
    }

    public void OnClickRewardTab(bool forceRefresh = false)
    {
        // Compares the field rather than the property, so the first click on rewards, made while
        // activeTab_ is still null, is not skipped.
        if (activeTab_ == rewardsTab) return;
        TripeaksAnalyticsV2.SendUIEvent("inbox", "tab_click", "rewardTab");

        DoOnClickRewardTab(forceRefresh);
    }

    private void DoOnClickRewardTab(bool forceRefresh = false)
    {
        UpdateMgr.Inst.StopSequence(updateMsg, true);
        UpdateMgr.Inst.StopSequence(updateNews, true);

        activeTab_ = rewardsTab;
        updateReward = UpdateMgr.Inst.StartSequence(rewardsTab.gameObject, rewardsTab.UpdateInbox(forceRefresh));
    }

    // remove the list item from box list and delete it
    public void RemoveInboxListItem(GameObject inboxMsgItem)
    {
        if (inboxMsgItem != null)
        {
            // Detaching first matters because Destroy takes effect only at the end of the frame;
            // without it the item would still count among its old parent's children until then.
            inboxMsgItem.transform.SetParent(null);
            Destroy(inboxMsgItem);
        }
    }

    public void ClearPool()
    {
        if(inboxListItemPool != null)
        {
            // Destroying the pool object also destroys every list item still parented to it.
            Destroy(inboxListItemPool.gameObject);
        }
    }

    public int GetPoolItemCount()
    {
        // Counts items created by GetInboxListItem that are still in the pool, meaning they have
        // not been moved to a tab list or removed.
        return inboxListItemPool.childCount;
    }

    /// <summary>
    /// Handle of the last sequence started for each tab, kept so the next tab click can stop it.
    /// </summary>
    CoroutineHandle updateNews;
    CoroutineHandle updateMsg;
    CoroutineHandle updateReward;
}
