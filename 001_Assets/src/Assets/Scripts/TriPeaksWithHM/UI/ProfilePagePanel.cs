/*
 * A Unity panel that fills a profile card with a name, portrait, club, gold-star total, last level
 * and island. The card can show the local player, a Facebook friend, or a guest looked up by
 * player id. Data arrives through callbacks from shared singletons such as ProfilePageData,
 * PlayerData, IslandManager, ClubsOperationManager and the network helpers. Most callbacks first
 * test `!this` because the panel may be destroyed before a reply arrives. Clear resets the card to
 * placeholders before a profile is drawn. The club buttons chain a club lookup into a second
 * request and report the outcome in a dialog, and renaming runs as a keyboard coroutine that ends
 * in a priced confirmation.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using System.Text;
using Ixviro.V1_1;
using MiniJSON;
using Facebook.Unity;


/// <summary>
/// Unity adds a Text and an InputField to the GameObject if either is missing when this component
/// is attached.
/// </summary>
[RequireComponent(typeof(UnityEngine.UI.Text))]
[RequireComponent(typeof(InputField))]
public class ProfilePagePanel : MonoBehaviour
{
	/// <summary>
	/// Label holding the displayed name; keyboard editing writes to it, and SaveProfileData copies
	/// its text into PlayerData.
	/// </summary>
	public UnityEngine.UI.Text playerNameForDevice;
	public InputField playerNameForEditor;
	public UnityEngine.UI.Text clubName;
	public UnityEngine.UI.Text goldStarCount;
	public UnityEngine.UI.Text lastIsland;
	public UnityEngine.UI.Text lastLevel;
	public UnityEngine.UI.Text change;
	public Image playerImage;

	public readonly int maxNameLength = 20;

	public BetterButton btnPlayerPic;
	public GameObject editBtn;
	public GameObject changeBtn;
	public GameObject clubText;
	public GameObject clubBg;
	public GameObject clubIcon;

	/// <summary>
	/// Static, so it is shared by every instance of this panel; a new edit is refused while any
	/// keyboard opened here is still active.
	/// </summary>
	static TouchScreenKeyboard keyboard;

	[HideInInspector]
	public string originalName;
	[HideInInspector]
	public string originalPicId;

	/// <summary>
	/// Counts Facebook name requests and is never reset here. Each SetFacebookName call increments
	/// it before sending, and errors retry while it is at most 3, so from 0 that gives four
	/// requests in all.
	/// </summary>
	int retry = 0;

	public void Initialize()
	{
		ProfilePageData profileData = ProfilePageData.Inst;
		if (profileData != null)
		{
			profileData.Initialize();
		}
	}

	/// <summary>
	/// Shows the loading text and blanks the counters and club widgets. Without ProfilePageData
	/// only the material is cleared, so the previous sprite stays visible.
	/// </summary>
	public void Clear()
	{
		InlinePicText.DrawLocalizedText(playerNameForDevice,
			Text.Inst.TranslateIfContains("socialui_loading"));
		playerNameForEditor.text = Text.Inst.TranslateIfContains("socialui_loading");
		InlinePicText.DrawLocalizedText(clubName, string.Empty);
		InlinePicText.DrawLocalizedText(goldStarCount, string.Empty);
		InlinePicText.DrawLocalizedText(lastIsland, string.Empty);
		InlinePicText.DrawLocalizedText(lastLevel, string.Empty);
		TurnOffClub();

		if (ProfilePageData.Inst != null)
		{
			playerImage.sprite = ProfilePageData.Inst.defaultSprite;
			playerImage.material = ProfilePageData.Inst.originalMaterial;
		}
		else
		{
			playerImage.material = null;
		}
	}

	private void TurnOffClub()
	{
		clubText.SetActive(false);
		clubBg.SetActive(false);
		clubIcon.SetActive(false);
	}

	/// <summary>
	/// Called only when a club name that is not blank arrives, so players with no club keep the
	/// widgets hidden by Clear.
	/// </summary>
	private void TurnOnClub()
	{
		clubBg.SetActive(true);
		clubText.SetActive(true);
		clubIcon.SetActive(true);
	}

	/// <summary>
	/// Looks up the other player's club, reads the local player's name, then sends a join request
	/// for that club. When the handler is given, it runs once on each ending path: lookup error, no
	/// club id, join error, or after the result dialog.
	/// </summary>
	public void DoOnClickRequestToJoin(string otherPlayerUUID, Delegates.Action handler = null)
	{
		ClubsOperationManager.Inst.GetClubByUserId(otherPlayerUUID, (club, error) => 
			{
				if(error != null)
				{
					TPL.Warn("Error getting club name for user : " + otherPlayerUUID + " " + error.message, TPL.Topic.PROFILE_PAGE);
					string message = error.alertMessage;
					// NOT_FOUND and NO_INTERNET swap in fixed texts; any other code keeps the
					// server's alertMessage.
					if(error.code == GAENetworkError.NOT_FOUND)
					{
						message = ClubsText.CLUB_NON_EXIST;
					}
					else if(error.code == GAENetworkError.NO_INTERNET)
					{
						message = ClubsText.NO_INTERNET_MSG;
					}
					GenericDialog.Inst.Alert(error.alertTitle, message, "OK");
					if(handler != null)
					{
						handler();
					}
					return;
				}

				// An empty clubId means the other player is in no club, so no request is sent.
				if(!string.IsNullOrEmpty(club.clubId))
				{
					// The ids passed are the current Facebook user and the local userId, so the
					// join is sent under the local player's name.
					ProfilePageData.Inst.GetPlayerName((username) =>
						{
							ClubsOperationManager.Inst.RequestJoinClub(
								username, club.clubId, null, "profile_page", (msg, clubError) => 
								{	
									if(clubError != null)
									{
										// AUTH_FAIL means the member already joined. Unmatched
										// codes fall to alertMessage, so the UNKNOWN_ERROR_MSG
										// start value is always replaced.
										string errMsg = ClubsText.UNKNOWN_ERROR_MSG;
										if(clubError.code == GAENetworkError.AUTH_FAIL)
										{
											errMsg = ClubsText.MEMBER_ALREADY_JOINED;
										}
										else if(clubError.code == GAENetworkError.NOT_FOUND)
										{
											errMsg = ClubsText.CLUB_NON_EXIST;
										}
										else if(clubError.code == GAENetworkError.NOT_QUALIFIED)
										{
											errMsg = ClubsText.CLUB_JOIN_NOT_QUALIFIED;
										}
										else if(clubError.code == GAENetworkError.NO_INTERNET)
										{
											errMsg = ClubsText.NO_INTERNET_MSG;
										}
										else
										{
											errMsg = clubError.alertMessage;
										}
										GenericDialog.Inst.Alert(
											clubError.alertTitle, 
											errMsg, 
											"OK");
										if (handler != null)
										{
											handler ();
										}
										return;
									}
						
									// msg.data is JSON, and both success branches format their
									// text with its "clubName" entry. Any other message type shows
									// no dialog but still reaches the handler.
									var jsonnode = Json.Deserialize(msg.data) as Dictionary<string, object>;
									var jsonMsgType = msg.type;
									switch(jsonMsgType)
									{
									case "pending_request":
										GenericDialog.Inst.Alert(
											ClubsText.CLUB_INBOX_GENERIC_TITLE_SUCCESS,
											string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_RECOMMEND_SUCCESS),
											              jsonnode["clubName"]), 
											"OK");
										break;
									// A confirmed join also gives the alert a callback that
									// deletes inbox message msg.msgId for the local user.
									case "request_confirm":
										GenericDialog.Inst.Alert(
											ClubsText.CLUB_INBOX_GENERIC_TITLE_SUCCESS,
											string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_JOIN_SUCCESS),
												jsonnode["clubName"]), 
											"OK", 
											() =>
											{
												InboxNetwork.Inst.DeleteMsg(PlayerData.GetPlayerData().userId, 
													msg.msgId);
											});
										break;
									default:
										break;
									}
						
									if (handler != null)
									{
										handler();
									}
								});
						}, AccessToken.CurrentAccessToken.UserId, PlayerData.GetPlayerData().userId);
				}
				else if(handler != null)
				{
					handler();
				}
			});
	}
	
	/// <summary>
	/// Looks up the local player's own club and invites inviteeId into it. Unmatched error codes
	/// show UNKNOWN_ERROR_MSG here, not the server text, and AUTH_FAIL means the member already
	/// left.
	/// </summary>
	public void DoOnClickInvite(string inviteeId, Delegates.Action handler = null)
	{
		var userId = PlayerData.GetPlayerData().userId;

		ClubsOperationManager.Inst.GetClubByUserId(userId, (clubModel, clubError) =>
			{
				if(clubError != null)
				{
					string title = clubError.alertTitle;
					string errMsg = ClubsText.UNKNOWN_ERROR_MSG;
					if(clubError.code == GAENetworkError.NOT_FOUND)
					{
						errMsg = ClubsText.CLUB_NON_EXIST;
					}
					else if(clubError.code == GAENetworkError.NO_INTERNET)
					{
						errMsg = ClubsText.NO_INTERNET_MSG;
					}
					GenericDialog.Inst.Alert(title, errMsg, "OK");
					if (handler != null)
					{
						handler();
					}
					return;
				}

				ClubsOperationManager.Inst.InviteMembers(userId, clubModel.clubId, new string[]{inviteeId}, "profile_page", (error) =>
					{
						if(error != null)
						{
							string message = ClubsText.UNKNOWN_ERROR_MSG;
							if(error.code == GAENetworkError.AUTH_FAIL)
							{
								message = ClubsText.MEMBER_ALREADY_LEFT;
							}
							else if(error.code == GAENetworkError.NOT_FOUND)
							{
								message = ClubsText.CLUB_NON_EXIST;
							}
							else if(error.code == GAENetworkError.NO_INTERNET)
							{
								message = ClubsText.NO_INTERNET_MSG;
							}
							GenericDialog.Inst.Alert(error.alertTitle, message, "OK");
						}
						else
						{
							GenericDialog.Inst.Alert(ClubsText.CLUB_INBOX_GENERIC_TITLE_SUCCESS, ClubsText.CLUB_INBOX_INVITE_SENT_SUCCESS, "OK");
						}

						if (handler != null)
						{
							handler();
						}
					});
			});
	}

	/// <summary>
	/// Follows the same flow as DoOnClickInvite but calls RecommendClub and shows the
	/// recommend-sent text on success.
	/// </summary>
	public void DoOnClickRecommend(string inviteeId, Delegates.Action handler = null)
	{
		var userId = PlayerData.GetPlayerData().userId;

		ClubsOperationManager.Inst.GetClubByUserId(userId, (clubModel, clubError) =>
			{
				if(clubError != null)
				{
					string title = clubError.alertTitle;
					string errMsg = ClubsText.UNKNOWN_ERROR_MSG;
					if(clubError.code == GAENetworkError.NOT_FOUND)
					{
						errMsg = ClubsText.CLUB_NON_EXIST;
					}
					else if(clubError.code == GAENetworkError.NO_INTERNET)
					{
						errMsg = ClubsText.NO_INTERNET_MSG;
					}
					GenericDialog.Inst.Alert(title, errMsg, "OK");
					if (handler != null)
					{
						handler();
					}
					return;
				}

				ClubsOperationManager.Inst.RecommendClub(userId, clubModel.clubId, new string[]{inviteeId}, "profile_page", (error) =>
					{
						if(error != null)
						{
							string message = ClubsText.UNKNOWN_ERROR_MSG;
							if(error.code == GAENetworkError.AUTH_FAIL)
							{
								message = ClubsText.MEMBER_ALREADY_LEFT;
							}
							else if(error.code == GAENetworkError.NOT_FOUND)
							{
								message = ClubsText.CLUB_NON_EXIST;
							}
							else if(error.code == GAENetworkError.NO_INTERNET)
							{
								message = ClubsText.NO_INTERNET_MSG;
							}
							GenericDialog.Inst.Alert(error.alertTitle, message, "OK");
						}
						else
						{
							GenericDialog.Inst.Alert(ClubsText.CLUB_INBOX_GENERIC_TITLE_SUCCESS, ClubsText.CLUB_INBOX_RECOMMEND_SENT_SUCCESS, "OK");
						}

						if (handler != null)
						{
							handler();
						}
					});
			});
	}

	public void OnEditPlayerName()
	{
		UpdateMgr.Inst.StartSequence(DoEditPlayerName());
	}

	/// <summary>
	/// Runs under UpdateMgr, one loop pass per frame, while the touch keyboard is open, then
	/// validates the final text.
	/// </summary>
	IEnumerator DoEditPlayerName()
	{
		if (keyboard != null && keyboard.active)
		{
			yield break;
		}
		keyboard = TouchScreenKeyboard.Open(playerNameForDevice.text);
		while (keyboard != null && !keyboard.done)
		{
			// Truncates to the limit each frame; with a limit of 20, 23 typed characters leave the
			// first 20.
			if (keyboard.text.Length > ProfilePageData.Inst.MaxNameLength)
			{
				keyboard.text = keyboard.text.Substring(0, ProfilePageData.Inst.MaxNameLength);
			}
			Font f = playerNameForDevice.font;
			// Scans from the end for a character the label's font cannot draw and removes it
			// together with everything after it. For "ab?cd" with ? unsupported, the text becomes
			// "ab". Only one cut is made per frame, and later frames handle any earlier ones.
			for (int i = keyboard.text.Length - 1; i >= 0; i--)
			{
				if (!f.HasCharacter(keyboard.text[i]))
				{
					keyboard.text = keyboard.text.Remove(i);
					break;
				}
			}
			yield return null;
		}

		// On cancel the label keeps its previous text and no cost dialog appears.
		if (keyboard.wasCanceled)
		{
			yield break;
		}

		// The name is rejected when it is empty after trimming or contains a word from the
		// playerName filter.
		bool isNotOk = (!string.IsNullOrEmpty(keyboard.text.Trim()) &&
		                !Crosstales.BadWord.BadWordManager
			.Contains(keyboard.text, CustomWordFilters.playerName)) ? false : true;

		// The censored text is drawn even for a rejected name; CheckNameChangeCount then puts the
		// saved name back.
		string clean = Crosstales.BadWord.BadWordManager.ReplaceAll(keyboard.text, CustomWordFilters.playerName);
		InlinePicText.DrawLocalizedText(playerNameForDevice, clean);
		// Passes no input field, so only the device label is compared and reset.
		CheckNameChangeCount(isNotOk, null, playerNameForDevice);
	}

	public void OnEditPlayerPicture()
	{
		PortraitCollectionUIController.LoadAndCall((inst) => inst.ShowMyCollection(playerNameForDevice.text));
	}

	/// <summary>
	/// Shows "N/A" while the Graph request runs. A null response only logs, an error retries under
	/// the retry budget, and a success is drawn only if the user is still logged in.
	/// </summary>
	void SetFacebookName()
	{
		if (FB.IsLoggedIn)
		{
			InlinePicText.DrawLocalizedText(playerNameForDevice, "N/A");
			retry++;
			FB.API("me?fileds=name", HttpMethod.GET, r => 
				{
					if(!this)
						return;
					
					if (r == null)
					{
						TPL.Warn("Failed to reteive result from Facebook.", TPL.Topic.FACEBOOK, true);
						return;
					}
					else if (!string.IsNullOrEmpty(r.Error))
					{
						if (retry <= 3)
						{
							SetFacebookName();
						}
						else
						{
							TPL.Error("Cannot get facebook name: " + r.Error);
						}
					}
					else
					{
						var result = (Dictionary<string, object>)r.ResultDictionary;
						if (FB.IsLoggedIn)
						{
							InlinePicText.DrawLocalizedText(playerNameForDevice, result["name"].ToString());
						}
					}
				});
		}
	}

	/// <summary>
	/// Asks ProfilePageData for the name of fbId or uuid and falls back to suggestedName. If both
	/// are empty, the label keeps its current text, such as the loading text from Clear.
	/// </summary>
	public void SetPlayerName(string fbId, string uuid = null, string suggestedName = null)
	{
		if(!this)
			return;
		
		ProfilePageData.Inst.GetPlayerName((playerName) => 
			{
				if(!this)
					return;
				
				if (!string.IsNullOrEmpty(playerName))
				{
					InlinePicText.DrawLocalizedText(playerNameForDevice, playerName);
				}
				else if (!string.IsNullOrEmpty(suggestedName))
				{
					InlinePicText.DrawLocalizedText(playerNameForDevice, suggestedName);
				}
			}, fbId, uuid);
	}

	/// <summary>
	/// The card counts as the local player's when fbId is empty or matches the current access
	/// token. The local picId comes from PlayerData, and anyone else's comes from friend info. In
	/// both cases the material is chosen for the returned sprite by ProfilePageData.GetMaterial.
	/// </summary>
	public void SetPlayerPic(string fbId = null)
	{
		if(!this)
			return;
		
		ProfilePageData profileData = ProfilePageData.Inst;
		if(profileData != null)
		{
			InlinePicText.DrawLocalizedText(change, profileData.change);
			// self
			if (string.IsNullOrEmpty(fbId) || fbId == AccessToken.CurrentAccessToken.UserId)
			{
				PlayerData playerData = PlayerData.GetPlayerData();
				if (playerData != null)
				{
					string id = playerData.picId;

					PortraitCollectionData.Inst.GetSpriteById(id, sprite => 
						{
							if(!this)
								return;
							
							if (playerImage != null)
							{
								playerImage.sprite = sprite;
								playerImage.material = profileData.GetMaterial(playerImage.sprite);
							}
						}, fbId);
				}
			}
			// other
			else
			{
				UpdateMgr.Inst.StartSequence(ProfilePageNetwork.Inst.GetFriendsinfo((friendsInfo) =>
					{
						if(!this)
							return;
						
						// Stays null when the friend is missing from the reply or has a null
						// entry; the sprite lookup is still made with that id and fbId.
						string id = null;
						if (friendsInfo != null && friendsInfo.ContainsKey(fbId) && friendsInfo[fbId] != null)
						{
							id = friendsInfo[fbId].picId;
						}

						PortraitCollectionData.Inst.GetSpriteById(id, sprite => 
							{
								if(!this)
									return;
								
								if (playerImage != null)
								{
									playerImage.sprite = sprite;
									playerImage.material = profileData.GetMaterial(playerImage.sprite);
								}
							}, fbId);
					}, fbId, false));
			}
		}
	}

	/// <summary>
	/// Resolves the first island, at track 0 level 1, as a fallback for when the requested level
	/// has no island info. Nothing is drawn without ProfilePageData.
	/// </summary>
	void SetIslandName(int trackId, int levelId)
	{
		if(!this)
			return;
		
		IslandManager im = IslandManager.Inst;
		if (im != null)
		{
			string firstIslandName = null;
			IslandManager.IslandInfo firstInfo = im.GetIslandInfoThroughLevelNum(0, 1, true);
			if (firstInfo != null)
			{
				firstIslandName = firstInfo.islandName;
			}

			IslandManager.IslandInfo currentInfo = im.GetIslandInfoThroughLevelNum(trackId, levelId, true);

			ProfilePageData profileData = ProfilePageData.Inst;
			if (currentInfo != null && profileData != null)
			{
				InlinePicText.DrawLocalizedText(lastIsland, profileData.islandPrefix + " " + currentInfo.islandName);
			}
			else if (profileData != null)
			{
				InlinePicText.DrawLocalizedText(lastIsland, profileData.islandPrefix + " " + firstIslandName);
			}
		}
	}

	/// <summary>
	/// Sums GoldStarCount over every island in IslandManager, so it reflects only the local
	/// player's data.
	/// </summary>
	void SetGoldStarCount()
	{
		if(!this)
			return;
		
		if (IslandManager.Inst)
		{
			int num = 0;
			foreach(var info in IslandManager.Inst.islandInfos)
			{
				num += info.GoldStarCount;
			}
			InlinePicText.DrawLocalizedText(goldStarCount, num.ToString());
		}
	}

	public void SetPlayerProgress(string fbId)
	{
		if(!this)
			return;
		
		if (TriPeaks.Inst)
		{
			// self
			if (string.IsNullOrEmpty(fbId) || fbId == AccessToken.CurrentAccessToken.UserId)
			{
				// Takes the first track with an unlocked level other than 0, checking TIKISEAS,
				// then TIKISKIES, then MAIN.
				int trackId = PlayfieldDataDB.TIKISEAS_TRACK_ID;
				int levelId = TriPeaks.Inst.GetUnlockedLevel(trackId);
				if (levelId == 0)
				{
					trackId = PlayfieldDataDB.TIKISKIES_TRACK_ID;
					levelId = TriPeaks.Inst.GetUnlockedLevel(trackId);
				}
				if (levelId == 0)
				{
					trackId = PlayfieldDataDB.MAIN_TRACK_ID;
					levelId = TriPeaks.Inst.GetUnlockedLevel(trackId);
				}

				// Shows the level before the unlocked one: unlocked 15 shows 14, while 1 stays 1
				// and 0 stays 0.
				if (levelId > 1)
				{
					levelId--;
				}

				ProfilePageData profileData = ProfilePageData.Inst;
				if(profileData != null)
				{
					InlinePicText.DrawLocalizedText(lastLevel, profileData.levelPrefix + " " + levelId.ToString());
				}

				SetIslandName(trackId, levelId);

				SetGoldStarCount();
			}
			//others
			else
			{
				// For another player, the fields stay as Clear left them when the friend info has
				// no entry for fbId.
				UpdateMgr.Inst.StartSequence(ProfilePageNetwork.Inst.GetFriendsinfo((friendsInfo) =>
					{
						if(!this)
							return;
						
						if (friendsInfo != null && friendsInfo.ContainsKey(fbId))
						{
							PlayerModel playerModel = friendsInfo[fbId];
							SetFriendProgress(playerModel);
							SetFriendGoldStarCount(playerModel);
						}
					}, fbId, false));
			}
		}
	}

	/// <summary>
	/// Picks the highest of the main, skies and seas tracks and its longest level. With no track
	/// found, track 0 and level 0 make SetIslandName use its first-island fallback. Unlike the
	/// local path, there is no decrement here.
	/// </summary>
	void SetFriendProgress(PlayerModel playerModel)
	{
		if(!this)
			return;
		
		if (playerModel == null)
		{
			return;
		}
		PlayerModelLevelTrack[] tracks = playerModel.levelData;
		List<int> trackIdsArr = new List<int>();
		trackIdsArr.Add(PlayfieldDataDB.MAIN_TRACK_ID);
		trackIdsArr.Add(PlayfieldDataDB.TIKISKIES_TRACK_ID);
		trackIdsArr.Add(PlayfieldDataDB.TIKISEAS_TRACK_ID);
		PlayerModelLevelTrack highestTrack = PlayerData.GetHighestTrack(
			tracks, trackIdsArr);
		int levelId = 0;
		int trackId = 0;
		if (highestTrack != null)
		{
			levelId = PlayerData.GetLongestLevel(highestTrack);
			trackId = highestTrack.trackId;
		}

		SetIslandName(trackId, levelId);

		ProfilePageData profileData = ProfilePageData.Inst;
		if (profileData != null)
		{
			// The island lookup above used the raw 0, but the label shows at least level 1.
			if (levelId == 0)
			{
				levelId = 1;
			}
			InlinePicText.DrawLocalizedText(lastLevel, profileData.levelPrefix + " " + levelId.ToString());
		}
	}

	/// <summary>
	/// Adds PlayerData.GetStarCount over every track, skipping null tracks; null levelData gives 0.
	/// </summary>
	void SetFriendGoldStarCount(PlayerModel playerModel)
	{
		if(!this)
			return;
		
		if (playerModel == null)
			return;

		PlayerModelLevelTrack[] tracks = playerModel.levelData;
		int starCount = 0;
		if (tracks != null)
		{
			foreach(PlayerModelLevelTrack track in tracks)
			{
				if (track != null)
					starCount += PlayerData.GetStarCount(track);
			}
		}
		InlinePicText.DrawLocalizedText(goldStarCount, starCount.ToString());
	}

	/// <summary>
	/// Defaults to the local user. An error only logs and leaves the club widgets as they were, and
	/// a name of only whitespace keeps them hidden.
	/// </summary>
	public void SetPlayerClubName(string userId = "")
	{
		if(!this)
			return;
		
		if (string.IsNullOrEmpty(userId))
		{
			userId = PlayerData.GetPlayerData().userId;
		}

		ClubsOperationManager.Inst.GetClubByUserId(userId, (club, error) =>
			{
				if(!this)
					return;
				
				if(error != null)
				{
					TPL.Warn("Error getting club name for user : " + userId + " " + error.message, TPL.Topic.PROFILE_PAGE);
					return;
				}

				if (!string.IsNullOrEmpty(club.name.Trim()))
				{
					TurnOnClub();
					InlinePicText.DrawLocalizedText(clubName, club.name);
				}
			});
	}

	/// <summary>
	/// Stores the displayed name and the pic id mapped from the current sprite; it does not send
	/// anything itself, so the rename flow posts afterwards.
	/// </summary>
	public void SaveProfileData()
	{
		PlayerData playerData = PlayerData.GetPlayerData();
		if (playerData != null)
		{
			playerData.playerName = playerNameForDevice.text;
			ProfilePageData profileData = ProfilePageData.Inst;
			if(profileData != null)
			{
				playerData.picId = profileData.GetIdBySprite(playerImage.sprite);
			}
		}
	}

	/// <summary>
	/// Fetches one player model by id; on a non-null reply it fills the name, portrait, progress
	/// and club, and otherwise leaves the card unchanged.
	/// </summary>
	public void SetGuestProfile(string uuid)
	{
		if(!this)
			return;
		
		if(uuid == null)
		{
			return;
		}

		UpdateMgr.Inst.StartSequence(ProfilePageNetwork.Inst.GetInfoByPlayerId(uuid, (playerModel) => 
			{
				if(!this)
					return;
				
				if (playerModel != null)
				{
					SetGuestName(playerModel);
					SetGuestPic(playerModel);
					SetGuestProgress(playerModel);
					SetPlayerClubName(uuid);
				}
			}));
	}

	void SetGuestName(PlayerModel playerModel)
	{
		if(!this)
			return;
		
		// Both branches below overwrite this loading text, so an empty name shows
		// defaultGuestName.
		string playerName = Text.Inst.TranslateIfContains("socialui_loading");
		if (!string.IsNullOrEmpty(playerModel.playerName))
		{
			playerName = playerModel.playerName;
		}
		else
		{
			playerName = ProfilePageData.Inst.defaultGuestName;
		}
		InlinePicText.DrawLocalizedText(playerNameForDevice, playerName);
	}

	void SetGuestPic(PlayerModel playerModel)
	{
		if(!this)
			return;
		
		ProfilePageData profileData = ProfilePageData.Inst;
		if(profileData != null)
		{
			string id = playerModel.picId;

			PortraitCollectionData.Inst.GetSpriteById(id, sprite => 
				{
					if(!this)
						return;
					
					if (playerImage != null)
					{
						playerImage.sprite = sprite;
						playerImage.material = profileData.GetMaterial(playerImage.sprite);
					}				
				}, playerModel.facebookId);
		}
	}

	/// <summary>
	/// Guests reuse the friend progress and star logic on the fetched model.
	/// </summary>
	void SetGuestProgress(PlayerModel playerModel)
	{
		if(!this)
			return;
		
		SetFriendProgress(playerModel);
		SetFriendGoldStarCount(playerModel);
	}

	/// <summary>
	/// For a rejected name, alerts and restores the saved name into whichever widgets were passed.
	/// Otherwise the confirm dialog appears only if a passed widget differs from the saved name.
	/// </summary>
	void CheckNameChangeCount(bool isBadWord, InputField editorInputField, UnityEngine.UI.Text deviceText)
	{
		PlayerData playerData = PlayerData.GetPlayerData ();
		if (isBadWord)
		{
			GenericDialog.Inst.Alert("change_name", "invalid_name", "OK");
			if (playerData != null)
			{
				if (editorInputField != null)
				{
					editorInputField.text = playerData.playerName;
				}
				if (deviceText != null)
				{
					deviceText.text = playerData.playerName;
				}
			}
		}
		else
		{
			if (playerData != null)
			{
				if ((editorInputField != null && editorInputField.text != playerData.playerName) ||
					(deviceText != null && deviceText.text != playerData.playerName))
				{
					if (TripeaksGlobals.Inst != null)
					{
						ProfilePageNameChangeCfg nameChangeCfg = TripeaksGlobals.Inst.nameChangeCfg;
						if (nameChangeCfg != null && nameChangeCfg.nameChangeCosts != null)
						{
							NameChangeCost[] nameChangeCosts = nameChangeCfg.nameChangeCosts;
							// Clamps to the last cost entry: with 3 entries and nameChangeCount 5,
							// index 2 is used, so every later rename reuses the final price.
							int msgIndex = System.Math.
								Min(playerData.nameChangeCount, nameChangeCosts.Length - 1);

							StringBuilder stringBuilder = new StringBuilder();
							// The first rename shows only the message. Later renames append a
							// newline, the "[[tok]] " marker and the cost.
							if (playerData.nameChangeCount == 0)
							{
								stringBuilder.Append(Text.Inst.
									TranslateIfContains(nameChangeCosts[msgIndex].msg));
							}
							else
							{
								stringBuilder.
									Append(Text.Inst.
											TranslateIfContains(nameChangeCosts[msgIndex].msg)).
									Append("\n").
									Append("[[tok]] ").
									Append(nameChangeCosts[msgIndex].cost);
							}
							
							string title = nameChangeCfg.profilePageTitle;
							GenericDialog.Inst.Confirm(
								title, 
								stringBuilder.ToString(), 
								"cancel", 
								"ok", 
								(isCancel) => 
								{
									if (!isCancel)
									{
										// The balance after paying must stay above 0. With 100
										// coins and a cost of 100 the result is 0, so the rename
										// is refused. On the first rename the dialog omits the
										// cost, but this check and the charge still use entry 0's
										// cost.
										if (PlayerData.GetCoins () - nameChangeCosts[msgIndex].
											cost > 0)
										{
											playerData.ChangeCoins (-nameChangeCosts[msgIndex].cost, 
												new PlayerData.TokenAdjustInfo ("username_change", 
													string.Empty, 
													playerData.nameChangeCount.ToString (), 
													string.Empty, 
													0));
											// Saving copies the new name into PlayerData before
											// Post sends the player data.
											SaveProfileData ();
											PlayerNetwork.Inst.Post ();
										}
										else
										{
											GenericDialog.Inst.Alert(title, 
												"insufficient_coins", 
												"OK");
											if (editorInputField != null)
											{
												editorInputField.text = playerData.playerName;
											}
											if (deviceText != null)
											{
												deviceText.text = playerData.playerName;
											}
										}
									}
									else if (!string.IsNullOrEmpty(playerData.playerName))
									{
										if (editorInputField != null)
										{
											editorInputField.text = playerData.playerName;
										}
										if (deviceText != null)
										{
											deviceText.text = playerData.playerName;
										}
									}
								});
						}
					}
				}
			}
		}
	}
}
