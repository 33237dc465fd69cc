/*
 * Runs a ball-drop prize machine. It opens and closes the machine with animations and music,
 * charges a medallion or coins per drop, and plays back a recorded ball path into one of six
 * slots. It then claims that slot's reward and animates the win. TryDropBall starts DoDropBall,
 * which subscribes OnResultIndexHit to the playback. On landing, that handler claims rewards
 * through GiveReward and starts DoZoomOutWithDelay, which calls ResetHUDForPlay and then
 * DoWinDisplay. The shared isDropping flag blocks new drops and prize-zoom clicks from the start
 * of a drop until ResetHUDForPlay clears it. The class is also a pausable clock for
 * SynchronizedMover.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Ixviro.V1_1;

public class TreasureShrineMachine : MonoBehaviour, ISynchronizedTimeSource
{
	/// <summary>
	/// FlagInventory key for a stored slot index. A value of 0 or more forces the next drop into
	/// that slot, and DoDropBall writes -1 back after using it.
	/// </summary>
	public const string cfgIdNextRiggedResult = "TSNextResult";

	private float ZOOM_IN_DURATION = 3.0f;
	private float WIN_PAUSE_DURATION = 1.5f;
	private float DROP_DELAY_DURATION = 0.5f;
	/// <summary>
	/// Slots 0 to 4 are regular rewards shown in the side panels, and slot 5 is the jackpot shown
	/// in jackpotAmountText and on the board.
	/// </summary>
	private int JACKPOT_REWARD_INDEX = 5;

	public GameObject ball;
	public Transform ballDropLoc;
	public Transform ballPocketLoc;
	public GameObject pegObj;
	public Transform physicsPegs; // Parent object for pegs that are used for physics calculations.
	public Transform pegGroup; // Parent object for cosmetic pegs that are not used for physics calculations.

	/// <summary>
	/// Filled by SetupPegs with one entry per instantiated peg that has a head renderer. The same
	/// list instance is handed to the playback component.
	/// </summary>
	private List<BumperHead> bumperHeads;
	public bool isDropping;

	// Animation stuff
	public Animator buttonAnimator;
	public Animator machineAnim;
	public Animator rootAnim;
	public TreasureShrineBoard tsBoard;
	public TreasureShrineDropButton tsDropButton;

	private WinomaticPlayback playback;

	// Reward images
	public UnityEngine.UI.Text[] leftRewardTexts;
	public UnityEngine.UI.Text[] rightRewardTexts;
	public Image[] leftRewardImages;
	public Image[] rightRewardImages;
	public Sprite[] rewardImages; 
	private Dictionary<string, Sprite> imageIdToSprite;

	public GameObject jackpotObj;
	public UnityEngine.UI.Text jackpotAmountText;
	
	public GameObject rewardsObj;
	public GameObject coinMeterObj;
	public Transform coinMeterXfm;
	public UnityEngine.UI.Text coinMeterText;

	public GameObject exitButton;
	
	public SpriteRenderer chestRewardSprite;

	public GameObject ballRayParticle;
	public GameObject ballSparkParticle;

	public Animator miniTikiAnim;

	private CoroutineHandle winDisplayCoro;
	private string medallionGuid;

	public BetterButton zoomInBtn;
    public BetterButton zoomOutBtn;

	/// <summary>
	/// Folds the running offset back into an absolute time. Example: a base of -95 paused at
	/// Time.time 103 becomes 8. The guard makes repeated pauses harmless.
	/// </summary>
	void PauseTimer()
	{
		if (!timerRunning)
			return;
		timerRunning = false;
		timerBase += Time.time;
	}

	/// <summary>
	/// Stores the accumulated time minus the current Time.time. Example: a base of 8 resumed at
	/// Time.time 110 becomes -102, so the getter reads 9 at Time.time 111.
	/// </summary>
	void ResumeTimer()
	{
		if (timerRunning)
			return;
		timerRunning = true;
		timerBase -= Time.time;
	}

	/// <summary>
	/// Clock read by synchronized movers. It advances only between ResumeTimer and PauseTimer. The
	/// setter subtracts Time.time while running so that the getter returns the assigned value at
	/// that instant.
	/// </summary>
	public float time
	{
		get
		{
			float t = timerBase;
			if (timerRunning)
				t += Time.time;
			return t;
		}
		set
		{
			if (timerRunning)
				value -= Time.time;
			timerBase = value;
		}
	}

	float timerBase;
	bool timerRunning;

	/// <summary>
	/// Claims the default time source only when no other source holds it. OnDisable releases it
	/// only if this instance is the holder.
	/// </summary>
	void OnEnable()
	{
		if (SynchronizedMover.defaultTimeSource == null)
			SynchronizedMover.defaultTimeSource = this;
	}

	void OnDisable()
	{
		if (SynchronizedMover.defaultTimeSource == this)
			SynchronizedMover.defaultTimeSource = null;
	}

	void Awake()
	{
		playback = GetComponent<WinomaticPlayback>();

		if (SynchronizedMover.defaultTimeSource == null)
			SynchronizedMover.defaultTimeSource = this;

		SetupPegs();

		imageIdToSprite = new Dictionary<string, Sprite>();

		// add all sprites in table to lookup
		foreach (Sprite s in rewardImages)
		{
			if (s == null)
				continue;

			// Dictionary.Add throws on a duplicate key, so every sprite in rewardImages needs a
			// distinct name. These names are the icon ids looked up in SetUpRewardDisplay and
			// GetRewardImage.
			imageIdToSprite.Add(s.name, s);
		}
	} // Awake

	/// <summary>
	/// Each grandchild of physicsPegs marks a peg position. A cosmetic peg is instantiated there,
	/// moved under pegGroup at unit scale and recorded with its root transform and head renderer.
	/// The list is given to playback before it is filled, so playback sees these pegs through the
	/// shared reference.
	/// </summary>
	void SetupPegs()
	{
		bumperHeads = new List<BumperHead>(64);

		if (playback)
			playback.bumperHeads = bumperHeads;

		foreach (Transform tform in physicsPegs)
		{
			foreach (Transform pegPos in tform)
			{
				GameObject go = Object.Instantiate(pegObj) as GameObject;
				Transform goXform = go.transform;
				goXform.position = pegPos.position;
				
				// Setup go/xform
				go.SetActive(true);
				goXform.SetParent(pegGroup);
				goXform.localScale = Vector3.one;

				// root->base->bumperHead 
				// head is where we add bump motion when hit
				Transform baseXform = goXform.Find("bumperHead");
				if (baseXform)
				{
					MeshRenderer r = baseXform.GetComponent<MeshRenderer>();
					if (r)
					{
						bumperHeads.Add(new BumperHead { r = r, xfm = goXform });
					}
				}
			}
		}
	} // SetupPegs


	/// <summary>
	/// Reads the reward config and sets the slot chances. It fills the five regular reward displays
	/// and the jackpot text, parks the ball at the drop point, shows the coin meter and enables
	/// zoom-in while hiding the exit button.
	/// </summary>
	public void InitMachine()
	{
		TreasureShrineCfg config = TreasureShrineCfgDB.Inst.GetCfgById(TreasureShrineCfgDB.Inst.REWARD_CFG_ID);
		playback.SetChances(config.GetChances());
		playback.ball.extraRotation = new Vector3(0.0f, 0.0f, 0.0f);

		// Stops before the jackpot index because the jackpot is displayed through
		// jackpotAmountText and tsBoard instead.
		for (int i = 0; i < JACKPOT_REWARD_INDEX; i++)
		{

			SetUpRewardDisplay(i, config);

		}

		RewardItem jackpotReward = config.GetRewardItem(JACKPOT_REWARD_INDEX);
		string jackpotText = jackpotReward.DisplayText(true);
		InlinePicText.DrawLocalizedText(jackpotAmountText, jackpotText);

		tsBoard.InitBoard(jackpotText);

		tsDropButton.RefreshDisplay();

		coinMeterText.text = RalteroHud.Inst.tokenBalanceText.text;

		PlaceBallForDrop();

		coinMeterObj.SetActive(true);
		exitButton.SetActive(false);
		zoomInBtn.EnableButton();
	}

	/// <summary>
	/// The left arrays need five entries and the right arrays four, since the right side omits
	/// index 4. The sprite lookup throws KeyNotFoundException if the config's icon id matches no
	/// sprite name.
	/// </summary>
	private void SetUpRewardDisplay(int rewardIndex, TreasureShrineCfg config)
	{
		leftRewardTexts[rewardIndex].text = config.GetPrizeTextForIndex(rewardIndex);
		leftRewardImages[rewardIndex].sprite = imageIdToSprite[config.GetIconIdForIndex(rewardIndex)];

		// the right reward UI does not include the jackpot, so we stop at last reward
		if (rewardIndex < JACKPOT_REWARD_INDEX - 1)
		{

			rightRewardTexts[rewardIndex].text = config.GetPrizeTextForIndex(rewardIndex);
			rightRewardImages[rewardIndex].sprite = imageIdToSprite[config.GetIconIdForIndex(rewardIndex)];
			
		}
	}
	
	public void SetCoinMeterText(string text)
	{
		coinMeterText.text = text;
	}
	
	/// <summary>
	/// Picks the chest sprite from the reward type. Boosters resolve through their subtype, and any
	/// other type returns null, which leaves the chest sprite empty.
	/// </summary>
	private Sprite GetRewardImage(RewardItem rItem)
	{
		RewardType reward_type = rItem.rewardType;
		switch (reward_type)
		{
			case RewardType.COIN:
				return imageIdToSprite["icon_coin"];
			case RewardType.WILD:
				return imageIdToSprite["icon_wild"];
			case RewardType.ENTRY_TICKET:
				return imageIdToSprite["icon_freePlay"];
			case RewardType.MEDALLION:
				return imageIdToSprite["icon_tikiToken"];
			case RewardType.BOOSTER:
				return GetBoosterImage(rItem.rewardSubtype);
			default:
				return null;
		}
	}
	
	private Sprite GetBoosterImage(string bType)
	{
		// The subtype string is lowercased before being turned into a power-up type. Unmatched
		// types fall through to return null.
		PowerUp.PowerUpType product_type = PowerUp.GetTypeFromProductId(bType.ToLower());
		
		switch (product_type)
		{
			case PowerUp.PowerUpType.TouristMap:
				return imageIdToSprite["t_UI_unTrapped"];
			case PowerUp.PowerUpType.DynamiteDiffuser:
				return imageIdToSprite["t_UI_deactivator"];
			case PowerUp.PowerUpType.ASongOfIceAndFire:
				return imageIdToSprite["t_UI_defroster"];
			case PowerUp.PowerUpType.Hook:
				return imageIdToSprite["t_UI_hook"];
			case PowerUp.PowerUpType.WaveBreaker:
				return imageIdToSprite["t_UI_waveBreaker"];
			default:
				break;
		}
		
		
		return null;
	}

	public IEnumerator OpenMachine()
	{
		Jukebox.Inst.PauseMusic(true);
		
		machineAnim.Play("activate_tier1");
		Jukebox.Inst.PlaySFX("sfx_tShrine_open");
		Jukebox.Inst.PlaySFX("sfx_tShrine_meter_intro_short");
		Jukebox.Inst.PlayMusic("Music_TreasureShrineDrums", 3.0f);
		
		tsBoard.DisplayBoard();
		rewardsObj.SetActive(true);

		// The clock starts here, so movers driven by this time source stay frozen until the
		// machine is opened.
		ResumeTimer();

		// The button set shows only after the sequence runner resumes from this yielded 2.0f.
		yield return (object) 2.0f;
		
		buttonAnimator.Play("btnsSet_show");
	}

	public IEnumerator CloseMachine()
	{
		// Stops any running win display before the close animations so it cannot keep driving the
		// board. The loop then waits until the base layer reaches the Exit state, or ends at once
		// if rootAnim is missing.
		UpdateMgr.Inst.StopSequence(winDisplayCoro);

		Jukebox.Inst.PauseMusic(true);
		machineAnim.Play("deactivate1");
		buttonAnimator.Play("btnsSet_hide");
		Jukebox.Inst.PlaySFX("sfx_tShrine_close");
		Jukebox.Inst.PlayMusic("Music_tikiMenu", 1.0f);
		
		
		tsBoard.HideBoard();

		coinMeterObj.SetActive(false);
		exitButton.SetActive(false);

		PauseTimer();
		
		while (rootAnim && !rootAnim.GetCurrentAnimatorStateInfo(0).IsName("Exit"))
		{
			yield return null;
		}
	}
	
	public void OnReadyToPlay()
	{
		jackpotObj.SetActive(true);
		exitButton.SetActive(true);

		TripeaksAnalyticsV2.SendUIEvent("treasure_shrine", "show", string.Empty, string.Empty, string.Empty, StoreInventory.Inst.tsMedallionCount.Data);
	}

	/// <summary>
	/// A medallion in inventory is enough. Otherwise the player must be able to wager the
	/// configured coin cost.
	/// </summary>
	public bool CanAffordDrop()
	{
		return (StoreInventory.Inst.tsMedallionCount.Data > 0) || TriPeaks.Inst.UserCanWager(TreasureShrineCfgDB.Inst.GetCoinCost(), "shrine");
	}

	void HideBall()
	{
		ball.gameObject.SetActive(false);
	}

	/// <summary>
	/// Parenting without keeping world position and zeroing the local position puts the ball
	/// exactly on ballDropLoc. It is then reparented to the machine with its world position kept.
	/// </summary>
	void PlaceBallForDrop()
	{
		ball.gameObject.SetActive(true);
		
		ball.transform.SetParent(ballDropLoc, false);
		ball.transform.localPosition = Vector3.zero;
		ball.transform.SetParent(gameObject.transform, true);
	} // PlaceBallForDrop


	/// <summary>
	/// A forceSlot of -1 means no forced slot. When a drop is refused, OnDropFinish returns the
	/// drop button to its idle state.
	/// </summary>
	public void TryDropBall(int forceSlot = -1)
	{
		if (!isDropping && !IsPrizeBoardZoomed() && CanAffordDrop())
		{
			UpdateMgr.Inst.StartSequence(gameObject, DoDropBall(forceSlot));
		}
		else
		{
			tsDropButton.OnDropFinish();
		}
	}

	IEnumerator DoDropBall(int forceSlot)
	{
		UpdateMgr.Inst.StopSequence(winDisplayCoro);

		rootAnim.Play("Idle");
		
		// Set before the delay yield so that further TryDropBall and zoom clicks are refused while
		// this drop is pending.
		isDropping = true;

		zoomInBtn.DisableButton();

		Jukebox.Inst.PlaySFX("sfx_tShrine_levelUp_xp");

		ballRayParticle.SetActive(true);
		ballSparkParticle.SetActive(false);

		exitButton.SetActive(false);

		yield return DROP_DELAY_DURATION;

		ball.GetComponent<Rigidbody2D>().isKinematic = false;

		bool rigged = false;

		// An explicit forceSlot wins. The stored flag is read only when the caller passes a
		// negative slot, and rigged is true only when that flag supplied one.
		if(forceSlot < 0)
		{
			forceSlot = FlagInventory.Inst.GetInt (cfgIdNextRiggedResult, -1);
			rigged = (forceSlot >= 0);
		}

		// get a track of data that has the location for the results
		// track has a time, x and y
		PhysicsRecordingData.Track trackData = forceSlot >= 0? playback.PlayPredetermined(forceSlot): playback.Play();

		// A null track means playback failed. The else branch restores the meter and exit button
		// without charging anything.
		if (trackData != null)
		{
			// Removed again in OnResultIndexHit, so each successful drop adds exactly one
			// subscription.
			playback.onResultIndexHit += OnResultIndexHit;

			tsBoard.ClearBoard();

			// start animating zoom-in
			UpdateMgr.Inst.StartSequence(gameObject, DoZoomIn());

			tsDropButton.OnDropStart();

			// generate a new GUID for the medallion
			medallionGuid = System.Guid.NewGuid().ToString();

			// determine the cost type
			string costType = (StoreInventory.Inst.tsMedallionCount.Data <= 0) ? "coins" : "inventory";

			// do stats
			TripeaksAnalyticsV2.SendUIEvent("treasure_shrine", "drop_medallion", costType, medallionGuid, string.Empty, 0, 0, TreasureShrineCfgDB.Inst.REWARD_CFG_ID);

			if (StoreInventory.Inst.tsMedallionCount.Data > 0)
			{
				StoreInventory.Inst.ApplyMedallionDelta(-1, "shrine_drop", true, string.Empty, medallionGuid);
			}
			else
			{
				PlayerData.GetPlayerData().ChangeCoins(-TreasureShrineCfgDB.Inst.GetCoinCost(), new PlayerData.TokenAdjustInfo("medallion"
					, string.Empty, medallionGuid, string.Empty, 0), true, true);

				//	Get the prev coins as you already updated the data.Data
				long prevCoins = PlayerData.GetCoins() + TreasureShrineCfgDB.Inst.GetCoinCost();

				UpdateMgr.Inst.StartSequence(gameObject, tsBoard.tokenFly.DoAnimateTotalCoinsAndSFX(prevCoins, coinMeterText, true));
			}

			tsDropButton.RefreshDisplay();
		}
		else
		{
			Debug.LogError("*** ERROR WITH DROP ***");
			
			isDropping = false;

			coinMeterObj.SetActive(true);
			exitButton.SetActive(true);    
		}

		// Cleared even when playback failed, so a stored forced slot is consumed by one attempt.
		if(rigged)
		{
			FlagInventory.Inst.SetInt (cfgIdNextRiggedResult, -1);
		}
	} // DoDropBall

	IEnumerator DoZoomIn()
	{
		yield return WIN_PAUSE_DURATION;

		// hide meter (it only appears in the bonus screen)
		coinMeterObj.SetActive(false);

		rootAnim.Play("zoom_in");

		// Random.Range with int bounds excludes the upper bound, so this yields 0 or 1 and picks
		// each dance with equal odds.
		int tikiAnimIndex = UnityEngine.Random.Range(0, 2);
		miniTikiAnim.Play(tikiAnimIndex == 0 ? "dance1" : "dance2");
	}

	/// <summary>
	/// Freezes the ball and pauses the clock at the reported landing time so the movers hold at
	/// that moment. For the jackpot, it also posts the winner and claims the index 4 reward before
	/// claiming slot 5's own reward.
	/// </summary>
	public void OnResultIndexHit(int resultIndex, float time)
	{
		ballRayParticle.SetActive(false);
		ballSparkParticle.SetActive(true);

		playback.onResultIndexHit -= OnResultIndexHit;

		ball.GetComponent<Rigidbody2D>().isKinematic = true;

		PauseTimer();
		
		this.time = time;
		
		TreasureShrineCfg tsConfig = TreasureShrineCfgDB.Inst.GetCfgById(TreasureShrineCfgDB.Inst.REWARD_CFG_ID);
		
		
		// Handle jackpot specially - not an award given to wallet
		if (resultIndex == JACKPOT_REWARD_INDEX)
		{
			Jukebox.Inst.PlaySFX("sfx_tShrine_win_big");
			UpdateMgr.Inst.StartSequence(gameObject, PlaySFXWithDelay("sfx_tShrine_win_jackpot"));
			PostWinner(tsConfig);
			GiveReward(JACKPOT_REWARD_INDEX - 1, tsConfig);
		}
		else
		{
			Jukebox.Inst.PlaySFX("sfx_tShrine_win_big");
		}

		RewardItem reward = GiveReward(resultIndex, tsConfig);

		if (reward != null)
		{
			UpdateMgr.Inst.StartSequence(gameObject, DoZoomOutWithDelay(resultIndex, reward));
		}
	}

	/// <summary>
	/// Keeps only the first claimed item. Analytics are sent whenever a reward id exists. If the id
	/// or the claim is missing, it alerts the player, credits one medallion and resets the HUD,
	/// then returns null so that no zoom-out starts.
	/// </summary>
	private RewardItem GiveReward(int resultIndex, TreasureShrineCfg tsConfig)
	{

		string rewardId = tsConfig.GetRewardIdForIndex(resultIndex);

		RewardItem claimedReward = null;

		if (rewardId != null)
		{
            List<RewardItem> rewards = RewardClaimCenter.ClaimReward(rewardId, "shrine_win", medallionGuid);

			if (rewards != null && rewards.Count > 0)
			{
				claimedReward = rewards[0];
			}

			TripeaksAnalyticsV2.SendUIEvent("treasure_shrine", "result", rewardId, medallionGuid, string.Empty, resultIndex, 0, TreasureShrineCfgDB.Inst.REWARD_CFG_ID);
		}

		if (rewardId == null || claimedReward == null)
		{
            GenericDialog.Inst.Alert("whoops", "ts_error_free_medal", "OK");
			
			// refund medallion
			StoreInventory.Inst.ApplyMedallionDelta(1, "shrine_refund", true, string.Empty, medallionGuid);

			rootAnim.Play("Idle");
			ResetHUDForPlay();

			return null;
		}

		return claimedReward;
	}

	/// <summary>
	/// Waits for the winning_chest&amp;board state before setting the chest sprite. After the hold
	/// it reopens play and stores the win display handle so that DoDropBall and CloseMachine can
	/// stop it.
	/// </summary>
	private IEnumerator DoZoomOutWithDelay(int resultIndex, RewardItem claimedReward)
	{
		yield return WIN_PAUSE_DURATION;

		if (resultIndex == JACKPOT_REWARD_INDEX)
		{
			rootAnim.Play("zoom_out_jackpot");
		}
		else
		{
			rootAnim.Play("zoom_out");
		}
		
		Jukebox.Inst.PlaySFX("sfx_tShrine_levelUp");

		while (rootAnim && !rootAnim.GetCurrentAnimatorStateInfo(0).IsName("winning_chest&board"))
		{
			yield return null;
		}
		
		TreasureShrineCfg tsConfig = TreasureShrineCfgDB.Inst.GetCfgById(TreasureShrineCfgDB.Inst.REWARD_CFG_ID);

		chestRewardSprite.sprite = GetRewardImage(claimedReward);
		
		yield return 1.0f;
		
		ResetHUDForPlay();

		winDisplayCoro = UpdateMgr.Inst.StartSequence(gameObject, DoWinDisplay(claimedReward));
	}

	/// <summary>
	/// On the success path this is where isDropping clears. It also resumes the clock paused on
	/// landing and puts the ball back at the drop point.
	/// </summary>
	private void ResetHUDForPlay()
	{
		coinMeterObj.SetActive(true);
		tsDropButton.RefreshDisplay();
		tsDropButton.OnDropFinish();
		
		isDropping = false;
		
		exitButton.SetActive(true);

		PlaceBallForDrop();

		ResumeTimer();
	}
	
	/// <summary>
	/// Runs the board's win info sequence to completion, then plays the ending animation and waits
	/// for Idle. Only then does it cycle the board text and re-enable zoom-in, which was disabled
	/// at drop start.
	/// </summary>
	IEnumerator DoWinDisplay(RewardItem claimedReward)
	{
		yield return UpdateMgr.Inst.StartSequence(tsBoard.gameObject, tsBoard.DoShowWinInfo(claimedReward, coinMeterXfm, coinMeterText));
		
		rootAnim.Play("winning_chest&board_ending");
		while (rootAnim && !rootAnim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
		{
			yield return null;
		}

		tsBoard.CycleText();

		zoomInBtn.EnableButton();
	}
	
	// NOTE: not used, but is good for debugging :)
	private void DEBUG_ForceSlot(int slotIndex)
	{
		// All weight goes on one slot, so playback always chooses it. Indexes outside 0 to 5 are
		// ignored.
		float[] chances = new float[6];

		if (slotIndex < 0 || slotIndex > 5) // 6 rewards total, index 5 is jackpot
			return;
			
		chances[slotIndex] = 1.0f;
		playback.SetChances(chances);
	}
	
	// NOTE: Post Winner to server - not generic enough to reuse, applies specifically to TikiShrine promotion
	private void PostWinner(TreasureShrineCfg config)
	{
		// Sends the user id and the config's reward_5 value. The callback refreshes the board text
		// whether or not the post succeeds, and only logs a warning on error.
		TreasureShrineNetwork.Inst.PostWinner(
			PlayerData.GetPlayerData().userId, 
			config.reward_5,
			delegate(GAEMetaDataModel data, GAENetworkError error)
			{
				tsBoard.RefreshText();

				if(error != null)
				{
					TPL.Warn("Failed to post winner information.");
				}

				return;
			});
	}
	
	/// <summary>
	/// With a null id this only waits.
	/// </summary>
	private IEnumerator PlaySFXWithDelay(string sfxId, float delay = 1.0f)
	{
		yield return WaitTimer.Wait(delay);
		
		if (sfxId != null)
		{
			Jukebox.Inst.PlaySFX(sfxId);
		}
	}

	/// <summary>
	/// Returns null while a drop is in progress so the caller can tell that nothing started.
	/// </summary>
	public CoroutineHandle OnZoomInClicked()
	{
		if(!isDropping)
		{
			return UpdateMgr.Inst.StartSequence(gameObject, DoOnZoomInClicked());
		}

		return null;
	}

	/// <summary>
	/// Hides exit while zoomed and swaps the zoom buttons only once the zoom_prize_idle state is
	/// reached.
	/// </summary>
	IEnumerator DoOnZoomInClicked()
	{
		exitButton.SetActive(false);

		rootAnim.Play("zoom_in_prize");

		while(rootAnim && !rootAnim.GetCurrentAnimatorStateInfo(0).IsName("zoom_prize_idle"))
		{
			yield return null;
		}

		zoomInBtn.gameObject.SetActive(false);
		zoomOutBtn.gameObject.SetActive(true);
	}

	public CoroutineHandle OnZoomOutClicked()
	{
		if(!isDropping)
		{
			return UpdateMgr.Inst.StartSequence(gameObject, DoOnZoomOutClicked());
		}

		return null;
	}

	IEnumerator DoOnZoomOutClicked()
	{
		rootAnim.Play("zoom_out_prize");
		while(rootAnim && !rootAnim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
		{
			yield return null;
		}

		zoomOutBtn.gameObject.SetActive(false);
		zoomInBtn.gameObject.SetActive(true);

		exitButton.SetActive(true);
	}

	private bool IsPrizeBoardZoomed()
	{
		// Checks only layer 0. It is true in any of the three prize-zoom states, including the
		// zoom-out transition, so drops stay blocked until the animator leaves them.
		return rootAnim.GetCurrentAnimatorStateInfo(0).IsName("zoom_out_prize") || 
		rootAnim.GetCurrentAnimatorStateInfo(0).IsName("zoom_prize_idle") || 
		rootAnim.GetCurrentAnimatorStateInfo(0).IsName("zoom_in_prize");
	}
}
