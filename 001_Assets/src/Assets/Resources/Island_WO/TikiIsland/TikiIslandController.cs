/*
 * Places and animates a character on island level nodes. Show reads whether the node's unlock
 * animation has already played and passes that to MoveTiki. MoveTiki reparents the character to
 * the target node and decides whether it should jump. DoMoveTiki then either snaps to defaultPos
 * or runs a timed arc, switching the jump animations by progress, and finally plays an idle or
 * dance animation and notifies the node. curLevelNode is the shared state: while it is null, the
 * next move drops from the sky.
 */
using System.Collections;
using Ixviro.V1_1;
using UnityEngine;

public class TikiIslandController : AutoUnparentOnPrefabInstanceUnload
{
  private RectTransform rectTransform;
  public static TikiIslandController Inst;
  public Vector3 defaultScaling;
  public Vector3 defaultPos;
  public AnimationPlayer animationPlayer;

  public float jumpHeight = 200f;
  public float jumpStartEndPercentage = 0.3f;
  public float jumpMidEndPercentage = 0.7f;
  public string jumpStartAnimName;
  public string jumpMidLeftAnimName;
  public string jumpMidRightAnimName;
  public string jumpEndAnimName;
  public float minJumpTime = 0.5f;
  public float maxJumpTime = 2f;
  public float minDistance = 5f;
  public float maxDistance = 100f;

  public float jumpFinishWaitTime = 0.3f;

  public float initialJumpHeight = 500f;

  public TikiLevelNode curLevelNode;

  private void Awake()
  {
    // The first instance to wake becomes Inst; later ones only log a warning and stay alive.
    if (Inst == null)
    {
      Inst = this;
    }
    else
    {
      Debug.LogWarning("There is already an instance of Tiki Island Controller!");
    }
  }

  private void OnDestroy()
  {
    if (Inst == this)
    {
      Inst = null;
    }
  }


	private void Start()
  {
    // MoveTiki and DoMoveTiki use this cached RectTransform, so they expect Start to have run
    // first.
    rectTransform = GetComponent<RectTransform>();
  }

  public void ExitToWorldMap()
  {
    // Clearing the node makes the next MoveTiki drop the character from initialJumpHeight above
    // its default spot.
    curLevelNode = null;
    animationPlayer.gameObject.SetActive(false);
  }

  public CoroutineHandle Show(TikiLevelNode levelNode_, bool alwaysDropFromSky = false)
  {
    if (levelNode_ == null)
    {
      animationPlayer.gameObject.SetActive(false);
      Debug.LogError("level node is null");
      return null;
    }

    return UpdateMgr.Inst.StartSequence(DoShow(levelNode_, alwaysDropFromSky), SequenceType.Normal);
  }

  private IEnumerator DoShow(TikiLevelNode levelNode_, bool alwaysDropFromSky)
  {
    IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetIslandInfoThroughLevelNum(levelNode_.IslandCtrl.trackID, levelNode_.LevelNum, true);
    // The unlock-played flag becomes needToWaitAfterMoving_, which decides whether the
    // jumpFinishWaitTime pause runs after landing.
    var movingTiki = MoveTiki(levelNode_, islandInfo.IsLevelUnlockAnimationPlayed(levelNode_.LevelNum), alwaysDropFromSky);
    while (movingTiki != null && !movingTiki.IsDone)
    {
      yield return null;
    }
  }

  public CoroutineHandle MoveTiki(TikiLevelNode levelNode_, bool needToWaitAfterMoving_ = true, bool alwaysDropFromSky = false)
  {
    if (!animationPlayer.gameObject.activeSelf)
    {
      animationPlayer.gameObject.SetActive(true);
    }

    // SetParent keeps the world position, so anchoredPosition becomes the offset from the new node
    // and serves as the jump's start point.
    rectTransform.SetParent(levelNode_.GetComponent<RectTransform>());
    rectTransform.localRotation = Quaternion.identity;

    bool shouldJump = false;
    // No current node or a forced drop starts 500 units above defaultPos; a different level jumps
    // and notifies the old node first; the same level just snaps.
    if (curLevelNode == null || alwaysDropFromSky)
    {
      rectTransform.anchoredPosition3D = defaultPos + new Vector3(0f, initialJumpHeight, 0f);
      shouldJump = true;
    }
    else if (curLevelNode.LevelNum != levelNode_.LevelNum)
    {
      shouldJump = true;
      curLevelNode.OnTikiJumpFromMe();
    }
    curLevelNode = levelNode_;

    return UpdateMgr.Inst.StartSequence(DoMoveTiki(shouldJump, needToWaitAfterMoving_));
  }

  private IEnumerator DoMoveTiki(bool withJumpAnimation, bool needToWaitAfterJump_)
  {
    if (!withJumpAnimation)
    {
      rectTransform.anchoredPosition3D = defaultPos;
      rectTransform.localScale = defaultScaling;
      animationPlayer.BlendTo(GetRandomIdleOrDanceAnimationName());
      yield break;
    }

    rectTransform.localScale = defaultScaling;
    Vector2 startPos = rectTransform.anchoredPosition;

    // This is the squared length of the start offset, so an offset of (30, 40) gives 2500, not 50.
    float dist = (startPos).sqrMagnitude;
    float jumpTime = MathUtil.RescaleClamped(dist, minDistance, maxDistance, minJumpTime, maxJumpTime);

    // f grows by deltaTime / jumpTime per frame; with jumpTime 0.5, a 0.02 s frame adds 0.04.
    float inv = 1f / jumpTime;
    animationPlayer.BlendTo(jumpStartAnimName);
    bool isJumpingToLeft = startPos.x > 0;
    JumpingState jumpState = JumpingState.START;
    for (float f = 0f; f < 1f; f += Time.deltaTime * inv)
    {
      Vector2 lerpVec = Vector2.Lerp(startPos, defaultPos, f);
      // The sine bump is zero at both ends and peaks at f = 0.5, at 200 units by default.
      float curJumpHeight = jumpHeight * Mathf.Sin(f * Mathf.PI);
      lerpVec.y += curJumpHeight;

      rectTransform.anchoredPosition = lerpVec;

      // Each phase switches once and at most once per frame: start until f passes 0.3, mid until
      // 0.7, then end.
      if (jumpState == JumpingState.START && f > jumpStartEndPercentage)
      {
        jumpState = JumpingState.MIDDLE;
        animationPlayer.BlendTo(isJumpingToLeft ? jumpMidLeftAnimName : jumpMidRightAnimName);
      }
      else if (jumpState == JumpingState.MIDDLE && f > jumpMidEndPercentage)
      {
        jumpState = JumpingState.END;
        animationPlayer.BlendTo(jumpEndAnimName);
      }

      yield return null;
    }

    // The loop exits before f reaches 1, so the exact final position and scale are set here.
    rectTransform.anchoredPosition = defaultPos;
    rectTransform.localScale = defaultScaling;

    Jukebox.Inst.PlaySFX("SFX_jump_land");

    if (needToWaitAfterJump_)
    {
      yield return WaitTimer.Wait(jumpFinishWaitTime);
    }

    animationPlayer.BlendTo(GetRandomIdleOrDanceAnimationName());
    if (curLevelNode != null)
    {
      curLevelNode.OnTikiJumpOnMe();
    }
  }

  private enum JumpingState
  {
    START,
    MIDDLE,
    END,
  }

  private string GetRandomIdleOrDanceAnimationName()
  {
    if (Random.Range(0, 2) >= 1) //50% chance of playing a random dance animation
    {
      return "dance" + Random.Range(2, 7); //all animation names are between dance2 and dance6
    }
    else
    {
      // The integer upper bound is exclusive, so 1 gives "idle" and 2 gives "idle2", each a
      // quarter of all picks.
      int animationToPlay = Random.Range(1, 3);
      string idleSuffix = (animationToPlay == 1) ? string.Empty : animationToPlay.ToString(); // string between idle and idle2
      return "idle" + idleSuffix; 
    }
  }
}
