using UnityEngine;

// The darkened screen edges that frame the tutorial's focus.
public class VignetteFX : MonoBehaviour
{
    public static VignetteFX Inst;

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

    public static void Enable(bool enable)
    {
        if (Inst)
        {
            Inst.gameObject.SetActive(enable);
        }
    }
}
