/*
 * Fires onHeartbeatCallback once for every periodSeconds of game time that passes while the
 * component is enabled, with the count starting from initialElapsedSeconds.
 */
using UnityEngine;

namespace Ixviro.V1_1
{
	/// <summary>
	/// Heartbeat. Uses UnityEngine.Time for timing. see SerializedCall.
	/// </summary>
    public class Heartbeat : MonoBehaviour
    {
        public EventCallback onHeartbeatCallback;
        public float periodSeconds = 1.0f;
        public float initialElapsedSeconds = 0f;
        private float mTimer = 0f;


        public void Enable()
        {
            if (this)
            {
                this.enabled = true;
            }
        }

        public void Disable()
        {
            if (this)
            {
                this.enabled = false;
            }
        }

        void Start()
        {
            mTimer = initialElapsedSeconds;
        }

        void Update()
        {
            mTimer += Time.deltaTime;
            // Catches up on long frames, e.g. period 1 with timer 0.9 and delta 1.3 gives 2.2,
            // firing twice and keeping 0.2; the timer must strictly exceed the period.
            while (mTimer > periodSeconds)
            {
                mTimer -= periodSeconds;

                onHeartbeatCallback.Invoke();
                if (this.enabled == false)
                {
                    break;
                }
                // With a zero or negative period this fires at most once per frame.
                if (periodSeconds <= 0f)
                {
                    // stop here, because we don't want an infinite loop.
                    break;
                }
            }
        }
    }
}
