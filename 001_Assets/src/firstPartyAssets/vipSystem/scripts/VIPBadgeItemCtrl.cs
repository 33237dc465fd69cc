/*
 * Shows the player's VIP rank badge. SetBadgeText writes the rank text and, for a nonzero level no
 * greater than MAX_VIP_LEVELS, hides every level's badge objects before enabling that level's own.
 * PlayScaleAnim adds a burst animation with a sound, and PlayRisingText spawns a rising-text
 * effect.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class VIPBadgeItemCtrl : MonoBehaviour
{
	public UnityEngine.UI.Text badgeText;
	public Animator anim;
	public GameObject risingTextObj;

	[SerializeField()]
	public List<BadgeLevels> vipLevels = new List<BadgeLevels>();

	public void SetBadgeText(string text)
	{
		int number = 0;
		// Text that is not a number leaves the badge unchanged.
		bool isNumeric = int.TryParse(text, out number);

		if (isNumeric)
		{
			badgeText.text = string.Format(Text.Inst["vip_rank"], number);
			// A level of 0 or above the maximum still updates the text but leaves the badge
			// objects as they were.
			if (number == 0 || number > VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS)
			{
				return;
			}

			SetHudState(number);
		}
	}

	public void PlayScaleAnim()
	{
		if (anim != null)
		{
			anim.Play("burst");
			Jukebox.Inst.PlaySFX("SFX_magicExplosion");
		}
	}

	public void PlayRisingText()
	{
		if (risingTextObj != null)
		{
			// The copy is parented under this badge, and its local transform is reset before its
			// animation starts.
			GameObject go = Instantiate(risingTextObj) as GameObject;

			if (go != null)
			{
				go.transform.SetParent(this.transform);
				go.transform.localScale = Vector3.one;
				go.transform.localRotation = Quaternion.identity;
				go.transform.localPosition = Vector3.zero;
				go.GetComponent<VIPRisingText>().PlayRisingAnim();
			}
		}
	}

	private void SetHudState(int level)
	{
		TurnOffPreviousItems();

		// Badges are shown only when the inspector list has exactly one entry per VIP level; level
		// 3 uses vipLevels[2].
		if (vipLevels.Count == VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS)
		{
			BadgeLevels bl = vipLevels[level - 1];

			if (bl != null)
			{
				List<GameObject> goList = bl.levelBadgeItems;

				foreach (var go in goList)
				{
					go.SetActive(true);
				}
			}
		}
	}

	private void TurnOffPreviousItems()
	{
		foreach (var bdItem in vipLevels)
		{
			foreach (var go in bdItem.levelBadgeItems)
			{
				go.SetActive(false);
			}
		}
	}

	[Serializable]
	public class BadgeLevels
	{
		[SerializeField()]
		public List<GameObject> levelBadgeItems = new List<GameObject>();
	}
}
