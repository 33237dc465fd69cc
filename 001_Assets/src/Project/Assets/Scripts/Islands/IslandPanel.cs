/*
 * Drives an island's world-space panel: it shows the gold star count against the island's maximum,
 * refreshes the TikiLevelNode children, and finds nodes by level number for treasure and tribute
 * features. The controller, the level nodes and the island info are looked up lazily and cached.
 * Start caches the controller and nodes again and points the Canvas at the main camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class IslandPanel : MonoBehaviour {
	public UnityEngine.UI.Text starCountUI;

	private IslandController m_IslandCtrl;
	private TikiLevelNode[] m_LevelNodes;
	private IslandManager.IslandInfo m_IslandInfo;

    /// <summary>
    /// Looked up in the parents on first use; while none is found, each access logs an error and
    /// returns null.
    /// </summary>
    IslandController IslandCtrl {
        get {
            if(m_IslandCtrl == null) {
                m_IslandCtrl = GetComponentInParent<IslandController>();
            }
			if(m_IslandCtrl == null) {
				Debug.LogError("There is no island Controller for island panel");
			}
			return m_IslandCtrl;
        }
    }
	
	TikiLevelNode[] LevelNodes {
		get {
			if(m_LevelNodes == null) {
				// Passing true includes inactive children, so hidden nodes are refreshed and found
				// too.
				m_LevelNodes = GetComponentsInChildren<TikiLevelNode>(true);
			}
			return m_LevelNodes;
		}
	}
	
	IslandManager.IslandInfo IslandInfo {
		get {
			if(m_IslandInfo == null) {
				// Fetched once from IslandManager by the controller's track and island IDs, then
				// reused.
				m_IslandInfo = IslandManager.Inst.GetIslandInfo(IslandCtrl.trackID, IslandCtrl.islandID);
			}
			return m_IslandInfo;
		}
	}
	
	void Start() {
		m_IslandCtrl = GetComponentInParent<IslandController>();
		m_LevelNodes = GetComponentsInChildren<TikiLevelNode>(true);
		GetComponent<Canvas>().worldCamera = Camera.main;
	}
	
	/// <summary>
	/// notRefreshNodes holds level numbers to skip; null refreshes every node.
	/// </summary>
	public void Refresh(int[] notRefreshNodes = null) {
		if(starCountUI != null) {
			int startLevelNum_ = IslandInfo.startLevelNum;
			int endLevelNum_ = IslandInfo.endLevelNum;
			int goldenStarCount = IslandInfo.GoldStarCount;
			// The maximum is three stars per level over the inclusive range: levels 16 to 30 give
			// 15 * 3 = 45, shown as e.g. "12/45".
			starCountUI.text = goldenStarCount.ToString() + "/" + ((endLevelNum_ - startLevelNum_ + 1) * 3).ToString();
		}
		foreach (TikiLevelNode levelNode in LevelNodes)
		{
			if (ContainsIntNumber(notRefreshNodes, levelNode.LevelNum))
				continue;

			levelNode.Refresh();
		}
	}
	
	public TikiLevelNode GetCurrentLevelNode() {
		int currentLevelNum = IslandInfo.CurrentLevelNum;
		return GetLevelNode(currentLevelNum);
	}
	
	public TikiLevelNode GetLevelNode(int levelNum_) {
		// Returns the first node with a matching number, or null.
		foreach(TikiLevelNode node in LevelNodes) {
			if(node.LevelNum == levelNum_) {
				return node;
			}
		}
		return null;
	}

	public TikiLevelNode GetPoiTreasureNode(){
		PoisTreasure poisTreasure = PoisTreasure.Inst;
		TikiLevelNode poiTreasureNode = null;
		// A node is returned only when the feature is on, a PoisTreasure instance exists and its
		// level is on this island; otherwise, or if this panel has no node for that level, the
		// result is null.
		if(TripeaksGlobals.Inst.poisTreasureConfig.PoisTreasureFeatureEnabled && poisTreasure && poisTreasure.PoiLevelNodeFromCurrentIsland(IslandInfo))
			poiTreasureNode = GetLevelNode(poisTreasure.GetPoisTreasureLevelNum());
		
		return poiTreasureNode;
	}

    public FastList<TikiLevelNode> GetPerkTributeNodes() {

		// Always returns a list, empty when nothing matches.
		FastList<TikiLevelNode> tributeNodes = new FastList<TikiLevelNode>(64);
        if (IslandInfo != null && ClubPerkTributeManager.Inst.TributeFromCurrentIsland(IslandInfo)) {
			FastList<ClubPerkTributeManager.TributeLocation> tributeInfo = ClubPerkTributeManager.Inst.GetTributeLocationInfo();
			if (tributeInfo != null && IslandManager.Inst != null) {
                for (int i = 0; i < tributeInfo.Count; i++) {
					// A tribute location is kept only if it is available, on this island's track,
					// its level maps to this same island, and this panel has a node for it.
					if (tributeInfo[i].available && 
						tributeInfo[i].trackId == IslandInfo.trackID &&
						IslandManager.Inst.GetIslandInfoThroughLevelNum(tributeInfo[i].trackId, tributeInfo[i].levelNum) != null &&
						IslandInfo.islandID == IslandManager.Inst.GetIslandInfoThroughLevelNum(tributeInfo[i].trackId, tributeInfo[i].levelNum).islandID &&
                        GetLevelNode(tributeInfo[i].levelNum) != null) {
                        tributeNodes.Add(GetLevelNode(tributeInfo[i].levelNum));
                    }
                }
            }
        }
		return tributeNodes;
	}
	
	/// <summary>
	/// A null array counts as empty.
	/// </summary>
	private bool ContainsIntNumber(int[] array, int checkInt)
	{
		if (array == null)
			return false;

		foreach (int i in array) 
		{
			if (i == checkInt)
				return true;
		}
		return false;
	}

}
