/*
 * Moves a Transform along a cubic Bézier curve inside a coroutine, with a step that grows every
 * frame, and lets any key press jump to the end. The caller must run Move as a coroutine; Update
 * sets the shared isSkipping flag, which Move reads every frame and clears when the motion
 * finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BezierPathController : MonoBehaviour {
    
    [Range(-10f, 10f)]
    public float speed1 = 2f;
    [Range(0f, 10f)]
    public float factor1 = 0.1f;
    [Range(-10f, 10f)]
    public float speed2 = 2f;
    [Range(0f, 10f)]
    public float factor2 = 0.1f;

    public bool isSkipping = false;

    private static Vector3 Bezier2(Vector3 s, Vector3 p, Vector3 e, float t)
    {
        float d = 1f - t;
        return d * d * s + 2f * d * t * p + t * t * e;
    }

    private static Vector3 Bezier3(Vector3 s, Vector3 st, Vector3 et, Vector3 e, float t)
    {
        // Horner form of the cubic Bézier polynomial; t = 0 yields s and t = 1 yields e exactly.
        return (((-s + 3 * (st - et) + e) * t + (3 * (s + et) - 6 * st)) * t + 3 * (st - s)) * t + s;
    }

    public IEnumerator Move(Transform target, Vector3 startPos, Vector3 ctrlPoint1, Vector3 ctrlPoint2,
        Vector3 endPos, float speed, float factor)
    {
        target.transform.position = startPos;
        float progress = 0f;
        for (int i = 0; progress < 1f; ++i)
        {
            if(target == null)
            {
                yield break;
            }

            target.position = Bezier3(startPos, ctrlPoint1, ctrlPoint2, endPos, progress);
            // The step grows with the frame index: with speed 2, factor 0.1 and deltaTime 0.02,
            // frame 0 adds 0.04 and frame 10 adds 0.02 × 2.02 = 0.0404.
            progress += Time.deltaTime * (speed + i * Time.deltaTime * factor);
            if(this.isSkipping)
            {
                progress *= 100;
            }
            yield return null;
        }
        if(target != null)
        {
            target.position = Bezier3(startPos, ctrlPoint1, ctrlPoint2, endPos, 1f);
        }
        this.isSkipping = false;
    }

    private void Update()
    {
        if(Input.anyKeyDown)
        {
            this.isSkipping = true;
        }
    }
}
