/*
 * Colour helpers that change a copy of the struct. WithAlpha replaces alpha, and Lighten moves
 * each RGB channel toward 1 by pct, so pct 0.5 turns 0.2 into 0.6.
 */
using UnityEngine;

public static class ColorExtensions
{
  public static Color WithAlpha(this Color c, float a)
  {
    c.a = a;
    return c;
  }

  public static Color Lighten(this Color c, float pct)
  {
    c.r = Mathf.Lerp(c.r, 1f, pct);
    c.g = Mathf.Lerp(c.g, 1f, pct);
    c.b = Mathf.Lerp(c.b, 1f, pct);
    return c;
  }
}
