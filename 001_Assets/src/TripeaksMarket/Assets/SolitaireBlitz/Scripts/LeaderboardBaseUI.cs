/*
 * Base controller for leaderboard panels: shows the player's portrait and the current event's
 * remaining time, or a claim prompt when a reward is waiting. Awake and OnDestroy add and remove
 * UpdateFacebookInfo on LeaderboardEventPlayerDB's Facebook update event, OnEnable refreshes the
 * portrait, and Start loads the current event before drawing the timer text. The currentEvent
 * field is shared with subclasses, which refresh it through UpdateCurrentEvent.
 */
using UnityEngine;
using Ixviro.V1_1;
using System;

public class LeaderboardBaseUI : UIBaseController
{
	public UrlToImage myProfilePic;
	public TextField timeRemainingText;
	public TextField timeRemainingSuffix;
	public TextField leaderboardName;
	/// <summary>
	/// Null when there is no current event player data; UpdateTimerText then draws no time, only
	/// the claim prompt if a reward is waiting.
	/// </summary>
	protected LeaderboardEventStaticData currentEvent;

	/// <summary>
	/// UpdateCurrentEvent must run first because UpdateTimerText reads currentEvent.
	/// </summary>
	protected void Start () {

		UpdateCurrentEvent ();
		UpdateTimerText ();
	}

	public virtual void OnEnable () {
		UpdateFacebookInfo ();
	}

	protected void Awake ()
	{
		LeaderboardEventPlayerDB.Inst.onFacebookInfoUpdate += UpdateFacebookInfo;
	}

	protected void OnDestroy ()
	{
		LeaderboardEventPlayerDB.Inst.onFacebookInfoUpdate -= UpdateFacebookInfo;
	}

	/// <summary>
	/// Chooses a portrait source: playerData.picId if set, otherwise "facebook" when a Facebook id
	/// exists, otherwise "default". Nothing is drawn unless ProfilePageData, myProfilePic, its
	/// QuadRenderer and Renderer, and the QuadNode on the renderer's first child all exist. The
	/// "default" portrait is requested first for every source, then replaced by the Facebook
	/// picture or the named portrait. Each material is cloned, assigned to both renderers, and the
	/// quad is marked dirty so its mesh is rebuilt.
	/// </summary>
	public virtual void UpdateFacebookInfo ()
	{
		PlayerData playerData = PlayerData.GetPlayerData ();
		if (playerData != null) {

			string defaultProfilePicId = playerData.picId;

			if(string.IsNullOrEmpty(defaultProfilePicId)) {
				if(!string.IsNullOrEmpty(playerData.facebookId)) {
					defaultProfilePicId = "facebook";
				} else {
					defaultProfilePicId = "default";
				}
			}

			QuadRenderer profileQuadRenderer = (myProfilePic != null) ? myProfilePic.GetComponent <QuadRenderer> () : null;
			Renderer profileRenderer = (myProfilePic != null) ? myProfilePic.GetComponent<Renderer> () : null;
			// Reads GetChild(0), so the renderer needs at least one child; this runs only when the
			// QuadRenderer exists.
			QuadNode profileQuadNode = (profileQuadRenderer != null) ? profileQuadRenderer.transform.GetChild (0).GetComponent<QuadNode> () : null;

			ProfilePageData profileData = ProfilePageData.Inst;

			if (profileData != null && myProfilePic != null && profileQuadRenderer != null && profileQuadNode != null && profileRenderer != null) {
                myProfilePic.url = null;
                PortraitCollectionData.Inst.GetSpriteById("default", (sprite) => {
                    if (sprite != null)
                    {
                        // Maps the sprite's four uv entries onto the quad corners in the fixed
                        // order 3, 0, 1, 2, the same order used for named portraits below.
                        profileQuadNode.quads[0].uv00 = sprite.uv[3];
                        profileQuadNode.quads[0].uv01 = sprite.uv[0];
                        profileQuadNode.quads[0].uv10 = sprite.uv[1];
                        profileQuadNode.quads[0].uv11 = sprite.uv[2];
                        Material profileMaterial = MaterialUtil.Clone(profileData.defaultLegacyMaterial);
                        profileQuadRenderer.material = profileMaterial;
                        profileRenderer.sharedMaterial = profileMaterial;
                        if (profileMaterial != null)
                        {
                            profileQuadRenderer.material.mainTexture = sprite.texture;
                            profileRenderer.sharedMaterial.mainTexture = sprite.texture;
                        }
                        profileQuadNode.dirty = true;
                    }
                    return;
                });
				
				// A Facebook picture covers the whole texture, so the quad corners are set to the
				// full 0..1 range both now and again when the downloaded texture arrives.
				if (defaultProfilePicId == "facebook") {
					var playerInfo = LeaderboardEventPlayerDB.Inst.GetPlayerInfo ();
					if (playerInfo != null && myProfilePic != null && !string.IsNullOrEmpty (playerInfo.facebookId)) {
						string url = FacebookUtil.GetProfileImgUrl (playerInfo.facebookId, "square");

						myProfilePic.GetTexture (url, (tex) => {
							Material tempMaterial = MaterialUtil.Clone(profileData.defaultLegacyMaterialForFbPic);
							// The Facebook picture material has its _MaskTex cleared before it is
							// used.
							tempMaterial.SetTexture("_MaskTex", null);				
							profileQuadRenderer.material = tempMaterial;
							profileRenderer.sharedMaterial = tempMaterial;
							if (tempMaterial != null)
                            {
								profileQuadRenderer.material.mainTexture = tex;
								profileRenderer.sharedMaterial.mainTexture = tex;
							}

							profileQuadNode.quads[0].uv00 = Vector2.zero;
							profileQuadNode.quads[0].uv01 = new Vector2 (0f, 1f);
							profileQuadNode.quads[0].uv10 = new Vector2 (1f, 0f);
							profileQuadNode.quads[0].uv11 = Vector2.one;
							profileQuadNode.dirty = true;
						});
					}
					// Applied at once, before the download callback, so the quad already uses
					// full-texture coordinates.
					profileQuadNode.quads [0].uv00 = Vector2.zero;
					profileQuadNode.quads [0].uv01 = new Vector2 (0f, 1f);
					profileQuadNode.quads [0].uv10 = new Vector2 (1f, 0f);
					profileQuadNode.quads [0].uv11 = Vector2.one;
					profileQuadNode.dirty = true;
				} else {
					// load named portrait 
                    PortraitCollectionData.Inst.GetSpriteById(defaultProfilePicId, (sprite)=>{
						if(sprite != null) {
							profileQuadNode.quads [0].uv00 = sprite.uv [3];
							profileQuadNode.quads [0].uv01 = sprite.uv [0];
							profileQuadNode.quads [0].uv10 = sprite.uv [1];
							profileQuadNode.quads [0].uv11 = sprite.uv [2];
							Material tempMaterial = null;
							// Portrait ids containing "_gold" use a clone of the golden material;
							// every other named portrait uses the default legacy material.
							if (defaultProfilePicId.Contains ("_gold")) {
								tempMaterial = MaterialUtil.Clone (PortraitCollectionData.Inst.goldenMaterial);
							} else {
								tempMaterial = MaterialUtil.Clone(profileData.defaultLegacyMaterial);
							}
							profileQuadRenderer.material = tempMaterial;
							profileRenderer.sharedMaterial = tempMaterial;
							if(tempMaterial != null) {
								profileQuadRenderer.material.mainTexture = sprite.texture;
								profileRenderer.sharedMaterial.mainTexture = sprite.texture;
							}
							profileQuadNode.dirty = true;
						}
						return;
					});
				}
			}
		}

	}

	public void UpdateCurrentEvent ()
	{
		LeaderboardEventPlayerData eventPlayerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData ();
		if (eventPlayerData == null) {
			currentEvent = null;
			return;
		}

		currentEvent = eventPlayerData.GetEventData ();		
	}

	/// <summary>
	/// A rewardable event that is not yet rewarded takes priority, and the text reads "Claim" with
	/// suffix "Reward". Otherwise, when currentEvent is set, the remaining time is formatted by
	/// TimeUtils.GetTimeString and followed by the remaining-time suffix. Both suffix writes are
	/// skipped when timeRemainingSuffix is not assigned.
	/// </summary>
	public void UpdateTimerText(Ixviro.V1_0.Dispatcher sender = null)
	{
		LeaderboardEventPlayerData rewardableEventPlayerData = LeaderboardEventPlayerDB.Inst.savedData.GetRewardableEventPlayerData (false);

		if (rewardableEventPlayerData != null && rewardableEventPlayerData.rewarded == false)
		{
			timeRemainingText.DrawLocalizedText ("Claim");
			if(timeRemainingSuffix) {
				timeRemainingSuffix.DrawLocalizedText ("Reward");
			}
		}
		else
		{
			if (currentEvent != null) {
				TimeSpan timeRemaining = currentEvent.GetTimeRemaining ();
				string timeString = TimeUtils.GetTimeString (timeRemaining);
				if(timeRemainingText != null)
                {
					timeRemainingText.DrawLocalizedText (timeString);
					if (timeRemainingSuffix) {
						timeRemainingSuffix.DrawNonLocalizedText ("leaderboard_remaining");
					}
				}
			}
		}
	}
}
