using UnityEngine;

// Opens the players' feedback form (a Wufoo form) for the signed-in player.
public static class TriPeaksWufooFeedback
{
    public static string feedbackURL = "http://games.example/feedback";

    public static void ShowFeedback()
    {
        Application.OpenURL(feedbackURL + "?userId=" + System.Uri.EscapeDataString(PlayerData.GetPlayerData().userId));
    }
}
