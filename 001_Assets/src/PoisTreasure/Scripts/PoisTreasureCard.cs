/*
 * Drives one card in Poi's treasure card game: it hit-tests touches, shows the art for its reward,
 * and plays flip, puff and end animations. SetupTreasureCard stores a reward, writes the coin
 * text, then turns on at most one reward visual through EnabledTreasureCardGOs. A level booster
 * card needs SetLevelBooster called first so the right booster icon is chosen. The flip, invalid
 * and intro animations update faceUp, so a card is revealed only once until it is turned face down
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static TriPeaksGetAways;


public class PoisTreasureCard : MonoBehaviour {

 /// <summary>
 /// Half-widths of the card's hit area in its local space.
 /// </summary>
 public const float cardWidthFromCenter = 0.3f;
 public const float cardHeightFromCenter = 0.45f;

 public PoisTreasureCardReward poisTreasureCardReward;
 public GameObject[] coinsGOs;
 public GameObject wildGO;
 public GameObject rsbGO;
 public GameObject[] boosterGOs;
 private PowerUp.PowerUpType levelBoosterType;
 public GameObject endGO;
 public GameObject starBurstGO;

 public Anim2dPlayer animPlayer;
 public UnityEngine.UI.Text rewardText;
 public Renderer frontRenderer;
 public Renderer backRenderer;
 public Color dayColor = default(Color);
 public Color sunsetColor = default(Color);
 public Color nightColor = default(Color);

 public bool faceUp { get; private set; }

 /// <summary>
 /// Rejects touches while a modal canvas is up or the card is inactive. The touch is converted into
 /// the card's local space, so the test follows its rotation and scale: a local point of (0.2, 0.5)
 /// misses because 0.5 exceeds 0.45.
 /// </summary>
 public bool DidTouchHitCard(TouchRef touch) {
  if(euInput.Inst.IsModalCanvasActive() || !this.gameObject.activeSelf) return false;
  Vector3 worldPos = this.gameObject.transform.position;
  Vector3 touchPos = touch.GetWorldPos(worldPos);
  Vector3 cardPos = this.gameObject.transform.InverseTransformPoint(touchPos);
  return MathUtil.Abs(cardPos.x) <= cardWidthFromCenter &&
   MathUtil.Abs(cardPos.y) <= cardHeightFromCenter;
 }

 /// <summary>
 /// Hides every reward visual and returns the reward to its Coins/1000 defaults.
 /// </summary>
 public void ResetCard() {
  EnabledTreasureCardGOs(false);
  this.poisTreasureCardReward.Reset();
 }

 public void SetupTreasureCard(PoisTreasureCardReward reward, bool starBurst = false, float coinMulti = 1f) {
  this.poisTreasureCardReward = reward;
  // The label shows the base amount times coinMulti with thousands separators, e.g. 1000 and 1.5
  // give 1,500 in an English culture. The coin pile size is chosen from the unmultiplied amount.
  if(this.poisTreasureCardReward.rewardType == PoisTreasureCardReward.RewardType.Coins)
  {
   if(this.rewardText)
    this.rewardText.text = string.Format("{0:n0}", (this.poisTreasureCardReward.coinRewardAmount * coinMulti));
  }
  // The starburst is switched on after EnabledTreasureCardGOs, because that call turns it off
  // first.
  this.EnabledTreasureCardGOs(true);
  if(starBurst && this.starBurstGO) {
   this.starBurstGO.SetActive(true);
  }
 }

 public PowerUp.PowerUpType GetLevelBooster() {
  return this.levelBoosterType;
 }

 public void SetLevelBooster(PowerUp.PowerUpType pType) {
  this.levelBoosterType = pType;
 }

 /// <summary>
 /// Everything is turned off before the matching visual is turned on, so changing rewards never
 /// leaves two visible. Reward types after End have no visual and leave the card blank.
 /// </summary>
 private void EnabledTreasureCardGOs(bool enable) {
  this.starBurstGO.SetActive(false);
  this.wildGO.SetActive(false);
  this.rsbGO.SetActive(false);
  this.endGO.SetActive(false);
  this.EnableCoinGO(false);
  this.EnableLevelBoosterGO(false);
  if(enable) {
   switch(this.poisTreasureCardReward.rewardType) {
    case PoisTreasureCardReward.RewardType.Coins:
     this.EnableCoinGO(true);
     break;
    case PoisTreasureCardReward.RewardType.Wild:
     this.wildGO.SetActive(true);
     break;
    case PoisTreasureCardReward.RewardType.RedStarBooster:
     this.rsbGO.SetActive(true);
     break;
    case PoisTreasureCardReward.RewardType.LevelBooster:
     this.EnableLevelBoosterGO(true);
     break;
    case PoisTreasureCardReward.RewardType.End:
     this.endGO.SetActive(true);
     break;
   }
  }
 }

 private void EnableCoinGO(bool enable) {
  GameObject rewardGo = null;
  if(this.rewardText) {
   rewardGo = this.rewardText.gameObject;
  }
  foreach(GameObject go in this.coinsGOs) {
   if(go != null) {
    go.SetActive(false);
   }
  }
  if(rewardGo) {
   rewardGo.SetActive(false);
  }
  if(enable) {
   int coinAmount = this.poisTreasureCardReward.coinRewardAmount;
   // Picks one of three coin piles: up to 500, 501 to 1000, or more; e.g. 800 shows the middle
   // pile. coinsGOs needs at least three entries.
   if(coinAmount <= 500) {
    this.coinsGOs[0].SetActive(true);
   }else if(coinAmount <= 1000) {
    this.coinsGOs[1].SetActive(true);

   }else {
    this.coinsGOs[2].SetActive(true);

   }
   if(rewardGo) {
    rewardGo.SetActive(true);
   }
  }
 }

 private void EnableLevelBoosterGO(bool enable) {
  foreach(GameObject go in this.boosterGOs) {
   if(go != null) {
    go.SetActive(false);
   }
  }
  if(enable) {
   // Booster types map to boosterGOs slots 0 to 8 in this order; any other type shows no booster
   // icon.
   switch(this.levelBoosterType) {
    case PowerUp.PowerUpType.DynamiteDiffuser:
     this.boosterGOs[0].SetActive(true);
     break;
    case PowerUp.PowerUpType.MoreTime:
     this.boosterGOs[1].SetActive(true);
     break;
    case PowerUp.PowerUpType.Hook:
     this.boosterGOs[2].SetActive(true);
     break;
    case PowerUp.PowerUpType.SunShine:
     this.boosterGOs[3].SetActive(true);
     break;
    case PowerUp.PowerUpType.MagicEye:
     this.boosterGOs[4].SetActive(true);
     break;
    case PowerUp.PowerUpType.TouristMap:
     this.boosterGOs[5].SetActive(true);
     break;
    case PowerUp.PowerUpType.ShowNTell:
     this.boosterGOs[6].SetActive(true);
     break;
    case PowerUp.PowerUpType.WaveBreaker:
     this.boosterGOs[7].SetActive(true);
     break;
    case PowerUp.PowerUpType.ASongOfIceAndFire:
     this.boosterGOs[8].SetActive(true);
     break;
   }
  }
 }

 public void AwardTreasureCardContent() {
  UpdateMgr.Inst.StartSequence(this.DoAwardTreasureCardContent(), SequenceType.Normal, true);
 }

 private IEnumerator DoAwardTreasureCardContent() {
  yield return null;


 }

 /// <summary>
 /// Uses the day colour unless the time is night or sunset. Writing sharedMaterial changes the
 /// material shared by every renderer that uses it, not just this card.
 /// </summary>
 public void ColorTimeOfDay(TimeOfDay timeOfDay) {
  var col = this.dayColor;
  if(timeOfDay == TimeOfDay.night) {
   col = this.nightColor;
  }else if(timeOfDay == TimeOfDay.sunset) {
   col = this.sunsetColor;
  }
  this.frontRenderer.sharedMaterial.color = col;
 
  // The blue cap applies only to the back renderer.
  if(SeasonalController.Inst && SeasonalController.Inst.season == "Christmas" && col.b > 1.4f) {
   col.b = 1.4f;//fix for snow on christmas
  }
  this.backRenderer.sharedMaterial.color = col;
 
 }


 public void PuffUp() {
  UpdateMgr.Inst.StartSequence(DoPuffUp(), SequenceType.Normal, true);
 }

 /// <summary>
 /// Scales the card to 1.4 times its size and shifts it -0.2 on local z, in steps of six times
 /// RealTime.DeltaTime. It then returns at half that rate, so the way back takes twice as long.
 /// </summary>
 private IEnumerator DoPuffUp() {
  var origLocalScale = this.gameObject.transform.localScale;
  var origLocalPos = this.gameObject.transform.localPosition;
  var puffUpScale = origLocalScale * 1.4f;
  var puffUpPos = origLocalPos + new Vector3(0, 0f, -0.2f);
  var trans = this.gameObject.transform;
  
  for(float t = 0f; t < 1f; t += RealTime.DeltaTime * 6) {
   trans.localScale = Vector3.Lerp(origLocalScale, puffUpScale, t);
   trans.localPosition = Vector3.Lerp(origLocalPos, puffUpPos, t);
   yield return null;
  }
  // Each phase snaps to its end value because its loop stops just short of t = 1.
  trans.localScale = Vector3.Lerp(origLocalScale, puffUpScale, 1f);
  trans.localPosition = Vector3.Lerp(origLocalPos, puffUpPos, 1f);
  for(float t = 0f; t < 1f; t += RealTime.DeltaTime * 3) {
   trans.localScale = Vector3.Lerp(puffUpScale, origLocalScale, t);
   trans.localPosition = Vector3.Lerp(puffUpPos, origLocalPos, t);
   yield return null;
  }
  trans.localScale = Vector3.Lerp(puffUpScale, origLocalScale, 1f);
  trans.localPosition = Vector3.Lerp(puffUpPos, origLocalPos, 1f);
 }

 /// <summary>
 /// Does nothing if the card is already face up. faceUp is set even without an animator, so the
 /// card then counts as revealed without animating.
 /// </summary>
 public void FlipToFaceUp() {
  if(this.faceUp) return;
  this.faceUp = true;
  if(animPlayer) {
   animPlayer.Action("Play_reveal");
   Jukebox.Inst.PlaySFX("SFX_cardPlace", UnityEngine.Random.Range(0.85f, 1.15f));
  }
 }
 
 public void PlayPoisTreasureCardDisplay() {
  UpdateMgr.Inst.StartSequence(DoPlayPoisTreasureCardDisplay(), SequenceType.Normal, true);
 }

 private IEnumerator DoPlayPoisTreasureCardDisplay() {

  yield return null;
 }


 public void PlayPoisTreasureCardVanish() {
  UpdateMgr.Inst.StartSequence(DoPlayPoisTreasureCardVanish(), SequenceType.Normal, true);
 }

 private IEnumerator DoPlayPoisTreasureCardVanish() {
  yield return null;
 }

 public void PlayGameEndAnim() {
  if(animPlayer) {
   animPlayer.Action("Play_losing2");
   Jukebox.Inst.PlaySFX("SFX_unDeal_lose", 1f);
  }
 }

 /// <summary>
 /// Unlike FlipToFaceUp, faceUp changes only when an animator is present.
 /// </summary>
 public void PlayInvalid() {
  if(this.animPlayer) {
   this.animPlayer.Action("Play_invalid");
   this.faceUp = true;
  }
 }

 public void PlaySkullDisplay(float startDelay = 0.5f) {
  UpdateMgr.Inst.StartSequence(DoPlaySkullDisplay(startDelay), SequenceType.Normal, true);
 }

 /// <summary>
 /// With an animator, this waits startDelay seconds, then plays the sound, the invalid animation
 /// and a puff. PuffUp runs as its own sequence, so this one does not wait for it.
 /// </summary>
 private IEnumerator DoPlaySkullDisplay(float startDelay = 0.5f) {
  if(this.animPlayer) {
   yield return WaitTimer.Wait(startDelay);
   Jukebox.Inst.PlaySFX("SFX_totemHeyaheya");
   this.animPlayer.Action("Play_invalid");
   PuffUp();
  }
  yield return null;
 }

 /// <summary>
 /// Turning the card face down again lets FlipToFaceUp reveal it another time.
 /// </summary>
 public void PlayFaceDownIntro2() {
  if(this.animPlayer) {
   this.animPlayer.Action("Play_intro2");
   this.faceUp = false;
  }
 }

 [System.Serializable]
 public class PoisTreasureCardReward  {
  public RewardType rewardType = RewardType.Coins;
  public int coinRewardAmount = 1000;
  
  /// <summary>
  /// The constructor's coin default is 0, while the field initializer and Reset use 1000.
  /// </summary>
  public PoisTreasureCardReward(RewardType rType, int cAmt = 0 ) {
   this.rewardType = rType;
   this.coinRewardAmount = cAmt;
  }

  public void Reset() {
   this.rewardType = RewardType.Coins;
   this.coinRewardAmount = 1000;
  }

  /// <summary>
  /// Count comes after the last real type, so its value equals the number of reward types.
  /// </summary>
  public enum RewardType {
   Coins, Wild, RedStarBooster, LevelBooster, End, RandomBooster, Freeplay, Giftbox, Aloha, Luau, FreeplayTimer, GEM, TRIBUTE_TIMER, VolcanoCard, Count
  }
 }
}
