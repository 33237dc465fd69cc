using UnityEngine;

// Turns the screen touches into TouchRefs for the game's handlers (onTouchBegin).
public class InputMgr : MonoBehaviour
{
	public static InputMgr Inst;

	public ChainOfCommand onTouchBegin = new ChainOfCommand();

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

	void Update()
	{
		if (euInput.ignoreAllInputs || !Input.GetMouseButtonDown(0))
		{
			return;
		}

		TouchRef touch = new TouchRef();
		touch.screenPos = Input.mousePosition;
		touch.camera = Camera.main;
		onTouchBegin.Invoke(touch);
	}
}
