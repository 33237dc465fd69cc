/*
 * Turns each click into alternating toggle-on and toggle-off events, raising the event for the new
 * state and then flipping isOn.
 */
using UnityEngine;

namespace Ixviro.V1_0
{
	public class euToggleButton : euView
	{	
		public bool isOn = false;

		public event Dispatcher.Callback onToggleOn;
		public event Dispatcher.Callback onToggleOff;

		void Start()
		{
			base.Start ();
			onClicked += OnClickHandler;
		}

		void OnClickHandler (Dispatcher sender)
		{
			if (isOn)
			{
				if (onToggleOff != null)
					onToggleOff(this);
			}
			else
			{
				if (onToggleOn != null)
					onToggleOn(this);
			}

			// The flip comes after raising, so handlers still read the old isOn value.
			isOn = !isOn;
		}
	}
}
