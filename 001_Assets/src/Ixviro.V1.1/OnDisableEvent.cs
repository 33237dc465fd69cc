/*
 * Invokes the serialized callback each time this component or its object becomes disabled.
 */
using UnityEngine;

namespace Ixviro.V1_1
{
    public class OnDisableEvent : MonoBehaviour
    {
        public EventCallback onDisableEvent;

        void OnDisable()
        {
            onDisableEvent.Invoke();
        }
    }
}
