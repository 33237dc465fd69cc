/*
 * Singleton that holds the perk numeral colors and three icon sets and looks up icon sprites by
 * id. FindSprite searches icons first, then specialIcons, and falls back to the first regular icon
 * when nothing matches. specialIconsForPerkIsland isn't searched here.
 */
using UnityEngine;

public class PerkNumeralData : MonoBehaviour
{
	public static PerkNumeralData Inst;

	public Color defaultNumColor;
	public Color activeNumColor;
	public Color inactiveNumColor;

	public PerkNumIcon[] icons;
	public PerkNumIcon[] specialIcons;
	public PerkNumIcon[] specialIconsForPerkIsland;

	void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
		}
		else
		{
			Destroy(this);
			TPL.Error("Duplicated PerkNumeralData");
		}
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	public string DefaultIconId
	{
		get
		{
			if (icons == null || icons.Length == 0)
			{
				TPL.Error("Perk numeral icons are empty", TPL.Topic.PERKS);
				return null;
			}

			// The first entry of icons serves as the default id and also as FindSprite's fallback.
			return icons[0].id;
		}
	}


	public Sprite FindSprite(string iconId) 
	{ 
		if (!string.IsNullOrEmpty(iconId))
		{
			foreach (PerkNumIcon sp in icons)
			{
				if (sp.id == iconId) 
				{ 
					return sp.sprite;
				}
			}
			foreach (PerkNumIcon sp in specialIcons)
			{
				if (sp.id == iconId) 
				{ 
					return sp.sprite;
				}
			}
		}

		// Error!!!!! Don't find one

        return icons[0].sprite;
	}

	/// <summary>
	/// Returns null when the perk, its cfg or its override icon is missing. Only an override id
	/// goes through the id lookup and its fallback.
	/// </summary>
	public Sprite FindSprite(PerkModel perkModel)
	{
		if (perkModel != null)
		{
			// Get Cfg
			var cfg = perkModel.GetCfg();
			if (cfg == null || string.IsNullOrEmpty(cfg.overrideIcon))
			{
				return null; 
			}
			return FindSprite(cfg.overrideIcon);
		}
		return null;
	}

	[System.Serializable]
	public class PerkNumIcon
	{
		public string id;
		public Sprite sprite;
	}
}
