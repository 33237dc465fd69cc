/*
 * Moves a transform's local x/y position and z rotation as periodic waves of a clock. LateUpdate
 * takes time from this mover's source, else the static default, else Time.time. It skips unchanged
 * times and adds amplitude times a triangle-to-sine blend to the pose captured in Awake.
 */
using UnityEngine;
using Ixviro.V1_1;

public class SynchronizedMover : MonoBehaviour
{
    public static ISynchronizedTimeSource defaultTimeSource;

    public ISynchronizedTimeSource timeSource;
    public Vector3 amplitude;
    public Vector3 cycle;
    public Vector3 phase;
    public Vector3 smoothness;

    [ObjectType(typeof(Transform))]
    public ObjectByPath movementZoneHint;

    /// <summary>
    /// Hides Component.transform with a reference cached in Awake.
    /// </summary>
    Transform transform;
    Vector3 startPosition;
    Vector3 startRotation;

    /// <summary>
    /// Starts at -float.MaxValue so the first LateUpdate computes a pose.
    /// </summary>
    private float prevTime = -float.MaxValue;

    private void Awake()
    {
        transform = base.transform;
        startPosition = transform.localPosition;
        startRotation = transform.localEulerAngles;
    }

    public void LateUpdate()
    {
        float time = timeSource == null ? (defaultTimeSource == null ? Time.time : defaultTimeSource.time) : timeSource.time;
        if (prevTime == time)
            return;
        prevTime = time;

        // A zero cycle turns that axis off, which also keeps the division by cycle below from
        // dividing by zero.
        var hasMovementX = cycle.x != 0;
        var hasMovementY = cycle.y != 0;
        var hasRotationMovement = cycle.z != 0;
        if (hasMovementX || hasMovementY) {
            // Phase is in time units: cycle 4, phase 1 and time 0 give angle π/2, a quarter
            // period.
            var offsetFactorX = !hasMovementX ? 0 : amplitude.x * AngleToOffsetFactor((phase.x + time) * ((2 * Mathf.PI) / cycle.x), smoothness.x);
            var offsetFactorY = !hasMovementY ? 0 : amplitude.y * AngleToOffsetFactor((phase.y + time) * ((2 * Mathf.PI) / cycle.y), smoothness.y);
            var newPosition = new Vector3(startPosition.x + offsetFactorX, startPosition.y + offsetFactorY, startPosition.z);
            transform.localPosition = newPosition;
        }
        if (hasRotationMovement) {
            var offsetFactorZ = amplitude.z * AngleToOffsetFactor((phase.z + time) * ((2 * Mathf.PI) / cycle.z), smoothness.z);
            var newRotation = new Vector3(startRotation.x, startRotation.y, startRotation.z + offsetFactorZ);
            transform.localEulerAngles = newRotation;
        }
    }

    private float AngleToOffsetFactor(float angle, float smoothness) {
        var sin = smoothness == 0 ? 0 : Mathf.Sin(angle);
        // Angle over π/2 spans 0 to 4 per period, and the folds map it to a wave in -1..1: angle π
        // gives 0, and 3π/2 gives -1.
        var triangle = smoothness == 1 ? 0 : MathUtil.Wrap0N(angle, 2 * Mathf.PI) / (0.5f * Mathf.PI);
        if (triangle > 3)
            triangle -= 4;
        else if (triangle > 1)
            triangle = 2 - triangle;
        return MathUtil.Lerp(triangle, sin, smoothness);
    }
}
