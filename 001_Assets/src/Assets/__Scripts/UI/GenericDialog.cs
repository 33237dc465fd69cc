/*
 * Shows alert and yes/no confirmation popups one at a time from a queue of show configs. Alert and
 * Confirm enqueue a config and start a WaitForFinish sequence; the caller can wait on its handle
 * or pass it to HideSpecificDialog. Showing stops the game timers and lays out the buttons, image,
 * timer and text from the head config. Starting to hide restarts the timers and fires the head's
 * callback, and finishing the hide dequeues the config so the next one can show.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

using Delegates;
using Ixviro.V1_1;

public class GenericDialog : UIBaseModalDialogController
{
	public static GenericDialog Inst = null;

	public UnityEngine.UI.Text titleTextUI;
	public UnityEngine.UI.Text messageTextUI;
	public UnityEngine.UI.Text btnTextUI;

    public UnityEngine.UI.Text btnYesTextUI;
    public UnityEngine.UI.Text btnNoTextUI;
    
    public GameObject btnOKObj;
    public GameObject btnYesObj;
    public GameObject btnNoObj;
    public GameObject btnNoExitObj;
    public GameObject titleWoodBlock;
    public GameObject timerObj;
    public UnityEngine.UI.Text timerTextUI;
    public Image imgUI;

    public Vector2 btnYesPosDefault;
    public Vector2 btnYesPosWhenCentered;

    public Vector2 contentSizeWhenImgActive;
    public Vector2 contentSizeWhenImgInactive;

    public Vector2 imgOriginPos;

	/// <summary>
	/// Per-request settings: handle ties the request to its coroutine, and startedShowing marks
	/// that DoShow has begun for it.
	/// </summary>
	public class GenericDialogShowCfg
	{
		public string title = null;
		public string message = null;
		public string btnText = null;

		public string btnYesText;
		public string btnNoText;

		public bool showExitButton = false;

        public Sprite img;
        public Material mat;
        public float imgScaleFactor = 1;
        public float imgPosYDelta;

        public Action callback = null;
        public Action<bool> callbackBool = null;
        public ActionWithReturn <string> callbackTimer = null;

        public GenericType genericType;
        public DialogType dialogType;



        public CoroutineHandle handle;
        public bool startedShowing = false;
	}
    public TokenFlyOver genericDialogFlyover;

    /// <summary>
    /// Whether the game was already paused when this dialog began showing; timers are restarted on
    /// hide only if it was not.
    /// </summary>
    private bool checkGamePaused = false;

	/// <summary>
	/// FIFO queue in which index 0 is the config being shown or about to be shown; it is removed in
	/// OnDidFinishHide.
	/// </summary>
	private List<GenericDialogShowCfg> genericCfgs = new List<GenericDialogShowCfg>();
	public enum GenericType
	{
		Alert = 0,
		Confirmation = 1
	}
	private enum ConfirmState
	{
		YES = 1,
		NO = 2
	}

	/// <summary>
	/// Reset to NO each time a confirmation shows, so a hide that does not come through
	/// OnClickConfirmButton(true) reports false.
	/// </summary>
	private ConfirmState confirmState = ConfirmState.NO;

    public bool IsShowing
    {
        get { return panel.activeInHierarchy; }
    }

    private GenericDialogShowCfg PeekCfg()
    {
        return (genericCfgs.Count == 0) ? null : genericCfgs[0];
    }

	public CoroutineHandle Alert(string title_, string message_, string btnText_ = "OK",
                                 Action callback_ = null, DialogType type = DialogType.ALERT, Sprite sprite_ = null, float scaleFactor_ = 1f, float posYDelta_ = 0f, Material mat_ = null, ActionWithReturn <string> callbackTimer_ = null)
	{
        var cfg = new GenericDialogShowCfg();
		cfg.title = title_;
		cfg.message = message_;
		cfg.btnText = btnText_;
		cfg.callback = callback_;
        cfg.callbackTimer = callbackTimer_;
        cfg.img = sprite_;
        cfg.mat = mat_;
        cfg.imgScaleFactor = scaleFactor_;
        cfg.imgPosYDelta = posYDelta_;
        cfg.genericType = GenericType.Alert;
        genericCfgs.Add(cfg);
        cfg.dialogType = type;

        // The returned handle tracks this request's sequence and also identifies it to
        // HideSpecificDialog.
        var handle = UpdateMgr.InstGuaranteed.StartSequence(WaitForFinish());
        cfg.handle = handle;
        return handle;
    }

	public CoroutineHandle Confirm(string title_, string message_, string btnYesText_ = "Yes", string btnNoText_ = "No",
                                   Action<bool> callback_ = null, bool showExitBtn_ = false, DialogType type_ = DialogType.DIALOG, Sprite sprite_ = null, float scaleFactor_ = 1f, float posYDelta_ = 0f, Material mat_ = null, ActionWithReturn <string> callbackTimer_ = null)
	{
        var cfg = new GenericDialogShowCfg();
		cfg.title = title_;
		cfg.message = message_;
		cfg.btnYesText = btnYesText_;
		cfg.btnNoText = btnNoText_;
		cfg.callbackBool = callback_;
        cfg.callbackTimer = callbackTimer_;
		cfg.showExitButton = showExitBtn_;
		cfg.genericType = GenericType.Confirmation;
        cfg.dialogType = type_;
        cfg.img = sprite_;
        cfg.mat = mat_;
        cfg.imgScaleFactor = scaleFactor_;
        cfg.imgPosYDelta = posYDelta_;
		genericCfgs.Add(cfg);
        var handle = UpdateMgr.InstGuaranteed.StartSequence(WaitForFinish());
        cfg.handle = handle;
        return handle;
    }

    /// <summary>
    /// A head config counts as showing only after DoShow has marked it, and every other config with
    /// this handle is dropped from the queue. A showing match is hidden normally, so its callback
    /// fires and OnDidFinishHide dequeues it; otherwise the sequence is just stopped and no
    /// callback runs.
    /// </summary>
    public void HideSpecificDialog(CoroutineHandle dialogCoroHandle)
    {
        GenericDialogShowCfg showingCfg = PeekCfg();

        if (showingCfg != null && !showingCfg.startedShowing)
        {
            showingCfg = null;
        }

        genericCfgs.RemoveAll((cfg) => (cfg.handle == dialogCoroHandle && cfg != showingCfg));
        if (showingCfg != null && showingCfg.handle == dialogCoroHandle)
        {
            Hide();
        }
        else
        {
            UpdateMgr.Inst.StopSequence(dialogCoroHandle);
        }
    }

    /// <summary>
    /// Follows the head config, so each queued alert or confirmation carries its own dialog type.
    /// </summary>
    public override DialogType ModalDialogType
    {
        get
        {
            var cfg = PeekCfg();
            if (cfg == null)
            {
                return base.ModalDialogType;
            }
            return cfg.dialogType;
        }
    }

    /// <summary>
    /// Waits for WaitQueueShow, then polls IsShowing through IPopoutDialogController every frame;
    /// its end is what holders of the handle wait on.
    /// </summary>
    private System.Collections.IEnumerator WaitForFinish()
    {
        yield return WaitQueueShow();

        var ctrl = this as IPopoutDialogController;
        while(ctrl.IsShowing)
        {
            yield return null;
        }
    }

    /// <summary>
    /// With an empty queue it returns null instead of running the base show.
    /// </summary>
    protected override System.Collections.IEnumerator DoShow()
    {
        var cfg = PeekCfg();
        if (cfg == null)
        {
            return null;
        }
        cfg.startedShowing = true;
        return base.DoShow();
    }

    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();

        // Captured before StopTimers so that hiding restores only timers this dialog paused.
        checkGamePaused = TriPeaks.Inst.IsGamePaused;
        TriPeaks.Inst.StopTimers();

		var cfg = PeekCfg();

		if(cfg == null)
		{
			TPL.Error("Show generic config is null for generic dialog!");
			Hide ();
			return;
		}

		if(cfg.genericType == GenericType.Alert)
		{
			btnOKObj.SetActive(true);
            btnYesObj.SetActive(false);
            btnNoObj.SetActive(false);
            btnNoExitObj.SetActive(false);
            btnTextUI.DrawLocalizedText(Text.Inst.TranslateIfContains(cfg.btnText));
		}
		else
		{
            // Without the exit button, yes and no both show with yes at its default spot; with it,
            // the no button is swapped for the exit button and yes moves to its centered position.
            if (!cfg.showExitButton)
            {
                btnOKObj.SetActive(false);
                btnNoObj.SetActive(true);
                btnYesObj.SetActive(true);
                btnYesObj.GetComponent<RectTransform>().anchoredPosition = btnYesPosDefault;
                btnNoExitObj.SetActive(false);
                btnNoTextUI.DrawLocalizedText(Text.Inst.TranslateIfContains(cfg.btnNoText));
            }
            else
            {
                btnOKObj.SetActive(false);
                btnNoObj.SetActive(false);
                btnYesObj.SetActive(true);
                btnYesObj.GetComponent<RectTransform>().anchoredPosition = btnYesPosWhenCentered;
                btnNoExitObj.SetActive(true);
            }
			confirmState = ConfirmState.NO;
            btnYesTextUI.DrawLocalizedText(Text.Inst.TranslateIfContains(cfg.btnYesText));
		}

        RectTransform contentRt = messageTextUI.gameObject.GetComponent<RectTransform>();
        if (cfg.img != null)
        {
            RectTransform imgRT = imgUI.GetComponent<RectTransform>();
            // Image size is the sprite's rect times the scale factor, so a 200x100 sprite at 0.5
            // becomes 100x50, placed at imgOriginPos shifted by imgPosYDelta.
            imgRT.sizeDelta = cfg.img.rect.size * cfg.imgScaleFactor;
            imgRT.anchoredPosition = imgOriginPos + new Vector2(0, cfg.imgPosYDelta);
            imgUI.sprite = cfg.img;
            imgUI.material = cfg.mat;
            imgUI.gameObject.SetActive(true);
            // These fields are not sizes as such: x sets the message's local x and y becomes its
            // width, so (120, 400) gives x 120 and width 400 with height unchanged.
            contentRt.localPosition = new Vector3(contentSizeWhenImgActive.x, contentRt.localPosition.y, contentRt.localPosition.z);
            contentRt.sizeDelta = new Vector2(contentSizeWhenImgActive.y, contentRt.sizeDelta.y);
        }
        else
        {
            imgUI.sprite = null;
            imgUI.material = null;
            imgUI.gameObject.SetActive(false);
            contentRt.localPosition = new Vector3(contentSizeWhenImgInactive.x, contentRt.localPosition.y, contentRt.localPosition.z);
            contentRt.sizeDelta = new Vector2(contentSizeWhenImgInactive.y, contentRt.sizeDelta.y);
        }

        titleWoodBlock.SetActive(!string.IsNullOrEmpty(cfg.title));
        if (cfg.callbackTimer != null)
        {
            timerObj.SetActive(true);
            // Timer text is filled at once and later refreshed by OnHeartBeat.
            timerTextUI.text = cfg.callbackTimer();
        }
        else
        {
            timerObj.SetActive(false);
        }

        titleTextUI.DrawLocalizedText(Text.Inst.TranslateIfContains(cfg.title));
        messageTextUI.DrawLocalizedText(Text.Inst.TranslateIfContains(cfg.message));
    }

    /// <summary>
    /// Interrupting the show undoes the timer stop unless the game was already paused.
    /// </summary>
    protected override void OnInterruptShow()
    {
        base.OnInterruptShow();
        if (!checkGamePaused)
        {
            TriPeaks.Inst.StartTimers();
        }
    }

    protected override void OnDidStartHide()
    {
        base.OnDidStartHide();
        if (!checkGamePaused)
        {
            TriPeaks.Inst.StartTimers();
        }

        // Callbacks fire at the start of the hide while the config is still at the head; it is
        // removed only in OnDidFinishHide.
        var cfg = PeekCfg();
        if(cfg == null)
        {
            TPL.Error("Show generic config is null for generic dialog!");
            return;
        }

        if(cfg.genericType == GenericType.Alert)
        {
            if(cfg.callback != null)
                cfg.callback();
        }
        else
        {
            if(cfg.callbackBool != null)
                cfg.callbackBool(confirmState == ConfirmState.YES);
        }
    }

    protected override void OnDidFinishHide()
    {
        base.OnDidFinishHide();

		if(genericCfgs.Count > 0)
			genericCfgs.RemoveAt(0);
    }

    /// <summary>
    /// An interrupted hide goes back to showing, so the timers are stopped again.
    /// </summary>
    protected override void OnInterruptHide()
    {
        base.OnInterruptHide();

        TriPeaks.Inst.StopTimers();
    }

	public CoroutineHandle OnClickConfirmButton(bool isYES)
	{	
		// The state must be set before WaitHide so that OnDidStartHide passes the right answer to
		// callbackBool.
		confirmState = isYES?ConfirmState.YES:ConfirmState.NO;
		return WaitHide();
	}

	public CoroutineHandle OnClickOKButton()
	{	
		return WaitHide();
	}

	/// <summary>
	/// Refreshes the timer label from the head config, and does nothing when the queue is empty or
	/// the head has no timer callback.
	/// </summary>
	public void OnHeartBeat()
	{
		var cfg = PeekCfg();
		if(cfg == null)
			return;

		if(cfg.callbackTimer != null)
		{
			timerTextUI.text = cfg.callbackTimer();
		}
	}

	/// <summary>
	/// Keeps the first instance; later copies log an error and destroy themselves.
	/// </summary>
	private void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
		}
		else
		{
			Debug.LogError("Multiple instance of generic dialog...");
            Destroy(gameObject);
		}
	}

    public Sprite testSprite;
    private void OnDestroy()
    {
        // Clears Inst only when it is this object, so a duplicate destroyed in Awake leaves the
        // real instance registered.
        if (Inst == this)
            Inst = null;
    }
}
