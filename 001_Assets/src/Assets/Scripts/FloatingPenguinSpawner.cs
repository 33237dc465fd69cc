/*
 * Spawns a random floating penguin during active, unpaused play while currentResultsTime is above
 * zero. It copies the token and motion settings onto the chosen prefab's FloatingPenguin and then
 * hands that object to the spawner.
 */
using UnityEngine;

using Ixviro.V1_1;

using System;

[DisallowMultipleComponent]
public class FloatingPenguinSpawner : MonoBehaviour
{
	public GameObject[] penguinPrefabs = null;

	public Spawner spawner = null;
	
	public long tokens = 10;
	public float howLongToAscendEntering = 1.0f;
	public float howFarToAscendEntering = 2.0f;
	public float howLongToAscendExiting = 1.0f;
	public float howFarToAscendExiting = 2.0f;

	public void Spawn()
	{
		var tp = TriPeaks.Inst;
		if(tp != null &&
           tp.IsPlayingGame &&
           !tp.IsGamePaused && 
           tp.currentResultsTime > 0f && 
           spawner != null && 
           penguinPrefabs != null && penguinPrefabs.Length > 0)
		{
			// Random.Range with int bounds excludes the upper one, so any prefab index can be
			// picked.
			var penguin = penguinPrefabs[UnityEngine.Random.Range(0, penguinPrefabs.Length)].FastGetComponentInChildren<FloatingPenguin>();
			if(penguin != null)
			{
				penguin.tokens = tokens;
				penguin.howLongToAscendEntering = howLongToAscendEntering;
				penguin.howFarToAscendEntering = howFarToAscendEntering;
				penguin.howLongToAscendExiting = howLongToAscendExiting;
				penguin.howFarToAscendExiting = howFarToAscendExiting;

				// The spawner gets the object that holds the FloatingPenguin, which may be a child
				// of the prefab root.
				spawner.prefab = penguin.gameObject;

				spawner.Spawn(null);
			}
		}
	}
}
