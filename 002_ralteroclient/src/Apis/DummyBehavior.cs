/*
 * Unity component that serves as a host GameObject. It tells subscribers through Expired when it
 * is disabled while its object is inactive in the hierarchy.
 */
using System;
using UnityEngine;

namespace Raltero.Api
{
    public class DummyBehavior : MonoBehaviour
    {
        private EventHandler<EventArgs> expiredListeners;

        /// <summary>
        /// Constructs a dummy behavior.
        /// </summary>
        public DummyBehavior()
        {
        }

        public static DummyBehavior CreateGameObject(string gameObjectName, EventHandler<EventArgs> expiredHandler)
        {
			// Adding the component through the GameObject constructor means GetComponent finds it
			// right away.
			var notificationGameObject = new GameObject(gameObjectName, new Type[] { typeof(DummyBehavior) });
			var dummy = notificationGameObject.GetComponent<DummyBehavior>();
			dummy.Expired += expiredHandler;
			return dummy;
        }

		public static DummyBehavior CreateGameObject(string gameObjectName)
		{
			var notificationGameObject = new GameObject(gameObjectName, new Type[] { typeof(DummyBehavior) });
			return notificationGameObject.GetComponent<DummyBehavior>();
		}

        private void OnDisable()
        {
            // Disabling only this component while its object stays active does not raise Expired;
            // deactivating the object or a parent does.
            if (!gameObject.activeInHierarchy && expiredListeners != null)
            {
                expiredListeners(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> Expired
        {
            add { this.expiredListeners += value; }
            remove { this.expiredListeners -= value; }
        }

		public void Destroy()
		{
			// An inactive object is left in place, so Destroy does nothing for it.
			if (gameObject.activeInHierarchy)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
		}
	}
}
