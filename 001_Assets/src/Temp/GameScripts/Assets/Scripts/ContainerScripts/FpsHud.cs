/*
 * Declares Inspector-editable settings for a frame-rate display: placement rectangle, colour and
 * drag options, sampling frequency, target FPS and performance thresholds. It has no methods, so
 * it shows nothing on its own.
 */
using Raltero.Api;
using UnityEngine;
using IRalteroManifest = Raltero.Api.IRalteroManifest<Raltero.Api.IGameDescriptor>;

namespace ContainerScripts
{
	[AddComponentMenu("Utilities/FpsHud")]
	public class FpsHud : MonoBehaviour
	{
		public bool startRectXFromRight;
		public bool startRectYFromBottom;
		public Rect startRect = new Rect( 120, 4, 120, 50 );
		public bool updateColor = true;
		public bool allowDrag = true;
		public float frequency = 0.2f;
		public int targetFps = 30;
		public bool autoTargetFps = true;
		
		public float optimalPerformance = 0.96f;
		public float goodPerformance = 0.8f;
		public float poorPerformance = 0.4f;
		
		public float autoShowThreshold = 1.0f;
		
		public string suffix = " FPS";
	}
}
