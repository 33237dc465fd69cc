/*
 * Places and animates Poi on the world map's level nodes, using one shared instance held in Inst.
 * ShowPoi and MovePoi reparent the controller's RectTransform under a level node, store it in
 * curLevelNode and start a sequence on UpdateMgr. ShowPoi puts Poi at defaultPos with a run-around
 * animation, starburst effects and a bark. MovePoi shrinks the chest, arcs Poi from where it was
 * to the node's anchor, then regrows the chest and restarts the effects. ShowFtue runs a one-time
 * tutorial arrow and dialog, and interruptPreGame stays true while it is up. Start must run before
 * either show path, because both use rectTransform.
 */
using Ixviro.V1_1;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static TriPeaksGetAways;

public class PoiIslandController : AutoUnparentOnPrefabInstanceUnload {

 public static PoiIslandController Inst;

 /// <summary>
 /// Keeps the first instance as Inst; any later instance only logs a warning and is never stored.
 /// </summary>
 private void Awake(){
  if(Inst == null){
   Inst = this;
  }else{
   Debug.LogWarning("There is already an instance of Poi Island Controller!");
  }
 }

 private void OnDestroy(){
  // Clears Inst only when this object owns it, so destroying a duplicate leaves the live instance
  // reachable.
  if(Inst == this) Inst = null;
 }

 public string dialogTitle = "Poi's Buried Treasure";
 public string dialogMsg = "Poi shows up on the map when he finds buried treasure. Get to him to collect what he found!";
 public Vector3 defaultScaling;
 public Vector3 defaultPos;
 /// <summary>
 /// Extra height added above defaultPos when MovePoi places Poi with no previous node, so the first
 /// jump drops in from above.
 /// </summary>
 public float initialJumpHeight = 500f;
 public string jumpStartAnimName = "jumpVertically3";
 public string jumpMidAnimName = "jumpLanding";
 public string jumpEndAnimName = "idle2";
 public AnimationPlayer animationPlayer;
 public ImageColorOscFX[] starburstFX;
 public SpriteRenderer chestSpriteRenderer;
 public Sprite dialogImgSprite;
 public Material dialogImgSpriteMat;
 public float dialogImgScale;
 public float dialogImgDeltaY;
 private RectTransform rectTransform;
 private Vector3 chestScale;

 [NonSerialized]
 public TikiLevelNode curLevelNode;
 /// <summary>
 /// Fractions of jump progress, from 0 to 1, at which DoMovePoi changes animation: passing
 /// jumpStartPercentage plays jumpStartAnimName, and passing jumpMidPercentage plays
 /// jumpMidAnimName.
 /// </summary>
 public float jumpStartPercentage;
 public float jumpMidPercentage = 0.6f;
 public float jumpEndWaitTime = 0.2f;
 public float jumpHeight = 200f;
 /// <summary>
 /// Bounds passed to MathUtil.RescaleClamped in DoMovePoi, which maps the squared start offset from
 /// minDistance..maxDistance onto minJumpTime..maxJumpTime seconds.
 /// </summary>
 public float minJumpTime = 0.5f;
 public float maxJumpTime = 1.5f;
 public float minDistance = 5f;
 public float maxDistance = 100f;
 public bool interruptPreGame;
 private void Start()
{
  rectTransform = GetComponent<RectTransform>();
 }

 /// <summary>
 /// Forgets the current node, so the next ShowPoi or MovePoi treats placement as first-time. Also
 /// hides the animated character.
 /// </summary>
 public void ExitToWorldMap() {
  curLevelNode = null;
  animationPlayer.gameObject.SetActive(false);
 }

 public void ShowPoisTreasureDialog() {
  GenericDialog.Inst.Alert(Text.Inst.TranslateIfContains(this.dialogTitle), Text.Inst.TranslateIfContains(this.dialogMsg), Text.Inst.TranslateIfContains("ok"), null, DialogType.DIALOG, this.dialogImgSprite, this.dialogImgScale, this.dialogImgDeltaY, this.dialogImgSpriteMat, null);
 }
 
 public void Hide(){
  if(this.gameObject.activeSelf){
   this.gameObject.SetActive(false);
  }
 }

 /// <summary>
 /// With no node this hides the character and returns null instead of a handle. Otherwise the
 /// handle completes once ShowPoi's own sequence has finished.
 /// </summary>
 public CoroutineHandle Show(TikiLevelNode levelNode_){
  if(levelNode_ == null) {
   this.animationPlayer.gameObject.SetActive(false);
   Debug.LogError("level node is null");
   return null;
  }
  return UpdateMgr.Inst.StartSequence(DoShow(levelNode_), SequenceType.Normal, true);
 }

 private IEnumerator DoShow(TikiLevelNode levelNode_) {
  var movingPoi = this.ShowPoi(levelNode_);

  while(movingPoi != null && !movingPoi.IsDone) {
   yield return null;
  }
 }

 public CoroutineHandle ShowFtue() {
  return UpdateMgr.Inst.StartSequence(this.DoShowFtue(), SequenceType.Normal, true);
 }

 private IEnumerator DoShowFtue(){
  var pData = PoisTreasurePlayerData.Inst;
  // The persisted flag is set and flushed before anything is shown, so the tutorial runs at most
  // once even if it is cut short.
  if(pData.tutorialPopUpShown.Data) {
   yield break;
  }
  pData.tutorialPopUpShown.Data = true;
  pData.Flush();
  this.interruptPreGame = true;
  // Points the tutorial arrow at Poi's local origin at double size, then waits two seconds before
  // opening the dialog.
  TriPeaksTutorial.Inst.ShowArbitraryArrowLocalPos(this.animationPlayer.gameObject.transform, Vector3.zero, new Quaternion(), new Vector3(2f, 2f, 1f));
  yield return WaitTimer.Wait(2f);
  var dialogCoro = GenericDialog.Inst.Alert(this.dialogTitle, this.dialogMsg, "OK", null, DialogType.DIALOG, this.dialogImgSprite, this.dialogImgScale, this.dialogImgDeltaY, this.dialogImgSpriteMat, null);
  // Polls each frame until the dialog is dismissed; the arrow stays up two more seconds before
  // interruptPreGame is released.
  while(!dialogCoro.IsDone) {
   yield return null;
  }
  yield return WaitTimer.Wait(2f);
  TriPeaksTutorial.Inst.HideArrow();
  this.interruptPreGame = false;
 }

 public CoroutineHandle ShowPoi(TikiLevelNode levelNode_){
  // Marks Poi as placed in the shared config, which stops PoisTreasure from recalculating the
  // location and lets ShouldShowPoiOnMap pass.
  TripeaksGlobals.Inst.poisTreasureConfig.PoisTreasureActiveOnMap = true;

  if(!this.gameObject.activeSelf)
   this.gameObject.SetActive(true);
  if(!this.animationPlayer.gameObject.activeSelf)
   this.animationPlayer.gameObject.SetActive(true);

  // Transform.SetParent keeps the world position, so until DoShowPoi runs, the anchored position
  // is measured from the new node.
  this.rectTransform.SetParent(levelNode_.GetComponent<RectTransform>());
  this.rectTransform.localRotation = Quaternion.identity;

  if(this.curLevelNode == null){
   this.rectTransform.anchoredPosition3D = this.defaultPos;
  }
  this.curLevelNode = levelNode_;
  return UpdateMgr.Inst.StartSequence(this.DoShowPoi(), SequenceType.Normal, true);
 }

 private IEnumerator DoShowPoi() {

  this.rectTransform.localScale = this.defaultScaling;

  this.rectTransform.anchoredPosition3D = this.defaultPos;

  this.rectTransform.localScale = this.defaultScaling;

  PlayPoiRunAround();
  ShowStarburstFX();

  // Random.Range(0, 2) yields 0 or 1 with even odds: 1 plays the slow bark and 0 the fast one.
  Jukebox.Inst.PlaySFX((UnityEngine.Random.Range(0, 2) != 1) ? "SFX_dogBarkFast" : "SFX_dogBarkSlow");

  yield return null;
 }


 public CoroutineHandle MovePoi(TikiLevelNode levelNode_){
  if(!this.gameObject.activeSelf)
   this.gameObject.SetActive(true);
  if(!this.animationPlayer.gameObject.activeSelf)
   this.animationPlayer.gameObject.SetActive(true);

  // With a null node the parent is left unchanged, and the method then warns and returns null
  // below without starting a jump.
  if(levelNode_ != null && levelNode_.GetComponent<RectTransform>() != null){
   this.rectTransform.SetParent(levelNode_.GetComponent<RectTransform>());
  }
  this.rectTransform.localRotation = Quaternion.identity;


  // On first placement the jump starts initialJumpHeight above defaultPos. Otherwise Poi starts
  // where it sat under the previous node, now expressed relative to the new one.
  if(this.curLevelNode == null){
   this.rectTransform.anchoredPosition3D = this.defaultPos + new Vector3(0,this.initialJumpHeight,0);
  }
  if(levelNode_ != null)
   this.curLevelNode = levelNode_;
  else {
   TPL.Warn("levelNode_ == null when it shouldn't be, maybe asset unload?", TPL.Topic.NONE);
   return null;
  }
  return UpdateMgr.Inst.StartSequence(this.DoMovePoi(), SequenceType.Normal, true);
 }


 private IEnumerator DoMovePoi()
 {
  this.rectTransform.localScale = this.defaultScaling;

  // The offset from the new node's anchor drives the duration. Its squared length, not its length,
  // is compared with the distance bounds, so an offset of (6, 8) already gives 100, the default
  // maxDistance.
  Vector2 startPos = this.rectTransform.anchoredPosition;
  float dist = startPos.SqrMagnitude();
  float jumpTime = MathUtil.RescaleClamped(
   dist,
   this.minDistance,
   this.maxDistance,
   this.minJumpTime,
   this.maxJumpTime
   );
  float inv = 1f / jumpTime;
  JumpingState jumpState = JumpingState.START;

  this.HideStarburstFX();

  // The chest shrink finishes before the jump starts; it also records the chest scale that
  // ShowChest later restores.
  CoroutineHandle chestCoro = HideChest();
  while(!chestCoro.IsDone) {
   yield return null;
  }
  // f grows by frame time divided by jumpTime, so it reaches 1 after about jumpTime seconds. The
  // position is a straight lerp toward the anchor plus a sine arc that peaks at jumpHeight when f
  // is 0.5, e.g. 200 units up halfway with the default.
  for(float f = 0; f < 1f; f += Time.deltaTime * inv){
   Vector2 lerpVec = Vector2.Lerp(startPos, Vector2.zero, f);
   float curJumpHeight = this.jumpHeight * Mathf.Sin(f * Mathf.PI);
   lerpVec.y += curJumpHeight;
   this.rectTransform.anchoredPosition = lerpVec;
   
   // Each state is entered once and in order, so each animation fires on the first frame past its
   // threshold. With jumpStartPercentage at 0, the start animation begins on the second frame,
   // because f is 0 on the first.
   if(jumpState == JumpingState.START && f > this.jumpStartPercentage)
   {
    jumpState = JumpingState.MIDDLE;
    this.animationPlayer.BlendTo(this.jumpStartAnimName);
   }else if (jumpState == JumpingState.MIDDLE && f > this.jumpMidPercentage){
    jumpState = JumpingState.END;
    this.animationPlayer.BlendTo(this.jumpMidAnimName);
   }
   yield return null;
  }

  // The loop stops short of f = 1, so Poi is snapped to the end point; sin(PI) is effectively
  // zero, which leaves it at the node's anchor.
  Vector2 lerpVec2 = Vector2.Lerp(startPos, Vector2.zero, 1f);
  float curJumpHeight2 = this.jumpHeight * Mathf.Sin(1f * Mathf.PI);
  lerpVec2.y += curJumpHeight2;
  this.rectTransform.anchoredPosition = lerpVec2;
  // The landing pose holds for jumpEndWaitTime before the idle animation, the chest and the
  // effects return.
  yield return WaitTimer.Wait(this.jumpEndWaitTime);
  this.animationPlayer.BlendTo(this.jumpEndAnimName);
  this.ShowChest();
  this.ShowStarburstFX();
 }

 public void ShowStarburstFX() {
  // Null entries in starburstFX are skipped here and in HideStarburstFX.
  foreach(ImageColorOscFX fx in this.starburstFX) {
   if(fx != null)
    fx.ShowFX();
  }
 }
 public void HideStarburstFX() {
  foreach(ImageColorOscFX fx in this.starburstFX) {
   if(fx != null)
    fx.HideFX();
  }
 }

 /// <summary>
 /// The chest is only rescaled, never deactivated; without a chest renderer the sequence ends at
 /// once.
 /// </summary>
 public CoroutineHandle ShowChest() {
  return UpdateMgr.Inst.StartSequence(DoShowChest(), SequenceType.Normal, true);
 }

 private IEnumerator DoShowChest() {
  if(this.chestSpriteRenderer != null) {
   var rectTransform = this.chestSpriteRenderer.GetComponent<RectTransform>();
   // t grows by twice RealTime.DeltaTime, so the grow takes about half a second and then snaps to
   // exactly chestScale.
   for(float t = 0; t < 1f; t += RealTime.DeltaTime * 2f) {
    rectTransform.localScale = Vector3.Lerp(Vector3.zero, this.chestScale, t);
    yield return null;
   }
   rectTransform.localScale = Vector3.Lerp(Vector3.zero, this.chestScale, 1f);
  }
 }

 public CoroutineHandle HideChest() {
  return UpdateMgr.Inst.StartSequence(DoHideChest(), SequenceType.Normal, true);
 }

 private IEnumerator DoHideChest() {
  if(this.chestSpriteRenderer != null) {
   var rectTransform = this.chestSpriteRenderer.GetComponent<RectTransform>();
   // Stores the chest's current scale before shrinking it, so DoShowChest can grow it back to the
   // same size.
   this.chestScale = rectTransform.localScale;
   for(float t = 0; t < 1f; t += RealTime.DeltaTime * 2f) {
    rectTransform.localScale = Vector3.Lerp(this.chestScale, Vector3.zero, t);
    yield return null;
   }
   rectTransform.localScale = Vector3.Lerp(this.chestScale, Vector3.zero, 1f);
  }
 }

 private string GetRandomIdleAnimationName() {
  // The integer overload of Random.Range excludes the upper bound, so this returns idle1 or idle2.
  int rand = UnityEngine.Random.Range(1,3);
  return "idle" + rand;
 }

 private CoroutineHandle PlayPoiRunAround() {
  return UpdateMgr.Inst.StartSequence(this.DoPlayPoiRunAround(), SequenceType.Normal, true);
 }

 private IEnumerator DoPlayPoiRunAround()
 {
  // Plays the run-around animation for four seconds, then settles into a random idle; without an
  // animation player nothing happens.
  if (animationPlayer)
  {
   animationPlayer.BlendTo("runAroundTreasure");
   yield return WaitTimer.Wait(4f);
   animationPlayer.BlendTo(GetRandomIdleAnimationName());
  }
 }

 /// <summary>
 /// Tracks which jump animation DoMovePoi has already triggered.
 /// </summary>
 private enum JumpingState {
  START,
  MIDDLE,
  END
 }
}
