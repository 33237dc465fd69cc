/*
 * Shows a countdown to the end of freeplay on the pre-game screen each time UpdateTimer is called.
 * It does nothing while the pre-game screen is missing or hidden. Once the stored end time has
 * expired, it hides its panel and asks the pre-game screen to refresh itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreGameFreeplayTimer : MonoBehaviour
{

    public UnityEngine.UI.Text remainingTimeText;

    public GameObject panel;

    public void UpdateTimer()
    {
        if (TriPeaksPreGame.Inst == null || !TriPeaksPreGame.Inst.IsShowing()) 
        {
            return;
        }

        if (TimerSyncData.Inst.IsTimerExpired(TimerSyncData.Inst.freeplayEndTime.Data)) {
            panel.SetActive(false);
            TriPeaksPreGame.Inst.UpdatePreGameScreen();
            return;
        }

        panel.SetActive(true);
        System.DateTime dt = TimeUtils.GetDateTimeFromString(TimerSyncData.Inst.freeplayEndTime.Data, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
        // The end time is parsed as UTC, and the current time converted to local time is
        // subtracted from it.
        System.TimeSpan remainingTime = dt - CurrentTime.Now().ToLocalTime();
        // When no time remains, the text is left unchanged.
        if (remainingTime.TotalSeconds > 0)
        {
            // More than 24 hours shows whole days rounded up: 25.5 hours is about 1.06 days and
            // shows "2 days ".
            if (remainingTime.TotalHours > 24)
            {
                remainingTimeText.text = ((int)System.Math.Ceiling(remainingTime.TotalDays)) + " days ";
            }
            else
            {
                if (remainingTime.TotalMinutes > 60)
                {
                    remainingTimeText.text = string.Format("{0:0}:{1:00}:{2:00}", remainingTime.Hours, remainingTime.Minutes, remainingTime.Seconds);
                }
                else
                {
                    // The format uses only arguments 1 and 2, so under an hour shows mm:ss. Above
                    // an hour it shows h:mm:ss, such as 1:05:09.
                    remainingTimeText.text = string.Format("{1:00}:{2:00}", remainingTime.Hours, remainingTime.Minutes, remainingTime.Seconds);
                }
            }
                   
        }
        

    }
}
