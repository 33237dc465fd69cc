/*
 * Chooses the island prefab instantiator for a track and a 1-based island number, instantiates it,
 * and hands the spawned IslandController to a callback. Inst is set by the first instance to wake
 * and is cleared only by that same instance on destroy; later copies just log a warning. Missing
 * arrays or an empty slot give the callback null.
 */
using UnityEngine;
using Delegates;

public class IslandInitializerHelper : MonoBehaviour {

	public static IslandInitializerHelper Inst;
	public Ixviro.V1_1.PrefabInstance[] islandInstantiators;
	public Ixviro.V1_1.PrefabInstance[] tikiSkiesIslandInstantiators;
	public Ixviro.V1_1.PrefabInstance[] tikiSeasIslandInstantiators;

	private void Awake() {
		if(Inst == null) {
			Inst = this;
		} else {
			Debug.LogWarning("There is already an instance of IslandInitializerHelper!");
		}
	}

	private void OnDestroy() {
		if(Inst == this) {
			Inst = null;
		}
	}

	public void CreateIslandController(int trackID_, int islandID_, Action<IslandController> onFinished)
	{
		// For tracks that are not map tracks, any one of the three arrays being unassigned ends
		// the call with null, even when the array for this track is set.
		if(!PlayfieldDataDB.IsMapTrack(trackID_))
		{
            if (islandInstantiators == null || tikiSkiesIslandInstantiators == null || tikiSeasIslandInstantiators == null)
			{
                if (onFinished != null) onFinished(null);
                return;
            }
        }

        Ixviro.V1_1.PrefabInstance[] instantiators = null;
        // Island IDs start at 1, so island 1 uses index 0.
        int thisIndex = islandID_ - 1;

        if (trackID_ == PlayfieldDataDB.MAIN_TRACK_ID) {
            instantiators = islandInstantiators;
        } else if (trackID_ == PlayfieldDataDB.TIKISKIES_TRACK_ID) {
            instantiators = tikiSkiesIslandInstantiators;
        } else if (trackID_ == PlayfieldDataDB.TIKISEAS_TRACK_ID) {
            instantiators = tikiSeasIslandInstantiators;
        } else {
            // Any other track ID uses the main track's array.
            instantiators = islandInstantiators;
        }

        // If the array is null or the index is past its end, only a warning is logged and
        // onFinished is never called.
        if (instantiators != null && thisIndex < instantiators.Length)
        {
            if (instantiators.Length < islandID_ || instantiators[thisIndex] == null)
            {
                if (onFinished != null) onFinished(null);
                return;
            }

            Ixviro.V1_1.PrefabInstance instantiator = instantiators[thisIndex];
            // When IslandController carries the CanUnloadPrefabInstance attribute, the
            // instantiator's destruction mode is switched to KeepAround before instantiating.
            if (Ixviro.V1_1.ReflectionUtil.HasAttribute<Ixviro.V1_1.CanUnloadPrefabInstanceAttribute>(typeof(IslandController)))
            {
                instantiator.selfDestruct = Ixviro.V1_1.PrefabInstance.DestructionMode.KeepAround;
            }

            // The Transform result is mapped to its IslandController component, and a null
            // Transform gives null.
            instantiator.Instantiate(onFinished == null ? null : new Action<Transform>(delegate(Transform t) {
				onFinished(t==null ? null : t.GetComponent<IslandController>());
			}));
        }
        else
        {
            TPL.Warn("CreateIslandController unexpected error!", TPL.Topic.MAP);
		}
	}
}
