using UnityEngine;
using System.Collections;
using Ixviro.V1_0;

namespace Ixviro.V1_1
{
	public class TimeSignal : MonoBehaviour
	{
		[System.Serializable]
		public class EventData
		{
			public float time;
			public EventCallback callback;
		}
		
		public SequenceType type;
		public bool autoStart;
		public bool autoRestart;
		public EventData[] data;
		
		private bool isRunning;

		private CoroutineHandle timeSigCoro;

		void Start()
		{
			System.Array.Sort(data, (EventData a, EventData b) => { return a.time.CompareTo(b.time); });
			if(autoStart)
			{
				timeSigCoro = UpdateMgr.Inst.StartSequence(gameObject, startTimeSignal(), type, true, false);
			}
		}

		public void doStartTimeSignal()
		{
			timeSigCoro = UpdateMgr.Inst.StartSequence(gameObject, startTimeSignal(), type, true, false);
		}
		
		IEnumerator startTimeSignal()
		{
			isRunning = true;
			
			// Track the current time
			float currentTime = 0;
			
			while(true)
			{
				// Check each callback
				foreach(EventData d in data)
				{
					// Wait until the time has elapsed for this callback
					while(currentTime < d.time)
					{
						currentTime += Time.deltaTime;
						yield return null;
					}
					
					// Dispatch the callback
					d.callback.Invoke();
				}
				
				// Stop and exit if the timesignal isn't repeating
				if(!autoRestart)
				{
					isRunning = false;
					break;
				}
				
				// Otherwise, subtract the time back down
				// *This will maintain any extra time, so it's possible that some frames will last longer than others
				//  but the average delay will be consistent, which is more important in this case*
				currentTime -= data[data.Length-1].time;
				yield return null;
			}
		}
		
		public void stopTimeSignal()
		{
			if(isRunning)
			{
				UpdateMgr.Inst.StopSequence(timeSigCoro, true);
			}
		}
	}
}
