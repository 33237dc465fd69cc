/*
 * Single shared instance that shows perk text rising over a given parent. LoadAndCall passes
 * PrefabInstance.UseType a check of whether Inst is alive and a callback that runs the action on
 * Inst. Show starts a sequence that places a copy of fxPrefab, keeps it for about a second, then
 * destroys it.
 */
using UnityEngine;
using System.Collections;
using Ixviro.V1_1;

public class PerkRisingTextFXController : ReloadableMonoBehaviour
{
	public PerkRisingTextFX     fxPrefab;

    public static PerkRisingTextFXController Inst;

    private static Delegates.ActionWithReturn<bool> sTypeAvailabilityCheck;

    public static void LoadAndCall(Delegates.Action<PerkRisingTextFXController> action,
                                   bool callOnFailure = false,
                                   bool activityIndicator = true)
    {
        // The check uses UnityEngine.Object's bool conversion, which is false for a null or
        // destroyed Inst. The lambda is built once and reused.
        sTypeAvailabilityCheck = sTypeAvailabilityCheck ?? (() => Inst);
        PrefabInstance.UseType<PerkRisingTextFXController>(
            sTypeAvailabilityCheck,
            () => action(Inst),
            callOnFailure,
            activityIndicator,
            0
        );
    }

    /// <summary>
    /// Passes false for callOnFailure and activityIndicator.
    /// </summary>
    public static void LoadAndShow(string text, Transform parent, float localScale, Vector3 localPosition = default(Vector3))
    {
        PerkRisingTextFXController.LoadAndCall((PerkRisingTextFXController inst) => {
            inst.Show(text, parent, localScale, localPosition);
        }, false, false);
    }

    /// <summary>
    /// A second instance destroys its own object and leaves the first as Inst.
    /// </summary>
    private void Awake()
    {
        if(Inst != null)
        {
            Debug.LogError("Multiple instance of PerkRisingTextFXController ...");
            GameObject.Destroy(this.gameObject);
            return;
        }
        Inst = this;
    }

    /// <summary>
    /// Only the registered instance clears Inst, so destroying a duplicate leaves the real one in
    /// place.
    /// </summary>
    private void OnDestroy()
    {
        if(Inst == this)
        {
            Inst = null;
        }
    }

    public void Show(string text, Transform parent, float localScale, Vector3 localPosition = default(Vector3))
    {
        UpdateMgr.Inst.StartSequence(DoShow(text, parent, localScale, localPosition));
    }

    private IEnumerator DoShow(string text, Transform parent, float localScale, Vector3 localPosition = default(Vector3))
    {
        // Null or empty text spawns nothing.
        if(!string.IsNullOrEmpty(text))
        {
            PerkRisingTextFX    fx = SceneHelper.Duplicate(this.fxPrefab);
            fx.gameObject.transform.SetParent(parent);
            // Waits one frame after reparenting before setting position, scale and text. Scale z
            // stays 1.
            yield return null;
            fx.rectTransform.localPosition = localPosition;
            fx.rectTransform.localScale = new Vector3(localScale, localScale, 1.0f);
            fx.textField.text = text;
            fx.gameObject.SetActive(true);
            // Adds up frame times until one second has passed.
            for(float t = 0; t < 1.0f; t += Time.deltaTime)
            {
                yield return null;
            }
            GameObject.Destroy(fx.gameObject);
        }
    }
}
