using UnityEngine;

// Makes a copy of its prefab where the spawner stands.
public class Spawner : MonoBehaviour
{
	public GameObject prefab;

	// sender: the event that asks for it (unused)
	public GameObject Spawn(object sender = null)
	{
		if (prefab == null)
		{
			return null;
		}
		return (GameObject)Instantiate(prefab, transform.position, transform.rotation);
	}
}
