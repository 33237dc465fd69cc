using UnityEngine;

// The input of the legacy Ixviro UI. While ignoreAllInputs is set, no touch is handled.
public class euInput : MonoBehaviour
{
	public static euInput Inst;
	public static bool ignoreAllInputs;

	void Awake()
	{
		Inst = this;
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	// a modal dialog canvas is up: touches below it don't count
	public bool IsModalCanvasActive()
	{
		foreach (Ixviro.V1_0.euCanvas canvas in FindObjectsOfType<Ixviro.V1_0.euCanvas>())
		{
			if (canvas.modalDialog && canvas.isActiveAndEnabled)
			{
				return true;
			}
		}
		return false;
	}
}
