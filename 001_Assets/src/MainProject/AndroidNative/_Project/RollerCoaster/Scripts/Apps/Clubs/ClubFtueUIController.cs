/*
 * A singleton overlay that shows a first-time message with an animated character. Show(cfg) stores
 * the config, and the base show then starts the lifecycle overrides. Starting to show plays the
 * "show" clip and subscribes TikiAnimEnd, which moves on to a random idle clip. Hiding plays the
 * exit clip, and the handler is removed when a show is interrupted or a hide finishes. The overlay
 * hides itself after cfg.showTime heartbeats or on any key press.
 */
using Ixviro.V1_1;
using UnityEngine;
using UnityEngine.UI;


public class ClubFtueUIController : UIBaseController
{
	public class FtueConfig
	{
		public string message;
		public float showTime = 5;
	}

	public static ClubFtueUIController Inst;
	public UnityEngine.UI.Text messageTextUI;
	public AnimationPlayer tikiAnimPlayer;

	public FtueConfig cfg;
	private float timer = 0;

	/// <summary>
	/// The first instance becomes Inst and aims its canvas at the main camera. A duplicate destroys
	/// only this component, not its GameObject.
	/// </summary>
	private void Awake()
	{
		if (Inst == null)
		{
			Inst = this;

			Canvas c = GetComponent<Canvas>();
			c.worldCamera = Camera.main;
		}
		else
		{
			Destroy(this);
			TPL.Error("Duplicated Inst of club ftue controller!");
		}
	}

	private void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	/// <summary>
	/// Each heartbeat adds 1 and the comparison is strict, so with showTime 5 the hide happens on
	/// the sixth call. The timer is reset only here.
	/// </summary>
	public void OnHeartBeat()
	{
		if (cfg == null) return;

		timer += 1;
		if (timer > cfg.showTime)
		{
			timer = 0;
			Hide();
		}
	}

	public void Show(FtueConfig cfg_)
	{
		cfg = cfg_;
		Show();
	}

	protected override void OnDidStartShow()
	{
		base.OnDidStartShow();
		messageTextUI.text = cfg == null ? null : cfg.message;
		tikiAnimPlayer.gameObject.SetActive(true);
		Jukebox.Inst.PlaySFX("SFX_perfectGame");
		tikiAnimPlayer.BlendTo("clubFtue_show");
		tikiAnimPlayer.onAnimEnd += TikiAnimEnd;
	}

	protected override void OnDidFinishShow()
	{
		base.OnDidFinishShow();
		messageTextUI.text = cfg == null ? null : cfg.message;
	}

	protected override void OnDidStartHide()
	{
		base.OnDidStartHide();
		tikiAnimPlayer.SetTo("clubFtue_exit");
	}

	protected override void OnInterruptShow()
	{
		base.OnInterruptShow();
		tikiAnimPlayer.SetTo("clubFtue_exit");
		tikiAnimPlayer.onAnimEnd -= TikiAnimEnd;
	}

	protected override void OnDidFinishHide()
	{
		base.OnDidFinishHide();
		tikiAnimPlayer.onAnimEnd -= TikiAnimEnd;
		tikiAnimPlayer.gameObject.SetActive(false);
	}

	protected override void OnInterruptHide()
	{
		base.OnInterruptHide();
		tikiAnimPlayer.BlendTo("clubFtue_show");
	}

	public bool IsShowing
	{
		get { return panel.activeInHierarchy; }
	}

	private void TikiAnimEnd(IAnimationState anim)
	{
		if (anim.GetName() == "clubFtue_show")
		{
			// Random.Range with int bounds excludes the upper bound, so the clip is
			// clubFtue_idle1, 2 or 3.
			tikiAnimPlayer.BlendTo("clubFtue_idle" + Random.Range(1, 4));
		}
	}

	void Update()
	{
		// Input.anyKeyDown is true on the first frame of any key or mouse button press.
		if (Input.anyKeyDown && panel.activeSelf)
		{
			Hide();
		}
	}
}
