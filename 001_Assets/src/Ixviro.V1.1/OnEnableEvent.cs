/*
 * Invokes the serialized callback each time this component or its object becomes enabled.
 */
using UnityEngine;

namespace Ixviro.V1_1
{
    public class OnEnableEvent : MonoBehaviour
    {
        public EventCallback onEnableEvent;

        void OnEnable()
        {
            onEnableEvent.Invoke();
        }
    }
}
