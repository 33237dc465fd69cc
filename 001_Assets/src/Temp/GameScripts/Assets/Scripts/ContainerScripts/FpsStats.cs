/*
 * Samples the frame rate and publishes it as an FPS analytic once a minute. Update sums per-frame
 * rates. One coroutine averages them every frequency seconds into a stats collector. Another
 * publishes that collector and then clears it, so each event covers about the last minute.
 */
using System.Collections;
using Raltero.Api;
using Raltero.Utils.Diagnostics;
using UnityEngine;

namespace ContainerScripts
{
	public class FpsStats : MonoBehaviour
	{
		// Start before Update
		void Start()
		{
			// A frequency of zero or less creates no collector and starts neither coroutine.
			if (frequency > 0)
			{
				_statsCollector = new StatsCollector("FPS");
				
				StartCoroutine(StartFPS());	
			}
		}

		IEnumerator StartFPS()
		{
			yield return new WaitForSeconds(5);
			
			StartCoroutine(FPS());
			StartCoroutine(ReportFps());
		}

		// Called once per frame
		void Update()
		{
			// Dividing timeScale by the scaled deltaTime gives the real rate: at timeScale 0.5 and
			// deltaTime 0.01 this adds 50.
			accum += Time.timeScale / Time.deltaTime;
			frames += 1;
		}

		IEnumerator FPS()
		{
			while (true)
			{
				// Average FPS over this number of seconds
				yield return new WaitForSeconds(frequency);

				_statsCollector.Add(accum / frames);

		        accum = 0;
		        frames = 0;
			}		
		}
		
		IEnumerator ReportFps()
		{
			while (true)
			{
				yield return new WaitForSeconds(60f);

				++_reportInterval;
				
				var analyticsEvent = RalteroApplication.Instance.AnalyticsService;
				
				if (analyticsEvent != null)
				{
					string qualitySetting = null;
					var qss = RalteroApplication.Instance.GetService<IQualitySettingsService>();
					if (qss != null)
					{
						qualitySetting = qss.CurrentQualityLevelName;
						
						// The label gets '-' without anti-aliasing and '+' with it, so "High"
						// becomes "High-" or "High+". With no quality service the label stays
						// null.
						if (qss.AntiAliasing == AntiAliasingFilter.None)
						{
							qualitySetting += '-';
						}
						else
						{
							qualitySetting += '+';
						}
					}
					
					analyticsEvent.Publish(new FpsAnalyticEvent(RalteroApplication.Instance.ActiveGameId, _statsCollector, _reportInterval, qualitySetting));
				}

				_statsCollector.Clear();
			}
		}
		
		public float frequency = 0.2f; // How often the FPS counter turns over

		private float accum; // FPS calc
		private int frames; // FPS calc
		
		private int _reportInterval;
		
		private IStatsCollector _statsCollector;
	}
}
