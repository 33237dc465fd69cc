/*
 * Shows one tribute marker on each world-map island panel that asks for it, and keeps those
 * markers in a pool that is reused. A call to Show starts a sequence through UpdateMgr. That
 * sequence first looks for a marker that is already active on the same island and does nothing if
 * it finds one. Otherwise it reuses an inactive marker or duplicates the prefab. HideAll moves
 * every marker back under this controller and turns it off. HideAll runs when the club is left and
 * when the volcano timer's current event ends; Awake subscribes to both.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ClubPerkTributeMapUIController : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake. OnDestroy clears it only when it still points at this object.
    /// </summary>
    public static ClubPerkTributeMapUIController Inst;

    [HideInInspector]
    public WorldMapIslandPanel curIslandPanel;

    public GameObject tributeIndicatorPrefab;

    /// <summary>
    /// Pool of markers. Entries are moved and turned on or off, but none is removed until OnDestroy
    /// destroys them all.
    /// </summary>
    public FastList<ClubPerkTributeMapIndicator> tributeIndicators;

    /// <summary>
    /// trackId and islandId keep their values after hiding, so only gameObject.activeSelf shows
    /// whether a marker is in use.
    /// </summary>
    public class ClubPerkTributeMapIndicator
    {
        public GameObject gameObject;
        public RectTransform rectTransform;
        public int trackId;
        public int islandId;
    }

    void Awake()
    {
        // Only the first controller becomes Inst and subscribes to the leave-club and event-end
        // notifications. Any later one only logs a warning.
        if(Inst == null)
        {
            Inst = this;
            if (ClubsOperationManager.Inst != null)
                ClubsOperationManager.Inst.onSuccessfullyLeftClub += OnTributeHideEvent;
            if (ClubPerkVolcanoTimer.Inst != null)
                ClubPerkVolcanoTimer.Inst.onCurEventEnd += HideAll;
        }
        else
        {
            Debug.LogWarning("There is already an instance of Tribute Map UI Controller!");
        }
    }

    // Use this for initialization
    void Start ()
    {
        // The field is public and may already hold a list, so a new list with capacity 10 is made
        // only when it is null.
        if (tributeIndicators == null)
        {
            tributeIndicators = new FastList<ClubPerkTributeMapIndicator>(10);
        }
    }

    void OnDestroy()
    {
        if (tributeIndicators != null)
        {
            foreach (var i in tributeIndicators)
            {
                SceneHelper.Destroy(i.gameObject);
            }
            tributeIndicators.Clear();
            tributeIndicators = null;
        }
        if (Inst == this)
            Inst = null;
        if(ClubsOperationManager.Inst != null)
            ClubsOperationManager.Inst.onSuccessfullyLeftClub -= OnTributeHideEvent;
        if (ClubPerkVolcanoTimer.Inst != null)
            ClubPerkVolcanoTimer.Inst.onCurEventEnd -= HideAll;
    }

    public void HideAll()
    {
         // Null entries are skipped. Hidden markers are moved under this controller so they leave
         // the island panel's hierarchy and can be reused by DoShow.
         foreach(var i in tributeIndicators)
        {
            if (i == null)
                continue;

            i.rectTransform.SetParent(transform);
            i.gameObject.SetActive(false);
        }
    }

    public CoroutineHandle Show(WorldMapIslandPanel islandPanel_)
    {
        if (islandPanel_ == null)
        {
            Debug.LogError("island panel is null");
            // No sequence is started, and callers get a null handle instead of a CoroutineHandle.
            return null;
        }

        return UpdateMgr.Inst.StartSequence(DoShow(islandPanel_));
    }

    IEnumerator DoShow(WorldMapIslandPanel islandPanel_)
    {
        foreach(var indicator in tributeIndicators)
        {
            if (indicator == null)
                continue;

            // A marker that is active on another island is left alone and the loop moves on. The
            // first inactive marker in list order is taken for this island.
            if (indicator.islandId == islandPanel_.islandID && indicator.trackId == islandPanel_.trackID && indicator.gameObject.activeSelf)
            {
                yield break;
            }
            else if(!indicator.gameObject.activeSelf)
            {
                // The world position is kept while reparenting, and the local transform is reset
                // afterwards, so the marker lands exactly on the locator at unit scale.
                indicator.rectTransform.SetParent(islandPanel_.tributeIconLocator.GetComponent<RectTransform>(), true);
                indicator.rectTransform.localPosition = Vector3.zero;
                indicator.rectTransform.localRotation = Quaternion.identity;
                indicator.rectTransform.localScale = Vector3.one;
                indicator.trackId = islandPanel_.trackID;
                indicator.islandId = islandPanel_.islandID;
                indicator.gameObject.SetActive(true);
                yield break;
            }
        }

        // This point is reached only when no inactive marker exists. Without a prefab, nothing is
        // shown and the pool does not grow.
        if (tributeIndicatorPrefab != null)
        {
            var tributeIndicatorGO = SceneHelper.Duplicate(tributeIndicatorPrefab);
            var indicator = new ClubPerkTributeMapIndicator();
            indicator.gameObject = tributeIndicatorGO;
            indicator.rectTransform = tributeIndicatorGO.FastGetComponentInChildren<RectTransform>();
            indicator.rectTransform.SetParent(islandPanel_.tributeIconLocator.GetComponent<RectTransform>(), true);
            indicator.rectTransform.localPosition = Vector3.zero;
            indicator.rectTransform.localRotation = Quaternion.identity;
            indicator.rectTransform.localScale = Vector3.one;
            indicator.trackId = islandPanel_.trackID;
            indicator.islandId = islandPanel_.islandID;
            indicator.gameObject.SetActive(true);
            tributeIndicators.Add(indicator);
        }

        yield return null;
    }

    public void OnTributeHideEvent(ClubModel club_)
    {
        HideAll();
    }
}
