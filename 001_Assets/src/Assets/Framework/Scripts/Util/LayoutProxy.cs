/*
 * At Awake, copies this object's transform onto a target when the device type and screen ratio
 * match its settings. Device type comes from RalteroApplication when it exists, otherwise from the
 * aspect ratio. Three ratio bands, split just above 4:3 and 3:2, can each be excluded. Applies
 * records that every check passed, whether or not a target is set.
 */
using UnityEngine;
using Raltero.Api;

public class LayoutProxy : MonoBehaviour
{
  [SerializeField]
  GameObject target;
  [SerializeField]
  bool onPhone;
  [SerializeField]
  bool onTablet;
  [SerializeField]
  bool recursive;
  [SerializeField]
  bool includeRotation;
  [SerializeField]
  bool onRatioSquare = true;
  [SerializeField]
  bool onRatioWide = true;
  [SerializeField]
  bool onRatioWider = true;
  [SerializeField]
  bool useLocalSpace = true;

  public bool Applies { get; private set; }

  void Awake()
  { 
    // Width over height: 1024x768 gives 1.333 and 1920x1080 gives 1.778.
    float ratio = (float)Screen.width / (float)Screen.height;
    float epsilon = 0.05f;
    if (RalteroApplication.Instance != null)
    {
      if (!onPhone && RalteroApplication.Instance.IsPhone)
      {
        return;
      }
      if (!onTablet && RalteroApplication.Instance.IsTablet)
      {
        return;
      }
    }
    else
    {
      // Without the application, a ratio above about 1.383 (4:3 plus 0.05) counts as a phone and a
      // ratio below it as a tablet.
      if (!onPhone && ratio > 4f/3f + epsilon)
      {
        return;
      }
      if (!onTablet && ratio < 4f/3f + epsilon)
      {
        return;
      }
    }

    // Bands: square below 1.383, wide from 1.383 to 1.55, wider above 1.55. A ratio exactly on a
    // boundary falls in no band and passes these checks.
    if (!onRatioSquare && ratio < 4f/3f + epsilon)
    {
      return;
    }
    if (!onRatioWide && ratio > 4f/3f + epsilon && ratio < 1.5f+epsilon)
    {
      return;
    }
    if (!onRatioWider && ratio > 1.5f + epsilon)
    {
      return;
    }

    Applies = true;
    if (target != null)
    {
      SetTarget(transform, target.transform);
    }
  }

  /// <summary>
  /// Scale is copied as localScale in both modes. Position, and rotation if enabled, are copied in
  /// local or world space.
  /// </summary>
  void SetTarget(Transform mine, Transform theirs)
  {
    theirs.localScale = mine.localScale;
    if (useLocalSpace)
    {
      theirs.localPosition = mine.localPosition;
      if (includeRotation)
      {
        theirs.localRotation = mine.localRotation;
      }
    }
    else
    {
      theirs.position = mine.position;
      if (includeRotation)
      {
        theirs.rotation = mine.rotation;
      }
    }

    if (recursive)
    {
      for (int i = 0; i < mine.childCount; i++)
      {
        var myChild = mine.GetChild(i);
        // Children are matched by name through Transform.Find, one level at a time. An unmatched
        // child is logged and its whole subtree is skipped.
        var theirChild = theirs.Find(myChild.name);
        if (theirChild == null)
        {
          RalteroApplication.LogWarning("LayoutProxy: Child " + myChild.name + " of " + mine.name + " does not match the target hierarchy!");
        }
        else
        {
          SetTarget(myChild, theirChild);
        }
      }
    }
  }
}
