using UnityEngine;

namespace Ixviro.V1_1
{
	// Stays in the scene (unparented) when the prefab instance it sits in is unloaded.
	public class AutoUnparentOnPrefabInstanceUnload : MonoBehaviour
	{
	}
}
