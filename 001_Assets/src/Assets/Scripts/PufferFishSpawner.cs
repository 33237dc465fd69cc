/*
 * Spawns a randomly chosen fish prefab through a Spawner, but only while a game is running, not
 * paused and with results time above zero. It writes its token and travel settings onto the chosen
 * prefab's PufferFish component. It then makes that prefab the spawner's prefab before calling
 * Spawn.
 */
using UnityEngine;

public class PufferFishSpawner : MonoBehaviour
{
    public GameObject[] fishPrefabs;
    public Spawner spawner;

    public long tokens = 10;
    public float howLongToTravelEntering = 1.0f;
    public float howFarToTravelEntering = 2.0f;
    public float howLongToTravelExiting = 1.0f;
    public float howFarToTravelExiting = 2.0f;

    public void Spawn()
    {
        TriPeaks instance = TriPeaks.Inst;
        if (instance != null && instance.IsPlayingGame && !instance.IsGamePaused && instance.currentResultsTime > 0.0f)
        {
            if (spawner != null && fishPrefabs != null && fishPrefabs.Length > 0)
            {
                // The integer Random.Range excludes its upper bound, so every index in the array
                // can be picked.
                PufferFish fish = SceneHelper.FastGetComponentInChildren<PufferFish>(fishPrefabs[Random.Range(0, fishPrefabs.Length)]);
                if (fish != null)
                {
                    fish.tokens = tokens;
                    fish.howLongToTravelEntering = howLongToTravelEntering;
                    fish.howFarToTravelEntering = howFarToTravelEntering;
                    fish.howLongToTravelExiting = howLongToTravelExiting;
                    fish.howFarToTravelExiting = howFarToTravelExiting;

                    // Overwrites the spawner's prefab on every call, so the most recent choice is
                    // what gets spawned.
                    spawner.prefab = fish.gameObject;
                    spawner.Spawn(null);
                }
            }
        }
    }
}
