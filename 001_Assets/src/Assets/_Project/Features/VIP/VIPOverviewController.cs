/*
 * Builds the VIP overview screen: one list item per level from 1 to MAX_VIP_LEVELS, each filled
 * with basic and premium benefits, and FAQ rows built from VIPFaqCfgDB. The list items are created
 * first and stored in levelItemDict by level, and CreateAndSetBenefitItem then looks each benefit
 * level up there. That order matters, because a benefit level with no stored item is skipped. Each
 * level's benefits are passed along with the previous level's list so the item can mark what
 * changed. Finally, every item's trays are hidden, and trays are then shown only for the player's
 * current level and the levels above it.
 */
using System.Collections.Generic;
using UnityEngine;

public class VIPOverviewController : MonoBehaviour
{
    public GameObject scrollContentObj;
    public GameObject listItemPrefab;
    public Transform faqContent;
    public GameObject faqPrefab;

    /// <summary>
    /// Maps a level number to its list item. A rebuild overwrites the entries for levels 1..MAX,
    /// and the dictionary is never cleared here.
    /// </summary>
    private Dictionary<int, GameObject> levelItemDict = new Dictionary<int, GameObject>();

    public void CreateAndShowOverviewListItems(Dictionary<int, List<string>> basicBenefitsPerLevelDict, Dictionary<int, List<string>> premiumBenefitsPerLevelDict)
    {
        if (listItemPrefab != null && scrollContentObj != null)
        {
            // Earlier items are found by the "viplevelitem" tag, so the list item prefab must
            // carry that tag or old rows will stay in the list.
            this.DestroyAnyExistingBenefits();

            // The range is inclusive: with MAX_VIP_LEVELS = 10, ten items are created and keyed 1
            // through 10.
            for (int i = 1 ; i <= VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS ; i++)
            {
                GameObject obj = Instantiate(listItemPrefab,scrollContentObj.transform) as GameObject;

                if (obj != null)
                {
                    // Resets the local transform so the prefab's own scale, rotation or position
                    // does not distort the layout under the scroll content.
                    obj.transform.localScale = Vector3.one;
                    obj.transform.localRotation = Quaternion.identity;
                    obj.transform.localPosition = Vector3.zero;

                    levelItemDict[i] = obj;

                    VIPOverviewListItemCtrl levelItem = obj.GetComponent<VIPOverviewListItemCtrl>();
                    if (levelItem != null)
                    {
                        levelItem.SetBadgeText(i.ToString());

                        // Only the top level's item gets the special badge animation.
                        if (i == VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS)
                        {
                            levelItem.PlayAnimation("scaleBurst_idle_special");
                        }
                    }
                }
            }

            foreach (KeyValuePair<int, List<string>> kvp in basicBenefitsPerLevelDict)
            {
                int key = kvp.Key;
                var priorBenefits = new List<string>();
                // Level 1 compares against an empty list. A key above 1 needs key-1 in the same
                // dictionary, or the indexer throws KeyNotFoundException.
                if (key > 1)
                {
                    priorBenefits = basicBenefitsPerLevelDict[key-1];
                }
                this.CreateAndSetBenefitItem(kvp.Key, kvp.Value, VIPOverviewBenefitType.BASIC_BENEFITS, priorBenefits);
            }

            foreach(KeyValuePair<int, List<string>> kvp in premiumBenefitsPerLevelDict)
            {
                int key = kvp.Key;
                List<string> priorBenefits = new List<string>();
                if (key > 1)
                {
                    priorBenefits = premiumBenefitsPerLevelDict[key - 1];
                }
                this.CreateAndSetBenefitItem(kvp.Key, kvp.Value, VIPOverviewBenefitType.PREMIUM_BENEFITS, priorBenefits);
            }

            // Both trays are hidden on every item first, so levels below the reached level end up
            // showing no tray at all.
            if (levelItemDict != null && levelItemDict.Count > 0)
            {
                foreach(KeyValuePair<int, GameObject> obj in levelItemDict)
                {
                    if (obj.Value != null)
                    {
                        obj.Value.GetComponent<VIPOverviewListItemCtrl>().DeactivateAllTrays();
                    }
                }

                foreach(var obj in levelItemDict)
                {
                    // Example: with reached level 3, item 3 gets the buy tray, items 4 to MAX get
                    // the points tray, and items 1 and 2 stay hidden.
                    int reachedLevel = VIPSyncNamespace.Inst.GetVIPLevel();
                    if (obj.Key == reachedLevel)
                    {
                        if (obj.Value != null)
                        {
                            obj.Value.GetComponent<VIPOverviewListItemCtrl>().SetItemTray(reachedLevel, obj.Key, true);
                        }
                    }

                    if (obj.Key > reachedLevel)
                    {
                        if (obj.Value != null)
                        {
                            obj.Value.GetComponent<VIPOverviewListItemCtrl>().SetItemTray(reachedLevel, obj.Key, false);
                        }
                    }

                }
            }
        }
    }

    /// <summary>
    /// Benefit levels outside the created range, or items without a VIPOverviewListItemCtrl, are
    /// silently skipped.
    /// </summary>
    private void CreateAndSetBenefitItem(int level, List<string> benefits, VIPOverviewBenefitType type, List<string> prevLevelBenefits)
    {
        if (levelItemDict.ContainsKey(level))
        {
            GameObject obj = levelItemDict[level];
            VIPOverviewListItemCtrl levelItem = null;
            if (obj != null)
            {
                levelItem = obj.GetComponent<VIPOverviewListItemCtrl>();

                if (levelItem != null)
                {
                    levelItem.SetListItem(level, benefits, type, prevLevelBenefits);
                }
            }
        }
    }

    private void DestroyAnyExistingBenefits()
    {
        // FindGameObjectsWithTag returns only active objects, so tagged items that are inactive at
        // that moment are not destroyed.
        GameObject[] allItems = GameObject.FindGameObjectsWithTag("viplevelitem");
        foreach (GameObject go in allItems)
        {
            Destroy(go);
        }
    }

    /// <summary>
    /// Existing FAQ rows are not removed first, so each call adds a full new set under faqContent.
    /// A null vipFaqs list or a null entry produces no row.
    /// </summary>
    public void CreateFAQListItems()
    {
        if (VIPFaqCfgDB.Inst.vipFaqs == null)
            return;

        foreach (VIPFaq faq in VIPFaqCfgDB.Inst.vipFaqs)
        {
            if (faq != null)
            {
                // The row is instantiated without a parent and reparented after Initialize, and
                // its local transform is then reset to fit the layout.
                var itemObj = Instantiate(faqPrefab);
                var faqCtrl = itemObj.GetComponent<VIPFaqListItemController>();
                faqCtrl.Initialize(faq);
                faqCtrl.transform.SetParent(faqContent);
                faqCtrl.transform.localScale = Vector3.one;
                faqCtrl.transform.localRotation = Quaternion.identity;
                faqCtrl.transform.localPosition = Vector3.zero;
            }
        }
    }
}
