/*
 * Shows the sprite for a club icon id and, on click, hands that id to the club browse controller
 * through LoadAndCall.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubIconPanel : MonoBehaviour {
	public string iconId;
	public Image imgUI;
	
	private void Start () {
		SetupIcon(iconId);
	}
	
	public void SetupIcon (string iconId_) {
		// Stored so later clicks send the id that is shown.
		this.iconId = iconId_;
		this.imgUI.sprite = ClubIconData.Inst.FindSprite(iconId); 
	}
	
	public CoroutineHandle OnClicked () {
		ClubBrowseUIController.LoadAndCall(delegate(ClubBrowseUIController inst) {
			inst.IconClicked (this.iconId);
		});
		return null;
	}
}
