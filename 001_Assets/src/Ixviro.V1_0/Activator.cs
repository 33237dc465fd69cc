/*
 * Sets target active or inactive, or its own GameObject when target is null. It then raises
 * onActivateTarget or onDeactivateTarget with itself as the argument.
 */
using UnityEngine;

namespace Ixviro.V1_0
{
	public class Activator : Dispatcher
	{
		public GameObject target;

		public event Callback onActivateTarget;
		public event Callback onDeactivateTarget;
		
		#region Test Callbacks
		
		void SetTargetActive(bool active)
		{
			// Unity's bool conversion is false once this component is destroyed, so a late call
			// does nothing.
			if(!this)
				return;
			
			GameObject go = (target != null) ? target : gameObject;
			go.SetActive(active);
		}
		
		public void ActivateTarget(Dispatcher d = null)
		{
			SetTargetActive(true);
			if(onActivateTarget != null)
				onActivateTarget(this);
		}
		public void DeactivateTarget(Dispatcher d = null)
		{
			SetTargetActive(false);
			if(onDeactivateTarget != null)
				onDeactivateTarget(this);
		}
		
		#endregion
	}
}
