/*
 * Shows a singleton character dialog for perk FTUE steps, driven either by a PerkFtueCfg or by a
 * plain message string. ShowWithCfg and ShowWithString set the shared state: cfg, message,
 * handler, caller and extra data. OnDidStartShow then applies that state through
 * ShowWithCfgInternal or ShowWithMessageInternal, which choose the Pele, Kahuna or Tiki character,
 * its show, idle, hide and exit animations, the dialog's vertical position, arrows and highlights.
 * Clicks reach OnClicked from the button or from Update, which raycasts under the pointer to spot
 * taps on the cfg's click-exception object. Hiding clears the cfg and handler and releases the
 * back button paused on show.
 */
using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_1;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PeleDialogUIController : Ixviro.V1_1.UIBaseController
{
	public static PeleDialogUIController Inst;

	public Ixviro.V1_1.BetterButton button;
	public GameObject locatorRootGO;
	public GameObject rootGO;
	public float moveSpeed;

	float targetPosition;
	CoroutineHandle posMoveCo;
	
	public GameObject moreDialogSymbolGO;
	public UnityEngine.UI.Text dialogTextUI;
	public GameObject peleGO;
	public GameObject tikiGO;
	public GameObject kahunaGO;
	public Animator kahunaCharAnim;
	public Image bgImg;
	/// <summary>
	/// Looked up in the instantiated Pele prefab once it loads in Start. It stays null until then,
	/// so every use checks it first.
	/// </summary>
	PeleCharacterAnimator peleAnim;

	/// <summary>
	/// Receives the active cfg and extraData. It is cleared by hides and by ShowWithString.
	/// </summary>
	Delegates.Action<PerkFtueCfgDB.PerkFtueCfg, object> clickHandler;

	public PerkFtueCfgDB.PerkFtueCfg cfg;
	GameObject caller;
	string message;
	FtueArrowUIController ftueArrow;
	/// <summary>
	/// The GraphicRaycaster sort order priority, captured in Start. Update only considers raycast
	/// hits whose module has this priority or lower.
	/// </summary>
	private int sortLayerValue;
	object extraData; // extraData can be used to store extraData, eg. reward, and choose to click Unity event's type, eg. button to continue or something else.

	private string location; // location will be used to report event

	void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
		}
		else
		{
			TPL.Error("Duplicated PeleDialog");
			Destroy(this);
		}

		// Canvas is Overlay and PeleDialog can't raycast properly
		// Add cam to use in raycasts
		GetComponent<Canvas>().worldCamera = Camera.main;
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	/// <summary>
	/// Passes the singleton to action once PrefabInstance has made it available, and forwards
	/// callOnFailure and activityIndicator unchanged.
	/// </summary>
	public static void LoadAndCall(Delegates.Action<PeleDialogUIController> action, bool callOnFailure = false, bool activityIndicator = true)
	{
		Ixviro.V1_1.PrefabInstance.UseType<PeleDialogUIController>(() => { return Inst; }, () =>
		{
			action(Inst);
		}, callOnFailure, activityIndicator);
	}

	void Start()
	{
		// The Pele character is a prefab instance loaded at runtime, so peleAnim is searched for
		// in its children only after instantiation completes.
		Ixviro.V1_1.PrefabInstance inst = peleGO.GetComponent<Ixviro.V1_1.PrefabInstance>();
		if (inst != null)
		{
			inst.Instantiate((Transform trans) =>
			{
				peleAnim = SceneHelper.FastGetComponentInChildren<PeleCharacterAnimator>(peleGO);
			});
		}

		GraphicRaycaster gr = GetComponent<GraphicRaycaster>();
		sortLayerValue = gr.sortOrderPriority;
	}

	public bool IsShowing()
	{
		// Counts as showing while the panel or any of the three character objects is active in the
		// hierarchy.
		return panel.activeInHierarchy || peleGO.activeInHierarchy || tikiGO.activeInHierarchy || kahunaGO.activeInHierarchy;
	}

	public bool ShouldBlockGenericDialog
	{
		// Only cfg-driven dialogs block. A plain-string dialog leaves cfg null and never blocks.
		get { return IsShowing() && cfg != null; }
	}

	public void ShowWithCfg(PerkFtueCfgDB.PerkFtueCfg cfg_,
							Delegates.Action<PerkFtueCfgDB.PerkFtueCfg, object> clickHandler_ = null, GameObject caller_ = null, string location_ = null)
	{
		// If already set & equals, just show.
		if (cfg == null || cfg_.id != cfg.id)
		{
			// A first or different cfg replaces all per-show state and clears any message. The
			// same id skips this block and keeps the existing handler, caller and location.
			cfg = cfg_;
			clickHandler = clickHandler_;
			caller = caller_;
			message = null;
			extraData = null;
			location = location_;

			ShowWithCfgInternal();
		}

		Show();
	}

	protected override IEnumerator DoShow()
	{
		// Holds the show back until PopoutDialogMgr has no dialogs waiting, then runs the base
		// show.
		while (PopoutDialogMgr.Inst.HasDialogToShow)
        {
            yield return null;
        }
		yield return base.DoShow();
	}

	void ShowWithMessageInternal()
	{
		// Message mode always enables the button and turns off background click blocking.
		button.interactable = true;
		bgImg.raycastTarget = false;

		InlinePicText.DrawLocalizedText(dialogTextUI, Text.Inst.TranslateIfContains(message));
		moreDialogSymbolGO.SetActive(false);
		if (peleAnim != null)
		{
			peleAnim.PlayAnimation("peleWorried");
		}
	}

	void ShowWithCfgInternal()
	{
		if (cfg == null) { return; }
		// With forceOnlyClickException the button is disabled, so the dialog advances only through
		// the click-exception check in Update.
		button.interactable = !cfg.forceOnlyClickException;
		// Sends an analytics show event for cfgs whose source isn't DEV, each time the cfg is
		// applied.
		if (cfg.source != PerkFtueCfgDB.FTUE_SOURCE.DEV) { TripeaksAnalyticsV2.SendUIEvent("club_ftue", "show", cfg.category.ToString(), cfg.id, location); }
		// adjust position based on cfg.locator.
		var pos = locatorRootGO.transform.FindChild(cfg.locator);
		if (pos != null)
		{
			// targetPosition is the y of the locator child named by cfg.locator. A move coroutine
			// that is already running picks up the new target, so a new one starts only when none
			// is running.
			targetPosition = pos.localPosition.y;
			if (posMoveCo == null || posMoveCo.IsDone)
			{
				posMoveCo = UpdateMgr.Inst.StartSequence(DoAnimatePositionMove(), SequenceType.Normal, true);
			}
		}

		InlinePicText.DrawLocalizedText(dialogTextUI, Text.Inst.TranslateIfContains(cfg.message));
		if (cfg.characterToShow == PerkFtueCfgDB.Character.PELE)
		{
			// Show pele
			peleGO.SetActive(true);
			tikiGO.SetActive(false);
			kahunaGO.SetActive(false);
			if (peleAnim != null)
			{
				peleAnim.PlayAnimation(cfg.characterAnimName);
			}
			// The show animation depends on the character already on screen: from Tiki idle the
			// swap animation plays, and otherwise a plain entry plays.
			AnimatorStateInfo oldInfo = animator.GetCurrentAnimatorStateInfo(0);

			if (oldInfo.IsName("Tiki_idle"))
			{
				showCfg.showAnimName = "TikiHide_PeleShow";
			}
			else
			{
				showCfg.showAnimName = "Pele_show";
			}
			showCfg.idleAnimName = "Pele_idle";
			showCfg.hideAnimName = "Pele_hide";
			showCfg.exitAnimName = "Pele_exit";
		}
		else if (cfg.characterToShow == PerkFtueCfgDB.Character.KAHUNA)
		{
			peleGO.SetActive(false);
			tikiGO.SetActive(false);
			kahunaGO.SetActive(true);
			if (kahunaCharAnim != null)
			{
				kahunaCharAnim.Play(cfg.characterAnimName);
			}
			showCfg.showAnimName = "kahuna_show";
			showCfg.idleAnimName = "kahuna_idle";
			showCfg.hideAnimName = "kahuna_hide";
			showCfg.exitAnimName = "kahuna_exit";
		}
		else
		{
			peleGO.SetActive(false);
			tikiGO.SetActive(true);
			kahunaGO.SetActive(false);
			AnimatorStateInfo oldInfo = animator.GetCurrentAnimatorStateInfo(0);

			if (oldInfo.IsName("Pele_idle"))
			{
				showCfg.showAnimName = "PeleHide_TikiShow";
			}
			else
			{
				showCfg.showAnimName = "Tiki_show";
			}
			showCfg.idleAnimName = "Tiki_idle";
			showCfg.hideAnimName = "Tiki_hide";
			showCfg.exitAnimName = "Tiki_exit";
		}

		// BLOCK_CLICK.YES makes the background catch raycasts, so taps outside the dialog don't
		// reach the UI below.
		bgImg.raycastTarget = cfg.blockClick == PerkFtueCfgDB.BLOCK_CLICK.YES;
		moreDialogSymbolGO.SetActive(cfg.needShowMoreDialogSymbol);

		// hide the arrow if it is already shown
		if (ftueArrow != null)
		{
			// Any arrow from a previous cfg is hidden before the new one is chosen.
			ftueArrow.HideArrow();
			ftueArrow = null;
		}
		if (cfg.needArrow && caller != null && caller != null)
		{
			FtueArrowUIController[] arrows = caller.GetComponentsInChildren<FtueArrowUIController>(true);
			// Returning here also skips the highlight step below, so the highlight state is left
			// as it was.
			if (arrows == null || arrows.Length == 0) { return; }
			// Every arrow whose context matches arrowLocation is shown, but only the last match is
			// kept in ftueArrow to be hidden later.
			foreach (var arrow in arrows)
			{
				if (arrow.context == cfg.arrowLocation)
				{
					arrow.ShowArrow();
					ftueArrow = arrow;
				}
			}
		}
		if (cfg.needHighlight)
		{
			Highlighter.Inst.Highlight(cfg.highlightObjs);
		}
		else
		{
			Highlighter.Inst.FinishHighlight();
		}
	}

	/// <summary>
	/// Clears the arrow and highlight, then reports the cfg to PerkFtueDataMgr as finished.
	/// </summary>
	public void FinishShow()
	{
		StopShowWithCfg();

		if (cfg != null)
		{
			PerkFtueDataMgr.Inst.Finish(cfg);
		}
	}

	void StopShowWithCfg()
	{
		if (cfg != null)
		{
			// hide arrow if it is shown
			if (ftueArrow != null)
			{
				ftueArrow.HideArrow();
				ftueArrow = null;
			}
			if (cfg.needHighlight)
			{
				Highlighter.Inst.FinishHighlight();
			}
		}
	}

	/// <summary>
	/// Plain-message mode clears any cfg-driven arrow and highlight and drops all cfg state, so
	/// OnDidStartShow takes the message path.
	/// </summary>
	public void ShowWithString(string content_)
	{
		message = content_;

		StopShowWithCfg();
		cfg = null;
		caller = null;
		clickHandler = null;
		extraData = null;
		location = null;

		ShowWithMessageInternal();

		Show();
	}

	/// <summary>
	/// Moves rootGO's local y toward targetPosition at moveSpeed units per second and snaps to the
	/// target when a step would pass it. For example, going from y=0 to 100 at speed 400 with
	/// deltaTime 0.02 adds 8 each frame. At y=96 the next step would reach 104, so y snaps to 100
	/// and the loop ends. targetPosition is read each frame, so a new cfg can retarget a move that
	/// is already running.
	/// </summary>
	IEnumerator DoAnimatePositionMove()
	{
		while (true)
		{
			yield return null;
			Vector3 pos = rootGO.transform.localPosition;
			float curPos = pos.y;
			float speed = curPos < targetPosition ? moveSpeed : -moveSpeed;
			float delta = speed * Time.deltaTime;

			if (curPos < targetPosition && curPos + delta > targetPosition)
			{
				// snap
				curPos = targetPosition;
				rootGO.transform.localPosition = new Vector3(rootGO.transform.localPosition.x, curPos, rootGO.transform.localPosition.z);
				break;
			}
			else if (curPos > targetPosition && curPos + delta < targetPosition)
			{
				// snap
				curPos = targetPosition;
				rootGO.transform.localPosition = new Vector3(rootGO.transform.localPosition.x, curPos, rootGO.transform.localPosition.z);
				break;
			}
			else if (curPos == targetPosition)
			{
				// done
				break;
			}

			curPos += delta;
			rootGO.transform.localPosition = new Vector3(rootGO.transform.localPosition.x, curPos, rootGO.transform.localPosition.z);
		}
	}

	protected override void OnDidStartHide()
	{
		base.OnDidStartHide();

		// Cleanup happens at hide start, so the arrow and highlight go away with the exit
		// animation. cfg and handler are cleared again when the hide finishes.
		StopShowWithCfg();
		cfg = null;
		clickHandler = null;
	}

	protected override void OnDidFinishHide()
	{
		base.OnDidFinishHide();

		cfg = null;
		clickHandler = null;
		// Pairs with PauseBackBtn in OnDidStartShow.
		HardwareEventsUtils.ResumeBackBtn();
	}

	protected override void OnInterruptHide()
	{
		base.OnInterruptHide();
	}

	protected override void OnDidFinishShow()
	{
		base.OnDidFinishShow();
	}

	protected override void OnDidStartShow()
	{
		base.OnDidStartShow();

		// Reapplies the stored content on each show, so a cfg with an equal id passed to
		// ShowWithCfg still refreshes position, character and arrows.
		if (cfg != null)
		{
			ShowWithCfgInternal();
		}
		else
		{
			ShowWithMessageInternal();
		}
		HardwareEventsUtils.PauseBackBtn();
	}

	protected override void OnInterruptShow()
	{
		base.OnInterruptShow();
	}

	/// <summary>
	/// Cfgs finished by CLICK are reported finished before the handler runs. The handler still
	/// receives cfg, because FinishShow doesn't clear it. Without a handler, a click only plays the
	/// sound. This method always returns null.
	/// </summary>
	public CoroutineHandle OnClicked()
	{
		Jukebox.Inst.PlaySFX("SFX_ButtonConfirm", 1.0f);

		if (clickHandler != null)
		{
			if (cfg != null)
			{
				if (cfg.finishMethod == PerkFtueCfgDB.FINISH_METHOD.CLICK)
				{
					FinishShow();
				}
			}
			clickHandler(cfg, extraData);
		}

		return null;
	}

	void Update()
	{
		// Only non-blocking cfgs that have a click exception watch for taps on other UI.
		if (cfg != null && 
			cfg.blockClick == PerkFtueCfgDB.BLOCK_CLICK.NO &&
			cfg.clickException != null)
		{
			// Check if click on button in ftue cfg
			if (Input.GetMouseButtonUp(0)) // detect mouse up on any buttons
			{
				EventSystem eventSystem = EventSystem.current;
				if (eventSystem != null)
				{
					PointerEventData eventData = new PointerEventData(eventSystem);
					eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

					List<RaycastResult> results = new List<RaycastResult>();
					eventSystem.RaycastAll(eventData, results);


					foreach (var result in results)
					{
						// Hits from raycasters above this dialog's sort priority are ignored. The
						// first remaining hit under the exception name triggers a click with
						// extraData set to that name. With forceOnlyClickException, the first
						// remaining hit that isn't under it ends the search.
						if (result.module.sortOrderPriority <= this.sortLayerValue)
						{
							if (HasParentNamed(cfg.clickException, result.gameObject.transform))
							{
								extraData = cfg.clickException;
								OnClicked();

								break;
							}
							if (cfg.forceOnlyClickException)
							{
								break;
							}
						}

					}
				}
			}
		}
	}
	/// <summary>
	/// Walks from tran up through its parents, comparing names. With forceOnlyClickException, a
	/// name match doesn't count when a direct child of this dialog has the same name.
	/// </summary>
	bool HasParentNamed(string name, Transform tran)
	{
		if (tran == null)
		{
			return false;
		}
		for (; tran != null; tran = tran.parent)
		{
			if (tran.name == name) 
			{ 
				if(!cfg.forceOnlyClickException || cfg.forceOnlyClickException && !IsPeleDialogChildren(name) ){
					return true;
				}
			};
		}
		return false;
	}
	/// <summary>
	/// Checks only direct children of this object, not deeper descendants.
	/// </summary>
	bool IsPeleDialogChildren(string name){
		foreach(Transform trans in gameObject.transform){
			if(trans.name == name){
				return true;
			}
		}
		return false;
	}
}
