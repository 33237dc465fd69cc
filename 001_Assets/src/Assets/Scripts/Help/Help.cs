/*
 * Runs a paged help overlay. Show and Hide play an Animator trigger, pause or resume the TriPeaks
 * timers, set the application state and bind the hardware back button to Hide. Pages change from
 * the buttons or from horizontal swipes detected in Update. NextPage and PreviousPage pick the new
 * index, then SwapPages slides both pages with iTween. Input stays locked through canSwipe from
 * the start of a swap until iTween calls DeactivatePage on the outgoing page, so only one swap
 * runs at a time.
 */
using UnityEngine;
using System.Collections;
using Ixviro.V1_0;
using Ixviro.V1_1;
using Raltero.Api;

public class Help : MonoBehaviour
{
    /// <summary>
    /// Pages and titles share pageIndex, so titles needs at least as many entries as pages; a null
    /// title just means that page has no title to toggle.
    /// </summary>
    public GameObject[] pages;
    public GameObject[] titles;
    public RectTransform windowMask;
    public Activator helpActivator;
    public BetterButton[] buttons;

    private Animator helpAnimator;

    private int pageIndex;

    private GameObject currentPage;
    private GameObject nextPage;

    private float tweenTime = 0.35f;

    private float fingerStartTime;
    private Vector2 fingerStartPos = Vector2.zero;

    private bool isSwipe = false;
    private bool showing;
    private bool canSwipe = true; // redundant logic disable button
    private float minSwipeDist = 50.0f;

    private float maxSwipeTime = 0.5f;

    public static Help Inst;

    private void Awake()
    {
        Inst = this;
    }

    private void OnDestroy()
    {
        Inst = null;
    }

    void Start()
    {

    }

    void OnEnable()
    {
        // Show and Hide use this Animator, so the component must have been enabled at least once
        // before either is called.
        helpAnimator = gameObject.GetComponent<Animator>();
    }

    /// <summary>
    /// The showing flag makes a second call a no-op, so timers are stopped and the back button is
    /// registered only once per opening.
    /// </summary>
    public void Show()
    {
        if (showing)
            return;

        showing = true;
        helpActivator.ActivateTarget();
        helpAnimator.SetTrigger("show");

        TriPeaks.Inst.StopTimers();
        RalteroApplication.Instance.ApplicationState = RalteroApplicationState.HELP_SCREEN;
        HardwareEventsUtils.RegisterBackBtnEvent("Help", Hide);
    }

    /// <summary>
    /// Mirrors Show, but the target is not deactivated here; that is left to EndOfHide, so the
    /// object stays visible while the "hide" trigger plays.
    /// </summary>
    public void Hide()
    {
        if (!showing)
            return;
        showing = false;
        helpAnimator.SetTrigger("hide");

        TriPeaks.Inst.StartTimers();
        RalteroApplication.Instance.ApplicationState = RalteroApplicationState.IN_GAME;
        HardwareEventsUtils.UnregisterBackBtnEvent("Help", Hide);
    }

    /// <summary>
    /// Skips deactivation if Show has run again since Hide, so a reopened help is not switched off.
    /// </summary>
    public void EndOfHide()
    {
        if (showing)
            return;

        helpActivator.DeactivateTarget();
    }

    void Update()
    {
        if (Input.touchCount > 0)
        {
            foreach (Touch touch in Input.touches)
            {
                // Only touches in the middle region count, with integer division on the bounds:
                // for a 1080x1920 screen, x must be between 270 and 810 and y between 240 and
                // 1440.
                if (touch.position.x > Screen.width / 4 &&
                    touch.position.x < Screen.width * 3 / 4 &&
                    touch.position.y > Screen.height / 8 &&
                    touch.position.y < Screen.height * 3 / 4)
                    switch (touch.phase)
                    {
                        case TouchPhase.Began:
                            isSwipe = true;
                            fingerStartTime = Time.time;
                            fingerStartPos = touch.position;
                            break;

                        case TouchPhase.Canceled:
                            isSwipe = false;
                            break;

                        case TouchPhase.Ended:

                            float gestureTime = Time.time - fingerStartTime;
                            float gestureDist = (touch.position - fingerStartPos).magnitude;

                            // A swipe must take under 0.5 seconds and cover more than 50 pixels.
                            // For example, a move of (-120, 40) in 0.3 s is about 126 pixels and
                            // horizontal since 120 > 40; its sign is -1, so it calls NextPage.
                            if (isSwipe && gestureTime < maxSwipeTime && gestureDist > minSwipeDist)
                            {
                                Vector2 direction = touch.position - fingerStartPos;
                                Vector2 swipeType = Vector2.zero;

                                if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
                                {
                                    // Left or Right
                                    swipeType = Vector2.right * Mathf.Sign(direction.x);
                                }
                                else
                                {
                                    // Up or Down 
                                    swipeType = Vector2.up * Mathf.Sign(direction.y);
                                }

                                // A rightward swipe goes back a page and a leftward swipe goes
                                // forward; vertical swipes do nothing.
                                if (swipeType.x != 0.0f)
                                {
                                    if (swipeType.x > 0.0f)
                                    {
                                        PreviousPage();
                                    }
                                    else
                                    {
                                        NextPage();
                                    }
                                }

                                if (swipeType.y != 0.0f)
                                {
                                    if (swipeType.y > 0.0f)
                                    {

                                    }
                                }
                            }
                            break;
                    }
            }
        }
    }

    /// <summary>
    /// Locks input, hides the outgoing title, then advances with wrap-around: with 3 pages, index 2
    /// becomes 0.
    /// </summary>
    public void NextPage()
    {
        if (!canSwipe)
            return;

        EnableButtons(false);

        if (titles[pageIndex] != null)
            titles[pageIndex].SetActive(false);
        currentPage = pages[pageIndex];

        pageIndex++;
        if (pageIndex >= pages.Length)
            pageIndex = 0;

        nextPage = pages[pageIndex];
        SwapPages(1);
    }

    /// <summary>
    /// Works like NextPage in reverse: with 3 pages, index 0 wraps to 2, and the slide direction is
    /// -1.
    /// </summary>
    public void PreviousPage()
    {
        if (!canSwipe)
            return;

        EnableButtons(false);

        if (titles[pageIndex] != null)
            titles[pageIndex].SetActive(false);
        currentPage = pages[pageIndex];

        pageIndex--;
        if (pageIndex < 0)
            pageIndex = pages.Length - 1;

        nextPage = pages[pageIndex];
        SwapPages(-1);
    }

    /// <summary>
    /// A dir of 1 brings the new page in from the right and pushes the old one left; -1 does the
    /// opposite.
    /// </summary>
    private void SwapPages(int dir)
    {
        // The extra 10% starts the incoming page just outside the mask: a 600-wide mask gives 660.
        float distance = windowMask.sizeDelta.x * 1.1f;
        nextPage.transform.SetLocalPositionX(dir * distance);
        nextPage.SetActive(true);

        Hashtable htablePos = iTween.Hash("position", Vector3.zero, "isLocal", true, "time", tweenTime, "easeType", iTween.EaseType.easeInOutSine);
        iTween.MoveTo(nextPage, htablePos);

        // Only the outgoing tween has an oncomplete. When the 0.35 s slide ends, iTween calls
        // DeactivatePage by name on this GameObject with currentPage as the argument, which also
        // unlocks input.
        Hashtable htablePos2 = iTween.Hash("position", new Vector3(-dir * distance,0,0), "isLocal", true, "time", tweenTime,
                                                     "oncomplete", "DeactivatePage", "oncompletetarget", this.gameObject,
                                                     "oncompleteparams", currentPage, "easeType", iTween.EaseType.easeInOutSine);
        iTween.MoveTo(currentPage, htablePos2);

        // The incoming title appears at once, not after the slide.
        if(titles[pageIndex] != null)
            titles[pageIndex].SetActive(true);
    }

    private void DeactivatePage(GameObject page)
    {
        EnableButtons(true);
        page.SetActive(false);
    }

    private void EnableButtons(bool val)
    {
        canSwipe = val;
        foreach(BetterButton button in buttons)
            button.interactable = val;
    }
}
