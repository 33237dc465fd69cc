/*
 * Acts as one inbox row that holds a controller for each message kind under root and shows at most
 * one at a time. Each Initialize variant enables its controller through EnableUIController, which
 * records it as activeController, and then passes the row's data to it. Accept and reject clicks
 * are forwarded to that controller. Reset lets the old controller clear itself, hides it and drops
 * the reference. Show and Hide only play the panel's animator states, and Hide also marks the row
 * inactive.
 */
using System.Collections.Generic;
using UnityEngine;

public class InboxListItemUIController : MonoBehaviour
{
    public InboxKickMsgUIController     kickMsgUIController;
    public InboxInvitationUIController  invitationMsgUIController;
    public InboxGenericMsgUIController  genericMsgUIController;
    public InboxRecommendUIController   recommendMsgUIController;
    public InboxPendingRequestUIController pendingRequestUIController;
	public InboxRequestUIController		requestUIController;
	public InboxReqConfirmUIController reqConfirmUIController;
	public InboxRejectUIController		rejectUIController;
	public InboxUnknownMsgUIController  unknownMsgUIController;
	public InboxThanksMsgUIController	thankMsgUIController;
	public InboxFBMsgUIController       fbMsgUIController;
    public InboxFBMsgUIController       fbCoinUIController;
    public InboxDailyBonusCoinsUIController dailyCoinsUIController;
    public InboxDailyPerksRewardsUIController dailyPerksRewardsUIController;
    public InboxDailyVIPUIController dailyVIPUIController;
    public InboxEventEndUIController    eventEndUIController;
    public InboxGiftBoxUIController     giftboxUIController;
    public DailyVideoRewardUIController dailyVideoAdUIController;
    public InboxTopClubRewardUIController topClubRewardUIController;
	public InboxCSMsgUIController		csMsgUIController;
	public InboxNewsUIController		newsUIController;

    /// <summary>
    /// Set only by EnableUIController and cleared by Reset. While it is null, accept and reject
    /// clicks do nothing.
    /// </summary>
    public InboxMessageBaseUIController     activeController;
    public Transform            root;
    public GameObject           panel;
    public Animator             animator;

    /// <summary>
    /// Cleared by Hide and restored only by Reset; Show does not set it back.
    /// </summary>
    public bool isActive = true;

    private void Awake()
    {
        // The row needs at least one child, because the first child is taken as the panel. Its
        // Animator may be missing, and Show and Hide allow for that.
        panel = transform.GetChild(0).gameObject;
        animator = panel.GetComponent<Animator>();
    }

    public void Initialize(InboxMessageModel msgModel_)
    {
        // The model's type string picks the controller, and unrecognized types go to the unknown
        // controller. The three gift types enable nothing, so activeController keeps its previous
        // value.
        string msgType = msgModel_.type;
        switch (msgType)
        {
            case "invite":
                EnableUIController(invitationMsgUIController);
                invitationMsgUIController.Initialize(msgModel_, this);
                break;
            case "recommend":
                EnableUIController(recommendMsgUIController);
                recommendMsgUIController.Initialize(msgModel_, this);
                break;
            case "pending_request":
                EnableUIController(pendingRequestUIController);
                pendingRequestUIController.Initialize(msgModel_, this);
                break;
            case "request":
                EnableUIController(requestUIController);
                requestUIController.Initialize(msgModel_, this);
                break;
            case "request_confirm":
                EnableUIController(reqConfirmUIController);
                reqConfirmUIController.Initialize(msgModel_, this);
                break;
            case "reject":
                EnableUIController(rejectUIController);
                rejectUIController.Initialize(msgModel_, this);
                break;
            case "generic":
                EnableUIController(genericMsgUIController);
                genericMsgUIController.Initialize(msgModel_, this);
                break;
            case "gift":

                break;
            case "club_free_gift":

                break;
            case "gift_thank":

                break;
            case "club_kicked":
                EnableUIController(kickMsgUIController);
                kickMsgUIController.Initialize(msgModel_, this);
                break;
            case "cs_msg": // Customer support inbox
                EnableUIController(csMsgUIController);
                csMsgUIController.Initialize(msgModel_,this);
                break;
            default:
                EnableUIController(unknownMsgUIController);
                unknownMsgUIController.Initialize(msgModel_, this);
                break;
        }
    }

	public void InitializeNews(string campaignId)
	{
		EnableUIController(newsUIController);
		newsUIController.Initialize(campaignId, this);
	}

	public void InitializeThanksMsg(List<InboxMessageModel> thankMsgs)
	{
		EnableUIController(thankMsgUIController);
		thankMsgUIController.Initialize(thankMsgs, this);
	}

    public void InitializeDailyCoins(BenefitEffect[] benefits, bool isActive = true)
    {
		EnableUIController(dailyCoinsUIController);
        // Benefits are merged by type first, so the coin controller receives a single combined
        // effect.
        BenefitEffect effect = BenefitManager.Inst.CombineBenefitsWithSameType(benefits);
        dailyCoinsUIController.Initialize(effect, this, isActive);
    }

    public void InitializeDailyPerks(BenefitEffect[] benefits, bool isActive = true)
    {
        EnableUIController(dailyPerksRewardsUIController);
        dailyPerksRewardsUIController.Initialize(benefits, this, isActive);
    }

    public void InitializeDailyVIP(BenefitEffect[] basicBenefits, BenefitEffect[] premiumBenefits, bool isBasicActive, bool isPremiumActive)
    {
        EnableUIController(dailyVIPUIController);
        dailyVIPUIController.Initialize(basicBenefits, premiumBenefits, this, isBasicActive, isPremiumActive);
    }

    /// <summary>
    /// This overload is selected by a gift box id. The sender name, message ids and model are
    /// optional and are passed to the gift box controller as given.
    /// </summary>
    public void Initialize(string giftboxId, string senderName = null, string[] msgId = null, InboxMessageModel msgModel = null)
    {
		EnableUIController(giftboxUIController);
        giftboxUIController.Initialize(giftboxId, this, senderName, msgId, msgModel);
    }

    public void InitializeDailyVideo(bool isActive) 
    {
        // Don't show daily video ad if not implemented (e.g. sideloading version)
        if (dailyVideoAdUIController != null)
        {
            EnableUIController(dailyVideoAdUIController);
            dailyVideoAdUIController.Initialize(isActive, this);
        }
    }

	/// <summary>
	/// The parameterless overload sets up the event-end row.
	/// </summary>
	public void Initialize()
	{
		EnableUIController(eventEndUIController);
		eventEndUIController.Initialize(this);
	}

    public void InitializeTopClubReward(bool isTopClub, bool isTopMember, string clubId, string eventId, int clubRank, int myRank)
    {
        EnableUIController(topClubRewardUIController);
        topClubRewardUIController.Initialize(isTopClub, isTopMember, clubId, eventId, clubRank, myRank, this);
    }

	/// <summary>
	/// Hides every direct child of root that has an InboxMessageBaseUIController, then activates
	/// the given one, so at most one controller under root stays visible. The given controller is
	/// activated even if it is not under root, and a null controller throws here.
	/// </summary>
	public void EnableUIController(InboxMessageBaseUIController controller)
	{
		foreach (Transform child in root)
		{
			if (child.GetComponent<InboxMessageBaseUIController>() != null)
			{
				child.gameObject.SetActive(false);
			}
		}
        
		controller.gameObject.SetActive(true);
        activeController = controller;
	}

    public void OnClickAccept()
    {
        if (activeController != null)
        {
            // With no active controller set, for example after Reset, the click does nothing.
            activeController.OnClickAccept();
        }
    }

    public void OnClickReject()
    {
        if (activeController != null)
        {
            activeController.OnClickReject();
        }
    }


    /// <summary>
    /// This is very IMPORTANT
    /// To prevent potential bugs, ALWAYS call this method before recycling itme list
    /// </summary>
    public void Reset()
    {
        isActive = true;
        if (activeController != null)
        {
            // The controller resets its own state before it is deactivated, and the reference is
            // dropped last so later clicks are ignored.
            activeController.ResetListItem();
            activeController.gameObject.SetActive(false);
            activeController = null;
        }
    }

    public void Show()
    {
        if (animator != null) animator.Play("Show");
    }

    public void Hide()
    {
        if (animator != null) animator.Play("Hide");
        isActive = false;
    }
}
