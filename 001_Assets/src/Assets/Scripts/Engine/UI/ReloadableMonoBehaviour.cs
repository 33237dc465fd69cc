using UnityEngine;

// Base of the components whose statics are set up again when the game reloads.
public abstract class ReloadableMonoBehaviour : MonoBehaviour
{
}
