using UnityEngine;
using UnityEngine.UI;

namespace Ixviro.V1_1
{
	public static class ScrollHelper
	{
		// is the item seen in the area: entirely, or (entirely false) at least in part
		public static bool IsInside(RectTransform item, RectTransform area, bool entirely = false)
		{
			Vector3[] i = new Vector3[4];
			Vector3[] a = new Vector3[4];
			item.GetWorldCorners(i);
			area.GetWorldCorners(a);
			// corners: 0 bottom left, 2 top right
			if (entirely)
			{
				return i[0].x >= a[0].x && i[0].y >= a[0].y && i[2].x <= a[2].x && i[2].y <= a[2].y;
			}
			return i[0].x < a[2].x && i[2].x > a[0].x && i[0].y < a[2].y && i[2].y > a[0].y;
		}

		// in the scroll view's visible area
		public static bool IsInside(RectTransform item, ScrollRect scroll, bool entirely = false)
		{
			RectTransform area = scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform;
			return IsInside(item, area, entirely);
		}
	}
}
