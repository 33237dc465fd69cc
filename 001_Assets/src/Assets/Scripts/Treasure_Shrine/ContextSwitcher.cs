using Ixviro.V1_1;

public class ContextSwitcher
{
	private object fromContext;

	public void HideAndSaveContext()
	{
		WorldMapController worldMapController = WorldMapSwitch.Inst.GetActiveWorldMapController();
		if (worldMapController != null && worldMapController.IsShowing())
		{
			worldMapController.Hide();
			fromContext = worldMapController;
		}
		else
		{
			IslandController currentIsland = IslandController.CurrentController;
			if (currentIsland != null && currentIsland.IsShowing())
			{
				currentIsland.Hide();
				fromContext = currentIsland;
			}
		}
	}

	public void ReturnToContext()
	{
		if (fromContext is WorldMapController)
		{
			((WorldMapController)fromContext).Show(new WorldMapController.ShowConfig() {
				needCloudLoadingAnimation = false
			});
		}
		else if (fromContext is IslandController)
		{
			ContextSwitch.PresentBaseUI<IslandController>(null, null);
		}
		fromContext = null;
	}
}
