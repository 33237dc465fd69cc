/*
 * Drives a volcano animator from a club perks model. SetState picks an animator state from the
 * current event and the model's ignition, eruption and progress values. The wake animation plays
 * once per event id, recorded in PlayerPrefs. PlayTributeAnimation plays a trigger or state for
 * the tribute count, then returns to SetState with the cached model once the animator reaches its
 * finish state.
 */
using System.Collections;
using UnityEngine;

public class VolcanoUI : MonoBehaviour
{
    public Animator anim;
    public GameObject[] outlineGOs;

    private ClubPerksModel cachedPerks;

    public void SetOutline()
    {
        foreach (GameObject go in outlineGOs)
            go.SetActive(true);
    }

    public bool IsSmallStatus
    {
        get
        {
            var animatorStateInfo = anim.GetCurrentAnimatorStateInfo(0);
            // True while the animator is in the snoozing or wake state.
            return animatorStateInfo.IsName("snoozing") || anim.GetCurrentAnimatorStateInfo(0).IsName("wake");
        }
    }

    public void SetState(ClubPerksModel perks, bool needWakeAnimation = true)
    {
        cachedPerks = perks;
        
        // A null model, or no current event, leaves the volcano snoozing.
        if (perks == null)
        {
            anim.Play("snoozing");
            return;
        }

        ClubPerksEventsCfg.EventData cfg = ClubPerksCfgManager.Inst.CurrentEvent;

        if (cfg == null)
        {
            anim.Play("snoozing");
            return;
        }

        float perPercent = perks.VolcanoProgressInPercentage;

        // Checks run in order: erupted at full progress is angry, not ignited is snoozing, ignited
        // at half progress or more wakes or is grumpy, and anything below half is content.
        // Example: ignited at 0.6 the first time in an event plays wake; later calls play grumpy.
        if (perks.IsVolcanoErupted() && perPercent >= 1.0f)
        {
            anim.Play("angry");
        }
        else if (!perks.IsVolcanoIgnited)
        {
            anim.Play("snoozing");
        }
        else if (perPercent >= 0.5f)
        {
            // With needWakeAnimation false, grumpy plays and the seen flag is not recorded, so a
            // later call can still play wake.
            if (needWakeAnimation && !HasSeenIgnitedBefore(cfg.eventId))
            {
                SetHasSeenIgnitedBefore(cfg.eventId, true);
                anim.Play("wake");
            }
            else
            {
                anim.Play("grumpy");
            }
        }
        else
        {
            anim.Play("content");
        }
    }

    public void PlayTributeAnimation(ClubPerksModel perks, int tributeNum)
    {
        // A count of 0 only applies the state, 1 fires the winOne trigger, and any other value,
        // including a negative one, plays winGame.
        if (tributeNum == 0)
        {
            SetState(perks);
        }
        else if (tributeNum == 1)
        {
            cachedPerks = perks;
            anim.SetTrigger("winOne");
            UpdateMgr.Inst.StartSequence(DoWaitForTributeAnimationEnd());
        }
        else
        {
            cachedPerks = perks;
            anim.Play("winGame");
            UpdateMgr.Inst.StartSequence(DoWaitForTributeAnimationEnd());
        }
    }

    private IEnumerator DoWaitForTributeAnimationEnd()
    {
        // Polls every frame until layer 0 reaches FinishTributeAnimation. It then applies whatever
        // model was cached last, which may come from a later call.
        while (!anim.GetCurrentAnimatorStateInfo(0).IsName("FinishTributeAnimation"))
            yield return null;
        
        SetState(cachedPerks);
    }

    private bool HasSeenIgnitedBefore(string eventId)
    {
        // The key joins a fixed prefix with the event id, so each event keeps its own flag. A
        // missing key reads as 0, meaning not seen.
        return PlayerPrefs.GetInt("HasSeenIgnitedBefore" + eventId, 0) == 1;
    }

    private void SetHasSeenIgnitedBefore(string eventId, bool val)
    {
        PlayerPrefs.SetInt("HasSeenIgnitedBefore" + eventId, val ? 1 : 0);
    }
}
