/*
 * Sets the scroll view's column limit to one per ten bonus levels, rounding down, so 25 levels
 * give 2.
 */
using UnityEngine;
using Ixviro.V1_0;

public class ScrollviewMaxColumnUpdater : MonoBehaviour
{
	public euScrollView scrollview;

	public void UpdateMaxColumn(Dispatcher sender)
	{
		var numAvailableLevels = TripeaksGlobals.Inst.playfieldDataDB.bonusTracks[0].NumAvailableLevels;
		var numPages = numAvailableLevels / 10;
		this.scrollview.maxColumn = numPages;
	}
}
