using UnityEngine;

public class CrossPromoMgr : MonoBehaviour
{
	public CrossPromo[] crossPromos;
	public static CrossPromoMgr Inst;

	void Awake()
	{
		Inst = this;
	}

	void OnDestroy()
	{
		Inst = null;
	}

	// Can call this on levelend, or periodically.
	public void CheckInstallations()
	{
		foreach (CrossPromo i in crossPromos)
		{
			i.CheckInstallation();
		}

		// double check whether the cross promo is done
		// Peak Season does not track when in ROW countries (which use Swrve xpromo rewards)
		// this solves that issue by checking when a user launches the game once again
		if (CrossPromoSwrveMgr.Inst != null)
			CrossPromoSwrveMgr.Inst.ProcessSwrveCrossPromoRewards();
	}

	// For backward compatability
	public CrossPromo GetByTrackId(int trackId)
	{
		foreach (CrossPromo promo in crossPromos)
		{
			if (promo.trackId == trackId)
				return promo;
		}
		return null;
	}
}
