/*
 * Central game controller for the TriPeaks card game, a partial class whose single live instance
 * is exposed through the static Inst field. It holds card-count constants, per-game card lists,
 * streak and purchase counters, and the static track and level selection that every level lookup
 * reads. Startup runs in order: Awake claims Inst, marks pooled cards so they are not
 * auto-initialized, and destroys the preloader. Start runs FirstTimeStart once and queues DoIntro,
 * which loads saved data and flushes queued onCreated listeners; StartAfterLogin then hooks
 * session events and the HUD. Assist coroutines pick and show tutorial arrows from the current
 * card lists.
 */
#pragma warning disable CS1591

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Raltero.Api;
using Raltero.Core;
using Raltero.Metrics;
using Raltero.Utils.Events;
using Raltero.SideLoading;
using Ixviro.V1_0;
using Ixviro.V1_1;
using Raltero.Utils;

public partial class TriPeaks : Dispatcher {
	//tweak parms
	public const int numSuits = 4;
	public const int numFaceValues = 13;
	/// <summary>
	/// Equals numSuits times numFaceValues, 4 × 13 = 52.
	/// </summary>
	public const int numCards = 52;
	public const int numWildCards = 2;
	public const int numHazardCards = 16;
	public const int numTikiCards = 16;
	public const int numExtraCards = 16;
	public const int numVolcanoCards = 2;
	
	//animation/rendering display

	public static int currentLevelText = 1;
	
	public float stockPileStaggerX = 0.1f;
	
	//application
	public const string KEY = "TriPeaksSavedData";

	private const float flower0Factor = 0f;
	private const float flower1Factor = 0.29f;
	private const float flower2Factor = 0.646f;
	private const float flower3Factor = 1f;

	//data
	public Card cardPrefab = null; //prefab
	public Transform[] sharedBetweenScenes = null;
	public CachedCards myDeckOfCards = null;

	FastList<Card> myPlayablePFCards;
	FastList<Card> myPFCards;
	/// <summary>
	/// DoTutorialArrows points the stock arrow at the element at Count-1, so that end of the list
	/// is the card it treats as next.
	/// </summary>
	FastList<Card> myStockCards;
	FastList<Card> myWildCards;
	FastList<Card> myVolcanoCards;
	/// <summary>
	/// DoTutorialArrows treats element 0 as the card to point from; every arrow case except Undo
	/// and TopCards stops early when it is null.
	/// </summary>
	FastList<Card> myWastePileCards;
	Card myHoldCard;

	FastList<Card> myPlus5Cards;
	FastList<Card> myBonusCards;
	FastList<Card> myTikiCards;
	FastList<Card> myExtraCards;
	FastList<Card> m_myCardsToFlip;

	FastList<Card.FaceValue> myfiveMoreDealt;
	PlayField myPlayField;
	PlayField normalPlayField;
	PlayField holdCardPlayField;

	Card[] fixedShuffleOrderForNextDeal;

	public float wildAngleStaggerZ = -5f;
	public Vector3 wildPosStagger = new Vector3(0, 0, 0.1f);

	public static TriPeaks Inst = null;
	
	public Anim2dPlayer	cameraAnimPlayer;
	public Anim2dPlayer streakAnimPlayer;
	Transform streakMeterScalerRoot;
	Transform streakBar1Root;
	Transform streakBar2Root;
	Transform streakBar3Root;
	public Transform uiRoot;
	public Transform cardsRoot;
	public GameObject poi;	
	public Rig tikiGuy = null;
	public Transform tikiGuyShadow;
	public Transform seasonalParticles;
	bool nextButtonClicked;

	public event Dispatcher.Callback onTikiLanded;
	public event Dispatcher.Callback onLeaderboardEventProgress;
	public event Delegates.Action onStartAfterLogin;


	/// <summary>
	/// Holds onCreated listeners added before Inst exists; DoIntro invokes them once and then
	/// clears this field.
	/// </summary>
	static Delegates.Action mOnCreated;
	public static event Delegates.Action onCreated {
		add {
			// Once an instance exists the handler runs at once and is never stored, so removing it
			// later has no effect.
			if(Inst) {
				value();
			} else {
				mOnCreated += value;
			}
		}
		remove { mOnCreated -= value; }
	}
    
    TriPeaksCutSceneLoader cutSceneLoader;
    //HUD
    public RateTripeaks rateTripeaks;
	[HideInInspector]
	public bool isPlayingCutScene;

	public bool isMapSetupDone;    
	
	/// <summary>
	/// Bonus amounts for the current game; each has its own field so a base bonus and its benefit
	/// part can be kept apart.
	/// </summary>
	long completionBonus, completionBonusBenefit, stockBonus, streakBonus, streakBonusBenefit, timeBonus;
	private bool streakStar;
	
	//PowerUps
	private bool showBuyWildCard;
	private bool showResults;
	bool missedACard = false;
	bool showTikiCheer = false;
	public Iris irisPrefab;

	public TextField starTimerText;
	public StarTimerUI starTimerUI;
	public GameObject streakDoublerText, bigWavePrefab;
	public float bigWaveTimeout;
	public EventStates starTimerEventStates;
	public Anim2dPlayer starTimerStarAnim2dPlayer;
	public EventStates hudEventStates;
	public EventStates leaderboardEventStates;
	public LeaderboardContainerUI playerInfo;
	public LeaderboardRankView leaderboardRankView;
	Card lastCardClearedClicked;
	bool currentCollectibleUnlocked = false;
	bool assistingPlayer = false;
	
	int wildCardPurchased;
	
	bool wildUndoFiveMoreUsedThisLevel;
	
	public GameObject[] sceneryChangerExtraToChangeNodes;
	//Save/Load
	private long simCoins;
	private float leftoverFractionalTokens;
	private bool wonLastGame;
	public static SavedData savedData;
	public EventStates currentBriefcaseEventStates;
	public Briefcase[] briefcases;
	
	//Main CamTransform
	private Transform camTrans = null;
	public Transform camMapRotor = null;
	public Transform camDecoRotor = null;
	private Quaternion defaultCamRotation;
	private Quaternion defaultCamMapRotation;
	private Quaternion defaultCamDecoRotation;
	
	DateTime levelStartTime;

	private BuyMoreCardsData buyMoreCardsData;

	public GameObject holdPileTrans;
	GameObject wastePileTrans;
	GameObject wildPileTrans;

	Vector3 lastCamForward = Vector3.zero;

	public int numMoreCardsCountGlobal = 5;

	public int moreCardsIAPPriceDisplay = 99;
	Transform stockPivotMarkerTransform = null;
	
	public Iris irisIn;
	bool checkInput;
	bool redealing;
	
	/// <summary>
	/// Handles for running sequences; each starts as a fresh handle rather than null.
	/// </summary>
	CoroutineHandle streakMeterCoro = new CoroutineHandle();
	CoroutineHandle streakMeterInnerCoro = new CoroutineHandle();
	CoroutineHandle currentTutorialCoro = new CoroutineHandle();
	CoroutineHandle currentLevelTimerCoro = new CoroutineHandle();
	CoroutineHandle buyMoreStockCardsCoro = new CoroutineHandle();
	CoroutineHandle moveCardCoro = new CoroutineHandle();
	CoroutineHandle sortWasteCoro = new CoroutineHandle();
	/// <summary>
	/// currentCardStreak and meterCardStreak are separate counters, so the streak meter can lag
	/// behind or differ from the live streak.
	/// </summary>
	int currentCardStreak = 0;
	int meterCardStreak = 0;
	int bestCardStreak = 0;
	/// <summary>
	/// DoPlayerAssist reads this as one of its two conditions when waiting before it shows a hint.
	/// </summary>
	int invalidMovesCount = 0;

	Quaternion[] prevLocalRotations = new Quaternion[3];

	int currentGameUndoUsedCount = 0;
	int currentGameMoreStockUsedCount = 0;
	int gamesPlayed = 0;

	[NonSerialized]
	public int undosTotal = 0;
	int fiveMoreCardsClicked = 0;

	float wildUICamAngleDiffBeforeUpdate;
	float lastStockFlickTime;
	float lastUndoFlickTime;
	float gameDuration;

	bool allowSubtleCardRotation;

	[NonSerialized]
	public float currentResultsTime = 0f;
	bool isInGame = false;
	bool isPlayingGame = false;
	bool isGamePaused = false;

	//Animation Acceleration
	int luckiness = 1000;
	float accelerationFactorMap = 5f;
	float accelerationFactorGame = 1f;
	float accelerationFactorTitle = 0.5f;

	float textDurationOverride = -1f;
	
	long entryCost = 0;

	public long EntryCost { 
		get { return this.entryCost; } 
		set { this.entryCost = value; } 
	}

	long entryCostForCoinCalc = 0;

	public long EntryCostForCoinCalc {
		get { return this.entryCostForCoinCalc; }
		set { this.entryCostForCoinCalc = value; }
	}

	public bool IsInGame {
		get { return this.isInGame; }
		set { this.isInGame = value; }
	}

	/// <summary>
	/// The menu buttons are refreshed only when the value actually changes, so repeated sets with
	/// the same value cost nothing.
	/// </summary>
	public bool IsPlayingGame {
		get { return this.isPlayingGame; }
		set {
			bool wasPlaying = this.isPlayingGame;
			this.isPlayingGame = value;
			if (wasPlaying != value && RalteroMenuUIController.Inst != null) {
				RalteroMenuUIController.Inst.RefreshButtons();
			}
		}
	}

	public bool IsGamePaused { 
		get { return this.isGamePaused; }
		set { this.isGamePaused = value; }
	}

	FastList<UndoInfo> myUndoInfos;

	bool buyWildInProgress;
	bool buyVolcanoInProgress;
	bool undoing;
	[HideInInspector]
	public bool queueCrossPromoCheck;
	float meterTargetAmount;
	bool doMoreLevelCutScene;
	bool doEndCutScene;
	int endCutSceneIndex;
	bool dealing;
	bool simulating;

	public euView[] bonusViews;
	bool quitDialogShowing;

	public static readonly int MAIN_TRACK_ID = 0;
	//currently using this instead of IslandInfo's trackId until get around to fix'ing how Islands know the track id associated
    public static int trackId = TriPeaks.MAIN_TRACK_ID;
	public static int bonusLevelId = 0;

	static PowerUp.PowerUpType myActivePowerUps = PowerUp.PowerUpType.None;


	/// <summary>
	/// Returns the first uncompleted level, 1-based; if every level is completed it returns count +
	/// 1. It returns 1 when saved data is not loaded yet and 0 when a bonus track is missing or
	/// locked. Example: three main-track levels with 1 and 2 completed gives 3; all three completed
	/// gives 4.
	/// </summary>
	public int GetUnlockedLevel (int trackId = 0) {
		if (savedData == null) {
			Debug.LogWarning("GetUnlockedLevel called before savedData is loaded");
			return 1;
		}
		int count = 0;
		if(trackId == 0) {
			count = TripeaksGlobals.Inst.playfieldDataDB.playfieldDataDB.Length;
		} else {
			var track = TripeaksGlobals.Inst.playfieldDataDB.GetTrack(trackId);
			if (track != null && track.IsUnlocked()) {
				count = TripeaksGlobals.Inst.playfieldDataDB.GetTrack(trackId).playfieldDatas.Length;
			} else {
				return 0;
			}
		}

		// The loop variable is declared outside the loop so its value after the last pass, count +
		// 1, can be returned.
		int i = 1;
		for (; i <= count; i++) {
			// Level status is looked up by the level number as a string, used here for both key
			// arguments.
			LevelStatusData level = savedData.GetOrCreateLevelStatus(trackId, i.ToString(), i.ToString());
			if (!level.completed) {
				return i;
			}
		}
		return i;
	}

	/// <summary>
	/// The main track uses the localized level_number format when Text.Inst exists and an English
	/// fallback otherwise; bonus tracks print bonusLevelId, and any track id not matched here is
	/// labelled EXPERT.
	/// </summary>
	public String GetLevelNameForUI() {
        if (trackId == MAIN_TRACK_ID) {
            if(Text.Inst) {
                return string.Format(Text.Inst["level_number"], currentLevelText);
            }
            return "LEVEL " + currentLevelText;
        }
        else if (trackId == PlayfieldDataDB.RALTERO_TRACK_ID) {
            return "RALTERO " + bonusLevelId;
        }
        else if (trackId == PlayfieldDataDB.BASH_TRACK_ID) {
            return "BASH " + bonusLevelId;
        }
        else if (trackId == PlayfieldDataDB.TIKISKIES_TRACK_ID) {
            return "TIKI SKIES " + bonusLevelId;
        }
        else if (trackId == PlayfieldDataDB.TIKISEAS_TRACK_ID) {
            return "TIKI SEAS " + bonusLevelId;
        }
        else {
            return "EXPERT " + bonusLevelId;
        }        
    }

    public int GetCurrentLevelId() {
		if (TriPeaks.trackId == TriPeaks.MAIN_TRACK_ID) {
			return TriPeaks.currentLevelText;
		} else {
			return TriPeaks.bonusLevelId;
		}		
	}

	/// <summary>
	/// Converts the 1-based level id into a 0-based index, so level 5 gives 4. An id of 0 or less
	/// resets the active counter to 1, logs an error and returns 0.
	/// </summary>
	public int GetCurrentLevelIdx (int delta = 0) {
		int index = GetCurrentLevelId();

		index--;
		if (index < 0) {
			if (TriPeaks.trackId == TriPeaks.MAIN_TRACK_ID) {
				TriPeaks.currentLevelText = 1;
			} else {
				TriPeaks.bonusLevelId = 1;
			}
			Debug.LogError("GetCurrentLevelIdx() out of bounds! correcting level index to 0");
			return 0;//can't do our work on idx -1			
		} else {
			return index;
		}

	}

	/// <summary>
	/// These three read the same id: for level 4 they give 5, 3 and 2, the last being the 0-based
	/// index of the previous level.
	/// </summary>
	public int GetNextLevelText() {
		return GetCurrentLevelId () + 1;
	}
	public int GetPreviousLevelText() {
		return GetCurrentLevelId () - 1;
	}
	public int GetPreviousLevelIndex() {
		return GetCurrentLevelId () - 2;
	}

	public int GetCurrentIslandId() {
		return IslandManager.Inst.GetIslandInfoThroughLevelNum(TriPeaks.trackId, GetCurrentLevelId (), true).islandID;
	}

	/// <summary>
	/// The base cost grows with currentGameUndoUsedCount through PlayfieldData.GetRepeatableCost,
	/// starting from entryCostForCoinCalc and the playfield's undo multipliers. When a
	/// MULT_UNDO_COST benefit is active the cost is scaled by its percVal and rounded to an int.
	/// Without playfield data it returns 1000.
	/// </summary>
	public long GetCurrentUndoPrice(bool applyPerk = true) {
		var pfData = GetCurrentPlayfieldData();
		if(pfData == null) {
			TPL.Warn("could not GetCurrentPlayfieldData inside GetCurrentUndoPrice");
			return 1000;
		}
		var baseCost = PlayfieldData.GetRepeatableCost(entryCostForCoinCalc, pfData.undoBaseMultiOfLevelCost,
			pfData.undoAddMultiOfLevelCost, currentGameUndoUsedCount);
		
		if (applyPerk) {
			BenefitEffect effect = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_UNDO_COST);

			if (effect != null) {
				return Mathf.RoundToInt(baseCost * effect.percVal);
			}
		}

		return baseCost;
	}

	/// <summary>
	/// Same pricing scheme as undo, using the more-stocks multipliers,
	/// currentGameMoreStockUsedCount and the MULT_MORE_CARDS_COST benefit.
	/// </summary>
	public long GetCurrentBuyMoreStocksPrice(bool applyPerk = true) {
		var pfData = GetCurrentPlayfieldData();
		var baseCost = PlayfieldData.GetRepeatableCost(entryCostForCoinCalc, pfData.moreStocksBaseMultiOfLevelCost,
			pfData.moreStocksAddMultiOfLevelCost, currentGameMoreStockUsedCount);
		if (applyPerk) {
			BenefitEffect effect = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_MORE_CARDS_COST);
			if (effect != null) {
				return Mathf.RoundToInt(baseCost * effect.percVal);
			}
		}
		return baseCost;
	}

	/// <summary>
	/// Only the first instance becomes Inst and resets the track to main; a later instance keeps
	/// running the rest of Awake and does not replace Inst.
	/// </summary>
	protected override void Awake() {
		if(!Inst) {
			Inst = this;
            TriPeaks.trackId = TriPeaks.MAIN_TRACK_ID;
        }
        TripeaksTextureUnloader.disableUnloading = false;
		base.Awake();

		//make sure we dont double-initialize the cards in the deck - they will initialize from the prefabs
		if(myDeckOfCards != null) {
			if(myDeckOfCards.cards != null) {
				foreach(var card in myDeckOfCards.cards) {
					if(card) {
						card.autoInitialize = false;
					}
				}
			}
			if(myDeckOfCards.wildCards != null) {
				foreach(var card in myDeckOfCards.wildCards) {
					if(card) {
						card.autoInitialize = false;
					}
				}
			}
			if(myDeckOfCards.hazardCards != null) {
				foreach(var card in myDeckOfCards.hazardCards) {
					if(card) {
						card.autoInitialize = false;
					}
				}
			}


			if(myDeckOfCards.tikiCards!=null) {
				foreach(var card in myDeckOfCards.tikiCards) {
					if(card) {
						card.autoInitialize=false;
					}
				}
			}


			if(myDeckOfCards.extraCards!=null) {
				foreach(var card in myDeckOfCards.extraCards) {
					if(card) {
						card.autoInitialize=false;
					}
				}
			}
		}

		// Runs last, after the deck flags are set, so the loading screen is removed only once this
		// instance is set up.
		DestroyPreloader();
	}

	public bool isDecentDevice = false;

    static bool intentionallyDestroyingGame = false;

    /// <summary>
    /// Inst is cleared only when this object is the registered instance, so destroying a second
    /// instance leaves the first in place.
    /// </summary>
    void OnDestroy() {
		intentionallyDestroyingGame = false;

		if(Inst == this) {
			Inst = null;
		}
	}

	static bool justRestarted = false;
	private bool started = false;
	private bool startedAfterLogin = false;
	[NonSerialized]
	public bool introDone = false;


	private bool hookedUserDeactivated = false;
	public static bool disableRestartFromUserDeactivate = false;

    //one time setup stuff
    private bool firstStartAfterIntro = false;
    private bool alreadyInitializedDeck = false;

	private bool loadedCardsScene = false;

	private Transform tikiInFrontTransform = null;
	private euLocator tikiInFrontLocator = null;
	private Transform tikiGraphicsRoot = null;
	

	private bool tikiInFront = false;

    private Transform tikiResultsTransform = null;

	public EventJunction bonusScrollviewEvents;
	[NonSerialized]
	ErrorDialogState errorDialogState;

	/// <summary>
	/// One-time scene setup. It caches the main camera and its default rotation, falls back to the
	/// camera transform when no map or deco rotor is assigned, builds a CardsRoot under uiRoot, and
	/// decides whether subtle card rotation is allowed.
	/// </summary>
	void FirstTimeStart() {

        isDecentDevice = DeviceInfo.IsDecent;


        if (justRestarted) { //we just restarted the app because user switched logged in user
            justRestarted = false;
            LiveOps.sInst.StartDownloadData(true);    //trigger a new DailyDownload, since havent done so, and since we incorrectly saved off the prev users data on suspend
        }


        if (cutSceneLoader == null){
            cutSceneLoader = gameObject.GetComponent<TriPeaksCutSceneLoader>();
        }


		// grab our Sinlge camera and its transform
		if(Camera.main) {
			// The map and deco rotor fallbacks below use camTrans and defaultCamRotation, so they
			// depend on Camera.main being found here.
			camTrans = Camera.main.transform;
            defaultCamRotation = camTrans.localRotation;
        }

		if(camMapRotor) {
			this.defaultCamMapRotation = camMapRotor.localRotation;
		} else {
			camMapRotor = this.camTrans;
			defaultCamMapRotation = defaultCamRotation;
		}
		
		if(camDecoRotor) {
			this.defaultCamDecoRotation = this.camDecoRotor.localRotation;
		} else {
			camDecoRotor = this.camTrans;
			defaultCamDecoRotation = defaultCamRotation;
		}

		// create the parent for triangle cards
		if(!uiRoot)
			uiRoot = camTrans;


		GameObject cardsRootGO = new GameObject("CardsRoot");
		cardsRoot = cardsRootGO.transform;
		cardsRoot.parent = uiRoot;
		// Cards sit 12.5 units in front of uiRoot, with no rotation and unit scale.
		cardsRoot.localPosition = new Vector3(0f, 0f, 12.5f);
		cardsRoot.localRotation = Quaternion.identity;
		cardsRoot.localScale = Vector3.one;

        // Screen width scaled by the square root of the anti-aliasing sample count, where no AA
        // counts as 1. Example: width 1024 with 4x AA gives 1024 × 2 = 2048, enough for rotation;
        // width 960 with no AA gives 960, so rotation then needs a DPI of at least 220.
        int sa = (int)(Screen.width * Mathf.Sqrt(Mathf.Max(1, QualitySettings.antiAliasing)));
		allowSubtleCardRotation = sa >= 1280 || DeviceInfo.DPI >= 220f;

		TriPeaksDeco.Inst.FirstTimeStart();

		TriPeaksAnalyticsHelper.levelInSessionCounter = 0; //reset the level in session stat
	}

	/// <summary>
	/// FirstTimeStart runs before the intro sequence, so the camera, rotors and CardsRoot exist
	/// before DoIntro and its listeners run.
	/// </summary>
	void Start() {
		if(!started) {
			FirstTimeStart();
		}
		started = true;
		UpdateMgr.Inst.StartSequence(this.DoIntro(), SequenceType.Normal, true);

		Jukebox.Inst.PlayMusic(Jukebox.Inst.initialMusic, 1.2f);
	}

	/// <summary>
	/// Runs once; later calls return at once because of startedAfterLogin. It carries the
	/// loading-screen music position over, reads the luck setting, hooks session timeout and user
	/// deactivation, builds the HUD and wild UI callbacks, and only then raises onStartAfterLogin.
	/// </summary>
	public void StartAfterLogin(Dispatcher sender) {
		if(startedAfterLogin) {
			return;
		}

		// Inherit Loading Music
		GameObject _LoadingMusic = GameObject.Find("ThemeMusic(Clone)");
		if (_LoadingMusic) {
			(Jukebox.Inst.GetComponent<AudioSource>()).timeSamples = _LoadingMusic.GetComponent<AudioSource>().timeSamples; // set the starting position of our AudioSource to the loading screen position
			_LoadingMusic.GetComponent<MusicManager>().StopMusic(); // fade out the loading screen music
		}

		startedAfterLogin = true;

        if(RalteroApplication.Instance != null && RalteroApplication.Instance.UserSettings != null) {
			luckiness = RalteroApplication.Instance.UserSettings.GetPropertyAsInt32("TriPeaksLuck", luckiness);
        }

        RalteroApplication.Instance.UserService.SessionTimeout += HandleSessionTimeout;
		RalteroApplication.Instance.UserService.UserDeactivated += HandleUserDeactivated;
		hookedUserDeactivated = true;
		disableRestartFromUserDeactivate = false;

		SetupHUD();
		SetupWildUI();
		SetUpPowerUpCallbacks();
		SetupWildUpsellCallback();
		SetupPowerupUpsellCallback();
		if(onStartAfterLogin != null) {
			onStartAfterLogin();
		}
	}

	/// <summary>
	/// Walks up from the object named Loading - Game to its top-level parent, unloads that
	/// hierarchy's textures, then destroys the whole root.
	/// </summary>
	void DestroyPreloader() {
		GameObject preloader = GameObject.Find("Loading - Game");
		if(preloader != null) {
			
			var parent = preloader.transform;
			var nextParent = parent.parent;
			while(nextParent) {
				parent = nextParent;
				nextParent = parent.parent;
			}
			
			if (preloader != null)
			{
				TextureUnloader textureUnloader = new TextureUnloader ();
				textureUnloader.Unload (parent);
				
				GameObject.Destroy(parent.gameObject);
				preloader = null;
			}
		}
	}

    /// <summary>
    /// Saved data is loaded before the queued onCreated listeners run, so those listeners can read
    /// savedData.
    /// </summary>
    IEnumerator DoIntro() {
		introDone = false;

		GamePrefs.Load<TriPeaks.SavedData>(ref savedData);

		if(mOnCreated != null) {
			// One try wraps the whole multicast delegate, so an exception is logged and the
			// handlers after the failing one in the list are not called.
			try {
				mOnCreated();
			} catch (Exception e) {
				Debug.LogException(e);
			}
			// Clearing the queue here leaves later subscribers on the immediate-call path in the
			// onCreated add accessor.
			mOnCreated = null;
		}

		introDone = true;
        firstStartAfterIntro = true;        

        TriPeaksDeco.Inst.FindDecoAll();

		SeasonalController.Inst.CheckSeasonal();
		
		PlayerInfoUtil.IsTikiSkiesUnlocked(); // update if it's true down here
		PlayerInfoUtil.IsTikiSeasUnlocked(); // update if it's true down here
	    yield return null;
    }

	public bool isCheckInput() {
		return checkInput;
	}
	
	/// <summary>
	/// Ignored while an assist is already running; DoPlayerAssist checks the same flag again when
	/// it starts.
	/// </summary>
	void PlayerAssist(int numMovesToAssist = 1, int invalidMovesBeforeAssist = 0, float timeElapsedBeforeAssist = 0, bool magicEye = false) {
		if(assistingPlayer) {
			return;
		}
		
		UpdateMgr.Inst.StartSequence(null, DoPlayerAssist(numMovesToAssist, invalidMovesBeforeAssist, timeElapsedBeforeAssist, magicEye));
	}

	float assistTimer = 0; 

	/// <summary>
	/// Shows up to numMovesToAssist hints in turn; setting assistingPlayer to false from outside
	/// ends the loop at its next check.
	/// </summary>
	IEnumerator DoPlayerAssist(int numMovesToAssist = 1, int invalidMovesBeforeAssist = 0, float timeElapsedBeforeAssist = 0, bool magicEye = false) {
		if(assistingPlayer) {
			yield break;
		}
		assistingPlayer = true;
		int movesLeftToAssist = numMovesToAssist;
		
		while(movesLeftToAssist > 0 && assistingPlayer) {
			assistTimer = 0;
			// The wait ends once assistTimer passes timeElapsedBeforeAssist. With the defaults (0,
			// 0) the first pass fails the break test because the timer is not yet above 0, adds
			// one frame's time and yields, and the second pass breaks.
			while(assistingPlayer && (assistTimer < timeElapsedBeforeAssist || invalidMovesCount >= invalidMovesBeforeAssist)) {
				if(assistTimer > timeElapsedBeforeAssist && invalidMovesCount >= invalidMovesBeforeAssist) {
					break;
				}

				assistTimer += Time.deltaTime;
				yield return null;
			}
			
			if(!assistingPlayer) {
				yield break;
			}
			var c = default(CoroutineHandle);
			
			// Hint priority: a playable move, shown as top cards when magicEye is set; otherwise
			// the stock, if cards must still be cleared and stock remains; otherwise the wild card
			// while fewer than two have been bought; otherwise the playable cards anyway.
			if(AnyMovesLeft(false)) {
				c = UpdateMgr.Inst.StartSequence(null, DoTutorialArrows(magicEye ? TutorialArrowType.TopCards : TutorialArrowType.PlayablePFCards));
			} else if(MustClearCardCount() > 0 && myStockCards.Count > 0) {
				c = UpdateMgr.Inst.StartSequence(null, DoTutorialArrows(TutorialArrowType.StockCards));
			} else if(wildCardPurchased < 2) {
				c = UpdateMgr.Inst.StartSequence(null, DoTutorialArrows(TutorialArrowType.WildCard));
			} else {
				c = UpdateMgr.Inst.StartSequence(null, DoTutorialArrows(TutorialArrowType.PlayablePFCards));
			}
			
			movesLeftToAssist--;
			
			// It waits for the arrow sequence only when more hints remain; on the last hint it
			// moves on after one frame.
			while(!c.IsDone && assistingPlayer && movesLeftToAssist > 0) {
				yield return null;
			}
			yield return null;
		}
		
		assistingPlayer = false;
	}

	public CoroutineHandle ShowWildUpsellArrow()
	{
		return UpdateMgr.Inst.StartSequence(null, DoShowWildUpsellArrow());
	}

	/// <summary>
	/// Runs only before any wild has been bought, so it points at wild card index 0, and it waits
	/// until the tutorial clears waitForActionWildCard.
	/// </summary>
	IEnumerator DoShowWildUpsellArrow()
	{
		if(wildCardPurchased >= 1) {
			yield break;
		}
		TriPeaksTutorial myTutorial = TriPeaksTutorial.Inst;
		myTutorial.ShowArrow(myDeckOfCards.wildCards[wildCardPurchased], true, true);
		myTutorial.waitForActionWildCard = true;
		while(myTutorial.waitForActionWildCard) {
			yield return null;
		}
		
		myTutorial.HideArrow();
	}

	/// <summary>
	/// Most cases draw a source arrow from the top waste card and target arrows on the cards to
	/// play, set a tutorial wait flag and poll it each frame until the tutorial clears it, then
	/// hide the arrows.
	/// </summary>
	IEnumerator DoTutorialArrows(TutorialArrowType type) {
		TriPeaksTutorial myTutorial = TriPeaksTutorial.Inst;
		switch(type) {
			
		case TutorialArrowType.PlayablePFCards:
			if(myWastePileCards != null && myWastePileCards[0] != null) {
				myTutorial.ShowArrow(myWastePileCards[0], false, true);
			} else {
				yield break;
			}
			
			foreach(Card card in myPlayablePFCards) {
				if(CheckCardClearable(card, false, false, false)) {
					myTutorial.ShowArrow(card, true, true);
				}
			}
			myTutorial.waitForActionPFCard = true;
			while(myTutorial.waitForActionPFCard) {
				yield return null;
			}
			
			myTutorial.HideArrow();
			
			break;
			
		case TutorialArrowType.StockCards:
			if(myWastePileCards != null && myWastePileCards[0] != null) {
				myTutorial.ShowArrow(myWastePileCards[0], false, true);
			} else {
				yield break;
			}
			
			if(myStockCards != null && myStockCards[myStockCards.Count-1] != null) {
				myTutorial.ShowArrow(myStockCards[myStockCards.Count-1], true, true);
			} else {
				yield break;
			}
			myTutorial.waitForActionStockCard = true;
			while(myTutorial.waitForActionStockCard) {
				yield return null;
			}
			
			myTutorial.HideArrow();
			
			break;
			
		case TutorialArrowType.WildCard:
			if(this.wildCardPurchased >= 1) {
				yield break;
			}
			
			
			if(myWastePileCards != null && myWastePileCards[0] != null) {
				myTutorial.ShowArrow(myWastePileCards[0], false, true);
			} else {
				yield break;
			}

			// Each guard is needed because wildCardPurchased indexes the wild card array directly.
			if(myDeckOfCards != null && myDeckOfCards.wildCards != null && myDeckOfCards.wildCards.Length > this.wildCardPurchased &&
				myDeckOfCards.wildCards[wildCardPurchased] != null) {
				myTutorial.ShowArrow(myDeckOfCards.wildCards[wildCardPurchased], true, true);
			} else {
				TPL.Error("Wild Card Arrow Tutorial Error!");
				yield break;
			}
			myTutorial.waitForActionWildCard = true;
			while(myTutorial.waitForActionWildCard) {
				yield return null;
			}
			
			myTutorial.HideArrow();
			break;
			
			
			case TutorialArrowType.Undo:
			myTutorial.ShowArbitraryArrow(TriPeaksWildUI.Inst.GetUndoButtonPosition());
			myTutorial.waitForActionUndo = true;
			while(myTutorial.waitForActionUndo) {
				yield return null;
			}
			
			myTutorial.HideArrow();
			break;
		
		// Does not wait or hide; it places one arrow per bonus card and returns at once.
		case TutorialArrowType.TopCards:
			foreach(Card card in myBonusCards) {
				var worldPosition = card.transform.position;
				// Viewport coordinates are scaled to a 1214 × 768 space whose y runs negative
				// downward from the top. Example: viewport (0.5, 0.25) becomes (607, -576).
				var viewPos = Camera.main.WorldToViewportPoint(worldPosition); //cant use transform.localposition cuz it'll be weird for magic eye
				viewPos.x = viewPos.x * 1214;
				viewPos.y = (viewPos.y - 1) * 768;
				viewPos.z = 0;
				myTutorial.ShowArbitraryArrow(viewPos);
			}
			break;
		case TutorialArrowType.PlayablePFCardsNoArrow:
			if(myWastePileCards != null && myWastePileCards[0] != null) {
				myTutorial.ShowArrow(myWastePileCards[0], false, true);
			} else {
				yield break;
			}
			
			foreach(Card card in myPlayablePFCards) {
				if(CheckCardClearable(card, false, false, false)) {
					// Same flow as PlayablePFCards, but passes false as the last ShowArrow
					// argument for the target cards.
					myTutorial.ShowArrow(card, true, false);
				}
			}
			myTutorial.waitForActionPFCard = true;
			while(myTutorial.waitForActionPFCard) {
				yield return null;
			}
			
			myTutorial.HideArrow();
			
			break;
		}
	}
}
