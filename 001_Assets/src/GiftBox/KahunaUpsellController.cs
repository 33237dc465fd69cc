/*
 * Shows a rainbow progress meter in the gift box upsell panel and advances it. SetupKahunaUpsell
 * activates the holder and, if the upsell group is shown, starts a coroutine chain. The chain
 * waits for a rainbow child to appear, plays its Show animation, waits for Idle, then hands off to
 * VIPProgressionController. SetupRainbowmeter stores a flag that later decides whether
 * ProgressRainbow does anything.
 */
using UnityEngine;
using System.Collections;

public class KahunaUpsellController : MonoBehaviour 
{
    public GameObject rainbowPI;
    /// <summary>
    /// Set to the inverse of isAlohaPointsValid in SetupRainbowmeter; while true, ProgressRainbow
    /// ends at once.
    /// </summary>
    bool noAlohaRewarded;    

    public void SetupKahunaUpsell(GiftBoxRewardManager.ShowCfg showCfg_)
    {
        rainbowPI.SetActive(true);
        if (showCfg_ != null && showCfg_.isShowUpsellGroup)
        {
            UpdateMgr.Inst.StartSequence(gameObject, SetupRainbowmeter(!showCfg_.isAlohaPointsValid));
        }    
    }

    public VIPRainbowController GetRainbowController()
    {
        // Only the first child of rainbowPI is treated as the meter; the result is null when there
        // is no child or it has no VIPRainbowController.
        Transform rainbow = null;
        if (rainbowPI.transform.childCount > 0)
        {
            rainbow = rainbowPI.transform.GetChild(0);
        }

        if (rainbow != null)
        {
            return rainbow.GetComponent<VIPRainbowController>();
        }
        return null;
    }

	IEnumerator SetupRainbowmeter(bool noAlohaPoints)
    {
        noAlohaRewarded = noAlohaPoints;
        // Polls once per frame until a child is parented under rainbowPI, so this never finishes
        // if none arrives.
        while (rainbowPI.transform.childCount == 0)
        {
            yield return null;
        }

        VIPRainbowController rainbow = GetRainbowController();
        if (rainbow != null)
        {
            rainbow.GetComponent<Animator>().Play("Show");
            rainbow.SetRainbowProgressIndicatorSize(false);                    
            UpdateMgr.Inst.StartSequence(gameObject, InitialRainbowProgression(rainbow, noAlohaPoints));
        }      
    }

    IEnumerator InitialRainbowProgression(VIPRainbowController controller, bool noAlohaPoints)
    {
        if(controller == null)
        {
            yield break;
        }
        Animator rainbowAnimator = controller.GetComponent<Animator>();

        // Waits on layer 0 until the Show animation reaches Idle; a missing Animator skips the
        // wait.
        while (rainbowAnimator != null && !rainbowAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            yield return null;
        }                 
        UpdateMgr.Inst.StartSequence(VIPProgressionController.Inst.DirectRainbowProgressionForDailyInboxRewards(controller, noAlohaPoints));
    }

    public IEnumerator ProgressRainbow()
    {
        // The flag defaults to false, so calling this before setup still runs the progression.
        if (noAlohaRewarded)
        {
            yield break;
        }
            VIPRainbowController controller = GetRainbowController();
            if (controller != null)
            {
                yield return UpdateMgr.Inst.StartSequence(VIPProgressionController.Inst.ProcessDailyInboxRainbowProgression(controller));
            }
    }

    #region Activation button
        public void OnClickActivateButton()
        {
            if(InboxUIController.Inst != null && InboxUIController.Inst.IsShowing())
            {
                InboxUIController.Inst.Hide();
            }

            VIPActivationUIController.LoadAndCall(inst =>
            {
                if (GiftBoxRewardManager.Inst)
                {
                    GiftBoxRewardManager.Inst.Hide();
                }
                inst.Show();
                inst.isClickedFromKahunaUpsell = true;
                // Clears the same static progress data that Hide clears.
                VIPManager.dailyInboxRainbowVisualProgData = null;
            });
        }
    #endregion

    #region Clean up
    public void Hide()
    {
        if(rainbowPI.activeSelf)
            rainbowPI.SetActive(false);

        VIPManager.dailyInboxRainbowVisualProgData = null;
    }
    #endregion
}
