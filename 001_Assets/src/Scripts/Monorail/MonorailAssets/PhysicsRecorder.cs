/*
 * Holds the settings for recording simulated motion into playback data: experiment count, time
 * scale and limits, scene objects to enable, disable or unparent, a progress text and the zones
 * that report results. Its ISynchronizedTimeSource time getter always throws, so a
 * SynchronizedMover using this component as its source fails in LateUpdate instead of moving.
 */
#pragma warning disable 0429 // Unreachable code

using UnityEngine;
using UnityEngine.UI;
using System;
using Ixviro.V1_1;

/// <summary>
/// Unity adds a PhysicsPlayback alongside this component and blocks removing it while this one
/// remains.
/// </summary>
[RequireComponent(typeof(PhysicsPlayback))]
public class PhysicsRecorder : MonoBehaviour, ISynchronizedTimeSource
{
    public PhysicsPlayback playback;
    public int numExperiments = 3;
    public float compressionErrorThreshold = 0.1f;
    [ObjectType(typeof(Transform))]
    public ObjectByPath startLocation;
    public Vector3 startOffset;
    public float recordingTimeScale = 100;
    public float closeTime = 1.0f / 30.0f;

    [ObjectType(typeof(GameObject))]
    public ObjectByPath[] enableForSimulation;
    [ObjectType(typeof(GameObject))]
    public ObjectByPath[] disableForSimulation;
    [ObjectType(typeof(Transform))]
    public ObjectByPath[] unparentForSimulation;

    [ObjectType(typeof(UnityEngine.UI.Text))]
    public ObjectByPath progressIndicator;

    [Serializable]
    public class ResultZone
    {
        [ObjectType(typeof(Transform))]
        public ObjectByPath hitboxRoot;
        public int index;

        /// <summary>
        /// These two fields are runtime-only bookkeeping; NonSerialized keeps Unity from saving
        /// them, so they reset on reload.
        /// </summary>
        [NonSerialized]
        internal Delegates.Action<Transform> registeredOnEnter;
        [NonSerialized]
        internal bool wasInactive;
        
        public Transform hitboxColliderRoot { get { return hitboxRoot.Obj as Transform; } }
    }
    public ResultZone[] resultZones;

    float minTimeFactor = 0;
    public float timeLimit = 10;
    public int parallelization;
    public int curExperiment;
    public float simulationDeltaTime = 0.03f;
    public bool triggersNeededForMovement;
    public string[] scriptsNeededForMovement;

    float maxTimeFactor = 1;

    private SynchronizedMover[] movers;
    private bool moversAreCloned;
    private float maxExperimentStartTime;

    public float time { get { throw new NotSupportedException("PhysicsRecorder is for editor use only."); } }
}
