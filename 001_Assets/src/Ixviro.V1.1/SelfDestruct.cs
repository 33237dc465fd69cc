/*
 * Destroys its GameObject after timeToLive seconds of game time, counted by a coroutine that Start
 * hands to UpdateMgr.
 */
using UnityEngine;
using System.Collections;

namespace Ixviro.V1_1
{
    public class SelfDestruct : MonoBehaviour
    {
        public float timeToLive = 5.0f;
        [System.NonSerialized]
        public float timeElapsed = 0f;

        void Start()
        {
            UpdateMgr.Inst.StartSequence( null, DoStart(), SequenceType.Normal, true, false );
        }

        public IEnumerator DoStart()
        {
            timeElapsed = 0f;
            while (timeElapsed < timeToLive)
            {
                yield return null;
                // Stops the countdown if this component was destroyed during the wait.
                if (!this)
                {
                    yield break;
                }
                timeElapsed += Time.deltaTime;
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Enabling a component that started disabled lets Unity run Start, which begins the
        /// countdown.
        /// </summary>
        public void ActivateSelfDestruct()
        {
            enabled = true;
        }

        public void DestroyTarget()
        {
            ActivateSelfDestruct();
        }
    }
}
