/*
 * One card in the portrait collection grid, shown empty, for another player, or for the local
 * user. SetUpBaseData reads the static goal from CollectionDataDB for the title, description,
 * progress-bar visibility and image ids. SetUpProgressData reads the user's sync data for
 * completion, status and percentage. A coroutine then waits for the child PortraitIcon and
 * initializes it. A click selects the card, marks a completed portrait as viewed and refreshes its
 * shaking or idle animation.
 */
using System.Collections.Generic;
using UnityEngine;

public class PortraitItem : CollectionItem
{
	public GameObject portraitIconPI;
	public GameObject selectionBorder;
	public GameObject normalBase;
	public GameObject emptyBase;
	public GameObject openFXGO;		// gameObject
	public GameObject miniProgressBar;
	public RectTransform miniProgressBarXfm;

	public Animator anim;
	public Ixviro.V1_1.BetterButton button;
	public PortraitIcon portraitIcon;

	private string descText;
	private string titleText;
	private string statusText;
	private float percentComplete;
	private bool isComplete;
	private bool isViewedOnPage;
	private string goalId;
	private bool shouldShowProgressBar;

	/// EMPTY
	public void InitializeEmpty()		// plain black card
	{
		miniProgressBar.SetActive(false);
		normalBase.SetActive(false);
		emptyBase.SetActive(true);
		selectionBorder.SetActive(false);
		if (portraitIconPI != null)
		{
			portraitIconPI.SetActive(false);
		}

		button.DisableButton();
	}


	/// FROM OTHER PLAYER
	public void InitializeForOtherPlayer(string portraitGoalId, bool shouldAnimate, bool buttonDisabled, bool isComplete)
	{
		// The caller supplies isComplete and viewed is assumed, so another player's card reads no
		// local progress and plays idle rather than shaking.
		string imageId = null;
		string spriteId = null;
		this.SetUpBaseData(portraitGoalId, buttonDisabled, ref imageId, ref spriteId);
		this.isComplete = isComplete;
		this.isViewedOnPage = true;
		miniProgressBar.SetActive(false);

		UpdateMgr.Inst.StartSequence(this.gameObject, SetUpPortraitIcon(imageId, spriteId, shouldAnimate));
	}
		

	/// NORMAL USER
	public void Initialize(string portraitGoalId, bool shouldAnimate, bool buttonDisabled)		// initialize with image
	{
		string imageId = null;
		string spriteId = null;
		this.SetUpBaseData(portraitGoalId, buttonDisabled, ref imageId, ref spriteId);
		// Progress setup runs after base setup, so the bar that base setup enabled is hidden again
		// for a completed goal.
		this.SetUpProgressData(portraitGoalId);

		UpdateMgr.Inst.StartSequence(this.gameObject, SetUpPortraitIcon(imageId, spriteId, shouldAnimate));
	}

	#region Initialize Helper methods
	void SetUpBaseData(string portraitGoalId, bool buttonDisabled, ref string imageId, ref string spriteId)
	{
		normalBase.SetActive(true);
		emptyBase.SetActive(false);
		selectionBorder.SetActive(false);
		if (portraitIconPI != null)
		{
			portraitIconPI.SetActive(true);
		}

		if (buttonDisabled)
		{
			button.DisableButton();
		}
		else
		{
			button.EnableButton();
		}

		CollectionGoalBaseData goalData = CollectionDataDB.Inst.GetGoalById(portraitGoalId);
		// With no static goal, the texts and goal id keep their earlier values and the icon is
		// later initialized with null ids.
		if (goalData == null)
		{
			return;
		}

		this.titleText = goalData.TitleText;
		this.descText = goalData.DescriptionText;
		this.goalId = portraitGoalId;
	
		PCSpecialEventGoalData specialEventGoal = goalData as PCSpecialEventGoalData;
		// Non-event goals always show the bar; event goals show it only while they are listed and
		// before the event's end date.
		if (specialEventGoal == null || (specialEventGoal != null && specialEventGoal.ShouldShowInCollection() && specialEventGoal.ShouldShowProgressBar()))
		{
			this.shouldShowProgressBar = true;
		}
		else
		{
			this.shouldShowProgressBar = false;
		}

		if (miniProgressBar)
		{
			miniProgressBar.SetActive(shouldShowProgressBar);
		}

		// spriteId picks the artwork and imageId gains "_gold" for gold goals, which PortraitIcon
		// tests to choose the gold frame; for example, "cat" becomes "cat_gold".
		spriteId = goalData.ImageId;
		imageId = spriteId;
		if (goalData.goldVersion)
		{
			imageId += "_gold";
		}
	}

	void SetUpProgressData(string portraitGoalId)
	{
		CollectionGoalSyncData targetSyncData = CollectionSyncNamespace.Inst.GetOrCreateSyncData(portraitGoalId);
		if (targetSyncData == null)
		{
			return;
		}

		isComplete = targetSyncData.IsComplete();
		isViewedOnPage = targetSyncData.IsViewedOnPage();
		statusText = targetSyncData.StatusText;

		if (isComplete)
		{
			miniProgressBar.SetActive(false);
		}
		else
		{
			percentComplete = targetSyncData.PercentComplete;
			// The bar fills by scaling along x with the fraction, so 0.25 shows a quarter-width
			// bar.
			miniProgressBarXfm.localScale = new Vector3(percentComplete, 1, 1);
		}
	}

	System.Collections.IEnumerator SetUpPortraitIcon(string imageId, string spriteId, bool shouldAnimate)
	{
		portraitIcon = portraitIconPI.GetComponentInChildren<PortraitIcon>();

		// Retries the lookup once per frame until a PortraitIcon exists under portraitIconPI.
		while (portraitIcon == null)
		{
			yield return null;
			portraitIcon = portraitIconPI.GetComponentInChildren<PortraitIcon>();
		}

		portraitIcon.Initialize(
			imageId, 
			PortraitCollectionData.Inst.GetSpriteFromId(spriteId), 
			shouldAnimate
			);
		// Incomplete portraits are tinted gray.
		portraitIcon.SetActive(this.isComplete);
	}
	#endregion

	public override string Title
	{
		get { return titleText; }
	}

	public override string Description
	{
		get { return descText; }
	}

	public override string Status
	{
		get { return statusText; }
	}

	public override float PercentComplete
	{
		get { return percentComplete; }
	}

	public override bool IsComplete
	{
		get { return isComplete;}
	}

	/// <summary>
	/// Reads from the icon, which is assigned only once the setup coroutine has run.
	/// </summary>
	public override string ImageId
	{
		get { return portraitIcon.ImageId; }
	}

	public override Sprite Sprite
	{
		get { return portraitIcon.Sprite; }
	}

	public void OnClick()
	{
		PortraitCollectionUIController.Inst.SelectPortraitItem(this);
		Jukebox.Inst.PlaySFX("SFX_ButtonConfirm");
		// Marking as viewed before SetAnimStatus makes a completed portrait stop shaking on this
		// click.
		this.MarkAsViewedOnPage();
		this.SetAnimStatus();

		TripeaksAnalyticsV2.SendUIEvent(
			screenId:		"portrait",
			elementId:		"portrait_clicked",
			elementText:	this.goalId
		);
	}

	public override void SetSelected(bool isSelected)
	{
		selectionBorder.SetActive(isSelected);
	}

	public override void SetAnimStatus()
	{
		if (isComplete && !isViewedOnPage)
		{
			anim.Play("portraitUnlock_shaking");
		}
		else
		{
			anim.Play("portraitUnlock_idle");
		}
	}

	public override void MarkAsViewedOnPage()
	{
		// Only completed portraits are recorded as viewed, so an incomplete one can still shake
		// after it later completes.
		if (isComplete)
		{
			CollectionGoalSyncData targetSyncData = CollectionSyncNamespace.Inst.GetOrCreateSyncData(goalId);
			if (targetSyncData != null)
			{
				targetSyncData.MarkAsViewedOnPage();
				isViewedOnPage = true;
			}
		}
	}

	public override bool ShouldShowProgressBar()
	{
		return shouldShowProgressBar;
	}
}
