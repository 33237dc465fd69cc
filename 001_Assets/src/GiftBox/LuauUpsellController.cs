/*
 * Panel that promotes VIP. When the VIP timer has run out it shows the upsell text and a start
 * button; otherwise it shows a live countdown to the VIP end time and an add-more-time button.
 * Initialize picks the layout and, in the countdown case, starts UpdateTimer, which switches the
 * panel to the expired layout on its own once the time reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class LuauUpsellController : MonoBehaviour
{
    public UnityEngine.UI.Text luauUpsellText;
    public UnityEngine.UI.Text luauTimerText;
    public UnityEngine.UI.Text activationBtnText;
    public GameObject timerObj;

    public void Initialize()
    {
        if(!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        bool isInitialQualifier = VIPMainController.Inst.HasVIPTimerExpired();
        if (isInitialQualifier)
        {
            timerObj.SetActive(false);
            luauUpsellText.gameObject.SetActive(true);
            activationBtnText.text = Text.Inst.TranslateIfContains("vip_start_vip");
        }
        else
        {
            timerObj.SetActive(true);
            luauUpsellText.gameObject.SetActive(false);
            activationBtnText.text = Text.Inst.TranslateIfContains("vip_add_more_time");
            UpdateMgr.Inst.StartSequence(gameObject, UpdateTimer(), SequenceType.Normal, true, false);            
        }                
    }
    IEnumerator UpdateTimer()
    {
        // The end time is read once, so a later change to the VIP expiry is only picked up by a
        // new UpdateTimer started from Initialize.
        DateTime endTimerDateTime = VIPSyncNamespace.Inst.GetVIPExpirationTime;

        while(true)
        {
            TimeSpan diff = endTimerDateTime - CurrentTime.Now();
            if (diff.TotalSeconds > 0)
            {
                if (diff.TotalHours > 24)
                {          
                    // More than 24 hours shows whole days rounded up: 25 hours is about 1.04 days
                    // and shows as 2 days.
                    luauTimerText.text = (int)Math.Ceiling(diff.TotalDays) + " days ";
                }
                else
                {
                    // Otherwise it shows H:MM:SS from the time components; 3 hours 5 minutes 9
                    // seconds shows as 3:05:09.
                    luauTimerText.text = string.Format("{0:0}:{1:00}:{2:00}", diff.Hours, diff.Minutes, diff.Seconds);
                }
            }
            else
            {
                // At zero or below, the panel switches to the expired layout, the same one
                // Initialize uses, and the loop ends.
                timerObj.SetActive(false);
                luauUpsellText.gameObject.SetActive(true);
                activationBtnText.text = Text.Inst.TranslateIfContains("vip_start_vip");
                yield break;
            }

            yield return 1f;
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
