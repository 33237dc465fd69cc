using System;
using System.Collections;
using UnityEngine;

// The countdown of the VIP time left, on the VIP main screen.
public class VIPTimerController : MonoBehaviour
{
    public static VIPTimerController Inst;

    public UnityEngine.UI.Text timerText;

    private CoroutineHandle timerCoroutine;

    void Awake()
    {
        Inst = this;
    }

    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }
    }

    public void StartTimer()
    {
        if (timerCoroutine != null)
        {
            UpdateMgr.InstGuaranteed.StopSequence(timerCoroutine, true);
        }
        timerCoroutine = UpdateMgr.InstGuaranteed.StartSequence(gameObject, UpdateTimer(), SequenceType.RealTime, true, false);
    }

    private IEnumerator UpdateTimer()
    {
        while (true)
        {
            TimeSpan diff = VIPSyncNamespace.Inst.GetVIPExpirationTime - CurrentTime.Now();
            if (diff.TotalSeconds <= 0.0)
            {
                timerText.text = Text.Inst["vip_benefits_off"];
                timerCoroutine = null;
                yield break;
            }

            timerText.text = string.Format("{0:0}:{1:00}:{2:00}", (int)diff.TotalHours, diff.Minutes, diff.Seconds);
            yield return 0.5f;
        }
    }
}
