/*
 * Drives the clubhouse building on the island map. It hides the building when the club feature is
 * off. It lights the house once the player has reached the required level or has a cached club. It
 * keeps both icon images in sync with the player's club through three club events. A PlayerPrefs
 * flag set on click makes later enables jump straight to the lit idle state instead of playing the
 * light-up.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubhouseIslandUI : MonoBehaviour {
	
	public Image clubIconImg;
	public Image clubIconImg2;
	public Animator houseAnimator;

	void Awake()
	{
		// Created, joined and updated club events all route to the same icon refresh.
		ClubsOperationManager.Inst.onSuccessfullyUpdatedPlayerClub += OnPlayerClubUpdate;
		ClubsOperationManager.Inst.onSuccessfullyCreatedClub += OnPlayerClubUpdate;
		ClubsOperationManager.Inst.onSuccessfullyJoinedClub += OnPlayerClubUpdate;
	}

	void OnDestroy()
	{
		ClubsOperationManager.Inst.onSuccessfullyUpdatedPlayerClub -= OnPlayerClubUpdate;
		ClubsOperationManager.Inst.onSuccessfullyCreatedClub -= OnPlayerClubUpdate;
		ClubsOperationManager.Inst.onSuccessfullyJoinedClub -= OnPlayerClubUpdate;
	}

	void Start()
	{
		// Unity calls OnEnable before Start, so the lighting logic has already run once when this
		// hides the object.
		if (!ClubsCfg.Inst.CLUB_FEATURE_ON)
		{
			gameObject.SetActive(false);
			return;
		}
	}

	void OnEnable()
    {
		IslandManager.IslandInfo maxLevelInfo = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID);
		if (maxLevelInfo.CurrentLevelNum >= ClubsCfg.Inst.levelRequiredToHaveClubFeature
			|| ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall() != null)
		{
			// After the player has clicked the house once, the lit idle state plays directly
			// instead of triggering the light-up transition.
			if (PlayerPrefs.GetInt("club_house_island1_anim", 0) == 1)
			{
				houseAnimator.Play("clubhouseMap_lightIdle");
			}
            else
            {
                houseAnimator.SetBool("lightup", true);
            }
		}
	}

	public CoroutineHandle OnClick()
	{
		IslandManager.IslandInfo maxLevelInfo = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID);
		if (maxLevelInfo.CurrentLevelNum >= ClubsCfg.Inst.levelRequiredToHaveClubFeature
			|| ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall() != null)
		{
			// Records the click only when the house is unlocked, so the light-up still plays on
			// the next enable otherwise.
			PlayerPrefs.SetInt("club_house_island1_anim", 1);
		}

		return ClubHudButtonController.Inst.OnClicked();
	}

	public void OnPlayerClubUpdate(ClubModel club)
	{
		// A null club asks for the icon with a null id, the same lookup OnPlayerLeftClub uses.
		clubIconImg.sprite = ClubIconData.Inst.FindSprite(club != null ? club.iconId : null);
		clubIconImg2.sprite = clubIconImg.sprite;
	}
	
	public void OnPlayerLeftClub(ClubModel club)
	{
		clubIconImg.sprite = ClubIconData.Inst.FindSprite(null);
		clubIconImg2.sprite = clubIconImg.sprite;
	}
}
