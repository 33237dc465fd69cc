/// <summary>
/// String helpers. IndexNotOf gives the index of the first character not in find, measured as how
/// much TrimStart removes; a string made only of those characters returns its length. ParsePercent
/// reads "50%" as 0.5, a bare value above 1 such as "50" as 0.5, and "0.5" as 0.5. Shuffle swaps
/// characters with a Fisher-Yates loop, using a new System.Random on each call.
/// </summary>
public static class StringExtensions
{
  public static int IndexNotOf(this string str, char[] find)
  {
    return str.Length - str.TrimStart(find).Length;
  }

  public static string Repeat(this string str, int times)
  {
    string ret = string.Empty;
    for (int i = 0; i < times; i++)
    {
      ret += str;
    }
    return ret;
  }

  public static float ParsePercent(this string str)
  {
    int pctLoc = str.IndexOf('%');
    if (pctLoc == -1)
    {
      float temp = float.Parse(str);
      return temp > 1f ? temp * 0.01f : temp;
    }
    float temp2 = float.Parse(str.Substring(0, pctLoc));
    return temp2 * 0.01f;
  }

  public static string Shuffle(this string str)
  {
    char[] array = str.ToCharArray();
    System.Random rng = new System.Random();
    int n = array.Length;
    while (n > 1)
    {
      int k = rng.Next(n--);
      char temp = array[n];
      array[n] = array[k];
      array[k] = temp;
    }
    return new string(array);
  }
}
