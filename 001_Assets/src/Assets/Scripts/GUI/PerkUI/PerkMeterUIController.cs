/*
 * Draws one perk progress meter with a chest or checkmark at its end. Setup stores progress, tint
 * and cfg, and applies them right away through RealSetup if Start has already cached the bar's
 * RectTransform. Otherwise Start applies them later, with a curCharge of -1 meaning there is
 * nothing to apply. RealSetup either fills the bar after one frame or, when animation is
 * requested, runs DoRealSetup to grow the fill from zero with glow effects. SetProgress turns a 0
 * to 1 value into the bar's size and plays the chest or checkmark animation, and Setup also keeps
 * an index suffix on the arrow's context string.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PerkMeterUIController : MonoBehaviour
{
	private int index;
	/// <summary>
	/// -1 marks "no pending setup" for Start and Reset.
	/// </summary>
	private float curCharge = -1.0f;

	public RectTransform progressBarParentRectTran;

	public GameObject progressBarGo;

	public GameObject glowTipGo;
	public GameObject glowBarFaintGo;
	public GameObject glowBarBrightGo;

	public Animator chestAnimator;

	public Image meterImgUI;
	public Color disabledMeterColor;
	public Color activeMeterColor;
	public Image treasureChestImg;
	public Image checkmarkImg;
	public Material grayCheckmarkMat;
	public Material whiteCheckmarkMat;

	public FtueArrowUIController arrowCtrl;

	CoroutineHandle animCo;

	bool needAnimation;

	[HideInInspector]
	public PerkCfgData perkCfg;

	private float curAnimationCharge = -1.0f;

	/// <summary>
	/// Right and left offsets for the fill bar. Both are set to 0 when the bar is first
	/// initialised, replacing any inspector values.
	/// </summary>
	public float fullRight;
	public float left;

	private RectTransform progressBarTran;

    void Start()
    {
        if (progressBarTran == null)
        {
            InitializeFullChargeSize();
        }

        if (curCharge != -1.0f)
        {
            RealSetup();
        }
    }

	public float GetCurCharge()
	{
		return curCharge;
	}

	public void Setup(float progress, bool volcanoErupted, PerkCfgData perkCfg_, bool animate = false, int index_ = 0)
	{
		meterImgUI.color = volcanoErupted ? disabledMeterColor : activeMeterColor;
		checkmarkImg.material = volcanoErupted ? grayCheckmarkMat : whiteCheckmarkMat;
		curCharge = progress;
		needAnimation = animate;
		perkCfg = perkCfg_;

		if (progressBarTran != null)
		{
			RealSetup();
		}
		if (arrowCtrl != null)
		{
			// A nonzero index keeps the arrow context as base plus "__" plus index. For example,
			// context "perk" with index 3 becomes "perk__3". A later index 12 trims the last
			// segment "3" and gives "perk__12".
			if (index_ != 0)
			{
				if (index != index_)
				{
					var contextList = arrowCtrl.context.Split(new string[] { "__" }, System.StringSplitOptions.RemoveEmptyEntries);
					if (contextList.Length > 1)
					{
						var indexLength = contextList[contextList.Length - 1].Length;
						arrowCtrl.context = arrowCtrl.context.Substring(0, arrowCtrl.context.Length - indexLength) + index_.ToString();
					}
					else
					{
						arrowCtrl.context += "__" + index_.ToString();
					}
				}
			}
			else
			{
				// Index 0 strips a trailing "__" segment, turning "perk__3" back into "perk".
				var contextList = arrowCtrl.context.Split(new string[] { "__" }, System.StringSplitOptions.RemoveEmptyEntries);
				if (contextList.Length > 1)
				{
					var indexLength = contextList[contextList.Length - 1].Length;
					arrowCtrl.context = arrowCtrl.context.Substring(0, arrowCtrl.context.Length - indexLength - 2);
				}
			}
			index = index_;
		}
	}

	/// <summary>
	/// Marks the meter as unset. Once the bar is initialised, it also sets the progress to 0, which
	/// plays the chest state.
	/// </summary>
	public void Reset()
	{
		curCharge = -1.0f;
		needAnimation = false;

		if (progressBarTran == null)
		{
			return;
		}

		SetProgress(0);
	}

	public void EnableMeterFX(bool enable = true)
	{
		if (glowTipGo != null)
		{
			glowTipGo.SetActive(enable);
		}

		if (glowBarFaintGo != null)
		{
			glowBarFaintGo.SetActive(enable);
		}
	}

    private void InitializeFullChargeSize()
    {
        progressBarTran = progressBarGo.GetComponent<RectTransform>();

        fullRight = 0;
        left = 0;

        // The bar stays hidden until RealSetup or DoRealSetup activates it.
        progressBarTran.gameObject.SetActive(false);
	}


	void RealSetup()
	{
		// Stops a running fill animation before starting over, so two animated fills don't drive
		// the bar at once.
		if (animCo != null && !animCo.IsDone)
		{
			UpdateMgr.Inst.StopSequence(animCo, true);
		}

        if (needAnimation)
		{
            animCo = UpdateMgr.Inst.StartSequence(DoRealSetup(), SequenceType.Normal, true);
		}
        else
		{
			// setup immediately
            progressBarTran.gameObject.SetActive(true);

			// chests
			GiftBoxCfg giftBox = GiftBoxDBCfg.Inst.GetGiftBoxById(perkCfg.giftboxId);
			if (giftBox != null)
			{
				treasureChestImg.sprite = GiftBoxRewardData.Inst.GetGiftboxImage(giftBox.giftboxType);
			}

            // Progress is applied one frame later. needAnimation is false here, so the chest goes
            // straight to its idle or checked state.
            UpdateMgr.Inst.StartSequence(
                DoWaitOneFrameAndSetProgress(curCharge, needAnimation), SequenceType.Normal, true);
		}
	}

	IEnumerator DoRealSetup()
	{
		yield return null;

		// setup immediately
        progressBarTran.gameObject.SetActive(true);

		// chests
		GiftBoxCfg giftBox = GiftBoxDBCfg.Inst.GetGiftBoxById(perkCfg.giftboxId);
		if (giftBox != null)
		{
			treasureChestImg.sprite = GiftBoxRewardData.Inst.GetGiftboxImage(giftBox.giftboxType);
		}

		// With no animation or a zero target, the final value is set at once instead of running
		// the fill loop.
		if (!needAnimation || curCharge == 0)
		{
			SetProgress(curCharge);
		}
		else
		{
			EnableMeterFX(true);

			curAnimationCharge = 0;
			float deltaTime = 0;
			while (curCharge > curAnimationCharge)
			{
				yield return null;
				// deltaTime is the elapsed time in seconds used as the Lerp factor, so the fill
				// reaches curCharge after one second. For example, a curCharge of 0.6 gives 0.3 at
				// 0.5 s. Lerp clamps, so the loop ends when the value equals curCharge.
				curAnimationCharge = Mathf.Lerp(0, curCharge, deltaTime);
				SetProgress(curAnimationCharge);
				deltaTime += Time.deltaTime;
			}

			EnableMeterFX(false);
		}

	}

	IEnumerator DoWaitOneFrameAndSetProgress(float progress, bool needChestAnimation = true)
	{
		yield return null;
		SetProgress(progress,needChestAnimation);
	}

	void SetProgress(float progress, bool needChestAnimation = true)
	{
		if (progressBarParentRectTran == null)
		{
			return;
		}

		// Progress 0 puts the right edge at the parent width and progress 1 puts it at fullRight.
		// For example, with a parent width of 400, fullRight 0 and progress 0.25, right is 300 and
		// width is -300 minus left.
		float right = Mathf.Lerp(progressBarParentRectTran.rect.width, fullRight, progress);

		// http://answers.unity3d.com/questions/444728/rect-transform-width-height.html
		// "you use -bar.offsetMax.x - newLeft to determine the width". 
		float width = -right - left;
		float localX = left;

        // Apply new position
        progressBarTran.sizeDelta = new Vector2(width, progressBarTran.sizeDelta.y);
        progressBarTran.anchoredPosition = new Vector2(localX, progressBarTran.anchoredPosition.y);

		if (chestAnimator != null)
		{
			if (needChestAnimation)
			{
				// At full progress the checkmark show or idle state plays, and below full the
				// chest state plays.
				chestAnimator.Play(progress >= 1 ? "checkShow" : "chest");
			}
			else
			{
				chestAnimator.Play(progress >= 1 ? "checkIdle" : "chest");
			}
		}
	}
}
