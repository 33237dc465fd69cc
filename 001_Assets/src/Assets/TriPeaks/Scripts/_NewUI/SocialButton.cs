/*
 * Keeps a social panel button's enabled state in step with the rows in socialContent. OnEnable
 * starts a loop that checks the rows every 0.2 seconds and applies a rule chosen by the button
 * type. The result sets Button.interactable and the disable overlay, and for SelectAll it also
 * sets a checkmark. OnEnable also resets the SelectAll label and clears the checkmark before the
 * first check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SocialButton : MonoBehaviour 
{
	public enum ButtonType
	{
		SelectAll,
		SendInvite,
		AskForHelp,
		CollectAll,
		HelpAll
	}
	
	public Button button;
	public UnityEngine.UI.Text text;
	public ButtonType type; 
	public SocialContent socialContent;
	public GameObject disable;
	public GameObject checkmark;
	
	void OnEnable()
	{
		UpdateMgr.Inst.StartSequence (gameObject, CheckStatus(), SequenceType.RealTime, true, false);
		
		if (type == ButtonType.SelectAll)
		{
			text.text = Text.Inst ["socialui_button_selectall"];
			checkmark.SetActive (false);
		}
	}
	
	IEnumerator CheckStatus()
	{
		while (true)
		{
			bool interactable = false;
			
			// For the list buttons the child count includes the search box, which is why the tests
			// below use "> 1" and "+ 1".
			int numItems = socialContent.contentPage.childCount;
			if (type == ButtonType.SelectAll && numItems > 1)
			{
				foreach (Transform child in socialContent.contentPage)
				{
					if (child.gameObject != socialContent.searchBox.gameObject)
					{
						SocialListItem itemInfo = child.GetComponent <SocialListItem>();
						// The button counts as usable as soon as one row other than the search box
						// has a progress fill of zero.
						if (itemInfo.progressImage.fillAmount == 0)
						{
							interactable = true;
							break;
						}
					}
				}
				// Example: 6 children are the search box plus 5 rows. With 3 selected and 2 on
				// cooldown, 3 + 2 + 1 = 6, so the checkmark shows.
				if (interactable && numItems == (socialContent.selectedFriends.Count + socialContent.cooldownFriends.Count + 1))
				{
					checkmark.SetActive (true);
				}
				else
				{
					checkmark.SetActive (false);
				}
			}
			else if (type == ButtonType.SendInvite || type == ButtonType.AskForHelp)
			{
				if (numItems > 1 && socialContent.selectedFriends.Count > 0)
				{
					interactable = true;
				}
			}
			else if (type == ButtonType.CollectAll)
			{
				if (numItems > 0)
				{
					foreach (Transform child in socialContent.contentPage)
					{
						// Every child of an inbox page is expected to carry a SocialInboxItem.
						// CollectAll accepts Gift or Invited rows, and HelpAll accepts Asked or
						// Invited rows.
						SocialInboxItem itemInfo = child.GetComponent <SocialInboxItem>();
						if (itemInfo.inboxItemType == SocialInboxItem.InboxItemType.Gift || itemInfo.inboxItemType == SocialInboxItem.InboxItemType.Invited)
						{
							interactable = true;
							break;
						}
					}
				}
			}
			else if (type == ButtonType.HelpAll)
			{
				if (numItems > 0)
				{
					foreach (Transform child in socialContent.contentPage)
					{
						SocialInboxItem itemInfo = child.GetComponent <SocialInboxItem>();
						if (itemInfo.inboxItemType == SocialInboxItem.InboxItemType.Asked || itemInfo.inboxItemType == SocialInboxItem.InboxItemType.Invited)
						{
							interactable = true;
							break;
						}
					}
				}
			}
			
			button.interactable = interactable;
			// The overlay is active exactly when the button is not interactable, and it is toggled
			// only when it is out of step.
			if (disable.activeSelf == interactable)
			{
				disable.SetActive (!interactable);
			}
			
			yield return WaitTimer.Wait(.2f);
		}
	}
}
