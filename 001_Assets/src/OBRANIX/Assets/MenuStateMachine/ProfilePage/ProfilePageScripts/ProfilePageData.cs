/*
 * Holds the profile picture catalogue and resolves player names and pictures for the profile page,
 * with a single live instance kept in Inst. Sprites are mapped to ids, materials and the next
 * choice in a picture cycle by comparing them with defaultSprite, the Facebook sprite and the pics
 * array. The Facebook name and picture are fetched asynchronously and cached, and a fetched result
 * also fills PlayerData's playerName or picId when those are empty. GetPlayerName chooses between
 * a server lookup by uuid, a friend lookup by Facebook id and the local player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

using Raltero;

public class ProfilePageData : MonoBehaviour {
	//////////////////////////////////////////////////////////////////////
	///                     Static Members
	//////////////////////////////////////////////////////////////////////
	public const string DefaultPicId = "default";
	public const string FacebookPicId = "facebook";


	////////////////////////////////
	public static ProfilePageData Inst;
	public Material originalMaterial;
	public UrlToUIImage urlImage;
	public Sprite defaultSprite;
	public Material defaultLegacyMaterial, defaultLegacyMaterialForFbPic;
	public Material fbPicMaterial;
	Sprite _facebookSprite;

	/// <summary>
	/// Reading this before the download finishes starts a fetch but still returns null; the sprite
	/// is available only after the URL callback has stored it.
	/// </summary>
	public Sprite FacebookSprite {
		get {
			if (_facebookSprite == null)
				PreCacheFacebookPic();

			return _facebookSprite;
		}
	}

	public ProfilePic[] pics;
	string _facebookName;


	//////////////////////////////////////////////////////////////////////
	///                     Public Inteface..
	//////////////////////////////////////////////////////////////////////
	public readonly int MaxNameLength = 20;
	public string defaultGuestName { get { return Text.Inst.TranslateIfContains("guest");} }
	public string islandPrefix  { get { return Text.Inst.TranslateIfContains(""); } }
	public string levelPrefix {get{ return Text.Inst.TranslateIfContains("level");}}
	public string clubPrefix {get{ return Text.Inst.TranslateIfContains("club"); } }
	public string change {  get{ return Text.Inst.TranslateIfContains("Change");} }
	//-------------------------------
	//--------- Properties
	public Sprite DefaultProfileSprite {
		get { return pics[0].sprite; }
	}

	//////////////////////////////////////////////////////////////////////
	///                   	Mono - related Functions
	//////////////////////////////////////////////////////////////////////
	void Awake () {
		// Only the first instance becomes Inst; a later one removes just this component, not its
		// GameObject, and logs an error.
		if ( Inst == null ) {
			Inst = this;
		} else {
			Destroy( this );
			TPL.Error("Duplicated ProfileAvatarData", TPL.Topic.NONE);
		}
	}
	void OnDestroy() {
		// Inst is cleared only when this object owns it, so destroying a rejected duplicate leaves
		// the live instance in place.
		if ( Inst == this )
			Inst = null;
	}
	//////////////////////////////////////////////////////////////////////
	///                     Interface..
	//////////////////////////////////////////////////////////////////////
	public void Initialize() {
		// Both calls pass no handler, so each sends a fresh request whenever the player is logged
		// in or has a Facebook id, even if values are already cached.
		PreCacheFacebookName();
		PreCacheFacebookPic();
	}


	//////////////////////////////////////////////////////////////////////
	///                   	Utilities
	//////////////////////////////////////////////////////////////////////
	public string GetIdBySprite(Sprite sprite) {
		// Checks in a fixed order: defaultSprite, then the Facebook sprite only when the player
		// has a Facebook id, then pics. A null or unmatched sprite yields null.
		if (null != sprite) {
			if ( sprite == defaultSprite )
				return DefaultPicId;
			if ( !String.IsNullOrEmpty(PlayerData.GetPlayerData().facebookId) && sprite == FacebookSprite ) {
				return FacebookPicId;
			}
			foreach (ProfilePic pic in pics) {
				if (sprite == pic.sprite) {
					return pic.id;
				}
			}
		}
		return null;
	}

	public int IndexOf(Sprite sprite) {
		if (null != sprite) {
			// Returns -1 for a non-null sprite that is not in pics, such as the Facebook sprite,
			// and -500 for null, so callers can tell the two cases apart.
			for (int i = 0; i < pics.Length; i++) {
				if (sprite == pics[i].sprite) {
					return i;
				}
			}
			return -1;
		}
		else {
			return -500;
		}
	}

	/// <summary>
	/// Moves forward through pics and skips entries marked reservedForSys, then wraps to the
	/// Facebook sprite if the player has a Facebook id, otherwise to pics[0]. With four pics where
	/// pics[2] is reserved, index 1 leads to pics[3], and pics[3] leads to the Facebook sprite.
	/// That sprite is not in pics, so the next step returns pics[0].
	/// </summary>
	public Sprite GetNextSprite(Sprite curSprite) {
		if (null != curSprite) {
			int curIndex = IndexOf(curSprite);

			//Make it can repaired when some users don't get pictures
			if (curIndex == -1) {
				return pics[0].sprite;
			}

			curIndex++;
			for(int i = curIndex; i < pics.Length; i++){
				if(!pics[i].reservedForSys){
					return pics[i].sprite;
				}
			}
			//for default pic
			if (!String.IsNullOrEmpty(PlayerData.GetPlayerData().facebookId)) {
				return FacebookSprite;
			}
			return pics[0].sprite;
		}

		return null;
	}

	/// <summary>
	/// Sprites from pics and defaultSprite use originalMaterial; anything else, including null and
	/// the downloaded Facebook sprite, uses fbPicMaterial.
	/// </summary>
	public Material GetMaterial(Sprite sprite) {
		if (null != sprite) {
			if(sprite == defaultSprite) {
				return originalMaterial;
			}
			if (IndexOf(sprite) == -1) {
				return fbPicMaterial;
			} else {
				return originalMaterial;
			}
		} else {
		    return fbPicMaterial;
		}
	}

	/// <summary>
	/// Delivers the name through handle, often later from a network callback. A uuid other than the
	/// player's own goes to the server. Otherwise, a Facebook id that differs from the logged-in
	/// user is treated as a friend, and every other case is the local player.
	/// </summary>
	public void GetPlayerName(Delegates.Action<string> handle, string fbId,string uuid) {
		string serverPlayerName = null;
		PlayerData pd = PlayerData.GetPlayerData();

		if (uuid != null && !uuid.Equals(pd.userId)) {
            // The server name is used first. Without it, the name is looked up again through this
            // method by the model's Facebook id, and with neither the guest name is used. A null
            // model produces no callback.
            UpdateMgr.Inst.StartSequence(ProfilePageNetwork.Inst.GetInfoByPlayerId(uuid, (PlayerModel playermodel) => {
                if (playermodel != null) {
                    if (!String.IsNullOrEmpty(playermodel.playerName)) {
                        if (handle != null) {
                            handle(playermodel.playerName);
                        }
                    }
                    else if (!String.IsNullOrEmpty(playermodel.facebookId)) {
                        GetPlayerName((fbName) => {
                            handle(fbName);
                        }, playermodel.facebookId, null);
                    }
                    else {
                        if (handle != null) {
                            handle(defaultGuestName);
                        }
                    }
                }
            }), SequenceType.Normal, true);
		}
		else if(!String.IsNullOrEmpty(fbId) && AccessToken.CurrentAccessToken != null && !fbId.Equals(AccessToken.CurrentAccessToken.UserId)) {// friend

            // The name stored on the server for this Facebook id is preferred, then the Facebook
            // first_name; null is passed when Facebook returns nothing.
            UpdateMgr.Inst.StartSequence(ProfilePageNetwork.Inst.GetFriendsinfo((Dictionary<string, PlayerModel> friendsInfo) => {
                if (friendsInfo != null && friendsInfo.ContainsKey(fbId)) {
                    serverPlayerName = friendsInfo[fbId].playerName;
                }
                if (String.IsNullOrEmpty(serverPlayerName)) {
                    FacebookUtil.Inst.GetFriendFbNameById(fbId, (nameDict) => {
                        if (nameDict != null) {
                            if (handle != null) {
                                handle(nameDict["first_name"]);
                            }
                        }
                        else {
                            if (handle != null) {
                                handle(null);
                            }
                        }
                    });
                }
                else {
                    if (handle != null) {
                        handle(serverPlayerName); ;
                    }
                }
            }, fbId, false), SequenceType.Normal, true);
		}
        else {	// self
            // Uses the stored player name, else the Facebook first name, else the localized guest
            // name; the last two are written back into PlayerData.
            if (pd != null) {
                serverPlayerName = pd.playerName;
            }
            if (!String.IsNullOrEmpty(serverPlayerName)) {
                if (handle != null) {
                    handle( serverPlayerName);
                }
            }
            else {
                if (FB.IsLoggedIn) {
                    PreCacheFacebookName((name) => {
                        pd.playerName = name;
                        if (handle != null) {
                            handle(name);
                        }
                    });
                }
                else {
                    pd.playerName = defaultGuestName;
                    if (handle != null) {
                        handle(defaultGuestName);
                    }
                }
            }
        }




	}

	/// <summary>
	/// The cached name is delivered at once only when both a cache and a handler exist; otherwise
	/// the Graph API is queried. On a null result or an error, the handler is never called.
	/// </summary>
	void PreCacheFacebookName(Delegates.Action<string> handle = null) {
		if (_facebookName != null && handle != null) {
            handle(_facebookName);
		}
		else {
			if (FB.IsLoggedIn) {
				FB.API("/me?fields=name,first_name", HttpMethod.GET, (r) => {
					if (r == null) {
						TPL.Warn("Failed to reteive result from Facebook.", TPL.Topic.FACEBOOK);
						return;
					}
					if ( !String.IsNullOrEmpty(r.Error)  ) {
						TPL.Error("Cannot get facebook name: " + r.Error, TPL.Topic.NONE);
						return;
					}

					Dictionary<string, object> resultDic = (Dictionary<string, object>)r.ResultDictionary;
					// Login is checked again because it can end while the request is in flight.
					if ( FB.IsLoggedIn) {
						if (resultDic.ContainsKey("first_name")) {
							_facebookName = resultDic["first_name"].ToString();
						}
						else {
							string name = resultDic["name"].ToString();
							if (!String.IsNullOrEmpty(name)) {
								// Without first_name, only the first space-separated word of the
								// full name is kept, so "Ada Lovelace" becomes "Ada".
								_facebookName = name.Split(" "[0])[0];
							} 
						}

						if (handle != null)
							handle(_facebookName);

						PlayerData pd = PlayerData.GetPlayerData();
						if (String.IsNullOrEmpty(pd.playerName))
							pd.playerName = _facebookName;		
					}
				});
			}
		}
	}

	/// <summary>
	/// Follows the same caching rule as PreCacheFacebookName. With no Facebook id, nothing is
	/// requested and the handler is not called.
	/// </summary>
	void PreCacheFacebookPic(Delegates.Action<Sprite> handle = null) {
		if (_facebookSprite != null && handle != null) {
			handle(_facebookSprite);
		}
		else {
            string fbId = PlayerData.GetPlayerData().facebookId;
            if (!String.IsNullOrEmpty(fbId)) {
                urlImage.GetSprite(FacebookUtil.GetProfileImgUrl(fbId, "square"), (result) => {
                    _facebookSprite = result;
                    if (handle != null)
                        handle(result);

                    PlayerData pd = PlayerData.GetPlayerData();
                    if (String.IsNullOrEmpty(pd.picId))
                        pd.picId = FacebookPicId;
                });
            }

		}
	}

    /// <summary>
    /// Builds the ids two ways: as repeated query parameters in the path and as a comma-joined
    /// string passed last. For {"a","b"}, the path is "player/facebook/friends?ids=a&amp;ids=b" and
    /// the string is "a,b". A failed request shows the club no-internet error and passes null to
    /// handler.
    /// </summary>
    public void GetPlayerModelByFbID(string[] fbIds, Delegates.Action<PlayerModel[]> handler) {
        if (fbIds == null) {
            if (handler != null) handler(null);
            return;
        }
        string ids = null;
        string url = null;
        foreach (var p in fbIds) {
            if (ids == null) {
                ids = p;
            }
            else {
                ids += "," + p;
            }
            if (url == null) { 
                url = "ids=" + p;
            }
            else {
                url += "&ids=" + p;
            }
        }
        string requestStr = "player/facebook/friends?" + url;
        string fbIdsStr = ids;
        GAENetwork.Inst.NetworkRequest<PlayerModel[]>(requestStr, null,
             (BaseNetworkResponse response) =>
             {
                 if (!response.success)				// Something wrong with network
                 {
                     ClubsOperationManager.Inst.ShowClubError(new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.NO_INTERNET_MSG));
                     if (handler != null) handler(null);
                 }
                 else {
                     var data = (PlayerModel[])response.response;
                     if (handler != null) handler(data);
                 }
             },
             fbIdsStr);
     }


	[Serializable]
	public class ProfilePic {
		public string id;
		public Sprite sprite;
		public bool reservedForSys;
	}

}
