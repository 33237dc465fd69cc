/*
 * Moves a fish sideways across the screen and awards tokens if it is clicked. Start runs the entry
 * motion as a sequence, and if nobody clicks, the object destroys itself when that motion ends.
 * OnClicked stops the entry sequence once, grants tokens at the fish's position and plays the
 * click animation for its direction. It then runs an exit motion and destroys the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PufferFish : MonoBehaviour
{
    public Transform root;
    public Animator animator;
    public bool travelRight;

    public long tokens = 10;
    public float howLongToTravelEntering = 1.0f;
    public float howFarToTravelEntering = 2.0f;
    public float howLongToTravelExiting = 1.0f;
    public float howFarToTravelExiting = 2.0f;

    /// <summary>
    /// Stays null until Start runs, so clicks before then are ignored; OnClicked uses it to stop
    /// the entry motion.
    /// </summary>
    private CoroutineHandle enterCoro = null;
    /// <summary>
    /// Stops repeated clicks from awarding tokens more than once.
    /// </summary>
    private bool clicked = false;

    void Awake()
    {
        if (root == null)
        {
            root = gameObject.transform;
        }
    }

    void Start ()
    {
        clicked = false;
        enterCoro = UpdateMgr.Inst.StartSequence(gameObject, DoStart(), SequenceType.Normal, true, false);
    }

    IEnumerator DoStart()
    {
        Vector3 startPos = root.position;
        // Entry starts one distance behind the placed position and ends one distance past it. With
        // distance 2 and travelRight, a fish placed at x=0 moves from -2 to 2.
        float currentX = startPos.x + (travelRight ? -howFarToTravelEntering : howFarToTravelEntering);
        float targetX = root.position.x + (travelRight ? howFarToTravelEntering : -howFarToTravelEntering);

        for (float timer = 0; timer < howLongToTravelEntering; timer += Time.deltaTime)
        {
            root.SetPositionX(Mathf.Lerp(currentX, targetX, timer / howLongToTravelEntering));
            yield return null;
        }

        // The loop stops before the fraction reaches 1, so the final position is set exactly here.
        root.SetPositionX(targetX);

        Destroy(gameObject);
    }

    public void OnClicked()
    {
        if (!clicked && root != null && enterCoro != null)
        {
            clicked = true;
            UpdateMgr.Inst.StopSequence(enterCoro, true);
            UpdateMgr.Inst.StartSequence(gameObject, DoOnClicked(), SequenceType.Normal, true, false);
        }
    }

    IEnumerator DoOnClicked()
    {
        TriPeaks.Inst.WinTokensInt(tokens, root.position, null, -1f, false);

        if (animator)
        {
            animator.Play(travelRight ? "puffer_fish_onclicked_reverse" : "puffer_fish_onclicked");
        }

        float currentX = root.position.x;
        // The exit motion continues in the same direction from wherever the click caught the fish.
        float targetX = currentX + (travelRight ? howFarToTravelExiting : -howFarToTravelExiting);

        for (float timer = 0; timer < howLongToTravelExiting; timer += Time.deltaTime)
        {
            root.SetPositionX(Mathf.Lerp(currentX, targetX, timer / howLongToTravelExiting));
            yield return null;
        }

        root.SetPositionX(targetX);

        Destroy(gameObject);
    }
}
