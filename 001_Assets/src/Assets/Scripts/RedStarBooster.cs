/*
 * Drives the red star booster button on the leaderboard HUD: whether it is visible, its counter
 * badge and its label. It follows the HUD by subscribing to the HUD's show, hide and transition
 * events in Start and removing them in OnDestroy. UpdatePerSecond, called from elsewhere, decides
 * each time whether the button is available and picks its label. LoadAndCall runs an action once
 * an instance exists through the prefab loader.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RedStarBooster : Ixviro.V1_1.UIBaseController
{
	public UnityEngine.UI.Text rsbButtonText;
	public UnityEngine.UI.Text rsbCounterText;
	public GameObject rsbButtonGO;
	public GameObject rsbCounterGO;

	public string rsbBuyBtnText = "rsb_dialog_title";
	public string rsbTutorialBtnText = "rsb_dialog_tutorial_title";
	public string rsbFreeRsbBtnText = "rsb_use_booster";

	/// <summary>
	/// The first instance to wake becomes Inst, and it is cleared only when that same instance is
	/// destroyed.
	/// </summary>
	public static RedStarBooster Inst;

	private static Delegates.ActionWithReturn<bool> loadedCheck;

	public static void LoadAndCall(Delegates.Action<RedStarBooster> action, bool callOnFailure = false, bool activityIndicator = true)
	{
		// The first lambda reports the current instance; the second passes it to the caller's
		// action.
		Ixviro.V1_1.PrefabInstance.UseType<RedStarBooster>(() => { return Inst; }, () =>
		{
			action(Inst);

		}, callOnFailure, activityIndicator, 0);
	}

	private void Start()
	{
		if (LeaderboardHudUINew.Inst)
		{
			LeaderboardHudUINew.Inst.onShow += Show;
			LeaderboardHudUINew.Inst.onHide += Hide;
			LeaderboardHudUINew.Inst.onTransitionBegin += OnTransitionBegin;
			LeaderboardHudUINew.Inst.onTransitionEnd += OnTransitionEnd;
		}
	}

	private void Awake()
	{
		if (Inst == null) Inst = this;
	}

	private void OnDestroy()
	{
		if (Inst == this) Inst = null;

		if (LeaderboardHudUINew.Inst)
		{
			LeaderboardHudUINew.Inst.onShow -= Show;
			LeaderboardHudUINew.Inst.onHide -= Hide;
			LeaderboardHudUINew.Inst.onTransitionBegin -= OnTransitionBegin;
			LeaderboardHudUINew.Inst.onTransitionEnd -= OnTransitionEnd;
		}
	}

	public override void Show()
	{
		if (!panel.gameObject.activeSelf)
		{
			panel.gameObject.SetActive(true);
		}
		base.Show();
	}

	public void OnTransitionBegin()
	{
		// The raycaster is off during a transition, so the UI takes no pointer input until
		// OnTransitionEnd turns it back on.
		inTransitioning = true;

		if (Raycaster != null)
		{
			Raycaster.enabled = false;
		}
	}

	public void OnTransitionEnd()
	{
		inTransitioning = false;

		if (Raycaster != null)
		{
			Raycaster.enabled = true;
		}
	}

	public void OnButtonClicked()
	{
		if (TriPeaks.Inst != null)
		{
			TriPeaks.Inst.OnClickRedStarBooster(null);
		}
	}

	private void UpdateRsbCounter()
	{
		int rsbCount = StoreInventory.Inst.rsbCount.Data;
		// A count of zero or less hides the badge; the text is only written while the badge is
		// shown.
		if (rsbCount > 0)
		{
			if (!rsbCounterGO.activeSelf)
			{
				rsbCounterGO.SetActive(true);
			}
			rsbCounterText.text = rsbCount.ToString();
		}
		else
		{
			if (rsbCounterGO.activeSelf)
			{
				rsbCounterGO.SetActive(false);
			}
		}
	}

	public void UpdatePerSecond()
	{
		bool enabled = false;
		LeaderboardEventPlayerData eventPlayerData = null;
		// The button needs the feature enabled, an active panel and current event player data.
		// Otherwise it is hidden, and the counter and label are not updated.
		if (TripeaksGlobals.Inst.redstarCfg.rsbEnabled && this.panel.gameObject.activeSelf)
		{
			eventPlayerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
			enabled = (eventPlayerData != null);

		}

		if (enabled)
		{
			if (!rsbButtonGO.activeSelf)
			{
				rsbButtonGO.SetActive(true);
			}
		}
		else
		{
			if (rsbButtonGO.activeSelf)
			{
				rsbButtonGO.SetActive(false);
			}
			return;
		}
		UpdateRsbCounter();

		// Without a synced clock, a placeholder is shown instead of a countdown.
		if (!CurrentTime.IsSynched())
		{
			rsbButtonText.text = "--:--";
			return;
		}

		TimeSpan remainingTime = eventPlayerData.GetRedStarBoosterTimeRemaining();
		// An active booster shows its countdown. Otherwise the label is the tutorial text if the
		// tutorial is unseen, the use text if boosters are owned, or else the buy text.
		if (remainingTime.TotalSeconds > 0)
		{
			rsbButtonText.text = TimeUtils.GetTimeString((remainingTime));
		}
		else
		{
			if (!PlayerData.GetPlayerData().redStarBoosterTutorial)
			{
				rsbButtonText.text = Text.Inst.TranslateIfContains(rsbTutorialBtnText);
			}
			else
			{
				if (StoreInventory.Inst.GetRsbCount() > 0)
				{
					rsbButtonText.text = Text.Inst.TranslateIfContains(rsbFreeRsbBtnText);
				}
				else
				{
					rsbButtonText.text = Text.Inst.TranslateIfContains(rsbBuyBtnText);
				}
			}
		}
	}

	public static void Log(string msg, int type = 0, bool breadcrumb = false)
	{
	}

}
