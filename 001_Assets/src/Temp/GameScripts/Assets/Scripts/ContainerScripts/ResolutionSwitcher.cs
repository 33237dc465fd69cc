/*
 * Picks a high, standard or low atlas prefab from Resources based on device resolution. It sets
 * that prefab as the replacement for ReferenceAtlas, so sprites using the reference atlas draw
 * from the chosen one.
 */
using Raltero.Api;
using UnityEngine;

namespace ContainerScripts
{
	public class ResolutionSwitcher : MonoBehaviour {
		public UIAtlas ReferenceAtlas;
		public string LowAtlasName;
		public string StandardAtlasName;
		public string HighAtlasName;
		public int StandardMinHeight = 400;
		public int HighResMinHeight = 1080;
		public bool disableInEditor = true;
		public bool forceToHires = false;

		private GameObject ReplacementAtlas;
		
		// Use this for initialization
		void Awake () {
			// When disableInEditor is set, this is skipped in the editor and ReferenceAtlas is
			// left unchanged.
			if (disableInEditor && Application.isEditor)
			{
				return;
			}

			// Without platform info, the standard set is used.
			var resolution = MobileResolution.Standard;

			if (RalteroApplication.Instance != null && RalteroApplication.Instance.PlatformInfo != null)
			{
				var info = RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo;
				resolution = info.Resolution;
			}

			// forceToHires wins over the detected resolution. Any value other than HighRes or
			// Standard falls through to the low set.
			if(resolution == MobileResolution.HighRes || forceToHires)
			{
				ReplacementAtlas = Resources.Load("Atlases_High/" + HighAtlasName, typeof(GameObject)) as GameObject;
			}
			else if(resolution == MobileResolution.Standard)
			{
				ReplacementAtlas = Resources.Load("Atlases_Standard/" + StandardAtlasName, typeof(GameObject)) as GameObject;
			}
			else
			{
				ReplacementAtlas = Resources.Load("Atlases_Low/" + LowAtlasName, typeof(GameObject)) as GameObject;
			}

			// If the prefab is missing, the existing replacement stays as it is.
			if(ReplacementAtlas != null)
			{
				ReferenceAtlas.replacement = ReplacementAtlas.GetComponent<UIAtlas>();
			}

		} //Awake()

	} //ResolutionSwitcher
}
