/*
 * Invokes the serialized callback when Unity destroys this component or its object.
 */
using UnityEngine;

namespace Ixviro.V1_1
{
    public class OnDestroyEvent : MonoBehaviour
    {
        public EventCallback onDestroy;

        void OnDestroy()
        {
            onDestroy.Invoke();
        }
    }
}
