/*
 * Connects club events and goal completion to portrait collection progress while the component
 * lives; Start subscribes three handlers and OnDestroy removes the same three. A club update
 * reports the member count when the player owns the club. A perk sync fetches the player's member
 * record to report lifetime contribution. Any goal completion sets the new-portrait flag and shows
 * the HUD badge.
 */
using UnityEngine;
using System;

public class PortraitCollectionTracker : MonoBehaviour
{
	public static bool isOpenAnimPlayed = false;
	public static Delegates.Action<string> OnSetPortrait;

	void Start()
	{
		ClubsOperationManager.Inst.onSuccessfullyUpdatedPlayerClub += OnSuccessfullyUpdatedPlayerClub;
		ClubsOperationManager.Inst.onClubPerksSynced += OnClubPerksSynced;

		// The event is static, so the unsubscribe in OnDestroy is what stops a destroyed tracker
		// from being called.
		CollectionGoalSyncData.OnGoalComplete += OnGoalComplete;
	}

	void OnDestroy()
	{
		ClubsOperationManager.Inst.onSuccessfullyUpdatedPlayerClub -= OnSuccessfullyUpdatedPlayerClub;
		ClubsOperationManager.Inst.onClubPerksSynced -= OnClubPerksSynced;

		CollectionGoalSyncData.OnGoalComplete -= OnGoalComplete;
	}

	void OnGoalComplete()
	{
		FlagInventory.Inst.SetBool(PortraitCollectionData.KEY_NEW_PORTRAIT, true, true);
		RalteroHud.Inst.ShowPCBadge();
	}

	void OnSuccessfullyUpdatedPlayerClub(ClubModel clubModel)
	{
		if (clubModel == null)
		{
			return;
		}

		if (clubModel.ownerId == PlayerData.GetPlayerData().userId)
		{
			PCBasicProgressSyncData.ReportProgress(PCGoalTaskType.CLUB_LEADER, clubModel.memberCount);
		}
	}

	void OnClubPerksSynced(ClubPerksModel perksModel)
	{
		if (perksModel == null)
		{
			return;
		}

		ClubsOperationManager.Inst.GetMember(PlayerData.GetPlayerData().userId, true, true,
			delegate(ClubMemberModel memberModel, ClubsOperationError error) {
				if (error == null)
				{
					// Reported only when the member fetch returned no error; the contribution is
					// truncated to int.
					PCBasicProgressSyncData.ReportProgress(PCGoalTaskType.LIFETIME_CONTRIBUTION, (int) memberModel.lifetimeContribution);
				}
			}, false);
	}

	static Delegates.Action<ClubMemberModel, ClubsOperationError> m_originalOnCUDelegate;
}
