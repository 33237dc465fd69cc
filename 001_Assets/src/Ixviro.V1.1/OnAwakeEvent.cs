/*
 * Invokes the serialized callback once when Unity calls Awake on this component.
 */
using UnityEngine;

namespace Ixviro.V1_1
{
    public class OnAwakeEvent : MonoBehaviour
    {
        public EventCallback onAwakeEvent;

        void Awake()
        {
            onAwakeEvent.Invoke();
        }
    }
}
