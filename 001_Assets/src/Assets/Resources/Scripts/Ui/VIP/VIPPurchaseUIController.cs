using UnityEngine;
using Ixviro.V1_1;

/// <summary>
/// The "thank you" dialog after a purchase: what was bought and the aloha (VIP) points it gave.
/// </summary>
public class VIPPurchaseUIController : UIBaseController
{
	public static VIPPurchaseUIController Inst;

	public UnityEngine.UI.Text titleText;
	public UnityEngine.UI.Text coinsText;
	public UnityEngine.UI.Text wildsText;
	public UnityEngine.UI.Text redStarBoostersText;
	public UnityEngine.UI.Text volcanosText;
	public UnityEngine.UI.Text alohaPointsText;
	public VIPRainbowController purchaseRainbowController;

	private System.Action onClose;

	public static void LoadAndCall(Delegates.Action<VIPPurchaseUIController> action, bool callOnFailure = false, bool activityIndicator = true)
	{
		PrefabInstance.UseType<VIPPurchaseUIController>(delegate() { return VIPPurchaseUIController.Inst != null; },
		                                                delegate() { action(VIPPurchaseUIController.Inst); }, callOnFailure, activityIndicator, 0);
	}

	void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
		}
		else
		{
			Destroy(this);
		}
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	public bool IsShowing()
	{
		return panel != null && panel.activeInHierarchy;
	}

	public VIPRainbowController GetPurchaseRainbowController()
	{
		return purchaseRainbowController;
	}

	public void InitializeAndShow(int coins, int wilds, int redStarBoosters, string title, int alohaPoints, System.Action onClose = null, int volcanos = 0)
	{
		this.onClose = onClose;
		SetCount(coinsText, coins);
		SetCount(wildsText, wilds);
		SetCount(redStarBoostersText, redStarBoosters);
		SetCount(volcanosText, volcanos);
		SetCount(alohaPointsText, alohaPoints);
		if (titleText)
		{
			titleText.gameObject.SetActive(!string.IsNullOrEmpty(title));
			titleText.text = title;
		}
		Show();
	}

	void SetCount(UnityEngine.UI.Text text, int count)
	{
		if (text)
		{
			text.gameObject.SetActive(count > 0);
			text.text = string.Format("{0:n0}", count);
		}
	}

	public void OnClickClose()
	{
		UpdateMgr.Inst.StartSequence(DoClose());
	}

	System.Collections.IEnumerator DoClose()
	{
		yield return WaitHide();
		if (onClose != null)
		{
			System.Action action = onClose;
			onClose = null;
			action();
		}
	}
}
