/*
 * Opens the profile screen for a player identified by Facebook id or uuid, taken from the
 * arguments or from the fbId, uuid and displayName fields on this component. Each show method
 * loads the RalteroMenuUIController, stores a ProfileShowCfg on it and calls Show. MY_PROFILE is
 * chosen when the id matches the local player. SetFriendPic fetches a friend's picture id from the
 * server and resolves it to a sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Ixviro.V1_0;
using Ixviro.V1_1;
using Raltero;

public class ProfilePageHelper : MonoBehaviour{

	public string fbId, uuid, displayName;

	/// <summary>
	/// Empty arguments fall back to the fields. A Facebook id takes precedence over a uuid, and if
	/// neither is set nothing opens.
	/// </summary>
	public void ShowPlayerProfile(string _uuid = null,string _fbId = null) {
		if(string.IsNullOrEmpty(_fbId)) {
			_fbId = fbId;
		}
		if(string.IsNullOrEmpty(_uuid)) {
			_uuid = uuid;
		}
        RalteroMenuUIController.ProfileType profileType = RalteroMenuUIController.ProfileType.OTHER_PROFILE;
		if (! String.IsNullOrEmpty(_fbId)) {
            if (_fbId == PlayerData.GetPlayerData().facebookId) {
                profileType = RalteroMenuUIController.ProfileType.MY_PROFILE;
            }
            ShowPlayerProfileByFbId(_fbId, profileType);
        }
		else if (!String.IsNullOrEmpty(_uuid)) {
            if (_uuid == PlayerData.GetPlayerData().userId) {
                profileType = RalteroMenuUIController.ProfileType.MY_PROFILE;
            }
            ShowPlayerProfileByUUID(_uuid, profileType);
		}
	}

	public void ShowPlayerProfileByFbId(string _fbId = null, RalteroMenuUIController.ProfileType profileType = RalteroMenuUIController.ProfileType.OTHER_PROFILE) {
		RalteroMenuUIController.LoadAndCall(inst => {
			// This fallback runs inside the load callback, so it reads fbId as it is when the
			// controller finishes loading.
			if (string.IsNullOrEmpty(_fbId)) {
				_fbId = fbId;
			}

            inst.profileShowCfg = new RalteroMenuUIController.ProfileShowCfg(_fbId, null, null, profileType);
            inst.Show();
		});
	}

	public void ShowPlayerProfileByUUID(string _uuid, RalteroMenuUIController.ProfileType profileType = RalteroMenuUIController.ProfileType.OTHER_PROFILE) {
		RalteroMenuUIController.LoadAndCall(inst => {
			if (string.IsNullOrEmpty(_uuid)) {
				_uuid = uuid;
			}
            inst.profileShowCfg = new RalteroMenuUIController.ProfileShowCfg(null, _uuid, null, profileType);
            inst.Show();
		});
	}

    public void ShowFriendProfileForLeaderboard(Dispatcher sender = null) {
        RalteroMenuUIController.LoadAndCall(inst => {
            // Only the uuid decides whether this is the player's own profile; displayName is
            // passed through unchanged.
            if (uuid == PlayerData.GetPlayerData().userId) {
                inst.profileShowCfg = new RalteroMenuUIController.ProfileShowCfg(fbId, uuid, displayName, RalteroMenuUIController.ProfileType.MY_PROFILE);
            }
            else {
                inst.profileShowCfg = new RalteroMenuUIController.ProfileShowCfg(fbId, uuid, displayName, RalteroMenuUIController.ProfileType.OTHER_PROFILE);
            }
            inst.Show();
        });
    }

    /// <summary>
    /// handle fires only when the server returns a non-null entry for this Facebook id, and it
    /// receives the resolved sprite with its picId.
    /// </summary>
    public static void SetFriendPic(Delegates.Action<Sprite, string> handle, string fbId) {
        UpdateMgr.Inst.StartSequence(ProfilePageNetwork.Inst.GetFriendsinfo((Dictionary<string, PlayerModel> friendsInfo) => {
            if (friendsInfo != null && friendsInfo.ContainsKey(fbId) && friendsInfo[fbId] != null) {
                string picId = friendsInfo[fbId].picId;
                PortraitCollectionData.Inst.GetSpriteById(picId, (sprite) => {
                    if (handle != null) {
                        handle(sprite, picId);
                    }
                }, fbId);
            }
        }, fbId, false), SequenceType.Normal, true);
    }
}
