/*
 * ScriptableObject asset holding recorded tracks: each track has timed keyframes, and consecutive
 * keyframes are blended along a bowed curve.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class PhysicsRecordingData : ScriptableObject
{
    [Serializable]
    public class Track
    {
        public float resultKnownTime;
        public int resultIndex = -1;
        public List<Keyframe> keyframes = new List<Keyframe>();
    }
    [Serializable]
    public class Keyframe
    {
        public float time;
        public Vector3 pos;
        public Vector2 arc;

        /// <summary>
        /// The bow term arc*factor*(1-factor) is zero at both keyframes and peaks at 0.25*arc when
        /// factor is 0.5; arc's z is zero.
        /// </summary>
        public Vector3 GetInterpolated(Keyframe next, float factor) { return MathUtil.Lerp(pos, next.pos, factor) + (Vector3)arc * (factor * (1-factor)); }
    }
    public Track[] tracks;
    public float startCycleTime;
    public float simulationDeltaTime;
}
