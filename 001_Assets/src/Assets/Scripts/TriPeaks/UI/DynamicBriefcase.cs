/*
 * On first activation, builds one page for every ten bonus levels. Each page is added to the
 * scroll view, and its level nodes are handed to the briefcase in order. Later activations only
 * turn on every page's level root.
 */
using UnityEngine;
using System.Collections.Generic;
using Ixviro.V1_0;

public class DynamicBriefcase : MonoBehaviour
{
	public OpenBriefcase briefcase;
	public BriefcasePage briefcasePagePrefab;
	public euScrollView scrollview;
	public MaskPlane mask;

	private bool initialized = false;
	private List<BriefcasePage> briefcasePages = new List<BriefcasePage>();

	private void Initialize()
	{
		this.initialized = true;
		int totalLevels = TripeaksGlobals.Inst.playfieldDataDB.bonusTracks[0].playfieldDatas.Length;
		// Integer division drops a partial page, so 25 levels give 2 pages.
		int numPages = totalLevels / 10;

		briefcase.levelNodeRoots = new GameObject[totalLevels];

		var subView = new euScrollView.euViewRow[1];
		subView[0] = new euScrollView.euViewRow();
		subView[0].subViews = new euScrollView.SubView[numPages];
		
		int allLevelsIndex = 0;
		for (int i = 0; i < numPages; i++)
		{
			var page = Instantiate(briefcasePagePrefab) as BriefcasePage;
			page.transform.parent = transform;
			// Each page sits 100 units further along its anchor's X offset.
			page.euView.anchor.offsetX.val = 100 * i;
			briefcasePages.Add(page);

			var sub = new euScrollView.SubView();
			sub.name = "Page" + i;
			sub.view = page.euView;
			subView[0].subViews[i] = sub;

			foreach (var levelNode in page.levels)
			{
				briefcase.levelNodeRoots[allLevelsIndex] = levelNode;
				// Names count across all pages from 1 in three digits, so the 13th node is
				// blvl013.
				levelNode.name = "blvl" + (allLevelsIndex+1).ToString("D3");
				++allLevelsIndex;
			}
		}
		scrollview.AddSubViews(subView);
		mask.Reinitialize();
	}

	public void ActivateBriefcase(Dispatcher sender)
	{
		if (false == this.initialized)
		{
			Initialize();
		}
		foreach (var page in briefcasePages)
		{
			page.levelRoot.SetActive(true);
		}
	}
}
