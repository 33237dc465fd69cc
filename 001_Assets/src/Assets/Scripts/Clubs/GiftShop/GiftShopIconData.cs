/*
 * Maps icon ids to sprites set in the Inspector and exposes the first awakened instance as Inst;
 * GetSpriteById returns the first matching sprite, or null.
 */
using UnityEngine;

public class GiftShopIconData : MonoBehaviour {
	[System.Serializable]
	public class GiftShopIcon {
		public string id;
		public Sprite sprite;
	}

	public GiftShopIcon[] icons;	
	public static GiftShopIconData Inst;
	
	private void Awake(){
		if (Inst == null){
			Inst = this;
		}
	}
	
	public Sprite GetSpriteById(string id){
		foreach (GiftShopIcon icon in icons){
			if (icon.id == id){
				return icon.sprite;
			}
		}
		return null;
	}
}
