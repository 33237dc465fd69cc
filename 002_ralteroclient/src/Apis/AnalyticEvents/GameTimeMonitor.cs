/*
 * Keeps a coroutine on a Unity GameObject that sends a play-time analytic for the active game at
 * growing intervals, counted in minutes.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Raltero.Api
{
	public class GameTimeMonitor : MonoBehaviour
	{
		private int timeIndex = 0;
        /// <summary>
        /// Ten 1-minute steps, then 5-minute steps. Reports go out at 1, 2, ... 10 minutes, then at
        /// 15, 20, 25 and on, because the index stays on the last entry.
        /// </summary>
        private readonly int[] eventTimeIncrements = new[] {1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 5};

        /// <summary>
        /// Returns an existing monitor unchanged. After Cancel it does not restart, since Start
        /// runs only once per component.
        /// </summary>
        public static GameTimeMonitor Activate(GameObject gameObject)
		{
			var timeMonitor = gameObject.GetComponent<GameTimeMonitor>();
			if (timeMonitor == null)
			{
				timeMonitor = gameObject.AddComponent<GameTimeMonitor>();
			}
			return timeMonitor;
		}

		public void Cancel()
		{
			StopCoroutine("GameTimeCoroutine");
		}

		private void Start()
		{
			StartCoroutine("GameTimeCoroutine");
		}

	    private IEnumerator GameTimeCoroutine()
		{
			var accumulatedTime = 0f;
			while (true)
			{
				yield return new WaitForSeconds(this.eventTimeIncrements[this.timeIndex] * 60);
				accumulatedTime += eventTimeIncrements[this.timeIndex];

				RalteroApplication.Instance.SendAnalyticsEvent(new PlayTimeGameAnalytic(RalteroApplication.Instance.ActiveGameId, accumulatedTime));
				timeIndex = Math.Min(timeIndex + 1, this.eventTimeIncrements.Length - 1);
			}
		}

	}
}
