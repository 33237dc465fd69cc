/*
 * Sets up, shows and tears down a multi-lock hazard on a card: up to three lock blocks, each
 * needing a suit or a face value, plus a totem that shows the reward. SetMultiLock resets any
 * earlier locks, picks a distinct requirement for each block from shuffled pools, textures the
 * blocks and then calls EnableMultiLockGOs, which hides the card's own face and shows the hazard
 * objects. Play methods start the totem and block animations as sequences on UpdateMgr.
 * multiLockList and multiLockSetting are shared by all these methods and are nulled when the
 * hazard is disabled.
 */
using UnityEngine;
using System.Collections;

public class HazardMultiLock : MonoBehaviour
{
	/// <summary>
	/// One visual lock slot: the block object and the renderer whose texture shows what that lock
	/// needs.
	/// </summary>
	[System.Serializable]
	public class MultiLockBlock
	{
		public GameObject	go;
		public Renderer		lockSymbolRenderer;
	}
	
	/// <summary>
	/// Per-card lock setup: one entry per lock, of which SetMultiLock uses at most the first three,
	/// plus the reward rule.
	/// </summary>
	[System.Serializable]
	public class MultiLockSetting
	{
		public MultiLockSingle.MultiLockSingleType[]	lockSettings;
		public MultiLockReward							rewardSettings;
		
		/// <summary>
		/// Sizes the lock array to numLock; its entries start as the enum's first value,
		/// RandomLock.
		/// </summary>
		public MultiLockSetting(int numLock = 1, MultiLockReward.MultiLockRewardType rewardType = MultiLockReward.MultiLockRewardType.PercentageOfEntryCost)
		{
			lockSettings = new MultiLockSingle.MultiLockSingleType[numLock];
			
			rewardSettings = new MultiLockReward(rewardType);
		}
	}
	
	/// <summary>
	/// Runtime state of one lock, built fresh by SetMultiLock and cleared through Reset.
	/// </summary>
	public class MultiLockSingle
	{
		public enum MultiLockSingleType	{ RandomLock, Suit, FaceValue }
		
		public MultiLockBlock			block;		// these blocks are linked up via the HazardMultiLock single GO
		public MultiLockSingleType		lockType;
		public Card.Suit				suit;
		public Card.FaceValue			faceValue;
		public bool						locked;
		
		/// <summary>
		/// Hides the block and puts it back to its default rotation before releasing it, so a
		/// reused block starts hidden and upright.
		/// </summary>
		public void Reset()
		{
			if (block != null && block.go != null)
			{
				block.go.transform.localRotation = Quaternion.identity;
				block.go.SetActive(false);
			}
			block		= null;
			lockType	= MultiLockSingleType.RandomLock;
			suit		= Card.Suit.None;
			faceValue	= Card.FaceValue.Joker;
			locked		= false;
		}
	}
	
	[System.Serializable]
	public class MultiLockReward
	{
		/// <summary>
		/// CoinsAndStars has the same value as PercentageOfEntryCost, so the two count as one case.
		/// RandomReward's value, 2, also bounds the random pick to the two types before it.
		/// </summary>
		public enum MultiLockRewardType { PercentageOfEntryCost, WildCard, RandomReward, CoinsAndStars = PercentageOfEntryCost }
		
		public MultiLockRewardType	rewardType = MultiLockRewardType.PercentageOfEntryCost;
		public float				percentageOfEntryCost = 15.0f;
		
		public float[]				randomRewardTypeChance;
		private bool				levelRewardTypeSet	= false;
		private MultiLockRewardType	levelRewardType;
		
		/// <summary>
		/// Two entries, one per type that can be picked, each getting 100 / 2 = 50 percent.
		/// </summary>
		public MultiLockReward(MultiLockRewardType rType = MultiLockRewardType.PercentageOfEntryCost)
		{
			int		rewardTypeCount = 2;
			
			rewardType = rType;
			percentageOfEntryCost = 15.0f;
			
			randomRewardTypeChance = new float[rewardTypeCount];
			for (int i = 0; i < randomRewardTypeChance.Length; i++)
			{
				randomRewardTypeChance[i] = 100.0f / rewardTypeCount;
			}
		}
		
		public void Reset()
		{
			levelRewardTypeSet = false;
		}
		
		/// <summary>
		/// Works out the reward type once per level and caches it until Reset, so repeated calls,
		/// such as from EnableMultiLockGOs, give the same answer.
		/// </summary>
		public MultiLockRewardType GetLevelRewardType()
		{
			if (levelRewardTypeSet)
			{
				return levelRewardType;
			}
			
			if (rewardType == MultiLockRewardType.RandomReward)
			{
				int 	i;
				float	chanceRunning = 0.0f;
				float	chancePick = Random.Range(0.0f, 100.0f);
				
				// Walks the chances as a running total, e.g. 50 and 50 with a pick of 63.2: 50 is
				// passed, 100 covers it, so WildCard (index 1) is chosen.
				for (i = 0; i < (int)MultiLockRewardType.RandomReward; i++)
				{
					chanceRunning += randomRewardTypeChance[i];
					if(chancePick <= chanceRunning)
					{
						levelRewardType = (MultiLockRewardType)i;
						levelRewardTypeSet = true;
						break;
					}
				}
			}
			else
			{
				levelRewardType = rewardType;
				levelRewardTypeSet = true;
			}

			return levelRewardType;
		}		
	}    
    
	/// <summary>
	/// Found through GetComponentInParent in EnableMultiLockGOs when not assigned.
	/// </summary>
	public Card						card;				// ref to card, might not be valid
    public GameObject               hazardMultiLockGO;
	public GameObject				hazardMultiLockTotemGO;
	public GameObject				hazardMultiLockTotemFaceGO; // Suit and Face icons
	
	public GameObject				rewardTotemCoinGO;
	public GameObject				rewardTotemWildGO;
	
	/// <summary>
	/// Block sets for one, two or three locks. The two- and three-lock arrays are read by lock
	/// index, so they need at least that many entries.
	/// </summary>
	public MultiLockBlock			hazardMultiLockOneBlock;	// these blocks are linked up via the HazardMultiLock single GO to contain the multiLock blocks
	public MultiLockBlock[]			hazardMultiLockTwoBlock;
	public MultiLockBlock[]			hazardMultiLockThreeBlock;
	public MultiLockSetting			multiLockSetting;			// this is for random setting of lock requirement
	[System.NonSerialized]
	public MultiLockSingle[]		multiLockList;
	/// <summary>
	/// Kept so DoPlayMultiLockDisplay can stop a running vanish before it hides the totem that was
	/// just shown.
	/// </summary>
	private CoroutineHandle			multiLockVanishCoro;
	
	[System.NonSerialized]
	public float	percentageOfEntryCost = 33.34f;
	
    /// <summary>
    /// A tutorial lock always asks for Club and, for face-value locks, Ace.
    /// </summary>
    public void SetMultiLock(bool isTutorial = false)
    {
		// reset MultiLockList
		if (multiLockList != null)
		{
			foreach (MultiLockSingle multiLockSingle in multiLockList)
			{
				multiLockSingle.Reset();
			}
			multiLockList = null;
		}

		// make a list of possible suit
		FastList<Card.Suit>	suitList = new FastList<Card.Suit>(TriPeaks.numSuits);
		
		for (int i = 0; i < TriPeaks.numSuits; i++)
		{
			suitList.Add((Card.Suit)(i + 1));
		}
		
		// make a list of possible faceValue
		FastList<Card.FaceValue>	faceValueList = new FastList<Card.FaceValue>(TriPeaks.numFaceValues);
		
		for (int i = 0; i < TriPeaks.numFaceValues; i++)
		{
			faceValueList.Add((Card.FaceValue)(i + 1));
		}
		
		// Caps the lock count at three, e.g. five settings give three locks and two give two.
		int	numLock = multiLockSetting.lockSettings.Length <= 3 ? multiLockSetting.lockSettings.Length : 3;
		
		// No settings at all falls back to one random lock with a coin reward.
		if (numLock == 0)
		{
			numLock = 1;
			multiLockSetting = new MultiLockSetting(1, MultiLockReward.MultiLockRewardType.PercentageOfEntryCost);
			multiLockSetting.lockSettings = new MultiLockSingle.MultiLockSingleType[numLock];
			multiLockSetting.lockSettings[0] = MultiLockSingle.MultiLockSingleType.RandomLock;
			multiLockSetting.rewardSettings.rewardType = MultiLockReward.MultiLockRewardType.PercentageOfEntryCost;
		}
		
		multiLockList = new MultiLockSingle[numLock];
		
		for (int i = 0; i < numLock; i++)
		{
			MultiLockSingle	mls = new MultiLockSingle();
			
			// block
			switch (numLock)
			{
				case 1:
					if (hazardMultiLockOneBlock != null)
					{
						mls.block = hazardMultiLockOneBlock;
					}
					break;
					
				case 2:
					if (hazardMultiLockTwoBlock != null)
					{
						mls.block = hazardMultiLockTwoBlock[i];
					}
					break;
					
				case 3:
					if (hazardMultiLockThreeBlock != null)
					{
						mls.block = hazardMultiLockThreeBlock[i];
					}
					break;
			}
			
			if (mls.block.go != null)
			{
				mls.block.go.SetActive(true);
				mls.block.go.transform.localRotation = Quaternion.identity;
			}
			
			// suit
			if (suitList.Count > 0)
			{
				var		suit = isTutorial ? Card.Suit.Club : suitList[Random.Range(0, suitList.Count)];
				mls.suit = suit;
				suitList.Remove(suit);
			}
			else
			{
				// Random.Range with ints excludes the upper bound, so this yields suit values 1 to
				// 4.
				mls.suit = (Card.Suit)Random.Range(1, 5);
			}
			
			// faceValue
			if (multiLockSetting != null && multiLockSetting.lockSettings != null && multiLockSetting.lockSettings.Length > 0)
			{
				// && binds tighter than ||: a FaceValue lock always gets a face value, and a
				// RandomLock gets one on a 50 percent coin flip. Otherwise faceValue keeps its
				// default and the lock is a suit lock.
				if (multiLockSetting.lockSettings[i] == MultiLockSingle.MultiLockSingleType.RandomLock &&
					Random.Range(0, 2) == 1 ||
					multiLockSetting.lockSettings[i] == MultiLockSingle.MultiLockSingleType.FaceValue)
				{
					var		faceValue = isTutorial ? Card.FaceValue.Ace : faceValueList[Random.Range(0, faceValueList.Count)];
					mls.faceValue = faceValue;
					faceValueList.Remove(faceValue);
				}
			}
			
			// update symbol in the block
			Renderer	symbolRenderer = mls.block.lockSymbolRenderer;

			// A Joker face value means a suit lock, so the unfilled suit icon (false) is shown.
			// Otherwise the face-value icon is shown with no colour.
			if (mls.faceValue == Card.FaceValue.Joker)
			{
				var 	suitData = TripeaksGlobals.Inst.cardGlobals.GetMultiLockCardSuitData(mls.suit, false);
				if (symbolRenderer != null && suitData != null)
				{
					symbolRenderer.material.mainTexture = suitData.texture;
				}
			}
			else
			{
				var 	faceValueData = TripeaksGlobals.Inst.cardGlobals.GetMultiLockCardFaceValueData(mls.faceValue, Card.ColorType.None);
				if (symbolRenderer != null && faceValueData != null)
				{
					symbolRenderer.material.mainTexture = faceValueData.texture;
				}
			}

			mls.locked = true;

			multiLockList[i] = mls;
		}
		
		// Clears the cached reward type so this level makes a new random pick.
		multiLockSetting.rewardSettings.Reset();
		
		EnableMultiLockGOs();
	}
	
	/// <summary>
	/// Returns true when there is no list, so a card without a lock counts as unlocked.
	/// </summary>
	public bool IsMultiLockUnlocked()
	{
		if(multiLockList != null)
		{
			foreach(MultiLockSingle mls in multiLockList)
			{
				if (mls.locked == true)
				{
					return false;
				}
			}
		}
		return true;
	}
    
	/// <summary>
	/// Shows the hazard and hides the card's own back, number and suit when enable is true, and the
	/// reverse when false. Disabling also clears all lock state.
	/// </summary>
	public void EnableMultiLockGOs(bool enable = true)
	{
		if (card == null)
		{
			card = GetComponentInParent<Card>();
		}
		
		if (card != null)
		{
			if (card.backRenderer != null && card.backRenderer.transform.parent.gameObject != null)
			{
                card.backRenderer.transform.parent.gameObject.SetActive(!enable);
			}
			
            if (card.numberRendererGO != null)
			{
			    card.numberRendererGO.SetActive(!enable);
			}
			
			if (card.suitRendererGO != null)
			{
			    card.suitRendererGO.SetActive(!enable);
			}
		}
		
        if (hazardMultiLockGO != null)
        {
			// enable the multi lock
			hazardMultiLockGO.transform.parent.parent.gameObject.SetActive(enable);
            hazardMultiLockGO.transform.parent.gameObject.SetActive(enable);
        }
		
		// The totem is only hidden here. It is shown by DoPlayMultiLockDisplay.
		if (hazardMultiLockTotemGO != null && !enable)
		{
			hazardMultiLockTotemGO.SetActive(enable);
		}
		
		if (hazardMultiLockTotemFaceGO != null)
		{
			hazardMultiLockTotemFaceGO.SetActive(enable);
		}

		// reward
		if (multiLockSetting != null && multiLockSetting.rewardSettings != null)
		{
			switch(multiLockSetting.rewardSettings.GetLevelRewardType())
			{
				case MultiLockReward.MultiLockRewardType.PercentageOfEntryCost:
					if (rewardTotemCoinGO != null)
					{
						rewardTotemCoinGO.SetActive(enable);
					}
					if (rewardTotemWildGO != null)
					{
						rewardTotemWildGO.SetActive(!enable);
					}
					break;
					
				case MultiLockReward.MultiLockRewardType.WildCard:
					if (rewardTotemWildGO != null)
					{
						rewardTotemWildGO.SetActive(enable);
					}
					if (rewardTotemCoinGO != null)
					{
						rewardTotemCoinGO.SetActive(!enable);
					}
					break;
					
				default:
					if (rewardTotemCoinGO != null)
					{
						rewardTotemCoinGO.SetActive(enable);
					}
					if (rewardTotemWildGO != null)
					{
						rewardTotemWildGO.SetActive(!enable);
					}
					break;
			}
		}
		
		// Runs after the reward totems are set, so GetLevelRewardType still reads the old setting
		// before it is nulled.
		if (!enable)
		{
			if (multiLockList != null)
			{
				foreach (MultiLockSingle multiLockSingle in multiLockList)
				{
					multiLockSingle.Reset();
				}
			}
			
			if (multiLockSetting != null && multiLockSetting.rewardSettings != null)
			{
				multiLockSetting.rewardSettings.Reset();
			}
			
			multiLockList = null;
			multiLockSetting = null;
		}
	}
	
	public void PlayMultiLockDisplay()
	{
		UpdateMgr.Inst.StartSequence(DoPlayMultiLockDisplay(), SequenceType.Normal, true);
	}
	
	/// <summary>
	/// Order: wait one frame, smoke, wait 0.25 s, show the totem, stop any vanish, then idle and,
	/// 0.4 s later, showUp.
	/// </summary>
	private IEnumerator DoPlayMultiLockDisplay()
	{
		// mount sfx when the totem is going to appear
		yield return null;	// give it 1 frame so that the transform can get ready.
		
		// emit mount sfx
		GlobalParticleSystems.Inst.EmitAt(
			GlobalParticleSystems.Inst.totemSmoke,
			hazardMultiLockTotemGO.transform.position + new Vector3(0f, 0.2f, 0f),
			default(Quaternion)
		);
		
		// a little delay pop up
		yield return WaitTimer.Wait(0.25f);
		
		hazardMultiLockTotemGO.SetActive(true);
		
		// stop existing vanish coro if there is one
		if (multiLockVanishCoro != null)
		{
			UpdateMgr.Inst.StopSequence(multiLockVanishCoro, true);
			multiLockVanishCoro = null;
		}

		// play something for fun
		Jukebox.Inst.PlaySFX("SFX_totemHeyaheya", 1.0f);
		Jukebox.Inst.PlaySFX("SFX_powerUpGeneral", 1.0f);
		
		// setup animator
		var		totemAnimator = hazardMultiLockTotemGO.FastGetComponentInChildren<Animator>();
		
		if (totemAnimator == null)
		{
			var	errorMsg = "Unexpected Error: totemAnimator is null!";
			TPL.Error(errorMsg, TPL.Topic.WORLD_2, new System.Exception(errorMsg));
			yield break;
		}
		
		// Stops any playback so the totem always starts from standby before showing up.
		totemAnimator.StopPlayback();
		totemAnimator.Play("totem_idleStandBy");
		
		yield return WaitTimer.Wait(0.4f);
		
		totemAnimator.Play("totem_showUp");
	}
	
	public void PlayMultiLockVanish()
	{
		multiLockVanishCoro = UpdateMgr.Inst.StartSequence(DoPlayMultiLockVanish(), SequenceType.Normal, true);
	}
	
	/// <summary>
	/// Plays the hide animation, then smoke at 0.58 s, and deactivates the totem 0.1 s after that.
	/// </summary>
	private IEnumerator DoPlayMultiLockVanish()
	{
		// setup animator
		var		totemAnimator = hazardMultiLockTotemGO.FastGetComponentInChildren<Animator>();
		
		if (totemAnimator == null)
		{
			var	errorMsg = "Unexpected Error: totemAnimator is null!";
			TPL.Error(errorMsg, TPL.Topic.WORLD_2, new System.Exception(errorMsg));
			yield break;
		}
		
		totemAnimator.StopPlayback();
		totemAnimator.Play("totem_completeHide");
		
		// delay
		yield return WaitTimer.Wait(0.58f);
		
		// emit mount sfx
		GlobalParticleSystems.Inst.EmitAt(
			GlobalParticleSystems.Inst.totemSmoke,
			hazardMultiLockTotemGO.transform.position + new Vector3(0f, 0.2f, 0f),
			default(Quaternion)
		);
		
		yield return WaitTimer.Wait(0.1f);
		
		hazardMultiLockTotemGO.SetActive(false);
	}
	
	public void PlayClearMultiLockSingle(int index, Card.ColorType color)
	{
		UpdateMgr.Inst.StartSequence(DoPlayClearMultiLockSingle(index, color), SequenceType.Normal, true);
	}
	
	/// <summary>
	/// An out-of-range index or a missing list ends quietly. A missing lock or block object is
	/// logged.
	/// </summary>
	private IEnumerator DoPlayClearMultiLockSingle(int index, Card.ColorType color)
	{
		if (multiLockList == null || index < 0 || index >= multiLockList.Length)
		{
			yield break;
		}

		MultiLockSingle	mls = multiLockList[index];
		
		if (mls == null || mls.block.go == null)
		{
			TPL.Error("Unexpected Error: mls == null!", TPL.Topic.NONE);
			yield break;
		}
		
		var		go = mls.block.go;
		
		// emit sparkle fx
		GlobalParticleSystems.Inst.EmitAt(
			GlobalParticleSystems.Inst.totemSparkle,
			go.transform.position + new Vector3(0f, 0.1f, -0.12f),
			default(Quaternion)
		);
		
		// a little delay
		yield return WaitTimer.Wait(0.2f);
		
		// Either animator may be missing, and the steps that use it are then skipped.
		var		blockAnimator = go.FastGetComponentInChildren<Animator>();
		var		totemAnimator = hazardMultiLockTotemGO.FastGetComponentInChildren<Animator>();
		
		if (totemAnimator != null)
		{
			totemAnimator.StopPlayback();
			totemAnimator.Play("totem_match");
		}
		
		if (blockAnimator != null)
		{
			blockAnimator.Play("block_filled");
		}

		// play anim and update block texture
		Jukebox.Inst.PlaySFX("SFX_totemZoh", Random.Range(0.9f, 1.1f));
		Jukebox.Inst.PlaySFX("SFX_collectibleReveal");
		
		// Swaps to the filled icon: the suit with the true flag, or the face value in the colour
		// of the matching card.
		Renderer	symbolRenderer = mls.block.lockSymbolRenderer;
		
		if (mls.faceValue == Card.FaceValue.Joker)
		{
			var 	suitData = TripeaksGlobals.Inst.cardGlobals.GetMultiLockCardSuitData(mls.suit, true);
			if (symbolRenderer != null && suitData != null)
			{
				symbolRenderer.material.mainTexture = suitData.texture;
			}
		}
		else
		{
			var 	faceValueData = TripeaksGlobals.Inst.cardGlobals.GetMultiLockCardFaceValueData(mls.faceValue, color);
			if (symbolRenderer != null && faceValueData != null)
			{
				symbolRenderer.material.mainTexture = faceValueData.texture;
			}
		}
		
		// a little wait
		yield return WaitTimer.Wait(0.8f);
		
		// Turns input back on only after the block has rotated, about one second after the call.
		if (blockAnimator != null)
		{
			blockAnimator.Play("block_rotate");
		}
		
		TriPeaks.Inst.checkInputOn();
		yield return null;	//one frame after setting input to avoid harvest happening same frame
	}

	public void PlayClearMultiLockComplete()
	{
		UpdateMgr.Inst.StartSequence(DoPlayClearMultiLockComplete(), SequenceType.Normal, true);
	}
	
	/// <summary>
	/// Waits 1.25 s, likely to let a final block animation finish, then plays the totem's complete
	/// animation and turns input back on.
	/// </summary>
	private IEnumerator DoPlayClearMultiLockComplete()
	{
		// a long delay
		yield return WaitTimer.Wait(1.25f);

		// setup animator
		var		totemAnimator = hazardMultiLockTotemGO.FastGetComponentInChildren<Animator>();
		
		if (totemAnimator == null)
		{
			var	errorMsg = "Unexpected Error: totemAnimator is null!";
			TPL.Error(errorMsg, TPL.Topic.WORLD_2, new System.Exception(errorMsg));
			yield break;
		}
		
		totemAnimator.StopPlayback();
		totemAnimator.Play("totem_complete");
		TriPeaks.Inst.checkInputOn();
		yield return null;	//one frame after setting input to avoid harvest happening same frame
	}
}
