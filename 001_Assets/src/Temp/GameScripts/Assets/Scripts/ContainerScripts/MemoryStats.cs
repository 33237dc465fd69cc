/*
 * Samples memory use in megabytes and publishes it as a MemStats analytic once a minute. Profile
 * creates collectors for textures, platform memory and the managed heap, plus audio when the
 * Profiler is supported, then adds a sample to each every frequency seconds. Report reads that
 * same list each minute, publishes it with the quality label and clears every collector. Report
 * relies on the collectors Profile creates, so Profile must start first. Both loops check
 * frequency > 0 after each wait, so setting it to zero ends them after one more pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils.Diagnostics;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ContainerScripts
{
	public class MemoryStats : MonoBehaviour
	{
		public float frequency = 1f;
		public bool debugOnly = true;
		
		private IStatsCollector _texMemCollector;
		private IStatsCollector _audioMemCollector;
		private IStatsCollector _heapMemCollector;
		private IStatsCollector _realMemCollector;
		
		private IList<IStatsCollector> _collectors;
		
		private int _reportInterval;
		
		/// <summary>
		/// Bytes divided by this give megabytes: 5242880 bytes become 5.0.
		/// </summary>
		private const float Megabytes = 1024f*1024f;
		
		private void Start()
		{
		}
		
		private IEnumerator Profile()
		{
			_collectors = new List<IStatsCollector>();
			
			_texMemCollector = new StatsCollector("Texture", AggregationType.Default);
			_realMemCollector = new StatsCollector("Platform", AggregationType.Default);
			_heapMemCollector = new StatsCollector("Heap", AggregationType.Default);

			_collectors.Add(_texMemCollector);
			_collectors.Add(_realMemCollector);
			_collectors.Add(_heapMemCollector);
			
			// The audio collector exists only with Profiler support, because GetAudioMemory relies
			// on the Profiler; later code checks the collector for null.
			if (Profiler.supported)
			{
				_audioMemCollector = new StatsCollector("Audio", AggregationType.Default);
				_collectors.Add(_audioMemCollector);
			}
			
			do {
				yield return new WaitForSeconds(frequency);
				
				_texMemCollector.Add(GetTextureMemory()/Megabytes);

				// The value is null when no application instance exists; that sample is then
				// skipped rather than recorded as zero.
				long? realMem = GetPlatformRealMemory();
				if (realMem != null)
				{
					_realMemCollector.Add(realMem.Value/Megabytes);
				}

				_heapMemCollector.Add(GetMonoHeapSize()/Megabytes);

				if (_audioMemCollector != null)
				{
					_audioMemCollector.Add(GetAudioMemory()/Megabytes);
				}
				
			} while (frequency > 0.0f);
		}
		
		IEnumerator Report()
		{
			do {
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
						
						if (qss.AntiAliasing == AntiAliasingFilter.None)
						{
							qualitySetting += '-';
						}
						else
						{
							qualitySetting += '+';
						}
					}
					analyticsEvent.Publish(new MemStatsAnalyticEvent(RalteroApplication.Instance.ActiveGameId, _collectors, _reportInterval, qualitySetting));
				}
				
				// Clearing happens even when no analytics service exists, so each event covers
				// only the last minute of samples.
				_texMemCollector.Clear();
				_realMemCollector.Clear();
				_heapMemCollector.Clear();
				if (_audioMemCollector != null)
				{
					_audioMemCollector.Clear();
				}
			} while (frequency > 0.0f);
		}
		
		long GetTextureMemory()
		{
			long mem = 0;
			
			// All loaded textures are counted. Without the Profiler, only Texture2D gets an
			// estimate, and other texture types add zero.
			var textures = Resources.FindObjectsOfTypeAll(typeof(Texture));
			foreach (var entry in textures)
			{
				var texture = (Texture)entry;
				long size = 0;
				
				// You only have access to Profiler in Dev builds, but the calculation is close enough that it's not "wrong" in an Adhoc build if you have one of those.
				if (Profiler.supported)
				{
					size = Profiler.GetRuntimeMemorySize(texture);
				}
				else if (texture is Texture2D)
				{
					size = CalculateRuntimeTexture2DSize((Texture2D)texture);
				}
				
				mem += size;
			}
			
			return mem;
		}
		
		static long CalculateRuntimeTexture2DSize(Texture2D tex2d)
		{
			int width = tex2d.width;
			int height = tex2d.height;
			int bpp = GetRuntimeBitsPerPixel(tex2d.format);
			int mips = tex2d.mipmapCount;
			
			// Ptr memory wastage
			if ((width & (width-1)) != 0)
			{
				// Rounds a size that is not a power of two up to the next power of two. It copies
				// the top bit into every lower bit and then adds 1: 300 becomes 511, then 512.
				for (int i = 0; i < 5; i++)
				{
					width |= width >> (1 << i);
				}
				
				++width;
			}
			
			if ((height & (height-1)) != 0)
			{
				for (int i = 0; i < 5; i++)
				{
					height |= height >> (1 << i);
				}
				
				++height;
			}
			
			// PVRTC sizes are squared to the larger side: 512x256 becomes 512x512.
			if (width != height) // pvr correction
			{
				if (tex2d.format == TextureFormat.PVRTC_RGB2 || tex2d.format == TextureFormat.PVRTC_RGBA2 || tex2d.format == TextureFormat.PVRTC_RGB4 || tex2d.format == TextureFormat.PVRTC_RGBA4)
				{
					width = Mathf.Max(width, height);
					height = Mathf.Max(width, height);
				}
			}
			
			int surfaceSize = (width*height*bpp)/8;
			int totalSize = 0;
			
			// Each mip level has a quarter of the previous area, hence the shift by 2i. A 256x256
			// 32-bit texture with three mips gives 262144 + 65536 + 16384 = 344064 bytes.
			for (int i = 0; i < mips; i++)
			{
				totalSize += surfaceSize >> (i + i);
			}
			
			return totalSize;
		}
		
		/// <summary>
		/// Formats not listed fall back to 32 bits per pixel; RGB24 is also counted as 32.
		/// </summary>
		static int GetRuntimeBitsPerPixel(TextureFormat textureFormat)
		{
			switch (textureFormat)
			{
			    case TextureFormat.Alpha8:
				return 8;
			    case TextureFormat.ARGB4444:
				return 16;
			    case TextureFormat.RGBA4444:
				return 16;
			    case TextureFormat.RGB24:
				return 32;
			    case TextureFormat.RGBA32:
				return 32;
			    case TextureFormat.ARGB32:
				return 32;
			    case TextureFormat.BGRA32:
				return 32;
			    case TextureFormat.RGB565:
				return 16;
			    case TextureFormat.DXT1:
				return 4;
			    case TextureFormat.DXT5:
				return 8;
			    case TextureFormat.PVRTC_RGB2:
			    case TextureFormat.PVRTC_RGBA2:
				return 2;
			    case TextureFormat.PVRTC_RGB4:
			    case TextureFormat.PVRTC_RGBA4:
				return 4;
			    case TextureFormat.ETC_RGB4:
				return 4;
			    case TextureFormat.ATC_RGB4:
				return 4;
			    case TextureFormat.ATC_RGBA8:
				return 8;
			    case TextureFormat.R16:
				return 16;
			}
			
			return 32;
		}
		
		/// <summary>
		/// Both paths force a garbage collection before reading, which can stall the frame. The
		/// Profiler value is masked to its low 32 bits.
		/// </summary>
		long GetMonoHeapSize()
		{
			long totalMemory;
			
			if (Profiler.supported)
			{
				GC.Collect();
				totalMemory = Profiler.GetMonoUsedSize() & uint.MaxValue;
			}
			else
			{
				totalMemory = GC.GetTotalMemory(true);
			}
			
			return totalMemory;
		}
		
		long? GetPlatformRealMemory()
		{
			return RalteroApplication.Instance == null ? (long?)null : RalteroApplication.Instance.PlatformProvider.GetRealMemoryUsed();
		}
		
		/// <summary>
		/// Queries the Profiler without checking support; Profile calls it only when the audio
		/// collector exists, which requires that support.
		/// </summary>
		long GetAudioMemory()
		{
			long mem = 0;

			var clips = Resources.FindObjectsOfTypeAll(typeof(AudioClip));
			foreach (var entry in clips)
			{
				var clip = (AudioClip)entry;
				var size = Profiler.GetRuntimeMemorySize(clip);
				mem += size;
			}
			
			return mem;
		}
	}
}
