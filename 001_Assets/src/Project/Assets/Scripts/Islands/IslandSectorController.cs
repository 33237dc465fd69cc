/*
 * Applies an island's sector config to the scene. Refresh looks up the config by trackID and
 * islandID, unlocks every sector up to the last enabled one and switches its object lists, then
 * plays the cloud animation and places the flag sign for that last sector. ShowFlagSignDialog
 * shows an alert with translated title, message and button text plus the configured image.
 */
using System;
using UnityEngine;

public class IslandSectorController : MonoBehaviour {
	public int trackID;     //eg. TokiSeas=5
	public int islandID;    //tikiseas land ids ~ {3, 4, 5}, get from key trackID
	public Animator cloudAnimator;
	public GameObject flagSignPrefab;       //TikiSeas_SunkenIsland_FlagSign_Locked_Animal.prefab inside TikiSeas_SunkenIsland.prefab

	public Sprite dialogImgSprite;			//Used for Dialog message when tapping on locked flag
	public string dialogTitle;
	public string dialogMsg;
	public float dialogImgScale;
	public float dialogImgDeltaY;

	public IslandSector[] islandSectors; //sets of objects to disable/enable

	/// <summary>
	/// Does nothing when no config or no sector list exists.
	/// </summary>
	public void Refresh(){
		IslandSectorCfg cfg = IslandSectorCfgDB.Inst.GetCfg(trackID, islandID);
		if (cfg != null && islandSectors != null) {
			int lastEnabledSector = cfg.lastEnabledSectorId;
			for (int i=0; i<islandSectors.Length; i++) {
				IslandSector sector = islandSectors[i];
				if (sector != null) {
					// With lastEnabledSectorId 3, sectors 1 to 3 are unlocked and toggled and only
					// sector 3 gets the animation and the flag; higher sectors are left untouched.
					if (sector.sectorId <= lastEnabledSector) { //old sectors
						sector.locked = false;
						if (sector.objsToDisable != null) {
							for (int x=0; x<sector.objsToDisable.Length; x++) {
								sector.objsToDisable[x].SetActive(false);
							}
						}
						if (sector.objsToEnable != null) {
							for (int x=0; x<sector.objsToEnable.Length; x++) {
								sector.objsToEnable[x].SetActive(true);
							}
						}
					}
					if (sector.sectorId == lastEnabledSector) { //new sectors
						if (cloudAnimator != null) {
							cloudAnimator.Play(sector.animationToPlay);                     //SectorCloud_Open
						}

						if (flagSignPrefab != null) {
							if (sector.flagSignLocator) {
								// The one flag sign object is reparented, not copied, with its
								// local position and scale reset and its world rotation cleared; a
								// sector without a locator hides it instead.
								flagSignPrefab.transform.SetParent(sector.flagSignLocator);             //TikiSeas_SunkenIsland_FlagSign_Locked_Animal.prefab
								flagSignPrefab.transform.localPosition = Vector3.zero;
								flagSignPrefab.transform.localScale = Vector3.one;
								flagSignPrefab.transform.rotation = Quaternion.identity;
								flagSignPrefab.SetActive(true);
							} else {
								flagSignPrefab.SetActive(false);
							}
						}
					}
				}
			}
		}
	}

	public void ShowFlagSignDialog(){
		GenericDialog.Inst.Alert(Text.Inst.TranslateIfContains(dialogTitle), Text.Inst.TranslateIfContains(dialogMsg),
		    Text.Inst.TranslateIfContains("ok"), null, 
		    Ixviro.V1_1.DialogType.DIALOG, 
		    dialogImgSprite, dialogImgScale, dialogImgDeltaY);
	}

	#region Internal Classes
	[Serializable]
	public class IslandSector {
		public int sectorId = 2;
        public RectTransform flagSignLocator;    //Where the flag sign prefab will be instantiated
        public GameObject[] objsToDisable;      //FindChild
        public GameObject[] objsToEnable;       //FindChild
        public string animationToPlay;
		public int lastAvailableLevelId = 30; //bounds available levels in this sector range (required for animal rescue)
		public bool locked = true;
	}
	#endregion Internal Classes
}
