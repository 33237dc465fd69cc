/*
 * Single shared instance that plays a tribute-card animation at a card's position. It loads and
 * registers itself the same way as PerkRisingTextFXController. Show starts a sequence that copies
 * fxPrefab and plays a golden spawn with a huge-win message for more than one tribute, or a plain
 * spawn otherwise. It waits 2.5 or 1.5 seconds, then destroys the copy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_1;

public class PerkTributeCardFX : ReloadableMonoBehaviour
{
	public GameObject	fxPrefab;

    public static PerkTributeCardFX Inst;

    private static Delegates.ActionWithReturn<bool> sTypeAvailabilityCheck;

    public static void LoadAndCall(Delegates.Action<PerkTributeCardFX> action,
                                   bool callOnFailure = false,
                                   bool activityIndicator = true)
    {
        // Built once, and false while Inst is null or destroyed.
        sTypeAvailabilityCheck = sTypeAvailabilityCheck ?? (() => Inst);
        PrefabInstance.UseType<PerkTributeCardFX>(
            sTypeAvailabilityCheck,
            () => action(Inst),
            callOnFailure,
            activityIndicator,
            0
        );
    }

    public static void LoadAndShow(Card card, int play = 1)
    {
        PerkTributeCardFX.LoadAndCall((PerkTributeCardFX inst) => {
            inst.Show(card, play);
        }, false, false);
    }

    private void Awake()
    {
        if(Inst != null)
        {
            Debug.LogError("Multiple instance of PerkTributeCardFX ...");
            GameObject.Destroy(this.gameObject);
            return;
        }
        Inst = this;
    }

    private void OnDestroy()
    {
        if(Inst == this)
        {
            Inst = null;
        }
    }

    /// <summary>
    /// With no card nothing is spawned. If the copy has no Animator, it is destroyed in the frame
    /// it was made.
    /// </summary>
    public void Show(Card card, int tributeCount = 1)
    {
        UpdateMgr.Inst.StartSequence(DoShow(card, tributeCount));
    }

    private IEnumerator DoShow(Card card, int tributeCount = 1)
    {
        Vector3     vecOffset = new Vector3(0f, -0.15f, -1.0f);

        if (card != null)
        {
            GameObject	fx = SceneHelper.Duplicate(this.fxPrefab);
            fx.transform.position = card.transform.position;
            vecOffset += fx.transform.position;
            fx.SetActive(true);

            var	anim = fx.FastGetComponentInChildren<Animator>();
            if(anim != null)
            {
                // More than one tribute, e.g. 3, fills the plus_tribute text with 3, shows it as a
                // huge win and keeps the effect for 2.5 s instead of 1.5 s.
                if(tributeCount > 1)
                {
                    anim.Play("TributeCard_spawn_golden");
                    TriPeaksHugeWin.Inst.showHugeWin(string.Format(Text.Inst["plus_tribute"], tributeCount), "SFX_perfectGame");

                    for(float t = 0.0f; t < 2.5f; t += Time.deltaTime) // wait 2.5 seconds before destroying
                    {
                        yield return null;
                    }

                }
                else
                {
                    anim.Play("TributeCard_spawn");

                    for(float t = 0.0f; t < 1.5f; t += Time.deltaTime) // wait 1.5 seconds before destroying
                    {
                        yield return null;
                    }
                }
                // The idle state is set in the same frame the object is destroyed.
                anim.Play("TributeCard_idle");
            }

            GameObject.Destroy(fx);
        }
    }
}
