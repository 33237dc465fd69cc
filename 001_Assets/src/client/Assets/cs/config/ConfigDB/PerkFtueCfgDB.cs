/*
 * Holds tutorial step configs and a fake perk model for those steps. Each step names its category,
 * the character and animation to show, how it syncs and finishes, which clicks it blocks, and
 * optional arrow, highlight and tag data. The shared instance comes from the global
 * TripeaksGlobals object. DeepCopy hands out a fake model that callers can change without altering
 * the asset.
 */
using UnityEngine;

[System.Serializable]
public class PerkFtueCfgDB : ScriptableObject {

	public PerkFtueCfg[] cfgs;
	public PerkFtueFakeData fakeFtuePerkData;
	
	[System.Serializable]
	public class PerkFtueCfg{
		public string id;
		public EVENT_RECURING isRecuringEvent;
		public Category category;
		public string message;
		public Character characterToShow;
		public string characterAnimName;
		/// <summary>
		/// Anchor used when a step leaves the locator unset.
		/// </summary>
		public string locator = "loc_bottom";
		public SyncMethod syncMethod;
		public FINISH_METHOD finishMethod;
		public FTUE_SOURCE source;
		public BLOCK_CLICK blockClick;
		public string clickException;
		// force to only block those who are clickException listed.
		public bool forceOnlyClickException;
		public bool needShowMoreDialogSymbol = true;
		public bool needArrow;
		public string arrowLocation;
		public bool needHighlight;
		public string[] highlightObjs;
		public string[] tags;
		/// <summary>
		/// Exact, case-sensitive match; a null or empty tag array gives false.
		/// </summary>
		public bool HasTag(string tag)
		{
			if(tags == null || tags.Length == 0)
				return false;
			foreach(var t in tags)
			{
				if(t == tag)
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// Grows the array by one with each call by copying it, so adding a tag that is already
		/// present stores it twice; HasTag can be checked first when tags must stay unique.
		/// </summary>
		public void AddTag(string tag)
		{
			if(tags == null)
			{
				tags = new string[1];
				tags[0] = tag;
			}
			else
			{
				int length = tags.Length;
				string[] newTags = new string[length+1];
				System.Array.Copy(tags, newTags, length);
				newTags[length] = tag;
				tags = newTags;
			}
		}
	}
	[System.Serializable]
	public class PerkFtueFakeData{
		public ClubPerksModel ftueFakePerks;
		public int volcanoCooldownMax;

		/// <summary>
		/// Builds fresh ClubPerksModel and PerkModel objects, copying only the meter, the cooldown
		/// counter, each perk's max, progress and id, and the volcano max and cooldown max; other
		/// model fields keep their defaults. Throws if ftueFakePerks, its perksInfo or its
		/// volcanoSetting is null.
		/// </summary>
		public PerkFtueFakeData DeepCopy{
			get
			{
				PerkFtueFakeData copy = new PerkFtueFakeData();
				copy.volcanoCooldownMax = this.volcanoCooldownMax;
				ClubPerksModel model = new ClubPerksModel();
				model.volcanoMeter = this.ftueFakePerks.volcanoMeter;
				model.volcanoCoolDownCounter = this.ftueFakePerks.volcanoCoolDownCounter;
				model.perksInfo = new PerkModel[this.ftueFakePerks.perksInfo.Length];
				for(int i =0; i< model.perksInfo.Length;i++)
				{
					PerkModel perkCopy = new PerkModel();
					perkCopy.max = this.ftueFakePerks.perksInfo[i].max;
					perkCopy.progress = this.ftueFakePerks.perksInfo[i].progress;
					perkCopy.perkId =this.ftueFakePerks.perksInfo[i].perkId;
					model.perksInfo[i] = perkCopy;
				}
				model.volcanoSetting = new ClubPerksModel.VolcanoSettingModel();
				model.volcanoSetting.volcanoMax = this.ftueFakePerks.volcanoSetting.volcanoMax;
				model.volcanoSetting.volcanoCoolDownMax = this.ftueFakePerks.volcanoSetting.volcanoCoolDownMax;
				copy.ftueFakePerks = model;
				return copy;
			}
		}
		
	}
	public static PerkFtueCfgDB Inst{get{return TripeaksGlobals.Inst.perkFtueDBCfg;}}


	/// <summary>
	/// Unity stores enum fields as integers, so inserting or reordering entries shifts the meaning
	/// of values already saved in assets; new entries belong at the end.
	/// </summary>
	public enum Category{
		EARN_INTRO,
		VOLCANO_ERUPTION,
		RESULT_INTRO,
		EXISTING_MEMBER_INTRO,
		ENTRY,
		TRIBUTE_INTRO,
		TRIBUTE_INTRO_PREGAME,
		TRIBUTE_INTRO_RESULT,
		NO_EVENT,
		BRIDGE_EARN_INTRO,
		VOLCANO_INTRO,
		VOLCANO_COOL,
		TRIBUTE_INTRO_INGAME,
		CLUB_HOUSE,
		PERK_EXPIRATION,
		BRIDGE_EARN_INTRO_PERK_FULL,
		VIP_INTRO_1,
		VIP_INTRO_2,
		VIP_BENEFITS_OFF,
		VIP_ALOHA,
		VOLCANO_CARD,
		TREASURE_SHRINE,
	};
	
	public enum Character{
		PELE,
		TIKI,
		KAHUNA,
	};
	public enum EVENT_RECURING{
		NO,
		YES,
	};
	public enum SyncMethod{
		DEVICE,
		PLAYER,
		/// <summary>
		/// LOCAL shares DEVICE's value, so the two cannot be told apart at runtime.
		/// </summary>
		LOCAL = DEVICE,
	};
	
	public enum FINISH_METHOD{
		AUTO,
		MANUAL,
		CLICK,
	};
	public enum FTUE_SOURCE{
		VIP,
		CLUB,
		INGAME,
		VOLCANOCARD,
		DEV,
	};

	public enum BLOCK_CLICK{
		/// <summary>
		/// YES is the zero value, so a step whose field is left at its default blocks clicks.
		/// </summary>
		YES,NO,
	};
}
