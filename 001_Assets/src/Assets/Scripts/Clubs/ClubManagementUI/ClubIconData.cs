/*
 * Holds one scene-wide table pairing club icon ids with sprites, reached through the static Inst;
 * a later duplicate removes itself and logs an error, and Inst clears when the registered one is
 * destroyed.
 */
using System;
using UnityEngine;

// This is a component attached to the clubmanager
public class ClubIconData : MonoBehaviour
{
	public static ClubIconData Inst;
	
	[Serializable]
	public class ClubIcon {
		public string id;
		public Sprite sprite;
	}
	
	public ClubIcon[] icons;
	
	private void Awake () {
		if (Inst == null) {
			Inst = this;
		} else {
			Destroy(this);
			TPL.Error ("Duplicated ClubIconData", TPL.Topic.NONE);
		}
	}
	
	private void OnDestroy() {
		if (Inst == this) {
			Inst = null;
		}
	}
	
	public string DefaultIconId {
		get {
			if (icons == null || icons.Length == 0) {
				TPL.Error ("icons are empty", TPL.Topic.CLUBS);
				return null;
			}
			return icons[0].id;
		}
	}
	
	public Sprite FindSprite (string iconId) {
		if (iconId != null) {
			foreach (var icon in icons) {
				if (icon.id == iconId)
					return icon.sprite;
			}
		}
		// A null or unmatched id falls back to the first entry's sprite.
		return icons[0].sprite; // returns the fist one by default
	}
}
