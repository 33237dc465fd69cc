using UnityEngine;

// A small tiki of the VIP scene: it dances (party) by day and rests by night.
public class MiniTikiController : MonoBehaviour
{
    public Animator anim;

    public void SetPartyOn()
    {
        anim.SetBool("party", true);
    }

    public void SetPartyOff()
    {
        anim.SetBool("party", false);
    }
}
