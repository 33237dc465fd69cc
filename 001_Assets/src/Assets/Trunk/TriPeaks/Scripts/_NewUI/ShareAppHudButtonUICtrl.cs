using UnityEngine;
using Ixviro.V1_1;

// The "share the app" button of the HUD, shown on the map.
public class ShareAppHudButtonUICtrl : UIBaseController
{
	public static ShareAppHudButtonUICtrl Inst;

	void Awake()
	{
		Inst = this;
	}

	public static void StaticCleanup()
	{
		Inst = null;
	}

	public CoroutineHandle TryShow()
	{
		if (panel.activeInHierarchy)
		{
			return null;
		}
		if (NewUICompatibilityHelper.Inst.IsShowingAnnouncement || NewUICompatibilityHelper.Inst.IsAnyLeaderboardViewOpen()
			|| NewUICompatibilityHelper.Inst.IsPregameScreenOpen())
		{
			return null;
		}
		if (TriPeaks.Inst.IsMapShowing() || ClubMainScreenController.IsShowing)
		{
			return WaitShow();
		}
		return null;
	}
}
