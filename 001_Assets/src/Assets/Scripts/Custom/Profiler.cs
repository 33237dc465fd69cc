using UnityEngine;

namespace ContainerScripts
{
	[AddComponentMenu("Utilities/FpsHud")]
	public class ProfilerHud : MonoBehaviour
	{
		/// <summary>
		/// Initial position of the Fps Hud. By default, it's up and right.
		/// </summary>
		public bool startRectXFromRight;
		public bool startRectYFromBottom;
		/// <summary>
		/// Initial position of the Fps Hud. By default, it's up and right.
		/// </summary>
		public Rect startRect = new Rect(250, 4, 320, 55);
		/// <summary>
		/// Color updated according to performance. Be sure that you do not have any OnGUI component that hides it (GUIText etc.)
		/// </summary>
		public bool updateColor = true;
		/// <summary>
		/// You can let the FpsHud appear automatically if fps is less than a threshold.
		/// </summary>
		public float autoShowThreshold; // show Fps Hud if fps is less than this threshold. 0 = never show automatically.
		/// <summary>
		/// If you don't want this FpsHud to be dragable, set false.
		/// </summary>
		public bool allowDrag = true;
		public float frequency = 1f;
		public int textureBudget = 20;
		public int audioBudget = 4;
		public int heapBudget = 6;
		public int realBudget = 50;
		public float overBudgetThreshold = 1.2f;
		public float wayOverBudgetThreshold = 1.5f;
	}
}
