/*
 * Shows one shared info bubble next to a tapped UI element, filled with one of five content
 * panels: plain text, chest reward ranges, portrait unlock, portrait event title or a club member
 * card. Each public Display method first dismisses any bubble already showing. It then starts a
 * sequence that fills and activates its panel, anchors and positions the bubble, re-anchors it
 * with a flipped Y offset when a reference rect calls for it, runs DoShowBubbleUI and finally
 * calls QuickDismiss. DoShowBubbleUI closes the bubble early on a press outside the registered
 * buttons, or else hides it after waitTime seconds. QuickDismiss is the shared reset that stops
 * the tracked sequence and turns every panel off, while the member card's profile, promote and
 * kick handlers act on the memberInfo stored when the card was shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Raltero.Api;
using Ixviro.V1_1;

public class InfoBubbleUIController : InfoBubbleBase
{

    /// <summary>
    /// Singleton reference set in Awake; OnDestroy clears it only when it still points to this
    /// instance, so a duplicate destroyed in Awake leaves the live one registered.
    /// </summary>
    public static InfoBubbleUIController Inst;

    public GameObject bubbleInfoObj;
    public GameObject bubbleInfoPointerObj;

    public GameObject infoTextObj;
    public GameObject chestInfoObj;
    public GameObject portraitUnlockObj;
    public GameObject clubMemberInfoObj;
    public GameObject portraitInfoObj;

    public Animator bubbleInfoAnim;
    public UnityEngine.UI.Text bubbleInfoTextField;
    public UnityEngine.UI.Text portraitEventTitleTextField;

    public UnityEngine.UI.Text chestNameTextField;
    public UnityEngine.UI.Text chestRwdCardsTextField;
    public UnityEngine.UI.Text chestTotalValTextField;

    /// <summary>
    /// Member last passed to DoDisplayClubMemberBubble. QuickDismiss does not clear it, so the
    /// button handlers still read it after the bubble closes; when it is null they return at once.
    /// </summary>
    public ClubMemberModel memberInfo;
    public UnityEngine.UI.Text memberNameTextUI;
    public UnityEngine.UI.Text memberSinceTextUI;
    public UnityEngine.UI.Text memberPointsTextUI;
    public GameObject memberPromoteBtn;
    public GameObject memberRemoveBtn;
    public GameObject memberMoreButtonArea;

    /// <summary>
    /// A press that lands on one of these buttons, or on a child of one, does not close the bubble
    /// in DoShowBubbleUI; a press anywhere else does.
    /// </summary>
    public List<BetterButton> registeredButtons = new List<BetterButton>();

    private RectTransform bubbleInfoRect;
    private RectTransform bubbleInfoPointerRect;

	/// <summary>
	/// Handle of the running DoShowBubbleUI sequence, not of the outer Do... display sequence;
	/// QuickDismiss stops it through UpdateMgr.
	/// </summary>
	private CoroutineHandle coro;
    /// <summary>
    /// Set true only when DoShowBubbleUI starts and false only in QuickDismiss, which makes extra
    /// QuickDismiss calls do nothing.
    /// </summary>
    private bool isShowing = false;
    /// <summary>
    /// Seconds the bubble stays up before hiding, counted with Time.deltaTime, so time scale
    /// affects it.
    /// </summary>
    private float waitTime = 6.0f;

    void Awake()
    {
        // A second controller destroys itself and leaves the existing Inst in place.
        if (Inst != null)
        {
            Debug.LogError("Multiple instance of InfoBubbleController ...");
            Destroy(this.gameObject);
            return;
        }
        Inst = this;

        // Needs a Canvas on this same GameObject; without one, GetComponent returns null and this
        // line throws.
        GetComponent<Canvas>().worldCamera = Camera.main;
        // Cached once here because every display path passes these rects to SetAnchorPoint and
        // PositionInfoBubble.
        bubbleInfoRect = bubbleInfoObj.GetComponent<RectTransform>();
        bubbleInfoPointerRect = bubbleInfoPointerObj.GetComponent<RectTransform>();
    }
    void OnDestroy()
    {
        if(Inst == this)
        {
            Inst = null;
        }
    }

    // Portrait Unlock Info
    public void DisplayPortraitUnlockBubble(Transform caller, Transform canvas, Vector3 setRectPosition3D, anchorPoints setAnchor, RectTransform refRect = null)
    {
        // Panels are only ever turned off in QuickDismiss, so this reset keeps an earlier bubble's
        // panel from staying active next to the new one.
        if(isShowing)
        {
            QuickDismiss();
        }
        UpdateMgr.Inst.StartSequence(DoDisplayPortraitUnlockBubble(caller, canvas, setRectPosition3D, setAnchor, refRect));

    }
    IEnumerator DoDisplayPortraitUnlockBubble(Transform caller, Transform canvas, Vector3 setRectPosition3D, anchorPoints setAnchor, RectTransform refRect = null)
    {
        if(portraitUnlockObj != null)
        {
            portraitUnlockObj.SetActive(true);
        }

        // Placed with the requested anchor first, so bubbleInfoRect holds its real position before
        // it is tested against refRect.
        SetAnchorPoint(setAnchor, bubbleInfoRect, bubbleInfoPointerRect);
        PositionInfoBubble(bubbleInfoObj, bubbleInfoRect, caller, canvas, setRectPosition3D);

        if (refRect != null)
        {
            anchorPoints tempAnchor = setAnchor;
            // When ChangeAnchorBasedOnPosition returns a different anchor, the Y offset is flipped
            // as well, so the bubble moves to the other side of the caller instead of keeping the
            // old distance on the wrong side.
            setAnchor = ChangeAnchorBasedOnPosition(setAnchor, bubbleInfoRect, refRect);
            if (tempAnchor != setAnchor)
            {
                setRectPosition3D = FlipAnchorYOffset(setRectPosition3D);
            }

            // Anchor and position are applied again with the anchor that may have changed.
            SetAnchorPoint(setAnchor, bubbleInfoRect, bubbleInfoPointerRect);
            PositionInfoBubble(bubbleInfoObj, bubbleInfoRect, caller, canvas, setRectPosition3D);
        }

        // Activated only after final placement, so the bubble never shows at the first, rejected
        // position.
        bubbleInfoObj.SetActive(true);
		// The handle is kept for QuickDismiss; once the show sequence ends normally, QuickDismiss
		// below resets all panels and state.
		coro = UpdateMgr.Inst.StartSequence(DoShowBubbleUI());
        yield return coro;
        QuickDismiss();
    }
    
    // Normal Info bubble (text type)
    public void DisplayInfoBubble(Transform caller, Transform canvas, string setString, Vector3 setRectPosition3D, anchorPoints setAnchor, RectTransform refRect = null)
    {
        if(isShowing)
        {
            QuickDismiss();
        }
        UpdateMgr.Inst.StartSequence(DoDisplayInfoBubble(caller, canvas, setString, setRectPosition3D, setAnchor, refRect));
    }
    IEnumerator DoDisplayInfoBubble(Transform caller, Transform canvas, string setString, Vector3 setRectPosition3D, anchorPoints setAnchor, RectTransform refRect = null)
    {
        //Show info bubble obj
        infoTextObj.SetActive(true);
        // setString is passed through LocalizeText before display.
        bubbleInfoTextField.text = LocalizeText(setString);

        // adjust anchor position
        SetAnchorPoint(setAnchor, bubbleInfoRect, bubbleInfoPointerRect);
        PositionInfoBubble(bubbleInfoObj, bubbleInfoRect, caller, canvas, setRectPosition3D);

        // adjust anchor if bubble rect goes out of refRect (which is usually the scroll view)
        if (refRect != null)
        {
            anchorPoints tempAnchor = setAnchor;
            setAnchor = ChangeAnchorBasedOnPosition(setAnchor, bubbleInfoRect, refRect);
            if (tempAnchor != setAnchor)
            {
                setRectPosition3D = FlipAnchorYOffset(setRectPosition3D);
            }

            SetAnchorPoint(setAnchor, bubbleInfoRect, bubbleInfoPointerRect);
            PositionInfoBubble(bubbleInfoObj, bubbleInfoRect, caller, canvas, setRectPosition3D);
        }

        // Show popup
        bubbleInfoObj.SetActive(true);
		coro = UpdateMgr.Inst.StartSequence(DoShowBubbleUI());
        yield return coro;
        QuickDismiss();
    }

    // Chest Perks Info
    public void DisplayInfoChestBubble(Transform caller, Transform canvas, GiftBoxCfg giftbox, Vector3 setRectPosition3D, anchorPoints setAnchor, RectTransform refRect = null)
    {
        if (isShowing)
        {
            QuickDismiss();
        }
        UpdateMgr.Inst.StartSequence(DoDisplayInfoChestBubble(caller, canvas, giftbox, setRectPosition3D, setAnchor, refRect));
    }
    IEnumerator DoDisplayInfoChestBubble(Transform caller, Transform canvas, GiftBoxCfg giftbox, Vector3 setRectPosition3D, anchorPoints setAnchor, RectTransform refRect = null)
    {
        // Show info bubble obj
        chestInfoObj.SetActive(true);

        // When giftbox is null, or its type is none of the three below, the chest fields keep
        // whatever text they held from the previous display.
        if (giftbox != null)
        {
            // All three box types fill the fields the same way. For example, amountMin 2,
            // amountMax 5, minValue 1500 and maxValue 12000 give "x2 - 5" and, in an English
            // culture, "1,500 - 12,000".
            if (giftbox.giftboxType == GiftBoxType.wood_box)
            {
                chestNameTextField.text = LocalizeText(giftbox.GetGiftboxName());
                chestRwdCardsTextField.text = "x" + giftbox.amountMin + " - " + giftbox.amountMax;
                chestTotalValTextField.text = giftbox.minValue.ToString("n0") + " - " + giftbox.maxValue.ToString("n0");
            }
            else if (giftbox.giftboxType == GiftBoxType.gold_box)
            {
                chestNameTextField.text = LocalizeText(giftbox.GetGiftboxName());
                chestRwdCardsTextField.text = "x" + giftbox.amountMin + " - " + giftbox.amountMax;
                chestTotalValTextField.text = giftbox.minValue.ToString("n0") + " - " + giftbox.maxValue.ToString("n0");
            }
            else if (giftbox.giftboxType == GiftBoxType.ancient_box)
            {
                chestNameTextField.text = LocalizeText(giftbox.GetGiftboxName());
                chestRwdCardsTextField.text = "x" + giftbox.amountMin + " - " + giftbox.amountMax;
                chestTotalValTextField.text = giftbox.minValue.ToString("n0") + " - " + giftbox.maxValue.ToString("n0");
            }
        }

        // adjust anchor position
        SetAnchorPoint(setAnchor, bubbleInfoRect, bubbleInfoPointerRect);
        PositionInfoBubble(bubbleInfoObj, bubbleInfoRect, caller, canvas, setRectPosition3D);

        // adjust anchor if bubble rect goes out of refRect (which is usually the scroll view)
        if (refRect != null)
        {
            anchorPoints tempAnchor = setAnchor;
            setAnchor = ChangeAnchorBasedOnPosition(setAnchor, bubbleInfoRect, refRect);
            if (tempAnchor != setAnchor)
            {
                setRectPosition3D = FlipAnchorYOffset(setRectPosition3D);
            }

            SetAnchorPoint(setAnchor, bubbleInfoRect, bubbleInfoPointerRect);
            PositionInfoBubble(bubbleInfoObj, bubbleInfoRect, caller, canvas, setRectPosition3D);
        }

        // Show popup
        bubbleInfoObj.SetActive(true);
		coro = UpdateMgr.Inst.StartSequence(DoShowBubbleUI());
        yield return coro;
        QuickDismiss();
    }

    // Member Info
    public void DisplayClubMemberBubble(Transform caller, Transform canvas, Vector3 setRectPosition3D, anchorPoints setAnchor, ClubMemberModel memberInfo_, ClubModel club_, RectTransform refRect = null)
    {
        if (isShowing)
        {
            QuickDismiss();
        }
        UpdateMgr.Inst.StartSequence(DoDisplayClubMemberBubble(caller, canvas, setRectPosition3D, setAnchor, memberInfo_, club_, refRect));
    }
    IEnumerator DoDisplayClubMemberBubble(Transform caller, Transform canvas, Vector3 setRectPosition3D, anchorPoints setAnchor, ClubMemberModel memberInfo_, ClubModel club_, RectTransform refRect = null)
    {
        // Show info bubble obj
        clubMemberInfoObj.SetActive(true);

        // Stored even when null, so the profile, promote and kick handlers return early for a card
        // shown without a member.
        memberInfo = memberInfo_;

        // When either argument is null, the name, date, points and button states are left as they
        // were on the previous display.
        if (memberInfo_ != null && club_ != null)
        {
            clubMemberInfoObj.SetActive(true);

            // A member without a name shows the profile page's default guest name.
            memberNameTextUI.text = memberInfo_.name != null ? memberInfo_.name : ProfilePageData.Inst.defaultGuestName;
            // joinTime is parsed as a UTC time and shown as an abbreviated month and year.
            memberSinceTextUI.text = TimeUtils.GetAbbreviatedMonthYear(TimeUtils.GetDateTimeFromString(memberInfo_.joinTime, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min));
            memberPointsTextUI.text = memberInfo_.lifetimeContribution.ToString("N0");

            string player_uuid = PlayerData.GetPlayerData().userId;

            // Management buttons appear only when the viewer owns the club and the card belongs to
            // someone else. For example, the owner viewing their own card sees them hidden, and a
            // non-owner never sees them.
            if (memberInfo_.userId == player_uuid || club_.ownerId != player_uuid)
            {
                memberPromoteBtn.SetActive(false);
                memberRemoveBtn.SetActive(false);
                memberMoreButtonArea.SetActive(false);
            }
            else
            {
                memberPromoteBtn.SetActive(true);
                memberRemoveBtn.SetActive(true);
                memberMoreButtonArea.SetActive(true);
            }
        }

        // adjust anchor position
        SetAnchorPoint(setAnchor, bubbleInfoRect, bubbleInfoPointerRect);
        PositionInfoBubble(bubbleInfoObj, bubbleInfoRect, caller, canvas, setRectPosition3D);

        // adjust anchor if bubble rect goes out of refRect (which is usually the scroll view)
        if (refRect != null)
        {
            anchorPoints tempAnchor = setAnchor;
            setAnchor = ChangeAnchorBasedOnPosition(setAnchor, bubbleInfoRect, refRect);
            if (tempAnchor != setAnchor)
            {
                setRectPosition3D = FlipAnchorYOffset(setRectPosition3D);
            }

            SetAnchorPoint(setAnchor, bubbleInfoRect, bubbleInfoPointerRect);
            PositionInfoBubble(bubbleInfoObj, bubbleInfoRect, caller, canvas, setRectPosition3D);
        }

        // Show popup
        bubbleInfoObj.SetActive(true);
		coro = UpdateMgr.Inst.StartSequence(DoShowBubbleUI());
        yield return coro;
        QuickDismiss();
        // Waits one more frame after the dismissal before the sequence ends.
        yield return null;
    }


    // Portrait Event info
    public void DisplayPortraitEventBubble(Transform caller, Transform canvas, Vector3 setRectPosition3D, anchorPoints setAnchor, RectTransform refRect = null)
    {
        if (isShowing)
        {
            QuickDismiss();
        }

        UpdateMgr.Inst.StartSequence(DoDisplayPortraitEventBubble(caller, canvas, setRectPosition3D, setAnchor, refRect));
    }
    IEnumerator DoDisplayPortraitEventBubble(Transform caller, Transform canvas, Vector3 setRectPosition3D, anchorPoints setAnchor, RectTransform refRect = null)
    {
        // The title comes from the current goal in "special_event_slot"; if the slot or the goal
        // is missing, the field keeps its previous text.
        GoalSlotSyncData slotData = GoalSyncNamespace.Inst.GetSlotData("special_event_slot");
        if (slotData != null)
        {
            CollectionGoalBaseData goalBD = CollectionDataDB.Inst.GetGoalById(slotData.CurrentGoalId);
            if (goalBD != null)
            {
                portraitEventTitleTextField.text = goalBD.TitleText;
            }
        }

        portraitInfoObj.SetActive(true);

        // adjust anchor position
        SetAnchorPoint(setAnchor, bubbleInfoRect, bubbleInfoPointerRect);
        PositionInfoBubble(bubbleInfoObj, bubbleInfoRect, caller, canvas, setRectPosition3D);

        // adjust anchor if bubble rect goes out of refRect (which is usually the scroll view)
        if (refRect != null)
        {
            anchorPoints tempAnchor = setAnchor;
            setAnchor = ChangeAnchorBasedOnPosition(setAnchor, bubbleInfoRect, refRect);
            if (tempAnchor != setAnchor)
            {
                setRectPosition3D = FlipAnchorYOffset(setRectPosition3D);
            }

            SetAnchorPoint(setAnchor, bubbleInfoRect, bubbleInfoPointerRect);
            PositionInfoBubble(bubbleInfoObj, bubbleInfoRect, caller, canvas, setRectPosition3D);
        }

        // Show popup
        bubbleInfoObj.SetActive(true);
		coro = UpdateMgr.Inst.StartSequence(DoShowBubbleUI());
        yield return coro;
        QuickDismiss();
    }

    /// <summary>
    /// Plays Show, then polls once per frame for a press or for the timeout, and finally waits out
    /// the Hide animation.
    /// </summary>
    IEnumerator DoShowBubbleUI()
    {
        isShowing = true;
        bubbleInfoAnim.Play("Show");

        float t = 0.0f;
        while (true)
        {
            // Check for overlapping buttons
            if (Input.anyKeyDown && isShowing)
            {
                BetterButton button = null;
                EventSystem system = EventSystem.current;
                if (system != null)
                {
                    PointerEventData pointer = new PointerEventData(system);
                    pointer.position = Input.mousePosition;
                    List<RaycastResult> results = new List<RaycastResult>();
                    // RaycastAll returns hits sorted front to back, so results[0] is the topmost
                    // UI element under the pointer.
                    system.RaycastAll(pointer, results);
                    if (results.Count > 0)
                    {
                        button = results[0].gameObject.GetComponentInParent<BetterButton>();
                    }
                }

                // A press on nothing, or on a button that is not registered, dismisses at once;
                // yield break then ends the sequence without playing Hide.
                if (button == null || !registeredButtons.Contains(button))
                {
                    QuickDismiss();
                    yield break;
                }
            }

            // For example, with waitTime 6 at 60 frames per second, this loop runs about 360
            // frames before hiding.
            if (t >= waitTime)
            {
                break;
            }

            t += Time.deltaTime;
            yield return null;
        }

        // After Hide, the loop waits until layer 0 of the animator reports the "Exit" state, so
        // the caller's QuickDismiss runs only after the hide animation has finished.
        bubbleInfoAnim.Play("Hide");
        while (true)
        {
            if (bubbleInfoAnim.GetCurrentAnimatorStateInfo(0).IsName("Exit"))
            {
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Resets everything any display path turned on: stops the show sequence, sets the animator to
    /// "Exit", hides the bubble and all five panels, and clears isShowing.
    /// </summary>
    public void QuickDismiss()
    {
        if (isShowing)
        {
            if (coro != null)
            {
                UpdateMgr.Inst.StopSequence(coro);
            }

            bubbleInfoAnim.Play("Exit");
            bubbleInfoObj.SetActive(false);

            infoTextObj.SetActive(false);
            chestInfoObj.SetActive(false);
            portraitUnlockObj.SetActive(false);
            clubMemberInfoObj.SetActive(false);
            portraitInfoObj.SetActive(false);

            // Puts the bubble object back under this controller's transform before the next
            // display.
            bubbleInfoObj.transform.SetParent(this.transform);

            isShowing = false;
        }
    }


    /// <summary>
    /// Opens the profile of the member on the card; it always returns null.
    /// </summary>
    public CoroutineHandle OnProfileButtonClicked()
    {
        if (memberInfo == null)
        {
            return null;
        }

        // The ids are copied before the asynchronous load, so the callback uses the member shown
        // at click time even if memberInfo changes meanwhile.
        string fbId = memberInfo.facebookId;
        string uuid = memberInfo.userId;

        RalteroMenuUIController.LoadAndCall(profileController =>
            {
                RalteroMenuUIController.ProfileType profileType = RalteroMenuUIController.ProfileType.OTHER_PROFILE;

                // Viewing a card of oneself opens the own-profile mode.
                if(PlayerData.GetPlayerData().userId == uuid)
                {
                    profileType = RalteroMenuUIController.ProfileType.MY_PROFILE;
                }

                profileController.profileShowCfg = new RalteroMenuUIController.ProfileShowCfg(fbId, uuid, null, profileType);
                // Uses the bubble canvas's sorting layer with an order one higher, so the profile
                // draws above the bubble.
                profileController.profileShowCfg.sortingLayerName = memberNameTextUI.canvas.sortingLayerName;
                profileController.profileShowCfg.sortingOrder = memberNameTextUI.canvas.sortingOrder+1;
                profileController.Show();
            });

        // The bubble closes right away, without waiting for the profile to load.
        QuickDismiss();

        return null;
    }

    public CoroutineHandle OnPromoteButtonClicked()
    {
        if (memberInfo == null)
        {
            return null;
        }

        // Analytics track the flow as clicked, then yes or no, then success or failed.
        TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "promote_clicked", memberInfo.userId, string.Empty, memberInfo.clubId);

        GenericDialog.Inst.Confirm(ClubsText.GENERAL_CLUB_SUCCESS_TITLE, ClubsText.PROMOTE_MEMBER_CONFIRM, "Yes", "No", delegate(bool confirmed)
        {
            if (confirmed)
            {
                TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "promote_yes", memberInfo.userId, string.Empty, memberInfo.clubId);

                ClubsOperationManager.Inst.PromoteMember(memberInfo.userId, delegate(ClubModel club, ClubsOperationError error)
                {
                    if (error != null)
                    {
                        // Known error codes get a specific alert message; any other code is
                        // logged, and the alert keeps the error's own message.
                        if (error.code == GAENetworkError.NOT_FOUND)
                        {
                            error.alertMessage = ClubsText.CLUB_MEMBER_CLUB_MISMATCH;
                        }
                        else if (error.code == GAENetworkError.AUTH_FAIL)
                        {
                            error.alertMessage = ClubsText.CLUB_AUTH_FAIL_PROMOTE;
                        }
                        else if (error.code == GAENetworkError.INVALID_TARGET)
                        {
                            error.alertMessage = ClubsText.CLUB_PROMOTE_INVALID;
                        }
                        else if (error.code == GAENetworkError.CLUB_MEMBER_MIS)
                        {
                            error.alertMessage = ClubsText.CLUB_MEMBER_CLUB_MISMATCH;
                        }
                        else
                        {
                            TPL.Error("Promoting a member error " + error.message, TPL.Topic.CLUBS);
                        }

                        GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK", null, DialogType.ALERT);
                        TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "promote_failed", memberInfo.userId, error.code, memberInfo.clubId);
                        return;
                    }

                    // The club returned by the server is passed on to refresh the clubhouse owner
                    // display.
                    ClubhouseUIV2Controller.Inst.UpdateOwner(club);

                    GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_SUCCESS_TITLE, ClubsText.CLUB_PROMOTION_SUCCESS, "OK", null, DialogType.ALERT);
                    TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "promote_success", memberInfo.userId, string.Empty, memberInfo.clubId);
                });
            }
            else
            {
                TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "promote_no", memberInfo.userId, string.Empty, memberInfo.clubId);
            }
        }, false, DialogType.ALERT);
        return null;
    }

    public CoroutineHandle OnRemoveButtonClicked()
    {
        if (memberInfo == null)
        {
            return null;
        }

        TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "kick_clicked", memberInfo.userId, string.Empty, memberInfo.clubId);

        GenericDialog.Inst.Confirm(ClubsText.GENERAL_CLUB_SUCCESS_TITLE, ClubsText.KICK_MEMBER_CONFIRM, "Yes", "No", delegate(bool confirmed)
        {
            if (confirmed)
            {
                TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "kick_yes", memberInfo.userId, string.Empty, memberInfo.clubId);

                // Counts past kick_success events under the configured keys. With no config or
                // empty keys the count stays 0. For example, with kickLimit 3 and three recorded
                // kicks, the limit alert shows and no request is sent.
                int kickCount = 0;
                DailyAnalyticsCfg anaEv = DailyAnalyticsTrackerDB.Inst.GetDailyAnalyticsCfg("ui_events", "clubs_main_ui", "kick_success");
                if (anaEv != null && !string.IsNullOrEmpty(anaEv.keys))
                {
                    kickCount = FlagInventory.Inst.GetTotalNumEvents(anaEv.keys);
                }

                if (kickCount >= ClubsCfg.Inst.kickLimit)
                {
                    GenericDialog.Inst.Alert(ClubsText.CLUB_KICK_LIMIT_TITLE, ClubsText.CLUB_KICK_LIMIT_BODY, "OK", null, DialogType.ALERT);
                    return;
                }

                // The platform activity indicator is started before the request, and the callback
                // stops it first on both the error and the success path.
                RalteroApplication.Instance.PlatformProvider.StartActivity();

                // The user id is copied before the request, so the success event reports the
                // member that was kicked.
                string kickId = memberInfo.userId;

                ClubsOperationManager.Inst.KickMember(kickId, delegate(ClubMemberModel[] members, ClubsOperationError error)
                {
                    RalteroApplication.Instance.PlatformProvider.StopActivity();

                    if (error != null)
                    {
                        if (error.code == GAENetworkError.NOT_FOUND)
                        {
                            error.alertMessage = ClubsText.CLUB_MEMBER_CLUB_MISMATCH;
                        }
                        else if (error.code == GAENetworkError.AUTH_FAIL)
                        {
                            error.alertMessage = ClubsText.CLUB_AUTH_FAIL_KICK;
                        }
                        else
                        {
                            TPL.Error("Kick a member error " + error.message, TPL.Topic.CLUBS);
                        }

                        GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK", null, DialogType.ALERT);
                        TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "kick_failed", memberInfo.userId, error.code, memberInfo.clubId);
                        return;
                    }

                    // The clubhouse UI is updated with the member list returned after the kick.
                    ClubhouseUIV2Controller.Inst.AfterKickMember(members);

                    GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_SUCCESS_TITLE, ClubsText.CLUB_KICK_SUCCESS, "OK", null, DialogType.ALERT);
                    TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "kick_success", kickId, string.Empty, memberInfo.clubId);
                });
            }
            else
            {
                TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "kick_no", memberInfo.userId, string.Empty, memberInfo.clubId);
            }
        }, false, DialogType.ALERT);

        return null;
    }
        
}
