/*
 * Animator trigger helpers that skip the call when the animator is disabled or its GameObject is
 * inactive in the hierarchy. Overloads take either a hash id or a parameter name.
 */
namespace IxnoLio.Util.Ext
{
	using UnityEngine;

	public static class AnimatorExt
	{
		public static void SetTriggerSafe(this Animator thiz, int id )
		{
			if ( !thiz.enabled || thiz.gameObject == null || !thiz.gameObject.activeInHierarchy ) return;
			thiz.SetTrigger( id );
		}
		
		public static void SetTriggerSafe(this Animator thiz, string name )
		{
			if ( !thiz.enabled || thiz.gameObject == null || !thiz.gameObject.activeInHierarchy ) return;
			thiz.SetTrigger( name );
		}
		
		public static void ResetTriggerSafe(this Animator thiz, int id )
		{
			if ( !thiz.enabled || thiz.gameObject == null || !thiz.gameObject.activeInHierarchy ) return;
			thiz.ResetTrigger( id );
		}

		public static void ResetTriggerSafe(this Animator thiz, string name )
		{
			if ( !thiz.enabled || thiz.gameObject == null || !thiz.gameObject.activeInHierarchy ) return;
			thiz.ResetTrigger( name );
		}
	}
}
