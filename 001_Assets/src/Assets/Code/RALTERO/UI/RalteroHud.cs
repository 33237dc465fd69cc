using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bar at the top of the screen: the player's coin balance with its coin icon, the menu and buy buttons, the VIP button
/// with its level badge and notice, and the portrait collection badge.
/// </summary>
public class RalteroHud : MonoBehaviour
{
	public static RalteroHud Inst;

	// Raised with each balance the bar shows and whether it comes with sound.
	public static event Delegates.Action<long, bool> OnUpdateHudCoins;

	public GameObject panel;
	public Image coinImg;
	public UnityEngine.UI.Text tokenBalanceText;
	public Button ralteroButton;
	public Button buyButton;
	public GameObject vipHudButton;
	public GameObject vipNotify;
	public UnityEngine.UI.Text vipHudBadgeText;
	public GameObject pcBadge;

	void Awake()
	{
		Inst = this;
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	public bool IsShowing
	{
		get { return panel.activeSelf; }
	}

	public void Show()
	{
		panel.SetActive(true);
	}

	public void Hide()
	{
		panel.SetActive(false);
	}

	public void TryShow()
	{
		if (!IsShowing)
		{
			Show();
		}
	}

	public void UpdateCoins(long coins, bool withSFX = true)
	{
		tokenBalanceText.text = string.Format("{0:n0}", coins);
		if (OnUpdateHudCoins != null)
		{
			OnUpdateHudCoins(coins, withSFX);
		}
	}

	public void ActivateButtons()
	{
		ralteroButton.interactable = true;
		buyButton.interactable = true;
	}

	public void DeActivateButtons()
	{
		ralteroButton.interactable = false;
		buyButton.interactable = false;
	}

	public void ToggleVIPHud(bool show)
	{
		vipHudButton.SetActive(show);
	}

	public void ToggleVIPNotify(bool show)
	{
		vipNotify.SetActive(show);
	}

	public void SetVipHudBadgeText(string text)
	{
		vipHudBadgeText.text = text;
	}

	public void ShowPCBadge()
	{
		pcBadge.SetActive(true);
	}

	public void HidePCBadge()
	{
		pcBadge.SetActive(false);
	}

	// the menu button: opens the Raltero menu (profile and settings)
	public void OnRalteroButtonClick()
	{
		RalteroMenuUIController.LoadAndCall(inst => { inst.profileShowCfg = null; inst.WaitShow(); });
	}

	// the VIP button: opens the VIP main screen
	public void OnVIPHudButtonClick()
	{
		VIPMainUIController.LoadAndCall(inst => inst.Show());
	}
}
