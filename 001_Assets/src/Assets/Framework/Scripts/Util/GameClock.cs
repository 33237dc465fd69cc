/*
 * Holds a global pause flag and raises OnPaused on every assignment, even when the value is
 * unchanged. It also supplies coroutines that take the flag into account. WaitForSeconds counts
 * only time that passes while unpaused. WaitUntilSeconds waits the full time regardless and then
 * holds while paused.
 */
using System;
using System.Collections;
using UnityEngine;

public static class GameClock
{
  private static bool _paused;

  public static event Action<bool> OnPaused;

  public static bool Paused {get {return _paused;} 
    set {
      _paused = value;
      if (OnPaused!=null)
      {
        OnPaused(_paused);
      }
    }
  }

  public static IEnumerator WaitForSeconds(float time)
  {
    float lastTime = Time.time;
    float elapsed = 0;
    while (elapsed < time)
    {
      if (!Paused)
      {
        // Time since the previous check counts only if Paused is false at this check, so paused
        // frames add nothing.
        elapsed += (Time.time - lastTime);
      }
      lastTime = Time.time;

      yield return new WaitForEndOfFrame();
    }
  }

  public static Coroutine WaitForSeconds(MonoBehaviour mb, float time)
  {
    return mb.StartCoroutine(WaitForSeconds(time));
  }

  public static IEnumerator WaitUntilSeconds(float time)
  {
    // new here builds Unity's WaitForSeconds, which ignores Paused, so pausing can only extend the
    // wait past its end.
    yield return new WaitForSeconds(time);
    while (Paused)
    {
      yield return new WaitForEndOfFrame();
    }
  }

  public static Coroutine WaitUntilSeconds(MonoBehaviour mb, float time)
  {
    return mb.StartCoroutine(WaitUntilSeconds(time));
  }
}
