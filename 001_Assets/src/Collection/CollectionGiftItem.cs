/*
 * A collection tile that wraps a portrait item and a reveal animator to show a gift as locked,
 * waiting to be opened, or revealed. Initialize (for the local player) and
 * InitializeForOtherPlayer are coroutines. Each waits until the portrait component and the
 * animator are ready, then chooses the animator state and label. Both record the completion and
 * unlock flags that OnClick later reads. A click while the gift is complete but not unlocked runs
 * the reveal, which waits for the animator to reach its idle state before showing the portrait and
 * marking the gift unlocked. The display properties required by CollectionItem all read from the
 * wrapped portrait.
 */
using System.Collections;
using Ixviro.V1_1;
using UnityEngine;

public class CollectionGiftItem : CollectionItem
{
    public PortraitItem portrait;
    public GameObject portraitItemPrefabInst;
    public Animator revealAnimator;
    public UnityEngine.UI.Text giftText;
    public BetterButton button;

    private bool isComplete;
    private bool isUnlocked;
    private string collectionGoalId;

    public IEnumerator Initialize(CollectionData collData, bool buttonDisabled)
    {
        // Polls once per frame until a PortraitItem appears under the prefab instance. The `this`
        // check stops the polling once this component has been destroyed.
        while (this && portrait == null)
        {
            portrait = portraitItemPrefabInst.GetComponentInChildren<PortraitItem>();
            yield return null;
        }

        portrait.Initialize(collData.goalId, false, buttonDisabled);

        // Waits for the animator's isInitialized flag before any Play call. If no animator is
        // assigned, the wait is skipped.
        while (revealAnimator != null && !revealAnimator.isInitialized)
        {
            yield return null;
        }
        
        collectionGoalId = collData.goalId;
        isComplete = collData.IsComplete();
        isUnlocked = collData.IsUnlocked();
        
        // There are three outcomes. An incomplete gift shows the locked idle state with the locked
        // label. A complete but unopened gift bounces with the unlocked label, and its portrait
        // stays hidden. A complete and opened gift shows the portrait.
        if (!isComplete || (isComplete && !isUnlocked))
        {
            revealAnimator.Play("Locked_idle");
            portrait.gameObject.SetActive(false);

            if (isComplete && !isUnlocked)
            {
                giftText.text = Text.Inst.TranslateIfContains("portrait_gift_unlocked");
                revealAnimator.Play("Locked_bouncing");
            }
            else
            {
                giftText.text = Text.Inst.TranslateIfContains("portrait_gift_locked");
            }
        }
        else
        {
            revealAnimator.Play("Complete_idle");
            portrait.gameObject.SetActive(true);
        }

        if(buttonDisabled)
            button.DisableButton();
        else
            button.EnableButton();
    }

    /// <summary>
    /// Completion comes from the caller instead of collData, because the state belongs to another
    /// player.
    /// </summary>
    public IEnumerator InitializeForOtherPlayer(CollectionData collData, bool buttonDisabled, bool isComplete)
    {
        while (this && portrait == null)
        {
            portrait = portraitItemPrefabInst.GetComponentInChildren<PortraitItem>();
            yield return null;
        }
        
        portrait.InitializeForOtherPlayer(collData.goalId, false, buttonDisabled, isComplete);

        while (revealAnimator != null && !revealAnimator.isInitialized)
        {
            yield return null;
        }

        collectionGoalId = collData.goalId;
        this.isComplete = isComplete;
        // Forcing the unlocked flag means OnClick never starts the reveal for another player's
        // gift.
        isUnlocked = true;

        if (!isComplete)
        {
            revealAnimator.Play("Locked_idle");
            portrait.gameObject.SetActive(false);
            // Other players' incomplete gifts use their own label key, and there is no bouncing
            // state.
            giftText.text = Text.Inst.TranslateIfContains("portrait_gift_not_yet_unlocked");
        }
        else
        {
            revealAnimator.Play("Complete_idle");
            portrait.gameObject.SetActive(true);
        }

        if (buttonDisabled)
            button.DisableButton();
        else
            button.EnableButton();
    }

    public void OnClick()
    {
        // The reveal runs only for a gift that is complete but not yet opened.
        if (isComplete && !isUnlocked)
        {
            UpdateMgr.Inst.StartSequence(gameObject, DoUnlockShow());
        }
    }

    private IEnumerator DoUnlockShow()
    {
        yield return null;

        revealAnimator.Play("complete");

        // Blocks until animator layer 0 reports the Complete_idle state. Until then the portrait
        // stays hidden.
        while (!revealAnimator.GetCurrentAnimatorStateInfo(0).IsName("Complete_idle"))
            yield return null;

        portrait.portraitIcon.shouldAnimate = true;
        portrait.gameObject.SetActive(true);
        portrait.MarkAsViewedOnPage();

        TripeaksAnalyticsV2.SendUIEvent("portrait", "collection_gift_clicked", collectionGoalId);
        // Set last, so OnClick keeps treating the gift as unopened until the reveal has finished.
        isUnlocked = true;
    }

    /// <summary>
    /// Each of these properties reads from portrait, so they depend on Initialize having found it.
    /// </summary>
    public override string Title { get { return portrait.Title; } }
    public override string Description { get { return portrait.Description; } }
    public override string Status { get { return portrait.Status; } }
    public override float PercentComplete { get { return portrait.PercentComplete; } }
    public override bool IsComplete { get { return portrait.IsComplete; } }
    public override string ImageId { get { return portrait.ImageId; } }
    public override Sprite Sprite { get { return portrait.Sprite; } }

    public override void SetSelected(bool isSelected)
    {
        portrait.SetSelected(isSelected);
    }

    public override void SetAnimStatus()
    {
        // Actually, portrait doesn't have any kind of those. Do nothing.
    }

    public override void MarkAsViewedOnPage()
    {
        // Do nothing...
    }

    public override bool ShouldShowProgressBar()
    {
        return false;
    }
}
