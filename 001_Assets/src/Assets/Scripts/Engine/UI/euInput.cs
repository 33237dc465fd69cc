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

	// the touch under way: started on the views under it, ended on those that took it
	euTouchProcess touchProcess;

	void Update()
	{
		if (ignoreAllInputs)
		{
			return;
		}
		Vector3 position = Input.mousePosition;
		if (Input.GetMouseButtonDown(0))
		{
			Ixviro.V1_0.euCanvas[] canvases = FindObjectsOfType<Ixviro.V1_0.euCanvas>();
			touchProcess = new euTouchProcess(canvases);
			touchProcess.startPosition = touchProcess.currentPostion = touchProcess.lastPosition = position;
			bool modal = IsModalCanvasActive();
			bool isFirstToHandle = true;
			foreach (Ixviro.V1_0.euCanvas canvas in canvases)
			{
				if (canvas.isActiveAndEnabled && (!modal || canvas.modalDialog))
				{
					canvas.HandleTouchStartRecursively(touchProcess, position, canvas.GetLocalTouchPosition(position), ref isFirstToHandle);
				}
			}
		}
		else if (Input.GetMouseButtonUp(0) && touchProcess != null)
		{
			touchProcess.End(position, false);
			touchProcess = null;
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
