using System.Collections;
using UnityEngine;

// Leaves the app after the stored data is written out.
public static class QuitGame
{
    public static IEnumerator Quit()
    {
        GamePrefs.FlushAll();
        yield return null;
        Application.Quit();
    }
}
