using UnityEngine;

///<summary>Maps various amounts to particle effects.  Used primarily for bonus round effects, but could be used for other stuff</summary>
public class BonusFXTable : ScriptableObject
{
	[System.Serializable]
	///<summary>
	/// If value is within min and max range, use particleSystemPrefab.  abs value is optional and only used
	/// for some modes (like horizontal/vertical skill time bonuses)
	///</summary>
	public class FXEntry
	{
		public ParticleSystem particleSystemPrefab;
		public bool noAutoDestroy;
		public float minRange;
		public float maxRange;
		public int absMinRange;
	};

	/// <summary>
	/// Array of potential fx that players could see
	/// only one can display for given array of inputs
	/// </summary>
	public FXEntry[] fxEntries;
	
	/// <summary>
	/// Given an input, return corresponding particle system
	/// </summary>
	/// <param name="value">The value to compare against min and max range of fxEntries entries</param>
	/// <returns>FXEntry</returns>
	public FXEntry GetEntry(float value, int absoluteValue)
	{
		// exact match on range
		foreach (FXEntry entry in fxEntries)
		{
			if (value >= entry.minRange && value <= entry.maxRange)
			{
				if (absoluteValue <= 0 || absoluteValue >= entry.absMinRange)
				{
					return entry;
				}
			}
		}

		// locate closest match - greater than bottom range of fxEntries member
		FXEntry foundEntry = null;
		foreach (FXEntry entry in fxEntries)
		{
			if (value >= entry.minRange)
			{
				if (absoluteValue <= 0 || absoluteValue >= entry.absMinRange)
				{
					foundEntry = entry;
				}
			}
		}
		return foundEntry;
	}

	/// <summary>
	/// Instantiates a new particle system for the found entry
	/// </summary>
	/// <param name="value">Value to determine which FXEntry in array to display</param>
	/// <param name="position">Position to occur</param>
	/// <returns>new particle system instance</returns>
	public ParticleSystem InstantiateParticleSystem(float value, int absoluteValue, Vector3 position, float particleScale = .625f, int entryOverride = -1, Transform parent = null)
	{
		FXEntry entry = null;
		if (entryOverride >= 0 && entryOverride < fxEntries.Length)
		{
			entry = fxEntries[entryOverride];
		}
		else
		{
			entry = GetEntry(value, absoluteValue);
		}
		if (entry == null || entry.particleSystemPrefab == null)
		{
			return null;
		}
		ParticleSystem ps = SceneHelper.Duplicate(entry.particleSystemPrefab);
		// offset position depending on camera position and adjust position to make particle system appear normal in camera's vanishing point
		Vector3 cameraDir = position - Camera.main.transform.position;
		position -= cameraDir;
		cameraDir /= particleScale;
		position += cameraDir;
		ps.transform.position = position;

		if(parent != null)
		{
			ps.transform.parent = parent;
		}

		if (!entry.noAutoDestroy)
		{
			Destroy(ps.gameObject, Mathf.Max(ps.duration - 1f / 30f, 1f / 30f));
		}
		return ps;
	}
}
