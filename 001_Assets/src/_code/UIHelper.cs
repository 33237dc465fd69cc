// Text formats shared by the game's UI.
public static class UIHelper
{
    // seconds as m:ss
    public static string FormatTime(int seconds)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }
        return string.Format("{0:0}:{1:00}", seconds / 60, seconds % 60);
    }
}
