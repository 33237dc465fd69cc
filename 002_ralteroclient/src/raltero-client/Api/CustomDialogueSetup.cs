using UnityEngine;

namespace Raltero.Api
{
	/// <summary>
	/// Defines a method that sets up a custom dialogue object.
	/// </summary>
	public delegate void CustomDialogueSetup(GameObject dialogueObject);
}
