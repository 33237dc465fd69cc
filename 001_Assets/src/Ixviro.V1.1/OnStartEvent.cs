/*
 * Invokes the serialized callback once when Unity calls Start on this component.
 */
using UnityEngine;

namespace Ixviro.V1_1
{
    public class OnStartEvent : MonoBehaviour
    {
        public EventCallback onStart;

        void Start()
        {
            onStart.Invoke();
        }
    }
}
