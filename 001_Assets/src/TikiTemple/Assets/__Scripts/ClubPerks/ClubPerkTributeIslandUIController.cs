/*
 * Manages tribute markers placed on island level nodes, keyed by track and level id. The first
 * Awake becomes Inst and subscribes to the club-left and volcano-event-end events, both of which
 * hide every marker; later copies only log a warning. Show starts a sequence that reuses the first
 * inactive marker or, when none is free, duplicates the prefab and adds the copy to the pool. Hide
 * and HideAll move markers back under this object and deactivate them instead of destroying them,
 * so they stay in the pool for reuse. OnDestroy destroys the pooled markers and releases Inst and
 * the event subscriptions.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_1;
using UnityEngine;

#endregion

public class ClubPerkTributeIslandUIController : MonoBehaviour
{
    /// <summary>
    /// One pooled marker: its object, the RectTransform used to place it, and the track and level
    /// it was last shown on.
    /// </summary>
    [Serializable]
    public class ClubPerkTributeIslandIndicator
    {
        public GameObject gameObject;
        public RectTransform rectTransform;

        public int trackId;
        public int levelId;
    }

    public static ClubPerkTributeIslandUIController Inst;

    public GameObject tributeIndicatorPrefab;
    /// <summary>
    /// Pool of markers; it can be filled in the inspector, and Start creates an empty list with
    /// capacity 8 if it is null.
    /// </summary>
    public FastList<ClubPerkTributeIslandIndicator> tributeIndicators;

    private void Awake()
    {
        if (Inst == null)
        {
            Inst = this;
            if (ClubsOperationManager.Inst != null)
            {
                ClubsOperationManager.Inst.onSuccessfullyLeftClub += OnTributeHideEvent;
            }

            if (ClubPerkVolcanoTimer.Inst != null)
            {
                ClubPerkVolcanoTimer.Inst.onCurEventEnd += HideAll;
            }
        }
        else
        {
            Debug.LogWarning("There is already an instance of Tribute Island UI Controller!");
        }
    }


    private void Start()
    {
        if (tributeIndicators == null)
        {
            tributeIndicators = new FastList<ClubPerkTributeIslandIndicator>(8);
        }
    }

    private void OnDestroy()
    {
        if (tributeIndicators != null)
        {
            foreach (ClubPerkTributeIslandIndicator indicator in tributeIndicators)
            {
                SceneHelper.Destroy(indicator.gameObject);
            }

            tributeIndicators.Clear();
            tributeIndicators = null;
        }

        // Clears Inst only when this object holds it, so destroying a duplicate leaves the live
        // instance registered.
        if (Inst == this)
        {
            Inst = null;
        }

        if (ClubsOperationManager.Inst != null)
        {
            ClubsOperationManager.Inst.onSuccessfullyLeftClub -= OnTributeHideEvent;
        }

        if (ClubPerkVolcanoTimer.Inst != null)
        {
            ClubPerkVolcanoTimer.Inst.onCurEventEnd -= HideAll;
        }
    }


    public void HideAll()
    {
        foreach (ClubPerkTributeIslandIndicator indicator in tributeIndicators)
        {
            // Null pool entries are skipped.
            if(indicator == null) continue;
            // Moving the marker under this controller keeps it alive if the level node it sat on
            // is destroyed, since Unity destroys children with their parent.
            indicator.gameObject.transform.SetParent(transform);
            indicator.gameObject.SetActive(false);
        }
    }

    public void Hide(int trackId, int levelId)
    {
        foreach (ClubPerkTributeIslandIndicator indicator in tributeIndicators)
        {
            // Stops at the first marker whose track and level ids both match.
            if (indicator.levelId == levelId && indicator.trackId == trackId)
            {
                indicator.gameObject.transform.SetParent(transform);
                indicator.gameObject.SetActive(false);
                break;
            }
        }
    }

    public CoroutineHandle Show(TikiLevelNode levelNode_)
    {
        if (levelNode_ == null)
        {
            Debug.LogError("level node is null");
            return null;
        }

        // Returns the handle of the sequence that UpdateMgr starts for DoShow.
        return UpdateMgr.Inst.StartSequence(DoShow(levelNode_), SequenceType.Normal, true);
    }

    private IEnumerator DoShow(TikiLevelNode levelNode_)
    {
        // Find the first item that is avaiable
        foreach (ClubPerkTributeIslandIndicator indicator in tributeIndicators)
        {
            // An inactive marker counts as free, because hiding only deactivates it.
            if (!indicator.gameObject.activeSelf)
            {
                PrefabInstance.SetParent(indicator.rectTransform, levelNode_.GetComponent<RectTransform>(), true);
                // Resetting local position, rotation and scale places the marker at the node's
                // origin with no leftover offset from its previous parent.
                indicator.rectTransform.localPosition = Vector3.zero;
                indicator.rectTransform.localRotation = Quaternion.identity;
                indicator.rectTransform.localScale = Vector3.one;

                // The track id comes from the current island controller, not from the node.
                indicator.trackId = IslandController.CurrentController.trackID;
                indicator.levelId = levelNode_.LevelNum;
                indicator.gameObject.SetActive(true);
                yield break;
            }
        }

        // With no free marker and no prefab, nothing is shown.
        if (tributeIndicatorPrefab != null)
        {
            GameObject tributeIndicatorGO = SceneHelper.Duplicate(tributeIndicatorPrefab);
            ClubPerkTributeIslandIndicator
                indicator = new ClubPerkTributeIslandIndicator();
            indicator.gameObject = tributeIndicatorGO;
            indicator.rectTransform = tributeIndicatorGO.FastGetComponentInChildren<RectTransform>();

            PrefabInstance.SetParent(indicator.rectTransform, levelNode_.GetComponent<RectTransform>(), true);
            indicator.rectTransform.localPosition = Vector3.zero;
            indicator.rectTransform.localRotation = Quaternion.identity;
            indicator.rectTransform.localScale = Vector3.one;

            indicator.trackId = IslandController.CurrentController.trackID;
            indicator.levelId = levelNode_.LevelNum;
            indicator.gameObject.SetActive(true);
            // Added to the pool so later calls can reuse it once it is hidden.
            tributeIndicators.Add(indicator);
        }

        yield return null;
    }

    /// <summary>
    /// Leaving any club hides every marker, whichever club is passed.
    /// </summary>
    public void OnTributeHideEvent(ClubModel club_)
    {
        HideAll();
    }
}
