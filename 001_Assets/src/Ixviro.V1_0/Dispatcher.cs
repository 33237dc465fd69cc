using UnityEngine;

namespace Ixviro.V1_0
{
	// Base of the components that raise events to handlers wired in the scene: handler(Dispatcher sender).
	public class Dispatcher : MonoBehaviour
	{
		public delegate void Callback(Dispatcher sender);

		protected virtual void Awake()
		{
		}

		protected virtual void Start()
		{
		}
	}
}
