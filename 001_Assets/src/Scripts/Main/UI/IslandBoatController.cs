using UnityEngine;

public class IslandBoatController : MonoBehaviour
{

    /// <summary>
    /// Associated track id. We call NewUICompatibilityHelper with this track id
    /// when we click our boat so that it knows which briefcase
    /// to show.
    /// </summary>
	public int trackID;

	public void OnClickBoat()
	{
        NewUICompatibilityHelper.Inst.OnClickBriefcase(trackID); 
	}
}
