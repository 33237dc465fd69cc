/*
 * Tweens the alpha of a GameObject and every descendant to one value over one duration, and
 * reports completion through a callback kept in a shared field. Only the root's tween gets the
 * finish handler, so the callback fires once per fade, and a fade started before the previous one
 * finishes replaces the stored callback.
 */
using System;
using UnityEngine;
 
class FadeTarget
{
  /// <summary>
  /// Fades an object with all its children objects.
  /// </summary>
  GameObject target;
  Action<GameObject> onComplete;
 
  public FadeTarget(GameObject target)
  {
    this.target = target;
  }
  /// <summary>
  /// Begins an alpha tween on this object, then recurses depth-first into each child.
  /// </summary>
  private static void TweenRecursively(GameObject target, float duration, float alpha)
  {
    TweenAlpha.Begin(target, duration, alpha);
    foreach (Transform item in target.transform)
      TweenRecursively(item.gameObject, duration, alpha);
  }
 
  public void FadeOut(float duration, bool disableOnComplete, Action<GameObject> onComplete)
  {
    this.onComplete = onComplete;
 
    foreach (Transform item in target.transform)
      TweenRecursively(item.gameObject, duration, 0.0f);
 
    var tween = TweenAlpha.Begin(target, duration, 0.0f);
 
    if (disableOnComplete)
      tween.onFinished = OnFadeCompleteWithDisable;
    else
      tween.onFinished = OnFadeComplete;
  }
 
  public void FadeIn(float duration, Action<GameObject> onComplete)
  {
    this.onComplete = onComplete;
 
    if (!target.activeSelf)
      target.SetActive(true);
 
    foreach (Transform item in target.transform)
      TweenRecursively(item.gameObject, duration, 1.0f);
 
    var tween = TweenAlpha.Begin(target, duration, 1.0f);
    tween.onFinished = OnFadeComplete;
  }
  
  public void FadeIn(float duration)
  {
	  FadeIn(duration, null);
  }
 
  public virtual void OnFadeComplete(UITweener tween)
  {
    if (onComplete != null)
      onComplete(target);
  }
 
  /// <summary>
  /// Deactivates before invoking the callback, so the callback already sees the target inactive.
  /// </summary>
  public void OnFadeCompleteWithDisable(UITweener tween)
  {
    target.SetActive(false);
    OnFadeComplete(tween);
  }
}
