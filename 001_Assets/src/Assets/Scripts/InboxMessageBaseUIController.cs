/*
 * Drives one inbox list entry. Each Initialize overload links the list-item controller, resets the
 * OK button and waiting flag, and moves the item under the inbox tab suited to its kind of
 * message. Subclasses fill in text, images and click handling. Their click handlers call
 * InitializeClickActivity, run StartAndStopActivityIndicator as a sequence, and call
 * MarkClickActivityFinished from the reply callback, so isWaiting and startTime are shared between
 * handler and coroutine. RemoveListItem hides the item, waits for its Exit animation state, resets
 * the fields, then drops dependent messages and lowers the tab and HUD counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

using MiniJSON;


public class InboxMessageBaseUIController : MonoBehaviour 
{

    public UnityEngine.UI.Text title;
    public UnityEngine.UI.Text text;
    public Image image;
    public GameObject portraitObj;
    public Ixviro.V1_1.BetterButton okBtn;
    public UnityEngine.UI.Text okBtnText;
    public Ixviro.V1_1.BetterButton cancelBtn;

    public InboxMessageModel            msgModel;
    public InboxListItemUIController    uiController;

    protected Image                             originalImg;
    protected InboxMessage                      msg;
    protected Dictionary<string, object>        msgData;
    protected long                              rewardAmt;
    protected float                             startTime;
    /// <summary>
    /// True from InitializeClickActivity until MarkClickActivityFinished; the indicator coroutine
    /// keeps looping only while it stays true.
    /// </summary>
    protected bool                              isWaiting;

    private GameObject                          activityIndicator;
    /// <summary>
    /// Seconds the indicator loop may run, counted from startTime, before it stops and removes the
    /// indicator; waitTime is the delay before the indicator appears at all.
    /// </summary>
    private readonly float                      timeout = 30f;
    protected readonly float                    waitTime = 2f;


    /// <summary>
    /// The controller is checked before the model, so a null controller returns without a warning,
    /// and either early return leaves every field unchanged. The data must deserialize to a JSON
    /// object, since the result is cast straight to a dictionary.
    /// </summary>
    public virtual void Initialize( InboxMessageModel msgModel_, InboxListItemUIController uiController_ ) 
    {
        if( uiController_ == null )
            return;

        if( msgModel_ == null || msgModel_.data == null ) {
            TPL.Warn( "msgModel is null" );
            return;
        }

        msgModel = msgModel_;

        object o = Json.Deserialize( msgModel.data );
        msgData = (Dictionary<string, object>)o;

        if (okBtn != null)
        {
            okBtn.gameObject.SetActive(uiController_.isActive);
            okBtn.interactable = true;
        }
        if (cancelBtn != null)
        {
            cancelBtn.interactable = true;
        }

        isWaiting = false;

        uiController = uiController_;


        //put item on msg tab
        InboxManager.Inst.SetParentAndTransform( uiController.gameObject, InboxManager.Inst.msgTab.content );
    }

    /// <summary>
    /// Thank-you messages go to the rewards tab; the list is not kept here, and okBtn is used
    /// without a null check, so it must be assigned.
    /// </summary>
    public virtual void Initialize( List<InboxMessageModel> thankMsgs, InboxListItemUIController uiController_ ) 
    {        
        if( uiController_ == null )
            return;

        okBtn.interactable = true;

        isWaiting = false;

        uiController = uiController_;


        //put item on rewards tab
        InboxManager.Inst.SetParentAndTransform( uiController.gameObject, InboxManager.Inst.rewardsTab.content );
    }

    /// <summary>
    /// Unlike the message overloads, this writes isActive onto the list item, so later reads of
    /// uiController.isActive see it.
    /// </summary>
    public virtual void Initialize(BenefitEffect benefit, InboxListItemUIController uiController_, bool isActive = true)
    {
        if (uiController_ == null)
            return;

        okBtn.gameObject.SetActive(isActive);
        okBtn.interactable = true;

        isWaiting = false;

        uiController = uiController_;
        uiController.isActive = isActive;

        //put item on rewards tab
        InboxManager.Inst.SetParentAndTransform(uiController.gameObject, InboxManager.Inst.rewardsTab.content);
    }
    
    public virtual void Initialize(BenefitEffect[] benefits, InboxListItemUIController uiController_, bool isActive = true)
    {
        if( uiController_ == null )
            return;

        if (okBtn != null)
        {
            okBtn.gameObject.SetActive(isActive);
            okBtn.interactable = true;
        }

        isWaiting = false;

        uiController = uiController_;
        uiController.isActive = isActive;

        //put item on rewards tab
        InboxManager.Inst.SetParentAndTransform( uiController.gameObject, InboxManager.Inst.rewardsTab.content );
    }

    /// <summary>
    /// The item counts as active if either tier is; for example basic false and premium true still
    /// shows the OK button.
    /// </summary>
    public virtual void Initialize(BenefitEffect[] basicBenefits, BenefitEffect[] premiumBenefits, InboxListItemUIController uiController_, bool isBasicActive, bool isPremiumActive)
    {
        if( uiController_ == null )
            return;

        if (okBtn != null)
        {
            okBtn.gameObject.SetActive((isBasicActive || isPremiumActive));
            okBtn.interactable = true;
        }

        isWaiting = false;

        uiController = uiController_;
        uiController.isActive = isBasicActive || isPremiumActive;

        //put item on rewards tab
        InboxManager.Inst.SetParentAndTransform(uiController.gameObject, InboxManager.Inst.rewardsTab.content);
    }

    public virtual void Initialize( string requestKey_, string requestID_, Dictionary<string, object> friend_, InboxListItemUIController uiController_ ) 
    {        
        if( uiController_ == null )
            return;

        okBtn.gameObject.SetActive( uiController_.isActive );
        okBtn.interactable = true;

        isWaiting = false;

        uiController = uiController_;


        //put item on active tab
        InboxManager.Inst.SetParentAndTransform( uiController.gameObject, InboxManager.Inst.activeTab.content );
    }

    public virtual void Initialize(string giftboxId, InboxListItemUIController uiController_, string senderName = null, string[] msgId = null, InboxMessageModel msgModel_ = null)
    {

        if( uiController_ != null ) {
            okBtn.gameObject.SetActive( uiController_.isActive );
            okBtn.interactable = true;

            isWaiting = false;

            msgModel = msgModel_;
            uiController = uiController_;


            //put item on rewards tab
            InboxManager.Inst.SetParentAndTransform( uiController.gameObject, InboxManager.Inst.rewardsTab.content );
        }
    }

    public virtual void Initialize(InboxListItemUIController uiController_)
    {
        if( uiController_ != null ) {
            okBtn.gameObject.SetActive( uiController_.isActive );
            okBtn.interactable = true;

            isWaiting = false;

            uiController = uiController_;


            //put item on rewards tab
            InboxManager.Inst.SetParentAndTransform( uiController.gameObject, InboxManager.Inst.rewardsTab.content );
        }
    }

    public virtual void Initialize(bool isActive, InboxListItemUIController uiController_)
    {
        if (uiController_ != null)
        {
            okBtn.gameObject.SetActive(isActive);
            okBtn.interactable = isActive;

            isWaiting = false;

            uiController = uiController_;
            uiController.isActive = isActive;
            
            //put item on rewards tab
            InboxManager.Inst.SetParentAndTransform(uiController.gameObject, InboxManager.Inst.rewardsTab.content);
        }
    }

    /// <summary>
    /// The isActive argument is not used here; the button follows the flag already on the list
    /// item, and the entry goes to the news tab.
    /// </summary>
    public virtual void Initialize(string campaignId, InboxListItemUIController uiController_, bool isActive)
    {
        if( uiController_ == null )
            return;
        
        okBtn.gameObject.SetActive( uiController_.isActive );
        okBtn.interactable = true;

        isWaiting = false;

        uiController = uiController_;


        //put item on news tab
        InboxManager.Inst.SetParentAndTransform( uiController.gameObject, InboxManager.Inst.newsTab.content );
    }

    /// <summary>
    /// A top club with a top member goes to rewards, a top club without one goes to messages, and
    /// an entry that is not a top club is not reparented.
    /// </summary>
    public virtual void Initialize(bool isTopClub, bool isTopMember, string clubId, string eventId, int clubRank, int myRank, InboxListItemUIController uiController_)
    {
        if (uiController_ != null)
        {
            okBtn.gameObject.SetActive(uiController_.isActive);
            okBtn.interactable = true;

            isWaiting = false;

            uiController = uiController_;

            if (isTopClub && isTopMember != false)
            {
                InboxManager.Inst.SetParentAndTransform(uiController.gameObject, InboxManager.Inst.rewardsTab.content);
            }
            else if (isTopClub && !isTopMember)
            {
                InboxManager.Inst.SetParentAndTransform(uiController.gameObject, InboxManager.Inst.msgTab.content);
            }
        }
    }

    /// <summary>
    /// Puts the component back to a blank state: message data and the controller link are dropped,
    /// and the OK button is shown and enabled again.
    /// </summary>
    public virtual void ResetListItem()
    {
        rewardAmt = 0;
        
        uiController = null;
        msg = null;
        msgData = null;
        isWaiting = false;
        if (text != null)
            InlinePicText.DrawLocalizedText(text, null);
        
        if (okBtn != null)
        {
            okBtn.gameObject.SetActive(true);
            okBtn.interactable = true;
        }
    }

    public virtual void OnClickAccept ()
    {
        
    }

    public virtual void OnClickReject ()
    {
        
    }

    public virtual void OnClickClubInfo()
    {

    }

    /// <summary>
    /// Polled once per frame. Spawning the indicator after waitTime resets startTime, so the
    /// timeout runs from that moment: with no reply it appears at about 2 s and is removed at about
    /// 32 s. Clearing isWaiting ends the loop and destroys any indicator.
    /// </summary>
    protected IEnumerator StartAndStopActivityIndicator(){
        while(true == isWaiting){
            if(timeout < (Time.time - startTime))
                break;
			// The null check stops a second indicator from being made on later frames.
			if(waitTime < (Time.time - startTime) && null == activityIndicator)
            {
                StartActivityIndicator();
            }
            yield return null;
        }
        StopActivityIndicator();
    }

    protected void InitializeClickActivity(){
        startTime = Time.time;
        isWaiting = true;
    }
    
    protected void MarkClickActivityFinished(){
        isWaiting = false;
    }
    
    private void StartActivityIndicator(){
        startTime = Time.time;
        activityIndicator = Instantiate(Resources.Load("ActivityIndicator")) as GameObject;
    }

    private void StopActivityIndicator(){
        if(null != activityIndicator)
            Destroy(activityIndicator);
    }

    /// <summary>
    /// The callback runs only after HideListItem finishes, and checks for a destroyed component
    /// because this one may be gone by then.
    /// </summary>
    protected void RemoveListItem()
    {
        UpdateMgr.Inst.StartSequence(HideListItem(delegate{
            //Avoid NullReferenceException
            if(!this)
                return;
            RemoveDuplicateMsgs();
            MinusCounter();
        }), SequenceType.Normal);
    }

    /// <summary>
    /// Calls Hide, then waits each frame until animator layer 0 is in a state named Exit; with no
    /// Animator on the panel it does not wait.
    /// </summary>
    private IEnumerator HideListItem(Delegates.Action handler)
    {
        if (uiController != null)
        {
            Animator animator = uiController.panel.GetComponent<Animator>();
            GameObject go = uiController.gameObject;

            uiController.Hide ();

            while (null != animator && false == animator.GetCurrentAnimatorStateInfo(0).IsName("Exit"))
            {
               yield return null; 
            }

            //Avoid NullReferenceException
            if(!this)
            {
                // If this component was destroyed during the animation, nothing is removed or
                // reset, but the handler still runs and its own check stops it.
                if(null != handler){
                   handler();
                }
                yield break;
            }

            InboxManager.Inst.RemoveInboxListItem (go);


        }
        ResetListItem();

        if(null != handler){
           handler();
        }
    }

    private void RemoveDuplicateMsgs()
    {
        // The dependency dictionary lists, under a message id, other message ids tied to it; those
        // are removed as well. Without a model or a matching key nothing happens.
        Dictionary<string, List<string>> dic = InboxMessageFilter.Inst.msgDependencyDict;
        if (null != msgModel && null != dic && dic.ContainsKey(msgModel.msgId))
        {
            List<string> ids = InboxMessageFilter.Inst.msgDependencyDict[msgModel.msgId];
            InboxMessagesManager.Inst.RemoveMsgById(ids);

        }
    }

	/// <summary>
	/// Deletes the message through its model object, then removes the list item and takes its
	/// GameObject out of the three manager lists; msg and uiController must be set.
	/// </summary>
	public void RemoveMsg()
	{
		msg.DeleteMsg ();
        GameObject go = uiController.gameObject;

		InboxManager.Inst.RemoveInboxListItem (go);
        InboxMessagesManager.Inst.itemObjList.Remove(go);
        InboxFBMsgManager.Inst.fbMsgList.Remove(go);
        InboxFBMsgManager.Inst.fbRewardsList.Remove(go);
    }

    public virtual void SetText()
    {
        //override in child
    }

    public virtual void SetImage()
    {
        //override in child
    }

    /// <summary>
    /// Each counter is read back from its label and lowered by one, for example a badge showing 5
    /// becomes 4. A label that does not parse as an integer leaves that counter untouched.
    /// </summary>
    protected void MinusCounter ()
    {
        string s = InboxManager.Inst.activeTab.itemCountText.text;
        int num = 0;
        if (int.TryParse(s, out num))
        {
            num--;
            InboxManager.Inst.activeTab.UpdateMsgCount(num);
        }

        string sHUD = InboxHudButtonUIController.Inst.badgeText.text;
        int numHUD = 0;
        if (int.TryParse(sHUD, out numHUD))
        {
            numHUD--;
            InboxHudButtonUIController.Inst.UpdateButtonStatus(numHUD);
        }
    }
}
