/*
 * Clickable world-map boat that passes its track and island IDs to the active map controller and
 * can replay its idle animation state.
 */
using UnityEngine;

public class WorldMapBoatPanel : MonoBehaviour
{
	public int trackID;
	public int islandID;

	public Animator animator;
	public string idleAnimState;
	
	public void OnClick()
	{
		WorldMapSwitch.Inst.GetActiveWorldMapController().OnIslandClick(trackID, islandID);
	}

	public void Refresh()
	{
		if (animator != null)
		{
			// Playback is skipped when there is no animator or the state name is empty.
			if (idleAnimState != string.Empty)
			{
				animator.Play(idleAnimState);
			}
		}
	}
}
